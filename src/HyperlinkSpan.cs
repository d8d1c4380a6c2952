/*
 * A span of formatted text that is underlined and opens its Url with Launcher when tapped. Unlike
 * HyperlinkLabel, it sets no colour and runs no command.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PaintCraft {
    public class HyperlinkSpan : Span {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create ( nameof ( Url ), typeof ( string ), typeof ( HyperlinkSpan ) );

        public string Url { get => ( string ) GetValue ( UrlProperty ); set => SetValue ( UrlProperty, value ); }

        public HyperlinkSpan ( ) {
            TextDecorations = TextDecorations.Underline;
            GestureRecognizers.Add ( new TapGestureRecognizer ( ) {
                Command = new Command ( async ( ) => await Launcher.OpenAsync ( Url ) )
            } );
        }
    }
}
