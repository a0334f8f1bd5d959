/*
 * Caches a library entry for an analysis file as a leaf in the tree. The Id, name and path come
 * straight from the library entry. The parent folder is resolved on demand and added to the cache
 * if it is missing. A refresh reloads the entry and removes this item from the cache when the file
 * is gone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Cached representation of a DXP file.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CachedDxpFile : CachedItem
    {
        private LibraryEntry libraryEntry;
        private CachedFolderElement parent;

        /// <summary>
        /// Throws if the entry is of any other library item type, so an instance always wraps an
        /// analysis file.
        /// </summary>
        public CachedDxpFile(LibraryEntry libraryEntry, InformationModelCache cache) :
            base(Resources.IsDxpFileTypeDisplayName, cache)
        {
            if (libraryEntry.ItemType.Type != InternalLibraryItemType.KnownType.AnalysisDxp)
            {
                throw ExceptionHelper.InvalidOperation("The entry is not a dxp file");
            }

            this.libraryEntry = libraryEntry;
        }

        public LibraryEntry LibraryEntry
        {
            get { return libraryEntry; }
        }

        protected override void RemoveFromCache()
        {
            Cache.Remove(this);
        }

        protected override void DisposeCore() { }

        /// <summary>
        /// Uses the library id, so the Id stays stable across cache instances and refreshes.
        /// </summary>
        public override Guid Id
        {
            get { return libraryEntry.Id; }
        }

        public override string Name
        {
            get { return libraryEntry.Title; }
        }

        public override Bitmap Icon
        {
            get { return global::Elteno.Dxp.Forms.Properties.Resources.LibrarySfsFile; }
        }

        /// <summary>
        /// Any entry already in the cache under the parent id is reused. Otherwise the folder is
        /// loaded, cast to FolderElement, and added to the cache. A non-folder parent would make
        /// that cast throw.
        /// </summary>
        public override CachedItem Parent
        {
            get
            {
                if (parent == null &&
                    !Cache.TryGetElement(libraryEntry.ParentId, out parent))
                {
                    parent = new CachedFolderElement(Cache, (FolderElement)Manager.LoadElement(libraryEntry.ParentId));
                    Cache.Add(parent);
                }

                return parent;
            }
        }

        public override bool CanHaveChildren
        {
            get { return false; }
        }

        /// <summary>
        /// A file-not-found error removes the item from the cache and still rethrows. An empty
        /// result removes it without an exception. Otherwise only the first returned entry replaces
        /// the stored one.
        /// </summary>
        protected override void RefreshCore()
        {
            IList<LibraryEntry> parents = null;

            try
            {
                parents = Manager.GetEntries(new List<Guid>() { libraryEntry.Id });
            }
            catch (InformationModelException e)
            {
                if (e.FaultCode == InformationModelExceptionFaultCode.FileNotFound)
                {
                    Cache.Remove(this);
                }

                throw;
            }

            if (parents.Count > 0)
            {
                libraryEntry = parents[0];
            }
            else
            {
                Cache.Remove(this);
            }
        }

        public override string Path
        {
            get { return libraryEntry.Path; }
        }

        public override string SearchExpression
        {
            get { return null; }
        }
    }
}
