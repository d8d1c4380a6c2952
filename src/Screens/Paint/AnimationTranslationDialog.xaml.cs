using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// 動画翻訳ダイアログ
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnimationTranslationDialog : ContentView
    {
        public AnimationTranslationDialog()
        {
            // Builds the view tree in code (the Layout piece); named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
