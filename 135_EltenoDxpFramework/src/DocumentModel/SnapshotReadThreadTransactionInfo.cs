/*
 * Describes a read transaction pinned to one snapshot generation. Generation returns the number
 * fixed at construction, OperatesOnLive returns false, and the snapshot document view manager
 * passed in is exposed to code running in the transaction; the transient transaction context goes
 * to the base class.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class SnapshotReadThreadTransactionInfo : ThreadTransactionInfo
	{
		private readonly int generation;
		private readonly SnapshotDocumentViewManager snapshotDocumentViewManager;

		internal SnapshotReadThreadTransactionInfo(int generation, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, SnapshotDocumentViewManager snapshotDocumentViewManager)
			: base(threadSafeTransientTransactionContext)
		{
			this.generation = generation;
			this.snapshotDocumentViewManager = snapshotDocumentViewManager;
		}

		internal override int Generation
		{
			get { return generation; }
		}

		internal override bool OperatesOnLive
		{
			get { return false; }
		}

		public SnapshotDocumentViewManager SnapshotDocumentViewManager
		{
			get { return snapshotDocumentViewManager; }
		}
	}
}
