/*
 * Access control by item id: clear permissions, optionally recursively, read effective
 * permissions, or set a list of entries.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Elteno.Dxp.Framework.Library
{
    interface ILibraryAccessControlManager
	{
		void ClearAllPermissions(Guid item, bool recursive);
		List<AccessControlEntry> GetEffectivePermissions(Guid item);
		void SetPermissions(Guid item, List<AccessControlEntry> accessControlEntries);
	}
}
