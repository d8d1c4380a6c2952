/*
 * Holds a computed grid layout: the number of visible children, each cell's size, and the row and
 * column counts. The private setters mean values can only be set through the constructor.
 */
using Xamarin.Forms;

namespace PaintCraft {
    public struct LayoutData {
        public int VisibleChildCount { get; private set; }
        public Size CellSize { get; private set; }
        public int Rows { get; private set; }
        public int Columns { get; private set; }

        public LayoutData ( int visibleChildCount, Size cellSize, int rows, int columns ) {
            VisibleChildCount = visibleChildCount;
            CellSize = cellSize;
            Rows = rows;
            Columns = columns;
        }
    }
}
