/*
 * Holds a camera command's target position, rotation, duration and easing values. Each setter
 * raises a property-change notification, and the part can be saved to and loaded from XML.
 * Duration and DurationValue share one field: DurationValue is the editable side, and
 * NormalizedDuration scales it by four. The part's colour is fixed and it never reports an error.
 */
using System;
using System.Xml.Linq;
using Xamarin.Forms;
using static PaintCraft.Screens.Paint.DynamicToolsViewModel;
using Xamarin.Essentials;
using PaintCraft.Source.Screens.Paint;
using PaintCraft.Screens.Paint;
using Fleck;
using SkiaSharp;
using PaintCraft.Screens.Paint.Controls;
using PaintCraft.Services;

namespace PaintCraft.Screens.Paint
{
    public class CameraResourcePartViewModel : CommandResourcePartViewModel
	{
		private int easeMode;
		private Services.Position rotation = new Services.Position(0, 0, 0);
		/// <summary>
		/// Starts at 1, so a new part has a NormalizedDuration of 4.
		/// </summary>
		private int duration = 1;
		private string ease = "default";

		public override int Duration
		{
			get
			{
				return duration;
			}
		}

		/// <summary>
		/// For example, a duration of 3 gives 12.
		/// </summary>
		public override int NormalizedDuration => Duration * 4;

		public int DurationValue
		{
			get
			{
				return duration;
			}
			set
			{
				duration = value;
				// Only "DurationValue" is announced here; anything bound to Duration or
				// NormalizedDuration gets no notification from this setter.
				OnPropertyChanged("DurationValue");
			}
		}

		public string Ease
		{
			get
			{
				return ease;
			}
			set
			{
				ease = value;
				OnPropertyChanged("Ease");
			}
		}

		public int EaseMode
		{
			get
			{
				return easeMode;
			}
			set
			{
				easeMode = value;
				OnPropertyChanged("EaseMode");
			}
		}

		public Services.Position Rotation
		{
			get
			{
				return rotation;
			}
			set
			{
				rotation = value;
				OnPropertyChanged("Rotation");
			}
		}

		internal CameraResourceViewModel Resource
		{
			get
			{
				// A base resource of another type throws InvalidCastException; null passes through
				// as null.
				return (CameraResourceViewModel)base.Resource;
			}
		}

		public override string Color
		{
			get
			{
				// This hex string has no leading '#' and does not depend on the part's state.
				return "a354d1";
			}
		}
		public override bool Error => false;

		public CameraResourcePartViewModel()
		{
			// Gives a new part an origin position, which ToXml then formats.
			Position = new PaintCraft.Services.Position(0, 0, 0);
		}

		public override XElement ToXml()
		{
            var element = new XElement("CameraResourcePartViewModel");
            element.Add(new XAttribute("Command", Command ?? string.Empty));
            element.Add(new XAttribute("Time", Time));
            element.Add(new XAttribute("Position", Position.ToCraftFormat()));
            element.Add(new XAttribute("Rotation", Rotation.ToCraftFormat()));
            // Written from Duration and read back into DurationValue; both use the same field, so
            // the value round-trips.
            element.Add(new XAttribute("Duration", Duration));
            element.Add(new XAttribute("Ease", Ease ?? string.Empty));
            element.Add(new XAttribute("EaseMode", EaseMode));
            return element;
		}

        /// <summary>
        /// Every attribute is required, and a missing one throws on .Value. A Command saved from
        /// null loads back as an empty string.
        /// </summary>
        public static CameraResourcePartViewModel FromXml(XElement e)
        {
			return new CameraResourcePartViewModel
			{
				Command = e.Attribute("Command").Value,
				Time = int.Parse(e.Attribute("Time").Value),
				Position = PaintCraft.Services.Position.Parse(e.Attribute("Position").Value),
				Rotation = PaintCraft.Services.Position.Parse(e.Attribute("Rotation").Value),
				DurationValue = int.Parse(e.Attribute("Duration").Value),
				Ease = e.Attribute("Ease").Value,
				EaseMode = int.Parse(e.Attribute("EaseMode").Value),
			};
        }
    }
}
