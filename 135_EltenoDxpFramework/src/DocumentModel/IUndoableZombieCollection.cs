using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A zombie collection holds references that stay after their node is detached, so they can be
    /// restored when a matching node appears.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IUndoableZombieCollection
    {
        /// <summary>
        /// Gets the type of zombie that this collection implementation contains.
        /// </summary>
        /// <returns> A type.
        /// </returns>
        System.Type GetZombieType();

        /// <summary>
        /// Indicates if the collection contain any items that are in a zombie state.
        /// </summary>
        /// <returns> True if any item is in a zombie state, otherwise false.
        /// </returns>
        bool HasItemsInZombieState();

        /// <summary>
        /// Finds the zombie holders matching the node.
        /// </summary>
        /// <param name="removeZombieHolderCommand">An command that shall be added after the current command is executed.</param>
        IZombieHolder RestoreMatchingZombieReferences(DocumentNode node, out UndoableCommandBase removeZombieHolderCommand);

        /// <summary>
        /// With forceCreation set, holders are created even if they would otherwise be skipped.
        /// </summary>
        IZombieHolder CreateZombieReferences(DocumentNode node, bool forceCreation);

        /// <summary>
        /// Zombies move between this collection and an ancestor holder in either direction.
        /// </summary>
        void TransferZombiesToAncestorHolder(IZombieHolder ancestorZombieHolder);

        /// <summary>
        /// This is the reverse of TransferZombiesToAncestorHolder.
        /// </summary>
        void AcceptZombiesFromAncestorHolder(IZombieHolder ancestorZombieHolder);
    }
}
