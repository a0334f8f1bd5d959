/*
 * Offers a CSV export of a tabular visualization as a menu entry. Its tag doubles as the export
 * format identifier, which decides both whether the entry is enabled and how webExportable writes
 * the data. A click starts an asynchronous prompting operation. That operation writes the file
 * into an export result, registers it with the export results service, and hands the script that
 * opens it to EnqueueScriptChange subscribers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mime;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Utilities;
using StringExtensions = Elteno.Dxp.Internal.StringExtensions;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    internal class ExportTableDropDownMenuItem : DropDownMenuItem
    {
        /// <summary>
        /// Format identifiers that callers pass in as formattedId. Only the invariant one adds a
        /// capability check in IsEnabled.
        /// </summary>
        internal const string ExportFormattedIdentifer = "ExportFormatted";
        internal const string ExportInvariantIdentifer = "ExportInvariant";

        private readonly IWebAnalysis webAnalysis;
        private readonly IWebExportable webExportable;
        private readonly string formattedId;

        public ExportTableDropDownMenuItem(string formattedId, string text, IWebAnalysis webAnalysis, IWebExportable webExportable)
            : base(formattedId, text, null)
        {
            this.webExportable = webExportable;
            this.webAnalysis = webAnalysis;
            this.formattedId = formattedId;
        }

        public event EventHandler<string> EnqueueScriptChange;

        /// <summary>
        /// Recomputed on every read, so it follows the visualization's current export settings.
        /// </summary>
        public override bool Enabled
        {
            get { return IsEnabled(); }
        }

        public bool IsExportableTabularVisualization
        {
            get { return GetExportableTabularVisualization() != null; }
        }

        /// <summary>
        /// Returns true as soon as the operation starts, so the menu control raises no click event;
        /// the export itself runs later.
        /// </summary>
        public override bool OnClicked()
        {
            webAnalysis.InvokeAsynchronousPromptingOperation(
                WebControlResources.ExportTableDropDownMenuItem_OnClicked_ExportingDataProgressTitle,
                WebControlResources.ExportTableDropDownMenuItem_OnClicked_ExportingDataProgressDescription,
                PerformExport,
                delegate { });

            return true;
        }

        public Web.Menus.MenuItemHandler ToMenuItemHandler()
        {
            return Web.Menus.MenuItemHandler.CreateConsumerHandler(delegate
            {
                OnClicked();
            }, IsEnabled);
        }

        /// <summary>
        /// As an iterator, none of this body runs until the prompting operation enumerates it. It
        /// yields no prompt requests and stops early when there is nothing to export.
        /// </summary>
        private IEnumerable<PromptRequest> PerformExport()
        {
            IExportableTabularVisualization exportableTabularVisualization = GetExportableTabularVisualization();
            if (exportableTabularVisualization == null)
            {
                yield break;
            }

            AnalysisApplication.LogAction(AnalysisAction.Export, true, "data", "visualization", null);

            var exportResult = new ExportResult();
            
            // Joins the document and visualization titles, e.g. "Sales - Table.csv", before
            // sanitizing.
            var fileName = InternalIOUtilities.SanitizeFileName(StringExtensions.Printf("{0} - {1}.csv",
                                                              webAnalysis.AnalysisApplication.DocumentManager.Title,
                                                              exportableTabularVisualization.Title), 100);

            var exportPart = exportResult.AddPart(fileName, new ContentType("text/csv"));
            // Disposing the stream here closes it before the result is registered.
            using (Stream stream = exportPart.GetStream())
            {
                webExportable.Export(stream, formattedId);
            }

            webAnalysis.GetService<IExportResults>().AddResult(exportResult.Id, exportResult);

            string script = ScriptBuilder.BuildExportResultOpenScript(exportResult, true);
            // Without subscribers the export is still registered, but no open script is sent.
            if (EnqueueScriptChange != null)
            {
                EnqueueScriptChange(this, script);
            }
        }

        private IExportableTabularVisualization GetExportableTabularVisualization()
        {
            if (webExportable == null)
            {
                return null;
            }

            return webExportable.GetIExportableTabularVisualization();
        }

        private bool IsEnabled()
        {
            IExportableTabularVisualization exportableTabularVisualization = GetExportableTabularVisualization();
            if (exportableTabularVisualization == null)
            {
                return false;
            }

            if (!exportableTabularVisualization.EnableDataExport)
            {
                return false;
            }

            // Any other identifier, such as ExportFormatted, needs only EnableDataExport.
            if (formattedId == ExportInvariantIdentifer)
            {
                return exportableTabularVisualization.SupportInvariantFormattedExport;
            }

            return true;
        }
    }
}
