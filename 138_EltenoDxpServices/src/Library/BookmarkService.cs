/*
 * Exposes bookmark operations for an analysis. Each call is forwarded to a generated SOAP client
 * held by the EltenoWcfClient base, and the constructor builds that client from a binding and an
 * address. Update goes through InvokeService, while clearing, update checks and item loading go
 * through InvokeServiceWithRetry. Failures are converted by LibraryServiceException.
 */
using System;
using System.ServiceModel.Channels;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.WCF;

namespace Elteno.Dxp.Services.Library
{
	internal class BookmarkService : EltenoWcfClient<BookmarkServiceClient, ZalviniaSoapServices.BookmarkService>, IWebService
	{
		[DoNotUseOutsideAssembly]
		internal BookmarkService(EltenoPrincipal principal)
			: base(principal, "BookmarkService", (binding, address) => new BookmarkServiceClient(binding, address), -1, true)
		{
		}

		/// <summary>
		/// Hands exception conversion to the shared library factory, as the other library clients
		/// here do, so they all raise the same exception type.
		/// </summary>
		protected override Exception CreateCustomException(Exception exception)
		{
			return LibraryServiceException.CreateCustomException(exception);
		}

		public void Update(string analysisId, LibraryItem[] newItems, LibraryItem[] updatedItems, string[] removedItems, string attachmentId)
		{
			InvokeService(() => Service.update(analysisId, newItems, updatedItems, removedItems, attachmentId));
		}

		public void ClearBookmarks(string analysisId)
		{
			InvokeServiceWithRetry(() => Service.clearBookmarks(analysisId));
		}

		public BookmarkUpdateCheckResult CheckForUpdates(string analysisId, DateTime lastCheck, bool includeAll)
		{
			return InvokeServiceWithRetry(() => Service.checkForUpdates(analysisId, lastCheck, includeAll));
		}

		public BookmarkLoadItemsResult LoadItems(string analysisId, string[] ids, bool includeRequiredItems)
		{
			return InvokeServiceWithRetry(() => Service.loadItems(analysisId, ids, includeRequiredItems));
		}
	}
}
