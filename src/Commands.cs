/*
 * Wraps an action, and an optional predicate that decides whether the action may run, in an
 * ICommand; the parameter passed to CanExecute and Execute is ignored. Execute goes through the
 * virtual ExecuteCommand and then the virtual Handle before the action is invoked, so a subclass
 * can step in at either point. RaiseCanExecute tells listeners to query again and then refreshes
 * CanExecuteValue, whose change is announced through the inherited OnPropertyChanged.
 * VisualCommand adds display data, an image, a toggle flag and a checked state, and each of their
 * setters announces its change.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;

namespace PaintCraft
{
    public class DelegateCommand : ClassPropertyChanged, ICommand
    {
        private readonly Action action;
        private readonly Func<bool> canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action action) : this(action, null)
        { }

        /// <summary>
        /// Starts true, which matches a command with no predicate, and only RaiseCanExecute updates
        /// it.
        /// </summary>
        private bool canExecuteValue = true;
        public bool CanExecuteValue
        {
            get => canExecuteValue;
            private set
            {
                canExecuteValue = value;
                OnPropertyChanged(nameof(CanExecuteValue));
            }
        }

        public DelegateCommand(Action action, Func<bool> canExecute)
        {
            this.action = action;
            this.canExecute = canExecute;
        }

        public virtual bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public virtual void Execute(object parameter)
        {
            ExecuteCommand();
        }

        public void RaiseCanExecute()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
            CanExecuteValue = CanExecute(this);
        }

        /// <summary>
        /// Drops every subscriber at once. Later RaiseCanExecute calls reach no listeners but still
        /// refresh CanExecuteValue.
        /// </summary>
        public void Clean()
        {
            CanExecuteChanged = null;
        }

        protected virtual void ExecuteCommand()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            action.Invoke();
        }
    }

    public class VisualCommand : DelegateCommand
    {
        private bool isChecked = false;
        private bool isToogleActive = false;

        /// <summary>
        /// Used until Image is set. Each set announces a change, even when the value is the same.
        /// </summary>
        private string image = "icon.png";

        public VisualCommand(Action action) : base(action) { }
        public VisualCommand(Action action, Func<bool> canExecute) : base(action, canExecute) { }

        public string AccesibilityMessage { get; set; }
        public string Identifier { get; set; }
        public string Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged(nameof(Image));
            }
        }
        public bool IsToogleActive
        {
            get { return isToogleActive; }
            set
            {
                isToogleActive = value;
                OnPropertyChanged(nameof(IsToogleActive));
            }
        }
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        public string Tag { get; set; }
    }
}
