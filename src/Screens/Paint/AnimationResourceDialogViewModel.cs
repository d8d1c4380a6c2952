/*
 * Edits one animation resource: a .pcgf file picked from the default directory plus an ordered
 * list of timed steps, each shown as an editable row. Toolbar commands add, clone or delete rows,
 * or open a child dialog seeded from the active row, and OnDialogClosed applies an accepted child
 * result to the selected rows. Picking a file starts a background preview load whose image is
 * applied on the main thread. Rows keep their own copies of step values until OnOkCommand writes
 * them back, rebuilds the resource's step list in row order and adds the resource to the current
 * animation document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using Xamarin.Forms;
using static PaintCraft.StaticExtensions.ListExtension;

namespace PaintCraft.Screens.Paint
{
    public class AnimationResourceDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Used for a new resource: the file picker is queued to open on the main thread after
        /// construction, and dismissing it without choosing a file closes this dialog (see
        /// OnDialogClosed).
        /// </summary>
        public AnimationResourceDialogViewModel(PaintViewModel owner) : this(null, owner)
        {
            Application.Current.Dispatcher.BeginInvokeOnMainThread(OnSelectResourceCommand);
        }

        public ObservableCollection<VisualCommand> Toolbar { get; } = new ObservableCollection<VisualCommand>();
        public IList<OpenDialogItemViewModel> Resources { get; } = new List<OpenDialogItemViewModel>();
        public ObservableCollection<AnimationResourcePartDialogViewModel> Parts { get; } = new ObservableCollection<AnimationResourcePartDialogViewModel>();

        private OpenDialogItemViewModel resource;
        private string name;
        private ImageSource resourceImage;
        /// <summary>
        /// Resource being edited; it stays null for a new resource until a first file is picked or
        /// OK creates one.
        /// </summary>
        private AnimationResourceViewModel part;

        /// <summary>
        /// Selected rows as untyped objects, so every reader filters them with OfType; the
        /// toolbar's enable predicates look only at this list, not at ActivePart.
        /// </summary>
        private IList<object> selectedParts = new List<object>();
        private AnimationResourcePartDialogViewModel activePart;

        public AnimationResourceDialogViewModel(AnimationResourceViewModel part, PaintViewModel owner) : base(owner, PaintCraft.Resources.Strings.CraftSettings)
        {
            this.part = part;
            Initialize();

            SelectResourceCommand = new DelegateCommand(OnSelectResourceCommand);
            ItemLongPressCommand = new Command<DynamicToolsViewModel.FrameItemViewModel>(OnItemLongPress);

            View = new AnimationResourceDialog
            {
                BindingContext = this
            };
        }

        public AnimationResourceViewModel Part => part;
        public string Name { get => name; set { name = value; OnPropertyChanged(nameof(Name)); } }

        /// <summary>
        /// Setting the resource starts a background load of its preview, so ResourceImage is
        /// replaced later, on the main thread.
        /// </summary>
        public OpenDialogItemViewModel Resource { get => resource; set { resource = value; OnResourceChanged(); OnPropertyChanged(nameof(Resource)); } }
        public ImageSource ResourceImage
        {
            // With no preview loaded yet, or right after OnResourceChanged resets it, the getter
            // falls back to the placeholder image.
            get => resourceImage ?? "UnknowResource.png";
            set
            {
                resourceImage = value;
                OnPropertyChanged(nameof(ResourceImage));
            }
        }

        public IList<object> SelectedParts { get => selectedParts; set { selectedParts = value; OnPropertyChanged(nameof(SelectedParts)); } }
        public AnimationResourcePartDialogViewModel ActivePart { get => activePart; set { activePart = value; OnPropertyChanged(nameof(ActivePart)); OnSelectionChanged(); } }

        public AnimationDocumentViewModel Document => Controller.SelectedDocument as AnimationDocumentViewModel;

        public ICommand SelectResourceCommand { get; }
        public ICommand ItemLongPressCommand { get; }

        private bool HasSelection()
        {
            return SelectedParts.Any();
        }

        private bool HasSingleSelection()
        {
            return SelectedParts.Count == 1;
        }

        /// <summary>
        /// Replaces the selection with the row that wraps the given step; if no row wraps it, the
        /// selection is left empty. ActivePart is not changed here.
        /// </summary>
        public void Select(AnimationResourcePartViewModel part)
        {
            SelectedParts.Clear();

            var dialog = Parts.FirstOrDefault(p => p.Part == part);
            if (dialog != null)
                SelectedParts.Add(dialog);
        }

        private void Initialize()
        {
            LicenseMessage = PaintCraft.Resources.Strings.LicenseCraftMessage;

            // Add is always enabled; Clone and Edit need exactly one selected row, and the
            // remaining commands need at least one.
            Toolbar.Add(new VisualCommand(() => OnAddPart(false)) { Image = "AddFrame.png" });
            Toolbar.Add(new VisualCommand(() => OnAddPart(true), HasSingleSelection) { Image = "Clone.png" });

            Toolbar.Add(new VisualCommand(OnEditPart, HasSingleSelection) { Image = "EditAnim.png" });
            Toolbar.Add(new VisualCommand(OnTimePart, HasSelection) { Image = "TimeAnim.png" });
            Toolbar.Add(new VisualCommand(OnPositionPart, HasSelection) { Image = "PositionAnim.png" });
            Toolbar.Add(new VisualCommand(OnTransformPart, HasSelection) { Image = "MoveFrame.png" });

            Toolbar.Add(new VisualCommand(OnDeletePart, HasSelection) { Image = "DeleteFrame.png" });

            // The list takes each file in the default directory whose extension equals .pcgf
            // exactly, case included, sorted by path.
            var service = ServiceProvider.GetService<IFileService>();
            var validExtensions = new List<string>
            {
                ".pcgf"
            };
            foreach (var file in service.GetFiles(service.DefaultDirectory).Where(f => validExtensions.Contains(Path.GetExtension(f))).OrderBy(f => f))
            {
                Resources.Add(new OpenDialogItemViewModel(file));
            }

            // For an existing resource, rows are built only for steps of type
            // AnimationResourcePartViewModel, and Resource stays null when no listed file has the
            // stored file name.
            if (part != null)
            {
                Name = part.DisplayName;
                part.Parts.OfType<AnimationResourcePartViewModel>().ForEach(p =>
                {
                    Parts.Add(new AnimationResourcePartDialogViewModel(p));
                });
                Resource = Resources.FirstOrDefault(r => r.FileName == part.Resource);
            }

            // Brings the toolbar's enable state in line with the starting selection.
            Invalidate();
        }

        private void OnSelectionChanged()
        {
            Invalidate();
        }

        private void OnResourceChanged()
        {
            // Resetting first makes the getter show the placeholder while the new file loads.
            ResourceImage = null;
            if (Resource == null)
                return;

            // The chosen resource is captured so the main-thread check can compare it with
            // whatever Resource holds by the time the load finishes.
            var resource = Resource;
            System.Threading.Tasks.Task.Run(() =>
            {
                var bytes = ServiceProvider.GetService<IFileService>().Load(resource.FileName);
                var image = new SkiaSharp.Views.Forms.SKBitmapImageSource
                {
                    Bitmap = bytes.ToGifFrame()
                };
                // A preview loaded for an earlier resource is dropped.
                Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    if (resource == Resource)
                        ResourceImage = image;
                });
            });
        }

        public override void OnDialogClosed(DialogViewModel sender)
        {
            if (sender.Result == DialogResult.Ok)
            {
                switch (sender)
                {
                    // Position and time results go to every selected row, not only the active one.
                    case PositionSelectorDialogViewModel pos:
                        {
                            var position = pos.GetPosition();
                            SelectedParts.OfType<AnimationResourcePartDialogViewModel>().ForEach(s => { s.Position = position; });
                            break;
                        }
                    case TimeSelectorDialogViewModel time:
                        {
                            var result = time.GetResultTime();
                            SelectedParts.OfType<AnimationResourcePartDialogViewModel>().ForEach(s => { s.Time = result; });
                            break;
                        }

                    case AnimationTranslationDialogViewModel translation:
                        {
                            // Each selected row's earlier translation transformation is replaced,
                            // and an empty coordinate list just removes it. DisplayName is raised
                            // by hand because changing the list raises no notification, yet the
                            // row's duration depends on the translation count.
                            var transformations = translation.AllCoordinates.Select(c => c.Id).ToList();
                            SelectedParts.OfType<AnimationResourcePartDialogViewModel>().ForEach(s =>
                            {
                                s.Transformations.RemoveAll(r => r is AnimationTranslationTransformation);
                                if (transformations.Any())
                                    s.Transformations.Add(new AnimationTranslationTransformation
                                    {
                                        Translations = transformations,
                                        Amount = translation.Amount
                                    });
                                s.RaisePropertyChanged(nameof(AnimationResourcePartDialogViewModel.DisplayName));
                            });
                            break;
                        }

                    // With a name already set only the file changes. With an empty name, as for a
                    // new resource, the name comes from the file name (walk.pcgf gives walk), and
                    // a resource with one empty step is created and that step's row selected.
                    case OpenDialogViewModel open:
                        {
                            if (!string.IsNullOrEmpty(Name))
                                Resource = open.SelectedFile;
                            else
                            {
                                if (string.IsNullOrEmpty(Name))
                                {
                                    Resource = open.SelectedFile;
                                    Name = Path.GetFileNameWithoutExtension(open.SelectedFile.FileName);

                                    part = new AnimationResourceViewModel
                                    {
                                        Resource = Resource?.FileName
                                    };
                                    var singlePart = new AnimationResourcePartViewModel
                                    {
                                        Resource = part,
                                    };
                                    part.Parts.Add(singlePart);
                                    Parts.Add(new AnimationResourcePartDialogViewModel(singlePart));
                                    Select(singlePart);
                                }
                            }
                            break;
                        }
                }
            }
            else if (sender is OpenDialogViewModel && Resource == null)
            {
                Result = DialogResult.Cancel;
                CloseDialog();
            }

            // The base handler runs after every child dialog, accepted or not.
            base.OnDialogClosed(sender);
        }

        /// <summary>
        /// Row edits reach the steps only here: each row's GetPart writes its values back, and the
        /// step list is rebuilt in the rows' current order, so deleted rows drop out and reordering
        /// is kept.
        /// </summary>
        protected override void OnOkCommand()
        {
            if (part == null)
                part = new AnimationResourceViewModel();
            part.DisplayName = Name;
            part.Resource = Resource?.FileName;
            part.Parts.Clear();
            Parts.ForEach(p => part.Parts.Add(p.GetPart()));

            Document.AddPart(part, true);
        }

        private void OnSelectResourceCommand()
        {
            SelectedDialog = new OpenDialogViewModel(this, PaintCraft.Resources.Strings.SpritesTitle, new string[] { ".pcgf" });
        }

        private void OnItemLongPress(DynamicToolsViewModel.FrameItemViewModel item)
        {
        }

        /// <summary>
        /// Points the step at the current resource before placing it; an index equal to Count
        /// appends.
        /// </summary>
        private void AddOrInsert(AnimationResourcePartDialogViewModel element, int index)
        {
            element.Part.Resource = part;
            if (Parts.Count == index)
                Parts.Add(element);
            else
                Parts.Insert(index, element);
        }

        private void OnAddPart(bool clone)
        {
            var element = new AnimationResourcePartDialogViewModel();
            if (ActivePart != null)
            {
                // A new row starts where the active row ends: a row at 1000 ms with 6 frames lasts
                // 1500 ms, so the new one starts at 2500 ms. A clone also takes the active row's
                // animation, position and the same transformation entries.
                element.Time = ActivePart.Time + ActivePart.Duration;
                if (clone && ActivePart != null)
                {
                    element.Animation = ActivePart.Animation;
                    element.Position = ActivePart.Position;
                    foreach (var transformation in ActivePart.Transformations)
                    {
                        element.Transformations.Add(transformation);
                    }
                }
            }
            // The row goes right after the active one, or at the end when there is no active row,
            // and becomes the only selected row.
            var index = ActivePart != null ? Parts.IndexOf(ActivePart) + 1 : Parts.Count;
            AddOrInsert(element, index);

            Select(element.Part);
        }

        private void OnEditPart()
        {
            SelectedDialog = new AnimationSelectorDialogViewModel(this, ActivePart);
        }

        /// <summary>
        /// The time, position and translation dialogs start from the active row's values, while
        /// OnDialogClosed copies an accepted result to all selected rows.
        /// </summary>
        private void OnTimePart()
        {
            SelectedDialog = new TimeSelectorDialogViewModel(this, ActivePart.Time);
        }

        private void OnPositionPart()
        {
            SelectedDialog = new PositionSelectorDialogViewModel(this, ActivePart.Position);
        }

        private void OnTransformPart()
        {
            SelectedDialog = new AnimationTranslationDialogViewModel(this, ActivePart.Transformations.OfType<AnimationTranslationTransformation>().FirstOrDefault());
        }

        private void OnDeletePart()
        {
            if (SelectedParts.Any())
            {
                // The selection is copied before it is cleared because the removal loop needs it;
                // afterwards the first remaining row, if any, becomes selected and active.
                var selected = SelectedParts.OfType<AnimationResourcePartDialogViewModel>().ToList();
                ActivePart = null;
                SelectedParts.Clear();
                selected.ForEach(s => { Parts.Remove(s); });

                if (Parts.Any())
                {
                    SelectedParts.Add(Parts.First());
                    ActivePart = Parts.First();
                }

                Invalidate();
            }
        }

        private void Invalidate()
        {
            // Makes each toolbar button re-run its enable predicate, which a change to
            // SelectedParts alone does not do.
            Toolbar.ForEach(c => c.RaiseCanExecute());
        }
    }
}
