/*
 * Runs an animation document in the game at a position the user picks. Handle opens a position
 * dialog seeded with the document's last runtime position. When that dialog closes with Ok,
 * OnClose stores the chosen position and, on the main thread, builds an AnimationRender, shows a
 * cancellable progress dialog tied to the render's handler, and starts the render. When the render
 * reports back, OnRun closes that dialog.
 */
using Xamarin.Forms;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Dialogs;

namespace PaintCraft.Screens.Paint
{
    public class DeployAnimCommand : OnlineCommand
    {
        private readonly AnimationDocumentViewModel document;

        public DeployAnimCommand(AnimationDocumentViewModel document)
            : base(Strings.MinecraftRunAnimationCommand)
        {
            this.document = document;
        }

        protected override void Handle()
        {
            var controller = ServiceProvider.GetService<IShellService>().Controller;
            var posDia = new PositionSelectorDialogViewModel(controller, document.RuntimePosition, Strings.MinecraftPositionTitle);
            posDia.OnCloseFeedback = OnClose;

            controller.SelectedDialog = posDia;
        }

        private void OnClose(DialogViewModel dialog)
        {
            var posDia = dialog as PositionSelectorDialogViewModel;
            // A cancelled dialog, or one that is not a position dialog, leaves the document's
            // runtime position and the game untouched.
            if (posDia == null || dialog.Result != DialogResult.Ok)
                return;

            Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                document.RuntimePosition = posDia.GetPosition();

                var render = new AnimationRender(document, OnRun);
                // The progress dialog is shown before Execute, so it is in place before the render
                // can report through OnRun.
                ShowHandler(render, Strings.MinecraftRunningAnimationCommand, 1);
                render.Execute(document.RuntimePosition, null);
            });
        }

        protected void ShowHandler(AnimationRender render, string message, int maxValue)
        {
            var controller = ServiceProvider.GetService<IShellService>().Controller;

            ProgressDialog = new GifHandlerDialogViewModel(controller, message, render.Handler)
            {
                IsCancelVisible = true,
                ProgressMax = maxValue,
                HasProgress = true,
            };

            controller.SelectedDialog = ProgressDialog;
        }

        private void OnRun(string result)
        {
            CloseProgress();
        }
    }
}
