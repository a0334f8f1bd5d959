using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Library;
using ServerPermission = Elteno.Dxp.Services.ZalviniaSoapServices.Permission;
using ServerAccessControlEntry = Elteno.Dxp.Services.ZalviniaSoapServices.AccessControlEntry;
using EltenoPrincipal = Elteno.Dxp.Services.EltenoPrincipal;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// Reads and changes the access rules of library items through the server's library access
	/// control service, acting as the current principal.
	/// </summary>
	internal sealed class LibraryAccessControlManager : ILibraryAccessControlManager
	{
		/// <summary>
		/// The service is looked up from the current principal on every call; the lookup throws if there is none.
		/// </summary>
		private static ILibraryAccessControlService Service
		{
			get { return EltenoPrincipal.CurrentNotNull.GetWebService<LibraryAccessControlService>(); }
		}

		/// <summary>
		/// Removes every rule set on <paramref name="item"/> (and below it, if <paramref name="recursive"/>).
		/// </summary>
		public void ClearAllPermissions(Guid item, bool recursive)
		{
			try
			{
				Service.ClearAllPermissions(GuidConverter.Convert(item), recursive);
			}
			catch (LibraryServiceException e)
			{
				throw new LibraryException(e);
			}
		}

		/// <summary>
		/// Gets the rules that apply to <paramref name="item"/>, set on it or inherited.
		/// </summary>
		public List<AccessControlEntry> GetEffectivePermissions(Guid item)
		{
			try
			{
				var entries = Service.GetEffectivePermissions(GuidConverter.Convert(item));
				return entries == null ? new List<AccessControlEntry>() : entries.Select(entry => new AccessControlEntry(entry)).ToList();
			}
			catch (LibraryServiceException e)
			{
				throw new LibraryException(e);
			}
		}

		/// <summary>
		/// Sets the rules of <paramref name="item"/>.
		/// </summary>
		public void SetPermissions(Guid item, List<AccessControlEntry> accessControlEntries)
		{
			var entries = (accessControlEntries ?? new List<AccessControlEntry>()).Select(entry => new ServerAccessControlEntry
			{
				item = GuidConverter.Convert(entry.Item),
				inheritedFrom = entry.InheritedFrom == Guid.Empty ? null : GuidConverter.Convert(entry.InheritedFrom),
				permissions = Convert(entry.Permissions),
				principal = entry.Principal
			}).ToArray();
			try
			{
				Service.SetPermissions(GuidConverter.Convert(item), entries);
			}
			catch (LibraryServiceException e)
			{
				throw new LibraryException(e);
			}
		}

		/// <summary>
		/// Converts the server's permission list to flags; null gives <see cref="Permissions.None"/>.
		/// </summary>
		internal static Permissions Convert(ServerPermission[] permissions)
		{
			var result = Permissions.None;
			if (permissions == null)
			{
				return result;
			}
			foreach (var permission in permissions)
			{
				switch (permission)
				{
					case ServerPermission.Read:
						result |= Permissions.Read;
						break;
					case ServerPermission.Write:
						result |= Permissions.Write;
						break;
					case ServerPermission.Owner:
						result |= Permissions.Owner;
						break;
					case ServerPermission.Execute:
						result |= Permissions.Execute;
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// Converts permission flags to the server's permission list.
		/// </summary>
		internal static ServerPermission[] Convert(Permissions permissions)
		{
			var result = new List<ServerPermission>();
			if ((permissions & Permissions.Read) != 0)
				result.Add(ServerPermission.Read);
			if ((permissions & Permissions.Write) != 0)
				result.Add(ServerPermission.Write);
			if ((permissions & Permissions.Owner) != 0)
				result.Add(ServerPermission.Owner);
			if ((permissions & Permissions.Execute) != 0)
				result.Add(ServerPermission.Execute);
			return result.ToArray();
		}
	}
}
