/*
 * Arranges views in a grid of equal cells. GetLayoutData measures the visible children and derives
 * the cell size and the column and row counts for a width. OnMeasure and LayoutChildren both call
 * it, so the size requested matches the arrangement. Changing either spacing property invalidates
 * the layout, so both passes run again.
 */
using System;
using Xamarin.Forms;

namespace PaintCraft {
    /// <summary>
    /// Places its children left to right in equal cells the size of the largest child, and starts
    /// a new row when the next cell no longer fits the width. Hidden children take no cell.
    /// </summary>
    public class WrapLayout : Layout<View> {
        /// <summary>
        /// Both spacing properties default to 0 and share OnSpacingChanged, which forces a new
        /// layout pass.
        /// </summary>
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create ( nameof ( ColumnSpacing ), typeof ( double ), typeof ( WrapLayout ), 0d, propertyChanged: OnSpacingChanged );
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create ( nameof ( RowSpacing ), typeof ( double ), typeof ( WrapLayout ), 0d, propertyChanged: OnSpacingChanged );

        public double ColumnSpacing { get => ( double ) GetValue ( ColumnSpacingProperty ); set => SetValue ( ColumnSpacingProperty, value ); }
        public double RowSpacing { get => ( double ) GetValue ( RowSpacingProperty ); set => SetValue ( RowSpacingProperty, value ); }

        protected override SizeRequest OnMeasure ( double widthConstraint, double heightConstraint ) {
            LayoutData layoutData = GetLayoutData ( widthConstraint );

            // With nothing visible, an empty request is returned instead of sizing from an empty
            // LayoutData.
            if ( layoutData.VisibleChildCount == 0 )
                return new SizeRequest ( );

            // The size is the cells plus the gaps between them. For example, three columns of
            // 100-wide cells with ColumnSpacing 10 give 3*100 + 2*10 = 320.
            return new SizeRequest ( new Size (
                layoutData.CellSize.Width * layoutData.Columns + ColumnSpacing * ( layoutData.Columns - 1 ),
                layoutData.CellSize.Height * layoutData.Rows + RowSpacing * ( layoutData.Rows - 1 ) ) );
        }

        protected override void LayoutChildren ( double x, double y, double width, double height ) {
            LayoutData layoutData = GetLayoutData ( width );
            double childX = x;
            double childY = y;
            int column = 0;

            // Children go in Children order. Hidden ones are skipped so they leave no gap, and
            // each visible child is aligned inside a full cell by LayoutChildIntoBoundingRegion.
            foreach ( View child in Children ) {
                if ( !child.IsVisible )
                    continue;

                LayoutChildIntoBoundingRegion ( child, new Rectangle ( new Point ( childX, childY ), layoutData.CellSize ) );

                // After the last column, the cursor returns to x and moves down one cell height
                // plus RowSpacing.
                if ( ++column == layoutData.Columns ) {
                    column = 0;
                    childX = x;
                    childY += layoutData.CellSize.Height + RowSpacing;
                } else {
                    childX += layoutData.CellSize.Width + ColumnSpacing;
                }
            }
        }

        /// <summary>
        /// Measures the visible children unconstrained and fits as many cells of the largest size
        /// into the width as it takes; an infinite width puts them all on one row.
        /// </summary>
        private LayoutData GetLayoutData ( double width ) {
            int visibleChildCount = 0;
            double cellWidth = 0;
            double cellHeight = 0;

            foreach ( View child in Children ) {
                if ( !child.IsVisible )
                    continue;

                visibleChildCount++;
                // Infinite constraints give each child's natural size, margins included, so the
                // widest and the tallest child set the cell.
                SizeRequest request = child.Measure ( double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins );
                cellWidth = Math.Max ( cellWidth, request.Request.Width );
                cellHeight = Math.Max ( cellHeight, request.Request.Height );
            }

            if ( visibleChildCount == 0 )
                return new LayoutData ( );

            // Each cell counts with one spacing, and the last gap is given back. Width 320, cell
            // 100 and spacing 10 give (320+10)/110 = 3. The result is at least 1 when a cell is
            // wider than the width, and at most the visible count. The positive check avoids
            // dividing by zero.
            int columns = visibleChildCount;
            if ( !double.IsPositiveInfinity ( width ) && cellWidth + ColumnSpacing > 0 )
                columns = Math.Min ( visibleChildCount, Math.Max ( 1, ( int ) ( ( width + ColumnSpacing ) / ( cellWidth + ColumnSpacing ) ) ) );

            // Ceiling division: 7 children in 3 columns give (7+2)/3 = 3 rows.
            int rows = ( visibleChildCount + columns - 1 ) / columns;
            return new LayoutData ( visibleChildCount, new Size ( cellWidth, cellHeight ), rows, columns );
        }

        private static void OnSpacingChanged ( BindableObject bindable, object oldValue, object newValue ) {
            ( ( WrapLayout ) bindable ).InvalidateLayout ( );
        }
    }
}
