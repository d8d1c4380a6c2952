/*
 * Defines a Xamarin.Forms content view whose whole layout comes from its XAML, compiled at build
 * time, and the code adds no behaviour beyond loading it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnimationResourceDialog : ContentView
    {
        //======================================================================
        // CONSTRUCTORS
        //======================================================================

        #region CONSTRUCTORS

        public AnimationResourceDialog ()
        {
		    // Builds the XAML-declared child elements; any code added later that touches named
		    // elements must come after this call.
		    this.InitializeComponent();
	    }

        #endregion
    }
}
