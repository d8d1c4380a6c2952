/*
 * UI command that asks the connected game for the player's position and passes it to the supplied
 * callback.
 */
using System;
using PaintCraft.Screens.Paint;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands {
    public class GetLocationCommand : PaintViewModelCommand {
        private Action<Position> callback;

        public GetLocationCommand(Action<Position> callback) {
            this.callback = callback;
            // Refreshes the enabled state at once; CanExecute is true only while a client is
            // connected.
            this.RaiseCanExecute();
        }
        
        public override bool CanExecute(object parameter) {
            return ServiceProvider.GetService<ICraftService>().IsConnected;
        }

        protected override void Handle() {
            ServiceProvider.GetService<ICraftService>().Query(new GetPlayerLocation(), (o) => OnLocation(o));
        }

        private void OnLocation(object result) {
            // A reply that is not a Position reaches the callback as null.
            callback?.Invoke(result as Position);
        }
    }
}
