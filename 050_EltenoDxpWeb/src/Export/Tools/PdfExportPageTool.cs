/*
 * PDF export of one page: CreateSettings first makes the given page the document's active page,
 * because the settings only ask for the active page, fitted to the sheet.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Export;

namespace Elteno.Dxp.Web.Export.Tools {
	[DoNotUseOutsideAssembly]
	internal sealed class PdfExportPageTool : PdfExportTool<Page> {
		public PdfExportPageTool() : base(() => WebControlResources.PdfExportPageToolMenuText) { }
        protected override ExportSettings CreateSettings(Page context) {
            context.Context.GetAncestor<Document>().ActivePageReference = context;
            return new ExportSettings().WithProportions(Proportions.FitToSheet).WithWhatToExport(ExportSettings.WhatToExport.ActivePage);
        }
    }
}
