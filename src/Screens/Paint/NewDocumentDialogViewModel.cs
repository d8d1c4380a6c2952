/*
 * Backs a new-document dialog with three bindable flags for image, GIF and animation. When OK is
 * pressed, it builds the matching document view model and assigns it to the controller's selected
 * document.
 */
using Xamarin.Forms;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;

namespace PaintCraft.Screens.Paint
{
    public class NewDocumentDialogViewModel : DialogViewModel
    {
        bool isGif;
        bool isAnimation;
        /// <summary>
        /// Image starts true, so pressing OK without changing anything creates an image document.
        /// </summary>
        bool isImage=true;
        public NewDocumentDialogViewModel(PaintViewModel owner)
            : base(owner, Strings.DocumentNew)
        {

            // The view binds to this instance, so each setter's change notification keeps the
            // dialog's controls in step with the flags.
            View = new NewDocumentDialog() { BindingContext = this};
        }

        public bool IsImage
        {
            get { return isImage; }
            set
            {
                isImage = value;
                OnPropertyChanged("IsImage");
            }
        }

        public bool IsGif
        {
            get { return isGif; }
            set {
                isGif = value;
                OnPropertyChanged("IsGif");
            }
        }

        public bool IsAnimation
        {
            get { return isAnimation; }
            set { isAnimation = value;
                OnPropertyChanged("IsAnimation");
            }
        }

        protected override void OnOkCommand()
        {
            // Flags are checked in order image, GIF, animation, and the first true one wins. The
            // setters never clear the other flags, so a true IsImage overrides the rest. If all
            // three are false, the selected document is left unchanged.
            if(IsImage)
                Controller.SelectedDocument = new ImageDocumentViewModel();
            else if(IsGif)
                Controller.SelectedDocument= new GifDocumentViewModel();
            else if(IsAnimation)
                Controller.SelectedDocument = new AnimationDocumentViewModel();
        }
    }
}
