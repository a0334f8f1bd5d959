using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Library;
using log4net;
using CorePerformanceCounters = Elteno.Dxp.Internal.Diagnostics.CorePerformanceCounters;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Handles bookmarks.
	/// </summary>
	/// <since>3.3</since>
	[ApiVersion("3.3.0")]
	public sealed class BookmarkManager : IDisposable, IDxpFileContributor, IServiceProvider
	{
		private const int MaxBookmarkNameLength = 1000;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(BookmarkManager));
		private readonly AnalysisApplication analysisApplication;
		private readonly AnalyticItemCache analyticItemCache;
		private readonly ApplicationThread applicationThread;
		private readonly BookmarkLinks links;
		private readonly NotificationService notificationService;
		private readonly Dictionary<Guid, string> issuesCache = new Dictionary<Guid, string>();
		private readonly BookmarkSynchronizationService synchronizationService;
		private readonly object lockObject = new object();

		private BookmarkCache bookmarkCache;
		private PersistedBookmarks bookmarksInDxpFile;
		private Bookmark currentComment;
		private bool commentsVisible;
		private HashSet<Guid> bookmarksUsedInDocument;
		private DisposeTracker disposeTracker;
		private static DateTime lastUniqueCreatedTime = DateTime.MinValue;

		[DoNotUseOutsideAssembly]
		internal BookmarkManager(AnalysisApplication analysisApplication)
		{
			disposeTracker = DisposeTrackerLog<BookmarkManager>.CreateDisposeTracker();
			this.analysisApplication = analysisApplication;
			this.analysisApplication.DocumentChanged += AnalysisApplicationDocumentChanged;
			this.analysisApplication.DocumentClosing += AnalysisApplicationDocumentClosing;

			this.applicationThread = this.analysisApplication.GetService<ApplicationThread>();
			this.synchronizationService = this.analysisApplication.GetService<BookmarkSynchronizationService>();
			this.notificationService = this.analysisApplication.GetService<NotificationService>();

			this.analyticItemCache = new AnalyticItemCache();

			links = new BookmarkLinks(this);
		}

		/// <summary>
		/// Occurs when the manager's bookmarks changes, either by the addition, modification, or removal of a bookmark.
		/// </summary>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public event EventHandler BookmarksChanged;
		internal event Action CommentsVisibleChanged;

		internal event EventHandler<CommentsChangedArgs> CommentsChanged;

		/// <summary>
		/// Gets a <see cref="BookmarkLinks"/> instance that can be used to generate URL links.
		/// </summary>
		/// <since>3.3</since>
		public BookmarkLinks Links
		{
			[ApiVersion("3.3.0")]
			get { return links; }
		}

		internal bool PendingInitialSynchronization
		{
			get { return Cache != null && Cache.PendingInititalSynchronization; }
		}

		internal Bookmark CurrentComment
		{
			get { return currentComment; }
			set { currentComment = value; }
		}

		internal bool CommentsVisible
		{
			get
			{
				lock (lockObject)
				{
					return commentsVisible;
				}
			}
			// The field is updated under the lock, but the event is raised outside it and only on
			// a real change. On a background thread the event is posted to the application thread,
			// so handlers run asynchronously there.
			set
			{
				bool oldValue;
				lock (lockObject)
				{
					oldValue = commentsVisible;
					commentsVisible = value;
				}
				
				if (oldValue != value)
				{
					var invocation = new ApplicationInvocation(() =>
					{
						Action handler = CommentsVisibleChanged;
						if (handler != null)
						{
							handler();
						}
					});
					
					if (applicationThread.IsCurrentThreadApplicationThread)
					{
						invocation.Invoke();
					}
					else
					{
						applicationThread.InvokeAsynchronously(invocation);
					}
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal Guid AnalysisId { get; private set; }

		[DoNotUseOutsideAssembly]
		internal AnalyticItemCache AnalyticItemCache
		{
			get
			{
				return analyticItemCache;
			}
		}

		internal bool IsInitialized
		{
			get { return bookmarkCache != null; }
		}

		[DoNotUseOutsideAssembly]
		internal EmbeddedResourceCache Resources
		{
			get { return Cache.Resources; }
		}

		/// <summary>
		/// Throws once the manager is unregistered or before the first registration; check
		/// IsInitialized to avoid this.
		/// </summary>
		private BookmarkCache Cache
		{
			get
			{
				if (bookmarkCache == null)
				{
					throw new InvalidOperationException("The bookmark manager is not available. The analysis may have been closed.");
				}
				return bookmarkCache;
			}

			set { bookmarkCache = value; }
		}

		private Document Document
		{
			get { return analysisApplication.Document; }
		}

		private string UserName
		{
			get { return this.applicationThread.ApplicationThreadSettings.UserName; }
		}

		private string UserDisplayName
		{
			get { return this.applicationThread.ApplicationThreadSettings.DisplayName; }
		}

		/// <summary>
		/// Adds a new bookmark that stores the current state of the analysis.
		/// </summary>
		/// <param name="name">The name of the new bookmark.</param>
		/// <returns>The newly created bookmark.</returns>
		/// <exception cref="ArgumentException">An <see cref="ArgumentException"/> is thrown if the name parameter is null or an empty string.</exception>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public Bookmark AddNew(string name)
		{
			return AddNew(name, BookmarkComponentFlags.All, false, null, false, CommentAnchor.Empty);
		}

		/// <summary>
		/// Adds a new bookmark that stores the current state of the selected components in the analysis.
		/// </summary>
		/// <param name="name">The name of the new bookmark.</param>
		/// <param name="components">The selection of components the new bookmark should store.</param>
		/// <returns>The newly created bookmark.</returns>
		/// <exception cref="ArgumentException">An <see cref="ArgumentException"/> is thrown if the name parameter is null or an empty string.</exception>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public Bookmark AddNew(string name, BookmarkComponentFlags components)
		{
			return AddNew(name, components, false, null, false, CommentAnchor.Empty);
		}

		/// <summary>
		/// Restores the state of the analysis to the state stored by the bookmark.
		/// </summary>
		/// <param name="bookmark">The bookmark to apply.</param>
		/// <exception cref="ArgumentException">An <see cref="ArgumentException"/> is thrown if the bookmark parameter is null.</exception>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public void Apply(Bookmark bookmark)
		{
			Apply(bookmark, BookmarkComponentFlags.All);
		}

		/// <summary>
		/// Restores the state of the analysis to the state stored by the selected components in the bookmark.
		/// </summary>
		/// <param name="bookmark">The bookmark to apply.</param>
		/// <param name="components">The selection of components the to be restored.</param>
		/// <exception cref="ArgumentException">An <see cref="ArgumentException"/> is thrown if the bookmark parameter is null.</exception>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public void Apply(Bookmark bookmark, BookmarkComponentFlags components)
		{
			var context = new BookmarkApplyContext(AnalyticItemCache, true, components);
			Apply(bookmark, context);
		}

		/// <summary>
		/// Determines whether an application of the specified bookmark will succeed. This is done by double-checking
		/// that all document objects that the bookmark references exist, and that the values in the bookmark are still
		/// valid. If the application of the bookmark would produce any informational, warning, or error messages,
		/// it is not considered to be applicable. Applying components that include visuals that no longer exist is
		/// also considered unsafe. No action messages are recorded and no document changes are made during this initial
		/// test.
		/// </summary>
		/// <param name="bookmark">The bookmark to test for applicability.</param>
		/// <returns>True if an attempt to restore to the bookmark state should succeed, or false if there is a risk for
		/// informational, warning, or error messages.</returns>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public bool CanApply(Bookmark bookmark)
		{
			return CanApply(bookmark, BookmarkComponentFlags.All);
		}

		/// <summary>
		/// Determines whether an application of the specified bookmark or bookmark components will succeed. This is done by double-checking
		/// that all document objects that the bookmark references exist, and that the values in the bookmark are still
		/// valid. If the application of the bookmark would produce any informational, warning, or error messages,
		/// it is not considered to be applicable. Applying components that include visuals that no longer exist is
		/// also considered unsafe. No action messages are recorded and no document changes are made during this initial
		/// test.
		/// </summary>
		/// <param name="bookmark">The bookmark to test for applicability.</param>
		/// <param name="components">The selection of components the to be tested.</param>
		/// <exception cref="ArgumentNullException">
		/// An <see cref="ArgumentNullException"/> is thrown if the bookmark parameter is null.
		/// </exception>
		/// <returns>True if an attempt to restore to the bookmark state should succeed, or false if there is a risk for
		/// informational, warning, or error messages.</returns>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public bool CanApply(Bookmark bookmark, BookmarkComponentFlags components)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			var context = new BookmarkApplyContext(AnalyticItemCache, false, components);
			Apply(bookmark, context);
			// The context was created with BookmarkShouldBeApplied false, so Apply only collects
			// issues.
			return !context.HasIssues;
		}

		/// <summary>
		/// Gets the bookmarks in this manager.
		/// </summary>
		/// <returns>A list of bookmarks.</returns>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public IList<Bookmark> GetBookmarks()
		{
			return GetBookmarksOrComments(true);
		}

		/// <summary>
		/// Removes an existing bookmark. This method is only applicable to bookmarks owned by the current user.
		/// </summary>
		/// <param name="bookmark">The bookmark to remove.</param>
		/// <exception cref="ArgumentException">An <see cref="ArgumentException"/> is thrown if the bookmark parameter is null.</exception>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public void Remove(Bookmark bookmark)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			AddRemoveBookmark(bookmark, null);
		}

		/// <summary>
		/// Adds a non-public copy of the specified bookmark.
		/// </summary>
		/// <param name="bookmark">The bookmark to copy.</param>
		/// <returns>The copy.</returns>
		/// <exception cref="ArgumentException">An <see cref="ArgumentException"/> is thrown if the bookmark parameter is null.</exception>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public Bookmark SavePrivateCopy(Bookmark bookmark)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);

			Bookmark.Properties properties = Bookmark.Properties.Create(bookmark);
			// The private-copy suffix is appended before truncation, so on a name already near the
			// limit the suffix itself can be cut off.
			properties.Name = EnsureBookmarkNameLength(properties.Name + Properties.Resources.BookmarksPrivateCopy);
			properties.Modified = GetUniqueCreationTime(DateTime.Now);
			properties.IsPublic = false;
			properties.Id = Guid.NewGuid();
			properties.Author = UserName;
			properties.AuthorDisplayName = UserDisplayName;
			return AddRemoveBookmark(null, () => Bookmark.Create(bookmark, properties));
		}

		/// <summary>
		/// Searches for bookmarks.
		/// </summary>
		/// <param name="expression">The search expression.</param>
		/// <returns>A list of bookmarks that match the expression.</returns>
		/// <exception cref="ArgumentException">An <see cref="ArgumentException"/> is thrown if the expression parameter is null or an empty string.</exception>
		/// <remarks>
		///     <para>TIBCO Elteno® will search in the displayed names of the bookmarks managed by this manager and the values of the ratings. TIBCO Elteno® will only present the valid bookmarks.</para>
		///     <para>The search rules for bookmarks are identical to <see cref="AnalysisAttachmentManager.Search"/>. Please refer to the documentation for the <see cref="AnalysisAttachmentManager.Search"/> method for an overview of the search rules.</para>
		///     <para>In addition to the search fields defined for <see cref="AnalysisAttachmentManager.Search"/>, the following search fields are available to search for bookmarks:</para>
		///     <list type="table">
		///         <listheader>
		///             <term>Name</term>
		///             <description>Description</description>
		///         </listheader>
		///         <item>
		///             <term>Components</term>
		///             <description>List of the contained components. Multiple values may be present. Supported field operators: HAS.
		///                 <para>Valid members of the list are: ActivePage, ActiveVisual, FilterOrganization, FilterSettings, Markings, and PageConfiguration, separated by commas.</para>
		///             </description>
		///         </item>
		///     </list>
		/// </remarks>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public IList<Bookmark> Search(string expression)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("expression", expression);
			// Comments share the cache with bookmarks and are excluded here.
			return Cache.PerformSearch(expression).Where(b => !b.HasComment).ToList();
		}

		/// <summary>
		/// Sets the name of the specified bookmark. This method is only applicable to bookmarks owned by the current user.
		/// </summary>
		/// <param name="bookmark">The bookmark to update.</param>
		/// <param name="name">The new name.</param>
		/// <returns>An updated version of the bookmark, as defined by Update().</returns>
		/// <exception cref="ArgumentException">An <see cref="ArgumentException"/> is thrown if either the bookmark parameter or the name parameter is null.</exception>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public Bookmark SetName(Bookmark bookmark, string name)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

			Bookmark bm = bookmark;
			Bookmark.Properties properties = Bookmark.Properties.Create(bm);
			properties.Name = EnsureBookmarkNameLength(name);
			return AddRemoveBookmark(bm, () => Bookmark.Create(bm, properties));
		}

		/// <summary>
		/// Sets whether a bookmark should be public or not. This method is only applicable to bookmarks owned by the current user.
		/// </summary>
		/// <param name="bookmark">The bookmark to update.</param>
		/// <param name="isPublic">True if the bookmark is to be public, false if it should be private.</param>
		/// <returns>An updated version of the bookmark, as defined by Update().</returns>
		/// <exception cref="ArgumentNullException">An <see cref="ArgumentException"/> is thrown if the bookmark parameter is null.</exception>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public Bookmark SetPublicVisibility(Bookmark bookmark, bool isPublic)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);

			Bookmark bm = bookmark;
			Bookmark.Properties properties = Bookmark.Properties.Create(bm);
			properties.IsPublic = isPublic;
			properties.Modified = GetUniqueCreationTime(DateTime.Now);
			return AddRemoveBookmark(bm, () => Bookmark.Create(bm, properties));
		}

		/// <summary>
		/// Tries to get a bookmark from this manager with the specified id.
		/// </summary>
		/// <param name="id">The id to search for</param>
		/// <param name="bookmark">When this method returns, contains the bookmark with the specified id, if the bookmark exists in this manager;
		/// otherwise, null.</param>
		/// <returns>True if a bookmark with the specified id is found in this manager; otherwise, false.</returns>
		[ApiVersion("3.3.0")]
		public bool TryGetBookmark(Guid id, out Bookmark bookmark)
		{
			// Falls back to downloading from the server when the id is not in the local cache.
			// Library, cancellation and serialization failures all mean "not found" here rather
			// than an error.
			if (!this.Cache.TryGetBookmark(id, out bookmark))
			{
				try
				{
					// Try to fetch the bookmark from the server if collaborative
					bookmark = this.Cache.DownloadBookmark(id);
					return bookmark != null;
				}
				catch (Framework.Library.LibraryException)
				{
					bookmark = null;
					return false;
				}
				catch (CanceledException)
				{
					bookmark = null;
					return false;
				}
				catch (SerializationException)
				{
					bookmark = null;
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Updates an existing bookmark with the current state of the analysis. The new bookmark with the updated state is returned.
		/// </summary>
		/// <param name="bookmark">The bookmark to update.</param>
		/// <returns>The updated bookmark.</returns>
		/// <exception cref="ArgumentException">An <see cref="ArgumentException"/> is thrown if the bookmark parameter is null.</exception>
		/// <remarks>
		///     <para>Bookmark is immutable, and this method is available as a replacement for all properties that make sense to change after a bookmark has been added to a manager.</para>
		/// </remarks>
		/// <since>3.3</since>
		[ApiVersion("3.3.0")]
		public Bookmark Update(Bookmark bookmark)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			Bookmark b = bookmark;
			Bookmark.Properties properties = Bookmark.Properties.Create(b);
			properties.Modified = GetUniqueCreationTime(DateTime.Now);
			// Properties are copied from the old bookmark, but the state is captured from the
			// current document.
			return AddRemoveBookmark(b, () => Bookmark.Create(Document, properties));
		}

		[ApiVersion("3.3.0")]
		public void Apply(Guid id)
		{
			Bookmark bookmark;
			if (this.TryGetBookmark(id, out bookmark))
			{
				Apply(bookmark);
			}
			else
			{
				throw ExceptionHelper.Argument("The bookmark with id '{0}' could not be found.", id);
			}
		}

		/// <summary>
		/// When the manager is disposed before DocumentClosing has run its close action, the
		/// registration is released here instead.
		/// </summary>
		[ApiVersion("3.3.0")]
		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);
			analysisApplication.DocumentChanged -= AnalysisApplicationDocumentChanged;
			analysisApplication.DocumentClosing -= AnalysisApplicationDocumentClosing;
			if (IsInitialized && synchronizationService != null)
			{
				Logger.Info("The AnalysisApplication.DocumentClosing event has not fired. Cleaning up.");
				Unregister();
			}
		}

		/// <summary>
		/// Runs before the file is written. It snapshots the cache into bookmarksInDxpFile and
		/// records the ids referenced by action links and reports, so later save steps can keep
		/// bookmarks the document depends on.
		/// </summary>
		void IDxpFileContributor.OnBeforeSave()
		{
			if (synchronizationService == null)
			{
				return;
			}

			bookmarksUsedInDocument = GetBookmarksUsedInDocument();
			foreach (Guid id in bookmarksUsedInDocument)
			{
				Bookmark b;
				if (!TryGetBookmark(id, out b))
				{
					Logger.Warn(Localization.FormatInvariant("Bookmark with id '{0}' could not be found.", id));
				}
			}
			// Synchronizing before taking the snapshot lets the saved set include any pending
			// server changes.
			Cache.Synchronize();
			bookmarksInDxpFile = Cache.GetBookmarks();
		}

		/// <summary>
		/// Relies on OnBeforeSave having filled bookmarksInDxpFile and bookmarksUsedInDocument;
		/// both are cleared at the end of this method.
		/// </summary>
		void IDxpFileContributor.OnDocumentSaveLocationDetermined(DocumentLocation documentLocation, IDocumentSaveSettings saveSettings)
		{
			if (documentLocation.OriginType == DocumentLocationType.Library)
			{
				if (saveSettings.SaveMode == SaveMode.SaveAs || saveSettings.SaveMode == SaveMode.SaveCopy)
				{
					// When saving to a new library location, keep only public bookmarks, the
					// current user's own, and those referenced by the document. Other users'
					// private bookmarks are not carried over.
					bookmarksInDxpFile = bookmarksInDxpFile.Filter(bookmark => bookmark.IsPublic || IsCurrentUserAuthor(bookmark) || bookmarksUsedInDocument.Contains(bookmark.Id));
				}
			}

			if (saveSettings.SaveMode == SaveMode.SaveAs)
			{
				if (synchronizationService == null)
				{
					return;
				}

				// Save As moves the analysis to a new location. The manager re-registers with the
				// new id and merges the snapshot back into the new cache.
				synchronizationService.Unregister(this);
				if (ShouldSynchronize(documentLocation.OriginType) && saveSettings.DeleteExistingBookmarks)
				{
					BookmarkService service = Servers.GetWebService<BookmarkService>(EltenoPrincipal.Current);
					service.ClearBookmarks(GuidConverter.Convert(documentLocation.Id));
				}
				Register(documentLocation);
				bookmarksInDxpFile.MergeInto(Cache, true, true);
			}
			else if (saveSettings.SaveMode == SaveMode.SaveCopy)
			{
				if (ShouldSynchronize(documentLocation.OriginType))
				{
					BookmarkCache.UploadBookmarks(this, bookmarksInDxpFile, documentLocation.Id);
				}
			}

            // Clearing both fields prevents a stale snapshot from being merged into a document
            // opened later.
            bookmarksInDxpFile = null;
			bookmarksUsedInDocument = null;
		}

		void IDxpFileContributor.OnReadFromDxp(ZipReader zipReader, DocumentNode document, LibraryEntryRedirector libraryEntryRedirector)
		{
			bookmarksInDxpFile = PersistedBookmarks.LoadFromZip(zipReader);
		}

		/// <summary>
		/// Bookmarks are embedded in the file only when they are not synchronized with a server. A
		/// multi-user cache drops other users' private bookmarks that the document does not
		/// reference.
		/// </summary>
		void IDxpFileContributor.OnWriteToDxp(DocumentLocationType documentLocationType, ZipWriter zipWriter)
		{
			if (bookmarksInDxpFile == null)
			{
				return;
			}

			if (!ShouldSynchronize(documentLocationType))
			{
				if (!Cache.IsSingleUser)
				{
					bookmarksInDxpFile = bookmarksInDxpFile.Filter(bookmark => bookmark.IsPublic || IsCurrentUserAuthor(bookmark) || bookmarksUsedInDocument.Contains(bookmark.Id));
				}
				bookmarksInDxpFile.WriteToZip(zipWriter, GetService<CxxSession>());
			}
		}

        [ApiVersion("3.3.0")]
		public TService GetService<TService>() where TService : class
		{
			return this.analysisApplication.GetService<TService>();
		}

		[ApiVersion("3.3.0")]
		public object GetService(Type serviceType)
		{
			return this.analysisApplication.GetService(serviceType);
		}

		/// <summary>
		/// Orders private bookmarks before public ones, then newest Modified first. Bookmarks with
		/// equal visibility and equal Modified compare as 0, so their relative order after sorting
		/// is not defined.
		/// </summary>
		internal static int DefaultCompareBookmarks(Bookmark x, Bookmark y)
		{
			if (x == y)
			{
				return 0;
			}
			if (x.IsPublic != y.IsPublic)
			{
				// A public x sorts after a private y, which puts the current user's private
				// bookmarks at the top.
				return x.IsPublic ? 1 : -1;
			}
			if (x.Modified == y.Modified)
			{
				return 0;
			}
			// Returning 1 when x is older puts later Modified values first.
			return x.Modified < y.Modified ? 1 : -1;
		}

		/// <summary>
		/// Offline, this returns an empty list without querying. The search ORs one title clause
		/// per bookmark id, for example "title::a or title::b". An empty id sequence leaves the
		/// pattern empty.
		/// </summary>
		internal static List<LibraryEntry> FindLibraryBookmarks(Guid analysisId, InternalLibraryManager libraryManager, IEnumerable<Guid> bookmarks, LibraryEntry.Fields fieldsToGet)
		{
			if (!libraryManager.IsOnline())
			{
				return new List<LibraryEntry>();
			}

			var sp = new SearchParameters();
			sp.AddEntryId(analysisId);
			sp.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Bookmark));
			StringBuilder searchPattern = new StringBuilder();
			foreach (Guid bookmarkId in bookmarks)
			{
				if (searchPattern.Length > 0)
				{
					searchPattern.Append(" or ");
				}
				searchPattern.AppendFormat("title::{0}", GuidConverter.Convert(bookmarkId));
			}
			sp.SearchPattern = searchPattern.ToString();
			sp.IncludeHiddenItems = true;
			return libraryManager.Search(sp, fieldsToGet);
		}

		internal static void ForEachBookmarkComponentInOfficialOrder(Action<BookmarkComponentFlags> action)
		{
			// Fixed order used wherever components are listed. Comments omit PageConfiguration and
			// FilterOrganization.
			foreach (BookmarkComponentFlags c in new[] {BookmarkComponentFlags.PageConfiguration, BookmarkComponentFlags.ActivePage, BookmarkComponentFlags.ActiveVisual, BookmarkComponentFlags.FilterSettings, BookmarkComponentFlags.FilterOrganization, BookmarkComponentFlags.MarkedRecords, BookmarkComponentFlags.Properties})
			{
				action(c);
			}
		}

		internal static void ForEachCommentComponentInOfficialOrder(Action<BookmarkComponentFlags> action)
		{
			foreach (BookmarkComponentFlags c in new[] { BookmarkComponentFlags.ActivePage, BookmarkComponentFlags.ActiveVisual, BookmarkComponentFlags.FilterSettings, BookmarkComponentFlags.MarkedRecords, BookmarkComponentFlags.Properties })
			{
				action(c);
			}
		}

		internal static string FormatDate(DateTime date)
		{
			// Dates from today show only the short time; other dates show only the short date.
			string formatString = DateTime.Now.Date.Equals(date.Date) ? "t" : "d";
			return date.ToString(formatString, DateTimeFormatInfo.CurrentInfo);
		}

		internal static string GetDisplayName(BookmarkComponentFlags flag, bool removeAmpersands)
		{
			string name = flag.ToString();
			switch (flag)
			{
				case BookmarkComponentFlags.ActivePage:
					name = Properties.Resources.BookmarkComponentActivePage;
					break;

				case BookmarkComponentFlags.ActiveVisual:
					name = Properties.Resources.BookmarkComponentActiveVisual;
					break;

				case BookmarkComponentFlags.FilterSettings:
					name = Properties.Resources.BookmarkComponentFilterSettings;
					break;

				case BookmarkComponentFlags.MarkedRecords:
					name = Properties.Resources.BookmarkComponentMarkings;
					break;

				case BookmarkComponentFlags.FilterOrganization:
					name = Properties.Resources.BookmarkComponentFilterOrganization;
					break;

				case BookmarkComponentFlags.Properties:
					name = Properties.Resources.BookmarkComponentProperties;
					break;

				case BookmarkComponentFlags.PageConfiguration:
					name = Properties.Resources.BookmarkComponentPageConfiguration;
					break;
			}

			if (removeAmpersands)
			{
				name = name.StripAccessKeys();
			}
			return name;
		}
    
		/// <summary>
		/// Applies the initial bookmark with the specified id.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void ApplyInitialBookmark(Guid id)
		{
			Bookmark b;
			if (TryGetBookmark(id, out b))
			{
				Apply(b);
				if (b.HasComment)
				{
					currentComment = b;
					commentsVisible = true;
				}
			}
			else
			{
				throw ExceptionHelper.Argument("The bookmark with id '{0}' could not be found.", id);
			}
		}

		internal void Apply(Bookmark bookmark, BookmarkComponentFlags components, FilterBookmarkApplyMethod filterSettingsApplyMode)
		{
			var context = new BookmarkApplyContext(AnalyticItemCache, true, components, filterSettingsApplyMode);
			Apply(bookmark, context);
		}

		internal int GetCommentThreadCountForVisual(Guid visualGuid)
		{
			DateTime start = DateTime.MinValue;
            if (Logger.IsDebugEnabled)
			{
				start = DateTime.UtcNow;
			}
			// Counts only thread roots, meaning comments whose id equals their thread id, anchored
			// to the given visual.
			var count = GetComments().Count(bookmark => bookmark.Id == bookmark.Comment.ThreadId && bookmark.Comment.Anchor.VisualId == visualGuid);
			if (Logger.IsDebugEnabled)
			{
				// Ticks divided by 10000 gives milliseconds; only runs longer than 2 ms are
				// logged.
				long t2 = (DateTime.UtcNow.Ticks - start.Ticks) / 10000;
				if (t2 > 2)
				{
					Logger.Debug("GetCommentThreadCountForVisual elapsed ms: " + t2);
				}
			}
			return count;
		}

		internal Trigger GetPermissionsChangedTrigger()
		{
			return BookmarkPermissions.GetPermissionsChangedTrigger(Document);
		}

		internal Trigger GetCommentsPermissionsChangedTrigger()
		{
			return BookmarkPermissions.GetCommentsPermissionsChangedTrigger(Document);
		}

		[DoNotUseOutsideAssembly]
		internal bool HasCachedIssues(Bookmark bookmark, out string issues)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			return issuesCache.TryGetValue(bookmark.Id, out issues);
		}

		/// <summary>
		/// Determines whether adding a new bookmark is available for the current user.
		/// </summary>
		internal bool IsAddNewAvailableForCurrentUser()
		{
			var licenseManager = GetService<LicenseManager>();

			if (!licenseManager.IsEnabled(LicensedFeatures.BookmarksPrivate) && !licenseManager.IsEnabled(LicensedFeatures.BookmarksPublic))
			{
				return false;
			}

			BookmarkPermissions.Level privatePermissions = BookmarkPermissions.GetPrivatePermissions(Document);
			BookmarkPermissions.Level publicPermissions = BookmarkPermissions.GetPublicPermissions(Document);
			if (privatePermissions == BookmarkPermissions.Level.Disabled && publicPermissions == BookmarkPermissions.Level.Disabled)
			{
				return false;
			}
			if (privatePermissions == BookmarkPermissions.Level.RequiresReadAccess || publicPermissions == BookmarkPermissions.Level.RequiresReadAccess)
			{
				return true;
			}
			if ((privatePermissions == BookmarkPermissions.Level.RequiresReadAndWriteAccess || publicPermissions == BookmarkPermissions.Level.RequiresReadAndWriteAccess) && LibraryUtils.HasWriteAccess(analysisApplication))
			{
				return true;
			}
			return false;
		}

		internal bool IsCommentsAvailableForCurrentUserAndAnalysis()
		{
			if (!GetService<LicenseManager>().IsEnabled(LicensedFeatures.ViewCollaborationConversations))
			{
				return false;
			}

			if (BookmarkPermissions.GetCommentsPermissions(Document) == BookmarkPermissions.Level.Disabled)
			{
				return false;
			}

			return true;
		}

		internal bool IsAddCommentsAvailableForCurrentUserAndAnalysis()
		{
			LicenseManager licenseManager = GetService<LicenseManager>();
			bool canAdd = licenseManager.IsEnabled(LicensedFeatures.CreateCollaborationConversations);
			bool canView = licenseManager.IsEnabled(LicensedFeatures.ViewCollaborationConversations);

			if (!(canAdd && canView))
			{
				return false;
			}

			if (BookmarkPermissions.GetCommentsPermissions(Document) == BookmarkPermissions.Level.Disabled)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether the current user is the author of the <see cref="Bookmark"/> or
		/// is a library administrator.
		/// </summary>
		internal bool IsCurrentUserAuthorOrAdministrator(Bookmark bookmark)
		{
			if (InternalLibraryManager.IsLibraryAdministrator())
			{
				return true;
			}
			return IsCurrentUserAuthor(bookmark);
		}

		/// <summary>
		/// Determines whether the current user is the author of the bookmark.
		/// </summary>
		internal bool IsCurrentUserAuthor(Bookmark bookmark)
		{
			return bookmark.Author.EqualsOrdinal(UserName);
		}

		internal bool IsPublishAvailableForCurrentUser()
		{
			if (!GetService<LicenseManager>().IsEnabled(LicensedFeatures.BookmarksPublic))
			{
				Logger.DebugFormat("EnterprisePlayer.Functions.BookmarksPublic is not enabled (in the context of {0}).", analysisApplication.DocumentManager.DocumentOrigin);
				return false;
			}

			switch (BookmarkPermissions.GetPublicPermissions(this.Document))
			{
				case BookmarkPermissions.Level.Disabled:
					Logger.DebugFormat("BookmarkPermissions are disabled for {0}.", analysisApplication.DocumentManager.DocumentOrigin);
					return false;
				case BookmarkPermissions.Level.RequiresReadAccess:
					Logger.DebugFormat("BookmarkPermissions are set to RequiresReadAccess for {0}.", analysisApplication.DocumentManager.DocumentOrigin);
					return true;
				case BookmarkPermissions.Level.RequiresReadAndWriteAccess:
					bool hasWriteAccess = LibraryUtils.HasWriteAccess(analysisApplication);
					Logger.DebugFormat("BookmarkPermissions are set to RequiresReadAndWriteAccess for {0} and writeAccess={1}.", analysisApplication.DocumentManager.DocumentOrigin, hasWriteAccess);
					return hasWriteAccess;
				default:
					Logger.Debug("GetPublicPermissions for bookmarks returned false.");
					return false;
			}
		}

		/// <summary>
		/// Tries to create a <see cref="MelbeNoLink"/> for a specified <see cref="Bookmark"/> in this manager.
		/// </summary>
		/// <param name="bookmark">The bookmark to create a link for.</param>
		/// <param name="link">When this method returns, contains the <see cref="MelbeNoLink"/> if the bookmark
		/// has been saved to a library location or been saved to an Enterprise server version that supports
		/// saving <see cref="Bookmark"/>s to a library; otherwise, null.</param>
		/// <returns><see langword="true"/> if <see cref="MelbeNoLink"/> is defined; otherwise, <see langword="false"/>.</returns>
		internal bool TryGetMelbeNoLink(Bookmark bookmark, out MelbeNoLink link)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			return MelbeNoLink.TryCreateLink(analysisApplication.DocumentManager.DocumentSaveLocation, bookmark.Id, out link);
		}

		/// <summary>
		/// Marks the document dirty so the removal is saved, then clears bookmarks, comments or
		/// both.
		/// </summary>
		internal void RemoveAll(bool bookmarks, bool comments)
		{
			DocumentManager<Document> documentManager = analysisApplication.DocumentManager;
			if (!documentManager.IsDirty)
			{
				documentManager.SetDirty();
			}
			Cache.RemoveAll(bookmarks, comments);
		}

		internal Bookmark AddNewComment(string text, BookmarkComponentFlags components, Guid? threadId, CommentAnchor anchor)
		{
			return AddNew(text, components, true, threadId, true, anchor);
		}

		internal bool ToggleCommentsVisible()
		{
			bool visible = !commentsVisible;
			CommentsVisible = visible;
			return visible;
		}

		internal IList<Bookmark> GetComments()
		{
			return GetBookmarksOrComments(false);
		}

		/// <summary>
		/// Gets the bookmarks in this manager.
		/// </summary>
		/// <returns>A list of bookmarks.</returns>
		[DoNotUseOutsideAssembly]
		internal IList<Bookmark> GetBookmarks(bool synchronizeIfNeeded)
		{
			return GetBookmarksOrComments(true, synchronizeIfNeeded);
		}

		/// <summary>
		/// Converts legacy document bookmarks: each one is applied in turn, so the new bookmark
		/// captures its state. Action links are then rewired to the new ids, and the legacy
		/// bookmarks are deleted.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void ConvertOldBookmarks(bool useTransientTransaction = false)
		{
			Dictionary<Application.Bookmark, Bookmark> oldToNewMap = new Dictionary<Application.Bookmark, Bookmark>();
			int convertedBookmarkCount = 0;

			Action createNewBookmarksFromOldBookmarks = delegate
			{
				ProgressService.CurrentProgress.ExecuteSubtask(
					Properties.Resources.ProgressTitle_ConvertingBookmarks,
					Document.Bookmarks.Count,
					new SimpleDeterminateProgressFormatter(
						Properties.Resources.Progress_ConvertingBookmarks),
					() =>
					{
						foreach (Application.Bookmark b in Document.Bookmarks)
						{
							b.Apply();
							Bookmark.Properties properties = Bookmark.Properties.Create(b.DisplayName, b.GetValidFlags());
							properties.IsPublic = true;
							properties.Modified = b.ModifiedDate;
							Bookmark n = AddRemoveBookmark(null, () => Bookmark.Create(Document, properties));
							oldToNewMap.Add(b, n);
							ProgressService.CurrentProgress.CheckCancel();
							ProgressService.CurrentProgress.TryReportProgress();
							convertedBookmarkCount++;
						}
					});
			};

			// On-demand execution is disabled while each legacy bookmark is applied and captured.
			Document.CommandHistory.ExecuteWithOnDemandDisabled(() =>
				{
					if (useTransientTransaction)
					{
						using (Document.BeginTransientTransaction())
						{
							createNewBookmarksFromOldBookmarks();
						}
					}
					else
					{
						using (Document.BeginAggregatedTransaction("Create new bookmarks"))
						{
							createNewBookmarksFromOldBookmarks();
						}
					}
				});

			Document.Transactions.ExecuteTransaction(() =>
				{
					foreach (Page page in Document.Pages)
					{
						foreach (Visual visual in page.Visuals)
						{
							var htmlTextArea = visual.As<HtmlTextArea>();
							if (htmlTextArea != null)
							{
								ConvertActionLinks(htmlTextArea.ActionLinks, oldToNewMap);
							}
						}
					}

					// Deletion iterates a copy, because DeleteBookmark modifies
					// Document.Bookmarks.
					foreach (Application.Bookmark b in new List<Application.Bookmark>(Document.Bookmarks))
					{
						Document.BookmarkManager.DeleteBookmark(b);
					}
				});

			// The user is notified only when at least one bookmark was converted.
			if (convertedBookmarkCount > 0)
			{
				notificationService.AddWarningNotification(
					Properties.Resources.BookmarkManager_ConvertOldBookmarks_Bookmarks,
					Properties.Resources.BookmarkManager_ConvertOldBookmarks_BookmarksConvertedSummary,
					Localization.Format(Properties.Resources.BookmarkManager_ConvertOldBookmarks_BookmarksConverted, convertedBookmarkCount));
			}
		}


		internal ApplicationThreadSettings GetApplicationThreadSettings()
		{
			return applicationThread.ApplicationThreadSettings;
		}

		/// <summary>
		/// Dry-run check against the given document; no transaction is used and no notification is
		/// shown.
		/// </summary>
		internal bool HasIssues(Bookmark bookmark, out string issues, Document document)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			Robustness.ValidateArgumentNotNull("document", document);
			var context = new BookmarkApplyContext(AnalyticItemCache, false, BookmarkComponentFlags.All);
			CorePerformanceCounters.Application.IncrementBookmarkValidityChecks();
			bookmark.Apply(document, context);
			issues = context.GetIssues();
			return context.HasIssues;
		}

		internal void InteractWithNotificationService(Action<NotificationService> interaction)
		{
			interaction(notificationService);
		}

		/// <summary>
		/// BookmarksChanged always reaches handlers on the application thread, synchronously when
		/// already on it.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void OnBookmarksChanged()
		{
			var invocation = new ApplicationInvocation(() =>
				{
					EventHandler handler = BookmarksChanged;
					if (handler != null)
					{
						handler(this, EventArgs.Empty);
					}
				});

			if (this.applicationThread.IsCurrentThreadApplicationThread)
			{
				invocation.Invoke();
			}
			else
			{
				this.applicationThread.InvokeAsynchronously(invocation);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void OnCommentsChanged(List<Pair<Bookmark, BookmarkCache.PendingChange>> changes, EltenoPrincipal principal)
		{
			var invocation = new ApplicationInvocation(() =>
			{
				EventHandler<CommentsChangedArgs> handler = CommentsChanged;
				if (handler != null)
				{
					// Handlers receive the change list only when it belongs to the current
					// principal. For other principals, or when either principal is null, they get
					// an empty list.
					handler(this, new CommentsChangedArgs((EltenoPrincipal.Current != null && principal != null) && EltenoPrincipal.Current.Equals(principal) ? changes : new List<Pair<Bookmark, BookmarkCache.PendingChange>>()));
				}
			});

			if (applicationThread.IsCurrentThreadApplicationThread)
			{
				invocation.Invoke();
			}
			else
			{
				applicationThread.InvokeAsynchronously(invocation);
			}
		}

		internal BookmarkApplyContext CreateContext()
		{
			return new BookmarkApplyContext(AnalyticItemCache, true, BookmarkComponentFlags.All);
		}

		/// <summary>
		/// Replaces legacy bookmark operations with operations on the converted bookmarks. The
		/// actions are iterated from a copy because each match is removed and re-added, which moves
		/// it to the end of the action list. Every referenced legacy bookmark must be in
		/// oldToNewMap, or the indexer throws.
		/// </summary>
		private static void ConvertActionLinks(IEnumerable<ActionLink> actionLinks, Dictionary<Application.Bookmark, Bookmark> oldToNewMap)
		{
			foreach (ActionLink link in actionLinks)
			{
				foreach (DocumentOperation operation in new List<DocumentOperation>(link.Actions))
				{
					var applyOp = operation as ActionLinks.ApplyBookmarkDocumentOperation;
					if (applyOp != null)
					{
						Application.Bookmark b = applyOp.BookmarkReference;
						if (b != null)
						{
							link.Actions.Remove(operation);
							link.Actions.Add(new ApplyBookmarkDocumentOperation(oldToNewMap[b], b.GetValidFlags()));
						}
					}
					else
					{
						var applyOp2 = operation as ApplyBookmarkComponentDocumentOperation;
						if (applyOp2 != null)
						{
							BookmarkComponent bc = applyOp2.BookmarkComponentReference;
							if (bc != null)
							{
								// A component operation refers to its owning legacy bookmark
								// through the component's ancestor, and keeps only that
								// component's flag.
								Application.Bookmark b = bc.Context.GetAncestor<Application.Bookmark>();
								link.Actions.Remove(operation);
								link.Actions.Add(new ApplyBookmarkDocumentOperation(oldToNewMap[b], bc.ComponentFlag));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Truncates to at most MaxBookmarkNameLength characters. A name of exactly 1000 characters
		/// also takes the Substring path, but comes back unchanged.
		/// </summary>
		private static string EnsureBookmarkNameLength(string name)
		{
			if (name.Length >= MaxBookmarkNameLength)
			{
				return name.Substring(0, MaxBookmarkNameLength);
			}
			return name;
		}

		/// <summary>
		/// Returns a timestamp strictly later than any earlier one handed out by this method, so
		/// two edits in the same clock tick still get distinct, ordered Modified values. Example:
		/// if the last value was 10:00:00.0000000 and the candidate is the same or earlier, the
		/// result is 10:00:00.0000001 (one tick later). The static field is shared by all managers
		/// and is not locked.
		/// </summary>
		private static DateTime GetUniqueCreationTime(DateTime candidate)
		{
			if (candidate <= lastUniqueCreatedTime)
			{
				// One TimeSpan tick is 100 nanoseconds, the smallest step that keeps the value
				// unique.
				candidate = lastUniqueCreatedTime + new TimeSpan(1);
			}
			lastUniqueCreatedTime = candidate;
			return lastUniqueCreatedTime;
		}

		/// <summary>
		/// Builds a search for public items plus those authored by the current user;
		/// ShowAllBookmarks also adds personal ones. Bookmarks and comments share one cache and are
		/// told apart only by HasComment.
		/// </summary>
		private IList<Bookmark> GetBookmarksOrComments(bool getBookmarks, bool synchronizeIfNeeded = false)
		{
			string expression = Localization.FormatInvariant(@"Visibility::Public or Author::""{0}""", UserName);
			if (FeatureToggles.ShowAllBookmarks)
			{
				expression += " or Visibility::Personal";
			}

			// Synchronizing first makes sure a list requested before the initial server sync
			// finishes is not incomplete.
			if (synchronizeIfNeeded && PendingInitialSynchronization)
			{
				Cache.Synchronize();
			}

			var list = Cache.PerformSearch(expression).Where(b => getBookmarks ? !b.HasComment : b.HasComment).ToList();
			list.Sort(DefaultCompareBookmarks);
			return list;
		}

		/// <summary>
		/// Internal entry point shared by bookmarks and comments. A null, empty or whitespace-only
		/// name is replaced by the active page title, if any, followed by the local short time, for
		/// example "Sales 14:05".
		/// </summary>
		private Bookmark AddNew(string name, BookmarkComponentFlags components, bool isComment, Guid? threadId, bool isPublic, CommentAnchor anchor)
		{
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(name.Trim()))
			{
				name = string.Empty;
				if (Document.ActivePageReference != null)
				{
					name += Document.ActivePageReference.Title + " ";
				}
				name += DateTime.Now.ToString("t", Thread.CurrentThread.CurrentCulture);
			}
			Bookmark.Properties properties = Bookmark.Properties.Create(EnsureBookmarkNameLength(name), components, isComment, threadId, anchor);
			properties.IsPublic = isPublic;
			return AddRemoveBookmark(null, () => Bookmark.Create(Document, properties));
		}

		/// <summary>
		/// Both adding and updating go through here. A null bookmarkToRemove adds, a null
		/// factoryMethod removes, and both together replace the old bookmark with the created one.
		/// Only the author or a library administrator may remove or replace an existing bookmark.
		/// </summary>
		private Bookmark AddRemoveBookmark(Bookmark bookmarkToRemove, BookmarkCache.BookmarkFactoryMethod factoryMethod)
		{
			if (bookmarkToRemove != null && !IsCurrentUserAuthorOrAdministrator(bookmarkToRemove))
			{
				// With no factory method the call is a pure removal, so the error message names
				// deletion rather than update.
				if (factoryMethod == null)
				{
					throw ExceptionHelper.InvalidOperation("An attempt was made to delete another user's bookmark.");
				}
				throw ExceptionHelper.InvalidOperation("An attempt was made to update another user's bookmark.");
			}
			// The document is marked dirty before the cache changes, so a later save writes out
			// the changed bookmark set.
			DocumentManager<Document> documentManager = analysisApplication.DocumentManager;
			if (!documentManager.IsDirty)
			{
				documentManager.SetDirty();
			}
			return Cache.AddRemoveBookmark(bookmarkToRemove, factoryMethod);
		}

		/// <summary>
		/// Comment state is reset for every document change, even without a synchronization
		/// service.
		/// </summary>
		private void AnalysisApplicationDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			CurrentComment = null;
			CommentsVisible = false;

			if (synchronizationService == null)
			{
				return;
			}
			
			if (Document != null)
			{
				Register(analysisApplication.DocumentManager.DocumentSaveLocation);
				// Bookmarks read from the file are merged only when the location does not
				// synchronize, because a synchronizing location gets its bookmarks from the
				// server. Either way, the loaded snapshot is then discarded.
				if (bookmarksInDxpFile != null)
				{
					if (!ShouldSynchronize(analysisApplication.DocumentManager.DocumentSaveLocation.OriginType))
					{
						bookmarksInDxpFile.MergeInto(Cache, false, false);
					}
					bookmarksInDxpFile = null;
				}
			}
		}

		/// <summary>
		/// Unregistering is deferred as a close action, so the cache stays usable until the
		/// document has actually closed.
		/// </summary>
		private void AnalysisApplicationDocumentClosing(object sender, ClosingEventArgs<Document> e)
		{
			if (synchronizationService != null)
			{
				e.AddCloseAction(Unregister);
			}
		}

		/// <summary>
		/// One routine serves both real application and dry-run validation. BookmarkShouldBeApplied
		/// decides whether the work runs inside a document transaction or only checks validity
		/// without a transaction.
		/// </summary>
		private void Apply(Bookmark bookmark, BookmarkApplyContext context)
		{
			Robustness.ValidateArgumentNotNull("bookmark", bookmark);
			Robustness.ValidateArgumentNotNull("context", context);
			try
			{
				var executor = new Executor(() => bookmark.Apply(Document, context));
				if (context.BookmarkShouldBeApplied)
				{
					CorePerformanceCounters.Application.IncrementBookmarkApplications();
					Document.Transactions.ExecuteTransaction(executor);
				}
				else
				{
					CorePerformanceCounters.Application.IncrementBookmarkValidityChecks();
					executor();
				}

				// Issues are cached per bookmark id so HasCachedIssues can answer without
				// reapplying. A clean run removes any stale entry.
				if (context.HasIssues)
				{
					string analysisIssues = context.GetIssues();
					issuesCache[bookmark.Id] = analysisIssues;
					// The user is only notified on a real application; a validity check records
					// the issues silently.
					if (context.BookmarkShouldBeApplied)
					{
						Logger.InfoFormat("The following issues were detected when applying bookmark '{0}':{1}{2}", bookmark.Name, Environment.NewLine, analysisIssues);
						this.notificationService.AddInformationNotification(Localization.Format(Properties.Resources.BookmarkManagerApplyIssues, bookmark.Name), "", analysisIssues);
					}
				}
				else
				{
					if (issuesCache.ContainsKey(bookmark.Id))
					{
						issuesCache.Remove(bookmark.Id);
					}
				}

				AnalysisApplication.LogAction(AnalysisAction.ApplyBookmark, true, bookmark.Name, null);
			}
			catch (Exception x)
			{
				Logger.Error("Bookmark could not be applied: '" + bookmark.Name + "'.", x);
				AnalysisApplication.LogAction(AnalysisAction.ApplyBookmark, false, bookmark.Name, null);
				throw;
			}
		}

		internal HashSet<Guid> GetBookmarksUsedInDocument()
		{
			HashSet<Guid> bookmarkIds = new HashSet<Guid>();
			bookmarkIds.AddRange(GetBookmarksUsedInActionLinks());
			bookmarkIds.AddRange(GetBookmarksUsedInReports());
			return bookmarkIds;
		}

		private IEnumerable<Guid> GetBookmarksUsedInActionLinks()
		{
			HashSet<Guid> bookmarkIds = new HashSet<Guid>();
			Document.Pages.ForEachNodeInSubTree(delegate(Node node)
			{
				ActionLink actionLink = node as ActionLink;
				if (actionLink != null)
				{
					foreach (ApplyBookmarkDocumentOperation bookmarkAction in actionLink.Actions.OfType<ApplyBookmarkDocumentOperation>())
					{
						bookmarkIds.Add(bookmarkAction.BookmarkId);
					}
				}
			});
			return bookmarkIds;
		}

		private IEnumerable<Guid> GetBookmarksUsedInReports()
		{
			foreach (PreparedExportReport report in Document.PreparedExportReports)
			{
				foreach (Guid id in report.GetBookmarkReferences())
				{
					yield return id;
				}
			}
		}

		/// <summary>
		/// Only library locations have a stable id to share with the server. Other locations get a
		/// fresh Guid on each registration.
		/// </summary>
		private void Register(DocumentLocation location)
		{
			AnalysisId = location.OriginType == DocumentLocationType.Library ? location.Id : Guid.NewGuid();
			Cache = this.synchronizationService.Register(this, this.ShouldSynchronize(location.OriginType));
		}

		/// <summary>
		/// Synchronization needs a library location and a connected server; local files always
		/// embed their bookmarks.
		/// </summary>
		private bool ShouldSynchronize(DocumentLocationType location)
		{
			if (location == DocumentLocationType.Library)
			{
				if (GetService<ConnectivityService>().Server != null)
				{
					return true;
				}
			}
			return false;
		}

		private void Unregister()
		{
			this.synchronizationService.Unregister(this);
			Cache = null;
		}
	}
}
