/*
 * Configures a document by exporting one named prepared export report through the injected
 * exporter. ValidateSettings rejects a missing report name and an unlicensed PDF export by
 * throwing, while ApplyCore records problems as issues: a report name not found in the document,
 * or a false result from the exporter, each add one issue and stop there.
 */
using Elteno.Dxp.Application.Configurators;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Framework.License;
using static Elteno.Dxp.Framework.Licenses.EnterprisePlayer;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export.Tools {
	/// <summary>
	/// Used to export a report which is described in the Ad Hoc Export section.
	/// </summary>
	internal sealed class ExportReportConfigurator : Configurator {
		private readonly LicenseManager licenseManager;
		private readonly string reportName;
		private readonly IReportExporter reportExporter;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="reportExporter">The ReportExporter object</param>
		/// <param name="licenseManager">The license manager</param>
		/// <param name="reportName">The report name</param>
		public ExportReportConfigurator(IReportExporter reportExporter, LicenseManager licenseManager, string reportName) {
			// Only the collaborators are checked here; a null or empty report name is accepted now
			// and rejected later by ValidateSettings.
			Robustness.ValidateArgumentNotNull("reportExporter", reportExporter);
			Robustness.ValidateArgumentNotNull("licenseManager", licenseManager);

			this.reportExporter = reportExporter;
			this.licenseManager = licenseManager;
			this.reportName = reportName;
		}

		internal override void ValidateSettings() {
			if (string.IsNullOrEmpty(reportName)) {
				throw new ConfiguratorSettingsException(GetType(), "No report name specified");
			}
			// The check goes through the license manager given to the constructor, so it reflects
			// that manager's current user.
			if (!licenseManager.IsEnabled(Functions.ExportToPdf)) {
				throw new ConfiguratorSettingsException(GetType(), "The PDF export tool is not licensed by the current user");
			}
		}

		protected override void ApplyCore(Elteno.Dxp.Application.Document document, ConfigurationIssueCollection issues) {
			if (!document.TryGetReport(reportName, out var report)) {
				issues.Add("The report with name '{0}' was not found", reportName);
				return;
			}
			// The exporter receives the report's prepared export report, not the report itself;
			// its boolean result is the only failure signal used.
			if (!reportExporter.ExecuteExportTool(report.PreparedExportReport)) {
				issues.Add("Export failed");
			}
		}
	}
}
