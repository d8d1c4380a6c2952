/*
 * Shares the selected document by writing its content, Base64-encoded, to a file in the file
 * service's share directory. It then hands that file to the platform share sheet. It needs the
 * document to have a file name.
 */
using System;
using System.IO;
using PaintCraft.Services;
using Xamarin.Essentials;

namespace PaintCraft.Screens.Paint
{
    public class ShareDocumentCommand
        : PaintViewModelCommand
    {
        public ShareDocumentCommand() 
        {
            this.Image = "ShareDocument.png";
        }

        public override bool CanExecute(object parameter)
        {
            return !string.IsNullOrEmpty(this.Editor.SelectedDocument.FileName);
        }

        protected override async void Handle()
        {
            if (string.IsNullOrEmpty(this.Editor.SelectedDocument.FileName))
            {
                return;
            }

            // With the bubble active, the editor is minimized before sharing.
            if (ServiceProvider.GetService<IBubbleService>().IsBubbled)
            {
                this.Editor.IsMinimized = true;
            }

            var service = ServiceProvider.GetService<IFileService>();
            var fileName = Path.GetFileNameWithoutExtension(this.Editor.SelectedDocument.FileName);
            // The shared file keeps the document's name but drops its extension.
            var shareFileName = Path.Combine(service.ShareDirectory, fileName);
            // The file service's Save takes a string, so the raw document bytes are Base64-encoded
            // first.
            var fileContent = Convert.ToBase64String(this.Editor.SelectedDocument.GenerateFileContent());
            await service.Save(shareFileName, fileContent);
            await Share.RequestAsync(new ShareFileRequest()
            {
                File = new ShareFile(shareFileName)
            });
        }
    }
}
