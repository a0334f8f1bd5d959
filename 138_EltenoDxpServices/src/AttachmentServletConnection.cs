using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.CommunicationUtilities;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.Library;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// The connection to one server's attachment servlet, through which files are uploaded to and
	/// downloaded from the server.
	/// </summary>
	internal sealed class AttachmentServletConnection
	{
		/// <summary>
		/// Creates the connection to the attachment servlet of a server.
		/// </summary>
		/// <param name="serverInformation">The server.</param>
		internal AttachmentServletConnection(ServerInformation serverInformation)
		{
			Robustness.ValidateArgumentNotNull(nameof(serverInformation), serverInformation);

			ServerInformation = serverInformation;
		}

		/// <summary>
		/// The server the connection goes to.
		/// </summary>
		public ServerInformation ServerInformation { get; }

		/// <summary>
		/// Uploads the attachment's content to the servlet, as the current principal, and gives back
		/// the id the server stored it under (also set as the attachment's id).
		/// </summary>
		public string Upload(Attachment attachment)
		{
			Robustness.ValidateArgumentNotNull(nameof(attachment), attachment);

			var relativeUri = new Uri(LibraryService.AttachmentServletRelativeUrl, UriKind.Relative);
			using (var response = EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(relativeUri, EltenoPrincipal.Current, ServerInformation, request =>
			{
				request.Method = "POST";
				request.ContentType = string.IsNullOrEmpty(attachment.ContentType) ? "application/octet-stream" : attachment.ContentType;
				using (var body = request.GetRequestStream())
				{
					attachment.WriteData(body);
				}
			}))
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				// The servlet answers with the id of the stored attachment.
				string id = reader.ReadToEnd().Trim();
				attachment.Id = id;
				return id;
			}
		}

		/// <summary>
		/// Downloads the attachment with id <paramref name="attachmentId"/> from the servlet, as the
		/// current principal. The caller disposes the returned stream, which closes the response.
		/// </summary>
		/// <param name="attachmentId">The id of the attachment.</param>
		/// <param name="contentHashes">When not null, filled with the content hashes the response
		/// announces (Digest and Content-MD5 headers), keyed by algorithm name.</param>
		/// <param name="headers">The headers of the response.</param>
		/// <param name="retry">Whether a failed request is retried.</param>
		public Stream DownloadData(string attachmentId, Dictionary<string, byte[]> contentHashes, out WebHeaderCollection headers, bool retry)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(attachmentId), attachmentId);

			var relativeUri = new Uri(LibraryService.AttachmentServletRelativeUrl + "?id=" + Uri.EscapeDataString(attachmentId), UriKind.Relative);
			var response = EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(relativeUri, EltenoPrincipal.Current, ServerInformation,
				request => request.Method = "GET", retry ? null : RetryOptions.NoRetry);
			headers = response.Headers;
			if (contentHashes != null && new EltenoHeaderCollection(response.Headers).TryGetResponseContentHashes(out var hashes))
			{
				foreach (var hash in hashes)
				{
					contentHashes[hash.Key] = hash.Value;
				}
			}
			return response.GetResponseStream();
		}
	}
}
