using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    /// <summary>
    /// A sheet result for a page.
    /// </summary>
    internal class PreparedExportReportSheetPageResult : PreparedExportReportSheetResult
    {
        private Snapshot<Page> snapshot;

        /// <summary>
        /// Ownership of the snapshot passes to this result, which disposes it.
        /// </summary>
        public PreparedExportReportSheetPageResult(Snapshot<Page> snapshot, ExportSheetContextStack contexts) : base(contexts)
        {
            this.snapshot = snapshot;
        }

        /// <summary>
        /// The snapshot of the page for this result.
        /// </summary>
        public Snapshot<Page> Snapshot => snapshot;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The null check allows Dispose to be called more than once.
            if (disposing && snapshot != null)
            {
                snapshot.Dispose();
                snapshot = null;
            }
        }
    }
}
