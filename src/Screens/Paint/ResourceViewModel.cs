/*
 * Base for a timeline resource made of parts, with a name, an image and an enabled flag that all
 * raise change notifications. The timeline reads the parts through Children, and subclasses supply
 * the XML form.
 */
using SkiaSharp.Views.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using PaintCraft.Source.Controls.Timeline;

namespace PaintCraft.Screens.Paint
{
    public abstract class ResourceViewModel : ClassPropertyChanged, ITimelineItem
    {
        bool isEnabled = true;
        string displayName;
        SKBitmapImageSource resourceImage;

        public List<ResourcePartViewModel> Parts { get; } = new List<ResourcePartViewModel>();

        /// <summary>
        /// A new list is built on each read, so adding to or removing from it leaves Parts
        /// unchanged.
        /// </summary>
        public List<ITimelineItemPart> Children => Parts.Cast<ITimelineItemPart>().ToList();

        public string DisplayName
        {
            get => displayName;
            set
            {
                displayName = value;
                OnPropertyChanged();
            }
        }

        public SKBitmapImageSource ResourceImage
        {
            get => resourceImage;
            set
            {
                resourceImage = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled 
        { 
            get => isEnabled;
            set
            {
                // A notification is raised only on a real change, unlike DisplayName and
                // ResourceImage, which raise on every set.
                if (isEnabled == value)
                    return;
                isEnabled = value;
                OnPropertyChanged();
            } 
        }

        public abstract XElement ToXml();
    }
}
