/*
 * Looks up data function entries in the library and loads their definitions. Library failures come
 * back as a false result with the caught exception instead of being thrown. The entry from
 * TryLoadEntry is what TryLoadFunctionDefinition takes.
 */
using System;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.ScriptTrust;

namespace Elteno.Dxp.Data.DataFunctions
{
    internal class LibraryFunctionDefinitions : ILibraryFunctionDefinitions
    {
        const LibraryEntry.Fields LibraryEntryFields = LibraryEntry.Fields.Properties | LibraryEntry.Fields.Properties;
        readonly InternalLibraryManager libraryManager;
        readonly ScriptTrustService scriptTrustService;

        internal LibraryFunctionDefinitions(InternalLibraryManager libraryManager, ScriptTrustService scriptTrustService)
        {
            this.libraryManager = libraryManager;
            this.scriptTrustService = scriptTrustService;
        }

        public bool IsOnline => libraryManager.IsOnline();

        /// <summary>
        /// Looks up by id first. Only when that finds nothing and a path is given is the path
        /// resolved as a data function item and looked up again. If PathToId yields Guid.Empty, no
        /// second lookup is made and the result stays false. Only LibraryException is caught; other
        /// exceptions propagate.
        /// </summary>
        public bool TryLoadEntry(Guid libraryId, string libraryPath, out LibraryEntry libraryEntry, out Exception exception)
        {
            exception = null;
            try
            {
                libraryEntry = libraryManager.TryGetEntry(libraryId, LibraryEntryFields);
                if (libraryEntry == null && libraryPath != null)
                {
                    Guid id = libraryManager.PathToId(libraryPath, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction));
                    if (id != Guid.Empty)
                    {
                        libraryEntry = libraryManager.TryGetEntry(id, LibraryEntryFields);
                    }
                }
                return libraryEntry != null;
            }
            catch (LibraryException x)
            {
                exception = x;
                libraryEntry = null;
                return false;
            }
        }

        /// <summary>
        /// A LibraryException from loading gives false with a null definition; any other exception
        /// propagates to the caller.
        /// </summary>
        public bool TryLoadFunctionDefinition(LibraryEntry libraryEntry, out DataFunctionDefinition functionDefinition, out Exception exception)
        {
            exception = null;
            try
            {
                functionDefinition = DataFunctionDefinition.Load(libraryEntry, libraryManager, scriptTrustService);
                return true;
            }
            catch (LibraryException x)
            {
                exception = x;
                functionDefinition = null;
                return false;
            }
        }
    }
}
