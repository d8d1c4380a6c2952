using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Xamarin.Forms;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace PaintCraft.Controls.BitmapCanvas
{
    public class BitmapCanvasControl : Grid
    {
        #region Attributes

        private SKCanvasView partCanvas;
        private SKCanvasView partMoveCanvas;
        private SKPaint emptyPaint;
        private SKCanvasView partGridCanvas;
        private SKPaint gridPaint;
        private SKCanvasView partSelectionCanvas;
        private SKPaint selectionPaint;
        private SKPaint cloneSelectionPaint;
        private InvalidateArgs invalidateArgs;
        private BitmapSelectionHandlerArgs selection;
        private SKMatrix gridMatrix;

        // The bitmap manipulation
        private TouchManipulationBitmap bitmap;
        // The process data.
        private TouchProcessData touchProcess;

        #endregion

        #region Public constants

        // The grid threshold.
        public int GridThreshold { get; set; }

        #endregion

        #region Bindable properties

        // Bindable property for Mode.
        public static readonly BindableProperty ModeProperty = BindableProperty.Create("Mode", typeof(BitmapCanvasControlMode), typeof(BitmapCanvasControl), null, BindingMode.TwoWay, null, OnModeChanged);
        // Bindable property for SelectedColor.
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create("SelectedColor", typeof(Xamarin.Forms.Color), typeof(BitmapCanvasControl), null, BindingMode.TwoWay, null, null);
        // Bindable property for Document.
        public static readonly BindableProperty DocumentProperty = BindableProperty.Create("Document", typeof(DocumentViewModel), typeof(BitmapCanvasControl), null, BindingMode.TwoWay, null, OnDocumentChanged);
        // Bindable property for HasSelection.
        public static readonly BindableProperty HasSelectionProperty = BindableProperty.Create("HasSelection", typeof(bool), typeof(BitmapCanvasControl), null, BindingMode.TwoWay, null, null);
        // Bindable property for DisplayGrid.
        public static readonly BindableProperty DisplayGridProperty = BindableProperty.Create("DisplayGrid", typeof(bool), typeof(BitmapCanvasControl), null, BindingMode.TwoWay, null, OnDisplayGridChanged);

        #endregion

        #region Constructors

        // Constructor.
        public BitmapCanvasControl()
        {
            this.Initialize();
        }

        #endregion

        #region Properties

        // Property for Mode.
        public BitmapCanvasControlMode Mode
        {
            get { return (BitmapCanvasControlMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
        // Property for SpecificMode.
        public BitmapCanvasControlMode SpecificMode
        {
            // Move with an active selection becomes MoveSelection, so drags move the selection
            // instead of panning.
            get
            {
                // Is the mode move and we have a selection?.
                if (Mode == BitmapCanvasControlMode.Move && this.selection != null)
                {
                    return BitmapCanvasControlMode.MoveSelection;
                }
                return Mode;
            }
        }
        // Property for HasSelection.
        public bool HasSelection
        {
            get { return (bool)GetValue(HasSelectionProperty); }
            set { SetValue(HasSelectionProperty, value); }
        }
        // Property for SelectedColor.
        public Xamarin.Forms.Color SelectedColor
        {
            get { return (Xamarin.Forms.Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
        // Property for Document.
        public DocumentViewModel Document
        {
            get { return (DocumentViewModel)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }
        // Property for DisplayGrid.
        public bool DisplayGrid
        {
            get { return (bool)GetValue(DisplayGridProperty); }
            set { SetValue(DisplayGridProperty, value); }
        }
        // Property for History.
        public BitmapHistory History { get; private set; }
        // Property for Bitmap.
        public SKBitmap Bitmap { get {  return this.bitmap.GetBitmap(); } }
        // Property for Handler.
        public Action<BitmapHandlerArgs> Handler { get; internal set; }

        #endregion

        #region Methods

        // Request.
        public void Request(Request r)
        {
            // Unknown request types are ignored.
            switch (r)
            {
                case CleanSelection _:
                    this.CleanSelection(true);
                    break;
                case CropRequest _:
                    Crop();
                    break;
                case ResizeRequest resize:
                    Resize(resize.NewWidth, resize.NewHeight, true);
                    break;
                case FitToContentRequest _:
                    FitToContent();
                    break;
                case DeleteSelectionRequest _:
                    DeleteSelection();
                    break;
                case CloneSelectionRequest clone:
                    this.CloneSelection(clone.Active);
                    break;
                case TransformSelectionRequest transform:
                    this.TransformSelection(transform.Transform);
                    break;
                case SetBitmapRequest setBitmap:
                    this.SetBitmap(setBitmap.Bitmap, false);
                    break;
                default:
                    break;
            }
        }
        // Fit the control to contain the current bitmap.
        public void FitToContent()
        {
            // This is queued on the main thread. Width and Height are -1 before layout, and then
            // nothing is fitted.
            Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                // The control has not properly behaved.
                if (this.Width == -1 || this.Height == -1)
                {
                    return;
                }

                // Compute the bitmap size.
                Size size = this.bitmap.GetSize();
                // Convert to float.
                float width = (float)this.Width * (float)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
                float height = (float)this.Height * (float)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
                // Compute which one is better..
                float zoom = Math.Min(width / size.Width, height / size.Height);
                // Update the matrix.
                this.bitmap.Matrix = SKMatrix.CreateScale(zoom, zoom);
                this.Invalidate();
            });
        }
        // Crop the bitmap using the active selection.
        public void Crop()
        {
            // Do not have a selection?.
            if (selection == null)
            {
                return;
            }
            // Get the bitmap.
            SKBitmap oldBitmap = this.bitmap.GetBitmap();
            // Crop.
            this.bitmap.Crop(this.selection.GetNormalizedSelection());
            // Get the bitmap.
            SKBitmap newBitmap = this.bitmap.GetBitmap();
            // Track.
            this.History.Track(new BitmapFullModifiedHandlerArgs(this, oldBitmap, newBitmap));
            // Clean the selection.
            this.CleanSelection(true);
        }
        // Resize the bitmap.
        public void Resize(int width, int height, bool track)
        {
            // Create the size.
            Size newSize = new Size(width, height);
            // Is it the same size?.
            if (this.bitmap.GetSize() == newSize)
            {
                // Clean the selecion.
                this.CleanSelection(true);
                // Invalidate.
                this.Invalidate();
                return;
            }
            // Get the bitmap.
            SKBitmap oldBitmap = this.bitmap.GetBitmap();
            // Resize.
            this.bitmap.SetSizeBitmap(newSize);
            // Get the bitmap.
            SKBitmap newBitmap = this.bitmap.GetBitmap();
            // Track?.
            if (track)
            {
                // Track.
                this.History.Track(new BitmapFullModifiedHandlerArgs(this, oldBitmap, newBitmap));
            }
            // Clean the selecion.
            this.CleanSelection(true);
            // Invalidate.
            this.Invalidate();
        }
        // Rotate the selection.
        public void TransformSelection(TransformSelection transform)
        {
            if(this.selection != null)
            {
                // Only the overlay layers are redrawn. The bitmap is untouched until the move is
                // committed.
                this.selection.ApplyTransformation(transform);
                // Invalidae.
                this.partSelectionCanvas.InvalidateSurface();
                this.partMoveCanvas.InvalidateSurface();
            }
        }
        // Clone the selection.
        public void CloneSelection(bool active)
        {
            if (this.selection != null)
            {
                // IsClone picks the overlay paint. It also decides whether MoveSelection whitens
                // the source area.
                this.selection.IsClone = active;
                // Invalidae.
                this.partSelectionCanvas.InvalidateSurface();
                this.partMoveCanvas.InvalidateSurface();
            }
        }
        // Delete the selection.
        public void DeleteSelection()
        {
            if (this.selection == null)
            {
                return;
            }
            // Track handler.
            BitmapSetPixelCollectionModifiedHandlerArgs track = new BitmapSetPixelCollectionModifiedHandlerArgs(SKColors.White);
            // Make the filling and prepare the tracking.
            foreach (var item in this.bitmap.Fill(this.selection.GetNormalizedSelection(), SKColors.White))
            {
                track.Add(item.Key.X, item.Key.Y, item.Value);
            }
            // Track.
            this.History.Track(track);
            // Clean.
            this.CleanSelection(true);
        }
        // Invalidate all.
        public void Invalidate()
        {
            this.Invalidate(new InvalidateArgs());
        }
        // Invalidate using internal coordinates.
        public void Invalidate(InvalidateArgs args)
        {
            // Store the invalidate arguments.
            this.invalidateArgs = args;
            // Invalidate.
            this.partCanvas.InvalidateSurface();
            this.partMoveCanvas.InvalidateSurface();
            this.partGridCanvas.InvalidateSurface();
            this.partSelectionCanvas.InvalidateSurface();
        }
        // Clean the selection.
        public void CleanSelection()
        {
            this.CleanSelection(false);
        }
        // Clean the selection.
        public void CleanSelection(bool invalidate)
        {
            // The overload without invalidate leaves the overlays showing the old selection until
            // the caller redraws.
            this.selection = null;
            this.HasSelection = false;
            // Hay que limpiar.
            if (invalidate)
            {
                this.Invalidate();
            }
        }
        // Set bitmap.
        public void SetBitmap(SKBitmap newBitmap, bool reset)
        {
            // Set data.
            this.bitmap.SetBitmap(newBitmap, reset);
            // Fit to content.
            this.Resize(newBitmap.Width, newBitmap.Height, false);
        }

        #endregion

        #region Overrides from VisualElement

        // Size allocated.
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        #endregion

        #region Private methods

        // Initialize.
        private void Initialize()
        {
            this.touchProcess = new TouchProcessData();
            // Only TransX and TransY of the grid matrix are ever written, so it starts as identity.
            this.gridMatrix = SKMatrix.CreateIdentity();
            // The grid shows once a pixel is at least 8 view units wide; the matrix counts device
            // pixels.
            this.GridThreshold = (int)(8 * Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density);
            this.InitializePaints();
            // The bitmap wrapper is created before the canvases whose paint handlers use it.
            this.InitializeBitmap();
            this.InitializeCanvas();
            this.InitializeEffects();
            this.History = new BitmapHistory(this);
            this.SizeChanged += OnSizeChanged;
        }
        // Initialize paints.
        private void InitializePaints()
        {
            // White fill for whitened areas, as the source of a moved selection.
            this.emptyPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColors.White };
            // Thin grey lines between the pixels.
            this.gridPaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Gray, StrokeWidth = 1 };
            // Dashed outline of the selection. Drawing the lifted pixels with these paints uses
            // neither the stroke nor the dashes, and the colours are opaque so the pixels are too.
            this.selectionPaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Black, StrokeWidth = 2, PathEffect = SKPathEffect.CreateDash(new float[] { 6, 4 }, 0) };
            // A cloned selection is outlined in blue.
            this.cloneSelectionPaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Blue, StrokeWidth = 2, PathEffect = SKPathEffect.CreateDash(new float[] { 6, 4 }, 0) };
        }
        // Initialize effects.
        private void InitializeEffects()
        {
            TouchEffect touchEffect = new TouchEffect();
            touchEffect.TouchAction += OnTouchAction;
            // With capture, moves and releases keep arriving for a touch that started here even
            // after it leaves the control.
            touchEffect.Capture = true;
            this.Effects.Add(touchEffect);
        }
        // Initialize grid part.
        private void InitializeCanvas()
        {
            // Initialize.
            this.partCanvas = new SKCanvasView();
            this.partCanvas.PaintSurface += OnPaintSurface;
            // Add.
            this.Children.Add(this.partCanvas);

            // Initialize.
            this.partMoveCanvas = new SKCanvasView();
            this.partMoveCanvas.PaintSurface += OnPaintMoveSurface;
            // Add.
            this.Children.Add(this.partMoveCanvas);

            // Initialize.
            this.partGridCanvas = new SKCanvasView();
            this.partGridCanvas.PaintSurface += OnPaintGridSurface;
            // Add.
            this.Children.Add(this.partGridCanvas);

            // Initialize.
            this.partSelectionCanvas = new SKCanvasView();
            this.partSelectionCanvas.PaintSurface += OnPaintSelectionSurface;
            // Add.
            this.Children.Add(this.partSelectionCanvas);
        }
        // Initialize bitmap
        private void InitializeBitmap()
        {
            // Create the bitmap.
            var bitmapAux = new SKBitmap(20, 20, false);
            // Draw white on it.
            for (int i = 0; i < bitmapAux.Height; i++)
            {
                for (int j = 0; j < bitmapAux.Width; j++)
                {
                    bitmapAux.SetPixel(j, i, SKColors.White);
                }
            }
            // Create the bitmap wrapper.
            this.bitmap = new TouchManipulationBitmap(bitmapAux);
            // Isotropic scaling keeps ScaleX equal to ScaleY. The grid and selection painters rely
            // on this, using ScaleX as the zoom for both axes.
            this.bitmap.TouchManager.Mode = TouchManipulationMode.IsotropicScale;
        }

        #endregion

        #region Event handlers.

        // Paint surface.
        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Get the canvas.
            SKCanvas canvas = args.Surface.Canvas;
            // Clean.
            canvas.Clear();
            // Draw.
            this.bitmap.Paint(canvas);
        }
        // Paint surface.
        private void OnPaintMoveSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Get the canvas.
            SKCanvas canvas = args.Surface.Canvas;
            // Clean.
            canvas.Clear();
            // Do not have a selection or no source..
            if (this.selection == null || this.selection.Source == null)
            {
                // Restore.
                canvas.Restore();
                return;
            }

            // Save.
            canvas.Save();

            // Get the matrix.
            SKMatrix matrix = this.bitmap.Matrix;
            // Concatenate.
            canvas.Concat(ref matrix);

            // Draw an empty rect in the original place if we are not clonning.
            if (!this.selection.IsClone)
            {
                canvas.DrawRect(this.selection.GetNormalizedSelection().ToSKRect(), this.emptyPaint);
            }

            // Get the selections.
            var (source, destination) = this.selection.GetActiveSelection();
            // Which paint to apply..
            SKPaint paint = this.selection.IsClone ? this.cloneSelectionPaint : this.selectionPaint;
            // Draw a rect in the active place.
            canvas.DrawBitmap(this.selection.Source, source.ToSKRect(), destination.ToSKRect(), paint);

            // Restore.
            canvas.Restore();
        }
        // Paint surface.
        private void OnPaintGridSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            try
            {
                // Get the canvas.
                SKCanvas canvas = args.Surface.Canvas;
                // No invalidate args.
                if (invalidateArgs == null || !invalidateArgs.InvalidateGrid)
                {
                    return;
                }
                // Clean.
                canvas.Clear();
                // Sone check.
                if (!invalidateArgs.RenderGrid || this.bitmap.Matrix.ScaleX < this.GridThreshold || !this.DisplayGrid)
                {
                    canvas.Restore();
                    return;
                }

                // Save.
                canvas.Save();

                // Cast the matrix zoom.
                float zoom = this.bitmap.Matrix.ScaleX;
                // Compute the grid size.
                Size size = this.bitmap.GetSize();
                // Get translations.
                this.gridMatrix.TransX = this.bitmap.Matrix.TransX;
                // Only this matrix's translation is written. Zoom is applied by multiplying
                // coordinates, so stroke widths of the paint are not scaled.
                this.gridMatrix.TransY = this.bitmap.Matrix.TransY;
                // Concatenate.
                canvas.Concat(ref gridMatrix);
                // Compute some values..
                float realWidth = size.Width * this.bitmap.Matrix.ScaleX;
                float realHeight = size.Height * this.bitmap.Matrix.ScaleY;
                // Draw x lines.
                for (int i = 1; i < size.Width; i++)
                {
                    float x = i * zoom;
                    canvas.DrawLine(new SKPoint(x, 0), new SKPoint(x, realHeight), this.gridPaint);
                }

                // Draw y lines.
                for (int i = 1; i < size.Height; i++)
                {
                    float y = i * zoom;
                    canvas.DrawLine(new SKPoint(0, y), new SKPoint(realWidth, y), this.gridPaint);
                }

                // Restore.
                canvas.Restore();
            }
            catch {
            }
        }
        // Paint surface.
        private void OnPaintSelectionSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Get the canvas.
            SKCanvas canvas = args.Surface.Canvas;
            // Clean.
            canvas.Clear();

            // No selection...
            if (this.selection == null)
            {
                // Restore.
                canvas.Restore();
                return;
            }

            // Save.
            canvas.Save();

            // Cast the matrix zoom.
            float zoom = this.bitmap.Matrix.ScaleX;
            // Get translations.
            this.gridMatrix.TransX = this.bitmap.Matrix.TransX;
            this.gridMatrix.TransY = this.bitmap.Matrix.TransY;
            // Concatenate.
            canvas.Concat(ref gridMatrix);

            // Get the selection.
            Rectangle selection = this.selection.GetNormalizedTranslationSelection();
            // Draw the rect.
            canvas.DrawRect(selection.X * zoom, selection.Y * zoom, selection.Width * zoom, selection.Height * zoom, this.selection.IsClone ? this.cloneSelectionPaint : this.selectionPaint);

            // Restore.
            canvas.Restore();
        }
        // Touch action.
        private void OnTouchAction(object sender, TouchActionEventArgs args)
        {
            // Get the point.
            var screenPoint = args.Location;
            // Compute the point in the grid space.
            SKPoint point = new SKPoint((float)(this.partCanvas.CanvasSize.Width * screenPoint.X / this.partCanvas.Width),
                                              (float)(this.partCanvas.CanvasSize.Height * screenPoint.Y / this.partCanvas.Height));

            // Depending on the state.
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    // Hit test.
                    if (this.bitmap.HitTest(point, out Point bitmapPoint))
                    {
                        // Create the data of this process.
                        touchProcess.InitialZoom = this.bitmap.Matrix.ScaleX;
                        // Mark.
                        this.touchProcess.TouchIds.Add(args.Id);
                        // Process.
                        this.bitmap.ProcessTouchEvent(args.Id, args.Type, point, this.Mode, this.SelectedColor.ToSKColor());
                        // Depend on the mode.
                        switch (this.Mode)
                        {
                            case BitmapCanvasControlMode.Move:
                                // Have selection..
                                if(this.selection != null)
                                {
                                    // Is hit..
                                    if (this.selection.IsHit(bitmapPoint, true))
                                    {
                                        // Store the first touch.
                                        this.selection.TouchPoint = bitmapPoint;
                                        // Reset translation: no offset until the finger moves.
                                        this.selection.Translation(bitmapPoint.X, bitmapPoint.Y);
                                        // Do not have source..
                                        if(this.selection.Source == null)
                                        {
                                            // Extract.
                                            this.selection.Source = this.bitmap.Extract(this.selection.GetNormalizedSelection());
                                        }
                                    }
                                    else
                                    {
                                        // Move.
                                        this.MoveSelection();
                                    }
                                }
                                else
                                {
                                    // Clean selection.
                                    this.CleanSelection();
                                }
                                break;
                            case BitmapCanvasControlMode.Selection:
                                // Create the new selection.
                                this.selection = new BitmapSelectionHandlerArgs(new Rectangle(bitmapPoint.X, bitmapPoint.Y, 0, 0), this.bitmap);
                                // Flag.
                                this.HasSelection = true;
                                break;
                            case BitmapCanvasControlMode.Pipet:
                                // White pixels are never picked, so the pipette cannot select
                                // white.
                                if (this.bitmap.GetPixel(bitmapPoint.X, bitmapPoint.Y) != SKColors.White)
                                {
                                    this.SelectedColor = this.bitmap.GetPixel(bitmapPoint.X, bitmapPoint.Y).ToFormsColor();
                                }
                                // Clean selection.
                                this.CleanSelection();
                                break;
                            default:
                                // Clean selection.
                                this.CleanSelection();
                                break;
                        }
                    }
                    break;

                case TouchActionType.Moved:
                    // Contains the touch id?.
                    if (!this.touchProcess.TouchIds.Contains(args.Id))
                    {
                        return;
                    }
                    // Depend on the mode.
                    switch (this.SpecificMode)
                    {
                        case BitmapCanvasControlMode.Selection:
                            // Hit test.
                            if (this.bitmap.HitTest(point, out Point mPoint))
                            {
                                this.selection?.Resize(mPoint.X - this.selection.Origin.X, mPoint.Y - this.selection.Origin.Y);
                            }
                            break;
                        case BitmapCanvasControlMode.MoveSelection:
                            // Hit test.
                            if (this.bitmap.HitTest(point, out Point mmPoint))
                            {
                                this.selection?.Translation(mmPoint.X, mmPoint.Y);
                            }
                            break;
                        default:
                            // Process.
                            this.bitmap.ProcessTouchEvent(args.Id, args.Type, point, this.SpecificMode, this.SelectedColor.ToSKColor());
                            break;
                    }
                    // Invalidate.
                    this.Invalidate(new InvalidateArgs()
                    {
                        InvalidateGrid = this.bitmap.manipulation != null ? touchProcess.InitialZoom != this.bitmap.Matrix.ScaleX : true,
                        RenderGrid = this.selection != null
                    });
                    break;

                case TouchActionType.Released:
                    // Contains the touch id?.
                    if (!this.touchProcess.TouchIds.Contains(args.Id))
                    {
                        return;
                    }
                    // Process.
                    var modificated = this.bitmap.ProcessTouchEvent(args.Id, args.Type, point, this.SpecificMode, this.SelectedColor.ToSKColor());
                    // Depends on the specific mode.
                    switch (this.SpecificMode)
                    {
                        case BitmapCanvasControlMode.Selection:
                            // Normalize the selection.
                            this.selection.Normalize();
                            break;
                        case BitmapCanvasControlMode.MoveSelection:
                            // Wait for other interactions..
                            break;
                        default:
                            // track? A stroke that painted nothing, as a pinch, is no change.
                            if (modificated is BitmapSetPixelCollectionModifiedHandlerArgs pixels && pixels.Pixels.Count > 0)
                            {
                                this.History.Track(modificated);
                            }
                            break;
                    }
                    // Remove the touch id.
                    this.touchProcess.TouchIds.Remove(args.Id);
                    // Have selection..
                    if(this.selection != null)
                    {
                        // Is not the origin..
                        if(this.selection.Origin.Width == 0 && this.selection.Origin.Height == 0)
                        {
                            // Clean.
                            this.CleanSelection();
                        }
                        else
                        {
                            // Handle selection.
                            this.Handler?.Invoke(new SelectedRectangleChanged(this));
                        }
                    }
                    // Invalidate.
                    this.Invalidate(new InvalidateArgs()
                    {
                        InvalidateGrid = this.bitmap.manipulation != null ? touchProcess.InitialZoom != this.bitmap.Matrix.ScaleX : true,
                        RenderGrid = true
                    });
                    break;

                case TouchActionType.Cancelled:
                    // Contains the touch id?.
                    if (this.touchProcess.TouchIds.Contains(args.Id))
                    {
                        // Process the cancel event..
                        this.bitmap.ProcessTouchEvent(args.Id, args.Type, point, this.SpecificMode, this.SelectedColor.ToSKColor ());
                        // Remove the touch id.
                        this.touchProcess.TouchIds.Remove(args.Id);
                        // Invalidate.
                        this.Invalidate(new InvalidateArgs()
                        {
                            InvalidateGrid = true,
                            RenderGrid = true
                        });
                        // Clean.
                        this.CleanSelection();
                    }
                    break;

                // Exited is ignored, and a captured touch goes on until release or cancel.
                case TouchActionType.Exited:
                    break;

                default:
                    break;
            }
        }
        // Make the moving of the selection.
        void MoveSelection()
        {
            // Done finalises the drag before the check. Without lifted pixels (no drag and no
            // transform) no pixels change and nothing is tracked, but the selection is still
            // cleared below.
            this.selection.Done();
            // Have we lifted pixels to put down?
            if (this.selection.Source != null)
            {
                // Get the selections.
                var (source, destination) = this.selection.GetActiveSelection();
                // Track dictionary.
                Dictionary<Point, SKColor> undo = new Dictionary<Point, SKColor>();
                // We are not cloning.
                if (!this.selection.IsClone)
                {
                    // Make the filling and prepare the tracking.
                    undo = this.bitmap.Fill(this.selection.GetNormalizedSelection(), SKColors.White);
                }
                // Apply the move operation.
                var aux = this.bitmap.DrawBitmap(this.selection.Source, source, new Point(destination.X, destination.Y));
                // Modified track args.
                var track = new BitmapSetPixelCollectionModifiedHandlerArgs(SKColors.White, true);
                // The undo.
                foreach (var item in undo)
                {
                    track.Add(item.Key.X, item.Key.Y, item.Value);
                }
                // Track.
                foreach (var item in aux)
                {
                    // Do we have to replace ..
                    if (undo.ContainsKey(item.Key))
                    {
                        // Change..
                        track.Add(item.Key.X, item.Key.Y, undo[item.Key], item.Value.NewColor);
                    }
                    else
                    {
                        // Take the same..
                        track.Add(item.Key.X, item.Key.Y, item.Value.OldColor, item.Value.NewColor);
                    }
                }
                // Track.
                this.History.Track(track);
            }
            // Clean the selection.
            this.CleanSelection();
        }
        // On size changed.
        void OnSizeChanged(object sender, EventArgs e)
        {
            // Remove handler..
            this.SizeChanged -= OnSizeChanged;
            // Fit content..
            this.FitToContent();
        }
        // On mode changed.
        static void OnModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var component = bindable as BitmapCanvasControl;
            // Valid?.
            if (component != null)
            {
                // Clean?.
                if (component.Mode != BitmapCanvasControlMode.Move || component.selection == null)
                {
                    component.CleanSelection(true);
                }
            }
        }
        // On document changed.
        static void OnDocumentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Get the value.
            var document = (DocumentViewModel)newValue;
            var component = bindable as BitmapCanvasControl;
            // Valid?.
            if (component != null && document != null)
            {
                // Initialize.
                component.History.Clean();

                // Document has content.
                if (document.Bitmap != null)
                {
                    // Set the data.
                    component.bitmap.SetBitmap(document.Bitmap);
                    // Fit to content.
                    component.FitToContent();
                }
            }
        }
        // On display grid changed.
        static void OnDisplayGridChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var component = bindable as BitmapCanvasControl;
            // Invalidate.
            component.Invalidate();
        }

        #endregion
    }
}
