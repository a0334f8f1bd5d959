/*
 * Read-only analysis file details: id, name, library entry, path, modification time and user, and
 * last update time.
 */
using System;
using Elteno.Dxp.Framework.Library;

namespace Elteno.Dxp.Web
{
    internal interface IAnalysisFileInfo
    {
        Guid FileId { get; }
        string FileName { get; }
		LibraryEntry LibraryEntry { get; }
        DateTime Modified { get; }
        string ModifiedBy { get; }
        string Path { get; }
        DateTime LastUpdateTime { get; }
    }
}
