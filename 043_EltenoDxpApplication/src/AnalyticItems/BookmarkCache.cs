using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using log4net;
using log4net.Core;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.UserDirectory;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using static Elteno.Dxp.Internal.Diagnostics.WebLogger;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.Library;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using EltenoPrincipal = Elteno.Dxp.Services.EltenoPrincipal;
using LibraryItem = Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem;
using BookmarkService = Elteno.Dxp.Services.Library.BookmarkService;
using LibraryService = Elteno.Dxp.Services.Library.LibraryService;
using SearchParameters = Elteno.Dxp.Framework.Library.SearchParameters;

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents a local cache for bookmarks. The goal of the local cache is to fit as much of the bookmark
	/// handling as possible on the client, making web access a viewer part of the user model. This is done
	/// by synchronizing the cache with the server, and keeping the cache up-to-date at all times.
	/// </summary>
	/// <remarks>
	/// The cache class must support multi-threaded access, since some parts of the user model (like the
	/// bookmark list in the user interface) must work using an asynchronous model in order to be stable.
	/// In addition to this, there may only be one global cache per analysis. This means that any task
	/// related to bookmark manipulation must be forwarded to the cache instead of being performed
	/// locally.
	/// </remarks>
	internal sealed class BookmarkCache
	{
		internal enum PendingChange
		{
			Add,
			Remove,
			Update,
		}

		private static readonly ILog Logger = LogManager.GetLogger(typeof(BookmarkCache));

		// the oldest web service api that supports bookmark attachments if trying to use a newer client
		private static readonly Version MinimumServerVersionApiV2 = new Version(25, 0, 0, 40);

		//
		// Shared state
		//

		private readonly Guid analysisId;
		private readonly Object synchronizationLock = new Object();
		private readonly ConcurrentDictionary<Guid, Guid> bookmarkToLibraryId = new ConcurrentDictionary<Guid, Guid>();
		private readonly ConcurrentDictionary<Guid, User> bookmarkIdToUserMapping = new ConcurrentDictionary<Guid, User>();
		private readonly Dictionary<Guid, Bookmark> bookmarksCache = new Dictionary<Guid, Bookmark>();
		private readonly ConcurrentDictionary<String, Guid> embeddedResourceToLibraryId = new ConcurrentDictionary<String, Guid>();
		private readonly Set<BookmarkManager> managers = new Set<BookmarkManager>();
		private readonly Dictionary<EltenoPrincipal, Dictionary<Guid, PendingChange>> pendingChanges = new Dictionary<EltenoPrincipal, Dictionary<Guid, PendingChange>>();
		private readonly InternalLibraryManager libraryManager;
		private readonly bool isOnline;
		private readonly bool isSingleUser;
		private readonly bool serverApiVersion2;
		// Read and written under "synchronizationLock".
		private DateTime bookmarkFolderModifiedDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private bool hasPerformedInitialSynchronization;
		private bool lastSynchronizationSuccessful = true;
		private readonly EmbeddedResourceCache resourceCache;


		//
		// Public methods
		//

		public bool IsSingleUser
		{
			get
			{
				return isSingleUser;
			}
		}

		/// <summary>
		/// Adds only bookmarks whose ids are not yet cached; existing ids are ignored. When online
		/// and "saveToLibrary" is set, the new ones are queued for upload. Synchronization runs
		/// only if at least one bookmark was new.
		/// </summary>
		public void AddBookmarks(IEnumerable<Bookmark> bookmarks, IEnumerable<ImmutableEmbeddedResource> resources, Boolean fireEvent, bool saveToLibrary)
		{
			// For indication of whether any bookmarks have changed at all (to fire any changed-event).
			Boolean anyBookmarks = false;
			// For indication of whether any comment-bookmarks have changed (to fire any comments-changed-event).
			Boolean anyComments = false;
			// For indication of whether any bookmark info was actually changed (to trigger an update).
			Boolean bookmarkChanged = false;

			EltenoPrincipal principal = EltenoPrincipal.Current;

			// Add bookmarks to the local cache collection.
			// Set up pending changes list, so that the bookmarks are uploaded (if needed) whenever a bookmark manager synchronizes.
			// Store bookmarks in collection for any indication of whether any bookmarks or comments were actually changed.
			lock (bookmarksCache)
			{
				foreach (Bookmark bookmark in bookmarks)
				{
					if (!bookmarksCache.ContainsKey(bookmark.Id))
					{
						bookmarksCache.Add(bookmark.Id, bookmark);

						if (isOnline && saveToLibrary)
						{
							this.SetPendingChange(principal, bookmark.Id, PendingChange.Add);
						}
						
						// Indicate that the changed status of any bookmarks should be true.
						anyBookmarks = true;

						// For indication of whether any bookmarks were changed (or if there were only comments).
						bookmarkChanged |= !(bookmark.HasComment);
						// For indication of whether any comments were changed (or if there were only bookmarks).
						anyComments |= bookmark.HasComment;
					}
				}

				foreach (ImmutableEmbeddedResource resource in resources)
				{
					this.resourceCache.Add(resource);
				}
			}

			if (anyBookmarks)
			{
				if (fireEvent)
				{
					this.OnBookmarksChanged(bookmarkChanged, anyComments, new List<Pair<Bookmark, PendingChange>>(), null);
				}
				this.Synchronize();
			}
		}

		public void InteractWithNotificationServices(Action<NotificationService> interaction)
		{
			// quick copy of listeners to handle
			List<BookmarkManager> listeners = new List<BookmarkManager>();
			// The list of managers is copied under the lock, and the callbacks run outside it, so
			// a callback that registers or unregisters a manager cannot deadlock.
			lock (this.managers)
			{
				listeners.AddRange(this.managers);
			}

			// interact with listeners, outside thread lock
			foreach (BookmarkManager manager in listeners)
			{
				manager.InteractWithNotificationService(interaction);
			}
		}

		/// <summary>
		/// Both arguments set means update, only the factory means add, and only the bookmark to
		/// remove means remove. Neither means null. An update must keep the same id. A comment
		/// whose thread is not cached is dropped and null is returned.
		/// </summary>
		public Bookmark AddRemoveBookmark(Bookmark bookmarkToRemove, BookmarkFactoryMethod factoryMethod)
		{
			List<Pair<Bookmark, PendingChange>> commentsChanged = new List<Pair<Bookmark, PendingChange>>();

			// Type of change.
			PendingChange pendingChangeType;
			if (bookmarkToRemove != null && factoryMethod != null)
			{
				pendingChangeType = PendingChange.Update;
			}
			else if (bookmarkToRemove == null && factoryMethod != null)
			{
				pendingChangeType = PendingChange.Add;
			}
			else if (bookmarkToRemove != null)
			{
				pendingChangeType = PendingChange.Remove;
			}
			else
			{
				return null;
			}

			Bookmark bookmarkToAdd = null;
			if (factoryMethod != null)
			{
				bookmarkToAdd = factoryMethod();
				if (bookmarkToAdd == null)
				{
					throw ExceptionHelper.InvalidOperation("The factory method must create a bookmark.");
				}
			}
			if (bookmarkToRemove != null && bookmarkToAdd != null && bookmarkToRemove.Id != bookmarkToAdd.Id)
			{
				throw ExceptionHelper.InvalidOperation("The id of the removed bookmark '{0}' must be equal to the added bookmark '{1}'.", bookmarkToRemove.Id, bookmarkToAdd.Id);
			}

			bool commentsOnly;

			EltenoPrincipal principal = EltenoPrincipal.Current;

			lock (this.bookmarksCache)
			{
				// Note: Whether the change (removed or added) is a comment or a bookmark. If BOTH, commentsOnly will be false.
				commentsOnly = (bookmarkToRemove != null && bookmarkToRemove.HasComment) || (bookmarkToAdd != null && bookmarkToAdd.HasComment);

				if (commentsOnly)
				{
					if (bookmarkToAdd != null && (bookmarkToAdd.Comment.ThreadId != bookmarkToAdd.Id))
					{
						Bookmark thread;
						// If no thread exist - Add comment.
						if (!bookmarksCache.TryGetValue(bookmarkToAdd.Comment.ThreadId, out thread))
						{
							// Nothing to add or remove since thread bookmark does not exist.
							return null;
						}
					}
				}

				Set<Guid> bookmarkIds = new Set<Guid>();

				if (bookmarkToRemove != null)
				{
					bookmarkIds.Add(bookmarkToRemove.Id);
					commentsChanged.Add(new Pair<Bookmark, PendingChange>(bookmarkToRemove, pendingChangeType));

					// try to remove all comments as well
					Comment comment = bookmarkToRemove.Comment;
					if (pendingChangeType == PendingChange.Remove && comment != null && comment.ThreadId == bookmarkToRemove.Id)
					{
						// Removing a thread bookmark also removes every comment that points to it.
						foreach (Bookmark candidate in this.bookmarksCache.Values)
						{
							comment = candidate.Comment;
							if (comment != null && comment.ThreadId == bookmarkToRemove.Id)
							{
								bookmarkIds.Add(candidate.Id);
								commentsChanged.Add(new Pair<Bookmark, PendingChange>(candidate, pendingChangeType));
							}
						}
					}
				}
				else
				{
					// if added, only track the added bookmark
					bookmarkIds.Add(bookmarkToAdd.Id);
					commentsChanged.Add(new Pair<Bookmark, PendingChange>(bookmarkToAdd, pendingChangeType));
				}

				foreach (Guid id in bookmarkIds)
				{
					this.SetPendingChange(principal, id, pendingChangeType);
					if (pendingChangeType == PendingChange.Remove)
					{
						this.bookmarksCache.Remove(id);
					}
					else // add or update
					{
						// All tracked ids get the new bookmark. For an add or update only the
						// added id is tracked, because comments of a thread are only tracked
						// for a removal.
						this.bookmarksCache[id] = bookmarkToAdd;
					}
				}
			}

			this.OnBookmarksChanged(!commentsOnly, commentsOnly, commentsChanged, principal);
			return bookmarkToAdd;
		}

		/// <summary>
		/// Downloads the bookmark with the given id from the library. Returns null if it is pending removal or not found.
		/// </summary>
		/// <param name="bookmarkId"></param>
		/// <returns></returns>
		public Bookmark DownloadBookmark(Guid bookmarkId)
		{
			try
			{
				using (HttpOperationContext.Create())
				{
					// Check if the bookmark has been removed. If so, ignore.
					lock (this.bookmarksCache)
					{
						// A bookmark queued for removal by any user is not downloaded again.
						foreach (Dictionary<Guid, PendingChange> principalPendingChanges in this.pendingChanges.Values)
						{
							PendingChange pendingChange;
							if (principalPendingChanges.TryGetValue(bookmarkId, out pendingChange) && pendingChange == PendingChange.Remove)
							{
								return null;
							}
						}
					}

					//
					// Find library items.
					//

					List<LibraryEntry> entries = BookmarkManager.FindLibraryBookmarks(this.analysisId, this.libraryManager, new[] { bookmarkId }, LibraryEntry.Fields.Default);
					// Anything other than exactly one match, including none or duplicates, is
					// treated as not found.
					if (entries.Count != 1)
					{
						return null;
					}
					Guid libraryId = entries[0].Id;
					// Cache mapping entry.
					this.bookmarkToLibraryId[bookmarkId] = libraryId;
					this.bookmarkIdToUserMapping[bookmarkId] = entries[0].CreatedBy;

					//
					// Download attachment.
					//
					BookmarkLoadItemsResult result = GetBookmarkService(EltenoPrincipal.Current).LoadItems(GuidConverter.Convert(this.analysisId), GuidConverter.Convert(new[] { libraryId }), true);
					Guid attachmentId = GuidConverter.Convert(result.attachmentId);
					List<LibraryEntry> libraryItems = InternalLibraryManager.Convert(result.items);

					//
					// Update cache.
					//
					Dictionary<Guid, Bookmark> updatedBookmarks = UpdateCache(attachmentId, libraryItems);

					Bookmark bookmark;
					if (updatedBookmarks.TryGetValue(bookmarkId, out bookmark))
					{
						//
						// only return requested bookmark.
						//
						lock (this.bookmarksCache)
						{
							this.bookmarksCache[bookmarkId] = bookmark;
						}
						return bookmark;
					}

					// no requested bookmark in download
					return null;
				}
			}
			catch (LibraryServiceException exception)
			{
				throw new LibraryException(exception);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void RemoveAll(bool bookmarks, bool comments)
		{
			EltenoPrincipal principal = EltenoPrincipal.Current;

			bool anyBookmarks = false;
			bool anyComments = false;

			// Collect all removed comments.
			List<Pair<Bookmark, PendingChange>> commentsChanged = new List<Pair<Bookmark, PendingChange>>();

			lock (this.bookmarksCache)
			{
				// Iterate a separate collection, so that you can remove from the original one during the iteration.
				foreach (KeyValuePair<Guid, Bookmark> keyValuePair in new Dictionary<Guid, Bookmark>(this.bookmarksCache))
				{
					bool isComment = keyValuePair.Value.HasComment;
					bool isBookmark = !isComment;

					if ((isBookmark && bookmarks) || (isComment && comments))
					{
						this.SetPendingChange(principal, keyValuePair.Value.Id, PendingChange.Remove);
						this.bookmarksCache.Remove(keyValuePair.Value.Id);
						anyBookmarks |= isBookmark;
						anyComments |= isComment;

						if (isComment)
						{
							commentsChanged.Add(new Pair<Bookmark, PendingChange>(keyValuePair.Value, PendingChange.Remove));
						}
					}
				}
			}

			if (anyBookmarks || anyComments)
			{
				this.OnBookmarksChanged(anyBookmarks, anyComments, commentsChanged, principal);
			}
		}

		public PersistedBookmarks GetBookmarks()
		{
			lock (this.bookmarksCache)
			{
				return new PersistedBookmarks(this.bookmarksCache.Values, this.resourceCache.Values);
			}
		}

		public int GetRegisteredBookmarkManagerCount()
		{
			lock (this.managers)
			{
				return this.managers.Count;
			}
		}

		public List<Bookmark> PerformSearch(string expression)
		{
			BookmarkSearchExecutor executor = new BookmarkSearchExecutor(expression, true);
			List<Bookmark> found = new List<Bookmark>();

			List<Bookmark> bookmarks = new List<Bookmark>();
			lock (this.bookmarksCache)
			{
				bookmarks.AddRange(this.bookmarksCache.Values);
			}

			foreach (Bookmark bookmark in bookmarks)
			{
				if (executor.Match(bookmark))
				{
					found.Add(bookmark);
				}
			}

			return found;
		}

		public int RegisterBookmarkManager(BookmarkManager manager)
		{
			lock (this.managers)
			{
				this.managers.Add(manager);
				return this.managers.Count;
			}
		}

		public void Synchronize()
		{
			ApplicationThreadSettings settings = this.GetApplicationThreadSettings();
			if (settings == null)
			{
				return;
			}
			this.Synchronize(settings);
		}

		public bool TryGetBookmark(Guid id, out Bookmark bookmark)
		{
			lock (this.bookmarksCache)
			{
				return this.bookmarksCache.TryGetValue(id, out bookmark);
			}
		}

		public int UnregisterBookmarkManager(BookmarkManager manager)
		{
			lock (this.managers)
			{
				this.managers.Remove(manager);
				return this.managers.Count;
			}
		}

		#region Private implementation details

		/// <summary>
		/// Builds the library items for the bookmarks and, through the out list, items for
		/// resources whose library id is in "newEmbeddedResources". Each resource appears only once
		/// even when several bookmarks share it. Every bookmark depends on the analysis with
		/// cascading delete. A comment also depends on its thread, with cascading delete, but only
		/// when the thread's library id is already mapped.
		/// </summary>
		private List<LibraryItem> Convert(IEnumerable<Bookmark> bookmarks, Set<Guid> newEmbeddedResources, out List<LibraryItem> newEmbeddedResourceItems)
		{
			List<LibraryItem> result = new List<LibraryItem>();

			newEmbeddedResourceItems = new List<LibraryItem>();

			// build up library items for bookmark handling
			InternalLibraryItemType type = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Bookmark);
			ItemType itemType = new ItemType()
			{
				container = type.IsContainer,
				displayName = type.DisplayName,
				fileSuffix = type.FileSuffix,
				id = GuidConverter.Convert(type.Id),
				label = type.Label.Substring(type.Label.IndexOfOrdinal('.') + 1),
				labelPrefix = type.Label.Substring(0, type.Label.IndexOfOrdinal('.')),
				mimeType = type.MimeType
			};
			Fields[] fieldsSet = LibraryEntry.ToServerType(LibraryEntry.Fields.Default | LibraryEntry.Fields.Properties);

			// build up library items for embedded resources handling
			InternalLibraryItemType resourceType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.EmbeddedResource);
			ItemType resourceItemType = new ItemType()
			{
				container = resourceType.IsContainer,
				displayName = resourceType.DisplayName,
				fileSuffix = resourceType.FileSuffix,
				id = GuidConverter.Convert(resourceType.Id),
				label = resourceType.Label.Substring(resourceType.Label.IndexOfOrdinal('.') + 1),
				labelPrefix = resourceType.Label.Substring(0, resourceType.Label.IndexOfOrdinal('.')),
				mimeType = resourceType.MimeType
			};
			Fields[] resourceFieldsSet = LibraryEntry.ToServerType(LibraryEntry.Fields.Properties);

			Set<Guid> uploadedResources = new Set<Guid>();
			foreach (Bookmark bookmark in bookmarks)
			{
				List<RequiredItem> libraryDependencies = new List<RequiredItem>()
				{
					// cascade delete bookmark if analysis is removed
					new RequiredItem()
					{
						cascadingDelete = true,
						description = String.Empty,
						item = GuidConverter.Convert(this.analysisId)
					}
				};
				
				// Add thread as dependency if comment.
				if (bookmark.HasComment && bookmark.Comment.ThreadId != bookmark.Id)
				{
					Guid threadId = Guid.Empty;
					if (this.bookmarkToLibraryId.TryGetValue(bookmark.Comment.ThreadId, out threadId))
					{
						libraryDependencies.Add(new RequiredItem()
						{
							cascadingDelete = true,
							description = String.Empty,
							item = GuidConverter.Convert(threadId)
						});
					}
				}


				foreach (ImmutableEmbeddedResource resource in bookmark.GetEmbeddedResources())
				{
					Guid id = this.GetLibraryId(resource);
					libraryDependencies.Add(new RequiredItem()
					{
						cascadingDelete = false,
						description = String.Empty,
						item = GuidConverter.Convert(id)
					});

					if (newEmbeddedResources.Contains(id) && !uploadedResources.Contains(id))
					{
						uploadedResources.Add(id);
						newEmbeddedResourceItems.Add(new LibraryItem()
						{
							id = GuidConverter.Convert(id),
							parentId = GuidConverter.Convert(Guid.NewGuid()),
							title = GuidConverter.Convert(id),
							formatVersion = PersistenceVersionAttribute.Get(typeof(ImmutableEmbeddedResource)).ToString(),
							properties = new[]
                            {
                                new PropertyKeyValuePair()
                                {
                                    key = "HashValue",
                                    value = new[]
                                    {
                                        resource.Hash
                                    }
                                }
                            },
							fieldsSet = resourceFieldsSet,
							type = resourceItemType
						});
					}
				}

				List<String> bookmarkComponents = new List<string>();
				foreach (BookmarkComponentFlags flag in Enum.GetValues(typeof(BookmarkComponentFlags)))
				{
					// "All" is skipped so that only the single component names are listed.
					if (flag != BookmarkComponentFlags.All && ((bookmark.Components & flag) != 0))
					{
						bookmarkComponents.Add(Enum.GetName(typeof(BookmarkComponentFlags), flag));
					}
				}

				result.Add(new LibraryItem()
				{
					id = GuidConverter.Convert(this.GetLibraryId(bookmark)),
					parentId = GuidConverter.Convert(Guid.NewGuid()),
					title = GuidConverter.Convert(bookmark.Id),
					description = bookmark.Name,
					fieldsSet = fieldsSet,
					properties = new[]
					{
						new PropertyKeyValuePair()
						{
							key = "Visibility",
							value = new[] { bookmark.IsPublic ? "Public" : "Private" }
						},
						new PropertyKeyValuePair()
						{
							key = "BookmarkComponents",
							value = bookmarkComponents.ToArray()
						},
						new PropertyKeyValuePair()
						{
							key = "elteno.IsComment",
							value = new[] { bookmark.HasComment ? "true" : "false" }
						}
					},
					type = itemType,
					dependencies = libraryDependencies.ToArray(),
					formatVersion = Bookmark.AssemblyVersion.ToString(4)
				});
			}

			return result;
		}

		/// <summary>
		/// Writes the zip. Each new resource is written once, named by its library id, before the
		/// bookmark XML that uses it. Each bookmark is named by its library id, which is the same
		/// key "UpdateCache" uses to match entries.
		/// </summary>
		private void CreateZipAttachment(Stream stream, IEnumerable<Bookmark> bookmarks, Set<String> newEmbeddedResources)
		{
			Set<String> uploadedResources = new Set<String>();
			using (ZipWriter writer = new ZipWriter(stream))
			{
				foreach (Bookmark bookmark in bookmarks)
				{
					foreach (ImmutableEmbeddedResource resource in bookmark.GetEmbeddedResources())
					{
						if (newEmbeddedResources.Contains(resource.Hash) && !uploadedResources.Contains(resource.Hash))
						{
							uploadedResources.Add(resource.Hash);

							Guid libraryId = this.GetLibraryId(resource);
							using (Stream entryStream = writer.Stream4Entry(libraryId.ToString()))
							{
								resource.Save(entryStream);
							}
						}
					}

					using (Stream entryStream = writer.Stream4Entry(this.GetLibraryId(bookmark).ToString()))
					{
						CxxSession session = GlobalServicesAccess.GlobalServiceProvider.GetService<CxxSession>();
						bookmark.SaveXml(entryStream, session);
					}
				}
			}
		}

		private Set<Guid> FindExisting(IEnumerable<Bookmark> bookmarks)
		{
			Set<Guid> existingBookmarks = new Set<Guid>();
			List<Guid> bookmarkIds = new List<Guid>();
			foreach (Bookmark bookmark in bookmarks)
			{
				bookmarkIds.Add(bookmark.Id);
			}
			BookmarkManager.FindLibraryBookmarks(this.analysisId, this.libraryManager, bookmarkIds, LibraryEntry.Fields.Default).ForEach(entry => existingBookmarks.Add(GuidConverter.Convert(entry.Title)));

			return existingBookmarks;
		}

		/// <summary>
		/// Uses the settings of any one registered manager. With no managers it returns null and
		/// "Synchronize" does nothing.
		/// </summary>
		private ApplicationThreadSettings GetApplicationThreadSettings()
		{
			lock (this.managers)
			{
				foreach (BookmarkManager manager in this.managers)
				{
					return manager.GetApplicationThreadSettings();
				}
			}

			return null;
		}

		/// <summary>
		/// Throws for a resource whose hash has not yet been given a library id. "Update" maps all
		/// new hashes before it converts or zips anything.
		/// </summary>
		private Guid GetLibraryId(ImmutableEmbeddedResource embeddedResource)
		{
			Guid libraryId;
			if (!this.embeddedResourceToLibraryId.TryGetValue(embeddedResource.Hash, out libraryId))
			{
				throw ExceptionHelper.InvalidOperation("No library id found for the resource with hash '{0}'".Printf(embeddedResource.Hash));
			}
			return libraryId;
		}

		/// <summary>
		/// Generates a library id for the bookmark. If the bookmark has been seen before, we look in our bookmark mapping to find the id.
		/// </summary>
		/// <param name="bookmark"></param>
		/// <returns></returns>
		private Guid GetLibraryId(Bookmark bookmark)
		{
			// Gives a new id the first time a bookmark is seen. Later calls return the same id, so
			// the zip entry name and the library item id always match.
			return this.bookmarkToLibraryId.GetOrAdd(bookmark.Id, key => Guid.NewGuid());
		}

		private IEnumerable<Guid> GetLibraryIds(IEnumerable<Guid> bookmarkIds)
		{
			List<Guid> ids = new List<Guid>(bookmarkIds);
			foreach (Guid id in ids)
			{
				// A removed bookmark without a library id mapping was never stored and is skipped.
				Guid libraryId;
				if (this.bookmarkToLibraryId.TryGetValue(id, out libraryId))
				{
					yield return libraryId;
				}
			}
		}

		/// <summary>
		/// Asks the server for changes since "bookmarkFolderModifiedDate" and downloads them. The
		/// date is stored before anything is downloaded, so a later failure in this method does not
		/// cause the same range to be fetched again. Returns false with empty outputs when nothing
		/// changed.
		/// </summary>
		private bool HasModificationsSinceLastCheck(out Dictionary<Guid, Bookmark> updatedBookmarks, out Set<Guid> libraryBookmarks)
		{
			using (HttpOperationContext.Create())
			{
				// Check if library has been updated since the last time.
				BookmarkService client = GetBookmarkService(EltenoPrincipal.Current);
				// In multi-user mode the last argument is true. In single-user mode it is false.
				BookmarkUpdateCheckResult updateCheckResult = client.CheckForUpdates(GuidConverter.Convert(this.analysisId), this.bookmarkFolderModifiedDate, !this.isSingleUser);
				// Store last modified to make sure that we don't download the same bookmarks twice.
				this.bookmarkFolderModifiedDate = updateCheckResult.lastModificationDate;

				if (!updateCheckResult.isUpdated)
				{
					// Nothing new downloaded.
					updatedBookmarks = new Dictionary<Guid, Bookmark>();
					libraryBookmarks = new Set<Guid>();
					return false;
				}

				//
				// Crawl the library entries for modified bookmarks.
				//
				List<LibraryEntry> entries = InternalLibraryManager.Convert(updateCheckResult.items);
				libraryBookmarks = new Set<Guid>();
				Set<Guid> missingDependencies = new Set<Guid>();
				foreach (LibraryEntry entry in entries)
				{
					if (entry.ItemType.Type == InternalLibraryItemType.KnownType.Bookmark)
					{
						Guid bookmarkId;
						if (GuidConverter.TryParseGuid(entry.Title, out bookmarkId))
						{
							libraryBookmarks.Add(bookmarkId);
							this.bookmarkToLibraryId[bookmarkId] = entry.Id;
							this.bookmarkIdToUserMapping[bookmarkId] = entry.CreatedBy;
						}
						foreach (RequiredItem dependency in entry.Dependencies)
						{
							Guid libraryId;
							if (GuidConverter.TryParseGuid(dependency.item, out libraryId))
							{
								missingDependencies.Add(libraryId);
							}
						}
					}

					if (entry.ItemType.Type == InternalLibraryItemType.KnownType.EmbeddedResource)
					{
						String hash = GetHashValue(entry);
						if (!String.IsNullOrEmpty(hash))
						{
							this.embeddedResourceToLibraryId[hash] = entry.Id;
						}
					}
				}

				//
				// Find all required items that we don't already know
				//
				missingDependencies.Remove(this.analysisId);

				// don't download already known resources.
				missingDependencies.RemoveAll(this.embeddedResourceToLibraryId.Values);

				// remove bookmarks that were part of the update
				missingDependencies.RemoveAll(from id in libraryBookmarks select this.bookmarkToLibraryId[id]);

				//
				// Find any missing bookmark components.
				//
				if (missingDependencies.Count > 0)
				{
					BookmarkLoadItemsResult items = client.LoadItems(GuidConverter.Convert(this.analysisId), GuidConverter.Convert(missingDependencies), false);
					UpdateCache(GuidConverter.Convert(items.attachmentId), InternalLibraryManager.Convert(items.items));
				}

				//
				// Download the bookmarks.
				//
				updatedBookmarks = UpdateCache(GuidConverter.Convert(updateCheckResult.attachmentId), entries);
				return true;
			}
		}

		private void InitializeEmbeddedResourceToLibraryIdMapping()
		{
			SearchParameters parameters = new SearchParameters();
			parameters.AddEntryId(this.analysisId);
			parameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.EmbeddedResource));
			parameters.IncludeHiddenItems = true;

			List<LibraryEntry> entries = this.libraryManager.Search(parameters, LibraryEntry.Fields.Properties);
			Logger.DebugFormat("Initializing embedded resource to library id mapping. Found {0} embedded resources associated with analysis {1}.", entries.Count, this.analysisId);
			foreach (LibraryEntry entry in entries)
			{
				String hash = GetHashValue(entry);

				// When several entries share a hash, the first one found is kept and the others
				// are only logged. An entry without a hash property is stored under the empty
				// string.
				Guid libraryId = this.embeddedResourceToLibraryId.GetOrAdd(hash, entry.Id);
				if (libraryId != entry.Id)
				{
					Logger.DebugFormat("Duplicate embedded resource detected for analysis {0}. Embedded resource library entry {1} is a duplicate of {2}.", this.analysisId, entry.Id, libraryId);
				}
			}
		}

		private void OnBookmarksChanged(bool bookmarks, bool comments, List<Pair<Bookmark, PendingChange>> commentsChanged, EltenoPrincipal principal)
		{
			// quick copy of listeners to handle
			List<BookmarkManager> listeners = new List<BookmarkManager>();
			lock (this.managers)
			{
				listeners.AddRange(this.managers);
			}

			// fire event for listeners, outside thread lock
			foreach (BookmarkManager manager in listeners)
			{
				if (bookmarks)
				{
					manager.OnBookmarksChanged();
				}

				if (comments)
				{
					manager.OnCommentsChanged(commentsChanged, principal);
				}
			}
		}

		private void PerformSynchronization(ApplicationThreadSettings threadSettings, out bool anyBookmarks, out bool anyComments)
		{
			DateTime start = DateTime.MinValue;
			if (Logger.IsDebugEnabled)
            {
				start = DateTime.UtcNow;
            }

			Elteno.Dxp.Internal.Diagnostics.CorePerformanceCounters.Application.IncrementBookmarkSyncs();

			using (Timing.BeginBlock("BookmarkCache.PerformSynchronization"))
			{
				Stopwatch webTimingStopwatch = null;
				if (WebTimingLog.IsInfoEnabled)
				{
					webTimingStopwatch = new Stopwatch();
					webTimingStopwatch.Start();
				}

				EltenoPrincipal principal = threadSettings.ThreadPrincipal;

				bool anyBookmarksLocal = false;
				bool anyCommentsLocal = false;

				// The local copy should run on same thread, because no call outside the principal will touch the datatables in this block.
				EltenoPrincipal.Impersonate(principal, () =>
				{
					if (!this.hasPerformedInitialSynchronization)
					{
						this.InitializeEmbeddedResourceToLibraryIdMapping();
					}

					//
					// Perform the upload first if any bookmarks are pending.
					//

					List<EltenoPrincipal> principals;
					lock (this.bookmarksCache)
					{
						principals = new List<EltenoPrincipal>(this.pendingChanges.Keys);
					}

					foreach (EltenoPrincipal p in principals)
					{
						List<Guid> remove = new List<Guid>();
						List<Bookmark> add = new List<Bookmark>();
						List<Bookmark> updated = new List<Bookmark>();
						Dictionary<Guid, PendingChange> changes;

						lock (this.bookmarksCache)
						{
							if (this.pendingChanges.TryGetValue(p, out changes))
							{
								foreach (KeyValuePair<Guid, PendingChange> entry in changes)
								{
									if (entry.Value == PendingChange.Remove)
									{
										remove.Add(entry.Key);
									}
									else if (entry.Value == PendingChange.Add)
									{
										// Add and Update entries are expected to have a cached
										// bookmark, so the indexer throws if one is missing.
										// Removing from the cache is only done for Remove entries,
										// which are skipped here.
										add.Add(this.bookmarksCache[entry.Key]);
									}
									else
									{
										updated.Add(this.bookmarksCache[entry.Key]);
									}
								}

								// The whole per-user dictionary is removed while the lock is held.
								// New changes made during the upload then go into a fresh
								// dictionary and are not lost.
								this.pendingChanges.Remove(p);
							}
						}

						if (add.Count > 0 || remove.Count > 0 || updated.Count > 0)
						{
							using (Timing.BeginBlock("BookmarkCache.PerformSynchronization.Update"))
							{
								try
								{
									// first impersonate so that upload can be made as the current user
									EltenoPrincipal.Impersonate(p, () => this.Update(add, updated, remove));
								}
								catch
								{
									// if failed, put pending changes back for next try
									foreach (KeyValuePair<Guid, PendingChange> entry in changes)
									{
										// This goes through the same merge rules as any other
										// change. A change queued by the same user while the
										// upload ran may be merged with the restored entry, or may
										// throw.
										this.SetPendingChange(p, entry.Key, entry.Value);
									}
									throw;
								}
							}
						}
					}

					//
					// Download all bookmarks and filter on modifications.
					//

					Dictionary<Guid, Bookmark> updatedBookmarks;
					Set<Guid> libraryBookmarks;

					// The upload comes before the download so that the server state being checked
					// already holds this client's own changes.
					bool modified = this.HasModificationsSinceLastCheck(out updatedBookmarks, out libraryBookmarks);

					// The first synchronization always reports both bookmarks and comments as
					// changed, so that managers refresh even when the server has nothing new.
					if (!this.hasPerformedInitialSynchronization)
					{
						this.hasPerformedInitialSynchronization = true;

						anyCommentsLocal = true;
						anyBookmarksLocal = true;
					}

					if (!modified)
					{
						if (webTimingStopwatch != null && WebTimingLog.IsInfoEnabled)
						{
							WebTimingLog.LogToTimingLog(new TimingLogEventData(TimingOperations.SynchronizeBookmarks, Level.Debug, webTimingStopwatch.ElapsedMilliseconds, null, null, OperationStatus.Success,
								"No server modifications. Authenticated user: " + threadSettings.UserName, GuidConverter.Convert(this.analysisId)));
						}

						if (Logger.IsDebugEnabled) 
						{
							// Despite its name, this value is in milliseconds: the tick difference
							// divided by ticks per millisecond. For example, 1,200,000 ticks gives
							// 120 ms.
							long elapsedTicks = (DateTime.UtcNow.Ticks - start.Ticks) / TimeSpan.TicksPerMillisecond;
							if (elapsedTicks > 50) 
							{
								Logger.Debug("Sync elapsed ms: " + elapsedTicks);
							}
						}
						return;
					}

					lock (this.bookmarksCache)
					{
						foreach (var updatedBookmark in updatedBookmarks)
						{
							bool pendingChangeFound = false;

							// A server copy never replaces a bookmark that still has a local
							// change queued by any user. The local edit wins until it has been
							// uploaded.
							foreach (Dictionary<Guid, PendingChange> pendingChangesPerUser in this.pendingChanges.Values)
							{
								if (pendingChangesPerUser.ContainsKey(updatedBookmark.Key))
								{
									pendingChangeFound = true;
									break;
								}
							}
							if (!pendingChangeFound)
							{
								this.bookmarksCache[updatedBookmark.Key] = updatedBookmark.Value;
								anyBookmarksLocal |= !updatedBookmark.Value.HasComment;
								anyCommentsLocal |= updatedBookmark.Value.HasComment;
							}
						}

						// Iterates over a copy of the keys because entries are removed from the
						// cache inside the loop.
						foreach (Guid key in new List<Guid>(this.bookmarksCache.Keys))
						{
							// A cached bookmark that is not in the library list and has no queued
							// change is taken to have been deleted elsewhere. It is dropped
							// together with its id and user mappings.
							if (!libraryBookmarks.Contains(key))
							{
								bool pendingChangeFound = false;

								foreach (Dictionary<Guid, PendingChange> pendingChangesPerUser in this.pendingChanges.Values)
								{
									if (pendingChangesPerUser.ContainsKey(key))
									{
										pendingChangeFound = true;
										break;
									}
								}
								if (!pendingChangeFound)
								{
									Bookmark bookmark = this.bookmarksCache[key];
									this.bookmarksCache.Remove(key);
									this.RemoveBookmarkFromLocalMappings(key);
									anyBookmarksLocal |= !bookmark.HasComment;
									anyCommentsLocal |= bookmark.HasComment;
								}
							}
						}
					}

					if (webTimingStopwatch != null && WebTimingLog.IsInfoEnabled)
					{
						WebTimingLog.LogToTimingLog(new TimingLogEventData(TimingOperations.SynchronizeBookmarks, Level.Debug, webTimingStopwatch.ElapsedMilliseconds, null, null, OperationStatus.Success, "Full synchronization. Authenticated user: " + threadSettings.UserName, GuidConverter.Convert(this.analysisId)));
					}
				});

				anyComments = anyCommentsLocal;
				anyBookmarks = anyBookmarksLocal;
			}
		}

		private void RemoveBookmarkFromLocalMappings(Guid bookmarkId)
		{
			Guid id;
			this.bookmarkToLibraryId.TryRemove(bookmarkId, out id);
			User user;
			this.bookmarkIdToUserMapping.TryRemove(bookmarkId, out user);
		}

		/// <summary>
		/// Records one queued change per bookmark and user, merging it with any earlier one. Update
		/// after Remove, Add after Add and other pairs not listed throw. Add then Remove cancels
		/// out, so a bookmark never uploaded is never sent to the server. Callers already hold the
		/// "bookmarksCache" lock in several places; the lock is re-entrant, so taking it again here
		/// is harmless.
		/// </summary>
		private void SetPendingChange(EltenoPrincipal principal, Guid id, PendingChange change)
		{
			lock (this.bookmarksCache)
			{
				Dictionary<Guid, PendingChange> changes;
				if (!this.pendingChanges.TryGetValue(principal, out changes))
				{
					changes = new Dictionary<Guid, PendingChange>();
					this.pendingChanges[principal] = changes;
				}

				PendingChange previousChange;
				if (changes.TryGetValue(id, out previousChange))
				{
					// updated -> removed = removed
					if (previousChange == PendingChange.Update && change == PendingChange.Remove)
					{
						changes[id] = PendingChange.Remove;
						return;
					}
					// added -> removed = remove change
					if (previousChange == PendingChange.Add && change == PendingChange.Remove)
					{
						changes.Remove(id);
						return;
					}
					// added -> updated = ignore
					if (previousChange == PendingChange.Add && change == PendingChange.Update)
					{
						return;
					}
					// updated -> updated = ignore
					if (previousChange == PendingChange.Update && change == PendingChange.Update)
					{
						return;
					}

					// The message passes the new change first and the previous one second, so the
					// order in the text is reversed against the words "from" and "to".
					throw ExceptionHelper.InvalidOperation("Invalid state change from '{0}' to '{1}'", change, previousChange);
				}

				changes.Add(id, change);
			}
		}

		/// <summary>
		/// Only one synchronization runs at a time. Listeners and notifications are handled outside
		/// "synchronizationLock". A failure shows one error notification, further failures stay
		/// silent, and the first success after that shows a recovery notice.
		/// </summary>
		private void Synchronize(ApplicationThreadSettings threadSettings)
		{
			if (!this.isOnline)
			{
				return;
			}

			Stopwatch webTimingStopwatch = null;

			try
			{
				if (Logger.IsInfoEnabled || WebTimingLog.IsDebugEnabled)
				{
					webTimingStopwatch = new Stopwatch();
					webTimingStopwatch.Start();
				}

				bool anyBookmarks;
				bool anyComments;
				lock (this.synchronizationLock)
				{
					if (Logger.IsInfoEnabled && webTimingStopwatch != null)
					{
						webTimingStopwatch.Stop();
						// Only the time spent waiting for the lock is measured here. The stopwatch
						// is stopped, so the later timing-log entry records this wait, not the
						// synchronization itself.
						if (webTimingStopwatch.ElapsedMilliseconds >= 1000) // 1s
						{
							// Unusually long time to acquire bookmark synchronization lock. There might be a problem with file locks
							Logger.Info("Acquiring the BookmarkCache synchronizationLock for analysis '{0}' took {1} ms.".FormatInvariant(this.analysisId, webTimingStopwatch.ElapsedMilliseconds));
						}
					}

					this.PerformSynchronization(threadSettings, out anyBookmarks, out anyComments);
				}

				if (anyComments || anyBookmarks)
				{
					this.OnBookmarksChanged(anyBookmarks, anyComments, new List<Pair<Bookmark, PendingChange>>(), null);
				}

				if (!this.lastSynchronizationSuccessful)
				{
					this.InteractWithNotificationServices(service => service.AddInformationNotification(Elteno.Dxp.Application.Properties.Resources.BookmarkSynchronizationRecovered, null, null));
					Logger.Info("Bookmark synchronization of analysis '{0}' has recovered.".FormatInvariant(this.analysisId));
				}

				this.lastSynchronizationSuccessful = true;
			}
			catch (Exception exception)
			{
				if (this.lastSynchronizationSuccessful)
				{
					this.InteractWithNotificationServices(service => service.AddErrorNotification(Elteno.Dxp.Application.Properties.Resources.BookmarkSynchronizationFailed, exception));
					Logger.Error("Bookmark synchronization of analysis '{0}' failed".FormatInvariant(this.analysisId), exception);
				}

				this.lastSynchronizationSuccessful = false;
			}

			if (webTimingStopwatch != null && WebTimingLog.IsDebugEnabled)
			{
				WebTimingLog.LogToTimingLog(new TimingLogEventData(TimingOperations.SyncBookmarkCache, Level.Debug, webTimingStopwatch.ElapsedMilliseconds, null, threadSettings.UserName, lastSynchronizationSuccessful ? OperationStatus.Success : OperationStatus.Failed, null, GuidConverter.Convert(this.analysisId)));
			}
		}

		private void Update(List<Bookmark> added, List<Bookmark> updated, List<Guid> removed)
		{
			// Nothing to send means no attachment is uploaded and no service call is made.
			if ((added.Count + updated.Count + removed.Count) == 0)
			{
				return;
			}

			try
			{
				// used to minimize number of additions and also upload attachment with all new bookmark resource parts in one go
				List<Bookmark> bookmarks = new List<Bookmark>();
				bookmarks.AddRange(added);
				bookmarks.AddRange(updated);
				Set<String> newEmbeddedResourceHashes = new Set<String>();
				Set<Guid> newEmbeddedResources = new Set<Guid>();

				// find new bookmark resources
				foreach (String hash in GetResourceHashes(bookmarks))
				{
					Guid libraryId = Guid.NewGuid();
					// "GetOrAdd" returns the fresh id only when the hash was unknown. Only those
					// resources are zipped and sent as new library items. A hash that is already
					// mapped reuses its existing library id.
					if (this.embeddedResourceToLibraryId.GetOrAdd(hash, libraryId) == libraryId)
					{
						// new resource
						newEmbeddedResourceHashes.Add(hash);
						newEmbeddedResources.Add(libraryId);
					}
				}

				using (HttpOperationContext.Create())
				{
					// Upload bookmarks as attachment.
					Guid attachmentId = UploadAttachment((Stream stream) => this.CreateZipAttachment(stream, bookmarks, newEmbeddedResourceHashes));

					// Map the attachment entries to library entry ids, so that the service can process the upload.
					List<LibraryItem> resourceItems;
					List<LibraryItem> updatedResourceItems;
					// Servers older than "MinimumServerVersionApiV2" cannot take an add for an id
					// that already exists. Bookmarks the library already holds are therefore moved
					// from the added list to the updated list.
					if (!this.serverApiVersion2)
					{
						// Find all bookmarks that matches the removed bookmarks to be able to distinct them from the added bookmarks.
						// The library rest api supports adding bookmarks with the same name (it even creates a dependency from the analysis to the visual component in the bookmark).
						// The webclient does not support this (the bookmark toolbox) and therefore we do not want to add too many bookmark with the same title.
						// The soap api doesn't support updating nor removing bookmarks so thats why we cannot assume that all added bookmarks are new. There can actually already exist bookmarks on the server with the same id.
						// The add method will fail if we add a bookmark with the same id, so thats why we extract all bookmarks with the same id to an updated collection instead.
						// Since soap api also do not return a warning about this, we just have to assume that this service method is called with correct argument
						Set<Guid> alreadyAdded = this.FindExisting(added);
						Predicate<Bookmark> predicate = bookmark => alreadyAdded.Contains(bookmark.Id);
						updated.AddRange(added.FindAll(predicate));
						added.RemoveAll(predicate);
					}
					List<LibraryItem> addedItems = this.Convert(added, newEmbeddedResources, out resourceItems);
					List<LibraryItem> updatedItems = this.Convert(updated, newEmbeddedResources, out updatedResourceItems);
					// New resource items are always sent as additions, even when they come from
					// updated bookmarks.
					addedItems.AddRange(resourceItems);
					addedItems.AddRange(updatedResourceItems);

					// Upload the modified bookmarks
					BookmarkService service = GetBookmarkService(EltenoPrincipal.Current);
					service.Update(GuidConverter.Convert(this.analysisId), addedItems.ToArray(), updatedItems.ToArray(), GuidConverter.Convert(this.GetLibraryIds(removed)), GuidConverter.Convert(attachmentId));
				}

				// Mappings for removed bookmarks are dropped only after the service call has
				// succeeded. "GetLibraryIds" still needs them during the call.
				removed.ForEach(this.RemoveBookmarkFromLocalMappings);
			}
			catch (TargetInvocationException e)
			{
				// SOAP exceptions are directly wrapped using TII
				throw new LibraryException(e);
			}
		}

		/// <summary>
		/// Reads the bookmarks and resources from a downloaded attachment. An empty attachment id
		/// gives an empty result. IO and access errors are logged and whatever was read so far is
		/// returned. A bookmark that fails to deserialize is skipped. The temporary file is always
		/// deleted.
		/// </summary>
		private Dictionary<Guid, Bookmark> UpdateCache(Guid attachmentId, IEnumerable<LibraryEntry> libraryItems)
		{
			if (attachmentId == Guid.Empty)
			{
				return new Dictionary<Guid, Bookmark>();
			}

			// build attachment entry to library entry mapping
			Dictionary<string, LibraryEntry> attachmentName2EntryMap = new Dictionary<string, LibraryEntry>();
			foreach (LibraryEntry entry in libraryItems)
			{
				// Every zip entry must have a matching library entry keyed by id string, or the
				// lookups below throw. Duplicate item ids throw here.
				attachmentName2EntryMap.Add(entry.IdAsString, entry);
			}

			Dictionary<Guid, Bookmark> result = new Dictionary<Guid, Bookmark>();

			String path = null;
			try
			{
				path = this.libraryManager.LoadContents(GuidConverter.Convert(attachmentId));
				using (ZipReader reader = new ZipReader(path))
				{
					// Recreate embedded resources before recreating the bookmarks.
					foreach (string entry in reader.GetEntries())
					{
						if (attachmentName2EntryMap[entry].ItemType.Type == InternalLibraryItemType.KnownType.EmbeddedResource)
						{
							using (Stream stream = reader.Stream4Entry(entry))
							{
								using (HybridStream hybridStream = new HybridStream("hbc"))
								{
									// Copy, since the decompression output stream cannot be bound to a "ImmutableEmbeddedResource.Read".
									stream.CopyTo(hybridStream);
									hybridStream.Seek(0, SeekOrigin.Begin);
									ImmutableEmbeddedResource embeddedResource = ImmutableEmbeddedResource.Read(hybridStream);
									this.resourceCache.Add(embeddedResource);
								}
							}
						}
					}

					// Read all bookmarks from the xml files.
					foreach (string entry in reader.GetEntries())
					{
						if (attachmentName2EntryMap[entry].ItemType.Type == InternalLibraryItemType.KnownType.Bookmark)
						{
							using (Stream stream = reader.Stream4Entry(entry))
							{
								try
								{
									Bookmark bookmark = Bookmark.ReadFromXml(stream, new AnalyticItemSerializationContext(this.resourceCache, null), this.bookmarkIdToUserMapping);
									result.Add(bookmark.Id, bookmark);
								}
								catch (SerializationException e)
								{
									Logger.Warn("Could not deserialize bookmark, ignoring.", e);
								}
							}
						}
					}
				}
			}
			catch (IOException e)
			{
				Logger.Error("Failed to download bookmarks", e);
			}
			catch (UnauthorizedAccessException e)
			{
				Logger.Error("Failed to download bookmarks", e);
			}
			finally
			{
				if (!String.IsNullOrEmpty(path))
				{
					InternalIOUtilities.TryDeleteFile(path);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the first "HashValue" property value, or an empty string when there is none.
		/// Throws if the entry was loaded without properties.
		/// </summary>
		private static String GetHashValue(LibraryEntry entry)
		{
			if (!entry.HasField(LibraryEntry.Fields.Properties))
			{
				throw ExceptionHelper.InvalidOperation("The library entry has no properties.");
			}

			List<String> definedHashes;
			if (entry.Properties.TryGetProperty("HashValue", out definedHashes))
			{
				foreach (String hash in definedHashes)
				{
					return hash;
				}
			}

			return String.Empty;
		}

		private static BookmarkService GetBookmarkService(EltenoPrincipal principal)
		{
			return Servers.GetWebService<BookmarkService>(principal);
		}

		private static Set<String> GetResourceHashes(IEnumerable<Bookmark> bookmarks)
		{
			Set<String> hashes = new Set<String>();

			foreach (Bookmark bookmark in bookmarks)
			{
				foreach (ImmutableEmbeddedResource resource in bookmark.GetEmbeddedResources())
				{
					if (!hashes.Contains(resource.Hash))
					{
						hashes.Add(resource.Hash);
					}
				}
			}

			return hashes;
		}

		private static Guid UploadAttachment(Action<Stream> streamWriter)
		{
			try
			{
				LibraryService service = Servers.GetWebService<LibraryService>(EltenoPrincipal.Current);
				return GuidConverter.Convert(service.UploadAttachment(streamWriter));
			}
			catch (CanceledException)
			{
				throw;
			}
			catch (LibraryServiceException exception)
			{
				throw new LibraryException(exception);
			}
			catch (Exception exception)
			{
				throw new LibraryException("Unexpected exception thrown in UploadAttachment", exception);
			}
		}

		#endregion

		#region Constructor and delegates

		public delegate Bookmark BookmarkFactoryMethod();

		/// <summary>
		/// Creates a new instance of <c>BookmarkCache</c> class.
		/// </summary>
		/// <param name="analysisId">The analysis id.</param>
		public BookmarkCache(Guid analysisId, InternalLibraryManager libraryManager, bool isSingleUser, bool isOnline, ServerInformation serverInfo)
		{
			this.analysisId = analysisId;
			this.libraryManager = libraryManager;
			this.resourceCache = new EmbeddedResourceCache();
			this.isSingleUser = isSingleUser;
			this.isOnline = isOnline;
			// Without server information, the older API path is assumed.
			this.serverApiVersion2 = serverInfo != null ? serverInfo.TechnicalVersion.CompareTo(MinimumServerVersionApiV2) >= 0 : false;
		}

		#endregion

		#region Properties and static helpers

		public EmbeddedResourceCache Resources
		{
			get
			{
				return this.resourceCache;
			}
		}

		public static void UploadBookmarks(BookmarkManager manager, PersistedBookmarks bookmarks, Guid analysisId)
		{
			var libraryManager = manager.GetService<InternalLibraryManager>();
			var serverInfo = manager.GetService<ConnectivityService>().Server;
			// Uses a temporary single-user, online cache just to push the given bookmarks through
			// one synchronization.
			BookmarkCache cache = new BookmarkCache(analysisId, libraryManager, true, true, serverInfo);

			bookmarks.MergeInto(cache, false, true);
			cache.Synchronize(manager.GetApplicationThreadSettings());
		}

		[DoNotUseOutsideAssembly]
		internal bool PendingInititalSynchronization
		{
			get
			{
				return this.isOnline && !this.hasPerformedInitialSynchronization;
			}
		}

		#endregion
	}
}
