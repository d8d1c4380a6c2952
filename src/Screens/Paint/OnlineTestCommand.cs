/*
 * Sends a text command, built on demand by a delegate, to the game through the craft service, with
 * replies going to an optional feedback callback. The command is enabled only while connected and
 * while the optional extra predicate allows it.
 */
using PaintCraft.Services;
using System;

namespace PaintCraft.Screens.Paint
{
    public class OnlineTestCommand
        : PaintViewModelCommand
    {
        private readonly Func<string> command;
        private readonly Func<bool> canExecute;
        private readonly Action<string> feedback;

        public OnlineTestCommand(Func<string> command)
            : this(command, null, null)
        {
        }

        public OnlineTestCommand(Func<string> command, Func<bool> canExecute, Action<string> feedback = null)
        {
            this.command = command;
            this.canExecute = canExecute;
            this.feedback = feedback;

            this.RaiseCanExecute();
        }

        public override bool CanExecute(object parameter)
        {
            // A null predicate counts as always true, so only the connection matters.
            return ServiceProvider.GetService<ICraftService>().IsConnected && (this.canExecute == null || this.canExecute());
        }

        /// <summary>
        /// Replaces the base execution, so no license check applies, and the connection is checked
        /// again at run time.
        /// </summary>
        protected override void ExecuteCommand()
        {
            if (ServiceProvider.GetService<ICraftService>().IsConnected)
            {
                var command = this.command();
                // A null result from the delegate means there is nothing to send.
                if(command != null)
                {
                    ServiceProvider.GetService<ICraftService>().Execute(command, this.feedback);
                }
            }
        }
    }
}
