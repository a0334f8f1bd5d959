/*
 * Wraps the library access-control SOAP endpoint. Permissions on an item can be cleared, read as
 * effective entries, or replaced by a given array of access control entries. Each method sends one
 * call on the generated client through an invoke helper of the base class.
 */
using System;
using System.ServiceModel.Channels;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.WCF;

namespace Elteno.Dxp.Services.Library
{
	internal class LibraryAccessControlService : EltenoWcfClient<LibraryAccessControlServiceClient, ZalviniaSoapServices.LibraryAccessControlService>, ILibraryAccessControlService
	{
		[DoNotUseOutsideAssembly]
		internal LibraryAccessControlService(EltenoPrincipal principal)
			: base(principal, "LibraryAccessControlService", (binding, address) => new LibraryAccessControlServiceClient(binding, address), -1, true)
		{
		}

		protected override Exception CreateCustomException(Exception exception)
		{
			return LibraryServiceException.CreateCustomException(exception);
		}

		#region ILibraryAccessControlService members

		public void ClearAllPermissions(string item, bool recursive)
		{
			InvokeServiceWithRetry(() => Service.clearAllPermissions(item, recursive));
		}

		public AccessControlEntry[] GetEffectivePermissions(string item)
		{
			return InvokeServiceWithRetry(() => Service.getEffectivePermissions(item));
		}

		public void SetPermissions(string item, AccessControlEntry[] aces)
		{
			// Unlike the other two operations, this write goes through InvokeService rather than
			// InvokeServiceWithRetry.
			InvokeService(() => Service.setPermissions(item, aces));
		}

		#endregion
	}
}
