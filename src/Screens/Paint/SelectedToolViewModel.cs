/*
 * View model for the selection toolbar: a dialog created with null as its second base argument
 * that exposes an observable command list, shown through PaintViewModel.SelectionBar.
 */
using PaintCraft.Source.Screens.Paint.Dialogs;
using System.Collections.ObjectModel;

namespace PaintCraft.Screens.Paint
{
    public class SelectedToolViewModel : DialogViewModel
    {
        public ObservableCollection<VisualCommand> Commands { get; } = new ObservableCollection<VisualCommand>();          

        public SelectedToolViewModel(IDialogOwner owner):base(owner, null)
        {
           
        }
    }
}
