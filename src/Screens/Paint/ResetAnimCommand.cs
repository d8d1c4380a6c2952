/*
 * Resets an animation in the game at a user-chosen position, using the same dialog flow as running
 * it. After Ok in the position dialog, the chosen position is saved to the document, a progress
 * dialog opens, and an AnimationRender with Reset set runs at that position. Its callback then
 * sends a title message to the game and closes the progress dialog.
 */
using Xamarin.Forms;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Dialogs;

namespace PaintCraft.Screens.Paint
{
    public class ResetAnimCommand : OnlineCommand
    {
        private readonly AnimationDocumentViewModel document;

        public ResetAnimCommand(AnimationDocumentViewModel document)
            : base(Strings.MinecraftResetAnimationCommand)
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
            if (posDia == null || dialog.Result != DialogResult.Ok)
                return;

            Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                document.RuntimePosition = posDia.GetPosition();
                // Progress is shown before the render starts, so the dialog is already open when
                // OnReset calls CloseProgress.
                ShowProgress(Strings.MinecraftResetingAnimationCommand, 1);

                new AnimationRender(document, OnReset)
                {
                    Reset = true
                }.Execute(document.RuntimePosition, null);
            });
        }

        private void OnReset(string result)
        {
            ServiceProvider.GetService<ICraftService>().Execute(new TitleCommand { Message = string.Format(Strings.ReadyItem, string.Empty) }, null);
            CloseProgress();
        }
    }
}
