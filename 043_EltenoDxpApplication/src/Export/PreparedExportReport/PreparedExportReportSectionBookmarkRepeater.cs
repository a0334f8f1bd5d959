/*
 * Repeats a report section once per stored bookmark id. It keeps the ids in an undoable list, a
 * cross-reference to a filtering scheme, and a component mask limited to the supported flags.
 * GetRepeaterFuncs resolves the ids through the BookmarkManager and drops unknown ones. It then
 * returns deferred functions that apply each bookmark to the document when invoked, and yield an
 * exception context if applying raised issues. ComputeIssues reports a missing bookmark list,
 * scheme or component set against the ancestor section. GetRepeaterUpdatedTrigger fires when any
 * of those three properties changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	using Bookmark = Elteno.Dxp.Application.AnalyticItems.Bookmark;
	/// <summary>
	/// A repeater section which repeats for each bookmark specified.
	/// </summary>
	[Serializable]
	[Framework.Persistence.PersistenceVersion(33, 0)]
	[Framework.Persistence.PersistenceCompatibilityTypeAdded(33, 0)]
	internal sealed class PreparedExportReportSectionBookmarkRepeater : PreparedExportReportSectionRepeaterBase
	{
		/// <summary>
		/// PropertyNames inner class.
		/// </summary>
		public new abstract class PropertyNames : PreparedExportReportSectionRepeaterBase.PropertyNames
		{
			/// <summary>
			/// The bookmark.
			/// </summary>
			internal static readonly PropertyName BookmarkComponents = CreatePropertyName("BookmarkComponents");

			/// <summary>
			/// The filtering scheme.
			/// </summary>
			internal static readonly PropertyName FilteringScheme = CreatePropertyName("FilteringScheme");
		}

		/// <summary>
		/// PropertyNames class.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The bookmark.
			/// </summary>
			public static readonly PropertyName BookmarkFilters = CreatePropertyName("BookmarkFilters");
		}

		/// <summary>
		/// Stores ids, not bookmarks. An id whose bookmark no longer exists stays in the list:
		/// Description shows it as missing and GetRepeaterFuncs skips it.
		/// </summary>
		private readonly UndoableList<Guid> bookmarks;
		private readonly UndoableCrossReferenceProperty<FilteringScheme> filteringScheme;
		/// <summary>
		/// The setter masks values, but the getter masks again, so a deserialized value holding
		/// other bits still reads as supported flags only.
		/// </summary>
		private readonly UndoableProperty<BookmarkComponentFlags> bookmarkComponents;

		// Only these flags are supported for the bookmark repeater (a bookmark can contain more information that requires special handling when used).
		private const BookmarkComponentFlags SupportedComponentFlags =
			BookmarkComponentFlags.FilterSettings |
			BookmarkComponentFlags.MarkedRecords |
			BookmarkComponentFlags.Properties;

		/// <summary>
		/// Defaults are an empty id list, all supported components and no filtering scheme;
		/// AutoConfigure later fills in the scheme.
		/// </summary>
		internal PreparedExportReportSectionBookmarkRepeater()
		{
			CreateProperty(PrivatePropertyNames.BookmarkFilters, out bookmarks);
			CreateProperty(PropertyNames.BookmarkComponents, out bookmarkComponents, SupportedComponentFlags);
			CreateProperty(PropertyNames.FilteringScheme, out filteringScheme, null);
		}

		/// <summary>
		/// The property names read here must match those written in GetObjectData.
		/// </summary>
		internal PreparedExportReportSectionBookmarkRepeater(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.BookmarkFilters, out bookmarks);
			DeserializeProperty(info, context, PropertyNames.BookmarkComponents, out bookmarkComponents);
			DeserializeProperty(info, context, PropertyNames.FilteringScheme, out filteringScheme);
		}

		/// <summary>
		/// The bookmarks that belong to this repeater.
		/// </summary>
		internal Guid[] Bookmarks { get { return bookmarks.ToArray(); } }

		internal override FilteringScheme FilteringScheme
		{
			get { return filteringScheme.Value; }
			set { filteringScheme.Value = value; }
		}

		// SkipSectionsWithEmptyData property is always false for the bookmark repeater
		internal override bool SkipSectionsWithEmptyData
		{
			get { return false; }
		}

		public BookmarkComponentFlags BookmarkComponents
		{
			// For example, setting only unsupported flags stores None, which ComputeIssues then
			// reports as having no components.
			get { return bookmarkComponents.Value & SupportedComponentFlags; }
			set { bookmarkComponents.Value = value & SupportedComponentFlags; }
		}

		internal override string Description
		{
			get
			{
				// Names are listed only for one or two bookmarks, e.g. two ids with one unknown
				// gives "Sales, " followed by the missing-bookmark text. With zero or three or
				// more ids, the count is formatted instead, e.g. 5.
				if(bookmarks.Count > 0 && bookmarks.Count < 3)
				{
					BookmarkManager bookmarkManager = Context.GetService<BookmarkManager>();
					return string.Join(", ", bookmarks.Select(id => bookmarkManager.TryGetBookmark(id, out Bookmark bm) ? bm.Name : Properties.Resources.PreparedExportReportIssueBookmarkIsMissing));
				}

				return Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(Properties.Resources.BookmarkRepeaterDescription, bookmarks.Count);
			}
		}

		internal override void AutoConfigure()
		{
			Document document = Context.GetAncestor<Document>();
			// When the node is not under a Document, the scheme is left unchanged.
			if(document != null)
			{
				FilteringScheme = document.FilteringSchemes.DefaultFilteringSchemeReference;
			}
		}

		internal void Insert(int index, Guid bookmark)
		{
			// No duplicate check, so the same id can be stored twice and GetRepeaterFuncs then
			// produces two repetitions for it.
			bookmarks.Insert(index, bookmark);
		}

		internal void InsertRange(int index, IEnumerable<Guid> bookmarks)
		{
			this.bookmarks.InsertRange(index, bookmarks);
		}

		internal void AddRange(IEnumerable<Guid> bookmarks)
		{
			this.bookmarks.AddRange(bookmarks);
		}

		internal void Move(int fromIndex, int toIndex)
		{
			bookmarks.Move(fromIndex, toIndex);
		}

		internal void Remove(Guid bookmark)
		{
			bookmarks.Remove(bookmark);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.bookmarks);
			SerializeProperty(info, context, bookmarkComponents);
			SerializeProperty(info, context, filteringScheme);
		}

		internal override string GetNodeIcon()
		{
			return "Images/ExportPreview/bookmark14x14.svg";
		}

		protected override ImmutableList<PreparedExportReport.Issue> ComputeIssues()
		{
			List<PreparedExportReport.Issue> issues = new List<PreparedExportReport.Issue>();

			// Issues are attached to the enclosing section node, so they are reported on the
			// section rather than on the repeater.
			PreparedExportReportSectionNode sectionNode = Context.GetAncestor<PreparedExportReportSectionNode>();

			if (!bookmarks.Any())
			{
				issues.Add(new PreparedExportReport.Issue(sectionNode, Properties.Resources.PreparedExportReportIssueNoBookmarksInRepeater));
			}

			if (FilteringScheme == null)
			{
				issues.Add(new PreparedExportReport.Issue(sectionNode, Properties.Resources.PreparedExportReportIssueNoFilteringSchemeInRepeater));
			}

			// Uses the masked getter, so a stored value with only unsupported bits also counts as
			// None.
			if(BookmarkComponents == BookmarkComponentFlags.None)
			{
				issues.Add(new PreparedExportReport.Issue(sectionNode, Properties.Resources.PreparedExportReportIssueNoBookmarkComponentsInRepeater));
			}

			return new ImmutableList<PreparedExportReport.Issue>(issues);
		}

		protected override Trigger GetRepeaterUpdatedTrigger(DocumentNode documentNode)
		{
			// The trigger covers every property that changes the repetitions, including the
			// private id list.
			return Trigger.CreatePropertyTrigger((PreparedExportReportSectionBookmarkRepeater)documentNode, PropertyNames.BookmarkComponents, PropertyNames.FilteringScheme, PrivatePropertyNames.BookmarkFilters);
		}

		internal override Func<ExportSheetContext>[] GetRepeaterFuncs()
		{
			var manager = Context.GetService<BookmarkManager>();
			var document = Context.GetAncestor<Document>();

			var bookmarksWeKnow = new List<Bookmark>();
			// A missing scheme blocks the repeater only when filter settings are applied; the
			// result is zero repetitions, and ComputeIssues reports the missing scheme.
			if (FilteringScheme == null && BookmarkComponents.HasFlag(BookmarkComponentFlags.FilterSettings))
				return Array.Empty<Func<ExportSheetContext>>();

			// Ids are resolved in list order; unknown ids are silently dropped, so the repetition
			// count can be less than the id count.
			foreach (var bookmarkId in bookmarks)
			{
				if (manager.TryGetBookmark(bookmarkId, out Bookmark bookmark))
				{
					bookmarksWeKnow.Add(bookmark);
				}
			}

			// The functions are built now, but each bookmark is applied only when its function is
			// invoked. BookmarkComponents and FilteringScheme are read at that moment, not at
			// creation.
			return bookmarksWeKnow.Select(GenerateBookmarkFunc).ToArray();

			Func<ExportSheetContext> GenerateBookmarkFunc(Bookmark bookmark) => () =>
			{
				var newContext = new ExportSheetBookmarkContext(bookmark.Name);
				// A fresh bookmark context per invocation keeps issues from one bookmark out of
				// another's result.
				var bookmarkContext = manager.CreateContext();
				bookmarkContext.Components = BookmarkComponents;
				bookmarkContext.FilteringScheme = FilteringScheme;
				bookmark.Apply(document, bookmarkContext);

				if (bookmarkContext.HasIssues)
				{
					// Wraps the issues together with the bookmark's context, so the caller can
					// still tell which bookmark failed.
					return new ExportSheetExceptionContext(bookmarkContext.GetIssues(), newContext);
				}
				return newContext;
			};
		}
	}
}
