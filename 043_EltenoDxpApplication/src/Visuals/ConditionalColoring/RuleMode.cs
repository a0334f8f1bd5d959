namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Enumeration of possible rule modes
	/// </summary>
	internal enum RuleMode
	{
		/// <summary>
		/// Allows the color to be set on the markers and/or the axis labels.
		/// </summary>
		Fixed = 0,
		/// <summary>
		/// Allows the color to be set on the scrollbars such as the header and legend lables.
		/// </summary>
		Categorical = 1,
		/// <summary>
		/// Allows the color to be used on the scrollbar as a segmented gradient color.
		/// </summary>
		Gradient = 2,
		/// <summary>
		/// Allows the color to be used on the legend and scrollbar as a segmented gradient color.
		/// </summary>
		Segment = 3,
	}
}
