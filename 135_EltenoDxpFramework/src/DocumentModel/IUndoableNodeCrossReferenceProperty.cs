/*
 * Single-target cross-reference property with a settable target, a write-only target snapshot
 * multiplexor, and a set command taking the new target.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
    internal interface IUndoableNodeCrossReferenceProperty : IUndoableNodeBaseCrossReference
    {
        DocumentNode Target { get; set; }

        SnapshotMultiplexor SnapshotMultiplexorOfTargetNode { set; }

        void ExecuteSetCommand(DocumentNode target);
    }

}
