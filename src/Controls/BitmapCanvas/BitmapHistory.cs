/*
 * Keeps a linear undo/redo list of bitmap changes for one canvas control, capped at ten entries,
 * with a cursor on the last applied change. Track discards any undone entries and appends the new
 * change; Undo reverts the cursor entry and steps back, and Redo steps forward and reapplies. Each
 * move refreshes both commands and notifies the document, while Clean resets without that
 * notification.
 */
using PaintCraft.Screens.Paint;
using PaintCraft.Resources;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using static PaintCraft.Resources.Accesibility;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PaintCraft.Controls.BitmapCanvas
{
    public class BitmapHistory
    {
        private readonly List<BitmapModifiedHandlerArgs> history = new List<BitmapModifiedHandlerArgs>();
        /// <summary>
        /// Null means no entry is applied: the list is empty or every entry has been undone.
        /// </summary>
        private BitmapModifiedHandlerArgs current;
        private const int Max = 10;
        
        public BitmapHistory(BitmapCanvasControl control)
        {
            Control = control;
            UndoCommand = new UndoRedoCommand(this, true) { Image = "Undo.png", AccesibilityMessage = Accesibility.Undo };
            RedoCommand = new UndoRedoCommand(this, false) { Image = "Redo.png", AccesibilityMessage = Accesibility.Redo };
        }

        public BitmapCanvasControl Control { get; }

        public void Track(BitmapModifiedHandlerArgs manipulation)
        {
            // With everything undone, the whole list is redo history and is dropped before the new
            // change is added.
            if (current == null)
            {
                history.Clear();
            }
            else if (current != history.Last())
            {
                // Example: history [A, B, C] with current B drops C, so tracking D leaves [A, B,
                // D].
                var currentIndex = history.IndexOf(this.current);
                var toRemove = new List<BitmapModifiedHandlerArgs>();

                for (var i = currentIndex + 1; i < history.Count; i++)
                {
                    toRemove.Add(history[i]);
                }

                foreach (var ev in toRemove)
                {
                    history.Remove(ev);
                }
            }

            // Trimming happens after redo steps are cut, so it never drops current.
            if (history.Count == Max)
            {
                // The oldest change is dropped so the list stays at Max after the add; it can no
                // longer be undone.
                history.RemoveAt(0);
            }

            history.Add(manipulation);
            current = manipulation;
            OnChanged();
        }

        public bool CanUndo() => current != null;

        public void Undo()
        {
            if (current == null)
            {
                return;
            }

            current.Revert(Control.Bitmap);
            Control.Invalidate();
            var index = history.IndexOf(current);
            // Undoing the first entry sets current to null, disabling undo while the whole list
            // stays available for redo.
            current = index == 0 ? null : history[index - 1];
            OnChanged();
        }

        public bool CanRedo() => history.Any() && (current == null || current != history.Last());

        public void Redo()
        {
            if (!history.Any())
            {
                return;
            }

            if (current == null)
            {
                // A null cursor means everything was undone, so redo restarts at the oldest entry.
                current = history.First();
            }
            else if (current == history.Last())
            {
                return;
            }
            else
            {
                var index = history.IndexOf(current);
                current = history[index + 1];
            }

            current.Apply(Control.Bitmap);
            Control.Invalidate();
            OnChanged();
        }

        public DelegateCommand UndoCommand { get; }

        public DelegateCommand RedoCommand { get; }

        public void OnChanged()
        {
            UndoCommand.RaiseCanExecute();
            RedoCommand.RaiseCanExecute();
            Control.Document.RaiseBitmapModified();
        }

        /// <summary>
        /// OnChanged is not called here, so the document's bitmap-modified notification is not
        /// raised.
        /// </summary>
        public void Clean()
        {
            history.Clear();
            current = null;
            UndoCommand.RaiseCanExecute();
            RedoCommand.RaiseCanExecute();
        }
    }
}
