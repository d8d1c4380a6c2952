using PaintCraft.Screens.Paint.Documents;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PaintCraft.Converters
{
    /// <summary>
    /// Picks the control template that shows a document: AnimationDocumentTemplate for animation
    /// documents, PaintDocumentTemplate for image and GIF documents, and none without a document.
    /// </summary>
    public class DocumentToResourceConverter : IValueConverter
    {
        public ControlTemplate PaintDocumentTemplate { get; set; }

        public ControlTemplate AnimationDocumentTemplate { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DocumentViewModel document))
                return null;

            return document.Type == DocumentType.Animation ? AnimationDocumentTemplate : PaintDocumentTemplate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
