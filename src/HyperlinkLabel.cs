/*
 * An underlined, blue label that, when tapped, first runs its optional Command with a null
 * parameter. It then asks the platform to open Url through the Xamarin.Essentials Launcher.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PaintCraft {
    public class HyperlinkLabel : Label {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create ( nameof ( Url ), typeof ( string ), typeof ( HyperlinkLabel ) );
        public static readonly BindableProperty CommandProperty = BindableProperty.Create ( nameof ( Command ), typeof ( ICommand ), typeof ( HyperlinkLabel ) );

        public string Url { get => ( string ) GetValue ( UrlProperty ); set => SetValue ( UrlProperty, value ); }
        public ICommand Command { get => ( ICommand ) GetValue ( CommandProperty ); set => SetValue ( CommandProperty, value ); }

        public HyperlinkLabel ( ) {
            // The underline and colour are only constructor defaults, so styles or XAML applied
            // afterwards override them.
            TextDecorations = TextDecorations.Underline;
            TextColor = Color.FromHex ( "#50abde" );
            GestureRecognizers.Add ( new TapGestureRecognizer ( ) {
                Command = new Command ( async ( ) => {
                    Command?.Execute ( null );
                    await Launcher.OpenAsync ( Url );
                } )
            } );
        }
    }
}
