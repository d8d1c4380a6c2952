using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PaintCraft;
using PaintCraft.Host;
using PaintCraft.Screens.Paint;
using PaintCraft.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Paint.Tests
{
    /// <summary>
    /// The app, started once per test run as the host starts it, with its designs in a fresh home folder.
    /// </summary>
    public static class TestApp
    {
        private static readonly Lazy<App> app = new Lazy<App>(() =>
        {
            var home = Path.Combine(Path.GetTempPath(), "paint-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            var started = Platform.Start(400, 800);
            Platform.Run(() =>
            {
                StartDocument = started.Controller.SelectedDocument;
                StartDialog = started.Controller.SelectedDialog;
            });
            return started;
        });

        /// <summary>The document the app started with, before any test changed it.</summary>
        public static PaintCraft.Screens.Paint.Documents.DocumentViewModel StartDocument { get; private set; }

        /// <summary>The dialog the app started with.</summary>
        public static DialogViewModel StartDialog { get; private set; }

        public static App App => app.Value;

        public static PaintViewModel Controller => App.Controller;

        public static string Designs => ServiceProvider.GetService<IFileService>().DefaultDirectory;

        public static void Run(Action action) => Platform.Run(() => { _ = App; action(); });

        public static T Get<T>(Func<T> read)
        {
            T value = default;
            Run(() => value = read());
            return value;
        }

        /// <summary>Waits until the condition, read on the main loop, holds.</summary>
        public static void WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!Get(condition))
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting");
                Thread.Sleep(20);
            }
        }

        public static T Find<T>() where T : Element
            => Get(() => App.MainPage.Descendants().OfType<T>().FirstOrDefault());

        /// <summary>Connects the game stand-in and waits until the app counts it connected.</summary>
        public static async Task<Game.GameClient> Connect(double rotation = 0)
        {
            _ = App;
            var game = new Game.GameClient(rotation: rotation);
            await game.Connect(new Uri("ws://localhost:3000"));
            WaitFor(() => Controller.IsConnected);
            return game;
        }

        public static async Task Disconnect(Game.GameClient game)
        {
            await game.Close();
            await Task.WhenAny(game.Completion, Task.Delay(10000));
            WaitFor(() => !Controller.IsConnected);
        }

        /// <summary>Waits until the game has received a command line that holds the text.</summary>
        public static string WaitForCommand(Game.GameClient game, string text, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (true)
            {
                var line = game.CommandLines.FirstOrDefault(l => l.Contains(text));
                if (line != null) return line;
                Assert.True(DateTime.UtcNow < end, "the game never received: " + text);
                Thread.Sleep(20);
            }
        }
    }
}
