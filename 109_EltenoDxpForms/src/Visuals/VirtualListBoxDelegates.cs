/*
 * Declares the three-valued check state and the event delegate types of a virtual list box. The
 * delegates cover check-box and image clicks on items, key and mouse input, list size,
 * multi-select mode, selected indices, the top index and virtual item requests.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// The check state of a virtual list box item.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum VirtualCheckState
	{
		/// <summary>
		/// Checked is 0, so a default-initialized VirtualCheckState reads as Checked rather than
		/// Unchecked.
		/// </summary>
		Checked = 0,
		Mixed = 1,
		Unchecked = 2
	}

	internal delegate void VirtualListBoxCheckBoxClicked(object sender, VirtualListBoxItemEventArgs e);

	internal delegate void VirtualListBoxImageClicked(object sender, VirtualListBoxItemEventArgs e);

	internal delegate void VirtualListBoxKeyDown(object sender, KeyEventArgs e);

	internal delegate void VirtualListBoxKeyPress(object sender, KeyPressEventArgs e);

	internal delegate void VirtualListBoxListSizeChangedEventHandler(object sender, EventArgs e);

	internal delegate void VirtualListBoxMouseButtonPressed(object sender, MouseEventArgs e);

	internal delegate void VirtualListBoxMultiSelectModeChanged(object sender, EventArgs e);

	internal delegate void VirtualListBoxProviderVirtualItem(object sender, VirtualListBoxProviderVirtualItemEventArgs e);

	internal delegate void VirtualListBoxSelectedIndicesChanged(object sender, VirtualListBoxSelectedIndicesChangedEventArgs e);

	internal delegate void VirtualListBoxTopIndexChanged(object sender, EventArgs e);
}
