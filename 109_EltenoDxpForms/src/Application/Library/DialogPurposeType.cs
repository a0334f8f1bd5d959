using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
    /// <summary>
    /// What a <see cref="LibraryFolderTreeDialog"/> picks a folder for; sets the dialog's title.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal enum DialogPurposeType
    {
        /// <summary>The folder to move the selected items into.</summary>
        MoveItem,

        /// <summary>The folder to copy the selected items into.</summary>
        CopyItem,

        /// <summary>The folder to import items into.</summary>
        ImportExportItems
    }
}
