/*
 * Wraps the library SOAP service and the attachment servlet in one client. Most library operations
 * come both as a direct call and as a Begin/End pair: the Begin call returns a job id string,
 * which JobStatus, CancelJob and the matching End call take. Lookups, listings, searches and loads
 * run through InvokeServiceWithRetry, while saves, deletes, moves, copies, favourite changes and
 * every Begin/End call use InvokeService. Attachment content skips SOAP and travels over HTTP to
 * AttachmentServletRelativeUrl, authenticated with the principal kept at construction.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.WCF;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services.Library
{
	/// <summary>
	/// Client of the server's library service (reading, saving, listing, searching, copying, moving
	/// and deleting library items) and of its attachment servlet (uploading and downloading item content).
	/// </summary>
	internal class LibraryService : EltenoWcfClient<LibraryServiceClient, ZalviniaSoapServices.LibraryService>, ILibraryService
	{
		/// <summary>
		/// The path of the attachment servlet, relative to the server's address.
		/// </summary>
		internal const string AttachmentServletRelativeUrl = "/elteno/AttachmentServlet";

		/// <summary>
		/// Kept for the HTTP requests to the attachment servlet, which do not go through the WCF
		/// base class.
		/// </summary>
		private readonly EltenoPrincipal principal;

		[DoNotUseOutsideAssembly]
		internal LibraryService(EltenoPrincipal principal)
			: base(principal, "LibraryService", (binding, address) => new LibraryServiceClient(binding, address), -1, true)
		{
			this.principal = principal;
		}

		protected override Exception CreateCustomException(Exception exception)
		{
			// This service's faults are mapped through LibraryServiceException, not the
			// information-model exception.
			return LibraryServiceException.CreateCustomException(exception);
		}

		#region ILibraryService members

		public VisibleTypesKeyValuePair[] LoadVisibleTypes(string[] purposes)
		{
			return InvokeServiceWithRetry(() => Service.loadVisibleTypes(purposes));
		}

		public LibraryItem Save(LibraryItem item, string attachmentId, Fields[] fields)
		{
			return InvokeService(() => Service.saveItem(item, attachmentId, fields));
		}

		/// <summary>
		/// Starts the save as a server job and returns the job's id; EndSave takes that id and
		/// returns the saved item.
		/// </summary>
		public string BeginSave(LibraryItem item, string attachmentId, Fields[] fields)
		{
			return InvokeService(() => Service.beginSaveItem(item, attachmentId, fields));
		}

		public LibraryItem EndSave(string jobId)
		{
			return InvokeService(() => Service.endSaveItem(jobId));
		}

		public string JobStatus(string jobId)
		{
			// Status polling goes through the retry wrapper, while CancelJob below does not.
			return InvokeServiceWithRetry(() => Service.jobStatus(jobId));
		}

		public bool CancelJob(string jobId)
		{
			return InvokeService(() => Service.cancelJob(jobId));
		}

		public LibraryItem[] ListSubItems(string parentId, ItemType[] types, Fields[] fields)
		{
			return InvokeServiceWithRetry(() => Service.listChildren(parentId, types, fields));
		}

		public DependentItemsKeyValuePair[] ListDependentItems(string[] items, ItemType[] types, Fields[] fields)
		{
			return InvokeServiceWithRetry(() => Service.listDependentItems(items, types, fields));
		}

		public GuidDateKeyValuePair[] LoadModified(string[] items)
		{
			return InvokeServiceWithRetry(() => Service.loadModified(items));
		}

		public StringKeyValuePair[] ListRemappedDependencies(string item)
		{
			return InvokeServiceWithRetry(() => Service.listRemappedDependencies(item));
		}

		public LibraryItem[] SafeLoadItems(string[] ids, Fields[] fields)
		{
			return InvokeServiceWithRetry(() => Service.loadItems(ids, fields));
		}

		public string BeginSafeLoadItems(string[] ids, Fields[] fields)
		{
			return InvokeService(() => Service.beginLoadItems(ids, fields));
		}

		public LibraryItem[] EndSafeLoadItems(string jobId)
		{
			return InvokeService(() => Service.endLoadItems(jobId));
		}

		public string LoadAttachment(string id)
		{
			return InvokeServiceWithRetry(() => Service.loadContent(id));
		}

		public string BeginLoadAttachment(string id)
		{
			return InvokeService(() => Service.beginLoadContent(id));
		}

		public string EndLoadAttachment(string jobId)
		{
			return InvokeService(() => Service.endLoadContent(jobId));
		}

		public ItemType[] LoadTypes(string[] labels)
		{
			return InvokeServiceWithRetry(() => Service.loadTypes(labels));
		}

		public string SafePathToId(string path, ItemType type)
		{
			return InvokeServiceWithRetry(() => Service.pathToGuid(path, type));
		}

		public string SafeIdToPath(string id)
		{
			return InvokeServiceWithRetry(() => Service.guidToPath(id));
		}

		public LibraryItem[] Search(SearchParameters searchParams, Fields[] fields)
		{
			return InvokeServiceWithRetry(() => Service.search(searchParams, fields));
		}

		public string BeginSearch(SearchParameters searchParams, Fields[] fields)
		{
			return InvokeService(() => Service.beginSearch(searchParams, fields));
		}

		public LibraryItem[] EndSearch(string jobId)
		{
			return InvokeService(() => Service.endSearch(jobId));
		}

		public void Delete(string[] ids)
		{
			InvokeService(() => Service.deleteItems(ids));
		}

		public string BeginDelete(string[] ids)
		{
			return InvokeService(() => Service.beginDeleteItems(ids));
		}

		public void EndDelete(string jobId)
		{
			InvokeService(() => Service.endDeleteItems(jobId));
		}

		public bool TryDelete(string[] ids)
		{
			return InvokeService(() => Service.tryDeleteItems(ids));
		}

		public string BeginTryDelete(string[] ids)
		{
			return InvokeService(() => Service.beginTryDeleteItems(ids));
		}

		public bool EndTryDelete(string jobId)
		{
			return InvokeService(() => Service.endTryDeleteItems(jobId));
		}

		public LibraryItem[] Move(string[] itemIds, string destinationId, ConflictResolution conflictResolution, Fields[] fields)
		{
			return InvokeService(() => Service.moveItems(itemIds, destinationId, conflictResolution, fields));
		}

		public string BeginMove(string[] itemIds, string destinationId, ConflictResolution conflictResolution, Fields[] fields)
		{
			return InvokeService(() => Service.beginMoveItems(itemIds, destinationId, conflictResolution, fields));
		}

		public LibraryItem[] EndMove(string jobId)
		{
			return InvokeService(() => Service.endMoveItems(jobId));
		}

		public LibraryItem[] Copy(string[] itemIds, string destinationId, ConflictResolution conflictResolution, Fields[] fields)
		{
			return InvokeService(() => Service.copyItems(itemIds, destinationId, conflictResolution, fields));
		}

		public string BeginCopy(string[] itemIds, string destinationId, ConflictResolution conflictResolution, Fields[] fields)
		{
			return InvokeService(() => Service.beginCopyItems(itemIds, destinationId, conflictResolution, fields));
		}

		public LibraryItem[] EndCopy(string jobId)
		{
			return InvokeService(() => Service.endCopyItems(jobId));
		}

		public LibraryItem[] ListFavoritedItems(Fields[] fields)
		{
			return InvokeServiceWithRetry(() => Service.listFavorites(fields));
		}

		public LibraryItem SetFavoritedItem(string itemId, bool isFavorite)
		{
			return InvokeService(() => Service.setLibraryFavorite(itemId, isFavorite));
		}

		public string DownloadAttachment(string attachmentId, string fileSuffix, Func<Stream, Stream> streamMediator)
		{
			// A null or empty id is rejected before any request is made.
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(attachmentId), attachmentId);

			// The id is escaped so that characters such as & or spaces cannot break the query
			// string.
			var relativeUri = new Uri(AttachmentServletRelativeUrl + "?id=" + Uri.EscapeDataString(attachmentId), UriKind.Relative);
			// ExecuteRequestOnAnyEltenoServerWithRetry runs the GET with the server information
			// from Servers; the response and its stream are disposed when the method returns.
			using (var response = EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(relativeUri, principal, Servers.GetAnyServerInformation(), request => request.Method = "GET"))
			using (var responseStream = response.GetResponseStream())
			{
				// The mediator may replace the stream, or give none when the content is not wanted.
				Stream content = streamMediator == null ? responseStream : streamMediator(responseStream);
				// No temporary file is created in that case, and the caller gets null.
				if (content == null)
				{
					return null;
				}

				// Suffix examples: "csv" becomes ".csv", ".csv" stays as it is, and null or empty
				// gives ".tmp".
				string suffix = string.IsNullOrEmpty(fileSuffix) ? ".tmp" : (fileSuffix.StartsWith(".", StringComparison.Ordinal) ? fileSuffix : "." + fileSuffix);
				// The "N" format gives 32 hex digits without hyphens, so each download gets a
				// fresh name in the temp folder; the file stays there for the caller.
				string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + suffix);
				using (var file = File.Create(path))
				{
					content.CopyTo(file);
				}
				return path;
			}
		}

		public string UploadAttachment(string filePath)
		{
			// The path is checked here because the file is only opened later, inside the request
			// setup.
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(filePath), filePath);

			return UploadAttachment(stream =>
			{
				// The file is read only while the request body is being written, and is closed
				// right after.
				using (var file = File.OpenRead(filePath))
				{
					file.CopyTo(stream);
				}
			});
		}

		public string UploadAttachment(Action<Stream> streamWriter)
		{
			Robustness.ValidateArgumentNotNull(nameof(streamWriter), streamWriter);

			// There is no query string, because the servlet's reply supplies the id.
			var relativeUri = new Uri(AttachmentServletRelativeUrl, UriKind.Relative);
			using (var response = EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(relativeUri, principal, Servers.GetAnyServerInformation(), request =>
			{
				request.Method = "POST";
				// The body is sent as raw bytes, exactly as streamWriter writes them.
				request.ContentType = "application/octet-stream";
				// The body stream is closed as soon as streamWriter returns, still inside the
				// setup callback.
				using (var body = request.GetRequestStream())
				{
					streamWriter(body);
				}
			}))
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				// The servlet answers with the id of the stored attachment.
				return reader.ReadToEnd().Trim();
			}
		}

		#endregion
	}
}
