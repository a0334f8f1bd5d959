using System;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
    /// <summary>
    /// Names the folder that was added while a <see cref="LibraryFolderTreeDialog"/> was open.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FolderAddedEventArgs : EventArgs
    {
        public FolderAddedEventArgs(LibraryEntry addedFolder)
        {
            AddedFolder = addedFolder;
        }

        /// <summary>
        /// The new folder; its ParentId names the folder whose listing changed.
        /// </summary>
        public LibraryEntry AddedFolder { get; }
    }
}
