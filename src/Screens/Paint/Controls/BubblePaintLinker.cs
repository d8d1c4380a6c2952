/*
 * Links a canvas control to the editor of the current document view model at the moment the
 * control is added as a child. For a paint document and a BitmapCanvasControl child, the editor
 * gets a bitmap getter and request delegate from the canvas, the canvas gets the editor's handler,
 * and the history bar is rebuilt from the canvas history. For an animation document only the
 * history bar is cleared.
 */
using PaintCraft.Screens.Paint.Dialogs.Preview;
using PaintCraft.Controls;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Screens.Paint.Documents;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Element = Xamarin.Forms.Element;

namespace PaintCraft.Screens.Paint.Controls
{
    public class BubblePaintLinker : ContentView
    {
        internal BubblePaint BubblePaint { get; set; }

        protected override void OnChildAdded(Element child)
        {
            // Until BubblePaint is set, children are added without any linking.
            if (this.BubblePaint == null)
            {
                base.OnChildAdded(child);
                return;
            }

            if (this.BindingContext is PaintDocumentViewModel vm)
            {
                this.LinkPaintDocumentViewModel(child, vm);
            }
            else if (this.BindingContext is AnimationDocumentViewModel animationDocument)
            {
                this.LinkAnimationDocumentViewModel(child, animationDocument);
            }

            base.OnChildAdded(child);
        }

        private void LinkPaintDocumentViewModel(Element view, PaintDocumentViewModel viewmodel)
        {
            if (!(view is BitmapCanvasControl bitmapEditor))
            {
                return;
            }

            PaintViewModel editor = viewmodel.Editor;

            // The lambda reads Bitmap on every call, so the editor gets whatever bitmap the canvas
            // holds at that time.
            editor.GetBitmap = () => bitmapEditor.Bitmap;
            editor.Request = bitmapEditor.Request;
            bitmapEditor.Handler = editor.Handler;

            // Clearing first means that after each link the bar holds exactly this canvas's undo
            // and redo commands.
            editor.Historybar.Clear();

            editor.Historybar.Add(bitmapEditor.History.UndoCommand);
            editor.Historybar.Add(bitmapEditor.History.RedoCommand);
        }

        private void LinkAnimationDocumentViewModel(Element view, AnimationDocumentViewModel viewmodel)
        {
            viewmodel.Editor.Historybar.Clear();
        }
    }
}
