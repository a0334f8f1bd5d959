using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// The vertical scroll bar of a <see cref="VirtualListBox"/>; it also scrolls for wheel input
	/// that other controls route to it.
	/// </summary>
	internal sealed class VirtualListBoxScrollBar : VScrollBar
	{
		/// <summary>
		/// Scrolls by <see cref="ScrollBar.SmallChange"/> per wheel notch, within the range a
		/// user can reach by dragging the thumb.
		/// </summary>
		public void OnMouseWheel(object sender, MouseEventArgs e)
		{
			int notches = e.Delta / SystemInformation.MouseWheelScrollDelta;
			int highest = Math.Max(Minimum, Maximum - LargeChange + 1);
			Value = Math.Max(Minimum, Math.Min(highest, Value - notches * SmallChange));
			base.OnMouseWheel(e);
		}
	}
}
