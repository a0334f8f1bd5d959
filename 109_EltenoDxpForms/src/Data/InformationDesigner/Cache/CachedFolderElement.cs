/*
 * Caches a folder in the information model tree. Folders hold model elements and keep them sorted
 * when a child is renamed. IsApplicableParent decides whether a set of elements may be placed
 * under this folder. CopyTo and MoveTo forward copy and move requests to the manager and then
 * bring the cache in line with the result. Children are listed from the manager each time they are
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Representation of a FolderElement in the cache.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CachedFolderElement : CachedModelElement
    {
        /// <summary>
        /// Wraps a folder already loaded from the model.
        /// </summary>
        internal CachedFolderElement(InformationModelCache cache, FolderElement element) :
            base(cache, element, Resources.FolderElementDisplayName)
        {
        }

        /// <summary>
        /// Creates a new folder under the given parent folder.
        /// </summary>
        internal CachedFolderElement(InformationModelCache cache, string name, CachedFolderElement parent) :
            base(cache, name, parent, ElementType.Folder, Resources.FolderElementDisplayName)
        {
        }

        /// <summary>
        /// Starts from a library entry; the folder's content is loaded later.
        /// </summary>
        internal CachedFolderElement(InformationModelCache cache, LibraryEntry item) :
            base(cache, item, Resources.FolderElementDisplayName)
        {
        }

        /// <summary>
        /// A folder has no required content, so it is never incomplete.
        /// </summary>
        public override bool IsIncomplete
        {
            get
            {
                return false;
            }
        }

        protected override InformationModelElement BuildCore(Guid id, Guid parentId)
        {
            return new FolderElement(id, Name, Description, Properties, parentId);
        }

        protected override void Initiate(InformationModelElement informationModelElement)
        {
            base.Initiate(informationModelElement);
        }

        public override Bitmap Icon
        {
            get { return global::Elteno.Dxp.Forms.Properties.Resources.FolderElement; }
        }

        /// <summary>
        /// The base registration runs first; a rename handler is added so children are re-sorted
        /// when a name changes.
        /// </summary>
        protected override void RegisterChildTriggers(CachedItem item, EventHandler eventHandler)
        {
            base.RegisterChildTriggers(item, eventHandler);
            item.NameChanged += child_NameChanged;
        }

        /// <summary>
        /// Mirrors the registration so a removed child no longer triggers sorting here.
        /// </summary>
        protected override void DeRegisterChildTriggers(CachedItem item, EventHandler eventHandler)
        {
            base.DeRegisterChildTriggers(item, eventHandler);
            item.NameChanged -= child_NameChanged;
        }

        private void child_NameChanged(object sender, EventArgs e)
        {
            SortChildren();
        }

        public override bool CanHaveChildren
        {
            get { return true; }
        }

        /// <summary>
        /// Returns true for an empty sequence, and false as soon as any element fails a check. A
        /// new element skips the remaining checks. Example: with folders A &gt; B &gt; C, dropping
        /// A on C walks C's ancestors B and then A, finds A and returns false. Dropping B on A
        /// fails because B's parent is already A.
        /// </summary>
        public override bool IsApplicableParent(IEnumerable<CachedItem> potentialChildren)
        {
            foreach (CachedItem potentialChild in potentialChildren)
            {
                if (!(potentialChild is CachedModelElement))
                {
                    return false;
                }

                // Can do any change to a new element...they can only be saved as a tree
                if (((CachedModelElement)potentialChild).IsNew)
                {
                    continue;
                }

                if (this == potentialChild)
                {
                    return false;
                }

                if (Id.Equals(potentialChild.Parent.Id))
                {
                    return false;
                }

                // The walk starts at this folder's parent; the case where this folder is the child
                // itself is handled above.
                CachedItem parent = Parent;

                while (parent != null)
                {
                    if (parent.Equals(potentialChild))
                    {
                        return false;
                    }

                    parent = parent.Parent;
                }
            }

            return true;
        }

        /// <summary>
        /// The manager performs the copy; the copies it returns are mapped to cache entries and
        /// added as children in one call.
        /// </summary>
        public void CopyTo(IEnumerable<CachedModelElement> elementsToCopy)
        {
            List<Guid> elementIds = new List<Guid>();

            foreach (CachedModelElement cachedElement in elementsToCopy)
            {
                elementIds.Add(cachedElement.Id);
            }

            List<CachedItem> copiedCachedItems = new List<CachedItem>();

            foreach (CachedModelElement cachedElement in Cache.GetCachedElements(Manager.CopyElements(Id, elementIds)))
            {
                copiedCachedItems.Add(cachedElement);
            }

            AddChildren(copiedCachedItems);
        }

        public void MoveTo(IEnumerable<CachedModelElement> elementsToMove)
        {
            List<Guid> movedIds = new List<Guid>();

            foreach (CachedModelElement cachedElement in elementsToMove)
            {
                movedIds.Add(cachedElement.Id);
            }

            // Entries processed before a failure have already been moved in the cache when the
            // exception is thrown.
            foreach (LibraryEntry movedEntry in Manager.MoveElements(Id, movedIds))
            {
                CachedModelElement cachedElement = null;
                if (Cache.TryGetElement(movedEntry.Id, out cachedElement))
                {
                    cachedElement.MoveCacheElementTo(this, movedEntry);
                }
                else
                {
                    // A moved element must already be cached; an entry missing from the cache
                    // stops the loop.
                    throw new InformationModelException(InformationModelExceptionFaultCode.CouldNotUpdateElement,
                                                        "The moved element was not found in the cache.");
                }
            }
        }

        protected override bool SupportsChildSortingCore()
        {
            return true;
        }

        /// <summary>
        /// Yields lazily from the manager's current listing each time it is enumerated.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<CachedItem> GetChildren()
        {
            foreach (CachedModelElement cachedElement in Cache.GetCachedElements(Manager.ListElements(Id)))
            {
                yield return cachedElement;
            }
        }
    }
}
