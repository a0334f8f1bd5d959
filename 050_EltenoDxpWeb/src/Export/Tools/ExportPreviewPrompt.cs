using System;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export.Tools
{
    /// <summary>
    /// Holds the state of one PDF export preview and owns the transaction handler, which is
    /// released by Dispose.
    /// </summary>
    internal sealed class ExportPreviewPrompt : IDisposable
    {
        /// <summary>
        /// Filter definition is the same as in <para>System.Windows.Forms.FileDialog.Filter</para>
        /// </summary>
        public const string FileDialogFilter = "Portable Document Format (*.pdf)|*.pdf";
        private readonly IdempotentAggregatedTransactionHandler preparedReportEditTransactionHandler;
        private bool exportCancelled;

        /// <summary>
        /// Init.
        /// </summary>
        /// <param name="document">The current document.</param>
        /// <param name="settings">The export settings.</param>
        public ExportPreviewPrompt(Document document, ExportSettings settings)
        {
            Robustness.ValidateArgumentNotNull("document", document);
            Robustness.ValidateArgumentNotNull("settings", settings);

            this.Document = document;
            this.Settings = settings;
            // Edits made in the preview are aggregated into this handler, which is bound to the
            // document.
            this.preparedReportEditTransactionHandler = new IdempotentAggregatedTransactionHandler(document);
        }

        /// <summary>
        /// The current document.
        /// </summary>
        public Document Document { get; private set; }

        /// <summary>
        /// True if the whole export process was cancelled, after the dialog closed.
        /// </summary>
        public bool ExportCancelled
        {
            get { return this.exportCancelled; }
        }

        /// <summary>
        /// The path to the saved PDF file, null until the user saves the file.
        /// </summary>
        public string OutputFilePath { get; set; }

        /// <summary>
        /// Transaction aggregator for all edits to the prepared report
        /// </summary>
        public IdempotentAggregatedTransactionHandler PreparedReportEditTransactionHandler
        {
            get { return this.preparedReportEditTransactionHandler; }
        }

        /// <summary>
        /// Gets or sets current export settings
        /// </summary>
        public ExportSettings Settings { get; set; }

        /// <summary>
        /// Cancels a running export. If this method is invoked when not using export it will cause any new exports to be cancelled
        /// unless a new preview prompt is created, in which case the property will be reset.
        /// </summary>
        public void CancelExport()
        {
            // This is a one-way flag; only a new instance starts uncancelled.
            this.exportCancelled = true;
        }

        /// <summary>
        /// <placeholder>See <see cref="IDisposable.Dispose"/>.</placeholder>
        /// </summary>
        public void Dispose()
        {
            this.preparedReportEditTransactionHandler.Dispose();
        }

        /// <summary>
        /// Get the auto generated file name to use if no explicit file name is has been saved
        /// </summary>
        public string GetSuggestedFileName(ExportSettings settings)
        {
            string baseName;
            // A report title is used only when a prepared report with the active id exists and its
            // title is not blank; every other case falls back to the document title, then to the
            // untitled text.
            if (settings.Exported == ExportSettings.WhatToExport.PreparedExportReport)
            {
                PreparedExportReport report = this.Document.PreparedExportReports.FirstOrDefault(
                    r => r.DocumentNodeId == settings.ActivePreparedExportReportId);
                if (report != null && !string.IsNullOrWhiteSpace(report.Title))
                {
                    baseName = report.Title;
                }
                else
                {
                    baseName = Document.Context.GetService<AnalysisApplication>().DocumentManager.Title;
                    baseName = string.IsNullOrEmpty(baseName) ? WebControlResources.UntitledFile : baseName;
                }
            }
            else
            {
                baseName = Document.Context.GetService<AnalysisApplication>().DocumentManager.Title;
                baseName = string.IsNullOrEmpty(baseName) ? WebControlResources.UntitledFile : baseName;
            }

            // Sanitized to at most 100 characters before ".pdf" is ensured.
            return InternalIOUtilities.EnsureFileSuffix(InternalIOUtilities.SanitizeFileName(baseName, 100), "pdf");
        }
    }
}
