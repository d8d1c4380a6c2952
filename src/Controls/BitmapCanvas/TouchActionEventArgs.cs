/*
 * Carries one touch event: its id, its action type, its location and whether it is in contact.
 * Properties are set only by the constructor. The Point alias makes Location a Xamarin.Forms point
 * rather than a System.Drawing one.
 */
using Newtonsoft.Json.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Drawing;
using Xamarin.Forms;
using EXPoint = SkiaSharp.SKPoint;
using Point = Xamarin.Forms.Point;
namespace PaintCraft.Controls.BitmapCanvas {
    public class TouchActionEventArgs : EventArgs {
		public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact) {
			Id = id;
			Type = type;
			Location = location;
			IsInContact = isInContact;
		}
		public long Id { get; private set; }
		public TouchActionType Type { get; private set; }
		public Point Location { get; private set; }
		public bool IsInContact { get; private set; }
	}

}
