/*
 * Holds the craft settings of the selected image document while the settings dialog is open. On
 * construction, Initialize copies the document's scale, location, distance and depth into bindable
 * fields, and only then is the view created. OnOkCommand writes the edited values back to the
 * document. Scale is kept as three flags and location as two, and no setter clears the other
 * flags, so OnOkCommand settles any overlap by a fixed order. Distance and Depth are clamped in
 * their setters, so values loaded from the document are clamped too.
 */
using PaintCraft.Controls;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using System;

namespace PaintCraft.Screens.Paint
{
    public class ImageCraftDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Distance is capped at MaxSize * 10, so Distance stays within 1..1000 while Depth stays
        /// within MinSize..MaxDepth.
        /// </summary>
        const int MaxSize = 100;
        const int MinSize = 1;
        const int MaxDepth = 10;

        bool isFloor;
        bool isWall;
        bool isX1;
        bool isX2;
        bool isX4;

        int distance;
        int depth;

        public ImageCraftDialogViewModel(PaintViewModel owner) : base(owner, Strings.CraftSettings)
        {
            Initialize();

            View = new ImageCraftDialog { BindingContext = this };
        }

        public bool IsFloor
        {
            get => isFloor;
            set
            {
                isFloor = value;
                OnPropertyChanged();
            }
        }

        public bool IsWall
        {
            get => isWall;
            set
            {
                isWall = value;
                OnPropertyChanged();
            }
        }

        public bool IsX1
        {
            get => isX1;
            set
            {
                isX1 = value;
                OnPropertyChanged();
            }
        }

        public bool IsX2
        {
            get => isX2;
            set
            {
                isX2 = value;
                OnPropertyChanged();
            }
        }

        public bool IsX4
        {
            get => isX4;
            set
            {
                isX4 = value;
                OnPropertyChanged();
            }
        }

        public int Distance
        {
            get => distance;
            set
            {
                // Clamp example: 0 becomes 1 and 2500 becomes 1000.
                distance = Math.Max(MinSize, Math.Min(value, MaxSize * 10));
                OnPropertyChanged();
            }
        }

        public int Depth
        {
            get => depth;
            set
            {
                // Depth 15 becomes 10, and 0 or any negative value becomes 1.
                depth = Math.Max(MinSize, Math.Min(value, MaxDepth));
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Yields null when the selected document is not an ImageDocumentViewModel, and both
        /// Initialize and OnOkCommand read through it.
        /// </summary>
        public ImageDocumentViewModel Document => Controller.SelectedDocument as ImageDocumentViewModel;

        void Initialize()
        {
            LicenseMessage = Strings.LicenseCraftMessage;

            // Any stored scale other than 4 or 2 shows as X1.
            if (Document.CraftSettings.Scale == 4)
                IsX4 = true;
            else if (Document.CraftSettings.Scale == 2)
                IsX2 = true;
            else
                IsX1 = true;

            if (Document.CraftSettings.Location == PaintLocation.Floor)
                IsFloor = true;
            else
                IsWall = true;

            Distance = Document.CraftSettings.Distance;
            Depth = Document.CraftSettings.Depth;
        }

        /// <summary>
        /// X4 is checked before X2, so if several scale flags are set the largest one is saved, and
        /// with none set the scale falls back to 1.
        /// </summary>
        protected override void OnOkCommand()
        {
            if (IsX4)
                Document.CraftSettings.Scale = 4;
            else if (IsX2)
                Document.CraftSettings.Scale = 2;
            else
                Document.CraftSettings.Scale = 1;

            // If both location flags are set, Floor is saved.
            Document.CraftSettings.Location = IsFloor ? PaintLocation.Floor : PaintLocation.Wall;
            Document.CraftSettings.Distance = Distance;
            Document.CraftSettings.Depth = Depth;
        }
    }

    /// <summary>
    /// Scale and Depth start at 1, and Location starts at the enum's default value.
    /// </summary>
    public class ImageSettings : DocumentSettings
    {
        public PaintLocation Location { get; set; }
        public int Scale { get; set; } = 1;
        public int Depth { get; set; } = 1;
    }
}
