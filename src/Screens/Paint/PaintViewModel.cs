/*
 * Central state of the paint screen: it holds the current document, the open dialog, the selection
 * bar and the command bars bound by the view. Assigning SelectedDocument closes the previous
 * document, loads the new one, clears the selection through Request and re-evaluates every bar's
 * commands through Invalidate. Toolbar and ToolbarPage are rebuilt whenever IsMinimized changes,
 * and again when the craft connection changes while minimized. Initilize must run first, because
 * it subscribes to connection events, creates the commands and fills the bars. Request must be
 * assigned before any document switch, because OnDocumentChanged calls it directly.
 */
using PaintCraft.Controls;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Dialogs;
using SkiaSharp;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// Canvas bitmap events come in through Handler and are passed to the current document, and
    /// dialogs report back through OnDialogClosed.
    /// </summary>
    public class PaintViewModel : ClassPropertyChanged, IBitmapHandler, IDialogOwner
    {
        private bool isMinimized;
        private bool isTransparent;      
        private bool showDynamicBar;
        private bool showSelectionBar;        
        private SelectedToolViewModel selectionBar;
        private PaintViewModelOnline paintViewModelOnline;
        private DocumentViewModel selectedDocument;
        private DialogViewModel selectedDialog;

     
        public ICommand CloseDialogCommand { get; private set; }

        public object Dialog { get; set; }
        
        public DocumentViewModel SelectedDocument
        {
            get => selectedDocument;
            set
            {
                // The old value is kept so OnDocumentChanged can close that document after the
                // field already points at the new one.
                var oldValue = selectedDocument;
                selectedDocument = value;
                OnDocumentChanged(oldValue, value);
                OnPropertyChanged();
            }
        }
        public bool HasDialog=> selectedDialog != null;
        /// <summary>
        /// The null-conditional keeps this false when no dialog is open.
        /// </summary>
        public bool HasSubDialog => selectedDialog?.SelectedDialog != null;
        
        public bool IsConnected => ConnectionState == ConnectionBoxView.ConnectionBoxState.Connected;

        public ConnectionBoxView.ConnectionBoxState ConnectionState
        {
            get
            {
                // State is a nullable bool: null maps to Disconnected, false to Connecting and
                // true to Connected.
                var state = ServiceProvider.GetService<ICraftService>().State;

                switch (state)
                {
                    case null:
                        return ConnectionBoxView.ConnectionBoxState.Disconnected;

                    case false:
                        return ConnectionBoxView.ConnectionBoxState.Connecting;

                    default:
                        return ConnectionBoxView.ConnectionBoxState.Connected;
                }        
            }
        }


        public DialogViewModel SelectedDialog
        {
            get => selectedDialog;
            set
            {
                selectedDialog = value;
                OnPropertyChanged();
                // HasDialog is computed from selectedDialog, so its change has to be raised here
                // by hand.
                OnPropertyChanged(nameof(HasDialog));
                OnDialogChanged();
            }
        }

        public ICommand AppCommand { get; private set; }
        public ObservableCollection<VisualCommand> Toolbar { get; } = new ObservableCollection<VisualCommand>();
        public ObservableCollection<VisualCommand> ToolbarPage { get; } = new ObservableCollection<VisualCommand>();
        public ObservableCollection<ICommand> Filebar { get; } = new ObservableCollection<ICommand>();
        public ObservableCollection<ICommand> Documentbar { get; } = new ObservableCollection<ICommand>();
        public ObservableCollection<ICommand> Mainbar { get; } = new ObservableCollection<ICommand>();
        public ObservableCollection<ICommand> Historybar { get; } = new ObservableCollection<ICommand>();
       
        public bool IsMinimized
        {
            get => isMinimized;
            set
            {
                // Returning early on an unchanged value avoids clearing and rebuilding the
                // toolbars for nothing.
                if (isMinimized == value)
                    return;

                // The document is told before the field changes, so during this call IsMinimized
                // still reports the old state.
                SelectedDocument?.PreviewOnMinimizedChanged(value);

                isMinimized = value;
                OnPropertyChanged();
                OnMinimizedChanged();
            }
        }
        public bool IsTransparent
        {
            get => isTransparent;
            set
            {
                isTransparent = value;
                OnPropertyChanged();
            }
        }

      
        /// <summary>
        /// Both delegates are assigned from outside the class. OnDocumentChanged invokes Request
        /// without a null check.
        /// </summary>
        public Func<SKBitmap> GetBitmap { get; internal set; }
        public Action<Request> Request { get; internal set; }
        public bool ShowDynamicBar
        {
            get => showDynamicBar;
            set
            {
                showDynamicBar = value;
                OnPropertyChanged();
            }
        }

        public SelectedToolViewModel SelectionBar
        {
            get => selectionBar;
            set
            {
                selectionBar = value;
                OnPropertyChanged();
                // ShowSelectionBar has a private setter, so assigning or clearing SelectionBar is
                // the only outside way to show or hide the bar.
                // The view swaps the bar only when ShowSelectionBar changes, so a shown bar is taken
                // down first.
                ShowSelectionBar = false;
                ShowSelectionBar = selectionBar != null;
            }
        }
      
        public bool ShowSelectionBar
        {
            get => showSelectionBar;
            private set
            {
                showSelectionBar = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The extension is lower-cased first, so "Art.PCF" loads as an Image. For an unknown
        /// extension the file is still read, but the current document stays as it is.
        /// </summary>
        public async void Load(string fileName)
        {
            var content = ServiceProvider.GetService<IFileService>().Load(fileName);

            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".pcaf":
                    Load(fileName, content, DocumentType.Animation);
                    break;

                case ".pcf":
                    Load(fileName, content, DocumentType.Image);
                    break;

                case ".pcgf":
                    Load(fileName, content, DocumentType.GIF);
                    break;
            }
        }
        /// <summary>
        /// Raw bytes always open as an image with no file name, so OnDocumentChanged never adds the
        /// share command for them.
        /// </summary>
        public async void Load(byte[] content)
        {
            Load(null, content, DocumentType.Image);
        }

        /// <summary>
        /// A type outside these three cases leaves SelectedDocument untouched, so the old document
        /// stays open.
        /// </summary>
        public async void Load(string fileName, byte[] content, DocumentType type)
        {            
            switch (type)
            {
                case DocumentType.Animation:
                    SelectedDocument = new AnimationDocumentViewModel(fileName, content);
                    break;

                case DocumentType.Image:
                    SelectedDocument = new ImageDocumentViewModel(fileName, content);
                    break;

                case DocumentType.GIF:
                    SelectedDocument = new GifDocumentViewModel(fileName, content);
                    break;
            }
        }

        public void Save(string fileName)
        {
            // A null or empty name is ignored. Otherwise the dirty flag is cleared only after the
            // document has saved, and the commands are re-evaluated so they see the clean state.
            if (string.IsNullOrEmpty(fileName))
                return;

            SelectedDocument.Save(fileName);
            SelectedDocument.IsDirty = false;
            Invalidate();
        }

        public void Handler(BitmapHandlerArgs args)
        {
            SelectedDocument?.OnHandler(args);
        }

        public void LaunchUrl(Uri url)
        {
            // In bubble mode the screen is minimized before the external link opens. OpenAsync is
            // not awaited.
            if (ServiceProvider.GetService<IBubbleService>().IsBubbled)
                IsMinimized = true;

            Launcher.OpenAsync(url);
        }

        public void OnDialogClosed(DialogViewModel dialog)
        {
            // After OK on an open dialog, the chosen file replaces the document first. The
            // document notified by OnDialogClosed on the next step is then the newly loaded one.
            if (dialog.Result == DialogResult.Ok)
            {
                if(dialog is OpenDialogViewModel openDialog)
                {
                    Load(openDialog.SelectedFile.FileName);
                }
            }

            SelectedDocument?.OnDialogClosed(dialog);
            // The dialog is cleared last, so the document still sees it as selected while handling
            // the close.
            SelectedDialog = null;
        }

        internal void FitToApp()
        {
            
        }

        /// <summary>
        /// Writing the field directly skips OnDocumentChanged, so the startup document is not
        /// loaded or closed and Request is not yet needed. The bars are filled after that because
        /// several of them ask the document for their commands.
        /// </summary>
        internal void Initilize()
        {
            ServiceProvider.GetService<ICraftService>().ConnectionChanged += OnConnectionChanged;

            AppCommand = new ChangeStateCommand();
            CloseDialogCommand = new DelegateCommand(() =>
            {
                SelectedDialog = null;
            });

            paintViewModelOnline = new PaintViewModelOnline();
            selectedDocument = new ImageDocumentViewModel();

            InitilizeMainbar();
            InitilizeFilebar();
            InitilizeHistorybar();
            InitilizeDocumentbar();
            InitilizeToolbar();
            InitilizeToolbarPage();                      
        }

        private void InitilizeMainbar()
        {
            SelectedDocument?.OnInitilizeMainbar();
        }

        private void InitilizeFilebar()
        {          
           // These three file commands are fixed, while the share command is added and removed per
           // document in OnDocumentChanged.
           Filebar.Add(new NewDocumentCommand() { Image = "NewDocument.png", AccesibilityMessage = Accesibility.NewDocument });
           Filebar.Add(new OpenDocumentCommand() { Image = "OpenDocument.png", AccesibilityMessage = Accesibility.OpenDocument });
           Filebar.Add(new SaveDocumentCommand() { Image = "SaveDocument.png", AccesibilityMessage =Accesibility.SaveDocument });          
        }

        private void InitilizeHistorybar()
        {
        }

        private void InitilizeDocumentbar()
        {
            SelectedDocument?.OnInitilizeDocumentbar();         
        }
              
        private void InitilizeToolbar()
        {        
            SelectedDocument?.OnInitilizeToolbar();           
        }

        private void InitilizeToolbarPage()
        {
            // The order is the transparency toggle first, then the document's own page commands,
            // then the YouTube command last.
            ToolbarPage.Add(new TransparentCommand { AccesibilityMessage = Accesibility.TransparencyMode });

            SelectedDocument?.OnInitilizeToolbarPage();
            ToolbarPage.Add(new YoutubeCommand());
        }

        private void InitilizeMinimizedToolbar()
        {
            SelectedDocument?.OnInitilizeMinimizedToolbar();
        }
      
        private void OnMinimizedChanged()
        {
            // Both command lists are emptied first, so each branch fills them from scratch.
            var services = ServiceProvider.GetService<ICraftService>();

            Toolbar.Clear();
            ToolbarPage.Clear();

            if (IsMinimized)
            {
                // Minimizing hides the selection bar without clearing SelectionBar.
                ShowSelectionBar = false;
                InitilizeMinimizedToolbar();
                
                // While minimized and not connected, the connection path is copied to the
                // clipboard. The copy is not awaited.
                if (!services.IsConnected)
                    Clipboard.SetTextAsync(services.ConnectionPath);
            }
            else
            {              
                InitilizeToolbar();
                InitilizeToolbarPage();
            }

            Invalidate();
        }

        private void OnDialogChanged()
        {
        }

        private void OnDocumentChanged(DocumentViewModel oldDocument, DocumentViewModel newDocument)
        {
            // The share command is removed on every switch and added back only when the new file
            // name contains "withshare", so the bar holds it at most once.
            var share = Filebar.FirstOrDefault(p => p is ShareDocumentCommand) as ShareDocumentCommand;

            if (share != null)
                Filebar.Remove(share);

            // The old document is closed before the new one loads.
            if (oldDocument != null)
            {
                oldDocument.Close();
            }

            if (newDocument != null)
            {
                newDocument.Load();

                if (newDocument.FileName != null && newDocument.FileName.Contains("withshare"))
                    Filebar.Add(new ShareDocumentCommand());
            }

            // Any selection left on the canvas belongs to the previous document, so it is cleared
            // and the dynamic bar is hidden.
            Request(new CleanSelection());
            ShowDynamicBar = false;
            Invalidate();
        }
        private void OnConnectionChanged(CraftClient client)
        {          
            // Property notifications are raised on the calling thread, while the toolbar changes
            // below are marshalled to the main thread.
            OnPropertyChanged(nameof(ConnectionState));
            OnPropertyChanged(nameof(IsConnected));

            Application.Current.Dispatcher.BeginInvokeOnMainThread(()=>
            {
                // When minimized, the toolbar is filled on connect if it is empty and emptied on
                // disconnect if it has items. When not minimized, the toolbars are left alone.
                if (IsMinimized)
                {
                    if (IsConnected && !Toolbar.Any())
                        InitilizeMinimizedToolbar();
                    else if (!IsConnected && Toolbar.Any())
                        Toolbar.Clear();  
                }             

                Invalidate();
            });          
        }

        /// <summary>
        /// Only DelegateCommand items get RaiseCanExecute, and Historybar is not walked.
        /// </summary>
        internal void Invalidate()
        {
            foreach (var item in Documentbar.OfType<DelegateCommand>())
                item.RaiseCanExecute();

            foreach (var item in Filebar.OfType<DelegateCommand>())
                item.RaiseCanExecute();

            foreach (var item in Mainbar.OfType<DelegateCommand>())
                item.RaiseCanExecute();
            
            foreach (var item in Toolbar.OfType<DelegateCommand>())
                item.RaiseCanExecute();

            foreach (var item in ToolbarPage.OfType<DelegateCommand>())
                item.RaiseCanExecute();
        }
    }
}
