namespace PaintCraft.Controls.BitmapCanvas {
	/// <summary>
	/// Handler of TouchEffect.TouchAction; sender is the element the touch happened on.
	/// </summary>
	public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
