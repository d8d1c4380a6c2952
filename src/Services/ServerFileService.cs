/*
 * Downloads a file on a background task and reports the outcome on the main thread.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PaintCraft.Services {
    public class ServerFileService : IServerFileService {
        public void DownloadFile(string url, Action<bool, byte[]> feedback) {
            Task.Run(() => {
                bool success = false;
                byte[] data = null;
                try {
                    using(var client = new WebClient()) {
                        data = client.DownloadData(new Uri(url));
                    }
                    // An empty download counts as a failure; any exception also gives false with
                    // null data.
                    success = data != null && data.Length != 0;
                } catch(Exception) {
                    success = false;
                    data = null;
                }
                // Feedback goes to the UI thread whether or not the download worked.
                Xamarin.Forms.Application.Current.Dispatcher.BeginInvokeOnMainThread(() => {
                    feedback.Invoke(success, data);
                });
            });
        }
    }
}
