/*
 * Supplies page-level and report-level values for one export page. Page number and page count come
 * from fields and the counter. Title, page title and filter settings are read from snapshots of
 * the page and the report. Date and time come from the counter's start time, and the user name
 * from the current principal. Every snapshot read works on a fresh clone that is disposed
 * afterwards, and a shared lock keeps Dispose from nulling a snapshot during a clone.
 */
using System.Globalization;
using Elteno.Dxp.Application.Export.Pdf.FilterExport;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    [DoNotUseOutsideAssembly]
    internal class ExportSheetInfoContext : ExportSheetContext
    {
        private readonly ExportSheetCounter exportSheetCounter;
        private readonly int pageNumber;
        /// <summary>
        /// The context owns these snapshots. Dispose releases them and leaves them null, after
        /// which every snapshot-based key returns an empty string.
        /// </summary>
        private Snapshot<Page> pageSnapshot;
        private Snapshot<PreparedExportReport> reportSnapshot;
        private readonly object syncLock = new object();

        internal ExportSheetInfoContext(ExportSheetCounter exportSheetCounter, int pageNumber, Snapshot<Page> snapshot, Snapshot<PreparedExportReport> report)
        {
            this.exportSheetCounter = exportSheetCounter;
            this.pageNumber = pageNumber;
            this.pageSnapshot = snapshot;
            this.reportSnapshot = report;
        }

        /// <summary>
        /// Cloning under the lock gives each reader its own snapshot to read and dispose, so the
        /// stored one stays alive until the context is disposed.
        /// </summary>
        private Snapshot<Page> ClonePageSnapshot()
        {
            lock (syncLock)
            {
                return pageSnapshot != null ? pageSnapshot.Clone() : null;
            }
        }

        private Snapshot<PreparedExportReport> CloneReportSnapshot()
        {
            lock (syncLock)
            {
                return reportSnapshot != null ? reportSnapshot.Clone() : null;
            }
        }

        /// <summary>
        /// The lock stops a concurrent clone from reading a snapshot while it is being disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (syncLock)
                {
                    if (reportSnapshot != null)
                    {
                        reportSnapshot.Dispose();
                        reportSnapshot = null;
                    }

                    if (pageSnapshot != null)
                    {
                        pageSnapshot.Dispose();
                        pageSnapshot = null;
                    }
                }
            }
            base.Dispose(disposing);
        }

        internal override ExportSheetContext Clone()
        {
            // The clone shares the counter but gets its own snapshot copies, so each instance can
            // be disposed on its own.
            return new ExportSheetInfoContext(exportSheetCounter, pageNumber, ClonePageSnapshot(), CloneReportSnapshot());
        }

        internal override object GetValue(string method)
        {
            switch (method)
            {
                case "PageNumber":
                    // Invariant culture gives plain digits; page 3 becomes "3" whatever the
                    // locale.
                    return pageNumber.ToString(CultureInfo.InvariantCulture);
                case "PageCount":
                    // The total is read from the shared counter each time, so a later call can see
                    // a different count than an earlier one.
                    return exportSheetCounter.PageCount.ToString(CultureInfo.InvariantCulture);

                case "PageTitle":
                    string title = string.Empty;
                    // If the page snapshot is already gone, the empty title set above is returned.
                    using (var snapshot = ClonePageSnapshot())
                    {
                        if (snapshot != null)
                        {
                            snapshot.Read(page => title = page.Title);
                        }
                    }
                    return title;

                case "FilterSettings":
                    string settings = string.Empty;
                    using (var snapshot = ClonePageSnapshot())
                    {
                        if (snapshot != null)
                        {
                            snapshot.Read(page => settings = FilterExportHelper.GetFilterSettingsDescription(new EltenoPageWrapper(page)));
                        }
                    }
                    return settings;

                case "Title":
                    string reportTitle = string.Empty;
                    using (var snapshot = CloneReportSnapshot())
                    {
                        if (snapshot != null)
                        {
                            snapshot.Read(report => reportTitle = report.Title);
                        }
                    }
                    return reportTitle;

                case "Date":
                    // Date and Time both come from the counter's single start time, not the clock,
                    // so every page of one export shows the same moment. They are formatted in the
                    // current thread culture.
                    return exportSheetCounter.StartDateTime.ToShortDateString();

                case "Time":
                    return exportSheetCounter.StartDateTime.ToShortTimeString();

                case "User":
                    // A missing display name becomes an empty string, so the placeholder is
                    // removed rather than rendered as null.
                    return EltenoPrincipal.CurrentDisplayName ?? string.Empty;

                case "DefaultFooter":
                    string footer = string.Empty;
                    using (var snapshot = CloneReportSnapshot())
                    {
                        if (snapshot != null)
                        {
                            // The footer text comes from session preferences, not from the report.
                            // It is still only fetched while a report snapshot exists, so a
                            // disposed context returns an empty footer.
                            snapshot.Read(report =>
                            {
                                var reportPreferences = SessionOverrides.CurrentOverrides.ImmutablePreferences;
                                footer = reportPreferences.PageFooterForExports ?? string.Empty;
                            });
                        }
                    }
                    return footer;
            }
            return base.GetValue(method);
        }
    }
}
