using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Represents a legend item that can be measured, rendered and picked.
	/// </summary>
	internal interface IRenderLegendItem
	{
		/// <summary>
		/// Creates the per-item context that the later measure, render and pick calls take.
		/// </summary>
		LegendViewContext CreateLegendViewContext(MarkerSizeState markerSizeState);

		/// <summary>
		/// Measures the item; purpose lets display, export and preview measure differently.
		/// </summary>
		Size GetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Box itemBox, Size proposedSize, RenderPurpose purpose);

		void Render(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, Box itemBox, RenderPurpose purpose);

		/// <summary>
		/// Returns the object hit at the point, or whatever the implementation yields on a miss.
		/// </summary>
		object Pick(LegendViewContext viewContext, Point point);
	}
}
