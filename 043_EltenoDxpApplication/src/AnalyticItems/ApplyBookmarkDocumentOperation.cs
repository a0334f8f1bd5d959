/*
 * Defines a serializable, undoable document operation that records a bookmark id, a set of
 * component flags and a filter apply mode. When executed, it applies that bookmark. The bookmark
 * is not stored itself: each time it is needed, the id is looked up through the BookmarkManager
 * service in the current Context. When that service is missing or the id is unknown, the operation
 * counts as broken and Execute does nothing. The serialization constructor and GetObjectData
 * handle the same three properties in the same order.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;


namespace Elteno.Dxp.Application.AnalyticItems
{
	[Serializable]
	[PersistenceVersion(8, 0)]
	internal sealed class ApplyBookmarkDocumentOperation : DocumentOperation
	{
		#region PrivatePropertyNames class

		/// <summary>
		/// These names key the undoable properties in both CreateProperty and the serialization
		/// calls, so renaming one changes the stored format.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName BookmarkId = CreatePropertyName("BookmarkId");
			public static readonly PropertyName Components = CreatePropertyName("Components");
			public static readonly PropertyName FilterApplyMode = CreatePropertyName("FilterApplyMode");
		}

		#endregion

		private readonly UndoableProperty<Guid> bookmarkId;
		private readonly UndoableProperty<BookmarkComponentFlags> components;
		private readonly UndoableProperty<ApplyFilterBookmarkArgument> filterApplyMode;

		public ApplyBookmarkDocumentOperation(Bookmark bookmark, BookmarkComponentFlags components)
		{
			CreateProperty(PrivatePropertyNames.BookmarkId, out this.bookmarkId, bookmark.Id);
			CreateProperty(PrivatePropertyNames.Components, out this.components, components);
			// Filter apply mode always starts as a default ApplyFilterBookmarkArgument, because no
			// constructor parameter sets it.
			CreateProperty(PrivatePropertyNames.FilterApplyMode, out this.filterApplyMode, new ApplyFilterBookmarkArgument());
		}

		/// <summary>
		/// Reads back the three properties that GetObjectData writes, using the same names.
		/// </summary>
		public ApplyBookmarkDocumentOperation(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.BookmarkId, out this.bookmarkId);
			DeserializeProperty(info, context, PrivatePropertyNames.Components, out this.components);
			DeserializeProperty(info, context, PrivatePropertyNames.FilterApplyMode, out this.filterApplyMode);
		}

		public Guid BookmarkId
		{
			get { return this.bookmarkId.Value; }
		}

		/// <summary>
		/// Resolves the bookmark again on every read. It returns null when Context offers no
		/// BookmarkManager or when TryGetBookmark fails for the stored id.
		/// </summary>
		public Bookmark BookmarkReference
		{
			get
			{
				BookmarkManager manager = this.Context.GetService<BookmarkManager>();
				if (manager == null)
					return null;
				Bookmark bookmark;
				if (!manager.TryGetBookmark(BookmarkId, out bookmark))
				{
					bookmark = null;
				}
				return bookmark;
            }
        }

		public BookmarkComponentFlags Components
		{
			get { return this.components.Value; }
		}

		public ApplyFilterBookmarkArgument FilterApplyMode
		{
			get { return this.filterApplyMode.Value; }
		}

		public override bool IsBroken
		{
			get
			{
				return (BookmarkReference == null);
			}
		}

		[SecurityPermission(SecurityAction.LinkDemand, RemotingConfiguration = true, SerializationFormatter = true, Infrastructure = true)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			base.SerializeProperty(info, context, this.bookmarkId);
			base.SerializeProperty(info, context, this.components);
			base.SerializeProperty(info, context, this.filterApplyMode);
		}

		/// <summary>
		/// The IsBroken check guarantees that the manager exists and the bookmark resolves before
		/// Apply is called. BookmarkReference is then looked up a second time.
		/// </summary>
		internal override void Execute(ExecutionContext context)
		{
			if (this.IsBroken)
			{
				return;
			}

			BookmarkManager manager = Context.GetService<BookmarkManager>();
			// Only the Method of the stored filter argument reaches the manager.
			manager.Apply(BookmarkReference, this.Components, this.FilterApplyMode.Method);
		}
	}
}
