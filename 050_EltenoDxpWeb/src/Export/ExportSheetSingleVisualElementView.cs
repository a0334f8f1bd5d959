/*
 * Builds the export view for one visual that fills its whole visualization area. The box size is
 * unscaled and reduced by padding, border and margin, then placed at the padding offset. The
 * result is wrapped as the element view's only VisualArea.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Represents a single visualization element in the generated view.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExportSheetSingleVisualElementView : ExportSheetVisualizationElementView<Visual>
	{
		ExportSheetSingleVisualElementView(Visual visual, Box visualizationAreaBox, ExportSettings settings, VisualArea[] visualAreas)
			: base(visual, visualizationAreaBox, settings, visualAreas)
		{
		}


		public static ExportSheetSingleVisualElementView Create(Visual visual, Box visualizationAreaBox,
			ExportSettings exportSettings, int trellisPageIndex = -1)
		{
			// For example, a box of 800x600 at scale 2 gives 400x300 before padding, border and
			// margin are subtracted.
			Size areaSizeInPixels = ExportSheetVisualizationElementView<Visual>.GetVisualizationAreaSize(visualizationAreaBox);
			Size visualAreaSize = areaSizeInPixels.SafeSubtract(visualizationAreaBox.GetPaddingBorderMargin());
			var topLeft = new Point(visualizationAreaBox.PaddingLeft, visualizationAreaBox.PaddingTop);
			var bounds = new Rectangle(topLeft, visualAreaSize);
			// The lone visual is at once the first and last row and the first and last column, so
			// it gets all four edge pseudo-classes.
			var pseudoClasses = new List<string>() { "first-row", "first-column", "last-row", "last-column" };
			var visualArea = new ExportSheetVisualizationElementView<Visual>.VisualArea()
			{
				View = VisualExportView.Create(visual, bounds.Size, visualizationAreaBox, pseudoClasses, exportSettings, trellisPageIndex),
				Bounds = bounds
			};

			var element = new ExportSheetSingleVisualElementView(visual, visualizationAreaBox, exportSettings, new[] { visualArea });
			return element;
		}
	}
}
