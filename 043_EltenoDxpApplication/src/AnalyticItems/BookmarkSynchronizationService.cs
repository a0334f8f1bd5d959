/*
 * Shares one BookmarkCache per analysis id among all registered bookmark managers and keeps those
 * caches synchronized on two timers. A periodic timer synchronizes every cache; it is started by
 * the first online registration and stopped when the last cache is removed. A second timer drains
 * a queue of newly registered caches, one per tick. Register and Unregister update state under a
 * lock on the analyses dictionary, and code that also takes the queue lock takes it second,
 * keeping one lock order. Synchronize calls run outside the analyses lock.
 */
using System.Collections.Generic;
using System.Threading;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal sealed class BookmarkSynchronizationService : IDisposableService
	{
		private readonly ClientType clientType;

		private readonly ConnectivityService connectivityService;

		private readonly Dictionary<System.Guid, BookmarkCache> analyses = new Dictionary<System.Guid, BookmarkCache>();

		private readonly Queue<BookmarkCache> bookmarksNeedingInitialUpdate = new Queue<BookmarkCache>();

		private readonly Dictionary<BookmarkManager, System.Guid> registeredIds = new Dictionary<BookmarkManager, System.Guid>();

		private readonly Timer synchronizationTimer;

		private readonly Timer initalizeBookmarksTimer;

		private bool isTimerRunning;

		private bool disposed;

		private DisposeTracker disposeTracker;

		private bool IsOnline
		{
			get
			{
				if (connectivityService != null)
				{
					return connectivityService.IsOnline;
				}
				return false;
			}
		}

		public BookmarkSynchronizationService(ClientType clientType, ConnectivityService connectivityService)
		{
			disposeTracker = DisposeTrackerLog<BookmarkSynchronizationService>.CreateDisposeTracker();
			this.clientType = clientType;
			this.connectivityService = connectivityService;
			// Both timers start disabled: a due time and period of -1 mean no callbacks until
			// Change enables them.
			synchronizationTimer = SerializedTimer.Create(SynchronizationTimerCallback, null, -1, -1);
			initalizeBookmarksTimer = SerializedTimer.Create(InitalizeBookmarksTimerCallback, null, -1, -1);
		}

		public BookmarkCache Register(BookmarkManager manager, bool isOnline)
		{
			CorePerformanceCounters.Application.IncrementBookmarkCacheCount();
			lock (analyses)
			{
				System.Guid analysisId = manager.AnalysisId;
				// Dictionary.Add throws if the same manager is registered twice without
				// unregistering.
				registeredIds.Add(manager, analysisId);
				BookmarkCache value;
				if (!analyses.TryGetValue(analysisId, out value))
				{
					InternalLibraryManager service = manager.GetService<InternalLibraryManager>();
					Elteno.Dxp.Services.ServerInformation serverInformation = manager.GetService<ConnectivityService>().Server;
					value = new BookmarkCache(manager.AnalysisId, service, clientType != ClientType.Web, isOnline, serverInformation);
					analyses[analysisId] = value;
				}
				if (isOnline && !isTimerRunning)
				{
					// The interval is passed as the period with a due time of zero, so the first
					// synchronization runs at once. The interval comes from whichever manager
					// first registers online.
					int dueTime = GetMinimumSynchronizationInterval(clientType, manager);
					synchronizationTimer.Change(0, dueTime);
					isTimerRunning = true;
				}
				value.RegisterBookmarkManager(manager);
				if (isOnline)
				{
					lock (bookmarksNeedingInitialUpdate)
					{
						bookmarksNeedingInitialUpdate.Enqueue(value);
						// First tick after 100 ms, then every 500 ms, each dequeuing one cache.
						// With three caches queued, they sync at about 100, 600 and 1100 ms, and
						// the tick at 1600 ms stops the timer.
						initalizeBookmarksTimer.Change(100, 500);
					}
				}
				return value;
			}
		}

		public void Unregister(BookmarkManager manager)
		{
			CorePerformanceCounters.Application.DecrementBookmarkCacheCount();
			bool isLastManager;
			BookmarkCache bookmarkCache;
			System.Guid value;
			lock (analyses)
			{
				if (!registeredIds.TryGetValue(manager, out value) || !analyses.TryGetValue(value, out bookmarkCache))
				{
					return;
				}
				// The check and the sync are split so that the possibly slow final Synchronize
				// runs without holding the lock.
				isLastManager = bookmarkCache.GetRegisteredBookmarkManagerCount() == 1;
			}
			if (isLastManager)
			{
				if (IsOnline)
				{
					bookmarkCache.Synchronize();
				}
				else
				{
					LogManager.GetLogger(typeof(BookmarkSynchronizationService)).Info("Cannot Synchronize bookmarks in Unregister, since client is offline.");
				}
			}
			lock (analyses)
			{
				registeredIds.Remove(manager);
				// The count returned here, not isLastManager, decides removal, since other
				// managers may have registered between the two locks.
				if (bookmarkCache.UnregisterBookmarkManager(manager) == 0)
				{
					analyses.Remove(value);
				}
				if (isTimerRunning && analyses.Count == 0)
				{
					synchronizationTimer.Change(-1, -1);
					isTimerRunning = false;
				}
			}
		}

		public void Dispose()
		{
			if (!disposed)
			{
				DisposeTracker.DisposeAndClear(ref disposeTracker);
				disposed = true;
				synchronizationTimer.Dispose();
			}
		}

		/// <summary>
		/// Non-web clients use the user's BookmarkPreferences when available; other cases use the
		/// application setting. Seconds become milliseconds, so 60 becomes 60000.
		/// </summary>
		private static int GetMinimumSynchronizationInterval(ClientType clientType, BookmarkManager manager)
		{
			if (clientType != ClientType.Web)
			{
				PreferenceManager service = manager.GetService<PreferenceManager>();
				if (service != null)
				{
					BookmarkPreferences preference = service.GetPreference<BookmarkPreferences>();
					if (preference != null)
					{
						return preference.MinimumSynchronizationIntervalSeconds * 1000;
					}
				}
			}
			return Settings.Default.Bookmarks_MinimumSynchronizationIntervalSeconds * 1000;
		}

		private void SynchronizationTimerCallback(object stateInfo)
		{
			List<BookmarkCache> list = new List<BookmarkCache>();
			lock (analyses)
			{
				list.AddRange(analyses.Values);
				lock (bookmarksNeedingInitialUpdate)
				{
					// A full pass synchronizes every cache, so pending initial updates are dropped
					// and their timer is stopped.
					bookmarksNeedingInitialUpdate.Clear();
					initalizeBookmarksTimer.Change(-1, -1);
				}
			}
			if (!IsOnline)
			{
				return;
			}
			foreach (BookmarkCache item in list)
			{
				item.Synchronize();
			}
		}

		private void InitalizeBookmarksTimerCallback(object stateInfo)
		{
			BookmarkCache bookmarkCache = null;
			if (!IsOnline)
			{
				return;
			}
			lock (bookmarksNeedingInitialUpdate)
			{
				if (bookmarksNeedingInitialUpdate.Count > 0)
				{
					bookmarkCache = bookmarksNeedingInitialUpdate.Dequeue();
				}
				else
				{
					initalizeBookmarksTimer.Change(-1, -1);
				}
			}
			bookmarkCache?.Synchronize();
		}
	}
}
