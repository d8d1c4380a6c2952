using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using PaintCraft;
using PaintCraft.Controls;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Host;
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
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

        // ---- a user's taps through the app, shared by the test files ----

        /// <summary>Closes the open dialogs, each inner one first, as their Cancel does.</summary>
        public static void CloseDialogs() => Run(() =>
        {
            while (Controller.SelectedDialog != null)
            {
                var dialog = Controller.SelectedDialog;
                while (dialog.SelectedDialog != null)
                    dialog = dialog.SelectedDialog;
                dialog.Cancel();
            }
        });

        /// <summary>Taps the bar's command with this image, as the bar's button does.</summary>
        public static void TapBar(IEnumerable<ICommand> bar, string image) => Run(() =>
        {
            var command = bar.OfType<VisualCommand>().Single(c => c.Image == image);
            Assert.True(command.CanExecute(null), image + " is disabled");
            command.Execute(null);
        });

        /// <summary>Waits until the open dialog (of the app, or of the owner dialog) is a T, and returns it.</summary>
        public static T Dialog<T>(DialogViewModel owner = null) where T : DialogViewModel
        {
            WaitFor(() => (owner == null ? Controller.SelectedDialog : owner.SelectedDialog) is T);
            return Get(() => (T)(owner == null ? Controller.SelectedDialog : owner.SelectedDialog));
        }

        /// <summary>The dialog's OK, which must be enabled.</summary>
        public static void Ok(DialogViewModel dialog) => Run(() =>
        {
            Assert.True(dialog.OkCommand.CanExecute(null));
            dialog.OkCommand.Execute(null);
        });

        /// <summary>
        /// Leaves no dialog open, then New → the dialog → OK with the radio button of the kind, and
        /// returns the new document.
        /// </summary>
        public static T NewDocument<T>(DocumentType type) where T : DocumentViewModel
        {
            CloseDialogs();
            Run(() => Controller.Filebar.OfType<NewDocumentCommand>().Single().Execute(null));
            WaitFor(() => Controller.SelectedDialog is NewDocumentDialogViewModel || Controller.SelectedDialog is MessageViewModel);
            // Unsaved changes of an earlier test: No discards them and goes on.
            Run(() => (Controller.SelectedDialog as MessageViewModel)?.NoCommand.Execute(null));
            var dialog = Dialog<NewDocumentDialogViewModel>();
            // The radio buttons offer image, GIF and animation, in the order of DocumentType.
            Run(() => dialog.View.Descendants().OfType<RadioButton>().ElementAt((int)type).IsChecked = true);
            Ok(dialog);
            Assert.Equal(type, Get(() => Controller.SelectedDocument.Type));
            return Get(() => Assert.IsAssignableFrom<T>(Controller.SelectedDocument));
        }

        /// <summary>
        /// Saves through the save dialog and waits for the file, which is written after Save
        /// returns; a file left by an earlier save is removed first.
        /// </summary>
        public static string SaveAs(string name)
        {
            var path = Path.Combine(Designs, name + Get(() => Controller.SelectedDocument.ExtensionFile));
            if (File.Exists(path)) File.Delete(path);
            Run(() => Controller.Filebar.OfType<SaveDocumentCommand>().Single().Execute(null));
            var save = Dialog<SaveDialogViewModel>();
            Run(() => save.View.Descendants().OfType<Entry>().Single().Text = name);
            Ok(save);
            ReadWhenWritten(path);
            return path;
        }

        /// <summary>A tap on the file's row (its name with the extension) in the open dialog's list.</summary>
        public static void SelectFile(OpenDialogViewModel open, string name)
        {
            Run(() => open.View.Descendants().OfType<ListView>().Single().SelectedItem
                = open.Files.Single(f => Path.GetFileName(f.FileName) == name));
            Assert.Equal(name, Get(() => Path.GetFileName(open.SelectedFile.FileName)));
        }

        /// <summary>Open in the file bar, the file's row in the dialog's list, OK.</summary>
        public static void OpenFile(string name)
        {
            Run(() => Controller.Filebar.OfType<OpenDocumentCommand>().Single().Execute(null));
            var open = Dialog<OpenDialogViewModel>();
            SelectFile(open, name);
            Ok(open);
        }

        /// <summary>The file's bytes (a name alone is in Designs), once the app's asynchronous write has closed it.</summary>
        public static byte[] ReadWhenWritten(string file)
        {
            var path = Path.Combine(Designs, file);
            WaitFor(() => IsWritten(path));
            return File.ReadAllBytes(path);
        }

        /// <summary>The writer holds the file exclusively until it is done.</summary>
        private static bool IsWritten(string path)
        {
            try
            {
                using (var file = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return file.Length > 0;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// What the device stand-ins print while the action runs and, when a text is given, until
        /// they have printed it.
        /// </summary>
        public static string Printed(Action action, string until = null)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(writer));
            try
            {
                action();
                if (until != null)
                    WaitFor(() => writer.ToString().Contains(until));
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }

        /// <summary>Chooses the tool and touches the pixel (x, y) of the canvas.</summary>
        public static void Draw(PaintTool tool, int x, int y) => Draw(tool, x, y, x, y);

        /// <summary>Chooses the tool, presses on the pixel (x, y), moves to (toX, toY) and lifts there.</summary>
        public static void Draw(PaintTool tool, int x, int y, int toX, int toY)
        {
            Run(() => Controller.Toolbar.OfType<ToolCommand>().Single(t => t.Tool == tool).Execute(null));
            Run(() =>
            {
                var canvas = Find<BitmapCanvasControl>();
                var effect = canvas.Effects.OfType<TouchEffect>().Single();
                // The canvas fits the bitmap to its width.
                var zoom = canvas.Width / Controller.GetBitmap().Width;
                var point = new Point((x + 0.5) * zoom, (y + 0.5) * zoom);
                var end = new Point((toX + 0.5) * zoom, (toY + 0.5) * zoom);
                effect.OnTouchAction(canvas, new TouchActionEventArgs(1, TouchActionType.Pressed, point, true));
                if (end != point)
                    effect.OnTouchAction(canvas, new TouchActionEventArgs(1, TouchActionType.Moved, end, true));
                effect.OnTouchAction(canvas, new TouchActionEventArgs(1, TouchActionType.Released, end, false));
            });
        }

        /// <summary>
        /// Taps or long-presses the list's item as the platform does: the item's view is built from
        /// the list's item template and added as the platform's renderer adds it, and its effect
        /// reports the touch.
        /// </summary>
        public static void TapItem(TurboCollectionView list, object item, bool longPress = false) => Run(() =>
        {
            var container = list.Containers.FirstOrDefault(c => c.BindingContext == item);
            if (container == null)
            {
                container = (Element)list.ItemTemplate.CreateContent();
                container.BindingContext = item;
                list.AddLogicalChild(container);
            }
            var effect = container.Effects.OfType<TurboCollectionEffect>().Single();
            if (longPress)
            {
                effect.LongTouch(container, new TurboCollectionViewLongPressArgs());
            }
            else
            {
                effect.Touch(container);
            }
        });
    }
}
