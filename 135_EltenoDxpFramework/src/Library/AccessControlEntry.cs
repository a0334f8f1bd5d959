/*
 * Holds one immutable access-control record: a protected item, the principal it applies to, that
 * principal's permissions, and the folder the entry is inherited from. It is built either from ids
 * given directly or by converting a service-layer entry, where both GUIDs go through GuidConverter
 * and the permissions through LibraryAccessControlManager.Convert.
 */
using System;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using EltenoPrincipal = Elteno.Dxp.Services.ZalviniaSoapServices.EltenoPrincipal;

namespace Elteno.Dxp.Framework.Library
{
    internal sealed class AccessControlEntry
    {
        private readonly Guid parentFolderId;
        private readonly Guid folderItem;
        private readonly Permissions permissions;
        private readonly EltenoPrincipal principal;

        /// <summary>
        /// Passes Guid.Empty as the inheritance source, so entries made this way report Guid.Empty
        /// from InheritedFrom.
        /// </summary>
        internal AccessControlEntry(Guid item, Permissions permissions, EltenoPrincipal principal)
            : this(Guid.Empty, item, permissions, principal)
        {
        }

        internal AccessControlEntry(Guid parentFolderId, Guid folderItem, Permissions permissions, EltenoPrincipal principal)
        {
            this.parentFolderId = parentFolderId;
            this.folderItem = folderItem;
            this.permissions = permissions;
            this.principal = principal;
        }

        /// <summary>
        /// Reads entry's members directly, so a null entry throws NullReferenceException before any
        /// field is set; the principal is stored as given, without conversion.
        /// </summary>
        internal AccessControlEntry(Dxp.Services.ZalviniaSoapServices.AccessControlEntry entry)
        {
            parentFolderId = GuidConverter.Convert(entry.inheritedFrom);
            folderItem = GuidConverter.Convert(entry.item);
            permissions = LibraryAccessControlManager.Convert(entry.permissions);
            principal = entry.principal;
        }

        /// <summary>
        /// Parent folder id/inheritance information.
        /// </summary>
        internal Guid InheritedFrom { get { return parentFolderId; } }

        /// <summary>
        /// Protected item
        /// </summary>
        internal Guid Item { get { return folderItem; } }

        /// <summary>
        /// Security access
        /// </summary>
        internal Permissions Permissions { get { return permissions; } }

        /// <summary>
        /// The user or group this applies
        /// </summary>
        internal EltenoPrincipal Principal { get { return principal; } }

        /// <summary>
        /// The values are placed in the order permissions, principal, item, inherited-from, and
        /// they fill the {0} to {3} slots of the pattern.
        /// </summary>
        public override string ToString()
        {
            return Localization.FormatInvariant("{0} for {1}, id {2}, inherit {3}", permissions, Principal, Item, InheritedFrom);
        }
    }
}
