/*
 * Plays back an animation built from a bound collection of resources. Setting ItemsSource builds
 * an AnimationStory, sizes the Skia canvas to the story's pixel size and scales it to fit its
 * container. A timeline control drives playback through callbacks. Each step re-renders every
 * layer's bitmap on a background task under a shared lock, then updates the output text and
 * requests a repaint on the main thread. OnPaintSurface takes the same lock and draws the layer
 * bitmaps. Toolbar commands toggle the output text and the control and preview panes.
 */
using PaintCraft.Source.Controls.Timeline;
using PaintCraft.Source.Screens.Paint.Documents;
using PaintCraft.Source.Screens.Paint.Documents.Animation.Controls;
using PaintCraft.Screens.Paint.Documents;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnimationViewer : ContentView
    {
        /// <summary>
        /// Shared by the background render in InvalidateBitmap and by OnPaintSurface, so drawing
        /// and rebuilding of layer bitmaps never overlap.
        /// </summary>
        private object lockRender = new object();
        /// <summary>
        /// Stays null until a non-empty ItemsSource arrives; rendering, painting and fitting all
        /// return early while it is null.
        /// </summary>
        private AnimationStory story;
        private VisualCommand outputCommand;
        private VisualCommand showControlCommand;
        private VisualCommand showPreviewCommand;
        /// <summary>
        /// Changes are routed through the static OnItemSourceChanged callback to the instance
        /// handler.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(ObservableCollection<ResourceViewModel>), typeof(AnimationViewer), null, BindingMode.OneWay, null, OnItemSourceChanged);

        public ObservableCollection<ResourceViewModel> ItemsSource
        {
            get { return (ObservableCollection<ResourceViewModel>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        protected SKCanvasView Canvas { get; private set; }
        public bool IsStarted { get; private set; }


        public AnimationViewer()
        {
            InitializeComponent();

            InitializeCanvas(PartCanvas);
            InitializeTimeLine();

            // The control pane starts hidden. No story exists yet, so the canvas refit inside this
            // call returns at once.
            HideControl();
        }

        private void OnStart()
        {
            // Starting playback brings the preview pane back if it was hidden, so the frames can
            // be seen.
            if (!PartPreview.IsVisible)
            {
                ShowPreview();
            }
        }

        private void OnProgress(int i, bool isDragging)
        {
            if (story == null)
            {
                return;
            }

            // isDragging is passed as force, so scrubbing shows the invalidating overlay until the
            // next paint.
            InvalidateBitmap(i, isDragging, Canvas.InvalidateSurface);
        }

        private void OnStop()
        {
            // Stopping renders frame 0 with force, then refits the canvas before repainting.
            InvalidateBitmap(0, true, () =>
            {
                InvalidateCanvas();
                Canvas.InvalidateSurface();
            });
        }

        private void OnItemClicked(object sender)
        {
            // Maps the clicked timeline group back to the first resource whose Parts contain its
            // part. Nothing happens if no resource matches or the binding context is not an
            // AnimationDocumentViewModel.
            if (sender is TimeLineGroup v && v.Part is ResourcePartViewModel part)
            {
                var resource = ItemsSource.FirstOrDefault(i => i.Parts.Contains(part));
                if (resource != null)
                {
                    if (BindingContext is AnimationDocumentViewModel doc)
                    {
                        doc.EditResource(resource, part);
                    }
                }
            }
        }

        private void InvalidateBitmap(int index, bool force, Action onInvalidated)
        {
            if (story == null)
            {
                return;
            }

            if (force)
            {
                // The overlay shown here is hidden again at the start of OnPaintSurface.
                PartInvalidating.IsVisible = true;
            }

            // Rendering runs off the UI thread. Overlapping calls wait on the lock, so each render
            // finishes before the next one starts.
            Task.Run(() =>
            {
                lock (lockRender)
                {
                    foreach (var layer in story.Layers)
                    {
                        layer.Value.InvalidateBitmap(story, force, index);
                    }

                    // The UI work is queued while the lock is still held, but it runs later on the
                    // main thread; OnPaintSurface takes the lock too, so it never reads bitmaps that
                    // a later render is rebuilding.
                    Dispatcher.BeginInvokeOnMainThread(() =>
                    {
                        PartOutput.FormattedText = GenerateOutput(index);
                        onInvalidated?.Invoke();
                    });                    
                }
            });
        }

        protected void InitializeCanvas(SKCanvasView canvas)
        {
            Canvas = canvas;
            Canvas.PaintSurface += OnPaintSurface;
        }

        protected void InitializeTimeLine()
        {
            PartTimeLine.OnStart = OnStart;
            PartTimeLine.OnStop = OnStop;
            PartTimeLine.OnProgress = OnProgress;
            PartTimeLine.OnItemClicked = OnItemClicked;

            // Each command is a toggle. The Can predicates let the timeline disable a switch that
            // would hide the last visible pane.
            outputCommand = new VisualCommand(OnShowOutput) { Image = "Output.png", IsToogleActive = true };
            showControlCommand = new VisualCommand(OnSwitchControl, CanSwitchControl) { Image = "MoveControl.png", IsToogleActive = true };
            showPreviewCommand = new VisualCommand(OnSwitchPreview, CanSwitchPreview) { Image = "MovePreview.png", IsToogleActive = true, IsChecked = true };

            PartTimeLine.AddExtendedCommand(outputCommand);
            PartTimeLine.AddExtendedCommand(showControlCommand);
            PartTimeLine.AddExtendedCommand(showPreviewCommand);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The container size feeds the fit scale, so any resize needs a refit.
            InvalidateCanvas();
        }

        private FormattedString GenerateOutput(int index)
        {
            var result = new FormattedString();
            var items = story.AllItems.Where(i => i.Index == index);
            foreach (var item in items)
            {
                // AliceBlue is always replaced, because the switch below sets a colour in every
                // case, default included.
                var line = new Span
                {
                    Text = $"> { item.Display}{Environment.NewLine}",
                    TextColor = Color.AliceBlue,
                };

                switch (item.Type)
                {
                    // Types are compared by class name. For example, an item whose Type is
                    // "CommandResourceViewModel" is shown in orange.
                    case nameof(CommandResourceViewModel):
                        {
                            line.TextColor = Color.Orange;
                            break;
                        }
                    case nameof(CameraResourceViewModel):
                        {
                            line.TextColor = Color.Purple;
                            break;
                        }
                    default:
                        {
                            line.TextColor = Color.Gray;
                            break;
                        }
                }

                result.Spans.Add(line);
            }

            return result;
        }

        private void OnSwitchControl()
        {
            // With both panes visible this hides the control pane, and with it hidden this shows
            // it. If only the control pane is visible, nothing happens.
            if (PartControl.IsVisible && PartPreview.IsVisible)
            {
                HideControl();
            }
            else if (!PartControl.IsVisible)
            {
                ShowControl();
            }
        }

        private void OnSwitchPreview()
        {
            if (PartPreview.IsVisible && PartControl.IsVisible)
            {
                HidePreview();
            }
            else if (!PartPreview.IsVisible)
            {
                ShowPreview();
            }
        }

        private void OnShowOutput()
        {
            PartOutput.IsVisible = outputCommand.IsChecked;
        }

        /// <summary>
        /// Returns false exactly when the control pane is the only visible one, matching the case
        /// where OnSwitchControl does nothing.
        /// </summary>
        private bool CanSwitchControl()
        {
            return !PartControl.IsVisible || (PartControl.IsVisible && PartPreview.IsVisible);
        }

        private bool CanSwitchPreview()
        {
            return !PartPreview.IsVisible || (PartPreview.IsVisible && PartControl.IsVisible);
        }

        private void HideControl()
        {
            PartControl.IsVisible = false;
            // A zero-width column collapses, so the remaining pane takes the freed space.
            PartControlColumn.Width = 0;
            InvalidateExtendedCommands();
        }

        private void HidePreview()
        {
            PartPreview.IsVisible = false;
            PartPreviewColumn.Width = 0;
            InvalidateExtendedCommands();
        }

        private void ShowControl()
        {
            PartControl.IsVisible = true;
            PartControlColumn.Width = GridLength.Star;
            InvalidateExtendedCommands();
        }

        private void ShowPreview()
        {
            PartPreview.IsVisible = true;
            PartPreviewColumn.Width = GridLength.Star;
            InvalidateExtendedCommands();
        }

        private void InvalidateExtendedCommands()
        {
            // Lets the timeline re-query the command states. The canvas is then refit because the
            // pane change resizes its container.
            PartTimeLine.InvalidateExtendedCommands();
            InvalidateCanvas();
            Canvas.InvalidateSurface();
        }

        private void InvalidateCanvas()
        {
            // Fitting applies only when the story contains at least one AnimationResourceViewModel
            // item.
            if (story == null || !story.AllItems.Where(s => s.Type == nameof(AnimationResourceViewModel)).Any())
            {
                return;
            }

            // Container sizes are in device-independent units, so multiplying by density gives
            // pixels to compare with the story size. For example, a 1920x1080 story in a 400x300
            // container at density 2 gives scaleX 800/1920 ≈ 0.417 and scaleY 600/1080 ≈ 0.556.
            // The smaller value, 0.417, is used so the whole story fits.
            var density = (float)DeviceDisplay.MainDisplayInfo.Density;
            var scaleX = ((float)PartCanvasContainer.Width * density) / story.Width;
            var scaleY = ((float)PartCanvasContainer.Height * density) / story.Height;
            var scale = Math.Min(scaleX, scaleY);          
            // Half the height lost by scaling. For example, a Canvas.Height of 540 at scale 0.5
            // gives fix = (270 - 540) / 2 = -135, so TranslationY becomes 135.
            var fix = (((float)Canvas.Height * scale) - (float)Canvas.Height) / 2;

            Canvas.ScaleX = scale;
            Canvas.ScaleY = scale;
            Canvas.TranslationY = -fix;
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // The overlay is hidden and the surface cleared on every paint, even when no story
            // exists.
            PartInvalidating.IsVisible = false;
            e.Surface.Canvas.Clear();

            if (story == null)
            {
                return;
            }

            lock (lockRender)
            {
                foreach (var layer in story.Layers)
                {
                    // Each layer is drawn at the origin in story.Layers order, so later layers
                    // cover earlier ones.
                    e.Surface.Canvas.DrawBitmap(layer.Value.Bitmap, new SKPoint(0.0f, 0.0f));
                }
            }

            e.Surface.Canvas.Restore();
        }

        private void OnItemSourceChanged(ObservableCollection<ResourceViewModel> newItems, ObservableCollection<ResourceViewModel> oldItems)
        {
            // A null or empty collection collapses the canvas size; any other collection rebuilds
            // the story.
            if (newItems == null || newItems.Count == 0)
            {
                Canvas.WidthRequest = 0;
                Canvas.HeightRequest = 0;
            }
            else
            {
                InvalidateStory();
            }
        }

        private void InvalidateStory()
        {
            // A new story replaces the old one on every change. The size request converts story
            // pixels to device-independent units, e.g. 1920 px at density 2 requests a width of
            // 960.
            story = new AnimationStory(ItemsSource);

            var density = (float)DeviceDisplay.MainDisplayInfo.Density;
            Canvas.WidthRequest = story.Width / density;
            Canvas.HeightRequest = story.Height / density;

            InvalidateCanvas();
        }

        /// <summary>
        /// Bindables that are not an AnimationViewer are ignored through the null-conditional call.
        /// </summary>
        private static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as AnimationViewer)?.OnItemSourceChanged(newValue as ObservableCollection<ResourceViewModel>, oldValue as ObservableCollection<ResourceViewModel>);
        }
    }
}
