/*
 * Base for commands that replace the current document. If the selected document has unsaved
 * changes, it first asks Yes/No/Cancel; otherwise it runs the subclass's modification at once.
 */
using PaintCraft.Resources;
using PaintCraft.Services;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public abstract class ModifyDocumentCommand
        : PaintViewModelCommand
    {
        protected ModifyDocumentCommand()
        {
            
        }

        protected abstract void HandleModification();

        protected override void Handle()
        {
            if (this.Editor.SelectedDocument != null && this.Editor.SelectedDocument.IsDirty)
            {
                var dialog = new MessageViewModel(ServiceProvider.GetService<IShellService>().Controller,
                    Strings.CloseDocumentMessage);
                dialog.SetType(DialogType.YesNoCancel);

                dialog.OnCloseFeedback = r =>
                {
                    // Ok starts a save instead of the modification, so the modification does not
                    // follow on its own. No discards the changes and proceeds. Cancel does
                    // nothing.
                    switch (dialog.Result)
                    {
                        case DialogResult.Ok:
                            // Both follow-ups are posted to the main thread rather than run inside
                            // the close callback.
                            Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
                            {
                                new SaveDocumentCommand().Execute(null);
                            });
                            break;
                        case DialogResult.No:
                            Application.Current.Dispatcher.BeginInvokeOnMainThread(HandleModification);
                            break;
                    }

                };

                this.Editor.SelectedDialog = dialog;
                return;
            }

            this.HandleModification();
        }
    }
}
