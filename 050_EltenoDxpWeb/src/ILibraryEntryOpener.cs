/*
 * Opens a library entry and reports, as an immutable set, which library item types it supports.
 */
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;

namespace Elteno.Dxp.Web
{
    internal interface ILibraryEntryOpener
    {
        void OpenLibraryEntry(LibraryEntry libraryEntry);
        ImmutableSet<InternalLibraryItemType> SupportedLibraryItemTypes { get; }
    }
}
