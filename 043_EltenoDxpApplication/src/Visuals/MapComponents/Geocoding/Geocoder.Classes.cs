/*
 * Finds library data files flagged as geocoding tables and caches them with a default max age of
 * two hours. Start launches one low-priority background thread that calls
 * GetGeocodingLibraryEntries once to fill the cache early. Later callers on any thread use the
 * same method, which serializes on cacheLock. It returns the cached entries when every index is
 * present; otherwise it resolves the folder preference, searches the library and refills the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geocoding
{
	/// <summary>
	/// <para>Do not use.</para>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GeocodingLibraryEntryCacheService : IDisposableService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(GeocodingLibraryEntryCacheService));
		private readonly InternalLibraryManager internalLibraryManager;
		private readonly InternalPreferenceManager internalPreferenceManager;
		/// <summary>
		/// Volatile so that the unlocked null check in Start sees a thread created on another
		/// thread.
		/// </summary>
		private volatile Thread searchLibraryThread;
		private readonly object cacheLock = new Object();
		private readonly DataCache<int, LibraryEntry> geocodingLibraryCache = new DataCache<int, LibraryEntry>();

		public GeocodingLibraryEntryCacheService(InternalLibraryManager internalLibraryManager, InternalPreferenceManager internalPreferenceManager)
		{
			lock (cacheLock)
			{
				geocodingLibraryCache.DefaultMaxAge = TimeSpan.FromHours(2);
			}
			this.internalLibraryManager = internalLibraryManager;
			this.internalPreferenceManager = internalPreferenceManager;
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public InternalLibraryManager LibraryManager
		{
			get { return internalLibraryManager; }
		}

		private readonly Object started = new Object();

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public void Start()
		{
			// Double-checked: the unlocked test skips the lock once a thread exists, and the test
			// inside the lock stops two concurrent callers from both creating one.
			if (searchLibraryThread != null)
			{
				return;
			}

			lock (started)
			{
				if (searchLibraryThread != null)
				{
					return;
				}

				searchLibraryThread = new Thread(GetGeocodingLibraryEntiesThreadStart);
				BackgroundThread.SetName(@"GeocodingLibraryEntryCacheService.FindGeocodingLibraryEntries", searchLibraryThread);
				searchLibraryThread.IsBackground = true;
				searchLibraryThread.Priority = ThreadPriority.BelowNormal;

				try
				{
					searchLibraryThread.Start();
				}
				catch (ThreadStateException)
				{
				}
			}
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public List<LibraryEntry> GetGeocodingLibraryEntries()
		{
			lock (cacheLock)
			{
				// When offline, returns an empty list without touching the cache or the
				// preferences.
				if (!internalLibraryManager.IsOnline())
				{
					return new List<LibraryEntry>();
				}

				var preferences = GetPreferences();
				var parsedPreferences = new HashSet<Guid>();

				// Each preference is either a GUID string or a library folder path. Paths that
				// resolve to Guid.Empty, or that throw LibraryException, are left out and only
				// logged.
				foreach (var preference in preferences)
				{
					Guid id;
					if (GuidConverter.TryParseGuid(preference, out id))
					{
						parsedPreferences.Add(id);
						continue;
					}

					try
					{
						var entryId = internalLibraryManager.PathToId(preference, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
						if (entryId != Guid.Empty)
						{
							parsedPreferences.Add(entryId);
						}
					}
					catch (LibraryException e)
					{
						Logger.Warn("Fail to look up id for " + preference, e);
					}
				}

				List<LibraryEntry> entries = null;

				try
				{
					// On a cache miss, the search asks for SBDF data items, hidden ones included,
					// whose MapChart.IsGeocodingTable and MapChart.IsGeocodingEnabled properties
					// are both true, passing the resolved ids as EntryIds.
					if (!TryGetLibraryEntries(out entries))
					{
						var searchParameters = new SearchParameters();
						searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.SbdfData));
						searchParameters.IncludeHiddenItems = true;

						searchParameters.SearchPattern = Localization.FormatInvariant(@"{0}::true AND {1}::true", @"MapChart.IsGeocodingTable", @"MapChart.IsGeocodingEnabled");
						searchParameters.EntryIds.AddRange(parsedPreferences);
						entries = internalLibraryManager.Search(searchParameters, LibraryEntry.Fields.Default);

						SetLibraryEntries(entries);
					}
				}
				catch (LibraryException libraryException)
				{
					Logger.Warn("Failed to search for geocoding tables", libraryException);
				}

				// If the search throws LibraryException before entries is assigned, this returns
				// null rather than an empty list.
				return entries;
			}
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public void Dispose()
		{
			lock (cacheLock)
			{
				geocodingLibraryCache.Dispose();
			}
			searchLibraryThread = null;
		}

		private void SetLibraryEntries(List<LibraryEntry> entries)
		{
			lock (cacheLock)
			{
				// Entries are stored under their list index 0..n-1 so that TryGetLibraryEntries
				// can rebuild the list in order. An empty result leaves the cache empty, so the
				// next call searches again.
				geocodingLibraryCache.Clear();

				for (var i = 0; i < entries.Count; i++)
				{
					geocodingLibraryCache.Set(i, entries[i]);
				}
			}
		}

		private bool TryGetLibraryEntries(out List<LibraryEntry> entries)
		{
			lock (cacheLock)
			{
				if (geocodingLibraryCache.Count == 0)
				{
					entries = null;
					return false;
				}

				var list = new List<LibraryEntry>(geocodingLibraryCache.Count);
				for (var i = 0; i < geocodingLibraryCache.Count; i++)
				{
					LibraryEntry entry;
					// Any index that TryGetValue does not return makes the whole cached list a
					// miss. The caller then runs a full new search instead of returning a
					// shortened list.
					if (!geocodingLibraryCache.TryGetValue(i, out entry))
					{
						entries = null;
						return false;
					}

					list.Add(entry);
				}
				entries = list;
				return true;
			}
		}

		private void GetGeocodingLibraryEntiesThreadStart()
		{
			try
			{
				GetGeocodingLibraryEntries();
			}
			catch (Exception exception)
			{
				// Catching here keeps an exception from going unhandled on a background thread,
				// which in .NET ends the process.
				Logger.Error(@"Failed in search for geocoding entries in background thread", exception);
			}
		}

		private IEnumerable<string> GetPreferences()
		{
			return internalPreferenceManager.GetPreference<MapChartPreferences>().LimitGeocodingLibrarySearchFoldersTo;
		}
	}
}
