/*
 * Drives the running app through TestApp to check how documents are saved, reopened, resized,
 * cloned, deleted, opened by code and shared, and how dialogs replace one another. Steps that
 * touch the app's views and view models go through TestApp.Run or TestApp.Get, while file checks
 * run directly. All tests share one app, so each test begins by making or using a known document,
 * and Dispose resets it afterwards. The opening-by-code tests start TemplatesServer, a local HTTP
 * listener whose address goes into PAINTCRAFT_TEMPLATES_URL. They reach the open and code dialogs
 * through the OpenByCode helper.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using PaintCraft;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Paint.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so the reset also runs
    /// when a test fails.
    /// </summary>
    public class DocumentTests : IDisposable
    {
        /// <summary>Each test leaves the app as it starts: a new 30×30 image and no dialog.</summary>
        public void Dispose() => TestApp.NewDocument<DocumentViewModel>(DocumentType.Image);

        [Fact]
        public void SavedImageOpensWithTheDrawnPixels()
        {
            TestApp.NewDocument<DocumentViewModel>(DocumentType.Image);
            DrawAt(5, 5);
            // The bytes are captured before the document is replaced. The Contains check makes
            // sure the tap really drew, so the byte comparison at the end can't pass on a blank
            // image.
            var drawn = TestApp.Get(() => TestApp.Controller.GetBitmap().Copy());
            Assert.Contains(drawn.Pixels, p => p != SKColors.White);

            TestApp.SaveAs("a");

            // Switching to a GIF document takes the image off the canvas, so the pixels checked
            // after opening can only come from the saved file.
            TestApp.NewDocument<DocumentViewModel>(DocumentType.GIF);

            // SaveAs("a") wrote an image document, which is opened by its .pcf name.
            TestApp.OpenFile("a.pcf");

            Assert.IsType<ImageDocumentViewModel>(TestApp.Get(() => TestApp.Controller.SelectedDocument));
            Assert.Equal(drawn.Bytes, TestApp.Get(() => TestApp.Controller.GetBitmap().Bytes));
        }

        [Fact]
        public void ResizeGivesTheTypedSize()
        {
            TestApp.NewDocument<DocumentViewModel>(DocumentType.Image);
            // 30 is the width of a new image, checked so the resize below is known to change it.
            Assert.Equal(30, TestApp.Get(() => TestApp.Controller.GetBitmap().Width));

            // The resize dialog is opened from the document bar, not from the file bar that Tap<T>
            // searches.
            TestApp.Run(() => TestApp.Controller.Documentbar.OfType<OpenResizeDialogCommand>().Single().Execute(null));
            var resize = TestApp.Dialog<ResizeDialogViewModel>();
            TestApp.Run(() =>
            {
                // The first Entry takes the width and the second the height, as the (40, 20) check
                // at the end shows.
                var entries = resize.View.Descendants().OfType<Entry>().ToList();
                entries[0].Text = "40";
                entries[1].Text = "20";
            });
            TestApp.Ok(resize);

            Assert.Equal((40, 20), TestApp.Get(() => (TestApp.Controller.GetBitmap().Width, TestApp.Controller.GetBitmap().Height)));
        }

        [Fact]
        public void CloneAndDeleteInTheOpenDialogMakeAndRemoveFiles()
        {
            TestApp.NewDocument<DocumentViewModel>(DocumentType.Image);
            TestApp.SaveAs("copied");
            // SaveAs("copied") makes copied.pcf, and its clone is expected under the name with _1
            // added. A leftover from an earlier run is deleted so the existence check proves this
            // run made it.
            var clone = Path.Combine(TestApp.Designs, "copied_1.pcf");
            if (File.Exists(clone)) File.Delete(clone);

            Tap<OpenDocumentCommand>();
            var open = TestApp.Dialog<OpenDialogViewModel>();
            try
            {
                TestApp.SelectFile(open, "copied.pcf");
                TestApp.Run(() => open.CloneCommand.Execute(null));
                Assert.True(File.Exists(clone));
                // After cloning, the dialog's selection moves to the new file, which is why Delete
                // next removes the clone and not copied.pcf.
                Assert.Equal(clone, TestApp.Get(() => open.SelectedFile.FileName));

                TestApp.Run(() => open.DeleteCommand.Execute(null));
                Assert.False(File.Exists(clone));
                Assert.DoesNotContain(TestApp.Get(() => open.Files.ToList()), f => f.FileName == clone);
            }
            finally
            {
                // Closing in finally keeps the open dialog from lasting into the next test when an
                // assertion fails.
                TestApp.Run(() => open.CancelCommand.Execute(null));
            }
        }

        [Theory]
        [InlineData("castle", DocumentType.Image)]
        [InlineData("castle.gif", DocumentType.GIF)]
        [InlineData("castle.anim", DocumentType.Animation)]
        public void OpenByCodeOpensTheKindItsCodeNames(string code, DocumentType type)
        {
            TestApp.NewDocument<DocumentViewModel>(type);
            // SaveAs returns the saved path. The file is read back as Base64, which is the text
            // the templates server returns.
            var content = Convert.ToBase64String(File.ReadAllBytes(TestApp.SaveAs("template" + type)));
            // A fresh image goes on screen, so the document checked at the end must be the one
            // loaded from the server.
            TestApp.NewDocument<DocumentViewModel>(DocumentType.Image);

            // The served file is the code plus .txt; for example, castle.gif is requested as
            // /templates/castle.gif.txt.
            using (new TemplatesServer(code + ".txt", content))
            {
                OpenByCode(code);
                // The download finishes later, so the test polls until the selected document
                // carries the code as its file name.
                TestApp.WaitFor(() => TestApp.Controller.SelectedDocument.FileName == code);
            }

            Assert.Equal(type, TestApp.Get(() => TestApp.Controller.SelectedDocument.Type));
            Assert.Null(TestApp.Get(() => TestApp.Controller.SelectedDialog));
        }

        [Fact]
        public void OpenByAWrongCodeShowsTheErrorMessage()
        {
            TestApp.NewDocument<DocumentViewModel>(DocumentType.Image);
            var document = TestApp.Get(() => TestApp.Controller.SelectedDocument);

            // Only castle.txt is served, so the request for nothing.txt gets the server's 404.
            using (new TemplatesServer("castle.txt", "AAAA"))
            {
                OpenByCode("nothing");
                TestApp.WaitFor(() => TestApp.Controller.SelectedDialog is MessageViewModel);
            }

            Assert.Equal(Strings.ErrorCode, TestApp.Get(() => ((MessageViewModel)TestApp.Controller.SelectedDialog).Message));
            // The failed download leaves the current document in place.
            Assert.Same(document, TestApp.Get(() => TestApp.Controller.SelectedDocument));
            // The message is closed so no dialog remains for the next test.
            TestApp.Ok(TestApp.Get(() => TestApp.Controller.SelectedDialog));
        }

        [Fact]
        public void ShareWritesTheBase64IntoTheShareFolder()
        {
            TestApp.NewDocument<DocumentViewModel>(DocumentType.Image);
            DrawAt(5, 5);
            TestApp.SaveAs("mywithshare");
            TestApp.NewDocument<DocumentViewModel>(DocumentType.Image);
            // A new, unsaved image has no Share command in the file bar; it appears once a saved
            // file is open.
            Assert.Empty(TestApp.Get(() => TestApp.Controller.Filebar.OfType<ShareDocumentCommand>().ToList()));
            TestApp.OpenFile("mywithshare.pcf");

            // The share file takes the document name without its extension. Any old copy is
            // removed so the read below sees only this tap's output.
            var shared = Path.Combine(ServiceProvider.GetService<IFileService>().ShareDirectory, "mywithshare");
            if (File.Exists(shared)) File.Delete(shared);
            TestApp.Printed(() => Tap<ShareDocumentCommand>(), "share: " + shared);

            var saved = File.ReadAllBytes(Path.Combine(TestApp.Designs, "mywithshare.pcf"));
            // Trim drops whitespace around the text, such as a trailing line break, before
            // decoding. The decoded bytes must equal the saved .pcf byte for byte.
            Assert.Equal(saved, Convert.FromBase64String(File.ReadAllText(shared).Trim()));
        }

        /// <summary>Yes goes on to save, No goes on to the new document, Cancel stops.</summary>
        [Theory]
        [InlineData(DialogResult.Ok, typeof(SaveDialogViewModel))]
        [InlineData(DialogResult.No, typeof(NewDocumentDialogViewModel))]
        [InlineData(DialogResult.Cancel, null)]
        public void SwitchingWithUnsavedChangesAsksFirst(DialogResult answer, Type next)
        {
            TestApp.NewDocument<DocumentViewModel>(DocumentType.Image);
            // Drawing marks the document dirty, which makes New Document ask before switching.
            DrawAt(5, 5);
            var document = TestApp.Get(() => TestApp.Controller.SelectedDocument);
            Assert.True(TestApp.Get(() => document.IsDirty));

            Tap<NewDocumentCommand>();
            var question = TestApp.Dialog<MessageViewModel>();
            Assert.Equal(Strings.CloseDocumentMessage, TestApp.Get(() => question.Message));
            TestApp.Run(() =>
            {
                switch (answer)
                {
                    case DialogResult.Ok: question.OkCommand.Execute(null); break;
                    case DialogResult.No: question.NoCommand.Execute(null); break;
                    // Any other answer, here Cancel, goes through the cancel command.
                    default: question.CancelCommand.Execute(null); break;
                }
            });

            // The next dialog is set on the main loop after the question closes.
            TestApp.Run(() => { });
            Assert.Equal(next, TestApp.Get(() => TestApp.Controller.SelectedDialog?.GetType()));
            // Whatever the answer, the document is not replaced yet, because Ok and No only lead
            // to the next dialog.
            Assert.Same(document, TestApp.Get(() => TestApp.Controller.SelectedDocument));
            // The follow-up dialog, when there is one, is cancelled. With Cancel there is none,
            // and the ?. skips the call.
            TestApp.Run(() => TestApp.Controller.SelectedDialog?.CancelCommand.Execute(null));
        }

        [Fact]
        public void ADialogOpenedOverAnotherTakesItsPlace()
        {
            // No new document is made here; the test uses the image left on screen, with nothing
            // drawn on it.
            Tap<OpenDocumentCommand>();
            TestApp.Dialog<OpenDialogViewModel>();
            Tap<NewDocumentCommand>();
            // PartDialog holds exactly one child, the new dialog's view, so the open dialog's view
            // was taken out rather than left beneath it.
            TestApp.Run(() => Assert.Same(TestApp.Controller.SelectedDialog.View,
                Assert.Single(TestApp.Find<BubblePaint>().FindByName<DialogContentView>("PartDialog").Children)));
        }

        // Helpers

        private static void OpenByCode(string code)
        {
            // Reaches the code dialog through the open dialog's Code command. The code dialog has
            // one Entry, and OK submits what was typed.
            Tap<OpenDocumentCommand>();
            var open = TestApp.Dialog<OpenDialogViewModel>();
            TestApp.Run(() => open.CodeCommand.Execute(null));
            var dialog = TestApp.Dialog<CodeDialogViewModel>();
            TestApp.Run(() => dialog.View.Descendants().OfType<Entry>().Single().Text = code);
            TestApp.Ok(dialog);
        }

        /// <summary>
        /// Commands are looked up in the file bar by type and run on the main loop. Single fails
        /// the test when the bar has none or more than one.
        /// </summary>
        private static void Tap<T>() where T : ICommand
            => TestApp.Run(() => TestApp.Controller.Filebar.OfType<T>().Single().Execute(null));

        /// <summary>A tap on the canvas at a point in view units.</summary>
        private static void DrawAt(double x, double y)
        {
            // Sends a press and a release at the same point with touch id 1 straight to the
            // canvas's TouchEffect, so the active tool receives a tap without a real touch.
            TestApp.Run(() =>
            {
                var canvas = TestApp.App.MainPage.Descendants().OfType<BitmapCanvasControl>().Single();
                var touch = canvas.Effects.OfType<TouchEffect>().Single();
                touch.OnTouchAction(canvas, new TouchActionEventArgs(1, TouchActionType.Pressed, new Point(x, y), true));
                touch.OnTouchAction(canvas, new TouchActionEventArgs(1, TouchActionType.Released, new Point(x, y), false));
            });
        }

        /// <summary>
        /// A local templates host: serves one file as text and answers 404 to anything else, with
        /// PAINTCRAFT_TEMPLATES_URL pointing at it until disposed.
        /// </summary>
        private sealed class TemplatesServer : IDisposable
        {
            private const string Variable = "PAINTCRAFT_TEMPLATES_URL";
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Read when the server is made, so Dispose can put the variable back. Restoring null
            /// removes it.
            /// </summary>
            private readonly string previous = Environment.GetEnvironmentVariable(Variable);

            public TemplatesServer(string file, string content)
            {
                // Binding to port 0 lets the OS pick a free loopback port. The probe is stopped at
                // once so HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                // HttpListener prefixes must end in a slash. The app is pointed at this address
                // only after the listener has started.
                var address = $"http://127.0.0.1:{port}/templates/";
                listener.Prefixes.Add(address);
                listener.Start();
                Environment.SetEnvironmentVariable(Variable, address);
                // Serving runs on the thread pool so the constructor returns while requests are
                // answered.
                Task.Run(() => Serve(file, Encoding.UTF8.GetBytes(content)));
            }

            private async Task Serve(string file, byte[] body)
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContextAsync throws once Dispose closes the listener, which ends the
                        // loop.
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    // Only the exact path of the one file gets the body, with the default status
                    // 200. Anything else gets 404 with no body.
                    if (context.Request.Url.AbsolutePath == "/templates/" + file)
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }

                    // Closing the response sends it, and the loop moves on to the next request.
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                // The variable is restored before the listener closes, so nothing read afterwards
                // points at the closed server.
                Environment.SetEnvironmentVariable(Variable, previous);
                listener.Close();
            }
        }
    }
}
