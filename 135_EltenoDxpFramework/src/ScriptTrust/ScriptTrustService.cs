using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	internal sealed class ScriptTrustService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (ScriptTrustService));
		private const string MutexName = "TrustedEltenoAnalysisScriptsCache";

		[DoNotUseOutsideAssembly]
		internal static ScriptTrustService Create(ClientType currentClientType, ConnectivityService connectivityService)
		{
			// Only desktop clients distinguish between online and offline. Other clients get no
			// server name and no offline cache.
			if (currentClientType == ClientType.Client)
			{
				if (connectivityService.IsOnline)
					return CreateForOnlineDesktop(connectivityService.ServerPublicUri.ToString());
				return CreateForOfflineDesktop();
			}
			return CreateForNonDesktop(currentClientType);
		}

		[DoNotUseOutsideAssembly]
		internal static ScriptTrustService CreateForNonDesktop(ClientType clientType)
		{
			return new ScriptTrustService(null, clientType);
		}


		[DoNotUseOutsideAssembly]
		internal static ScriptTrustService CreateForOfflineDesktop()
		{
			var scriptTrustService = new ScriptTrustService(null, ClientType.Client);
			scriptTrustService.InitializeFromOfflineCache();
			return scriptTrustService;
		}

		[DoNotUseOutsideAssembly]
		internal static ScriptTrustService CreateForOnlineDesktop(string serverName)
		{
			return new ScriptTrustService(serverName, ClientType.Client);
		}

		/// <summary>
		/// The trusted script caches purpose is to remember if a script hash is found (We only need to look for the hash once in the library)
		/// The cache doesn't contain all trusted hashes, untrusted hashes is also cached.
		/// 
		/// Trust can be found :
		///  - by querying the library or 
		///  - by computing the hash ourself if the predefined scripts exist in the current version.
		///  
		/// </summary>
		private readonly Dictionary<KeyValuePair<ScriptType, string>, bool> cache;
		private readonly ClientType clientType;
		private readonly HashSet<KeyValuePair<ScriptType, string>> queriesInProgress;
		private readonly HashSet<KeyValuePair<ScriptType, string>> scriptsWithBuildInTrust;
		private readonly string serverName;

		private ScriptTrustService(string serverName, ClientType clientType)
		{
			this.serverName = serverName;
			this.clientType = clientType;
			cache = new Dictionary<KeyValuePair<ScriptType, string>, bool>();
			queriesInProgress = new HashSet<KeyValuePair<ScriptType, string>>();
			// The script type with an empty hash is always trusted. This is checked before the
			// cache and the library, and Update never removes it.
			var emptyHash = HashComputer.Compute(string.Empty);
			scriptsWithBuildInTrust = new HashSet<KeyValuePair<ScriptType, string>>
			{
				new KeyValuePair<ScriptType, string>(ScriptType.OldScripts, emptyHash)
			};
		}

		public enum ScriptType
		{
			CustomQuery,

			/// <summary>
			/// Property serialized with older versions, should correspond to all custom scripts, IronPython, DALDATRO and Expressions.
			/// </summary>
			OldScripts,

			/// <summary>
			/// The custom queries of a data connection's data source.
			/// </summary>
			DataAccessSource = 2,

			/// <summary>
			/// An inline DALDATRO script of a data method.
			/// </summary>
			DALDATRO = 3
		}

		public static ILog Log
		{
			get { return Logger; }
		}

		public ClientType ClientType
		{
			get { return clientType; }
		}

		/// <summary>
		/// This method is similar to calling IsTrustInLibrary one by one for all hashes, but in an optimized way.
		/// The goal is to make as few searches on the library as possible. If there are 10 script hashes to check, preferably only one search.
		/// Each hash (including duplicates) produces a tag in the SearchPattern. There is a maximum length of SearchPatterns that the library can handle.
		/// This might be a high number, but instead the number of hashes is limited to a number of hashes that might not match the whole hashes to check.
		/// </summary>
		/// <param name="internalLibraryManager"></param>
		/// <param name="scriptHashes">The hashes of the scripts we need to check trust on. There can be duplicates.</param>
		/// <param name="maxResults">The maximum number of library entries in a search.
		/// The actual number of hashes a search resulted in might exceed this because the number of scripts can be larger in a library entry than the maximum results count.</param>
		/// <returns>Script hashes in the scriptHashes for which at least one script with a matching hash was found in the library,
		/// to indicate that the script should be trusted in that case.
		/// There can be duplicates.
		/// </returns>
		public static IEnumerable<KeyValuePair<ScriptType, string>> AreTrustedInLibrary(InternalLibraryManager internalLibraryManager, IEnumerable<KeyValuePair<ScriptType, string>> scriptHashes, int maxResults)
		{
			if (!internalLibraryManager.IsOnline())
				yield break;

			var searchCount = 0;
			if (Log.IsDebugEnabled)
				Log.Debug(String.Format("Searching library to determine trust in batches of at most {0} library entries in each search.", maxResults));
			var remainingScriptHashesToSearchFor = new HashSet<KeyValuePair<ScriptType, string>>(scriptHashes);
			// Each pass searches for every hash still unresolved, with duplicates collapsed by the
			// set, and drops the hashes that matched. The loop ends when all hashes are found,
			// when a search returns no entries, or when a search fails.
			while (remainingScriptHashesToSearchFor.Count > 0)
			{
				if (Log.IsDebugEnabled)
					Log.Debug(String.Format("Search {0} is made for {1} hashes.", ++searchCount, remainingScriptHashesToSearchFor.Count));
				var searchParameters = new SearchParameters();
				var builder = new StringBuilder();
				var hasOldScriptHashes = false;
				var hasCustomQueryHashes = false;
				foreach (var hash in remainingScriptHashesToSearchFor)
				{
					if (builder.Length > 0)
						builder.Append(" OR ");
					if (hash.Key == ScriptType.OldScripts)
					{
						builder.AppendFormat("TrustedScripts::{0}", hash.Value);
						hasOldScriptHashes = true;
					}
					else if (hash.Key == ScriptType.CustomQuery)
					{
						builder.AppendFormat("TrustedCustomQueries::{0}", hash.Value);
                        hasCustomQueryHashes = true;
                    }
                    else
						throw new ArgumentOutOfRangeException("Unknown script type:" + hash.Key);
				}
				// This is only reachable when the set is empty, which the while condition already
				// excludes.
				if (builder.Length == 0)
					yield break;
				searchParameters.SearchPattern = builder.ToString();
				// Analysis documents are always searched. Data functions are added only when
				// script hashes are present, and data connections only when custom query hashes
				// are present.
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));
				searchParameters.MaxResults = maxResults;
				if (hasOldScriptHashes)
					searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction));
                if (hasCustomQueryHashes)
                    searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataConnection));

                List<LibraryEntry> libraryEntries;
				try
				{
					libraryEntries = internalLibraryManager.Search(searchParameters, LibraryEntry.Fields.Properties);
				}
				catch (LibraryException ex)
				{
					if (Log.IsErrorEnabled)
						Log.Error(
							Localization.FormatInvariant("Trust for scripts cannot be determined. Search failed: {0}",
								searchParameters.SearchPattern), ex);
					yield break;
				}

				// Each entry contributes all of its trusted hashes of both types. The count can
				// therefore exceed maxResults, for example 5 entries with 4 hashes each give 20.
				var hashesMatched = libraryEntries.SelectMany(LoadTrustedScripts).ToArray();
				if (Log.IsDebugEnabled)
					Log.Debug(String.Format("Search {0} resulted in {1} library entries with a total of {2} trusted script hashes (including duplicates) found.", searchCount, libraryEntries.Count, hashesMatched.Length));
				// The stop on zero entries is what keeps the loop finite. If no entry matches, the
				// remaining hashes can never shrink, so searching again would repeat the same
				// query forever.
				if (libraryEntries.Count == 0)
					yield break;
				// A matched hash may not have been asked for, because LoadTrustedScripts returns
				// every hash stored on the entry. Callers therefore get extra and duplicate pairs.
				// Removing a pair that is not in the set has no effect.
				foreach (var match in hashesMatched)
				{
					remainingScriptHashesToSearchFor.Remove(match);
					yield return match;
				}
			}
		}

		public static string GetPropertyName(ScriptType scriptType)
		{
			if (scriptType == ScriptType.OldScripts)
				return "TrustedScripts";
			if (scriptType == ScriptType.CustomQuery)
				return "TrustedCustomQueries";
			throw new ArgumentOutOfRangeException("Unknown script type: " + scriptType);
		}

		/// <summary>
		/// The match is exact and case-sensitive against the enum member names. Any other string,
		/// null included, throws.
		/// </summary>
		public static ScriptType GetType(string scriptType)
		{
			if ("OldScripts".Equals(scriptType, StringComparison.InvariantCulture))
				return ScriptType.OldScripts;

			if ("CustomQuery".Equals(scriptType, StringComparison.InvariantCulture))
				return ScriptType.CustomQuery;

			throw new ArgumentOutOfRangeException("Unknown script type: " + scriptType);
		}

		public static bool IsMemberOfScriptAuthorGroup()
		{
			// With no current principal, the user is treated as lacking the role rather than
			// causing an error.
			var principal = EltenoPrincipal.Current;
			if (principal == null)
			{
				Log.Warn("Failed to provide group information since no principal could be found.");
				return false;
			}
			return principal.IsInRole(Role.ScriptAuthorAdministrator);
		}

		internal static bool IsMemberOfCustomQueryAuthorGroup()
		{
			var principal = EltenoPrincipal.Current;
			if (principal == null)
			{
				Log.Warn("Failed to provide group information since no principal could be found.");
				return false;
			}
			return principal.IsInRole(Role.CustomQueryAuthor);
		}

		public static List<KeyValuePair<ScriptType, string>> LoadTrustedScripts(LibraryEntry entry)
		{
			var result = new List<KeyValuePair<ScriptType, string>>();
			List<string> hashes;
			if (entry.Properties.TryGetProperty(GetPropertyName(ScriptType.OldScripts), out hashes))
				foreach (var hash in hashes)
					result.Add(new KeyValuePair<ScriptType, string>(ScriptType.OldScripts, hash));

			if (entry.Properties.TryGetProperty(GetPropertyName(ScriptType.CustomQuery), out hashes))
				foreach (var hash in hashes)
					result.Add(new KeyValuePair<ScriptType, string>(ScriptType.CustomQuery, hash));

			return result;
		}

		internal void AddTrustedScriptFromOfflineCache(ScriptType scriptType, string hash)
		{
			var key = new KeyValuePair<ScriptType, string>(scriptType, hash);
			// Entries from the offline cache are only ever added as trusted and are not written
			// back to the file.
			cache[key] = true;
		}

		public bool IsTrusted(ScriptType scriptType, string hash)
		{
			return IsTrusted(scriptType, hash, null);
		}

		public bool IsTrusted(ScriptType scriptType, string hash, InternalLibraryManager internalLibraryManager)
		{
			if (IsTrustedWithBuiltInTrust(scriptType, hash))
				return true;
			var key = new KeyValuePair<ScriptType, string>(scriptType, hash);
			// The first caller for a key marks it as in progress and queries the library outside
			// the lock. Later callers for the same key wait on the monitor and then re-check the
			// cache. The retry loop is needed because PulseAll wakes every waiter, including
			// waiters for other keys.
			bool wait;
			do
			{
				lock (this)
				{
					bool cachedTrust;
					if (cache.TryGetValue(key, out cachedTrust))
						return cachedTrust;
					// Without a library manager only the built-in trust and the cache can answer.
					// An unknown hash is treated as untrusted and is not cached.
					if (internalLibraryManager == null)
						return false;
					wait = !queriesInProgress.Add(key);
					if (wait)
						Monitor.Wait(this);
                }
			} while (wait);

			// The in-progress mark must be cleared and the waiters pulsed even if the search or
			// the cache update throws. Otherwise other threads would wait forever on this key.
			try
			{
				// A negative result is cached as well, so an untrusted hash is searched for only
				// once. A failed search also yields false, and that false is cached too.
				var isTrustedInLibrary = IsTrustedInLibrary(internalLibraryManager, key);
				var scriptTrust = new Dictionary<KeyValuePair<ScriptType, string>, bool>();
				scriptTrust[key] = isTrustedInLibrary;
				// On an online desktop, Update also persists the result to the offline cache file.
				Update(scriptTrust);
				return isTrustedInLibrary;
			}
			finally
			{
				lock (this)
				{
					queriesInProgress.Remove(key);
					Monitor.PulseAll(this);
				}
			}
		}

		public bool IsTrusted(IApprovedScriptTrustIdentity script, InternalLibraryManager internalLibraryManager)
		{
			if (IsTrusted(script.ScriptType, script.Hash, internalLibraryManager))
			{
				if (Log.IsDebugEnabled)
					LogTrustedScriptFound(script.Name, script.Hash);
				return true;
			}
			if (Log.IsDebugEnabled)
				Log.Debug(Localization.Format("Script '{0}' is not trusted. The script hash can not be found in the the library. Hash: '{1}'", script.Name, script.Hash));
			return false;
		}

		public bool IsTrustedWithBuiltInTrust(ScriptType scriptType, string hash)
		{
			var key = new KeyValuePair<ScriptType, string>(scriptType, hash);
			return scriptsWithBuildInTrust.Contains(key);
		}

		public void SetLibraryProperties(InternalLibraryManager libraryManager, LibraryEntry entry, IList<IApprovedScriptTrustIdentity> scripts)
		{
			var userIsScriptAuthor = ScriptTrustService.IsMemberOfScriptAuthorGroup();
			var userIsCustomQueryAuthor = ScriptTrustService.IsMemberOfCustomQueryAuthorGroup();
			if (Log.IsDebugEnabled)
				Log.Debug(Localization.Format("Setting script trust properties on library entry. Examining {0} scripts for trust. User has AuthorScripts license: {1}. User is in Custom Query Author Group: {2}",
					scripts.Count, userIsScriptAuthor, userIsCustomQueryAuthor));
			List<string> existingNonCustomQueryTrustedScripts;
			var scriptTagName = ScriptTrustService.GetPropertyName(ScriptType.OldScripts);
			if (!entry.Properties.TryGetProperty(scriptTagName, out existingNonCustomQueryTrustedScripts))
				existingNonCustomQueryTrustedScripts = new List<string>();
			List<string> existingCustomQueryTrustedScripts;
			var customQueryTagName = ScriptTrustService.GetPropertyName(ScriptType.CustomQuery);
			if (!entry.Properties.TryGetProperty(customQueryTagName, out existingCustomQueryTrustedScripts))
                existingCustomQueryTrustedScripts = new List<string>();

            var trustedNonCustomQueries = new HashSet<string>();
			var trustedCustomQueries = new HashSet<string>();

            // Script types are checked separately, so a user with only one role can approve only
            // that kind of hash.
            foreach (var script in scripts)
			{
				if(script.ScriptType == ScriptType.OldScripts)
					AppendIfTrusted(libraryManager, userIsScriptAuthor, script, existingNonCustomQueryTrustedScripts, trustedNonCustomQueries);
				else if (script.ScriptType == ScriptType.CustomQuery)
					AppendIfTrusted(libraryManager, userIsCustomQueryAuthor, script, existingCustomQueryTrustedScripts, trustedCustomQueries);
				else
					throw new ArgumentOutOfRangeException("Unknown script type: " + script.ScriptType);
			}

			var trustedNonCustomQueriesList = new List<string>(trustedNonCustomQueries);
			var trustedCustomQueriesList = new List<string>(trustedCustomQueries);

			// If there were scripts to check, or there were previously defined trusted scripts, make sure the tag on the (possibly new, updated) library entry is set
			if (trustedNonCustomQueriesList.Count > 0 || existingNonCustomQueryTrustedScripts.Count > 0)
			{
				if (Log.IsDebugEnabled)
					Log.Debug(Localization.Format("Setting {0} property on library entry to: {1}",
						ScriptTrustService.GetPropertyName(ScriptType.OldScripts), string.Join(", ", trustedNonCustomQueriesList)));
				entry.Properties.SetProperty(scriptTagName, trustedNonCustomQueriesList);
			}
			if (trustedCustomQueriesList.Count > 0 || existingCustomQueryTrustedScripts.Count > 0)
			{
				if (Log.IsDebugEnabled)
					Log.Debug(Localization.Format("Setting {0} property on library entry to: {1}",
						ScriptTrustService.GetPropertyName(ScriptType.CustomQuery), string.Join(", ", trustedCustomQueriesList)));
				entry.Properties.SetProperty(customQueryTagName, trustedCustomQueriesList);
			}
		}

		private static bool IsTrustedInLibrary(InternalLibraryManager internalLibraryManager, KeyValuePair<ScriptType, string> script)
		{
			if (!internalLibraryManager.IsOnline())
				return false;
			var searchParameters = new SearchParameters();
			// One result is enough to prove that some library item vouches for the hash.
			searchParameters.MaxResults = 1;
			if (script.Key == ScriptType.OldScripts)
			{
				searchParameters.SearchPattern = Localization.FormatInvariant("TrustedScripts::{0}", script.Value);
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));
                searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction));
            }
			else if (script.Key == ScriptType.CustomQuery)
			{
				searchParameters.SearchPattern = Localization.FormatInvariant("TrustedCustomQueries::{0}", script.Value);
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));
				searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataConnection));
			}
			else
				throw new ArgumentOutOfRangeException("Unknown script type:" + script.Key);
			try
			{
				// Only the existence of an entry matters here, so the default fields are fetched
				// rather than the properties.
				var results = internalLibraryManager.Search(searchParameters, LibraryEntry.Fields.Default);
				return results.Count > 0;
			}
			catch (LibraryException ex)
			{
				if (Log.IsErrorEnabled)
					Log.Error(Localization.FormatInvariant("Trust for script with hash '{0}' and type: {1} cannot be determined. Search failed.", script.Value, script.Key), ex);
			}

			return false;
		}

		private static void LogTrustedScriptFound(string scriptName, string hash)
		{
			Log.Debug(Localization.Format("Script '{0}' is trusted. Found Hash in cache: {1}", scriptName, hash));
		}
        
		private void AppendIfTrusted(InternalLibraryManager internalLibraryManager, bool userIsAuthorized, IApprovedScriptTrustIdentity script, List<string> existingTrustedScripts, ISet<string> setToAddTo)
		{
			if (userIsAuthorized)
			{
				// The cheap checks run first: cache, then the user's own approval, and only then a
				// library search. The search is tried only when the user holds the matching author
				// role.
				if (IsTrustedInLibraryCache(script) || script.IsApprovedByCurrentUser(ClientType, Log) || IsTrusted(script, internalLibraryManager))
				{
					setToAddTo.Add(script.Hash);
					return;
				}
			}

			// A hash that was already on the entry is kept even when the current user cannot
			// approve it. This keeps a previously trusted script from losing its trust when an
			// unauthorized user saves.
			var hash = script.Hash;
			// Always Keep existing, even if new version of analysis is not trusted. This is compatible with the way scripts were handled before, to not destroy a trusted old script when a user modifies the analysis.
			// Old trust will only be cleared by StripTrustedExpressions
			if (existingTrustedScripts.Contains(hash))
				setToAddTo.Add(hash);
        }

        private void InitializeFromOfflineCache()
        {
            ScriptTrustLegacyOfflineCache legacyOfflineCache = null;
            ScriptTrustOfflineCache offlineCache = null;

            // Both files are read under a named mutex shared with the writer in Update, so they
            // are not read while another process is writing them. The service is then filled
            // outside the mutex.
            InternalIOUtilities.DoMutexOperation(MutexName, () =>
            {
                legacyOfflineCache = ScriptTrustLegacyOfflineCache.ReadFromFile();
                offlineCache = ScriptTrustOfflineCache.ReadFromFile();
            });

            if (legacyOfflineCache != null)
                legacyOfflineCache.InitializeTrustService(this);

            if (offlineCache != null)
                offlineCache.InitializeTrustService(this);
        }

        private bool IsTrustedInLibraryCache(IApprovedScriptTrustIdentity script)
		{
			// This consults only built-in trust and the cache, never the library. A hash that is
			// not cached yields false.
			var success = IsTrustedInLibraryCache(script.ScriptType, script.Hash);
			if (success)
			{
				if (Log.IsDebugEnabled)
					LogTrustedScriptFound(script.Name, script.Hash);
				return true;
			}
			if (Log.IsDebugEnabled)
				Log.Debug(Localization.Format("The script hash for the script '{0}' can not be found in the the library. Hash: '{1}'", script.Name, script.Hash));
			return false;
		}

		private bool IsTrustedInLibraryCache(ScriptType scriptType, string hash)
		{
			if (IsTrustedWithBuiltInTrust(scriptType, hash))
				return true;
			var key = new KeyValuePair<ScriptType, string>(scriptType, hash);
			lock (this)
			{
				bool cachedTrust;
				if (cache.TryGetValue(key, out cachedTrust))
					return cachedTrust;
			}
			return false;
		}

		/// <summary>
		/// Updates the trust cache with multiple entries
		/// </summary>
		/// <param name="scriptTrust">trust markers for specific scripts, all the entries will be overwritten</param>
		internal void Update(Dictionary<KeyValuePair<ScriptType, string>, bool> scriptTrust)
		{
			Update(scriptTrust, null);
		}

		/// <summary>
		/// Updates the trust cache with multiple entries
		/// </summary>
		/// <param name="scriptTrust">trust markers for specific scripts, all the entries will be overwritten</param>
		/// <param name="hashesToInvalidate">the hashes to remove from cache, if they aren't trusted</param>
		internal void Update(Dictionary<KeyValuePair<ScriptType, string>, bool> scriptTrust, HashSet<KeyValuePair<ScriptType, string>> hashesToInvalidate)
		{
			lock (this)
			{
				foreach (var kvp in scriptTrust)
					cache[kvp.Key] = kvp.Value;
				if (hashesToInvalidate != null)
				{
					foreach (var invalidate in hashesToInvalidate)
					{
						bool isTrusted;
						// Only cached false results are dropped, so the next check searches the
						// library again. Cached true results stay.
						if (cache.TryGetValue(invalidate, out isTrusted) && // Check isTrusted because cache could contain references to hashes with built in trust. Built in trust is added in the constructor and always checked first when reading trust.
							!isTrusted)
							cache.Remove(invalidate);
					}
				}
			}
			// Only online desktop instances have a server name. Their results are written to the
			// shared offline cache file under the same named mutex, for later offline use.
			if (serverName != null && scriptTrust.Count > 0)
			{
				InternalIOUtilities.DoMutexOperation(MutexName, delegate
				{
					var offlineCache = ScriptTrustOfflineCache.ReadFromFile();
					offlineCache.Update(serverName, scriptTrust);
					offlineCache.WriteToFile();
				});
			}
		}

		public void Update(LibraryEntry entry, ScriptType scriptType)
		{
			List<string> hashes;
			if (entry.Properties.TryGetProperty(GetPropertyName(scriptType), out hashes))
				foreach (var scriptHash in hashes)
				{
					var cacheKey = new KeyValuePair<ScriptType, string>(scriptType, scriptHash);
					// This writes the cache under the lock, like the other cache writes. It
					// never persists to the offline file.
					lock (this)
						cache[cacheKey] = true;
				}
		}

		public void Update(InternalLibraryManager internalLibraryManager, List<KeyValuePair<ScriptType, string>> trustedScriptHashes, List<KeyValuePair<ScriptType, string>> scriptHashes)
		{
			// While offline this does nothing, so the cache keeps its existing entries.
			if (!internalLibraryManager.IsOnline())
				return;
			var updateTrustedScripts = new Dictionary<KeyValuePair<ScriptType, string>, bool>();
			var possibleScriptsToBeRemoved = new HashSet<KeyValuePair<ScriptType, string>>();
			// Hashes listed as trusted are cached as true. Every other hash is only invalidated if
			// it was cached as untrusted, so it is re-searched later, and it is never marked
			// untrusted here. A null trusted list invalidates them all.
			foreach (var scriptHash in scriptHashes)
				if (trustedScriptHashes != null && trustedScriptHashes.Exists(trusted => trusted.Key == scriptHash.Key && StringExtensionMethods.EqualsOrdinal(trusted.Value, scriptHash.Value)))
				{
					updateTrustedScripts[scriptHash] = true;
				}
				else
				{
					possibleScriptsToBeRemoved.Add(scriptHash);
				}
			Update(updateTrustedScripts, possibleScriptsToBeRemoved);
		}
	}
}
