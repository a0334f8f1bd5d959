/*
 * Snapshot bookkeeping for a node: its generation, owners added and removed, owner lookup by
 * thread generation, and release.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	interface ISnapshotInfo
	{
		void ReleaseAsCurrentSnapshot(Node thisNode);

		void RemoveOwner(IDocumentNodeOwner owner, Node thisNode);

		void AddOwner(IDocumentNodeOwner owner);

		IDocumentNodeOwner GetOwner(int currentThreadGeneration);

		int Generation { get; }

		bool IsSnapshotOfLive();
	}
}
