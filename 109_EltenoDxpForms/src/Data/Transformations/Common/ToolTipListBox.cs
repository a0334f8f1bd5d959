/*
 * Shows each item's display text as a tooltip on hover, replacing the control's single tooltip
 * only when the pointer reaches a different item and clearing it when the pointer leaves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations.Common
{
	/// <summary>
	/// For internal use only.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ToolTipListBox : ListBox
	{
		public ToolTipListBox()
		{
			toolTip = new ToolTip();
			toolTip.InitialDelay = 1000;
			toolTip.AutoPopDelay = 5000;
			toolTip.ReshowDelay = 500;
		}

		private ToolTip toolTip;
		/// <summary>
		/// -1 means no item has a tooltip; resetting it on leave lets the same item show its tip
		/// again on re-entry.
		/// </summary>
		private int lastIndex = -1;

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			Point p = e.Location;
			int index = IndexFromPoint(p);

			// IndexFromPoint gives -1 over empty space, so the last item's tip stays set there.
			if (index > -1 && index < Items.Count && index != lastIndex)
			{
				if (toolTip.Active)
				{
					toolTip.Hide(this);
				}

				lastIndex = index;
				toolTip.RemoveAll();
				toolTip.SetToolTip(this, GetItemText(Items[index]));
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			lastIndex = -1;
			toolTip.RemoveAll();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing && toolTip != null)
			{
				toolTip.Dispose();
				toolTip = null;
			}
		}
	}
}
