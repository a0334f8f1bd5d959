using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Interface for resizable area.
	/// </summary>
	internal interface IPlot2dResizeableArea
	{
		/// <summary>
		/// Identifies the area that a resize handle belongs to.
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Creates the drag handle within the area given for this layout.
		/// </summary>
		ResizeHandle CreateResizeHandle(Plot2dLayout layout, RenderContext ctx, RectangleF area);
	}
}
