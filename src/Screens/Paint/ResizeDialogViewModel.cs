/*
 * Holds the width and height for the resize dialog, starting from the size the caller passes in.
 * Both are plain notifying properties, so the bound entries and the view model stay in step, and
 * OK sends them to the canvas unchanged.
 */
using PaintCraft.Controls;
using PaintCraft.Resources;
using System.Drawing;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// Edits the image's width and height; OK asks the canvas to resize its bitmap to them.
    /// </summary>
    public class ResizeDialogViewModel : DialogViewModel
    {
        private int width;
        private int height;

        public ResizeDialogViewModel(PaintViewModel owner, Size size) : base(owner, Strings.DocumentResize)
        {
            Width = size.Width;
            Height = size.Height;
            // The view is built after Width and Height are set, so its bindings read the starting
            // size when they attach.
            View = new ResizeDialog { BindingContext = this };
        }

        public int Width
        {
            get => width;
            set
            {
                width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        public int Height
        {
            get => height;
            set
            {
                height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        /// Sends the values exactly as the entries left them.
        /// </summary>
        protected override void OnOkCommand()
        {
            Controller.Request(new ResizeRequest
            {
                NewWidth = Width,
                NewHeight = Height
            });
        }
    }
}
