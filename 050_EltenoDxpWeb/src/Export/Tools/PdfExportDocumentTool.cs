/*
 * PDF export tool for the whole document. Built with a report name, it turns off the preview
 * prompt and exports that prepared export report if the document has it.
 */
using System.Net.Mime;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export.Tools {
	internal sealed class PdfExportDocumentTool : PdfExportTool<Document> {
		private readonly string reportName;
        public PdfExportDocumentTool() : base(() => WebControlResources.PdfExportToolMenuText) { }
        public PdfExportDocumentTool(string reportName) : this() {
	        this.reportName = reportName;
        }

		protected override bool ShowPreview => string.IsNullOrEmpty(reportName);

		public override string GetToolbarIdCore() => "Elteno.ExportToPDF";

        protected override ExportSettings CreateSettings(Document document) {
	        // A report name that is not found in the document falls through to the default
	        // settings below.
	        if (!string.IsNullOrEmpty(reportName) && document.TryGetReport(reportName, out var r)) {
		        return new ExportSettings().WithWhatToExport(ExportSettings.WhatToExport.PreparedExportReport).WithActivePreparedExportReport(r.PreparedExportReport.DocumentNodeId);
	        }
            // The default exports the whole analysis fitted to the sheet.
            var exportSettings = new ExportSettings().WithProportions(Proportions.FitToSheet).WithWhatToExport(ExportSettings.WhatToExport.WholeAnalysis);
            // Whenever the document has any prepared export report, the default switches to
            // prepared-report export, naming the active report only when one is set.
            if (document.PreparedExportReports.Count > 0) {
	            exportSettings = exportSettings.WithWhatToExport(ExportSettings.WhatToExport.PreparedExportReport);
	            if (document.PreparedExportReports.ActivePreparedExportReport != null) {
		            exportSettings = exportSettings.WithActivePreparedExportReport(document.PreparedExportReports.ActivePreparedExportReport.DocumentNodeId);
	            }
            }
            return exportSettings;
		}
    }
}
