/*
 * Builds the export view for a page's whole visualization area. It lays the page's visual panels
 * out again at the unscaled area size, minus padding, border and margin. It then creates one
 * visual export view per panel at that panel's bounds, widened over separators and shifted by the
 * padding. All of these views are passed to the element view as its children.
 */
using System;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Represents the visualization area of a page.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExportSheetVisualizationAreaElementView : ExportSheetVisualizationElementView<Page>
	{
		ExportSheetVisualizationAreaElementView(Page page, Box visualizationAreaBox, ExportSettings settings,
			System.Collections.Generic.IEnumerable<VisualArea> visualAreas)
			: base(page, visualizationAreaBox, settings, visualAreas)
		{
		}


		public static ExportSheetVisualizationAreaElementView Create(
			Page page, Box visualizationAreaBox, ExportSettings exportSettings)
		{
			Size areaSizeInPixels = GetVisualizationAreaSize(visualizationAreaBox);
			Size visualAreaSize = areaSizeInPixels.SafeSubtract(visualizationAreaBox.GetPaddingBorderMargin());
			Page splitterLayout = page;
			// The layout is computed at the reduced size, never in the one-column form, and the
			// live document is not altered.
			var layout = new VisualizationAreaLayout(visualAreaSize, false, false, 0, 0);
			layout.PerformLayout(splitterLayout, respectOneColumnLayout: false);
			var topLeft = new Point(visualizationAreaBox.PaddingLeft, visualizationAreaBox.PaddingTop);
			var visualAreas = new System.Collections.Generic.List<ExportSheetVisualizationElementView<Page>.VisualArea>();
			using (Disposables disposables = new Disposables())
			{
				foreach (VisualPanel visualPanel in splitterLayout.VisualPanels)
				{
					Rectangle bounds = visualPanel.GetAbsoluteBounds(layout);
					const int widthOfSeparatorThatMustBeExcluded = 3;
					// Panels that do not reach the right or bottom edge gain 3 pixels in that
					// direction. For example, in an 800-wide area a panel spanning 0 to 397
					// becomes 400 wide, while one ending at 800 is unchanged.
					if (bounds.Right != visualAreaSize.Width)
					{
						bounds.Width += widthOfSeparatorThatMustBeExcluded;
					}

					if (bounds.Bottom != visualAreaSize.Height)
					{
						bounds.Height += widthOfSeparatorThatMustBeExcluded;
					}

					bounds.Offset(topLeft);
					// Every panel keeps its pseudo-classes except "active", which is matched by
					// ordinal comparison.
					var pseudoClasses = PseudoClasses.ForVisualPanel(visualPanel, layout).Where(c => !"active".Equals(c, StringComparison.Ordinal)).ToList();
					VisualExportView view = VisualExportView.Create(visualPanel.Visual, bounds.Size, visualizationAreaBox,
						pseudoClasses, exportSettings, trellisPageIndex: -1);
					disposables.Add(view);
					visualAreas.Add(new ExportSheetVisualizationElementView<Page>.VisualArea() { View = view, Bounds = bounds });
				}

				var visualizationArea = new ExportSheetVisualizationAreaElementView(page, visualizationAreaBox, exportSettings, visualAreas);
				// Each view is added to disposables as it is created, and the list is cleared only
				// after the element view has taken the views as children. A failure partway
				// through thus leaves the views created so far to the block's cleanup, while on
				// success they are handed over.
				disposables.Clear();
				return visualizationArea;
			}
		}
	}
}
