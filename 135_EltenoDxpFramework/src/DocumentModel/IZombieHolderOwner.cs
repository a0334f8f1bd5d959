/*
 * Keeps the zombie holders it owns, through matching add and remove calls.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IZombieHolderOwner
    {
        void AddOwnedZombieHolder(IZombieHolder zombieHolder);

        void RemoveOwnedZombieHolder(IZombieHolder zombieHolder);
    }
}
