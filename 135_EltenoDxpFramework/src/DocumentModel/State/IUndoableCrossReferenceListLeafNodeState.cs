/*
 * Mutable state of a cross-reference list leaf: its value and the target node's snapshot
 * multiplexor.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	interface IUndoableCrossReferenceListLeafNodeState<T>
	{
		T Value { get; set; }
		SnapshotMultiplexor SnapshotMultiplexorOfTargetNode { get; set; }
	}
}
