using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.WCF;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services.Library
{
	/// <summary>
	/// Client for the library views of the cloud service: the account menu, the sidebar categories
	/// and the items shared with and by the user.
	/// </summary>
	internal class TcsLibraryService : EltenoWcfClient<TcsLibraryServiceClient, ZalviniaSoapServices.TcsLibraryService>, ITcsLibraryService
	{
		[DoNotUseOutsideAssembly]
		internal TcsLibraryService(EltenoPrincipal principal)
			: base(principal, "TcsLibraryService", (binding, address) => new TcsLibraryServiceClient(binding, address), -1, true)
		{
		}

		protected override Exception CreateCustomException(Exception exception)
		{
			return LibraryServiceException.CreateCustomException(exception);
		}

		#region ITcsLibraryService members

		public menuItemDTO[] getAccountItems()
		{
			return InvokeServiceWithRetry(() => Service.getAccountItems());
		}

		public librarySidebarCategory[] getItems()
		{
			return InvokeServiceWithRetry(() => Service.getItems());
		}

		public LibraryItem[] sharedWithMe(Fields[] fields)
		{
			return InvokeServiceWithRetry(() => Service.sharedWithMe(fields));
		}

		public LibraryItem[] sharedByMe(Fields[] fields)
		{
			return InvokeServiceWithRetry(() => Service.sharedByMe(fields));
		}

		#endregion
	}
}
