/*
 * Undoes or redoes one step of a bitmap history, with the direction fixed at construction. The
 * command is enabled only when the history can move that way.
 */
using PaintCraft.Controls.BitmapCanvas;

namespace PaintCraft.Screens.Paint
{
    public class UndoRedoCommand
        : VisualCommand
    {
        private readonly bool isUndo;
        private readonly BitmapHistory history;

        public UndoRedoCommand(BitmapHistory history, bool isUndo)
            : base(null)
        {
            this.history = history;
            this.isUndo = isUndo;
        }

        public override bool CanExecute(object parameter)
        {
            // The history decides availability, for example false for undo when nothing has been
            // recorded.
            return this.isUndo ? this.history.CanUndo() : this.history.CanRedo();
        }

        protected override void Handle()
        {
            if (this.isUndo)
            {
                this.history.Undo();
            }
            else
            {
                this.history.Redo();
            }

            // Either step clears the canvas selection afterward.
            this.history.Control.CleanSelection();
        }
    }
}
