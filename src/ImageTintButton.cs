/*
 * An ImageButton that passes property changes straight to the base class and adds no behaviour.
 */
using Xamarin.Forms;

namespace PaintCraft {
    public class ImageTintButton : ImageButton {
        protected override void OnPropertyChanged ( [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null ) {
            base.OnPropertyChanged ( propertyName );
        }
    }
}
