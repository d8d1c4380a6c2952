/*
 * Holds an animation document as an ordered list of camera, command and animation resources, and
 * turns it into a game script and a saved file. The view model loads its resources from
 * base64-wrapped UTF-16 XML in GenerateBitmap and keeps Parts with cameras at the front. It
 * recomputes InvalidateMessage and IsDirty through InvalidateParts whenever a part is added
 * through AddPart with invalidateAll set, deleted, or enabled. AnimationRender reads the owner's
 * enabled parts to build a comma-tick script; on reset, it first fills the area from GetArea and
 * then replays. DocumentViewModel supplies the shared toolbar load order, saving and dirty
 * tracking, and the small classes at the end carry animation data and commands.
 */
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Dialogs;
using PaintCraft.Services;
using PaintCraft.Services.Craft.Paint.ConsoleCommands;
using PaintCraft.Source.Controls.Timeline;
using PaintCraft.StaticExtensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint.Documents
{
    /// <summary>
    /// Subscribes to each part's PropertyChanged while the part is in Parts and unsubscribes on
    /// delete or Close, so an IsEnabled change on a part can rebuild the list.
    /// </summary>
    public class AnimationDocumentViewModel : DocumentViewModel
    {
        /// <summary>
        /// Changed in place by AddPart and DeletePart, and also replaced wholesale by
        /// InvalidateParts, so bindings see both collection changes and a Parts property change.
        /// </summary>
        private ObservableCollection<ResourceViewModel> parts = new ObservableCollection<ResourceViewModel>();
        private ResourceViewModel selectedPart;
        private string invalidateMessage;
        private string output;

        public AnimationSettings CraftSettings { get; } = new AnimationSettings();

        /// <summary>
        /// Saved as an attribute on the XML root and restored on load; a file without that
        /// attribute falls back to (0, 0, 0).
        /// </summary>
        public Position RuntimePosition { get; set; } = new Position(0, 0, 0);

        public AnimationDocumentViewModel()
        {

        }

        /// <summary>
        /// In C#, field initializers run before the base constructor, so parts already exists when
        /// the base constructor calls GenerateBitmap(content) and loads the resources into it.
        /// </summary>
        public AnimationDocumentViewModel(string fileName, byte[] content) : base(fileName, content)
        {

        }

        public override string ExtensionFile => ".pcaf";
        public override DocumentType Type => DocumentType.Animation;

        public ObservableCollection<ResourceViewModel> Parts
        {
            get => parts;
            set
            {
                parts = value;
                OnPropertyChanged(nameof(Parts));
            }
        }

        /// <summary>
        /// Builds a fresh copy on every read; InvalidateParts raises a change for Items so the
        /// timeline reads it again after Parts has been replaced.
        /// </summary>
        public ObservableCollection<ITimelineItem> Items => new ObservableCollection<ITimelineItem>(Parts);

        public ResourceViewModel SelectedPart
        {
            get => selectedPart;
            set
            {
                // Editor.Invalidate runs through OnSelectionChanged before the change notification
                // is raised, so the editor redraws for the new selection first.
                selectedPart = value;
                OnSelectionChanged();
                OnPropertyChanged(nameof(SelectedPart));
            }
        }

        public string InvalidateMessage
        {
            get => invalidateMessage;
            set
            {
                invalidateMessage = value;
                OnPropertyChanged(nameof(InvalidateMessage));
            }
        }

        public string Output
        {
            get => output;
            set
            {
                output = value;
                OnPropertyChanged(nameof(Output));
            }
        }

        public override void OnInitilizeMinimizedToolbar()
        {
        }

        /// <summary>
        /// Each of the first three commands receives this document. The fourth runs the
        /// craft-format text of a new CameraClearCommand, built by the lambda each time it runs.
        /// </summary>
        public override void OnInitilizeDocumentbar()
        {
            Editor.Documentbar.Add(new BuildAnimCommand(this) { Image = "MinecraftAdd.png" });
            Editor.Documentbar.Add(new ResetAnimCommand(this) { Image = "MinecraftDelete.png" });
            Editor.Documentbar.Add(new DeployAnimCommand(this) { Image = "MinecraftPlay.png" });
            Editor.Documentbar.Add(new OnlineTestCommand(() => new CameraClearCommand().ToCraftFormat()) { Image = "StopCamera.png" });
        }

        /// <summary>
        /// The edit and delete buttons take HasSelection as their enabling check, so they depend on
        /// SelectedPart being non-null. The base OnInitilizeToolbar is empty in DocumentViewModel.
        /// </summary>
        public override void OnInitilizeToolbar()
        {
            Editor.Toolbar.Add(new VisualCommand(OnNewPart) { Image = "AddFrame.png" });
            Editor.Toolbar.Add(new VisualCommand(OnNewEvent) { Image = "AddEvent.png" });
            Editor.Toolbar.Add(new VisualCommand(OnNewCamera) { Image = "EditAnim.png" });
            Editor.Toolbar.Add(new VisualCommand(OnEditPart, HasSelection) { Image = "EditFrame.png" });
            Editor.Toolbar.Add(new VisualCommand(OnDeletePart, HasSelection) { Image = "DeleteFrame.png" });

            base.OnInitilizeToolbar();
        }

        /// <summary>
        /// Unhooks each part's handler so parts no longer call back into a closed document, then
        /// empties both bars. Each loop iterates a ToList snapshot, so removing items does not
        /// alter the collection being enumerated. Toolbar commands get Clean before removal;
        /// document bar commands do not.
        /// </summary>
        public override void Close()
        {
            base.Close();

            foreach (var part in Parts)
            {
                part.PropertyChanged -= OnResourcePropertyChanged;
            }

            foreach (var command in Editor.Documentbar.ToList())
            {
                Editor.Documentbar.Remove(command);
            }

            foreach (var command in Editor.Toolbar.ToList())
            {
                command.Clean();
                Editor.Toolbar.Remove(command);
            }
        }

        /// <summary>
        /// Acts only on OK results. A confirmed delete removes the current SelectedPart. A camera
        /// or animation dialog whose resource ended with no parts has that resource removed, so an
        /// emptied resource does not stay listed. Other messages and command dialogs fall through
        /// with no action.
        /// </summary>
        internal override void OnDialogClosed(DialogViewModel sender)
        {
            if (sender.Result != DialogResult.Ok)
            {
                return;
            }

            switch (sender)
            {
                // This case must come before the plain MessageViewModel case, which would
                // otherwise delete on any confirmed message.
                case MessageViewModel _ when ((MessageViewModel)sender).Type != MessageDialogType.Delete:
                    break;
                case MessageViewModel _:
                    DeletePart(SelectedPart);
                    break;
                case CameraResourceDialogViewModel _ when !((CameraResourceDialogViewModel)sender).Part.Parts.Any():
                    DeletePart(((CameraResourceDialogViewModel)sender).Part);
                    break;
                case AnimationResourceDialogViewModel _ when !((AnimationResourceDialogViewModel)sender).Part.Parts.Any():
                    DeletePart(((AnimationResourceDialogViewModel)sender).Part);
                    break;
            }
        }

        /// <summary>
        /// Writes a root element named after this class, with RuntimePosition as an attribute and
        /// one child per part from ToXml. Children follow list order, so cameras stay first. The
        /// XML text is encoded as UTF-16 and base64-encoded, and that base64 text is encoded as
        /// UTF-16 again; GenerateBitmap undoes these steps in reverse.
        /// </summary>
        internal override byte[] GenerateFileContent()
        {
            var xRoot = new XElement(nameof(AnimationDocumentViewModel));
            xRoot.Add(new XAttribute($"{nameof(RuntimePosition)}", RuntimePosition.ToCraftFormat()));
            Parts.ForEach(p =>
            {
                xRoot.Add(p.ToXml());
            });

            var text = new XDocument(xRoot).ToString();
            var bytes = Encoding.Unicode.GetBytes(text);

            return Encoding.Unicode.GetBytes(Convert.ToBase64String(bytes));
        }

        /// <summary>
        /// Camera resources go to index 0 so they lead the timeline and the saved order; other
        /// resources are appended. Loading passes invalidateAll false, so reading a file neither
        /// rebuilds the list nor marks the document dirty.
        /// </summary>
        internal void AddPart(ResourceViewModel part, bool invalidateAll)
        {
            if (!Parts.Contains(part))
            {
                if (part is CameraResourceViewModel)
                {
                    Parts.Insert(0, part);
                }
                else
                {
                    Parts.Add(part);
                }
            }

            part.PropertyChanged += OnResourcePropertyChanged;

            if (invalidateAll)
            {
                InvalidateParts();
            }
        }

        /// <summary>
        /// Detaches the handler before removal, then selects the new first part. That is null when
        /// the list is empty, which disables edit and delete through HasSelection. Finally it
        /// rebuilds the list and marks the document dirty.
        /// </summary>
        internal void DeletePart(ResourceViewModel part)
        {
            part.PropertyChanged -= OnResourcePropertyChanged;
            Parts.Remove(part);
            SelectedPart = Parts.FirstOrDefault();
            InvalidateParts();
        }

        /// <summary>
        /// Opens the dialog for the resource's type and preselects a part: the given part when
        /// non-null, otherwise the first part of that type in SelectedPart. Each case also requires
        /// either the part or SelectedPart to match the type; when neither does, no dialog opens.
        /// For example, OnNewCamera passes a camera and its first camera part, so the camera case
        /// matches even while SelectedPart is an animation.
        /// </summary>
        internal void EditResource(ResourceViewModel resource, ResourcePartViewModel part)
        {
            switch (resource)
            {
                case CameraResourceViewModel _ when (part is CameraResourcePartViewModel || SelectedPart is CameraResourceViewModel):
                    var cameraDialog = new CameraResourceDialogViewModel((CameraResourceViewModel)resource, Editor);
                    Editor.SelectedDialog = cameraDialog;
                    cameraDialog.Select(part != null ? (CameraResourcePartViewModel)part : ((CameraResourceViewModel)SelectedPart).Parts.OfType<CameraResourcePartViewModel>().FirstOrDefault());
                    break;
                case CommandResourceViewModel _ when (part is CommandResourcePartViewModel || SelectedPart is CommandResourceViewModel):
                    var commandDialog = new CommandResourceDialogViewModel((CommandResourceViewModel)resource, Editor);
                    Editor.SelectedDialog = commandDialog;
                    commandDialog.Select(part != null ? (CommandResourcePartViewModel)part : ((CommandResourceViewModel)SelectedPart).Parts.OfType<CommandResourcePartViewModel>().FirstOrDefault());
                    break;
                case AnimationResourceViewModel _ when (part is AnimationResourcePartViewModel || SelectedPart is AnimationResourceViewModel):
                    var dialog = new AnimationResourceDialogViewModel((AnimationResourceViewModel)resource, Editor);
                    Editor.SelectedDialog = dialog;
                    dialog.Select(part != null ? (AnimationResourcePartViewModel)part : ((AnimationResourceViewModel)SelectedPart).Parts.OfType<AnimationResourcePartViewModel>().FirstOrDefault());
                    break;
            }
        }

        /// <summary>
        /// Reverses GenerateFileContent: the UTF-16 content is read as base64, and the decoded
        /// bytes are read as UTF-16 XML. It then restores RuntimePosition and creates one resource
        /// per child element, chosen by the element's local name.
        /// </summary>
        protected override void GenerateBitmap(byte[] content)
        {
            var bytes = Convert.FromBase64String(Encoding.Unicode.GetString(content));
            var xRoot = XDocument.Parse(Encoding.Unicode.GetString(bytes)).Root;
            var xRuntimePosition = xRoot.Attribute(nameof(RuntimePosition));

            RuntimePosition = xRuntimePosition == null ? new Position(0, 0, 0) : Position.Parse(xRuntimePosition.Value);

            foreach (var part in xRoot.Elements())
            {
                ResourceViewModel resourcePart = null;
                switch (part.Name.LocalName)
                {
                    case nameof(CameraResourceViewModel):
                        resourcePart = CameraResourceViewModel.FromXml(part);
                        break;
                    case nameof(CommandResourceViewModel):
                        resourcePart = CommandResourceViewModel.FromXml(part);
                        break;
                    case nameof(AnimationResourceViewModel):
                        resourcePart = AnimationResourceViewModel.FromXml(part);
                        break;
                }

                // invalidateAll is false, so loading a file leaves IsDirty untouched.
                AddPart(resourcePart, false);
            }
        }

        private void OnSelectionChanged()
        {
            Editor.Invalidate();
        }

        /// <summary>
        /// Deletion is not immediate. This opens a delete confirmation, and OnDialogClosed removes
        /// SelectedPart only when it is confirmed with OK.
        /// </summary>
        private void OnDeletePart()
        {
            if (SelectedPart != null)
            {
                Editor.SelectedDialog = new MessageViewModel(Editor, Strings.DeleteMessage) { Type = MessageDialogType.Delete };
            }
        }

        private bool HasSelection()
        {
            return SelectedPart != null;
        }

        private void OnEditPart()
        {
            EditResource(SelectedPart, null);
        }

        /// <summary>
        /// Opens an animation dialog built without an existing resource, unlike EditResource, which
        /// passes one in.
        /// </summary>
        private void OnNewPart()
        {
            Editor.SelectedDialog = new AnimationResourceDialogViewModel(Editor);
        }

        private void OnNewEvent()
        {
            Editor.SelectedDialog = new CommandResourceDialogViewModel(Editor);
        }

        /// <summary>
        /// Reuses the document's first camera when there is one. Otherwise a new camera with a
        /// single blank part is created here, but it is not added to Parts by this method.
        /// </summary>
        private void OnNewCamera()
        {
            var camera = Parts.OfType<CameraResourceViewModel>().FirstOrDefault();
            if (camera == null)
            {
                camera = new CameraResourceViewModel();
                camera.Parts.Add(new CameraResourcePartViewModel());
            }

            EditResource(camera, camera.Parts.FirstOrDefault());
        }

        /// <summary>
        /// Replacing Parts with a copy and raising a change for Items makes bound views reload the
        /// whole list. Every call marks the document dirty.
        /// </summary>
        private void InvalidateParts()
        {
            Parts = new ObservableCollection<ResourceViewModel>(Parts);
            RaisePropertyChanged(nameof(Items));

            // Shows the updating text when any enabled animation resource has a part with a
            // non-empty Animation; otherwise InvalidateMessage is set to Strings.Empty.
            InvalidateMessage = Parts.OfType<AnimationResourceViewModel>()
                .Where(p => p.IsEnabled)
                .SelectMany(p => p.Parts)
                .OfType<AnimationResourcePartViewModel>().Any(p => !string.IsNullOrEmpty(p.Animation))
                ? Strings.Updating
                : Strings.Empty;

            IsDirty = true;
        }

        /// <summary>
        /// Only an IsEnabled change on an animation resource triggers a rebuild, since only those
        /// resources affect InvalidateMessage. The rebuild is queued to the main thread with
        /// BeginInvokeOnMainThread rather than run inside the event.
        /// </summary>
        private void OnResourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ResourceViewModel.IsEnabled) && sender is AnimationResourceViewModel)
            {
                Application.Current.Dispatcher.BeginInvokeOnMainThread(InvalidateParts);
            }
        }
    }

    /// <summary>
    /// Renders the owner's enabled parts at a play position and facing. With Reset set, the first
    /// Render fills the animation's area and renders again from the fill callback. resetDone stays
    /// true afterwards, so later Render calls play without filling.
    /// </summary>
    public class AnimationRender : PaintDocumentController
    {
        private readonly AnimationDocumentViewModel owner;
        private readonly Action<string> completedFeedback;
        private bool resetDone;

        /// <summary>
        /// Assigned to the Render of each PlayMultiGifCommand this class creates, so every play
        /// shares this one handler.
        /// </summary>
        public GifRenderHandler Handler { get; } = new GifRenderHandler();

        public AnimationRender(AnimationDocumentViewModel owner, Action<string> completedFeedback)
        {
            this.owner = owner;
            this.completedFeedback = completedFeedback;
        }

        public bool Reset { get; set; }

        /// <summary>
        /// Uses West, whose mapping adds the target offsets unchanged, and builds the full script
        /// rather than the reset one.
        /// </summary>
        internal string GenerateScript(Position position)
        {
            return GenerateScript(position, PlayerOrientation.West, false);
        }

        /// <summary>
        /// Takes each enabled resource's parts in time order and turns them into clauses joined by
        /// " and ". Time is divided by 250 with integer division into a tick, written as that many
        /// leading commas inside the brackets. For example, Time 600 gives tick 2, and a command
        /// part then writes "[,,1]". An animation part writes one clause per transformed target,
        /// each one tick after the previous.
        /// </summary>
        internal string GenerateScript(Position position, PlayerOrientation orientation, bool isReset)
        {
            // Rotates a target's offsets into world axes for the facing: North swaps X and Z,
            // South swaps and negates both, West keeps them, and East negates X. For example,
            // target offsets (2, 1, 5) facing North add (5, 1, 2) to the origin.
            Position NormalizePosition(Position origin, Position target)
            {
                var clonedPosition = origin.Clone();
                switch (orientation)
                {
                    case PlayerOrientation.North:
                        clonedPosition.AddOffset(target.OffsetZ, target.OffsetY, target.OffsetX);
                        break;
                    case PlayerOrientation.South:
                        clonedPosition.AddOffset(-target.OffsetZ, target.OffsetY, -target.OffsetX);
                        break;
                    case PlayerOrientation.West:
                        clonedPosition.AddOffset(target.OffsetX, target.OffsetY, target.OffsetZ);
                        break;
                    case PlayerOrientation.East:
                        clonedPosition.AddOffset(-target.OffsetX, target.OffsetY, target.OffsetZ);
                        break;
                }

                return clonedPosition;
            }

            var scripts = new List<string>();
            foreach (var resource in owner.Parts.Where(p => p.IsEnabled))
            {
                foreach (var part in resource.Parts.OrderBy(p => p.Time))
                {
                    var tick = part.Time / 250;

                    // In reset mode only tick-0 parts are written. Since parts are sorted by time,
                    // the first later part ends this resource's loop.
                    if (isReset && tick != 0)
                    {
                        break;
                    }

                    var space = tick == 0 ? string.Empty : new string(',', tick);

                    switch (part)
                    {
                        case CommandResourcePartViewModel commandPart:
                            var newPosition = NormalizePosition(position.Clone(), commandPart.Position);
                            var command = commandPart.GenerateCommand(newPosition);
                            scripts.Add($"trigger[{space}1] {command}");
                            break;

                        case AnimationResourcePartViewModel animationPart:
                            foreach (var target in animationPart.Transform().TransformedParts)
                            {
                                // Recomputed for each target because tick is incremented below, so
                                // consecutive targets land on consecutive ticks: tick 2 gives ",,"
                                // for the first target and ",,," for the second.
                                space = tick == 0 ? string.Empty : new string(',', tick);

                                // In reset mode only the first frame of the first target is
                                // written (the start of a range such as "1-3"), which places the
                                // starting state without playing it.
                                var animation = isReset ? target.Animation.Split(',').First().Split('-').First() : target.Animation;
                                var expectedAnimation = $"{space}{animation}";
                                var animationPosition = NormalizePosition(position.Clone(), target.Position);

                                // Each clause is the resource's DisplayName, the tick-prefixed
                                // frames in brackets, and the rotated position in craft format.
                                scripts.Add($"{resource.DisplayName}[{expectedAnimation}] {animationPosition.ToCraftFormat()}");

                                if (isReset)
                                {
                                    break;
                                }

                                tick++;
                            }

                            break;
                    }
                }
            }

            return string.Join(" and ", scripts) ?? "";
        }

        /// <summary>
        /// Bounds every enabled animation target placed by the same rotation as NormalizePosition.
        /// Each target's extent is widened by its resource bitmap's width along the facing's
        /// horizontal axis and by its height upward. Command parts are skipped. For South on Z and
        /// for East on X, the pair starts reversed: the min tracks the largest coordinate, and the
        /// max tracks the smallest coordinate less the width.
        /// </summary>
        internal (Position origin, Position target) GetArea(Position position, PlayerOrientation orientation)
        {
            var minX = int.MaxValue;
            var minY = int.MaxValue;
            var minZ = int.MaxValue;
            var maxX = int.MinValue;
            var maxY = int.MinValue;
            var maxZ = int.MinValue;

            switch (orientation)
            {
                case PlayerOrientation.North:
                    minX = int.MaxValue;
                    minY = int.MaxValue;
                    minZ = int.MaxValue;
                    maxX = int.MinValue;
                    maxY = int.MinValue;
                    maxZ = int.MinValue;
                    break;
                case PlayerOrientation.South:
                    minX = int.MaxValue;
                    minY = int.MaxValue;
                    minZ = int.MinValue;
                    maxX = int.MinValue;
                    maxY = int.MinValue;
                    maxZ = int.MaxValue;
                    break;
                case PlayerOrientation.West:
                    minX = int.MaxValue;
                    minY = int.MaxValue;
                    minZ = int.MaxValue;
                    maxX = int.MinValue;
                    maxY = int.MinValue;
                    maxZ = int.MinValue;
                    break;
                case PlayerOrientation.East:
                    minX = int.MinValue;
                    minY = int.MaxValue;
                    minZ = int.MaxValue;
                    maxX = int.MaxValue;
                    maxY = int.MinValue;
                    maxZ = int.MinValue;
                    break;
            }

            // Only AnimationResourcePartViewModel parts contribute; each part's Transform supplies
            // the targets to place.
            foreach (var resource in owner.Parts.Where(p => p.IsEnabled))
            {
                foreach (var part in resource.Parts.OfType<AnimationResourcePartViewModel>().OrderBy(p => p.Time))
                {
                    foreach (var target in part.Transform().TransformedParts)
                    {
                        var destinationPosition = position.Clone();

                        switch (orientation)
                        {
                            case PlayerOrientation.North:
                                destinationPosition.AddOffset(target.Position.OffsetZ, target.Position.OffsetY, target.Position.OffsetX);
                                minX = Math.Min(minX, destinationPosition.NormalizedX);
                                minY = Math.Min(minY, destinationPosition.NormalizedY);
                                minZ = Math.Min(minZ, destinationPosition.NormalizedZ);
                                maxX = Math.Max(maxX, destinationPosition.NormalizedX);
                                // Facing North the image spans Z, so width extends Z and height
                                // extends Y, while X has no extent.
                                maxY = Math.Max(maxY, destinationPosition.NormalizedY + part.Resource.ResourceImage.Bitmap.Height);
                                maxZ = Math.Max(maxZ, destinationPosition.NormalizedZ + part.Resource.ResourceImage.Bitmap.Width);
                                break;
                            case PlayerOrientation.South:
                                destinationPosition.AddOffset(-target.Position.OffsetZ, target.Position.OffsetY, -target.Position.OffsetX);
                                minX = Math.Min(minX, destinationPosition.NormalizedX);
                                minY = Math.Min(minY, destinationPosition.NormalizedY);
                                minZ = Math.Max(minZ, destinationPosition.NormalizedZ);
                                maxX = Math.Max(maxX, destinationPosition.NormalizedX);
                                maxY = Math.Max(maxY, destinationPosition.NormalizedY + part.Resource.ResourceImage.Bitmap.Height);
                                maxZ = Math.Min(maxZ, destinationPosition.NormalizedZ - part.Resource.ResourceImage.Bitmap.Width);
                                break;
                            case PlayerOrientation.West:
                                destinationPosition.AddOffset(target.Position.OffsetX, target.Position.OffsetY, target.Position.OffsetZ);
                                minX = Math.Min(minX, destinationPosition.NormalizedX);
                                minY = Math.Min(minY, destinationPosition.NormalizedY);
                                minZ = Math.Min(minZ, destinationPosition.NormalizedZ);
                                // Facing West the image spans X, so width is added to X instead of
                                // Z.
                                maxX = Math.Max(maxX, destinationPosition.NormalizedX + part.Resource.ResourceImage.Bitmap.Width);
                                maxY = Math.Max(maxY, destinationPosition.NormalizedY + part.Resource.ResourceImage.Bitmap.Height);
                                maxZ = Math.Max(maxZ, destinationPosition.NormalizedZ);
                                break;
                            case PlayerOrientation.East:
                                destinationPosition.AddOffset(-target.Position.OffsetX, target.Position.OffsetY, target.Position.OffsetZ);
                                minX = Math.Max(minX, destinationPosition.NormalizedX);
                                minY = Math.Min(minY, destinationPosition.NormalizedY);
                                minZ = Math.Min(minZ, destinationPosition.NormalizedZ);
                                maxX = Math.Min(maxX, destinationPosition.NormalizedX - part.Resource.ResourceImage.Bitmap.Width);
                                maxY = Math.Max(maxY, destinationPosition.NormalizedY + part.Resource.ResourceImage.Bitmap.Height);
                                maxZ = Math.Max(maxZ, destinationPosition.NormalizedZ);
                                break;
                        }
                    }
                }
            }

            // A relative axis of the play position stays relative, as an offset from it. When no
            // animation target is found, both corners keep their starting extremes.
            Position Corner(int x, int y, int z) => position.Clone().Offset(x - position.X, y - position.Y, z - position.Z);

            return (Corner(minX, minY, minZ), Corner(maxX, maxY, maxZ));
        }

        /// <summary>
        /// Returns at once when no part is enabled. On a reset not yet done, it clears the area
        /// with a Fill through the craft service and continues in OnReset when the fill reports
        /// back. Otherwise it plays the script, using the reset variant while Reset is true, and
        /// reports through completedFeedback.
        /// </summary>
        protected override void Render(Position position, PlayerOrientation orientation, object args)
        {
            if (!owner.Parts.Where(p => p.IsEnabled).Any())
            {
                return;
            }

            if (Reset && !resetDone)
            {
                var boundaries = GetArea(position, orientation);

                ServiceProvider.GetService<ICraftService>()
                    .Execute(new Fill(boundaries.origin, boundaries.target), r => OnReset(position, orientation));
            }
            else
            {
                new PlayMultiGifCommand(GenerateScript(position, orientation, Reset))
                {
                    Render = { Handler = Handler }
                }
                .Execute(completedFeedback);
            }
        }

        /// <summary>
        /// Sets resetDone before re-entering Render, so the second call takes the play branch
        /// instead of filling again.
        /// </summary>
        private void OnReset(Position position, PlayerOrientation orientation)
        {
            resetDone = true;
            Render(position, orientation, null);
        }
    }

    /// <summary>
    /// Base for editor documents. Editor is looked up from the shell service on every access rather
    /// than stored.
    /// </summary>
    public abstract class DocumentViewModel : ClassPropertyChanged
    {
        private string fileName;

        public PaintViewModel Editor => ServiceProvider.GetService<IShellService>().Controller;

        public DynamicToolsViewModel DynamicTools { get; protected set; }

        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        public SkiaSharp.SKBitmap Bitmap { get; protected set; }

        public bool IsDirty { get; set; }

        public abstract string ExtensionFile { get; }

        public abstract DocumentType Type { get; }

        /// <summary>
        /// Measures the editor's current bitmap, not this document's Bitmap property.
        /// </summary>
        public System.Drawing.Size Size
        {
            get
            {
                var bitmap = Editor.GetBitmap();

                return new System.Drawing.Size(bitmap.Width, bitmap.Height);
            }
        }

        protected DocumentViewModel()
        {
            DynamicTools = new DynamicToolsViewModel(Editor);
        }

        /// <summary>
        /// DynamicTools is created before GenerateBitmap loads the content, and ActiveFrame is set
        /// afterwards to the first frame, or null when no frame exists.
        /// </summary>
        protected DocumentViewModel(string fileName, byte[] content)
        {
            DynamicTools = new DynamicToolsViewModel(Editor);
            FileName = fileName;
            GenerateBitmap(content);
            DynamicTools.ActiveFrame = DynamicTools.Frames.FirstOrDefault();
        }

        public SkiaSharp.SKBitmap GenerateBitmap()
        {
            return null;
        }

        public virtual void OnHandler(PaintCraft.Controls.BitmapCanvas.BitmapHandlerArgs args)
        {

        }

        public virtual void OnInitializePixelSelectionToolbar(PixelSelectionToolbarViewModel sender)
        {
        }

        public virtual void OnInitilizeToolbarPage()
        {
        }

        public virtual void OnInitilizeMainbar()
        {
        }

        public virtual void OnInitilizeMinimizedToolbar()
        {
        }

        public virtual void OnInitilizeDocumentbar()
        {
        }

        public virtual void OnInitilizeToolbar()
        {
        }

        public virtual void OnFitToApp()
        {

        }

        /// <summary>
        /// Clears any pixel selection when the view is minimized; restoring does nothing here.
        /// </summary>
        public virtual void PreviewOnMinimizedChanged(bool isMinimized)
        {
            if (isMinimized)
            {
                DynamicTools.CleanSelectionCommand.Execute(null);
            }
        }

        /// <summary>
        /// Fixed order: toolbar, mainbar, toolbar page, then document bar.
        /// </summary>
        public virtual void Load()
        {
            OnInitilizeToolbar();
            OnInitilizeMainbar();
            OnInitilizeToolbarPage();
            OnInitilizeDocumentbar();
        }

        /// <summary>
        /// Appends ExtensionFile to the given name, so callers pass a name without an extension;
        /// "scene" is saved as "scene.pcaf" for an animation. FileName is updated before the
        /// content is written.
        /// </summary>
        public void Save(string fileName)
        {
            var newFileName = $"{fileName}{ExtensionFile}";
            FileName = newFileName;

            ServiceProvider.GetService<IFileService>().Save(newFileName, GenerateFileContent());
        }

        public virtual void Close()
        {
        }

        internal abstract byte[] GenerateFileContent();

        internal virtual void OnDialogClosed(DialogViewModel dialog)
        {

        }

        /// <summary>
        /// Notifies the tools of the bitmap change and marks the document as needing a save.
        /// </summary>
        internal virtual void RaiseBitmapModified()
        {
            DynamicTools.BitmapModified();
            IsDirty = true;
        }

        protected abstract void GenerateBitmap(byte[] content);
    }

    /// <summary>
    /// GenerateCommand turns one frame area into a command string; AnimationTrigger ignores the
    /// frame, and AnimationSprite clones it to Position.
    /// </summary>
    public abstract class Animation
    {
        public List<GifData.FrameArea> Frames { get; set; }

        public Position Position { get; set; }

        public abstract string GenerateCommand(GifData.FrameArea area);
    }

    public class AnimationArgs
    {

    }

    public class AnimationTriggerArgs : AnimationArgs
    {
        public string Command { get; set; }

        public Position Position { get; set; }

        public List<int> Animation { get; set; } = new List<int>();
    }

    public class AnimationSpriteArgs : AnimationArgs
    {
        public GifData Data { get; set; }

        public GifRender.GifPlayArgs Args { get; set; }
    }

    public class AnimationTrigger : Animation
    {
        public string Command { get; set; }

        public override string GenerateCommand(GifData.FrameArea frame)
        {
            return Command;
        }
    }

    public class AnimationSprite : Animation
    {
        public override string GenerateCommand(GifData.FrameArea frame)
        {
            // Copies the frame's region, from StartPoint to EndPoint, to Position and returns that
            // clone in craft format.
            return new Clone { Begin = frame.StartPoint, End = frame.EndPoint, Destination = Position }.ToCraftFormat();
        }
    }
}
