using PaintCraft.Resources;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Dialogs;
using SkiaSharp.Views.Forms;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// Lists the designs folder's files with the given extensions and previews the selected one.
    /// OK needs a selected file; the owner reads SelectedFile when the dialog closes.
    /// </summary>
    public class OpenDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Image, GIF and animation documents.
        /// </summary>
        private static readonly string[] DocumentExtensions = { ".pcf", ".pcgf", ".pcaf" };
        private readonly string[] extensions;
        private OpenDialogItemViewModel selectedFile;
        private ImageSource selectedImage;
        private string meta;

        /// <summary>
        /// Opens a document of any kind for the editor.
        /// </summary>
        public OpenDialogViewModel(PaintViewModel owner) : this(owner, Strings.DocumentOpen, DocumentExtensions)
        {
        }

        public OpenDialogViewModel(IDialogOwner owner, string title, string[] extensions) : base(owner, title)
        {
            this.extensions = extensions;
            CloneCommand = new DelegateCommand(OnClone, HasSelectedFile);
            DeleteCommand = new DelegateCommand(OnDelete, HasSelectedFile);
            CodeCommand = new DelegateCommand(OnCode);
            LoadFiles();
            View = new OpenDialog { BindingContext = this };
        }

        public ObservableCollection<OpenDialogItemViewModel> Files { get; } = new ObservableCollection<OpenDialogItemViewModel>();

        public OpenDialogItemViewModel SelectedFile
        {
            get => selectedFile;
            set
            {
                selectedFile = value;
                OnPropertyChanged(nameof(SelectedFile));
                OnSelectedFileChanged();
            }
        }

        /// <summary>
        /// Preview of the selected file: the image, or a GIF's first frame. Animations have none.
        /// </summary>
        public ImageSource SelectedImage
        {
            get => selectedImage;
            private set
            {
                selectedImage = value;
                OnPropertyChanged(nameof(SelectedImage));
            }
        }

        /// <summary>
        /// Shown over the preview: the number of frames of a GIF.
        /// </summary>
        public string Meta
        {
            get => meta;
            private set
            {
                meta = value;
                OnPropertyChanged(nameof(Meta));
                OnPropertyChanged(nameof(HasMeta));
            }
        }

        public bool HasMeta => !string.IsNullOrEmpty(Meta);

        /// <summary>
        /// Delete and open by code are offered only when the editor opens its documents, not when
        /// another dialog picks a file.
        /// </summary>
        public bool AllowCode => Owner is PaintViewModel;

        public DelegateCommand CloneCommand { get; }

        public DelegateCommand DeleteCommand { get; }

        public DelegateCommand CodeCommand { get; }

        protected override bool CanOk()
        {
            return HasSelectedFile();
        }

        private bool HasSelectedFile() => SelectedFile != null;

        private void LoadFiles()
        {
            var service = ServiceProvider.GetService<IFileService>();

            // The extension is compared in lowercase, as PaintViewModel.Load does.
            foreach (var file in service.GetFiles(service.DefaultDirectory)
                .Where(f => extensions.Contains(Path.GetExtension(f).ToLower()))
                .OrderBy(f => f))
            {
                Files.Add(new OpenDialogItemViewModel(file));
            }
        }

        private void OnSelectedFileChanged()
        {
            OkCommand.RaiseCanExecute();
            CloneCommand.RaiseCanExecute();
            DeleteCommand.RaiseCanExecute();

            SelectedImage = null;
            Meta = null;

            if (SelectedFile == null)
            {
                return;
            }

            var content = ServiceProvider.GetService<IFileService>().Load(SelectedFile.FileName);

            switch (Path.GetExtension(SelectedFile.FileName).ToLower())
            {
                case ".pcf":
                    SelectedImage = new SKBitmapImageSource { Bitmap = content.ToSKBitmap() };
                    break;

                case ".pcgf":
                    var frames = content.ToGif();
                    SelectedImage = new SKBitmapImageSource { Bitmap = frames.FirstOrDefault() };
                    Meta = frames.Count.ToString();
                    break;
            }
        }

        /// <summary>
        /// The copy (name_1, name_2, ...) is listed right after the original and selected.
        /// </summary>
        private void OnClone()
        {
            var item = new OpenDialogItemViewModel(ServiceProvider.GetService<IFileService>().Clone(SelectedFile.FileName));
            Files.Insert(Files.IndexOf(SelectedFile) + 1, item);
            SelectedFile = item;
        }

        private void OnDelete()
        {
            ServiceProvider.GetService<IFileService>().Delete(SelectedFile.FileName);
            Files.Remove(SelectedFile);
            SelectedFile = null;
        }

        /// <summary>
        /// The code dialog takes this dialog's place, so the editor gets the downloaded document or
        /// the error message.
        /// </summary>
        private void OnCode()
        {
            Owner.SelectedDialog = new CodeDialogViewModel(Owner);
        }
    }
}
