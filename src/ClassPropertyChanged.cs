/*
 * Base class for bindable models. It raises PropertyChanged with the calling member's name by
 * default, or with an explicit name through RaisePropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PaintCraft {
    public class ClassPropertyChanged : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged ( string propertyName ) {
            OnPropertyChanged ( propertyName );
        }

        protected virtual void OnPropertyChanged ( [CallerMemberName] string propertyName = "" ) {
            // The handler is copied to a local, so a handler removed between the null check and
            // the call cannot leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if ( handler != null ) {
                handler ( this, new PropertyChangedEventArgs ( propertyName ) );
            }
        }
    }
}
