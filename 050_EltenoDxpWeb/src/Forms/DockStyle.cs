namespace Elteno.Dxp.Web.Forms
{
	/// <summary>
	/// The side of its parent a web control is docked to. The values match those of
	/// <c>DockingStyle</c>, which the layout box receives by a plain cast.
	/// </summary>
	internal enum DockStyle
	{
		/// <summary>Not docked; the control is placed by its own layout.</summary>
		None,
		/// <summary>Docked to the top edge.</summary>
		Top,
		/// <summary>Docked to the bottom edge.</summary>
		Bottom,
		/// <summary>Docked to the left edge.</summary>
		Left,
		/// <summary>Docked to the right edge.</summary>
		Right,
		/// <summary>Fills the space left by the other docked controls.</summary>
		Fill
	}
}
