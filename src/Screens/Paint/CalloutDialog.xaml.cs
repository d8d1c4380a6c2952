/*
 * Shows a one-time callout message at a given point and remembers its dismissal on disk. The view
 * model binds itself to a new CalloutDialog, and pressing OK writes a marker file named by the
 * callout key, which IsActive checks.
 */
using PaintCraft.Services;
using System;
using System.Drawing;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalloutDialog : ContentView
    {
        public CalloutDialog()
        {
            InitializeComponent();
        }
    }

    public class CalloutViewModel : DialogViewModel
    {
        private string calloutId;

        /// <summary>
        /// One marker file per callout key sits in a Callout folder under the documents folder.
        /// </summary>
        private static string CalloutDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Callout");

        public CalloutViewModel(PaintViewModel owner, string key, string message, System.Drawing.Point location) : base(owner, null)
        {
            calloutId = key;
            Message = message;
            Location = location;
            View = new CalloutDialog { BindingContext = this };
        }

        public System.Drawing.Point Location { get; private set; }
        public string Message { get; set; }

        public static bool IsActive(string id)
        {
            var path = Path.Combine(CalloutDirectory, id);
            // Active only while the marker is absent, so a never-dismissed key returns true.
            return !ServiceProvider.GetService<IFileService>().Exist(path);
        }

        protected override void OnOkCommand()
        {
            base.OnOkCommand();
            var path = Path.Combine(CalloutDirectory, calloutId);
            // After this, IsActive for the same key returns false.
            ServiceProvider.GetService<IFileService>().Save(path, "done");
        }
    }

}
