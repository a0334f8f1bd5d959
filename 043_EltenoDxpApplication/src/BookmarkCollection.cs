using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A collection of <see cref="Bookmark"/> objects.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The <see cref="BookmarkCollection"/> maintains a collection of all the <see cref="Bookmark"/> objects in an analysis.
	/// </para>
	/// </remarks>
	[Serializable, ApiVersion("2.0"), PersistenceVersion(2, 0)]
	public sealed class BookmarkCollection : DocumentNodeListBase<Bookmark>
	{
		#region "Constructors"

		[DoNotUseOutsideAssembly]
		internal BookmarkCollection() { }

		#endregion


		#region Members

		/// <summary>
		/// Contains the property names of this node.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNodeListBase<Bookmark>.PropertyNames
		{
			protected PropertyNames() { }
		}

		/// <summary>
		/// Adds a new <see cref="Bookmark"/> to the collection.
		/// This method is obsolete. Use <see cref="BookmarkManager.AddNew(string, BookmarkComponentFlags)"/> instead.
		/// </summary>
		[ApiVersion("2.0")]
		[Obsolete("Use AnalyticItems.BookmarkManager.AddNew instead.")]
		public Bookmark AddNew(string title, BookmarkComponentFlags componentFlags)
		{
			return AddNew(title, componentFlags, string.Empty);
		}

		/// <summary>
		/// Adds a new <see cref="Bookmark"/> to a folder on root level.
		/// This method is obsolete. Use <see cref="BookmarkManager.AddNew(string, BookmarkComponentFlags)"/> and <see cref="BookmarkManager.MoveToFolder"/> instead.
		/// </summary>
		[Obsolete("Use AnalyticItems.BookmarkManager.AddNew instead.")]
		[ApiVersion("2.0")]
		public Bookmark AddNew(string title, BookmarkComponentFlags componentFlags, string folderTitle)
		{
			Robustness.ValidateArgumentNotNull("title", title);
			Robustness.ValidateArgumentNotNull("folderTitle", folderTitle);

			// This assumes the collection sits below a BookmarkManager in the document tree.
			BookmarkManager bookmarkManager = Context.GetAncestor<BookmarkManager>();

			IList<BookmarkComponentFactory> factories = GetFactories(componentFlags);
			// Flags whose factories are not registered are silently skipped; only when nothing is
			// left is the call rejected.
			if (factories.Count == 0)
				throw new ArgumentException("No valid components specified.", "componentFlags");

			BookmarkFolderNode folder = null;
			// An empty folder title means the bookmark stays at root level. An existing folder
			// with the same title is reused before a new one is created.
			if (folderTitle.Length > 0)
			{
				folder = bookmarkManager.FindBookmarkFolder(folderTitle);
				if (folder == null)
					folder = bookmarkManager.CreateBookmarkFolder(folderTitle);
			}

			BookmarkMemberNode node = null;
			// Capturing and moving into the folder share one transaction, so the bookmark never
			// lands at root as a separate undo step.
			Transactions.ExecuteTransaction(delegate
                                          {
                                             node = bookmarkManager.CaptureBookmark(title, string.Empty, factories);
                                             if (folder != null)
                                                bookmarkManager.MoveToFolder(node, folder);
                                          });

			return node.BookmarkReference;
		}

		/// <summary>
		/// Removes a specific <see cref="Bookmark"/> object from the collection.
		/// </summary>
		[ApiVersion("2.0")]
		public void Remove(Bookmark bookmark)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			// Deletion goes through the manager rather than removing the item from this list
			// directly.
			Context.GetAncestor<BookmarkManager>().DeleteBookmark(bookmark);
		}

		/// <summary>
		/// Returns a bookmark based on its unique identifier, but only if such a bookmark exists in the collection.
		/// </summary>
		/// <param name="id">The unique identifier of the bookmark.</param>
		/// <param name="bookmark">The <see cref="Bookmark"/>.</param>
		/// <returns><see langword="true"/> if a <see cref="Bookmark"/> exists with the specified unique identifier, <see langword="false"/> otherwise.</returns>
		[ApiVersion("2.0")]
		public bool TryGetBookmark(Guid id, out Bookmark bookmark)
		{
			// Linear scan, and the first bookmark with a matching Id is returned.
			foreach (Bookmark b in this)
			{
				if (b.Id == id)
				{
					bookmark = b;
					return true;
				}
			}

			bookmark = null;
			return false;
		}

		/// <summary>
		/// Migrate bookmarks previously saved with Elteno 3.2 in such a way that they can be applied in Elteno 4.0 and later.
		/// </summary>
		///
		/// <remarks>
		/// <para>
		/// This method will convert all old bookmarks and add them to a new folder.  The original call-free
		/// bookmarks will be left as is.
		/// </para>
		/// </remarks>
		[ApiVersion("3.3.0")]
		public void Migrate()
		{
			Migrate(true);
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal void Migrate(bool useTransientTransaction)
		{
			// Without a registered manager service, migration does nothing and does not throw.
			AnalyticItems.BookmarkManager service = Context.GetService<AnalyticItems.BookmarkManager>();
			if (service != null)
			{
				service.ConvertOldBookmarks(useTransientTransaction);
			}
		}

		#endregion


		#region Private methods

		/// <summary>
		/// Factories are added in a fixed order (page, visual, filters, marked records), whatever
		/// the order of the flag bits.
		/// </summary>
		IList<BookmarkComponentFactory> GetFactories(BookmarkComponentFlags componentFlags)
		{
			List<BookmarkComponentFactory> factories = new List<BookmarkComponentFactory>();

			// The registry lookup result is used without a null check, so the service must be
			// registered.
			BookmarkComponentRegistry bookmarkComponentRegistry = Context.GetService<BookmarkComponentRegistry>();
			if ((componentFlags & BookmarkComponentFlags.ActivePage) != 0)
			{
				BookmarkComponentFactory componentFactory = bookmarkComponentRegistry.FindFactory<ActivePageBookmarkComponentFactory>();
				if (componentFactory != null)
					factories.Add(componentFactory);
			}
			if ((componentFlags & BookmarkComponentFlags.ActiveVisual) != 0)
			{
				BookmarkComponentFactory componentFactory = bookmarkComponentRegistry.FindFactory<ActiveVisualBookmarkComponentFactory>();
				if (componentFactory != null)
					factories.Add(componentFactory);
			}
			if ((componentFlags & BookmarkComponentFlags.FilterSettings) != 0)
			{
				BookmarkComponentFactory componentFactory = bookmarkComponentRegistry.FindFactory<FilterSettingsBookmarkComponentFactory>();
				if (componentFactory != null)
					factories.Add(componentFactory);
			}
			if ((componentFlags & BookmarkComponentFlags.MarkedRecords) != 0)
			{
				BookmarkComponentFactory componentFactory = bookmarkComponentRegistry.FindFactory<MarkedRecordsBookmarkComponentFactory>();
				if (componentFactory != null)
					factories.Add(componentFactory);
			}

			return factories;
		}

		#endregion Private methods


		#region Private Constructor And Serialization

		internal BookmarkCollection(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		/// <summary>
		/// Exposes data needed to recreate a serialized instance.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
