/*
 * Typed zombie cross-reference: it receives a zombie holder when its referenced node detaches,
 * reacts when a matching node attaches, and can have its holder set.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IUndoableZombieCrossReference<TNode, TZombie> : IUndoableZombieCrossReference
    {
        void ReactToDetachOfReferencedNode(ZombieHolder<TNode, TZombie> zombieHolder);

        void ReactToAttachOfMatchingNode(TNode item);

        void SetZombieHolder(ZombieHolder<TNode, TZombie> zombieHolder);
    }
}
