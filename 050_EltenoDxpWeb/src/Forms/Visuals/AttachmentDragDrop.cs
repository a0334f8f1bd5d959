/*
 * Serves two web view callbacks for dragging attachments. "CreateAttachment" registers a zip
 * attachment with the web server for a page or visual id, and the stream is built later on the
 * application thread. "InsertBookmark" downloads bookmark bytes from a loopback http address. It
 * passes them to the caller's delegate only if the node is still attached. Known callbacks return
 * true and any other identifier returns false.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services.Http;
using ApplicationDocument = Elteno.Dxp.Application.Document;
using Page = Elteno.Dxp.Application.Page;
using Visual = Elteno.Dxp.Application.Visual;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal static class AttachmentDragDrop
	{
		public delegate void InsertBookmarkBytes(byte[] bytes, JsonBundle objArgs);

		public static bool HandleAttachmentDragDropModify(DocumentNode node, string callbackIdentifier, string arguments, InsertBookmarkBytes insertBookmarkBytes)
		{
			if ("InsertBookmark".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				var objArgs = JsonBundle.Deserialize(arguments);
				var bookmarkUri = new Uri(objArgs.GetString("bookmarkUri", null));
				var action = DocumentViewAction<byte[]>.Create(bytes =>
				{
					// The download finishes later, so a node detached in the meantime gets no
					// insertion.
					if (!node.IsAttached)
					{
						return;
					}
					insertBookmarkBytes(bytes, objArgs);
				});
				// Bookmarks are dragged from a client's own web server on this machine (see CreateAttachment).
				if (bookmarkUri.Scheme == Uri.UriSchemeHttp && bookmarkUri.IsLoopback)
				{
					EltenoRequest.TryDownloadBytesAsyncWithProxyAndNoRetry(bookmarkUri, action);
				}
				// Reported as handled even when the address is not loopback http and nothing is
				// downloaded.
				return true;
			}
			else if ("CreateAttachment".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				// Guid.Parse throws FormatException if the arguments are not a well-formed id.
				var visualId = Guid.Parse(arguments);
				var thread = node.Context.GetService<ApplicationThread>();
				var webServer = node.Context.GetService<WebServer>();
				var document = node.Context.GetService<ApplicationDocument>();
				// The stream factory runs only when the attachment is requested. Success means the
				// server returned a non-null attachment.
				return webServer.CreateAttachment(visualId, DocumentViewFunc<System.IO.Stream>.Create(() => GetBookmarkStream(visualId, thread, document)), "application/zip", 60 * 1000) !=
					   null;
			}
			return false;
		}

		private static System.IO.Stream GetBookmarkStream(Guid visualOrPageId, ApplicationThread applicationThread, ApplicationDocument document)
		{
			System.IO.Stream result = null;
			// Within each page, a page id match is checked first, then visuals, then panels. The
			// first match wins, and result stays null if nothing matches.
			applicationThread.Invoke(new ApplicationInvocation(() =>
			{
				foreach (var page in document.Pages)
				{
					if (page.DocumentNodeId.Equals(visualOrPageId))
					{
						result = page.CopyBookmarkStream();
						return;
					}
					foreach (var visual in page.Visuals.Where(visual => visual.DocumentNodeId.Equals(visualOrPageId)))
					{
						result = visual.CopyBookmarkStream();
						return;
					}
					foreach (var panel in page.VisualPanels.Where(panel => panel.DocumentNodeId.Equals(visualOrPageId)))
					{
						Visual visual = panel.Visual;
						// A panel without a visual is skipped and the search continues.
						if (null != visual)
						{
							result = visual.CopyBookmarkStream();
							return;
						}
					}
				}
			}));
			return result;
		}
	}
}
