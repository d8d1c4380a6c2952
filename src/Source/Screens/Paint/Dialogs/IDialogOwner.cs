using PaintCraft.Screens.Paint;

namespace PaintCraft.Source.Screens.Paint.Dialogs
{
    /// <summary>
    /// Shows a dialog and is told when it closes.
    /// </summary>
    public interface IDialogOwner
    {
        DialogViewModel SelectedDialog { get; set; }

        void OnDialogClosed(DialogViewModel sender);
    }
}
