/*
 * Handles three page-bus topics published by the comments web view (open a drop-down menu for a
 * comment's bookmark, delete a comment, show an error dialog) and passes every other topic to the
 * base controller. The drop-down menu is rebuilt on each request inside one ContextMenuStrip that
 * the controller creates lazily, reuses and disposes. Copy-link entries are enabled according to
 * which links the bookmark manager can produce when the menu opens. Each entry resolves its link
 * again when clicked, so nothing is copied if that link can no longer be produced.
 */
using System;
using System.Windows.Forms;

using Resources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.WebView
{
	using Bookmark = global::Elteno.Dxp.Application.AnalyticItems.Bookmark;
	using System.Drawing;
	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.AnalyticItems;
	using Elteno.Dxp.Application.WebView;
	using Elteno.Dxp.Forms.Framework.Utilities;
	using Elteno.Dxp.Framework.Library;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Web.Forms.Application;

	internal sealed class CommentsWebViewController : WebViewController
	{
		/// <summary>
		/// Created on the first drop-down request, cleared and refilled on later ones, and released
		/// in Dispose.
		/// </summary>
		private ContextMenuStrip contextMenu;

		public CommentsWebViewController(CommentsWebView view) : base(view)
		{
		}

		public Document Model { get { return View.Model; } }

		/// <summary>
		/// Hides the base View; the as cast yields null if the base view is not a CommentsWebView.
		/// </summary>
		public new CommentsWebView View { get { return base.View as CommentsWebView; } }

		protected override void Dispose(bool disposing)
		{
			if (disposing && contextMenu != null)
			{
				contextMenu.Dispose();
				contextMenu = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Returning true marks the topic as handled; any unrecognized subject falls through to the
		/// base handler.
		/// </summary>
		protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
		{
			switch(topic.Subject)
			{
				case "elteno.visuals.comments.showDropDownMenu":
					ShowDropDownMenu(message);
					return true;
				case "elteno.visuals.comments.deleteComment":
					DeleteComment(message);
					return true;
				case "elteno.visuals.comments.showErrorDialog":
					ShowErrorDialog(message);
					return true;
			}

			return base.HandleTopicPublished(topic, message);
		}

		private void ShowErrorDialog(JsonBundle message)
		{
			// Both values default to null when the key is absent from the message.
			var title = message.GetString("title", null);
			var messageText = message.GetString("message", null);

			Framework.Utilities.MessageBoxUtilities.ShowLocalized(this.Host, title, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, MessageBoxIcon.Exclamation, messageText);
		}

		private void DeleteComment(JsonBundle message)
		{
			Guid bookmarkId;
			// A message without a readable bookmarkId is ignored with no error shown.
			if (!message.TryGetGuid("bookmarkId", out bookmarkId))
			{
				return;
			}

			View.DeleteComment(bookmarkId);
		}

		private void ShowDropDownMenu(JsonBundle message)
		{
			Bookmark bookmark;

			var location = message.GetBundle("location");
			// Coordinates are read relative to Host, default to 0 when a key is missing, and are
			// converted to screen coordinates only when the menu is shown.
			var point = new Point(location.GetInt("left", 0), location.GetInt("top", 0));

			Guid bookmarkId;
			if (!message.TryGetGuid("bookmarkId", out bookmarkId))
			{
				return;
			}

			var manager = Model.GetService<BookmarkManager>();
			var isBookmarkFound = manager.TryGetBookmark(bookmarkId, out bookmark);

			MelbeNoLink eltenoLink;
			// If the lookup fails or the bookmark has no components, all three link flags stay
			// false and the whole copy submenu is greyed out.
			var bookmarkFlagged = isBookmarkFound && bookmark.Components != BookmarkComponentFlags.None;
			var isDirectUrlAvailable = false;
			var isEmbeddableUrlAvailable = false;
			var isOpenUrlAvailable = false;
			// Getting a link at all enables the direct URL, while the web player and redirect
			// entries also need their URL to be non-null.
			if (bookmarkFlagged && manager.TryGetMelbeNoLink(bookmark, out eltenoLink))
			{
				isDirectUrlAvailable = true;
				isEmbeddableUrlAvailable = eltenoLink.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.WebPlayer) != null;
				isOpenUrlAvailable = eltenoLink.GetRedirectUrl(MelbeNoLink.PreferredOutput.WebPlayer) != null;
			}

			var menu = contextMenu ?? (contextMenu = new ContextMenuStrip());
			menu.Items.Clear();

			var copyUrl = new ToolStripMenuItem(Resources.CommentsCopyUrl);
			var directUrl = new ToolStripMenuItem(Resources.BookmarkDropDownMenu_DirectMelbeNoURL);
			directUrl.Click += (s, a) => {
				// The bookmark and link variables are captured by the closure, so the link is
				// resolved again at click time and the click returns quietly if it can no longer
				// be produced.
				if(!manager.TryGetMelbeNoLink(bookmark, out eltenoLink))
				{
					return;
				}

				ClipboardHelper.TrySetText(eltenoLink.GetUri(MelbeNoLink.PreferredOutput.WebLink).AbsoluteUri, true);
			};
			directUrl.Enabled = isDirectUrlAvailable;
			directUrl.ToolTipText = Resources.CommentsWebViewController_ShowContextMenu_OpenInInstalledClientTooltip;

			var embeddableUrl = new ToolStripMenuItem(Resources.BookmarkDropDownMenu_WebPlayerURL);
			embeddableUrl.Click += (s, a) => {
				if(!manager.TryGetMelbeNoLink(bookmark, out eltenoLink))
				{
					return;
				}

				var url = eltenoLink.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.WebPlayer);
				if(url == null)
				{
					return;
				}

				ClipboardHelper.TrySetText(url.AbsoluteUri, true);
			};
			embeddableUrl.Enabled = isEmbeddableUrlAvailable;
			embeddableUrl.ToolTipText = Resources.CommentsWebViewController_ShowContextMenu_OpenInWebClientTooltip;

			var openUrl = new ToolStripMenuItem(Resources.BookmarkDropDownMenu_RedirectPageForUnknownClients);
			openUrl.Click += (s, a) => {
				if(!manager.TryGetMelbeNoLink(bookmark, out eltenoLink))
				{
					return;
				}

				var url = eltenoLink.GetRedirectUrl(MelbeNoLink.PreferredOutput.WebPlayer);
				if(url == null)
				{
					return;
				}

				ClipboardHelper.TrySetText(url.AbsoluteUri, true);
			};
			openUrl.Enabled = isOpenUrlAvailable;
			openUrl.ToolTipText = Resources.CommentsWebViewController_ShowContextMenu_LetUserChooseClientTooltip;

			copyUrl.DropDownItems.AddRange(new ToolStripItem[] { embeddableUrl, directUrl, openUrl });
			// The parent entry is enabled whenever at least one of its three child entries is.
			copyUrl.Enabled = isOpenUrlAvailable || isEmbeddableUrlAvailable || isDirectUrlAvailable;
			menu.Items.Add(copyUrl);

			var deleteItem = new ToolStripMenuItem(Resources.CommentsDelete);
			deleteItem.Click += (s, a) => {
				View.InitiateDelete();
			};
			// Short-circuit evaluation means the author or administrator check runs only when the
			// bookmark was found.
			deleteItem.Enabled = isBookmarkFound && manager.IsCurrentUserAuthorOrAdministrator(bookmark);
			menu.Items.Add(deleteItem);

			if (menu.Items.Count > 0)
			{
				menu.Show(this.Host.PointToScreen(point));
			}
		}
	}
}
