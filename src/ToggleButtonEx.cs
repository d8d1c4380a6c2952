/*
 * Turns an image button into a toggle. The constructor adds ClickEffect and installs an internal
 * command as both Command and the effect's attached command. When that command runs, it flips
 * IsChecked if toggling is active, and if Command has since been replaced, it passes the call on
 * to the replacement with CommandParameter. Property-change handling keeps IsEnabled in step with
 * the current command's CanExecute and swaps Source between the checked and unchecked images.
 */
using Xamarin.Forms;

namespace PaintCraft
{
    public class ToggleButtonEx : ImageButton
    {
        public ToggleButtonEx()
        {
            Initialize();
        }

        private void Initialize()
        {
            Effects.Add(new ClickEffect());
            Command = new DelegateCommand(() =>
            {
                // Does nothing while disabled. For example, IsEnabled is false after a replacement
                // command reported, when it was assigned, that it could not run.
                if (!IsEnabled)
                {
                    return;
                }

                if (IsToogleActive)
                {
                    IsChecked = !IsChecked;
                }
                // Then a command given in place of this one runs; this one does not run itself again.
                if (Command != ClickEffect.GetCommand(this))
                {
                    Command?.Execute(CommandParameter);
                }
            });
            // This attached value keeps pointing at the internal command after Command is
            // replaced, which is how the comparison above detects a replacement.
            ClickEffect.SetCommand(this, Command);
            IsEnabled = Command?.CanExecute(null) ?? true;
        }

        // Always be called when the property has been changed
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(Command))
            {
                IsEnabled = Command?.CanExecute(null) ?? true;
            }

            if (propertyName == nameof(CheckImage))
            {
                // Each file name is turned into a source once, here, so a toggle only swaps
                // sources that already exist.
                checkSource = ImageSource.FromFile(CheckImage);
            }
            if (propertyName == nameof(UncheckImage))
            {
                unCheckSource = ImageSource.FromFile(UncheckImage);
            }
            if (propertyName == nameof(IsChecked) || propertyName == nameof(CheckImage) || propertyName == nameof(UncheckImage))
            {
                // Source follows IsChecked and either image once both images are set.
                if (checkSource != null && unCheckSource != null)
                {
                    // With both images set, IsChecked true shows CheckImage and false shows
                    // UncheckImage. With only one set, Source stays as it was.
                    Source = IsChecked ? checkSource : unCheckSource;
                }
            }
        }

        /// <summary>
        /// Binds two way, so a flip made by a click is written back to the bound source.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked),
            typeof(bool),
            typeof(ToggleButtonEx), false, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to true, so a click flips IsChecked unless this is turned off.
        /// </summary>
        public static readonly BindableProperty IsToogleActiveProperty = BindableProperty.Create(nameof(IsToogleActive),
            typeof(bool),
            typeof(ToggleButtonEx), true, BindingMode.OneWay);

        public static readonly BindableProperty UncheckImageProperty = BindableProperty.Create(nameof(UncheckImage),
            typeof(string),
            typeof(ToggleButton), null, BindingMode.OneWay);

        public static readonly BindableProperty CheckImageProperty = BindableProperty.Create(nameof(CheckImage),
            typeof(string),
            typeof(ToggleButton), null, BindingMode.OneWay);


        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
        public bool IsToogleActive
        {
            get => (bool)GetValue(IsToogleActiveProperty);
            set => SetValue(IsToogleActiveProperty, value);
        }
        public string UncheckImage
        {
            get => (string)GetValue(UncheckImageProperty);
            set => SetValue(UncheckImageProperty, value);
        }
        public string CheckImage
        {
            get => (string)GetValue(CheckImageProperty);
            set => SetValue(CheckImageProperty, value);
        }
        public bool IsMinecraft { get; private set; }

        private ImageSource checkSource = null;

        private ImageSource unCheckSource = null;
    }
}
