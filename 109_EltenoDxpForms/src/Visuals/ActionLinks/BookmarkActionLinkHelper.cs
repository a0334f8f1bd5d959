using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using ApplyBookmarkDocumentOperation = Elteno.Dxp.Application.AnalyticItems.ApplyBookmarkDocumentOperation;
using Bookmark = Elteno.Dxp.Application.AnalyticItems.Bookmark;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	/// <summary>
	/// Definition file for BookmarkActionLinkHelper. 
	/// </summary>
	/// <seealso cref="BookmarkActionLinkHelper"/>
	[DoNotUseOutsideAssembly]
	internal static class BookmarkActionLinkHelper
	{
		/// <summary>
		/// Creates and returns a document operation from tag.
		/// </summary>
		/// <param name="tag">The tag.</param>
		/// <returns></returns>
		public static DocumentOperation CreateDocumentOperationFromTag(object tag)
		{
			// A tag that is not a Tag makes this cast throw, and a null tag fails on the next
			// line, so check IsBookmarkTag first.
			Tag actionLinkTag = (Tag)tag;
			return new ApplyBookmarkDocumentOperation(actionLinkTag.Bookmark, actionLinkTag.Components);
		}

		/// <summary>
		/// Determines whether [is bookmark tag] [the specified tag].
		/// </summary>
		/// <param name="tag">The tag.</param>
		public static bool IsBookmarkTag(object tag)
		{
			// Tag is private, so this is true only for node tags created by PopulateBookmarkNode.
			if (tag is Tag)
				return true;
			return false;
		}

		/// <summary>
		/// Populates the bookmark node.
		/// </summary>
		/// <param name="bookmarkManager">The bookmark manager.</param>
		/// <param name="baseNode">The base node.</param>
		/// <param name="imageList">The image list.</param>
		public static void PopulateBookmarkNode(BookmarkManager bookmarkManager, TreeNode baseNode, ImageList imageList)
		{
			// A new GUID on every call means the root icon is always added, so repeated calls keep
			// growing the image list.
			string key = Guid.NewGuid().ToString();
			AddImage(imageList, key, Resources.Bookmark);

			baseNode.ImageKey = key;
			baseNode.SelectedImageKey = key;

			// Component icons are keyed by component.ToString() and shared by all bookmarks. The
			// component child nodes below refer to these keys.
			BookmarkManager.ForEachBookmarkComponentInOfficialOrder(component =>
			{
				Image image = component.GetIcon() ?? Resources.NoIcon;
				AddImage(imageList, component.ToString(), image);
			});

			// Each call uses just two keys, one for public and one for private bookmarks. AddImage
			// keeps only the first icon stored under a key, so later bookmarks' GetIcon results
			// are ignored.
			string keyPrivateBookmark = Guid.NewGuid().ToString();
			string keyPublicBookmark = Guid.NewGuid().ToString();
			foreach (Bookmark bookmark in bookmarkManager.GetBookmarks())
			{
				// Bookmark visibility
				string bookmarkKey = bookmark.IsPublic ? keyPublicBookmark : keyPrivateBookmark;
				AddImage(imageList, bookmarkKey, bookmark.GetIcon());

				TreeNode bookmarkNode = baseNode.Nodes.Add(bookmark.Name);
				bookmarkNode.ImageKey = bookmarkKey;
				bookmarkNode.SelectedImageKey = bookmarkKey;
				// The bookmark node applies all components, while each child node below carries a
				// single component.
				bookmarkNode.Tag = new Tag(bookmark, BookmarkComponentFlags.All);

				var closureBookmark = bookmark;
				BookmarkManager.ForEachBookmarkComponentInOfficialOrder(component =>
				{
					TreeNode componentNode = bookmarkNode.Nodes.Add(BookmarkManager.GetDisplayName(component, true));
					componentNode.ImageKey = component.ToString();
					componentNode.SelectedImageKey = component.ToString();
					componentNode.Tag = new Tag(closureBookmark, component);
				});
			}
		}

		/// <summary>
		/// Adds the specified image to the given list. If an image with the specified key already exists, the
		/// supplied image is not added.
		/// </summary>
		/// <param name="list">The list of images to which the supplied image should be added if a 
		/// corresponding image with the specified key doesn't already exist.</param>
		/// <param name="key">The key to check for existence.</param>
		/// <param name="image">The image to add to the image list.</param>
		private static void AddImage(ImageList list, string key, Image image)
		{
			// The first image added under a key wins, and later images under the same key are
			// silently dropped.
			if (list.Images.ContainsKey(key))
			{
				return;
			}

			list.Images.Add(key, image);
		}

		/// <summary>
		/// This type is immutable after construction. Being private, it also stops other code from
		/// producing tags that IsBookmarkTag would accept.
		/// </summary>
		private class Tag
		{
			public Tag(Bookmark bookmark, BookmarkComponentFlags components)
			{
				Bookmark = bookmark;
				Components = components;
			}

			public Bookmark Bookmark
			{
				get;
				private set;
			}

			public BookmarkComponentFlags Components
			{
				get;
				private set;
			}
		}
	}
}
