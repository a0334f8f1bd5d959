namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using System;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    [DoNotUseOutsideAssembly]
    internal class SnapshotOwnerArray
    {
        /// <summary>
        /// Array.Resize allocates a new array, so the array passed in is left unchanged. Owners are
        /// appended, so callers must add them in rising generation order for GetOwner to work.
        /// </summary>
        public static IDocumentNodeOwner[] AddOwner(IDocumentNodeOwner[] owners, IDocumentNodeOwner owner)
        {
            if (owners == null)
            {
                // Create a brand new owner array
                return new[] { owner };
            }

            // Make the array one entry longer and insert the new owner
            int oldLength = owners.Length;
            IDocumentNodeOwner[] newOwners = owners;
            Array.Resize(ref newOwners, oldLength + 1);
            newOwners[oldLength] = owner;
            return newOwners;
        }

        /// <summary>
        /// Returns the newest owner whose generation is at or below the current one. For
        /// generations [2, 5, 9] and current 7, it returns the owner of 5; for current 1, it
        /// returns null.
        /// </summary>
        public static IDocumentNodeOwner GetOwner(IDocumentNodeOwner[] owners, int currentGeneration)
        {
            if (owners == null)
            {
                return null;
            }

            // Go backwards to find the first owner that is equal to currentGeneration or below (in the array)
            int i = owners.Length - 1;
            for ( ; i >= 0; i--)
            {
                IDocumentNodeOwner owner = owners[i];
                if (owner.Generation > currentGeneration)
                {
                    continue;
                }

                return owner;
            }

            return null;
        }

        /// <summary>
        /// Compares owners by reference. Removing the last owner returns null rather than an empty
        /// array, which the disposal checks rely on. Removing an owner that is not present throws.
        /// </summary>
        public static IDocumentNodeOwner[] RemoveOwner(IDocumentNodeOwner[] owners, IDocumentNodeOwner owner)
        {
            if (owners == null)
            {
                throw ExceptionHelper.InvalidOperation(
                    "Tried to remove an owner on a node that does not have any owners.");
            }

            int oldLength = owners.Length;
            if (oldLength == 1)
            {
                // Only one entry, so it must be the value we're trying to remove
                if (!ReferenceEquals(owners[0], owner))
                {
                    throw ExceptionHelper.InvalidOperation(
                        "Tried to remove an incorrect owner.");
                }

                return null;
            }

            // Make the array one entry shorter and move over all values except the value we are removing
            IDocumentNodeOwner[] newOwners = new IDocumentNodeOwner[oldLength - 1];
            int newOwnersIndex = 0;
            bool foundOwnerToRemove = false;

            for (int i = 0; i < oldLength; i++)
            {
                IDocumentNodeOwner temp = owners[i];
                if (!ReferenceEquals(temp, owner))
                {
                    newOwners[newOwnersIndex] = temp;
                    newOwnersIndex++;
                }
                else
                {
                    foundOwnerToRemove = true;
                }
            }

            if (!foundOwnerToRemove)
            {
                throw ExceptionHelper.InvalidOperation(
                    "Tried to remove an incorrect owner.");
            }

            return newOwners;
        }
    }
}
