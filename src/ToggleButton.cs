/*
 * A tappable image button bound to a command. A tap does nothing while the button is disabled.
 * Otherwise it flips IsChecked when toggling is on, then runs Command with CommandParameter.
 * Enablement follows the bound command: a new command is subscribed for CanExecuteChanged and the
 * old one unsubscribed in OnPropertyChanging. With no command, the button is enabled. Image is
 * either a file path shown in the template's PartImage or a colour starting with '#'. A
 * LinearGradientBrush background switches the button to a tinted, half-transparent, fixed-size
 * style flagged by IsMinecraft.
 */
using System;
using Xamarin.Forms;
using System.Windows.Input;

namespace PaintCraft {
    public class ToggleButton : ContentView {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create ( nameof ( Command ), typeof ( ICommand ), typeof ( ToggleButton ) );
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create ( nameof ( CommandParameter ), typeof ( object ), typeof ( ToggleButton ) );
        /// <summary>
        /// The binding is two-way by default, so the flip from a tap flows back to a bound source.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create ( nameof ( IsChecked ), typeof ( bool ), typeof ( ToggleButton ), false, BindingMode.TwoWay );
        public static readonly BindableProperty ImageProperty = BindableProperty.Create ( nameof ( Image ), typeof ( string ), typeof ( ToggleButton ) );
        /// <summary>
        /// Toggling is on by default. When it is false, a tap only runs the command and leaves
        /// IsChecked unchanged.
        /// </summary>
        public static readonly BindableProperty IsToogleActiveProperty = BindableProperty.Create ( nameof ( IsToogleActive ), typeof ( bool ), typeof ( ToggleButton ), true );
        /// <summary>
        /// The device an advertisement is shown for beside the button's bar, as AdModToDeviceConverter
        /// gives it; null while no advertisements are shown.
        /// </summary>
        public static readonly BindableProperty AdvertisementTypeProperty = BindableProperty.Create ( nameof ( AdvertisementType ), typeof ( string ), typeof ( ToggleButton ) );


        /// <summary>
        /// Looked up from the control template in OnApplyTemplate and null until then.
        /// </summary>
        private Image partImage;
        public ToggleButton() {
            Initialize ( );
        }

        public ICommand Command { get => ( ICommand ) GetValue ( CommandProperty ); set => SetValue ( CommandProperty, value ); }
        public object CommandParameter { get => GetValue ( CommandParameterProperty ); set => SetValue ( CommandParameterProperty, value ); }
        public bool IsChecked { get => ( bool ) GetValue ( IsCheckedProperty ); set => SetValue ( IsCheckedProperty, value ); }
        public bool IsToogleActive { get => ( bool ) GetValue ( IsToogleActiveProperty ); set => SetValue ( IsToogleActiveProperty, value ); }
        public string Image { get => ( string ) GetValue ( ImageProperty ); set => SetValue ( ImageProperty, value ); }
        public string AdvertisementType { get => ( string ) GetValue ( AdvertisementTypeProperty ); set => SetValue ( AdvertisementTypeProperty, value ); }
        public bool IsMinecraft { get; private set; }

        protected override void OnApplyTemplate ( ) {
            base.OnApplyTemplate ( );

            // The template part named PartImage must be an Image, because this hard cast throws
            // for any other type.
            partImage = ( Image ) GetTemplateChild ( "PartImage" );

            // IsChecked runs first, so the new image's effects are cleared before Image sets its
            // source or colour.
            OnPropertyChanged ( "IsChecked" );
            OnPropertyChanged ( "Image" );
        }

        private void Initialize ( ) {
            GestureRecognizers.Add ( new TapGestureRecognizer ( ) {
                Command = new DelegateCommand ( ( ) => {
                    // This is checked at tap time because IsEnabled follows the command's
                    // CanExecute and can change after the recognizer is created.
                    if ( !IsEnabled )
                        return;

                    if ( IsToogleActive ) {
                        IsChecked = !IsChecked;
                    }

                    Command?.Execute ( CommandParameter );
                } )
            } );

            // Command has no default, so it is null here and this call only sets IsEnabled to
            // true. Commands assigned later register through OnPropertyChanged.
            RegisterCommand ( Command );
        }

        protected override void OnPropertyChanging ( string propertyName = null ) {
            base.OnPropertyChanging ( propertyName );

            // The command being replaced stops refreshing this button.
            if ( propertyName == "Command" && Command != null )
                Command.CanExecuteChanged -= OnCanExecuteChanged;
        }

        protected override void OnPropertyChanged ( string propertyName = null ) {
            base.OnPropertyChanged ( propertyName );

            // Before the template is applied there is no image yet; OnApplyTemplate replays these.
            if ( propertyName == "IsChecked" ) {
                // Every effect on the image, including the black tint added by the gradient
                // branch, is removed whenever IsChecked changes.
                partImage?.Effects.Clear ( );
            }

            if ( propertyName == "Image" ) {
                SetImage ( Image );
            }
            if ( propertyName == "Command" ) {
                RegisterCommand ( Command );
            }
            // Example: a LinearGradientBrush background makes the button 52 by 52 (16 × 3.25),
            // half opaque, with padding 7, a grey background and a black-tinted image. SetImage
            // assigns a solid WhiteSmoke brush, so a '#' image never enters this branch.
            if ( propertyName == "Background" && Background is LinearGradientBrush ) {
                IsMinecraft = true;
                Opacity = 0.5d;
                Padding = new Thickness ( 7 );
                partImage.Effects.Add ( new TintImageEffect ( ) );
                TintImageEffect.SetTintColor ( partImage, Color.Black );
                WidthRequest = 16 * 3.25;
                HeightRequest = 16 * 3.25;
                BackgroundColor = Color.FromHex ( "#8f8f8f" );
            }
        }

        private void RegisterCommand(ICommand c)
        {
            if (c == null) {
                IsEnabled = true;
                return;
            }

            // CanExecute is queried at once with a null parameter, the same parameter
            // OnCanExecuteChanged uses.
            IsEnabled = c.CanExecute(null);
            // Removing before adding keeps a single subscription even if the same command is
            // registered again.
            c.CanExecuteChanged -= OnCanExecuteChanged;
            c.CanExecuteChanged += OnCanExecuteChanged;
        }

        private void OnCanExecuteChanged ( object sender, EventArgs e ) {
            // This reads the current Command rather than the sender. With no command bound, the
            // button is enabled.
            IsEnabled = Command?.CanExecute ( null ) ?? true;
        }

        private void SetImage ( string path ) {
            // Example: "#ff0000" sets BackgroundColor from the hex value and Background to
            // WhiteSmoke, then returns without touching the image source.
            if ( path != null && path.StartsWith ( "#" ) ) {
                BackgroundColor = Color.FromHex ( path );
                Background = Brush.WhiteSmoke;
                return;
            }

            // Before the template is applied, no image exists, so a file path is only shown once
            // OnApplyTemplate replays the Image change.
            if ( this.partImage != null )
                this.partImage.Source = path == null ? null : ImageSource.FromFile ( Image );
        }
    }
}
