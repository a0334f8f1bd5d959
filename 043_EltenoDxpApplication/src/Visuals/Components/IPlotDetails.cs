using System.Collections.Generic;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Defines the exposed data for a plot/visualization
	/// </summary>
	internal interface IPlotDetails
	{
		/// <summary>
		/// Gets the plot bounds
		/// </summary>
		RectangleF Bounds { get; }
		/// <summary>
		/// Gets a list of <see cref="IPlotDetail"/> objects for a plot
		/// </summary>
		IList<IPlotDetail> Details { get; }
		/// <summary>
		/// Gets the plot id
		/// </summary>
		string Id { get; }
	}
}
