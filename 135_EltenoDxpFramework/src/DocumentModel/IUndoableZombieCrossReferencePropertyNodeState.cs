/*
 * Extends cross-reference node state with a settable zombie holder and snapshot zombie for a TNode
 * and TZombie pair.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
        : IUndoableCrossReferencePropertyNodeState<TNode>
    {
        ZombieHolder<TNode, TZombie> ZombieHolder { get; set; }

        TZombie SnapshotZombie { get; set; }
    }
}
