/*
 * Saves a command resource to an XML element and builds one back from such an element. The element
 * carries the display name and enabled flag as attributes, and a Parts child with one element per
 * part.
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
    public class CommandResourceViewModel : ResourceViewModel
    {
        public CommandResourceViewModel()
        {

        }

        public override XElement ToXml()
        {
            var parent = new XElement("CommandResourceViewModel");
            parent.Add(new XAttribute(nameof(DisplayName), DisplayName));
            parent.Add(new XAttribute(nameof(IsEnabled), IsEnabled));

            var xParts = new XElement("Parts");
            Parts.ForEach(p => xParts.Add(p.ToXml()));

            parent.Add(xParts);
            return parent;
        }

        public static CommandResourceViewModel FromXml(XElement e)
        {
            // IsEnabled defaults to true when the attribute is absent. Only
            // CommandResourcePartViewModel elements under Parts are turned back into parts, in
            // document order.
            var resource = new CommandResourceViewModel()
            {
                DisplayName = e.Attribute(nameof(DisplayName)).Value,
                IsEnabled = e.Attribute(nameof(IsEnabled)) == null || bool.Parse(e.Attribute(nameof(IsEnabled)).Value)
            };

            foreach (var part in e.XPathSelectElements("Parts/CommandResourcePartViewModel").Select(i => CommandResourcePartViewModel.FromXml(i)))
                resource.Parts.Add(part);

            return resource;
        }
    }
}
