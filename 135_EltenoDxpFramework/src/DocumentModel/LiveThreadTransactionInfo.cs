using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;

namespace Elteno.Dxp.Framework.DocumentModel {
    /// <summary>
    /// Thread transaction info for a thread with an on-going transaction issued directly on the live document.
    /// </summary>
    internal class LiveThreadTransactionInfo : ThreadTransactionInfo {
        /// <summary>
        /// Supplies the generation number; it is read on each access, so it follows changes to the
        /// live document.
        /// </summary>
        private readonly SnapshotDocumentManager snapshotDocumentManager;

        public LiveThreadTransactionInfo(SnapshotDocumentManager snapshotDocumentManager, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
            : base(threadSafeTransientTransactionContext) {
            this.snapshotDocumentManager = snapshotDocumentManager;
        }

        internal override int Generation => snapshotDocumentManager.CurrentGenerationNumber;

        /// <summary>
        /// Whether the thread operates on a live document where no snapshot is registered, or not.
        /// </summary>
        internal override bool OperatesOnLive => true;
    }
}
