using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Resources
{
    /// <summary>
    /// The app's colours, merged into the application resources by App.xaml.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Palette : ResourceDictionary
    {
        public Palette()
        {
            InitializeComponent();
        }
    }
}
