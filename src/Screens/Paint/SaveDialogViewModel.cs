using PaintCraft.Resources;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// Asks for the name to save the selected document under; OK saves it in the designs folder
    /// with the document's own extension.
    /// </summary>
    public class SaveDialogViewModel : DialogViewModel
    {
        private string fileName;

        public SaveDialogViewModel(PaintViewModel owner) : base(owner, Strings.DocumentSave)
        {
            View = new SaveDialog { BindingContext = this };
        }

        /// <summary>
        /// The name without its extension; PaintViewModel.Save adds the document's extension.
        /// </summary>
        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        protected override void OnOkCommand()
        {
            Controller.Save(FileName);
        }
    }
}
