/*
 * Places the current dialog in the grid. A callout is pinned from the top-left at its Location,
 * and every other dialog is centred with a fixed margin. Layout options and margin are set before
 * the new view is added. The grid is then hidden and shown again on a later main-thread dispatch.
 */
using PaintCraft.Screens.Paint;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PaintCraft {
    /// <summary>
    /// Host that rebuilds on every BindingContext change. A DialogViewModel's View replaces the
    /// children, and any other value clears them.
    /// </summary>
    public class DialogContentView : Grid {
        protected override void OnPropertyChanged ( [CallerMemberName] string propertyName = null ) {
            base.OnPropertyChanged ( propertyName );

            if ( propertyName == "BindingContext" ) {
                var data = BindingContext as DialogViewModel;
                if ( data != null ) {
                    InvalidateArrange ( data );
                    SetContent ( data );
                }
                else {
                    CleanContent ( );
                }
            }
        }

        public void SetContent ( DialogViewModel dialog ) {
            Children.Clear ( );
            // Clearing before adding keeps at most one dialog view in the grid.
            Children.Add ( dialog.View );
            IsVisible = false;

            Application.Current.Dispatcher.BeginInvokeOnMainThread ( ( ) => {
                IsVisible = true;
            } );
        }

        public void CleanContent ( ) {
            Children.Clear ( );
        }

        private void InvalidateArrange ( DialogViewModel dialog ) {

            if ( dialog is CalloutViewModel ) {
                HorizontalOptions = LayoutOptions.StartAndExpand;
                VerticalOptions = LayoutOptions.StartAndExpand;
                // Example: a callout at Location (62, 62) gets a margin of left 62, top 62, right
                // 8 and bottom 8.
                Margin = new Thickness ( ( dialog as CalloutViewModel ).Location.X, ( dialog as CalloutViewModel ).Location.Y, 8, 8 );
            }
            else {
                HorizontalOptions = LayoutOptions.Center;
                VerticalOptions = LayoutOptions.Center;
                // The left 74 and top 80 margins shift the centred area right and down.
                Margin = new Thickness ( 74, 80, 8, 8 );
            }

        }
    }
}
