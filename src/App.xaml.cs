/*
 * Builds the app at startup by registering the shared services, creating the paint view model,
 * optionally making the Help40 callout its first dialog, and showing the paint page bound to that
 * model. The app registers itself as IShellService. Bytes from a shared file go straight to the
 * view model's Load.
 */
using PaintCraft.Resources;
using PaintCraft.Screens.Paint;
using PaintCraft.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application, IShellService {
        public App ( ) {
            InitializeComponent ( );
            // This runs before the view model is created, so every service registered there is in
            // place when the model is constructed and initialized.
            InitializeServices ( );

            Controller = new PaintViewModel ( );
            Controller.Initilize ( );

            // The callout becomes the selected dialog before the page exists, so it is already set
            // when the page is bound to the controller.
            if ( CalloutViewModel.IsActive ( "Help40" ) ) {
                Controller.SelectedDialog = new CalloutViewModel ( Controller, "Help40", Strings.Help40, new System.Drawing.Point ( 62, 62 ) );
            }

            MainPage = new PaintPage ( Controller );
            // MainPage must be assigned first, because the page itself is what gets registered for
            // back-button handling.
            ServiceProvider.GetService<IPlatformService> ( ).RegisterBackButtonListener ( MainPage );
        }

        public PaintViewModel Controller { get; }

        public void OnSharedFile ( byte [ ] data ) {
            Controller.Load ( data );
        }

        protected override void OnStart ( ) {
        }

        protected override void OnSleep ( ) {
        }

        protected override void OnResume ( ) {
        }

        private void InitializeServices ( ) {
            ServiceProvider.Register<ILicenseService> ( new LicenseService ( ) );
            ServiceProvider.Register<ICraftService> ( new CraftService ( ) );
            ServiceProvider.Register<IFileService> ( new FileService ( ) );
            ServiceProvider.Register<IServerFileService> ( new ServerFileService ( ) );
            ServiceProvider.Register<IShellService> ( this );

            // The service is started only after all the registrations above, including this app as
            // the shell service.
            ServiceProvider.GetService<ICraftService> ( ).Start ( );
        }
        public async Task<string> ShowMessage ( ) {
            return await MainPage.DisplayPromptAsync ( "Question 2", "What's 5 + 5?", "OK", "Cancel", maxLength: 2, keyboard: Keyboard.Numeric, initialValue: "10" );
        }
    }
}
