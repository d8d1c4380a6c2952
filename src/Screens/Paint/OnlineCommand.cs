/*
 * Base for commands that need a live game connection. Execution runs Handle only while the craft
 * service is connected, and otherwise shows a not-connected message that names the command.
 * Callers can pass a completion callback through Execute. Subclasses get a progress dialog to
 * show, update and close in that order.
 */
using System;
using PaintCraft.Services;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public abstract class OnlineCommand
        : PaintViewModelCommand
    {
        /// <summary>
        /// Inserted into the not-connected message so the user sees which command needed the
        /// connection.
        /// </summary>
        private readonly string description;

        protected OnlineCommand(string description)
        {
            this.description = description;
        }

        protected MessageViewModel ProgressDialog { get; set; }

        /// <summary>
        /// Called once the work is done. A callback handed to Execute, as chat commands do,
        /// becomes it.
        /// </summary>
        public Action<string> CompletedFeedback { get; set; }

        public override void Execute(object parameter)
        {
            // Any other parameter, including null, leaves an earlier callback in place.
            if (parameter is Action<string> completedFeedback)
            {
                this.CompletedFeedback = completedFeedback;
            }
            base.Execute(parameter);
        }

        /// <summary>
        /// Overrides the base license gate, so the connection state alone decides whether Handle
        /// runs.
        /// </summary>
        protected override void ExecuteCommand()
        {
            if (ServiceProvider.GetService<ICraftService>().IsConnected)
            {
                this.Handle();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    this.Editor.SelectedDialog = new MessageViewModel(this.Editor, string.Format(Resources.Strings.NoConnectedMessage, this.description));
                });
            }
        }

        /// <summary>
        /// Keeps the dialog in ProgressDialog so the update and close calls can find it later. It
        /// has no cancel button, and its progress runs up to maxValue.
        /// </summary>
        protected virtual void ShowProgress(string message, int maxValue)
        {
            var paint = ServiceProvider.GetService<IShellService>().Controller;
            this.ProgressDialog = new MessageViewModel(paint, message)
            {
                IsCancelVisible = false,
                ProgressMax = maxValue,
                HasProgress = true
            };
            paint.SelectedDialog = this.ProgressDialog;
        }

        protected void UpdateProgress(string message, int value)
        {
            // Updates that come before ShowProgress, or from a command that never showed a dialog,
            // are ignored.
            if (this.ProgressDialog == null)
            {
                return;
            }
            this.ProgressDialog.Message = message;
            this.ProgressDialog.SetProgress(value);
        }

        protected void CloseProgress()
        {
            var paint = ServiceProvider.GetService<IShellService>().Controller;
            // Clears the dialog only if it is still this command's progress dialog, so a dialog
            // opened in the meantime stays.
            if (paint.SelectedDialog == this.ProgressDialog)
            {
                paint.SelectedDialog = null;
            }
        }
    }
}
