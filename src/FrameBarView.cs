/*
 * Uses the same placement rules as DialogContentView, but handles a DialogViewModel differently.
 * It takes itself out of its parent grid, replaces its children with the dialog's View, and adds
 * itself back on a later main-thread dispatch. Any other BindingContext only clears its children.
 */
using PaintCraft.Screens.Paint;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PaintCraft {
	public class FrameBarView : Grid {
		protected override void OnPropertyChanged ( [CallerMemberName] string propertyName = null ) {
			base.OnPropertyChanged ( propertyName );

			if ( propertyName == "BindingContext" ) {
				var data = BindingContext as DialogViewModel;
				if ( data != null ) {
					InvalidateArrange ( data );

					// The parent is held in a local because the callback below still needs it
					// after this view has been removed from it.
					var parent = ( Grid ) Parent;
					parent.Children.Remove ( this );
					Children.Clear ( );
					Children.Add ( data.View );

					Application.Current.Dispatcher.BeginInvokeOnMainThread ( ( ) => {
						// The view is re-added at the end of the parent's children, so it is
						// placed after siblings added earlier.
						parent.Children.Add ( this );
					} );
				}
				else {
					Children.Clear ( );
				}
			}
		}

		private void InvalidateArrange ( DialogViewModel dialog ) {

			if ( dialog is CalloutViewModel ) {
				HorizontalOptions = LayoutOptions.StartAndExpand;
				VerticalOptions = LayoutOptions.StartAndExpand;
				Margin = new Thickness ( ( dialog as CalloutViewModel ).Location.X, ( dialog as CalloutViewModel ).Location.Y, 8, 8 );
			}
			else {
				HorizontalOptions = LayoutOptions.Center;
				VerticalOptions = LayoutOptions.Center;
				Margin = new Thickness ( 74, 80, 8, 8 );
			}

		}
	}
}
