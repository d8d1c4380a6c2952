/*
 * Lets the user edit the craft distance of the selected GIF document in a settings dialog. The
 * constructor loads the document's current value, and the Distance setter clamps each value and
 * notifies the view. OK copies the value back to the document. Initialize runs before the view is
 * created and bound.
 */
using System;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Source;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public class GifCraftDialogViewModel : DialogViewModel
	{
        public GifCraftDialogViewModel(PaintViewModel owner)
			: base(owner, Resources.Strings.CraftSettings)
		{
            Initialize();
            View = new GifCraftDialog() { BindingContext = this };
        }

        const int MinSize = 1;

        int distance;

        public int Distance
        {
            get => distance;
            set
            {
                // Clamped to 1..1000, so 0 becomes 1 and 5000 becomes 1000.
                distance = Math.Max(MinSize, Math.Min(value, 1000));
                OnPropertyChanged(nameof(Distance));
            }
        }

        /// <summary>
        /// Null when the selected document is not a GifDocumentViewModel, and Initialize
        /// dereferences it, so a GIF document must be selected.
        /// </summary>
        public GifDocumentViewModel Document => Controller.SelectedDocument as GifDocumentViewModel;

        void Initialize()
        {
            LicenseMessage = Resources.Strings.LicenseCraftMessage;
            Distance = Document.CraftSettings.Distance;
        }

        protected override void OnOkCommand()
        {
            // The document changes only here.
            Document.CraftSettings.Distance = Distance;
        }
    }
}
