using System;
using Elteno.Dxp.Framework.Library;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Both Try methods report failure through a bool with the exception passed out, so callers
    /// must check the exception themselves.
    /// </summary>
    internal interface ILibraryFunctionDefinitions
    {
        /// <summary>
        /// Gets a value indicating whether or not a connection to the library is currently available.
        /// </summary>
        bool IsOnline { get; }

        /// <summary>
        /// The entry is looked up by both id and path.
        /// </summary>
        bool TryLoadEntry(Guid libraryId, string libraryPath, out LibraryEntry libraryEntry, out Exception exception);

        /// <summary>
        /// Second step after TryLoadEntry: turns a loaded entry into a definition.
        /// </summary>
        bool TryLoadFunctionDefinition(LibraryEntry libraryEntry, out DataFunctionDefinition functionDefinition, out Exception exception);
    }
}
