/*
 * Mod library access: an online flag, a search over entries, and try-style loaders that report
 * success as a bool and results through out parameters.
 */
namespace Elteno.Dxp.Application.Mods
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Framework.Library;
    using Elteno.Dxp.Application.WebView;

    interface ILibraryMods
    {
        bool IsOnline { get; }

        IEnumerable<LibraryEntry> Search();

        bool TryGetSvgIcon(Guid libraryEntryId, out SvgReadResult readResult);

        bool TryLoadModDefinition(Guid libraryEntryId, out ModDefinition.ReadResult modReadResult, out ModOrigin modOrigin, out Exception exception);
        /// <summary>
        /// Takes both an entry id and a path, and reports the id actually used through
        /// actualLibraryEntryId.
        /// </summary>
        bool TryLoadModMetadata(Guid libraryEntryId, string libraryEntryPath, out ModMetadata modMetadata, out Guid actualLibraryEntryId, out Exception exception);
    }
}
