using System.Collections.Generic;

namespace Elteno.Dxp.Web.Webdav.Client
{
    /// <summary>
    ///     Represents a Webdav folder.
    /// </summary>
    /// <remarks>
    ///     This is a non-public API where interfaces and methods are subject to change.
    /// </remarks>
    public interface IDavFolder : IDavResource
    {
        /// <summary>
        ///     Gets the collection of folders of the folder.
        /// </summary>
        IEnumerable<IDavFolder> Folders { get; }

        /// <summary>
        ///     Gets a value indicating whether the folder exists.
        /// </summary>
        bool IsNonExisting { get; }

        /// <summary>
        ///     Gets the collection of item (non-folder) resources of the folder.
        /// </summary>
        IEnumerable<IDavItem> Items { get; }

        /// <summary>
        ///     Gets the parent resource of the folder.
        /// </summary>
        IDavFolder Parent { get; }
    }
}
