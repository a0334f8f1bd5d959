/*
 * Cross-reference that can keep a zombie holder and maintain a zombie backwards pointer beside its
 * normal one.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IUndoableZombieCrossReference : IUndoableNodeBaseCrossReference
    {
        void AddZombieBackwardsPointer();

        void RemoveZombieBackwardsPointer();

        IZombieHolder ZombieHolder { get; set; }
    }
}
