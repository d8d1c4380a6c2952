/*
 * A box whose background shows one of three connection states. Every bindable property shares the
 * OnChanged callback, which calls Refresh. Refresh paints the colour for the current state. While
 * connecting, it starts a named animation that swaps the background between the two connecting
 * colours once a second. Moving to either other state aborts that animation by the same name.
 */
using Xamarin.Forms;

namespace PaintCraft {
    public class ConnectionBoxView : BoxView {
        public enum ConnectionBoxState {
            Disconnected,
            Connecting,
            Connected
        }

        /// <summary>
        /// Changing any colour re-runs Refresh, so a new colour for the current state shows at
        /// once.
        /// </summary>
        public static readonly BindableProperty DisconnectedBackgroundProperty = BindableProperty.Create (
          propertyName: "DisconnectedBackground",
          returnType: typeof ( Color ),
          declaringType: typeof ( ConnectionBoxView ),
          propertyChanged: OnChanged );

        public static readonly BindableProperty ConnectedBackgroundProperty = BindableProperty.Create (
          propertyName: "ConnectedBackground",
          returnType: typeof ( Color ),
          declaringType: typeof ( ConnectionBoxView ),
          propertyChanged: OnChanged );

        public static readonly BindableProperty ConnectingOnBackgroundProperty = BindableProperty.Create (
          propertyName: "ConnectingOnBackground",
          returnType: typeof ( Color ),
          declaringType: typeof ( ConnectionBoxView ),
          propertyChanged: OnChanged );

        public static readonly BindableProperty ConnectingOffBackgroundProperty = BindableProperty.Create (
          propertyName: "ConnectingOffBackground",
          returnType: typeof ( Color ),
          declaringType: typeof ( ConnectionBoxView ),
          propertyChanged: OnChanged );

        /// <summary>
        /// No default value is passed, so the state starts as the first member, Disconnected.
        /// OnChanged runs only when a value changes, not for that initial value.
        /// </summary>
        public static readonly BindableProperty ConnectionStateProperty = BindableProperty.Create (
          propertyName: "ConnectionState",
          returnType: typeof ( ConnectionBoxState ),
          declaringType: typeof ( ConnectionBoxView ),
          propertyChanged: OnChanged );

        public Color ConnectedBackground {
            get { return ( Color ) GetValue ( ConnectedBackgroundProperty ); }
            set { SetValue ( ConnectedBackgroundProperty, value ); }
        }

        public Color DisconnectedBackground {
            get { return ( Color ) GetValue ( DisconnectedBackgroundProperty ); }
            set { SetValue ( DisconnectedBackgroundProperty, value ); }
        }

        public Color ConnectingOnBackground {
            get { return ( Color ) GetValue ( ConnectingOnBackgroundProperty ); }
            set { SetValue ( ConnectingOnBackgroundProperty, value ); }
        }

        public Color ConnectingOffBackground {
            get { return ( Color ) GetValue ( ConnectingOffBackgroundProperty ); }
            set { SetValue ( ConnectingOffBackgroundProperty, value ); }
        }

        public ConnectionBoxState ConnectionState {
            get { return ( ConnectionBoxState ) GetValue ( ConnectionStateProperty ); }
            set { SetValue ( ConnectionStateProperty, value ); }
        }



        /// <summary>
        /// The connecting branch starts on ConnectingOnBackground, so the first swap goes to the
        /// off colour.
        /// </summary>
        private void Refresh ( ) {
            switch ( ConnectionState ) {
                case ConnectionBoxState.Disconnected:
                    // This stops any blinking left over from Connecting. The name must match the
                    // one Animation uses.
                    this.AbortAnimation ( "colorchange" );
                    BackgroundColor = DisconnectedBackground;
                    break;

                case ConnectionBoxState.Connecting:
                    BackgroundColor = ConnectingOnBackground;
                    Animation ( );
                    break;

                case ConnectionBoxState.Connected:
                    this.AbortAnimation ( "colorchange" );
                    BackgroundColor = ConnectedBackground;
                    break;
            }
        }

        /// <summary>
        /// The per-tick callback does nothing. All the work happens in repeat, which runs after
        /// each 1000 ms cycle, flips the colour and returns true so the cycle starts again until it
        /// is aborted. For example, the colours go on, off, on, with one change each second.
        /// </summary>
        async void Animation ( ) {
            this.Animate ( "colorchange", ( x ) => {

            }
            , rate: 1000u, length: 1000u, easing: Easing.Linear, finished: null, repeat: ( ) => {
                // The test compares against the on colour, so if the on and off colours are equal
                // the box never visibly changes.
                BackgroundColor = BackgroundColor == ConnectingOnBackground ? ConnectingOffBackground : ConnectingOnBackground;
                return true;
            } );

        }

        /// <summary>
        /// Bindable property callbacks are static and receive the owning object as bindable, so the
        /// cast recovers the view.
        /// </summary>
        public static void OnChanged ( BindableObject bindable, object oldValue, object newValue ) {
            var control = ( ConnectionBoxView ) bindable;
            control?.Refresh ( );
        }
    }
}
