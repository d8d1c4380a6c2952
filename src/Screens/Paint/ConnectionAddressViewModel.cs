/*
 * Builds a dialog that lists the addresses at which the craft service can be reached. The local
 * connection path is always listed first. The remote path is added only when it can be read and
 * does not contain "localhost". Confirming the dialog notifies the owner and minimizes the paint
 * controller.
 */
using PaintCraft.Resources;
using PaintCraft.Services;
using System.Collections.Generic;

namespace PaintCraft.Screens.Paint
{
    public class ConnectionAddressViewModel : DialogViewModel
    {
        /// <summary>
        /// Holds one or two entries, the local path first and then the optional remote one.
        /// </summary>
        public List<ConnectionInfo> Connections { get; } = new List<ConnectionInfo>();

        public ConnectionAddressViewModel(PaintViewModel owner) : base(owner, Strings.CraftConnection)
        {
            OkText = Strings.Bubble;
            // Runs before the view is created, so the list is already filled when it is bound.
            InitializeConnections();
            View = new ConnectionAddressDialog { BindingContext = this };
        }

        /// <summary>
        /// Reads the service again on every get, so it always shows the current local path.
        /// </summary>
        public string ConnectionAddress
            => ServiceProvider.GetService<ICraftService>().ConnectionPath;

        protected override void OnOkCommand()
        {
            Owner.OnDialogClosed(this);
            Controller.IsMinimized = true;
        }

        private void InitializeConnections()
        {
            var craftService = ServiceProvider.GetService<ICraftService>();
            Connections.Add(new ConnectionInfo
            {
                Message = Strings.ConnectionMessage,
                Connection = craftService.ConnectionPath,
                Help = Strings.ConnectionMessageAdditional
            });
            // Any exception while reading the remote path is swallowed, so the dialog still opens
            // with the local entry.
            try
            {
                var remote = craftService.RemoteConnectionPath;
                // A remote path that contains "localhost" is not useful to others, so it is not
                // listed.
                if (remote.Contains("localhost"))
                {
                    return;
                }
                Connections.Add(new ConnectionInfo
                {
                    Message = Strings.ConnectionMessage,
                    Connection = remote,
                    Help = Strings.RemoteConnectionMessageAdditional
                });
            }
            catch
            {
            }
        }

        public class ConnectionInfo
        {
            public string Message { get; set; }
            public string Connection { get; set; }
            public string Help { get; set; }
        }
    }
}
