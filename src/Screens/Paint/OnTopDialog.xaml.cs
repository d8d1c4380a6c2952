using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    [Xamarin.Forms.Xaml.XamlCompilation( Xamarin.Forms.Xaml.XamlCompilationOptions.Compile )]
    public partial class OnTopDialog : ContentView
    {
        public OnTopDialog()
        {
            InitializeComponent();
        }
    }

    public class OnTopViewModel : DialogViewModel
    {
        public OnTopViewModel( PaintViewModel owner ) : base( owner, Resources.Strings.CraftPermission ) 
        {
            // The view's bindings resolve against this model.
            View = new OnTopDialog() { BindingContext = this };
        }

        protected override void OnOkCommand()
        {
            Owner.OnDialogClosed( this );
            // Posted, so it runs after this dialog's close has cleared the selected dialog and a
            // dialog it opens stays; true switches the app into its on-top overlay state, which
            // cancelling never does.
            Application.Current.Dispatcher.BeginInvokeOnMainThread( ( ) => new ChangeStateCommand( true ).Execute( null ) );
        }

        protected override void OnCancelCommand()
        {
            Owner.OnDialogClosed( this );
        }
    }
}
