/*
 * A zombie holder that can own other holders, exposes nested holders and a key, and can remove
 * itself from its owner.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IZombieHolder : IZombieHolderOwner
    {
        IZombieHolder[] GetNestedZombies();

        bool HasNestedZombies();

        object GetKey();

        void RemoveFromOwnerIfNotReferenced();
    }
}
