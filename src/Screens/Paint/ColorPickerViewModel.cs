/*
 * Backs a color-choosing dialog. Three palettes are built from static hex lists, one item is
 * marked as selected, and on confirmation the chosen color is written to the active paint
 * document. The constructor reads the license state first, because Get uses it to flag trial-only
 * items, then runs Load and attaches a ColorPickerDialog bound to this instance. Each ColorItem
 * holds a back-reference to the view model, so its Command calls OnColorSelected to move the
 * selection flag. LicenceCheck returns true when the base check passes or the selected item is not
 * trial-flagged.
 */
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public class ColorPickerViewModel : DialogViewModel
    {
        /// <summary>
        /// Current selection. Load and OnColorSelected keep it matched to the one item whose
        /// IsSelected flag they set.
        /// </summary>
        private ColorItem selectedColor;
        private readonly Color initialColor;
        private ObservableCollection<ColorItem> colors = new ObservableCollection<ColorItem>();
        private ObservableCollection<ColorItem> glasses = new ObservableCollection<ColorItem>();
        private ObservableCollection<ColorItem> lights = new ObservableCollection<ColorItem>();
        private bool hasGlasses;
        private bool hasLights;
        /// <summary>
        /// True when the license service check fails. Get reads it, so it must be set before Load
        /// runs.
        /// </summary>
        private bool trial;

        public ColorPickerViewModel(PaintViewModel owner, Color initialColor) : base(owner, Strings.ColorPicker)
        {
            LicenseMessage = Strings.LicenseColorMessage;
            // This must come before Load, since each ColorItem's IsTrial is computed from this
            // flag when the item is created.
            trial = !ServiceProvider.GetService<ILicenseService>().Check();
            this.initialColor = initialColor;
            Load();
            View = new ColorPickerDialog()
            {
                BindingContext = this
            };
        }

        public ObservableCollection<ColorItem> Colors
        {
            get => colors;
            set
            {
                colors = value;
                OnPropertyChanged(nameof(Colors));
            }
        }

        public ObservableCollection<ColorItem> Glasses
        {
            get => glasses;
            set
            {
                glasses = value;
                OnPropertyChanged(nameof(Glasses));
            }
        }

        public ObservableCollection<ColorItem> Lights
        {
            get => lights;
            set
            {
                lights = value;
                OnPropertyChanged(nameof(Lights));
            }
        }
        public ColorItem SelectedColor
        {
            get => selectedColor;
            set {
                selectedColor = value;
                OnPropertyChanged(nameof(SelectedColor));
            }
        }

        public bool HasGlasses
        {
            get => hasGlasses;
            set
            {
                hasGlasses = value;
                OnPropertyChanged(nameof(HasGlasses));
            }
        }

        public bool HasLights
        {
            get => hasLights;
            set
            {
                hasLights = value;
                OnPropertyChanged(nameof(HasLights));
            }
        }

        /// <summary>
        /// The flag on the previous item is cleared before it is set on the new one, so choosing
        /// the already selected item again leaves it selected rather than cleared.
        /// </summary>
        public void OnColorSelected(ColorItem item)
        {
            if (SelectedColor != null)
            {
                SelectedColor.IsSelected = false;
            }
            item.IsSelected = true;
            SelectedColor = item;

        }

        protected override void OnOkCommand()
        {
            // The color is applied only when the controller's selected document is a
            // PaintDocumentViewModel. The owner is notified of closing either way.
            var document = Controller.SelectedDocument as PaintDocumentViewModel;
            if (document != null)
                document.SelectedColor = SelectedColor.Color;
            Owner.OnDialogClosed(this);
        }
        protected override bool LicenceCheck()
        {
            if (base.LicenceCheck())
                return true;

            // Reached only when the base check fails. Even then, a selection that is not
            // trial-flagged still passes.
            if (!SelectedColor.IsTrial)
                return true;
            return false;
        }
        void Load()
        {
            // Lays the palette out four per row: row rises on every fourth index and column
            // resets. So index 0 is (0,0), index 4 is (1,0) and index 6 is (1,2).
            var newColors = new ObservableCollection<ColorItem>();
            var row = -1;
            var column = 0;
            for (var i = 0; i < colorNames.Count; i++)
            {
                if (i % 4 == 0)
                {
                    row++;
                    column = 0;
                }
                // The "#FF" prefix makes each six-digit entry an opaque color in the #AARRGGBB
                // form that Color.FromHex reads.
                newColors.Add(Get(row, column, Color.FromHex("#FF" + colorNames[i])));
                column++;
            }

            var newGlasses = new ObservableCollection<ColorItem>();
            row = -1;
            column = 0;
            for (var i = 0; i < glassesNames.Count; i++)
            {
                // Any index modulo 1 is 0, so each glass starts its own row and column is 0 for
                // every item. The lights loop below lays out the same way.
                if (i % 1 == 0)
                {
                    row++;
                    column = 0;
                }
                newGlasses.Add(Get(row, column, Color.FromHex("#FF" + glassesNames[i])));
                column++;
            }

            var newLights = new ObservableCollection<ColorItem>();
            row = -1;
            column = 0;
            for (var i = 0; i < lightsNames.Count; i++)
            {
                if (i % 1 == 0)
                {
                    row++;
                    column = 0;
                }
                newLights.Add(Get(row, column, Color.FromHex("#FF" + lightsNames[i])));
                column++;
            }

            Colors = newColors;
            Glasses = newGlasses;
            Lights = newLights;
            // Each flag is false when its list is empty.
            HasGlasses = Glasses.Any();
            HasLights = Lights.Any();

            // A non-default initial color is looked up in Colors, then Glasses, then Lights,
            // taking the first exact match. The default color selects Colors[4], the first entry
            // of the palette's second row. The initial color must equal some entry, or
            // selectedItem is null when the next line uses it.
            var selectedItem = initialColor != Color.Default ?
                (Colors.FirstOrDefault(ci => ci.Color == initialColor) ??
                Glasses.FirstOrDefault(ci => ci.Color == initialColor) ??
                Lights.FirstOrDefault(ci => ci.Color == initialColor)) : Colors[4];
            selectedItem.IsSelected = true;
            SelectedColor = selectedItem;


        }

        /// <summary>
        /// Load passes its row counter as column and its column counter as row. So in trial mode
        /// only items whose column counter is 1 stay free: in the main palette that is the second
        /// entry of each group of four (indices 1, 5, 9 and so on). Every glass and light, whose
        /// counter is always 0, is trial-flagged.
        /// </summary>
        ColorItem Get(int column, int row, Color color)
        {
            return new ColorItem(column, row, color)
            {
                Context = this,
                IsTrial = trial && (row != 1)
            };
        }

        /// <summary>
        /// One selectable swatch. The view binds to its flags and Command, and selection changes
        /// flow back through Context.
        /// </summary>
        public class ColorItem : ClassPropertyChanged
        {
            private bool isSelected;

            public ColorItem(int column, int row, Color color)
            {
                Column = column;
                Row = row;
                Color = color;
                Command = new DelegateCommand(OnSelected);
            }



            public int Column { get; set; }
            public int Row { get; set; }
            public Color Color { get; set; }
            public string ColorId => Color.ToHex();
            public bool IsTrial { get; set; }
            public ICommand Command { get; }
            /// <summary>
            /// Both values are derived from IsSelected and IsTrial and have no setters.
            /// </summary>
            public bool IsTrialSelected => IsSelected && IsTrial;
            public bool IsNormalSelected => IsSelected && !IsTrial;
            public bool IsSelected
            {
                get => isSelected;
                set
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    // Bindings on the derived selection properties refresh only through these
                    // extra notifications.
                    OnPropertyChanged(nameof(IsNormalSelected));
                    OnPropertyChanged(nameof(IsTrialSelected));
                }
            }
            public ColorPickerViewModel Context { get; set; }
            /// <summary>
            /// Context must be set before the Command runs, as Get does when it creates each item.
            /// </summary>
            void OnSelected()
            {
                Context.OnColorSelected(this);
            }
        }

        /// <summary>
        /// 64 hex entries, laid out four per row into sixteen rows.
        /// </summary>
        private static readonly List<string> colorNames = new List<string>
        {
            "e1e1e9", "ced3d4", "b8b5bf", "ededed",
            "b4b2b0", "7c7c72", "92928d", "585c5c",
            "080a0f", "222226", "373a3e", "3f4649",
            "5ea919", "7dbe23", "72b058", "6a7736",
            "44a19f", "5e7d17", "4f562d", "39461f",
            "44b5d4", "6b9eec", "148389", "157788",
            "0c14bb", "2c2e8f", "3a48a6", "2388c5",
            "8d3ebf", "631f9b", "493a5a", "94566c",
            "c759c3", "9d70c6", "746c8c", "706c89",
            "e3a6bb", "a44e77", "732f51", "a04d4e",
            "ab3029", "8f2222", "ff0000", "8d3b2e",
            "edca3b", "f2b118", "ba8524", "c08f2a",
            "e88928", "e16201", "9f5224", "a55437",
            "d4b6a3", "b2915b", "bfae77", "876c61",
            "7a4e2f", "5f3b1f", "8c694b", "25150f",
            "4d3921", "41321f", "4d3323", "251610"
        };
        /// <summary>
        /// 16 entries, each placed in its own row.
        /// </summary>
        private static readonly List<string> glassesNames = new List<string>
        {
            "eaeded", "adb2b2", "454545", "828687",
            "98d34c", "96a47a", "81b2e7", "5c70c3",
            "e195af", "84a3b3", "b96bd7", "a072cd",
            "9d3b3b", "96877a", "eba05f", "dddd7a"
        };

        /// <summary>
        /// 5 entries, each placed in its own row like the glasses.
        /// </summary>
        private static readonly List<string> lightsNames = new List<string>
        {
            "d1bdc6", "bbdeb5", "f7ecb0", "8dbaae","fbaa6c"
        };
    }
}
