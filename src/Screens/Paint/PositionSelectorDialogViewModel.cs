/*
 * Builds a dialog's three editable coordinate rows from a starting Position and turns the edited
 * rows back into a Position. The constructor shows each axis as its value plus offset, or just the
 * offset with the relative flag on; GetPosition rebuilds text from the rows and hands it to
 * Position.Parse. Rows must stay in X, Y, Z order, since GetPosition reads them by index.
 */
using System.Collections.Generic;
using System.ComponentModel;
using PaintCraft.Resources;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Dialogs;

namespace PaintCraft.Screens.Paint
{
    public class PositionSelectorDialogViewModel : DialogViewModel
    {
        public List<CoordinateItemViewModel> Coordinates { get; } = new List<CoordinateItemViewModel>();

        public PositionSelectorDialogViewModel(IDialogOwner owner, Position defaultPosition) : this(owner, defaultPosition, Strings.PositionTitle)
        {
            
        }

        public PositionSelectorDialogViewModel(IDialogOwner owner, Position defaultPosition, string title) : base(owner, title)
        {
            // An axis equal to int.MinValue is treated as relative, so its row starts with the
            // relative flag set.
            bool isXDefault = defaultPosition.X == int.MinValue;
            bool isYDefault = defaultPosition.Y == int.MinValue;
            bool isZDefault = defaultPosition.Z == int.MinValue;

            // For example, X = 10 with OffsetX = 3 shows "13", while X = int.MinValue with OffsetX
            // = 3 shows "3" marked relative.
            string x = isXDefault ? defaultPosition.OffsetX.ToString() : (defaultPosition.X + defaultPosition.OffsetX).ToString();
            string y = isYDefault ? defaultPosition.OffsetY.ToString() : (defaultPosition.Y + defaultPosition.OffsetY).ToString();
            string z = isZDefault ? defaultPosition.OffsetZ.ToString() : (defaultPosition.Z + defaultPosition.OffsetZ).ToString();

            Coordinates.Add(new CoordinateItemViewModel("X", x, isXDefault));
            Coordinates.Add(new CoordinateItemViewModel("Y", y, isYDefault));
            Coordinates.Add(new CoordinateItemViewModel("Z", z, isZDefault));

            // The view binds to this instance, so edits in the dialog land in the Coordinates
            // rows.
            View = new PositionSelectorDialog() { BindingContext = this };
        }

        public Position GetPosition()
        {
            // Relative rows get a "~" prefix; relative X "3", absolute Y "64" and relative Z "0"
            // give "~3 64 ~0".
            string xVal = (Coordinates[0].IsRelative ? "~" : "") + Coordinates[0].Coordinate;
            string yVal = (Coordinates[1].IsRelative ? "~" : "") + Coordinates[1].Coordinate;
            string zVal = (Coordinates[2].IsRelative ? "~" : "") + Coordinates[2].Coordinate;

            return Position.Parse(xVal + " " + yVal + " " + zVal);
        }

        /// <summary>
        /// One bindable axis row whose setters raise change notifications for the view.
        /// </summary>
        public class CoordinateItemViewModel : ClassPropertyChanged
        {
            private bool isRelative;
            private string coordinate;

            public CoordinateItemViewModel(string displayName, string coordinate, bool isRelative)
            {
                this.isRelative = isRelative;
                this.coordinate = coordinate;
                DisplayName = displayName;
            }

            public string DisplayName { get; }

            public string Coordinate
            {
                get => coordinate;
                set
                {
                    coordinate = value;
                    OnPropertyChanged(nameof(Coordinate));
                }
            }

            public bool IsRelative
            {
                get => isRelative;
                set
                {
                    isRelative = value;
                    OnPropertyChanged(nameof(IsRelative));
                }
            }
        }
    }
}
