/*
 * Saves a camera resource as XML and rebuilds it from XML. It reuses the command resource's
 * display name, enabled flag and parts, but under its own element names. ToXml writes the resource
 * attributes plus a Parts child that holds each part's own XML, and FromXml reverses this.
 */
using PaintCraft.Source.Screens;
using Xamarin.Forms;
using System.Timers;
using PaintCraft.Services;
using System;
using System.Linq;
using PaintCraft.Resources;
using System.Xml.XPath;
using System.Xml.Linq;

namespace PaintCraft.Screens.Paint
{
    public class CameraResourceViewModel : CommandResourceViewModel
    {
        public CameraResourceViewModel()
        {
            DisplayName = Strings.Camera;
        }

        public override XElement ToXml()
        {
            var parent = new XElement("CameraResourceViewModel");
            parent.Add(new XAttribute(nameof(DisplayName), DisplayName));
            parent.Add(new XAttribute(nameof(IsEnabled), IsEnabled));

            var xParts = new XElement("Parts");
            Parts.ForEach(p => xParts.Add(p.ToXml()));

            parent.Add(xParts);
            return parent;
        }

        public static CameraResourceViewModel FromXml(XElement e)
        {
            // A missing IsEnabled attribute counts as enabled. A missing DisplayName attribute
            // throws, because Value is read from a null attribute.
            var resource = new CameraResourceViewModel()
            {
                DisplayName = e.Attribute(nameof(DisplayName)).Value,
                IsEnabled = e.Attribute(nameof(IsEnabled)) == null || bool.Parse(e.Attribute(nameof(IsEnabled)).Value)
            };

            foreach (var part in e.XPathSelectElements("Parts/CameraResourcePartViewModel").Select(i => CameraResourcePartViewModel.FromXml(i)))
                resource.Parts.Add(part);

            return resource;
        }
    }
}
