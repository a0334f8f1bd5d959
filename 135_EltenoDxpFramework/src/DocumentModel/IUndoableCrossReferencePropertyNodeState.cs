/*
 * Per-node state of a cross-reference property: its value, its trigger manager and the snapshot
 * multiplexor of the target node, all settable.
 */
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IUndoableCrossReferencePropertyNodeState<T>
    {
        T Value { get; set; }

        MutablePropertyTriggerManager<T> MutablePropertyTriggerManager { get; set; }

        SnapshotMultiplexor SnapshotMultiplexorOfTargetNode { get; set; }
    }
}
