/*
 * Holds the tool, color, selection and grid state of a paint document and fills the editor's bars
 * with its commands. Toolbar commands call ChangeTool, which unchecks the previous tool and maps
 * the new one to a BitmapMode. ForceChangeTool switches tools from code, and it runs when a color
 * is picked and when a selection rectangle appears. Close removes the entries this class added; it
 * finds the page and document bar entries by image name and empties Mainbar completely. Each
 * property setter raises PropertyChanged.
 */
using PaintCraft.Controls;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Resources;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint.Documents
{
    public abstract class PaintDocumentViewModel : DocumentViewModel
    {
        private Color color = Color.FromHex("#FF080A0F");
        private BitmapCanvasControlMode bitmapMode = BitmapCanvasControlMode.Pen;
        private bool hasSelection;
        private bool displayGrid = true;

        protected PaintDocumentViewModel()
        {
            // The starting color depends on the result of the license service's Check. The
            // file-based constructor keeps the field's initial color.
            this.color = Services.ServiceProvider.GetService<Services.ILicenseService>().Check() ? Color.FromHex("#FF080A0F") : Color.FromHex("#FF222226");
        }

        protected PaintDocumentViewModel(string fileName, byte[] content) : base(fileName, content)
        {
        }

        public PaintTool SelectedTool { get; set; }

        public BitmapCanvasControlMode BitmapMode
        {
            get { return this.bitmapMode; }
            set
            {
                this.bitmapMode = value;
                this.OnPropertyChanged(nameof(this.BitmapMode));
            }
        }

        public bool HasSelection
        {
            get { return this.hasSelection; }
            set
            {
                this.hasSelection = value;
                // This runs on every set, even when the value is unchanged. Setting true again
                // therefore replaces the selection bar with a new instance.
                this.OnPixelSelectionChange();

                this.OnPropertyChanged(nameof(this.HasSelection));
            }
        }

        public Color SelectedColor
        {
            get { return this.color; }
            set
            {
                this.color = value;

                // The SelectColor command shows the color as a hex string in its Image, so its
                // swatch is updated here.
                ToolCommand cmd = this.Editor.Toolbar.OfType<ToolCommand>().FirstOrDefault(t => t.Tool == PaintTool.SelectColor);

                if (cmd != null)
                {
                    cmd.Image = this.color.ToHex();
                }

                // Any other active tool, None included, is replaced by Pen through
                // ForceChangeTool. Pen and Fill are kept.
                if (this.SelectedTool != PaintTool.Pen && this.SelectedTool != PaintTool.Fill)
                {
                    this.ForceChangeTool(PaintTool.Pen);
                }

                this.OnPropertyChanged(nameof(this.SelectedColor)); 
            }
        }

        public bool DisplayGrid 
        {
            get { return this.displayGrid; }
            set
            {
                this.displayGrid = value;
                this.OnPropertyChanged(nameof(this.DisplayGrid));
            }
        }

        public override void OnInitilizeDocumentbar()
        {
            this.Editor.Documentbar.Add(new VisualCommand(() => this.Editor.Request(new FitToContentRequest()))
            {
                Image = "FitDocument.png",
                AccesibilityMessage = Accesibility.FitToContent
            });

            base.OnInitilizeDocumentbar();
        }

        public override void OnInitilizeMinimizedToolbar()
        {
            // With SelectedTool set to None, the next ChangeTool finds no active command to
            // uncheck and goes on to set both the tool and the mode.
            this.SelectedTool = PaintTool.None;
        }

        public override void OnInitilizeToolbarPage()
        {
            this.Editor.ToolbarPage.Add(new VisualCommand(() => { this.DisplayGrid = !this.DisplayGrid; })
            {
                Image = "DisplayGrid.png",
                IsChecked = this.displayGrid,
                IsToogleActive = true,
                AccesibilityMessage = Accesibility.GridMode
            });
        }

        public override void OnInitilizeToolbar()
        {
            this.Editor.Toolbar.Add(new ToolCommand(PaintTool.Selection, () => this.ChangeTool(PaintTool.Selection)) { Image = "SelectionDocument.png", AccesibilityMessage = Accesibility.Selection });
            this.Editor.Toolbar.Add(new ToolCommand(PaintTool.Move, () => this.ChangeTool(PaintTool.Move)) { Image = "MoveDocument.png", AccesibilityMessage = Accesibility.Move });
            this.Editor.Toolbar.Add(new ToolCommand(PaintTool.Pen, () => this.ChangeTool(PaintTool.Pen)) { Image = "pen.png", IsChecked = true, AccesibilityMessage = Accesibility.Draw });
            this.Editor.Toolbar.Add(new ToolCommand(PaintTool.Eraser, () => this.ChangeTool(PaintTool.Eraser)) { Image = "gomet.png", AccesibilityMessage = Accesibility.Eraiser });
            this.Editor.Toolbar.Add(new ToolCommand(PaintTool.Fill, () => this.ChangeTool(PaintTool.Fill)) { Image = "cubetberdet.png", AccesibilityMessage = Accesibility.Fill });
            this.Editor.Toolbar.Add(new ToolCommand(PaintTool.Pipet, () => this.ChangeTool(PaintTool.Pipet)) { Image = "pipet.png", AccesibilityMessage = Accesibility.Pick });
            // This command's Image is the current color's hex value, not a file name.
            this.Editor.Toolbar.Add(new ToolCommand(PaintTool.SelectColor, () => this.SelectColor()) { Image = this.SelectedColor.ToHex(), IsToogleActive = false, AccesibilityMessage = Accesibility.Color });

            // Sets the initial mode to Pen. If Pen is already selected, ChangeTool only re-checks
            // its command.
            this.ChangeTool(PaintTool.Pen);
        }

        public override void OnFitToApp()
        {
            if (this.DisplayGrid)
            {
                // Switching the grid off and on raises PropertyChanged twice, so bound views
                // redraw the grid after fitting. This happens only while the grid is shown.
                this.DisplayGrid = false;
                this.DisplayGrid = true;
            }
        }

        public override void OnHandler(BitmapHandlerArgs args)
        {
            // When a new selection rectangle leaves the canvas with a selection, the tool switches
            // to Move.
            if (args is SelectedRectangleChanged a && a.Control.HasSelection)
            {
                this.ForceChangeTool(PaintTool.Move);
            }
        }

        public override void Close()
        {
            base.Close();

            // ToList takes a snapshot, so commands can be removed from Toolbar while the loop
            // runs.
            foreach (ToolCommand vmd in this.Editor.Toolbar.OfType<ToolCommand>().ToList())
            {
                vmd.Clean();
                this.Editor.Toolbar.Remove(vmd);
            }

            foreach (VisualCommand vmd in this.Editor.ToolbarPage.OfType<VisualCommand>().Where(v => v.Image == "DisplayGrid.png").ToList())
            {
                this.Editor.ToolbarPage.Remove(vmd);
            }

            foreach (VisualCommand vmd in this.Editor.Documentbar.OfType<VisualCommand>().Where(v => v.Image == "FitDocument.png").ToList())
            {
                this.Editor.Documentbar.Remove(vmd);
            }

            foreach (var cmd in this.Editor.Mainbar.ToArray())
            {
                this.Editor.Mainbar.Remove(cmd);
            }
        }

        private void SelectColor()
        {
            // Opens the color picker with the current color as its starting value.
            this.Editor.SelectedDialog = new ColorPickerViewModel(this.Editor, this.SelectedColor);
        }

        private void ForceChangeTool(PaintTool tool)
        {
            // If the toolbar has no command for the tool (for example, before OnInitilizeToolbar
            // or after Close), nothing changes.
            ToolCommand cmd = this.Editor.Toolbar.OfType<ToolCommand>().FirstOrDefault(t => t.Tool == tool);

            if (cmd == null)
            {
                return;
            }

            // The command is checked and then executed, so the switch goes through the same path
            // as the toolbar command.
            cmd.IsChecked = true;
            cmd.Execute(null);
        }

        private void ChangeTool(PaintTool tool)
        {
            ToolCommand activeTool = this.Editor.Toolbar.OfType<ToolCommand>().FirstOrDefault(t => t.Tool == this.SelectedTool);

            // Selecting the current tool again only re-checks its command. The mode stays as it
            // is.
            if (this.SelectedTool == tool)
            {
                activeTool.IsChecked = true;
                return;
            }

            if (activeTool != null && activeTool.IsChecked)
            {
                activeTool.IsChecked = false;
            }

            this.SelectedTool = tool;

            // Example: ChangeTool(Eraser) while Pen is active unchecks the Pen command, sets
            // SelectedTool to Eraser and BitmapMode to Eraser, and raises PropertyChanged. Tools
            // with no case here, such as SelectColor or None, leave BitmapMode unchanged.
            switch (this.SelectedTool)
            {
                case PaintTool.Selection:
                    this.BitmapMode = BitmapCanvasControlMode.Selection;
                    break;
                case PaintTool.Pen:
                    this.BitmapMode = BitmapCanvasControlMode.Pen;
                    break;
                case PaintTool.Eraser:
                    this.BitmapMode = BitmapCanvasControlMode.Eraser;
                    break;
                case PaintTool.Fill:
                    this.BitmapMode = BitmapCanvasControlMode.Fill;
                    break;
                case PaintTool.Move:
                    this.BitmapMode = BitmapCanvasControlMode.Move;
                    break;
                case PaintTool.Pipet:
                    this.BitmapMode = BitmapCanvasControlMode.Pipet;
                    break;
            }
        }

        private void OnPixelSelectionChange()
        {
            // Only a pixel selection bar is removed when the selection ends; other kinds of
            // selection bar are left in place.
            if (!this.HasSelection && this.Editor.SelectionBar is PixelSelectionToolbarViewModel)
            {
                this.Editor.SelectionBar = null;
            }
            else if (this.HasSelection)
            {
                this.Editor.SelectionBar = new PixelSelectionToolbarViewModel(this.Editor);
            }

            this.Editor.Invalidate();
        }
    }
}
