/*
 * Backs an editor dialog for a command resource built from an ordered list of parts, leaving the
 * part view models themselves to subclasses through GeneratePartDialog and GenerateNewPartDialog.
 * Construction lists the .pcgf files of the default directory, wraps each existing part in a part
 * dialog, and builds the toolbar. The toolbar adds, clones, times and deletes parts. Selection
 * lives in SelectedParts and ActivePart, and after changes Invalidate re-queries the can-execute
 * state of each toolbar command. On OK the parts are copied back, in list order, into the resource
 * (created if absent), which is then handed to the selected animation document.
 */
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using PaintCraft.StaticExtensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public abstract class BaseCommandResourceDialogViewModel : DialogViewModel
    {
        private string name;
        private CommandResourceViewModel resource;
        /// <summary>
        /// Holds the selected part dialogs; it is typed as object, so readers filter it with
        /// OfType. In-place changes to this list raise no property notification.
        /// </summary>
        private IList<object> selectedParts = new List<object>();
        private CommandResourcePartDialogViewModel activePart;

        public ObservableCollection<VisualCommand> Toolbar { get; } = new ObservableCollection<VisualCommand>();
        public IList<OpenDialogItemViewModel> Resources { get; } = new List<OpenDialogItemViewModel>();
        public ObservableCollection<CommandResourcePartDialogViewModel> Parts { get; } = new ObservableCollection<CommandResourcePartDialogViewModel>();

        /// <summary>
        /// Opens the dialog for a new resource: resource stays null until OnOkCommand creates one.
        /// </summary>
        protected BaseCommandResourceDialogViewModel(PaintViewModel owner, string title) : this(null, owner, title)
        {
        }

        protected BaseCommandResourceDialogViewModel(CommandResourceViewModel resource, PaintViewModel owner, string title) : base(owner, title)
        {
            this.resource = resource;

            // Initialize calls the abstract GeneratePartDialog, so subclass overrides run before
            // the subclass constructor body has run.
            this.Initialize();

            this.ItemLongPressCommand = new Command<DynamicToolsViewModel.FrameItemViewModel>(this.OnItemLongPress);
        }

        /// <summary>
        /// Exposes the edited resource, which is null for a new one until OK is pressed.
        /// </summary>
        public CommandResourceViewModel Part => this.resource;

        public string Name { get => this.name; set { this.name = value; this.OnPropertyChanged(nameof(Name)); } }

        public IList<object> SelectedParts { get => this.selectedParts; set { this.selectedParts = value; this.OnPropertyChanged(nameof(SelectedParts)); } }

        /// <summary>
        /// Setting the active part also refreshes the toolbar command states through
        /// OnSelectionChanged.
        /// </summary>
        public CommandResourcePartDialogViewModel ActivePart { get => this.activePart; set { this.activePart = value; this.OnPropertyChanged(nameof(ActivePart)); this.OnSelectionChanged(); } }

        /// <summary>
        /// Null when the controller's selected document is not an animation document.
        /// </summary>
        public AnimationDocumentViewModel Document => this.Controller.SelectedDocument as AnimationDocumentViewModel;

        public ICommand ItemLongPressCommand { get; }

        protected abstract CommandResourcePartDialogViewModel GenerateNewPartDialog(bool clone);
        protected abstract CommandResourcePartDialogViewModel GeneratePartDialog(CommandResourcePartViewModel p);

        /// <summary>
        /// Can-execute check for the time and delete toolbar commands.
        /// </summary>
        protected bool HasSelection()
        {
            return this.SelectedParts.Any();
        }

        /// <summary>
        /// Can-execute check for the clone command, which needs exactly one selected part.
        /// </summary>
        protected bool HasSingleSelection()
        {
            return this.SelectedParts.Count == 1;
        }

        /// <summary>
        /// Replaces the selection with the part dialog whose Part equals the given part; if no
        /// dialog matches, the selection ends up empty. ActivePart is left unchanged.
        /// </summary>
        public void Select(CommandResourcePartViewModel part)
        {
            this.SelectedParts.Clear();
            CommandResourcePartDialogViewModel selected = this.Parts.FirstOrDefault(p => p.Part == part);
            if (selected != null)
            {
                this.SelectedParts.Add(selected);
            }
        }

        private void Initialize()
        {
            this.LicenseMessage = Strings.LicenseCraftMessage;

            this.InitializeToolbar();

            // load all resource files from the default directory
            var files = ServiceProvider.GetService<IFileService>();
            // List.Contains compares strings case-sensitively, so only the exact lowercase .pcgf
            // extension is listed; results are sorted by full path.
            List<string> validExtensions = new List<string> { ".pcgf" };

            var filtered = files.GetFiles(files.DefaultDirectory)
                .Where(f => validExtensions.Contains(Path.GetExtension(f)))
                .OrderBy(f => f);

            foreach (var resource in filtered)
            {
                this.Resources.Add(new OpenDialogItemViewModel(resource));
            }

            // Load the existing resource if it is available
            if (this.resource != null)
            {
                this.Name = this.resource.DisplayName;
                // Only entries that are CommandResourcePartViewModel get a dialog; any other
                // entries are not shown and are lost when OnOkCommand rebuilds the part list.
                this.resource.Parts.OfType<CommandResourcePartViewModel>().ForEach(p =>
                {
                    this.Parts.Add(this.GeneratePartDialog(p));
                });
            }
            else
            {
                this.Name = Strings.NewEvent;
            }

            // Sets the initial toolbar state: with nothing selected yet, clone, time and delete
            // start disabled.
            this.Invalidate();
        }

        /// <summary>
        /// Subclasses may override this to change the buttons; the base order is add, clone, time,
        /// delete.
        /// </summary>
        protected virtual void InitializeToolbar()
        {
            this.Toolbar.Add(new VisualCommand(() => this.OnAddPart(false))
            {
                Image = "AddFrame.png"
            });
            this.Toolbar.Add(new VisualCommand(() => this.OnAddPart(true), this.HasSingleSelection)
            {
                Image = "Clone.png"
            });
            this.Toolbar.Add(new VisualCommand(this.OnTimePart, this.HasSelection)
            {
                Image = "TimeAnim.png"
            });
            this.Toolbar.Add(new VisualCommand(this.OnDeletePart, this.HasSelection)
            {
                Image = "DeleteFrame.png"
            });
        }

        private void OnSelectionChanged()
        {
            this.Invalidate();
        }

        /// <summary>
        /// Applies the result of a child dialog opened from here: a chosen position or time is
        /// written to every selected part. Other senders or non-OK results only reach the base
        /// handler.
        /// </summary>
        public override void OnDialogClosed(DialogViewModel sender)
        {
            if (sender.Result == DialogResult.Ok)
            {
                if (sender is PositionSelectorDialogViewModel pos)
                {
                    Position p = pos.GetPosition();
                    this.SelectedParts.OfType<CommandResourcePartDialogViewModel>()
                        .ForEach(s =>
                        {
                            s.Position = p;
                        });
                }
                else if (sender is TimeSelectorDialogViewModel time)
                {
                    int t = time.GetResultTime();
                    this.SelectedParts.OfType<CommandResourcePartDialogViewModel>()
                        .ForEach(s =>
                        {
                            s.Time = t;
                        });
                }
            }

            base.OnDialogClosed(sender);
        }

        /// <summary>
        /// Writes the edited state back: the resource's parts are cleared and rebuilt from each
        /// part dialog's GetPart, so the dialog list order becomes the resource's part order.
        /// </summary>
        protected override void OnOkCommand()
        {
            if (this.resource == null)
            {
                this.resource = new CommandResourceViewModel();
            }

            this.resource.DisplayName = this.Name;
            this.resource.Parts.Clear();
            this.Parts.ForEach(p =>
            {
                this.resource.Parts.Add(p.GetPart());
            });

            this.Document.AddPart(this.resource, true);
        }

        private void OnItemLongPress(DynamicToolsViewModel.FrameItemViewModel item)
        {
        }

        /// <summary>
        /// Index may range from 0 to Count, and equal to Count means append. The part is also
        /// linked to this.resource, which is null while a new resource has not yet been saved.
        /// </summary>
        private void AddOrInsert(CommandResourcePartDialogViewModel element, int index)
        {
            element.Part.Resource = this.resource;
            // check if the element should be inserted or put on the end
            if (this.Parts.Count == index)
            {
                this.Parts.Add(element);
            }
            else
            {
                this.Parts.Insert(index, element);
            }
        }

        private void OnAddPart(bool clone)
        {
            CommandResourcePartDialogViewModel element = this.GenerateNewPartDialog(clone);

            // The new part goes right after the active part, or at the end if none is active; with
            // three parts and the second active, IndexOf gives 1 and the part is inserted at index
            // 2.
            this.AddOrInsert(element, this.ActivePart != null ? this.Parts.IndexOf(this.ActivePart) + 1 : this.Parts.Count);
            this.Select(element.Part);
        }

        /// <summary>
        /// Opens a time picker seeded from the active part; OnDialogClosed then applies the chosen
        /// time to all selected parts.
        /// </summary>
        private void OnTimePart()
        {
            this.SelectedDialog = new TimeSelectorDialogViewModel(this, this.ActivePart.Time);
        }

        private void OnDeletePart()
        {
            if (this.SelectedParts.Any())
            {
                // Copy the selection first, because SelectedParts is cleared before the parts are
                // removed.
                var list = this.SelectedParts.OfType<CommandResourcePartDialogViewModel>().ToList();
                this.ActivePart = null;
                this.SelectedParts.Clear();
                list.ForEach(s =>
                {
                    this.Parts.Remove(s);
                });

                // Falls back to selecting the first remaining part; if every part was deleted, the
                // selection stays empty.
                if (this.Parts.Any())
                {
                    this.SelectedParts.Add(this.Parts.First());
                    this.ActivePart = this.Parts.First();
                }

                this.Invalidate();
            }
        }

        /// <summary>
        /// Makes each toolbar button re-evaluate its can-execute predicate after the selection
        /// changes.
        /// </summary>
        private void Invalidate()
        {
            this.Toolbar.ForEach(c =>
            {
                c.RaiseCanExecute();
            });
        }
    }
}
