using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Resources
{
    /// <summary>
    /// The styles and templates of the app's controls, merged into the application resources by
    /// App.xaml.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Controls : ResourceDictionary
    {
        public Controls()
        {
            InitializeComponent();
        }
    }
}
