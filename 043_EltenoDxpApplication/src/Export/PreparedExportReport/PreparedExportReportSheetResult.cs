using System;
using log4net;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    /// <summary>
    /// A prepared export report sheet result contains all information necessary to export a page.
    /// </summary>
    internal abstract class PreparedExportReportSheetResult : IDisposable
    {
        private ExportSheetContextStack contexts;

        private DisposeTracker disposeTracker;
        /// <summary>
        /// The result takes ownership of the context stack and disposes it.
        /// </summary>
        internal PreparedExportReportSheetResult(ExportSheetContextStack contexts)
        {
            this.contexts = contexts;
            disposeTracker = DisposeTrackerLog<PreparedExportReportSheetResult>.CreateDisposeTracker();
        }

        internal ExportSheetContextStack CreateContextsForSheet(ExportSheetCounter counter,
            Snapshot<Page> pageSnapshot,
            Snapshot<PreparedExportReport> reportSnapshot)
        {
            // counter.Inc() advances the sheet numbering for each sheet. The snapshots are cloned
            // so the new stack owns its own copies, and they can be disposed with it independently
            // of the callers' snapshots.
            var info = new ExportSheetInfoContext(counter,counter.Inc(),pageSnapshot.Clone(), reportSnapshot.Clone());
            // The stored stack is cloned so this result can create contexts for several sheets
            // without being changed by it.
            var c = contexts.Clone();
            c.Push(info);
            return c;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            // The tracker is cleared after subclass disposal, which marks the result as disposed
            // properly.
            DisposeTracker.DisposeAndClear(ref disposeTracker);
        }

        /// <summary>
        /// Subclass implementation for disposing. Should dispose all local variables, and nulls them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (contexts != null)
            {
                contexts.Dispose();
                contexts = null;
            }
        }
    }
}
