/*
 * Kinds of message dialog: a plain question, or one about deleting.
 */
namespace PaintCraft.Screens.Paint
{
    public enum MessageDialogType
    {
        Question,
        Delete
    }
}
