/*
 * PDF export of one visualization: CreateSettings makes the visual containing this content the
 * page's active visual, because the settings only export the active visualization, fitted to the
 * sheet.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Export;

namespace Elteno.Dxp.Web.Export.Tools {
	[DoNotUseOutsideAssembly]
	internal sealed class PdfExportPlotTool : PdfExportTool<VisualContent> {
		public PdfExportPlotTool() : base(() => WebControlResources.PdfExportPlotToolMenuText) { }
		protected override ExportSettings CreateSettings(VisualContent context) {
			context.Context.GetAncestor<Page>().ActiveVisualReference = context.Context.GetAncestor<Visual>();
			return new ExportSettings().WithProportions(Proportions.FitToSheet).WithWhatToExport(ExportSettings.WhatToExport.ActiveVisualization);
		}
    }
}
