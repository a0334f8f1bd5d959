namespace Elteno.Dxp.Services.Library
{
    using System;

    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the ZALVINIA SOAP services used to manipulate access control over items in the Elteno library.
    /// </summary>
    internal interface ILibraryAccessControlService
    {
        /// <summary>
        /// Clears all Access Control Entries for the item for the given path.
        /// </summary>
        /// <param name="item">A library item path.</param>
        /// <param name="recursive">If true and the item is a directory, all subitems (including access rights) are deleted.</param>
        void ClearAllPermissions(String item, Boolean recursive);

        /// <summary>
        /// Gets the effective access permissions for the specified item. Access rights are inherited, so the returned set reflects both access rights explicitly set on the specified item and its parent items.
        /// </summary>
        /// <param name="item">A library item path.</param>
        /// <returns>Access Control Entries specifying the effective access permissions for the item and its parents.</returns>
        AccessControlEntry[] GetEffectivePermissions(String item);

        /// <summary>
        /// Sets access permissions for the specified item.
        /// </summary>
        /// <param name="item">A library item path.</param>
        /// <param name="aces">Access control entries to be set on the item.</param>
        void SetPermissions(String item, AccessControlEntry[] aces);
    }
}
