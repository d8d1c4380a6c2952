/*
 * Shows a horizontal timeline in which each item in ItemsSource becomes a striped grid row, with
 * one colored button per child part and a ruler drawn with SkiaSharp. A part's button is placed
 * from its Time and sized from its NormalizedDuration. A slider holds the current frame, at
 * timeSpace units per frame. Each slider change, whether from the play timer, a drag or a tap on
 * the ruler, goes through SetFrame, which moves the progress line, scrolls the view and reports to
 * OnProgress. Play, Pause and Stop share the stopRequest flag, which the running timer checks on
 * each tick to end itself.
 */
using PaintCraft.StaticExtensions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace PaintCraft.Source.Controls.Timeline
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimelineControl : ContentView
    {
        /// <summary>
        /// Assigning a new collection rebuilds every row through OnItemSourceChanged.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: nameof(ItemsSource),
            returnType: typeof(ObservableCollection<ITimelineItem>),
            declaringType: typeof(TimelineControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnItemSourceChanged);

        private SKPaint timePaint = new SKPaint { Color = SKColors.LightGray, StrokeWidth = 1 };
        /// <summary>
        /// Width in device-independent units of one frame on both the ruler and the slider; the
        /// ruler labels a full second every fourth frame, so one frame stands for 250 ms.
        /// </summary>
        private int timeSpace = 20;
        /// <summary>
        /// Height of a minor tick before scaling by density; every fourth tick is drawn twice as
        /// tall.
        /// </summary>
        private int timeLineHeight = 10;
        private SKFont timeFont;
        /// <summary>
        /// Starts true, so the first Play click runs the timeline.
        /// </summary>
        private bool stopRequest = true;//Indica si la linea de progreso debe pararse
        private bool dragStateRunning;//Indica si en el momento del drag la timeline se estaba ejecutando
        private bool isDragging;//Indica si el usuario esta arrastrando el slider
        private ObservableCollection<ICommand> extendedCommands = new ObservableCollection<ICommand>();//Comandos para agregar a la seccion de extensos
        /// <summary>
        /// Holds the latest timer; older timers compare themselves against it and dispose once they
        /// have been replaced.
        /// </summary>
        private System.Timers.Timer timer;//The timer started by the last Run
        public TimelineControl()
        {
            InitializeComponent();
            InitializeTime();
            InitializeButtons();
        }

        public ObservableCollection<ITimelineItem> ItemsSource
        {
            get { return (ObservableCollection<ITimelineItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        internal Action OnStart { get; set; }//Accion al ejecutar la timeline

        /// <summary>
        /// The int is the frame index; the bool is true when the change came from a drag or a ruler
        /// tap, and false when it came from the timer or a reset.
        /// </summary>
        internal Action<int, bool> OnProgress { get; set; }//Accion al sucedesde un cambio tiempo

        internal Action<object> OnItemClicked { get; set; }//Accion al realizar clic en los items

        internal Action OnStop { get; set; } //Accion al detener la timeline

        public void AddExtendedCommand(ICommand command) => extendedCommands.Add(command);

        /// <summary>
        /// Only DelegateCommand instances re-raise CanExecute; other ICommand types in the list are
        /// left as they are.
        /// </summary>
        public void InvalidateExtendedCommands() => extendedCommands.OfType<DelegateCommand>().ForEach(c => c.RaiseCanExecute());

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The ruler width depends on the content width, so a resize recomputes and redraws it.
            InvalidateTime();
        }
        private void InitializeButtons()
        {
            //Event Handling
            PartPlay.Clicked += OnPlayClicked;
            PartStop.Clicked += OnStopClicked;
            //Slider Event Handling
            PartProgress.DragStarted += OnProgressDragStarted;
            PartProgress.DragCompleted += OnProgressDragCompleted;
            PartProgress.ValueChanged += OnProgressValueChanged;
        }

        /// <summary>
        /// Resumes playback only if it was running when the drag began.
        /// </summary>
        private void OnProgressDragCompleted(object sender, EventArgs e)
        {
            isDragging = false;
            if (dragStateRunning) Run();
        }

        private void OnProgressDragStarted(object sender, EventArgs e)
        {
            isDragging = true;
            // Read before Pause sets stopRequest, so it records the state from before the drag.
            dragStateRunning = !stopRequest;
            Pause();
        }

        private void OnProgressValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Every slider change passes through here, including timer ticks and resets; the value
            // is truncated to a whole frame.
            SetFrame((int)e.NewValue, isDragging);
        }

        private void SetFrame(int i, bool force)
        {
            var position = i * timeSpace;
            // When the line passes the right edge of the visible area, the view jumps by half its
            // width so the line reappears near the middle. Example: with Width 400 and ScrollX 0,
            // frame 21 gives 420 > 400, so the view scrolls to 200.
            if (position > PartTimeContainer.Width + PartTimeContainer.ScrollX)
            {
                PartTimeContainer.ScrollToAsync(PartTimeContainer.ScrollX + PartTimeContainer.Width / 2, 0, false);
                PartLine.TranslationX = position;
            }
            else
            {
                PartLine.TranslationX = position;
            }
            OnProgress?.Invoke(i, force);
        }

        private void InitializeTime()
        {
            // Density converts device-independent units into the pixels that SkiaSharp draws in.
            var scale = (float)DeviceDisplay.MainDisplayInfo.Density;
            timeFont = new SKFont { Size = 10 * scale };

            PartTime.PaintSurface += OnPartTimeSurface;
            PartTime.Touch += OnPartTimeTouch;
            PartTimeContainer.Scrolled += OnScrolled;

            // Because the commands list is bound here, AddExtendedCommand shows a new entry
            // without further calls.
            BindableLayout.SetItemsSource(PartExtendedCommands, extendedCommands);
        }

        private void OnPartTimeTouch(object sender, SKTouchEventArgs e)
        {
            var density = (float)DeviceDisplay.MainDisplayInfo.Density;
            // The touch location is in pixels; dividing by density gives device-independent units,
            // and dividing by timeSpace gives a frame. Example: density 2 and X 400 give 200,
            // which is frame 10.
            var time = e.Location.X / density / timeSpace;
            // Raising isDragging around the assignment makes SetFrame pass force true to
            // OnProgress.
            isDragging = true;
            PartProgress.Value = time;
            isDragging = false;
        }

        private void OnScrolled(object sender, ScrolledEventArgs e)
        {
            InvalidateLabels();
        }

        private void InvalidateTime()
        {
            // The ruler spans the end of the furthest part, or the visible content width when that
            // is larger or there are no items.
            var width = PartContent.Width;
            if (ItemsSource != null)
                width = Math.Max(ItemsSource
                    .SelectMany(i => i.Children)
                    .Select(i => i.Time * 4 * timeSpace / 1000 + i.NormalizedDuration * timeSpace)
                    .OrderBy(i => i)
                    .Select(i => i)
                    .Reverse()
                    .FirstOrDefault(),
                    PartContent.Width);

            PartTime.WidthRequest = width;
            PartTime.InvalidateSurface();
        }

        private void InvalidateLabels()
        {
            // Row labels are found by their "IdLabel" BindingContext marker; shifting them by
            // ScrollX keeps the names pinned at the left edge while the rows scroll.
            foreach (var item in PartItems.Children.OfType<Label>().Where(l => l.BindingContext == $@"IdLabel"))
                item.TranslationX = PartTimeContainer.ScrollX;
        }

        private void OnPartTimeSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            try
            {
                SKCanvas canvas = args.Surface.Canvas;
                canvas.Clear();
                canvas.Save();

                // The canvas works in pixels, so every device-independent length is multiplied by
                // density.
                var density = (float)DeviceDisplay.MainDisplayInfo.Density;
                var height = (float)PartTime.Height * density;
                var textSize = 4 * density;

                // Draws one tick per frame up to the ruler width; starting at 1 skips a tick on
                // the left edge.
                for (int i = 1; i < PartTime.WidthRequest / timeSpace; i++)
                {
                    var dis = i * (timeSpace * density);
                    var space = timeLineHeight;
                    // Every fourth tick marks a full second and gets double height and a label.
                    // Example: i = 8 draws "00:02:000" at x = 8 * 20 * density.
                    if (i % 4 == 0)
                    {
                        space *= 2;
                        canvas.DrawText(TimeSpan.FromSeconds(i / 4).ToString(@"mm\:ss\:fff"),
                            dis + textSize, height - space * density - textSize, timeFont, timePaint);
                    }

                    // Ticks rise from the bottom edge of the surface.
                    canvas.DrawLine(new SKPoint(dis, height),
                        new SKPoint(dis, height - space * density), timePaint);
                }
                canvas.Restore();
            }
            catch
            {

            }
        }

        private void InitializeItems(ObservableCollection<ITimelineItem> items)
        {
            var container = PartItems;
            // Old rows are removed at once, even when the new collection is null, which leaves an
            // empty timeline.
            container.RowDefinitions.Clear();
            container.Children.Clear();

            if (items == null) return;

            // Building the new rows is queued to the main thread, where the layout collections are
            // changed.
            Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                //Se calcula el ancho requerido por timeline
                var width = items
                    .SelectMany(i => i.Children)
                    .Select(i => i.Time * 4 * timeSpace / 1000 + i.NormalizedDuration * timeSpace)
                    .OrderBy(i => i)
                    .Select(i => i)//Duration to Pixels by Factor * Width of Step
                    .Reverse()
                    .FirstOrDefault();

                var widthfilled = Math.Max(width, PartContent.Width);
                PartTime.WidthRequest = widthfilled;//Se establece el ancho para poder interactuar 

                if (items == null) return;

                for (int i = 0; i < items.Count; i++)
                {
                    //Creating Item
                    var item = items[i];

                    // Adds one auto-height row per item; the background rectangle, the part
                    // buttons and the label all share that row and overlap.
                    container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var rec = new Xamarin.Forms.Shapes.Rectangle
                    {
                        HeightRequest = 50,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = (i % 2 == 0) ?
                        Color.FromHex(@"525252") :
                        Color.FromHex(@"484848")
                    };
                    Grid.SetRow(rec, i);
                    container.Children.Add(rec);

                    foreach (var part in item.Children)
                    {
                        //Creating Parts
                        var left = part.Time * 4 * timeSpace / 1000;//Start
                        var c = new Button
                        {
                            Margin = new Thickness(left, 0, 0, 0),
                            WidthRequest = part.NormalizedDuration * timeSpace,
                            BackgroundColor = Color.FromHex(part.Color),
                            BindingContext = new TimeLineGroup(item, part),
                            Style = Resources[@"TimeLinePartButton"] as Style
                        };
                        c.Clicked += OnItemContainerClicked;
                        Grid.SetRow(c, i);
                        container.Children.Add(c);
                    }
                    var label = new Label
                    {
                        Text = item.DisplayName,
                        Margin = new Thickness(8, 2, 0, 0),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        TextColor = Color.WhiteSmoke,
                        InputTransparent = true,
                        BindingContext = $@"IdLabel"
                    };
                    Grid.SetRow(label, i);
                    container.Children.Add(label);
                }
                //Update Values
                PartProgress.Maximum = width == 0 ? 500 : width / timeSpace;
                PartProgress.IsEnabled = width != 0;
                PartProgress.Value = 0;
                PartPlay.IsEnabled = PartStop.IsEnabled = width != 0;
                // Stop resets the line, the slider and the scroll position, then fires OnStop for
                // the new items.
                Stop();
                PartTime.InvalidateSurface();
            });
        }

        private void OnItemContainerClicked(object sender, EventArgs e)
        {
            OnItemClicked?.Invoke((sender as View).BindingContext);
        }

        private void OnStopClicked(object sender, EventArgs e) => Stop();

        private void OnPlayClicked(object sender, EventArgs e) => SwitchMode();

        private void SwitchMode()
        {
            // A true stopRequest means the timeline is not running, so the Play button toggles
            // between the two states.
            if (stopRequest) Run();
            else Pause();
        }

        private void Run()
        {
            stopRequest = false;
            PartPlay.Source = @"Pause.png";
            // OnStart is invoked before the timer is created, so the host handles it before the
            // first tick.
            OnStart?.Invoke();
            Start();
        }

        private void Pause()
        {
            PartPlay.Source = @"Play.png";
            // Pause leaves the timer running; the timer ends itself on its next tick, up to 300 ms
            // later.
            stopRequest = true;
        }

        private void Stop()
        {
            Pause();
            PartLine.TranslationX = 0;
            // When the value was not already 0, this raises ValueChanged, so SetFrame reports
            // frame 0 to OnProgress before OnStop runs.
            PartProgress.Value = 0;
            PartTimeContainer.ScrollToAsync(0, 0, false);
            OnStop?.Invoke();
            InvalidateLabels();
        }

        /// <summary>
        /// Each Run creates a new timer that advances one frame every 300 ms. Each timer disposes
        /// of itself the first time it ticks while stopRequest is set or a later Run has replaced
        /// it, so Pause and Stop end it and a quick pause and play leaves only the new one.
        /// </summary>
        private void Start()
        {
            //Animating
            var timerAnimation = new System.Timers.Timer(300);
            // Replacing the field marks any earlier timer as stale.
            timer = timerAnimation;
            timerAnimation.Elapsed += (Object c, ElapsedEventArgs v) =>
            {
                // Elapsed fires on a thread-pool thread, so the checks and slider changes are
                // moved to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (stopRequest || timer != timerAnimation)
                    {
                        timerAnimation.Stop();
                        timerAnimation.Dispose();
                        return;
                    }
                    // The increment raises ValueChanged, which calls SetFrame with force false
                    // because isDragging is false during playback.
                    PartProgress.Value++;
                    // Reaching Maximum pauses playback, and the timer then disposes itself on its
                    // next tick.
                    if (PartProgress.Value >= PartProgress.Maximum)
                        Pause();
                });
            };
            // AutoReset defaults to true, so once enabled the timer keeps ticking every 300 ms
            // until it disposes itself.
            timerAnimation.Enabled = true;
        }

        void OnItemSourceChanged(ObservableCollection<ITimelineItem> items)
        {
            InitializeItems(items);
        }

        /// <summary>
        /// The static callback routes the change to the instance overload; a bindable of another
        /// type fails the as-cast and is ignored.
        /// </summary>
        static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue) => (bindable as TimelineControl)?.OnItemSourceChanged((ObservableCollection<ITimelineItem>)newValue);
    }
}
