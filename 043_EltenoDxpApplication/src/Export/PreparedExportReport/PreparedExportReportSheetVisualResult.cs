/*
 * Holds the result of exporting a visual: its snapshot, the report visual node that produced it,
 * and, in the base, the context stack. Dispose releases the base contexts first, then the
 * snapshot. It nulls the snapshot so a second Dispose skips it.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    /// <summary>
    /// A sheet result for a visual.
    /// </summary>
    internal class PreparedExportReportSheetVisualResult : PreparedExportReportSheetResult
    {
        private Snapshot<Visual> snapshot;
        private readonly PreparedExportReportVisualNode preparedExportReportVisualNode;

        public PreparedExportReportSheetVisualResult(PreparedExportReportVisualNode preparedExportReportVisualNode, Snapshot<Visual> snapshot, ExportSheetContextStack contexts) : base(contexts)
        {
            this.snapshot = snapshot;
            this.preparedExportReportVisualNode = preparedExportReportVisualNode;
        }

        /// <summary>
        /// The snapshot of the visual for this result.
        /// </summary>
        public Snapshot<Visual> Snapshot => snapshot;

        /// <summary>
        /// Only the snapshot is disposed by this result; the visual node is referenced, not
        /// released.
        /// </summary>
        public PreparedExportReportVisualNode VisualNode => preparedExportReportVisualNode;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && snapshot != null)
            {
                snapshot.Dispose();
                snapshot = null;
            }
        }
    }
}
