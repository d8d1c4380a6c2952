using System.Linq;
using System.Reflection;
using PaintCraft;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace Paint.Tests
{
    /// <summary>
    /// The canvas and its tools, as a user runs them: tools picked in the Toolbar, touches raised on
    /// the canvas's TouchEffect in view units, bar commands and dialogs run through their commands.
    /// </summary>
    public class CanvasTests
    {
        private static readonly Color Red = Color.FromHex("#FFff0000");
        private static readonly Color Blue = Color.FromHex("#FF0c14bb");
        private static readonly Color Green = Color.FromHex("#FF5ea919");

        [Fact]
        public void PenDrawsTheCrossedPixelsAndUndoRedoTrackIt()
        {
            var canvas = NewImage();
            Choose(Red);
            Tool(PaintTool.Pen);
            Assert.False(Document().IsDirty);

            Stroke(canvas, (3, 4), (4, 4), (4, 5));

            Assert.Equal(new[] { (3, 4), (4, 4), (4, 5) }, Painted());
            Assert.Equal(Red.ToSKColor(), Pixel(4, 5));
            Assert.True(Document().IsDirty);
            History(0);
            Assert.Empty(Painted());
            History(1);
            Assert.Equal(new[] { (3, 4), (4, 4), (4, 5) }, Painted());
        }

        [Fact]
        public void EraserPaintsWhite()
        {
            var canvas = NewImage();
            Choose(Red);
            Tool(PaintTool.Pen);
            Stroke(canvas, (3, 4), (4, 4), (5, 4));
            Tool(PaintTool.Eraser);

            Stroke(canvas, (4, 4), (5, 4));

            Assert.Equal(new[] { (3, 4) }, Painted());
        }

        [Fact]
        public void FillFillsOnlyInsideAClosedShape()
        {
            var canvas = NewImage();
            Choose(Red);
            Tool(PaintTool.Pen);
            // A ring around the 2x2 square (5,5)-(6,6).
            var ring = new[] { (4, 4), (5, 4), (6, 4), (7, 4), (7, 5), (7, 6), (7, 7), (6, 7), (5, 7), (4, 7), (4, 6), (4, 5) };
            Stroke(canvas, ring);
            Choose(Blue);
            Tool(PaintTool.Fill);

            Tap(canvas, 5, 6);

            Assert.Equal(ring.Concat(new[] { (5, 5), (6, 5), (5, 6), (6, 6) }).OrderBy(p => p), Painted());
            Assert.All(new[] { (5, 5), (6, 5), (5, 6), (6, 6) }, p => Assert.Equal(Blue.ToSKColor(), Pixel(p.Item1, p.Item2)));
            Assert.All(ring, p => Assert.Equal(Red.ToSKColor(), Pixel(p.Item1, p.Item2)));
        }

        [Fact]
        public void PipetPicksADrawnColour()
        {
            var canvas = NewImage();
            Choose(Green);
            Tool(PaintTool.Pen);
            Tap(canvas, 8, 9);
            Choose(Red);
            Tool(PaintTool.Pipet);

            Tap(canvas, 8, 9);

            Assert.Equal(Green, TestApp.Get(() => Document().SelectedColor));
            Assert.Equal(new[] { (8, 9) }, Painted());
        }

        [Fact]
        public void ColourPickerOkSetsTheColourAndTheButtonShowsIt()
        {
            NewImage();

            Choose(Blue);

            Assert.Equal(Blue, TestApp.Get(() => Document().SelectedColor));
            Assert.Equal(Blue.ToHex(), TestApp.Get(() => ToolCommand(PaintTool.SelectColor).Image));
            Assert.Null(TestApp.Get(() => TestApp.Controller.SelectedDialog));
        }

        [Fact]
        public void SelectionRotatedRightBecomesTwoByThreeWithThePixelsTurned()
        {
            var canvas = NewImage();
            DrawCorners(canvas);
            Select(canvas, 2, 2, 3, 2);
            Assert.IsType<PixelSelectionToolbarViewModel>(TestApp.Get(() => TestApp.Controller.SelectionBar));

            SelectionBar("RotateRight.png");
            Tap(canvas, 20, 20);

            // Turned clockwise: the top-left corner goes to the top-right, the bottom-right to the
            // bottom-left, in a 2x3 area from the same top-left.
            Assert.Equal(new[] { (2, 4), (3, 2) }, Painted());
            Assert.Equal(Red.ToSKColor(), Pixel(3, 2));
            Assert.Equal(Blue.ToSKColor(), Pixel(2, 4));
            Assert.Null(TestApp.Get(() => TestApp.Controller.SelectionBar));
        }

        [Fact]
        public void SelectionMirroredFlipsThePixels()
        {
            var canvas = NewImage();
            DrawCorners(canvas);
            Select(canvas, 2, 2, 3, 2);

            SelectionBar("MirrorHorizontal.png");
            Tap(canvas, 20, 20);

            Assert.Equal(new[] { (2, 3), (4, 2) }, Painted());
            Assert.Equal(Red.ToSKColor(), Pixel(4, 2));
            Assert.Equal(Blue.ToSKColor(), Pixel(2, 3));
        }

        [Theory]
        [InlineData(false, new[] { 12, 12, 14, 13 })]
        [InlineData(true, new[] { 2, 2, 4, 3, 12, 12, 14, 13 })]
        public void MoveDragsTheSelectionAndCloneKeepsTheSource(bool clone, int[] painted)
        {
            var canvas = NewImage();
            DrawCorners(canvas);
            Select(canvas, 2, 2, 3, 2);
            if (clone)
            {
                TestApp.Run(() => TestApp.Controller.SelectionBar.Commands.First(c => c.Image == "CloneSelection.png").IsChecked = true);
                SelectionBar("CloneSelection.png");
            }

            // A tap on the selection moves nothing; the drag then moves it by (10,10).
            Tap(canvas, 3, 3);
            Stroke(canvas, (3, 2), (4, 2), (5, 3), (13, 12));
            Tap(canvas, 25, 25);

            Assert.Equal(Enumerable.Range(0, painted.Length / 2).Select(i => (painted[2 * i], painted[2 * i + 1])), Painted());
            Assert.Equal(Red.ToSKColor(), Pixel(12, 12));
            Assert.Equal(Blue.ToSKColor(), Pixel(14, 13));
            Assert.True(Document().IsDirty);
        }

        [Fact]
        public void DeleteWhitensTheSelection()
        {
            var canvas = NewImage();
            DrawCorners(canvas);
            Tap(canvas, 5, 2);
            Select(canvas, 2, 2, 3, 2);

            TestApp.Run(() => TestApp.Controller.SelectionBar.Commands.OfType<DeleteSelectionCommand>().Single().Execute(null));

            Assert.Equal(new[] { (5, 2) }, Painted());
            Assert.False(TestApp.Get(() => Document().HasSelection));
            History(0);
            Assert.Equal(new[] { (2, 2), (4, 3), (5, 2) }, Painted());
        }

        [Fact]
        public void DisplayGridShowsTheGridOnceZoomedInFarEnough()
        {
            var canvas = NewImage();
            Assert.True(TestApp.Get(() => Matrix(canvas).ScaleX >= canvas.GridThreshold));
            Assert.True(GridShown(canvas));

            TestApp.TapBar(TestApp.Get(() => TestApp.Controller.ToolbarPage.ToList()), "DisplayGrid.png");
            Assert.False(GridShown(canvas));
            TestApp.TapBar(TestApp.Get(() => TestApp.Controller.ToolbarPage.ToList()), "DisplayGrid.png");
            Assert.True(GridShown(canvas));

            // Pinch out to half the zoom, below the threshold, and the grid goes.
            Tool(PaintTool.Move);
            Pinch(canvas, (2, 2), (12, 2), (7, 2));
            Assert.True(TestApp.Get(() => Matrix(canvas).ScaleX < canvas.GridThreshold));
            Assert.False(GridShown(canvas));
        }

        [Fact]
        public void TwoFingersZoomAboutTheirPivotAndFitDocumentFits()
        {
            // Two fingers zoom whatever the tool: here the Pen, which paints nothing then.
            var canvas = NewImage();
            Tool(PaintTool.Pen);
            var before = TestApp.Get(() => Matrix(canvas));
            var pivot = TestApp.Get(() => ToCanvas(canvas, View(canvas, 4, 4)));
            var under = before.Invert().MapPoint(pivot);

            // The moving finger goes from 4 to 6 pixels away from the pivot: the zoom grows by 1.5.
            Pinch(canvas, (4, 4), (8, 4), (10, 4));

            var after = TestApp.Get(() => Matrix(canvas));
            Assert.Equal(before.ScaleX * 1.5f, after.ScaleX, 3);
            Assert.Equal(after.ScaleX, after.ScaleY, 3);
            var moved = after.MapPoint(under);
            Assert.Equal(pivot.X, moved.X, 2);
            Assert.Equal(pivot.Y, moved.Y, 2);
            Assert.Empty(Painted());
            Assert.False(Document().IsDirty);
            Assert.False(TestApp.Get(() => TestApp.Controller.Historybar[0].CanExecute(null)));

            TestApp.TapBar(TestApp.Get(() => TestApp.Controller.Documentbar.ToList()), "FitDocument.png");
            TestApp.Run(() => { });

            var fitted = TestApp.Get(() => Matrix(canvas).MapRect(new SKRect(0, 0, 30, 30)));
            var size = TestApp.Get(() => canvas.Children.OfType<SKCanvasView>().First().CanvasSize);
            // At the top-left, inside the view, and as wide or as high as the view.
            Assert.Equal(new SKPoint(0, 0), fitted.Location);
            Assert.True(fitted.Width <= size.Width + 0.01 && fitted.Height <= size.Height + 0.01);
            Assert.True(size.Width - fitted.Width < 0.01 || size.Height - fitted.Height < 0.01);
        }

        [Fact]
        public void AStrokeStaysInTheHistoryWhenASecondFingerZooms()
        {
            var canvas = NewImage();
            Choose(Red);
            Tool(PaintTool.Pen);

            // The first finger draws two pixels and stays down while a second one zooms.
            TestApp.Run(() =>
            {
                Touch(canvas, 1, TouchActionType.Pressed, View(canvas, 3, 4));
                Touch(canvas, 1, TouchActionType.Moved, View(canvas, 4, 4));
                Touch(canvas, 2, TouchActionType.Pressed, View(canvas, 10, 10));
                Touch(canvas, 2, TouchActionType.Moved, View(canvas, 12, 10));
                Touch(canvas, 2, TouchActionType.Released, View(canvas, 12, 10));
                Touch(canvas, 1, TouchActionType.Released, View(canvas, 4, 4));
            });

            Assert.Equal(new[] { (3, 4), (4, 4) }, Painted());
            Assert.True(Document().IsDirty);
            History(0);
            Assert.Empty(Painted());
        }

        [Fact]
        public void OneFingerPansInMoveMode()
        {
            var canvas = NewImage();
            Tool(PaintTool.Move);
            var from = TestApp.Get(() => View(canvas, 5, 5));
            var to = new Point(from.X + 23, from.Y + 31);
            var under = TestApp.Get(() => Matrix(canvas).Invert().MapPoint(ToCanvas(canvas, from)));

            TestApp.Run(() =>
            {
                Touch(canvas, 1, TouchActionType.Pressed, from);
                Touch(canvas, 1, TouchActionType.Moved, to);
                Touch(canvas, 1, TouchActionType.Released, to);
            });

            var now = TestApp.Get(() => Matrix(canvas).MapPoint(under));
            var target = TestApp.Get(() => ToCanvas(canvas, to));
            Assert.Equal(target.X, now.X, 2);
            Assert.Equal(target.Y, now.Y, 2);
            Assert.Empty(Painted());
        }

        // The rules the jobs rest on.

        [Theory]
        // An empty image: the flood reaches every edge and corner.
        [InlineData(false, 29, 29, 900, 0)]
        // A diagonal wall from (0,5) to (5,0) closes the corner for a four-connected flood: 15
        // pixels inside, 879 outside.
        [InlineData(true, 0, 0, 15, 6)]
        [InlineData(true, 29, 29, 879, 6)]
        // The wall's pixels touch only at corners, so filling one of them fills it alone.
        [InlineData(true, 2, 3, 1, 5)]
        public void FillStaysInItsFourConnectedRegionAndTheBitmap(bool wall, int x, int y, int blue, int red)
        {
            var canvas = NewImage();
            Choose(Red);
            Tool(PaintTool.Pen);
            if (wall)
            {
                Stroke(canvas, (0, 5), (1, 4), (2, 3), (3, 2), (4, 1), (5, 0));
            }
            Choose(Blue);
            Tool(PaintTool.Fill);

            Tap(canvas, x, y);

            Assert.Equal(blue, Count(Blue));
            Assert.Equal(red, Count(Red));
        }

        [Fact]
        public void FillFloodsALargeImage()
        {
            var canvas = NewImage();
            TestApp.Run(() => TestApp.Controller.Documentbar.OfType<OpenResizeDialogCommand>().Single().Execute(null));
            var resize = TestApp.Dialog<ResizeDialogViewModel>();
            TestApp.Run(() => (resize.Width, resize.Height) = (300, 300));
            TestApp.Ok(resize);
            Choose(Blue);
            Tool(PaintTool.Fill);

            Tap(canvas, 0, 0);

            Assert.Equal(300 * 300, Count(Blue));
        }

        [Theory]
        // Rotations turn the 3x2 selection, the other transforms keep its size; one after another
        // they work on what the last one left.
        [InlineData(2, 3, "RotateRight.png")]
        [InlineData(2, 3, "RotateLeft.png")]
        [InlineData(3, 2, "RotateTwice.png")]
        [InlineData(3, 2, "MirrorHorizontal.png")]
        [InlineData(3, 2, "MirrorVertical.png")]
        [InlineData(3, 2, "RotateRight.png", "RotateRight.png")]
        [InlineData(2, 3, "RotateLeft.png", "RotateTwice.png")]
        [InlineData(2, 3, "RotateRight.png", "MirrorHorizontal.png")]
        [InlineData(2, 3, "RotateLeft.png", "MirrorVertical.png")]
        public void SelectionTransformsKeepOrTurnTheSize(int width, int height, params string[] commands)
        {
            var canvas = NewImage();
            Choose(Red);
            Tool(PaintTool.Pen);
            Stroke(canvas, (6, 6), (7, 6), (8, 6), (8, 7), (7, 7), (6, 7));
            Select(canvas, 6, 6, 3, 2);

            foreach (var command in commands)
            {
                SelectionBar(command);
            }
            Tap(canvas, 20, 20);

            var painted = Painted();
            Assert.Equal(width * height, painted.Length);
            Assert.Equal((6, 6), painted.Min());
            Assert.Equal((6 + width - 1, 6 + height - 1), painted.Max());
        }

        [Theory]
        // Dragged from any corner to the opposite one, the selection holds the 3x2 area.
        [InlineData(2, 2, 4, 3)]
        [InlineData(4, 3, 2, 2)]
        [InlineData(4, 2, 2, 3)]
        [InlineData(2, 3, 4, 2)]
        public void SelectionCoversTheDraggedAreaInAnyDirection(int fromX, int fromY, int toX, int toY)
        {
            var canvas = NewImage();
            DrawCorners(canvas);
            Tool(PaintTool.Selection);

            Stroke(canvas, (fromX, fromY), (toX, toY));
            TestApp.Run(() => TestApp.Controller.SelectionBar.Commands.OfType<CropCommand>().Single().Execute(null));

            var bitmap = TestApp.Get(() => TestApp.Controller.GetBitmap());
            Assert.Equal((3, 2), (bitmap.Width, bitmap.Height));
            Assert.Equal(new[] { (0, 0), (2, 1) }, Painted());
            Assert.True(Document().IsDirty);
        }

        [Fact]
        public void HistoryKeepsTenSteps()
        {
            var canvas = NewImage();
            Choose(Red);
            Tool(PaintTool.Pen);
            for (var x = 0; x < 11; x++)
            {
                Tap(canvas, x, 0);
            }

            for (var i = 0; i < 10; i++)
            {
                History(0);
            }

            // The first of the eleven taps fell out of the history.
            Assert.Equal(new[] { (0, 0) }, Painted());
            Assert.False(TestApp.Get(() => TestApp.Controller.Historybar[0].CanExecute(null)));
        }

        [Fact]
        public void ChangeAfterUndoDropsTheRedoStepsAndKeepsTheRest()
        {
            var canvas = NewImage();
            Choose(Red);
            Tool(PaintTool.Pen);
            for (var x = 0; x < 10; x++)
            {
                Tap(canvas, x, 0);
            }
            for (var i = 0; i < 9; i++)
            {
                History(0);
            }

            Tap(canvas, 0, 5);

            Assert.False(TestApp.Get(() => TestApp.Controller.Historybar[1].CanExecute(null)));
            History(0);
            History(0);
            Assert.Empty(Painted());
            Assert.False(TestApp.Get(() => TestApp.Controller.Historybar[0].CanExecute(null)));
        }

        /// <summary>
        /// The bars' toggles as XAML may set them: checked and given an image before their look, or
        /// given the two images and tapped with no command of their own.
        /// </summary>
        [Fact]
        public void BarTogglesTakeValuesBeforeTheirLookAndTapWithoutACommand()
        {
            var style = TestApp.Get(() => TestApp.Find<ToggleButton>().Style);
            TestApp.Run(() =>
            {
                var button = new ToggleButton { IsChecked = true, Image = "Undo.png", Style = style };
                Assert.Equal("Undo.png", (button.Descendants().OfType<Image>().Single().Source as FileImageSource)?.File);

                var toggle = new ToggleButtonEx { CheckImage = "Eye.png", UncheckImage = "Uncheck.png" };
                Assert.Equal("Uncheck.png", (toggle.Source as FileImageSource)?.File);
                ClickEffect.GetCommand(toggle).Execute(null);
                Assert.Equal("Eye.png", (toggle.Source as FileImageSource)?.File);
            });
        }

        // Helpers.

        /// <summary>
        /// Opens a fresh 30x30 image through the file bar's new-document command and its dialog, as
        /// a user does, and returns the canvas that shows it.
        /// </summary>
        private static BitmapCanvasControl NewImage()
        {
            TestApp.NewDocument<ImageDocumentViewModel>(DocumentType.Image);
            // The canvas fits the new bitmap on the main loop: let that run.
            TestApp.Run(() => { });
            return TestApp.Find<BitmapCanvasControl>();
        }

        private static PaintDocumentViewModel Document() => TestApp.Get(() => (PaintDocumentViewModel)TestApp.Controller.SelectedDocument);

        private static ToolCommand ToolCommand(PaintTool tool) => TestApp.Controller.Toolbar.OfType<ToolCommand>().Single(t => t.Tool == tool);

        private static void Tool(PaintTool tool) => TestApp.Run(() => ToolCommand(tool).Execute(null));

        /// <summary>Chooses the colour in the colour picker and presses OK.</summary>
        private static void Choose(Color color)
        {
            Tool(PaintTool.SelectColor);
            var picker = TestApp.Dialog<ColorPickerViewModel>();
            TestApp.Run(() => picker.Colors.First(c => c.Color == color).Command.Execute(null));
            TestApp.Ok(picker);
        }

        /// <summary>Undo (0) or Redo (1) in the history bar.</summary>
        private static void History(int index) => TestApp.Run(() => TestApp.Controller.Historybar[index].Execute(null));

        private static void SelectionBar(string image) => TestApp.TapBar(TestApp.Get(() => TestApp.Controller.SelectionBar.Commands.ToList()), image);

        /// <summary>Red in the top-left and blue in the bottom-right of the 3x2 area at (2,2).</summary>
        private static void DrawCorners(BitmapCanvasControl canvas)
        {
            Choose(Red);
            Tool(PaintTool.Pen);
            Tap(canvas, 2, 2);
            Choose(Blue);
            Tool(PaintTool.Pen);
            Tap(canvas, 4, 3);
        }

        /// <summary>Drags a selection over the area with the Selection tool.</summary>
        private static void Select(BitmapCanvasControl canvas, int x, int y, int width, int height)
        {
            Tool(PaintTool.Selection);
            Stroke(canvas, (x, y), (x + width - 1, y + height - 1));
        }

        private static void Tap(BitmapCanvasControl canvas, int x, int y) => Stroke(canvas, (x, y));

        /// <summary>One finger pressed on the first pixel, moved over the others, lifted on the last.</summary>
        private static void Stroke(BitmapCanvasControl canvas, params (int X, int Y)[] pixels) => TestApp.Run(() =>
        {
            Touch(canvas, 1, TouchActionType.Pressed, View(canvas, pixels[0].X, pixels[0].Y));
            foreach (var p in pixels.Skip(1))
            {
                Touch(canvas, 1, TouchActionType.Moved, View(canvas, p.X, p.Y));
            }
            Touch(canvas, 1, TouchActionType.Released, View(canvas, pixels.Last().X, pixels.Last().Y));
        });

        /// <summary>One finger stays on the pivot pixel; the other goes from one pixel to another.</summary>
        private static void Pinch(BitmapCanvasControl canvas, (int X, int Y) pivot, (int X, int Y) from, (int X, int Y) to) => TestApp.Run(() =>
        {
            var p = View(canvas, pivot.X, pivot.Y);
            var a = View(canvas, from.X, from.Y);
            var b = View(canvas, to.X, to.Y);
            Touch(canvas, 1, TouchActionType.Pressed, p);
            Touch(canvas, 2, TouchActionType.Pressed, a);
            Touch(canvas, 2, TouchActionType.Moved, b);
            Touch(canvas, 2, TouchActionType.Released, b);
            Touch(canvas, 1, TouchActionType.Released, p);
        });

        /// <summary>What the platform's TouchEffect does: raises the touch on the canvas's container.</summary>
        private static void Touch(BitmapCanvasControl canvas, long id, TouchActionType type, Point location)
            => canvas.Effects.OfType<TouchEffect>().Single().OnTouchAction(canvas, new TouchActionEventArgs(id, type, location, type != TouchActionType.Released));

        /// <summary>The centre of a bitmap pixel in view units: through the canvas's matrix, then from
        /// the drawing surface's pixels to the view's units.</summary>
        private static Point View(BitmapCanvasControl canvas, int x, int y)
        {
            var surface = canvas.Children.OfType<SKCanvasView>().First();
            var p = Matrix(canvas).MapPoint(x + 0.5f, y + 0.5f);
            return new Point(p.X * surface.Width / surface.CanvasSize.Width, p.Y * surface.Height / surface.CanvasSize.Height);
        }

        private static SKPoint ToCanvas(BitmapCanvasControl canvas, Point view)
        {
            var surface = canvas.Children.OfType<SKCanvasView>().First();
            return new SKPoint((float)(view.X * surface.CanvasSize.Width / surface.Width), (float)(view.Y * surface.CanvasSize.Height / surface.Height));
        }

        private static SKMatrix Matrix(BitmapCanvasControl canvas)
        {
            var bitmap = typeof(BitmapCanvasControl).GetField("bitmap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(canvas);
            return (SKMatrix)bitmap.GetType().GetProperty("Matrix").GetValue(bitmap);
        }

        /// <summary>The grid layer, as last painted, holds drawn lines.</summary>
        private static bool GridShown(BitmapCanvasControl canvas) => TestApp.Get(() =>
        {
            var grid = canvas.Children.OfType<SKCanvasView>().ElementAt(2).Snapshot;
            return grid.Pixels.Any(p => p.Alpha != 0);
        });

        /// <summary>How many pixels of the editor's bitmap have the colour.</summary>
        private static int Count(Color color) => TestApp.Get(() =>
        {
            var bitmap = TestApp.Controller.GetBitmap();
            return bitmap.Pixels.Count(p => p == color.ToSKColor());
        });

        private static SKColor Pixel(int x, int y) => TestApp.Get(() => TestApp.Controller.GetBitmap().GetPixel(x, y));

        /// <summary>The pixels of the editor's bitmap that are not white, in order.</summary>
        private static (int, int)[] Painted() => TestApp.Get(() =>
        {
            var bitmap = TestApp.Controller.GetBitmap();
            return Enumerable.Range(0, bitmap.Width * bitmap.Height)
                .Select(i => (i % bitmap.Width, i / bitmap.Width))
                .Where(p => bitmap.GetPixel(p.Item1, p.Item2) != SKColors.White)
                .OrderBy(p => p)
                .ToArray();
        });
    }
}
