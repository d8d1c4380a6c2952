/*
 * A grid that turns any tap on itself into its bound CloseCommand, run with a null parameter. With
 * no command bound, a tap does nothing.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft {
    public class DialogContainer : Grid {
        public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create (
          propertyName: nameof ( CloseCommand ),
          returnType: typeof ( ICommand ),
          declaringType: typeof ( DialogContainer ) );

        public DialogContainer ( ) {
            Initialize ( );
        }

        public ICommand CloseCommand {
            get { return ( ICommand ) GetValue ( CloseCommandProperty ); }
            set { SetValue ( CloseCommandProperty, value ); }
        }

        private void Initialize ( ) {
            TapGestureRecognizer tap = new TapGestureRecognizer ( );
            // The recognizer is attached once in the constructor, so every instance listens from
            // creation.
            tap.Tapped += OnTapped;
            GestureRecognizers.Add ( tap );
        }

        private void OnTapped ( object sender, EventArgs e ) {
            CloseCommand?.Execute ( null );
        }
    }
}
