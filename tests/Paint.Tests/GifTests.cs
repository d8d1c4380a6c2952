/*
 * Checks the GIF editor through the running app. It covers frames in the frames bar and the frame
 * selection bar with its Move, Clone, Delete and Preview commands. It also covers the preview
 * dialog's playback, saving and reopening, pixel selection on a frame, and GifRender playing a
 * sprite beside a trigger. Most tests make a new GIF document through TestApp and work on its
 * DynamicTools, whose Frames list holds the frames and whose active frame's bitmap is the canvas
 * bitmap. Helpers open the frames bar when it is closed, grow the document by cloning, tap or
 * long-press thumbnails, and find selection-bar commands by their image name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using PaintCraft;
using PaintCraft.Controls;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Dialogs.Preview;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;
using static PaintCraft.Screens.Paint.DynamicToolsViewModel;

namespace Paint.Tests
{
    /// <summary>
    /// There is no Dispose here, so each test sets its own state by making a new GIF document. The
    /// one test that doesn't works on GifRender alone.
    /// </summary>
    public class GifTests
    {
        private static PaintViewModel Editor => TestApp.Controller;

        [Fact]
        public void NewGifStartsWithOneWhiteFrameOnTheCanvas()
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;

            TestApp.Run(() =>
            {
                var frame = Assert.Single(tools.Frames);
                Assert.Same(frame, tools.ActiveFrame);
                Assert.Equal(new[] { frame }, tools.SelectedFrames);
                // This is the same instance, not merely equal pixels, so the canvas draws straight
                // into the active frame's bitmap.
                Assert.Same(frame.Image.Bitmap, Editor.GetBitmap());
                // 20×20 is the size of a new GIF, against 30×30 for a new image.
                Assert.Equal(new SKSizeI(20, 20), Editor.GetBitmap().Info.Size);
                Assert.All(Editor.GetBitmap().Pixels, p => Assert.Equal(SKColors.White, p));
            });
        }

        [Fact]
        public void PanelCommandShowsTheFramesBarAndItsTools()
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            // The bar and the content are looked up once, and the checks below read their state
            // after each toggle.
            var bar = TestApp.Get(() => TestApp.Find<BubblePaint>().FindByName<Grid>("PartDynamicToolbar"));
            var content = TestApp.Get(() => TestApp.Find<BubblePaint>().FindByName<View>("PartContent"));
            var frameTools = new ICommand[] { tools.PreviewCommand, tools.CloneCommand, tools.DeleteCommand };

            // The panel command toggles. The first run shows the bar and adds the frame tools to
            // the main bar; the second hides the bar and takes the tools away.
            TestApp.Run(() => Editor.Mainbar.OfType<GifPanelCommand>().Single().Execute(null));
            TestApp.Run(() =>
            {
                Assert.True(bar.IsVisible);
                Assert.Same(tools.View, Assert.Single(bar.Children));
                Assert.All(frameTools, c => Assert.Contains(c, Editor.Mainbar));
            });

            TestApp.Run(() => Editor.Mainbar.OfType<GifPanelCommand>().Single().Execute(null));
            TestApp.Run(() =>
            {
                Assert.False(bar.IsVisible);
                Assert.Empty(bar.Children);
                Assert.All(frameTools, c => Assert.DoesNotContain(c, Editor.Mainbar));
            });

            // Shown again along the bottom of the upright screen, the bar still has the canvas end above it.
            TestApp.Run(() => Editor.Mainbar.OfType<GifPanelCommand>().Single().Execute(null));
            TestApp.Run(() => Assert.Equal(66, content.Margin.Bottom));
        }

        [Fact]
        public void TappingAFrameShowsItAndEditsGoIntoTheActiveFrame()
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            // One clone gives two white frames, since it is copied before any drawing.
            AddFrames(tools, 1);
            Assert.Equal(2, TestApp.Get(() => tools.Frames.Count));

            Tap(tools, 1);
            TestApp.Draw(PaintTool.Pen, 5, 5);
            // Drawing after tapping frame 1 changes that frame's bitmap directly.
            TestApp.Run(() => Assert.NotEqual(SKColors.White, tools.Frames[1].Image.Bitmap.GetPixel(5, 5)));

            Tap(tools, 0);
            TestApp.Run(() =>
            {
                Assert.Same(tools.Frames[0], tools.ActiveFrame);
                // Frame 0 stays white at (5, 5) because the pen stroke went only into frame 1.
                Assert.Equal(SKColors.White, Editor.GetBitmap().GetPixel(5, 5));
            });

            Tap(tools, 1);
            TestApp.Run(() =>
            {
                // Back on frame 1, the canvas shows its stroke again.
                Assert.Equal(tools.Frames[1].Image.Bitmap.Pixels, Editor.GetBitmap().Pixels);
                Assert.NotEqual(SKColors.White, Editor.GetBitmap().GetPixel(5, 5));
            });

            // A long press starts the multiple selection; the next one adds its frame.
            Tap(tools, 0, longPress: true);
            Tap(tools, 1, longPress: true);
            TestApp.Run(() => Assert.Equal(new object[] { tools.Frames[0], tools.Frames[1] }, tools.SelectedFrames));
        }

        [Fact]
        public void MovePutsTheSelectedFrameAtTheStart()
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            // This makes three frames, and the third is tapped so it alone is selected.
            AddFrames(tools, 2);
            var frames = TestApp.Get(() => tools.Frames.ToList());

            Tap(tools, 2);
            OpenMoveTo(clone: false);
            // OK with the dialog as it opens moves the selected frame to the start, as the order
            // below shows.
            TestApp.Run(() => Editor.SelectedDialog.OkCommand.Execute(null));

            TestApp.Run(() =>
            {
                Assert.Null(Editor.SelectedDialog);
                // The list taken before the move is reordered, and old frame 2 now comes first.
                Assert.Equal(new[] { frames[2], frames[0], frames[1] }, tools.Frames);
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PreviewPaintsEachFrameInTurnUntilClosed(bool closeByEditor)
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            AddFrames(tools, 1);
            // With no tap, the fill lands in frames[1], the clone made by AddFrames. Filling from
            // (5, 5) on a white frame colours (0, 0) too.
            TestApp.Draw(PaintTool.Fill, 5, 5);
            var filled = TestApp.Get(() => tools.Frames[1].Image.Bitmap.GetPixel(0, 0));
            Assert.NotEqual(SKColors.White, filled);

            TestApp.Run(() => tools.PreviewCommand.Execute(null));
            var dialog = TestApp.Get(() => Assert.IsType<PreviewDialogViewModel>(Editor.SelectedDialog));
            var canvas = TestApp.Get(() => dialog.View.Descendants().OfType<SKCanvasView>().Single());
            var seen = new List<SKColor>();
            // The preview is sampled at its centre on each poll until both frame colours have
            // appeared, within the 3000 limit passed to WaitFor.
            TestApp.WaitFor(() =>
            {
                seen.Add(CenterOf(canvas));
                return seen.Contains(SKColors.White) && seen.Contains(filled);
            }, 3000);

            // closeByEditor picks the editor's close command instead of the dialog's OK, and
            // either one must stop playback.
            TestApp.Run(() => (closeByEditor ? Editor.CloseDialogCommand : dialog.OkCommand).Execute(null));
            TestApp.Run(() => Assert.Null(Editor.SelectedDialog));
            var last = TestApp.Get(() => canvas.Snapshot);
            // After a 700 ms sleep, the snapshot must still be the same object, so nothing was
            // repainted after closing.
            Thread.Sleep(700);
            Assert.Same(last, TestApp.Get(() => canvas.Snapshot));
        }

        [Fact]
        public void SavedGifReopensWithItsFramesInOrder()
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            // Frames 1 and 2 get strokes at different points, so each frame differs from the
            // others and a reordering would show.
            AddFrames(tools, 2);
            Tap(tools, 1);
            TestApp.Draw(PaintTool.Pen, 1, 1);
            Tap(tools, 2);
            TestApp.Draw(PaintTool.Pen, 2, 2);
            // The pixel arrays are read per frame before saving, to compare against the frames
            // loaded from the file.
            var expected = TestApp.Get(() => tools.Frames.Select(f => f.Image.Bitmap.Pixels).ToList());

            TestApp.SaveAs("frames");
            // A GIF document is opened by its .pcgf name.
            TestApp.OpenFile("frames.pcgf");

            TestApp.Run(() =>
            {
                var reopened = Assert.IsType<GifDocumentViewModel>(Editor.SelectedDocument).DynamicTools;
                // A different DynamicTools instance shows the frames come from the file, not from
                // the document still in memory.
                Assert.NotSame(tools, reopened);
                Assert.Equal(expected, reopened.Frames.Select(f => f.Image.Bitmap.Pixels));
                // The reopened document shows its first frame on the canvas.
                Assert.Equal(expected[0], Editor.GetBitmap().Pixels);
            });
        }

        [Fact]
        public void PreviewOfTheSelectionPlaysOnlyTheSelectedFrames()
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            AddFrames(tools, 2);
            // Tapping frame 1 makes it the only selected frame. The fill colours it whole while
            // frames 0 and 2 stay white.
            Tap(tools, 1);
            TestApp.Draw(PaintTool.Fill, 5, 5);
            var filled = TestApp.Get(() => tools.Frames[1].Image.Bitmap.GetPixel(0, 0));

            TestApp.Run(() => SelectionCommand("PreviewFrame.png").Execute(null));
            var dialog = TestApp.Get(() => Assert.IsType<PreviewDialogViewModel>(Editor.SelectedDialog));
            var canvas = TestApp.Get(() => dialog.View.Descendants().OfType<SKCanvasView>().Single());
            try
            {
                var painted = TestApp.Get(() => canvas.Snapshot);
                // Waits for the first repaint after the dialog opens, so the samples below come
                // from playback and not from the canvas's first state.
                TestApp.WaitFor(() => canvas.Snapshot != painted);
                // Four samples taken 150 ms apart must all find the filled colour; a white centre
                // would mean an unselected frame was played.
                for (int i = 0; i < 4; i++)
                {
                    Thread.Sleep(150);
                    TestApp.Run(() => Assert.Equal(filled, CenterOf(canvas)));
                }
            }
            finally
            {
                TestApp.Run(() => dialog.OkCommand.Execute(null));
            }
        }

        /// <summary>
        /// Seven frames, the third to fifth selected (in reverse order); the dialog's fields are
        /// 1-based. The result lists each frame by its old index.
        /// </summary>
        [Theory]
        [InlineData("PartStartText", null, null, "2 3 4 0 1 5 6")]
        [InlineData("PartEndText", null, null, "0 1 5 6 2 3 4")]
        [InlineData("PartUpText", "PartUpDistance", "1", "0 1 5 2 3 4 6")]
        [InlineData("PartUpText", "PartUpDistance", "9", "0 1 5 6 2 3 4")]
        [InlineData("PartDownText", "PartDownDistance", "1", "0 2 3 4 1 5 6")]
        [InlineData("PartDownText", "PartDownDistance", "9", "2 3 4 0 1 5 6")]
        [InlineData("PartIndexText", "PartToIndex", "2", "0 2 3 4 1 5 6")]
        [InlineData("PartIndexText", "PartToIndex", "4", "0 1 5 2 3 4 6")]
        [InlineData("PartIndexText", "PartToIndex", "9", "0 1 5 6 2 3 4")]
        public void MoveShiftsTheSelectedBlockInsideTheFrames(string option, string field, string value, string order)
        {
            // Take PartIndexText with 4: 1-based 4 is 0-based 3, so the block 2 3 4 starts at
            // index 3 and frame 5 moves ahead of it, giving 0 1 5 2 3 4 6. A value of 9 stops the
            // block at the nearest end for Up, Down and Index alike.
            Assert.Equal(order, MoveTo(clone: false, option, field, value));
        }

        /// <summary>As above; "c" is a copy, and the copies are inserted in frame order.</summary>
        [Theory]
        [InlineData("PartStartText", null, null, "c c c 0 1 2 3 4 5 6")]
        [InlineData("PartEndText", null, null, "0 1 2 3 4 5 6 c c c")]
        [InlineData("PartUpText", "PartUpDistance", "1", "0 1 2 3 4 c c c 5 6")]
        [InlineData("PartUpText", "PartUpDistance", "9", "0 1 2 3 4 5 6 c c c")]
        [InlineData("PartDownText", "PartDownDistance", "1", "0 1 c c c 2 3 4 5 6")]
        [InlineData("PartDownText", "PartDownDistance", "9", "c c c 0 1 2 3 4 5 6")]
        [InlineData("PartIndexText", "PartToIndex", "2", "0 c c c 1 2 3 4 5 6")]
        [InlineData("PartIndexText", "PartToIndex", "4", "0 1 2 3 4 5 6")]
        [InlineData("PartIndexText", "PartToIndex", "6", "0 1 2 3 4 c c c 5 6")]
        [InlineData("PartIndexText", "PartToIndex", "9", "0 1 2 3 4 5 6 c c c")]
        public void CloneInsertsCopiesOfTheSelectedBlock(string option, string field, string value, string order)
        {
            // Copies are inserted without moving the originals. PartIndexText 6 is 0-based 5, so
            // the three copies sit between frames 4 and 5. Up 1 puts them right after the block
            // and Down 1 right before it, while 9 stops at the end or the start.
            Assert.Equal(order, MoveTo(clone: true, option, field, value));
        }

        /// <summary>
        /// Four frames; the frames are long-pressed in the order given, so the last is the active
        /// one. The first remaining frame after the active one takes its place, the last frame
        /// when none follows; deleting every frame is refused.
        /// </summary>
        [Theory]
        [InlineData(new[] { 0 }, "1 2 3", 1)]
        [InlineData(new[] { 1 }, "0 2 3", 2)]
        [InlineData(new[] { 3 }, "0 1 2", 2)]
        [InlineData(new[] { 1, 2 }, "0 3", 3)]
        [InlineData(new[] { 2, 1 }, "0 3", 3)]
        [InlineData(new[] { 0, 1, 2, 3 }, "0 1 2 3", 3)]
        public void DeletingTheActiveFrameShowsTheNextOne(int[] selection, string remaining, int active)
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            AddFrames(tools, 3);
            var frames = TestApp.Get(() => tools.Frames.ToList());
            // The first long press starts a new selection, so { 0 } selects frame 0 alone, and
            // deleting it leaves 1 2 3.
            foreach (var index in selection)
            {
                Tap(tools, index, longPress: true);
            }

            TestApp.Run(() => SelectionCommand("DeleteFrame.png").Execute(null));

            TestApp.Run(() =>
            {
                // Remaining frames are named by their index in the list taken before deleting; for
                // example, deleting 1 and 2 leaves "0 3".
                Assert.Equal(remaining, string.Join(" ", tools.Frames.Select(f => frames.IndexOf(f))));
                Assert.Same(frames[active], tools.ActiveFrame);
                Assert.Same(frames[active].Image.Bitmap, Editor.GetBitmap());
                // The frame that takes the active place is also selected, and its bitmap is the
                // canvas bitmap.
                Assert.Contains(frames[active], tools.SelectedFrames);
            });
        }

        [Fact]
        public void MoveCloneAndPreviewNeedAnUnbrokenSelection()
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            AddFrames(tools, 3);
            // Frames 1 and 3 selected with frame 2 left out form a broken block.
            Tap(tools, 1, longPress: true);
            Tap(tools, 3, longPress: true);
            TestApp.Run(() =>
            {
                // Delete runs on any selection, while AddFrame (the clone command), MoveFrame and
                // PreviewFrame need neighbouring frames.
                Assert.True(SelectionCommand("DeleteFrame.png").CanExecute(null));
                Assert.All(new[] { "AddFrame.png", "MoveFrame.png", "PreviewFrame.png" }, i => Assert.False(SelectionCommand(i).CanExecute(null)));
            });

            // Selecting frame 2 closes the gap, so every command on the bar becomes runnable.
            Tap(tools, 2, longPress: true);
            TestApp.Run(() => Assert.All(SelectionBar().Commands, c => Assert.True(c.CanExecute(null))));
        }

        /// <summary>
        /// A pixel selection on a frame replaces the frame bar that a new GIF shows with the pixel
        /// bar, whose Rotate right turns the selected pixels.
        /// </summary>
        [Fact]
        public void APixelSelectionOnAFrameShowsThePixelBar()
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            // The PartSelectionToolbar panel holds the view of the current selection bar.
            var bar = TestApp.Get(() => TestApp.Find<BubblePaint>().FindByName<Grid>("PartSelectionToolbar"));
            // The pen dot at (3, 2) is the right pixel of the 2×1 area that is selected next, from
            // (2, 2) to (3, 2).
            TestApp.Draw(PaintTool.Pen, 3, 2);
            TestApp.Draw(PaintTool.Selection, 2, 2, 3, 2);

            // The pixel bar replaces the frame bar as the editor's selection bar, and its view
            // becomes the panel's single child.
            var pixelBar = TestApp.Get(() => Assert.IsType<PixelSelectionToolbarViewModel>(Editor.SelectionBar));
            TestApp.Run(() => Assert.Same(pixelBar.View, Assert.Single(bar.Children)));
            TestApp.TapBar(pixelBar.Commands, "RotateRight.png");
            TestApp.Draw(PaintTool.Move, 15, 15);

            // Turned clockwise, the 2x1 area becomes 1x2: its right pixel goes below its left.
            TestApp.Run(() =>
            {
                var frame = tools.Frames[0].Image.Bitmap;
                Assert.Equal(SKColors.White, frame.GetPixel(3, 2));
                Assert.NotEqual(SKColors.White, frame.GetPixel(2, 3));
            });
        }

        /// <summary>
        /// Beside a longer sequence, a GIF played whole (no frame line) idles for the extra steps
        /// and leaves the stored GIF's frame areas as they were.
        /// </summary>
        [Fact]
        public void PlayingAllFramesBesideALongerSequenceKeepsTheStoredFrameAreas()
        {
            // Both entries are the same area object, and the check at the end expects the list to
            // still hold exactly these two.
            var area = new GifData.FrameArea { StartPoint = new Position(0, 0, 0), EndPoint = new Position(0, 19, 19) };
            var data = new GifData { Areas = { area, area } };
            var render = new GifRender();

            // The trigger's Animation lists three steps against the GIF's two areas. Only Position
            // is set on GifPlayArgs.
            TestApp.Run(() => render.Play(new List<AnimationArgs>
            {
                new AnimationSpriteArgs { Data = data, Args = new GifRender.GifPlayArgs { Position = new Position(1, 1, 1) } },
                new AnimationTriggerArgs { Command = "say hi", Position = new Position(), Animation = { 1, 1, 1 } },
            }, null));
            // This is set once Play has returned on the main loop, before the areas are checked.
            render.Handler.Cancel = true;

            Assert.Equal(new[] { area, area }, data.Areas);
        }

        // Helpers

        /// <summary>Opens the frames bar if it is closed.</summary>
        private static TurboCollectionView FramesBar(DynamicToolsViewModel tools)
        {
            return TestApp.Get(() =>
            {
                // Checking ShowDynamicBar first matters because the panel command toggles, and
                // running it on an open bar would close it.
                if (!Editor.ShowDynamicBar)
                {
                    Editor.Mainbar.OfType<GifPanelCommand>().Single().Execute(null);
                }
                // The thumbnails live in the one TurboCollectionView inside the frames view.
                return tools.View.Descendants().OfType<TurboCollectionView>().Single();
            });
        }

        /// <summary>Clones the selected frame count times with the main bar's Clone.</summary>
        private static void AddFrames(DynamicToolsViewModel tools, int count)
        {
            FramesBar(tools);
            TestApp.Run(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    // Each run clones the selected frame, so count runs give count + 1 frames;
                    // MoveTo's 6 gives its seven.
                    tools.CloneCommand.Execute(null);
                }
            });
        }

        /// <summary>Taps or long-presses a frame's thumbnail in the frames bar.</summary>
        private static void Tap(DynamicToolsViewModel tools, int index, bool longPress = false)
            => TestApp.TapItem(FramesBar(tools), TestApp.Get(() => tools.Frames[index]), longPress);

        /// <summary>
        /// This fails the test when the selection bar is not the frame bar, as happens while a
        /// pixel selection is active.
        /// </summary>
        private static FrameSelectionToolbarViewModel SelectionBar()
            => Assert.IsType<FrameSelectionToolbarViewModel>(Editor.SelectionBar);

        /// <summary>
        /// Commands are told apart by their image file. Single fails on a missing or repeated
        /// image.
        /// </summary>
        private static VisualCommand SelectionCommand(string image)
            => SelectionBar().Commands.Single(c => c.Image == image);

        private static void OpenMoveTo(bool clone)
        {
            // AddFrame.png is the clone command, and both it and MoveFrame.png open the same
            // move-to dialog.
            TestApp.Run(() => SelectionCommand(clone ? "AddFrame.png" : "MoveFrame.png").Execute(null));
            TestApp.Run(() => Assert.IsType<MoveToDialogViewModel>(Editor.SelectedDialog));
        }

        /// <summary>
        /// Moves or clones the third to fifth of seven frames through the dialog, choosing its
        /// option and typing the value into its field; returns the frames by old index ("c" for
        /// a copy).
        /// </summary>
        private static string MoveTo(bool clone, string option, string field, string value)
        {
            var tools = TestApp.NewDocument<GifDocumentViewModel>(DocumentType.GIF).DynamicTools;
            AddFrames(tools, 6);
            var frames = TestApp.Get(() => tools.Frames.ToList());
            // The frames are pressed in reverse order, 4 then 3 then 2, so frame 2 is the last
            // pressed.
            Tap(tools, 4, longPress: true);
            Tap(tools, 3, longPress: true);
            Tap(tools, 2, longPress: true);

            OpenMoveTo(clone);
            TestApp.Run(() =>
            {
                var view = Editor.SelectedDialog.View;
                // The option, its distance or index, and OK are all set in one main-loop step.
                view.FindByName<RadioButton>(option).IsChecked = true;
                if (field != null)
                {
                    view.FindByName<Entry>(field).Text = value;
                }
                Editor.SelectedDialog.OkCommand.Execute(null);
            });

            return TestApp.Get(() =>
            {
                Assert.Null(Editor.SelectedDialog);
                // Frames from the old list print their old index; any other frame is a copy and
                // prints c.
                return string.Join(" ", tools.Frames.Select(f => frames.Contains(f) ? frames.IndexOf(f).ToString() : "c"));
            });
        }

        /// <summary>
        /// Integer halves pick the centre pixel, for example (10, 10) for a 20×20 snapshot.
        /// </summary>
        private static SKColor CenterOf(SKCanvasView canvas)
            => canvas.Snapshot.GetPixel(canvas.Snapshot.Width / 2, canvas.Snapshot.Height / 2);
    }
}
