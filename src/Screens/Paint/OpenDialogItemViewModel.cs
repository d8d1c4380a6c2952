/*
 * Holds one file entry for a file list: the full file name, a display name without its extension,
 * and a Rename flag.
 */
using System.IO;

namespace PaintCraft.Screens.Paint
{
    public class OpenDialogItemViewModel : ClassPropertyChanged
    {
        private bool rename;

        public OpenDialogItemViewModel(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
        public string DisplayName => Path.GetFileNameWithoutExtension(FileName);

        public bool Rename
        {
            get => rename;
            set
            {
                // Every set calls OnPropertyChanged, even when the value is unchanged.
                rename = value;
                OnPropertyChanged(nameof(Rename));
            }
        }
    }
}
