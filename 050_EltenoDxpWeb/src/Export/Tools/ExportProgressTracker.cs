using System;
using System.Globalization;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using static Elteno.Dxp.Internal.Diagnostics.WebLogger;

namespace Elteno.Dxp.Web.Export.Tools
{
    /// <summary>
    /// Utility to track progress of exporting a PDF.
    /// </summary>
    internal sealed class ExportProgressTracker
    {
        /// <summary>
        /// Timings are measured from construction, so an instance should be created when the export
        /// starts.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExportProgressTracker));

        private readonly DateTime startTime;
        private int pagesExported;
        private int reportPageCount;
        private int totalPdfBytes;

        public ExportProgressTracker()
        {
            this.startTime = DateTime.UtcNow;
        }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// True if a user chose to save the PDF.
        /// </summary>
        public bool PdfSaved { get; private set; }

        /// <summary>
        /// Report export completed, writes summary log entry.
        /// </summary>
        public void LogExportCompleted()
        {
            string message = 
                ProgressService.CurrentProgress.IsCanceled()
                ? "Export was canceled after "
                : "Finished export. ";
            // Wall-clock UTC difference; truncated to whole milliseconds, for example 1234.9 ms
            // logs as 1234.
            long elapsed = (long)DateTime.UtcNow.Subtract(this.startTime).TotalMilliseconds;
            
            Logger.InfoFormat(CultureInfo.InvariantCulture, "{0} {1} of {2} PDF pages, {3} bytes. Total duration {4} ms.", message, this.pagesExported, this.reportPageCount, this.totalPdfBytes, elapsed);

            // The cancellation state is read a second time and could differ from the message above
            // if it changes in between.
            var data = new TimingLogEventData(
                 TimingOperations.ExportToPdf,
                 log4net.Core.Level.Debug,
                 elapsed,
                 null,
                 null,
                 ProgressService.CurrentProgress.IsCanceled() ? OperationStatus.Cancelled : OperationStatus.Success,
                 "{0} of {1} pages. {2} bytes.".Printf(this.pagesExported, this.reportPageCount, this.totalPdfBytes),
                 null);
            WebTimingLog.LogToTimingLog(data);
        }

        /// <summary>
        /// Report export failed, writes log entry with statistics.
        /// </summary>
        public void LogExportFailed(Exception exception)
        {
            Logger.Error(
                "Export failed after {0} of {1} PDF pages, {2} bytes. Total duration {3} ms.".Printf(this.pagesExported, this.reportPageCount, this.totalPdfBytes, DateTime.UtcNow.Subtract(this.startTime).TotalMilliseconds),
                exception);
        }

        /// <summary>
        /// Done preparing pages for export.
        /// </summary>
        /// <param name="count">Number of pages to be exported</param>
        public void LogFinishedPreparation(int count)
        {
            this.reportPageCount = count;
            Logger.InfoFormat(CultureInfo.InvariantCulture, "Finished preparing {0} pages (elapsed {1} ms). Producing PDF.", this.reportPageCount, DateTime.UtcNow.Subtract(this.startTime).TotalMilliseconds);
        }

        /// <summary>
        /// Synchronous preparation of pages in a report to be exported.
        /// </summary>
        /// <param name="settingsExported">The export target.</param>
        public void LogPreparing(ExportSettings.WhatToExport settingsExported)
        {
            Logger.InfoFormat(CultureInfo.InvariantCulture, "Preparing pages for export of '{0}' (elapsed {1} ms)", settingsExported, DateTime.UtcNow.Subtract(this.startTime).TotalMilliseconds);
        }

        /// <summary>
        /// Track progress and data size.
        /// </summary>
        /// <param name="renderResult">Result of rendering one PDF page.</param>
        public void OnRenderResult(RenderSheetResult renderResult)
        {
            // Counts every page, including the failing one, so the exported count includes a page
            // whose render errored.
            this.pagesExported++;
            if (renderResult.IsError)
            {
                Logger.WarnFormat("Aborting export due to error: {0}", renderResult.Error);
                this.ErrorMessage = renderResult.Error;
            }
            else
            {
                // An int total overflows past about 2 GB of page data.
                this.totalPdfBytes += renderResult.Bytes.Length;
            }
        }

        public void OnPdfSaved()
        {
            this.PdfSaved = true;
        }
    }
}
