using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using log4net;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.Hana
{
	/// <summary>
	/// Singleton class maintaining a list of shared metadata loaders
	/// </summary>
	internal sealed class MetadataLoadersPool : IDisposable
	{
		#region Private Member Variables

		private static readonly ILog Logger = LogManager.GetLogger(typeof(MetadataLoadersPool));

		private bool disposed = false;

		private static readonly MetadataLoadersPool Instance = new MetadataLoadersPool();

		private readonly List<MetadataLoaderEntry> entries = new List<MetadataLoaderEntry>();
		private const long CleanupInterval = 60000;  //60 seconds
		private readonly TimeSpan idleConnectionsTimeout = TimeSpan.FromMinutes(10);

		private Timer cleanupTimer;

        #endregion

        /// <summary>
        /// Private constructor to prevent the object from being created elsewhere.
        /// </summary>
        private MetadataLoadersPool()
        {
			cleanupTimer = new System.Threading.Timer(OnCleanupTimerExpired, null, CleanupInterval, CleanupInterval);
		}

        /// <summary>
        /// Finalizes an instance of the <see cref="MetadataLoadersPool"/> class.
        /// </summary>
        ~MetadataLoadersPool()
        {
            // The finalizer only sets the flag, because the timer and the list may already have
            // been finalized.
            Dispose(false);
        }
		
		/// <summary>
		/// Create a key for a metadata loader based on it's connection settings
		/// </summary>
        /// <param name="prefix"></param>
		/// <param name="adapter"></param>
		/// <param name="productInformation"></param>
        /// <param name="credentials"></param>
        /// <param name="metadataQueryHints"></param>
		public static string CreateKey(string prefix, HanaAdapter adapter, IClientInformationService productInformation, AdapterCredentialsValue credentials, string metadataQueryHints = null)
		{
			var key = prefix + adapter.ConnectionSettings.BuildConnectionString(credentials, productInformation);

			// We care about upper- and lowercase in the hint string (view names).
			// We don't want two data connections with the same view name but different hints.
			if (!string.IsNullOrEmpty(metadataQueryHints))
			{
				// The hint is added as it is, so that its case stays part of the key. The '\0'
				// separator keeps the parts from running together.
				key = key + '\0' + metadataQueryHints;
			}

			// In Integrated security mode all users get the same connection string.
			// We need to add the username here to keep the connections secure.
			if (credentials == null)
			{
				// With no credentials the user name of the current thread principal is added, so
				// different users never share a loader even when their connection strings match.
				key = key + '\0' + System.Threading.Thread.CurrentPrincipal.Identity.Name;
			}

            string hash;
            using (SHA256 sha256Hash = SHA256.Create())
            {
				// Only the SHA-256 hash of the key is kept and logged, so the connection string,
				// which may hold credentials, does not appear in the pool or the log.
				hash = Convert.ToBase64String(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(key)));
            }

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Metadata loader pool key: {0} ({1} user '{2}' datasource '{3}'.)",
					hash.Substring(0, hash.Length < 8 ? hash.Length : 8),
					credentials == null ? "Integrated" : "DB",
					credentials == null ? System.Threading.Thread.CurrentPrincipal.Identity.Name : credentials.Username,
					adapter.ConnectionSettings.DataSource);
			}

			return hash;
		}

		/// <summary>
		/// Find a matching loader. 
		/// This method will return when a loader with the specified cache key has been found.
		/// If the loader is busy, the call will wait until it's free.
		/// If no matching loader is found, this method returns null.
		/// </summary>
		/// <param name="cacheKey"></param>
		/// <returns></returns>
		public static MetadataLoaderBase Find(string cacheKey)
		{
		    MetadataLoaderEntry entry;

		    lock (Instance.entries)
            {
                // Find only blocks when an entry with this key exists but is busy; an unknown key
                // returns null at once so the caller can create and Add a loader.
                entry = Instance.entries.FirstOrDefault(e => e.Key.Equals(cacheKey, StringComparison.Ordinal));
                if (entry == null)
                {
                    return null;
                }

                if (entry.IsIdle)
			    {
                    entry.IsIdle = false;
                    return entry.MetadataLoader;
                }
		    }

			// Polls every 200 ms with no timeout, so a loader that is never passed to Idle or
			// Remove keeps this caller waiting forever. The lock is released between polls so Idle
			// can mark the entry free.
			while (true)
			{
				Thread.Sleep(200);

                lock (Instance.entries)
                {
                    // Try again
                    entry = Instance.entries.FirstOrDefault(e => e.Key.Equals(cacheKey, StringComparison.Ordinal) && e.IsIdle);

                    if (entry != null)
                    {
                        // Claiming the entry inside the same lock that found it idle keeps two
                        // waiting callers from getting the same loader.
                        entry.IsIdle = false;
                        break;
                    }

                    if (!Instance.entries.Any(e => e.Key.Equals(cacheKey, StringComparison.Ordinal)))
                    {
                        return null;
                    }
                }
			}

            return entry.MetadataLoader;
		}

		/// <summary>
		/// Register a new metadata loader.
		/// </summary>
		/// <param name="cacheKey"></param>
		/// <param name="newMetadataLoader"></param>
		public static void Add(string cacheKey, MetadataLoaderBase newMetadataLoader)
		{
            lock (Instance.entries)
            {
		        // A new entry starts busy, so the loader belongs to the caller that added it until
		        // it calls Idle. Adding a key that is already present is not checked and leaves
		        // two entries with that key.
		        Instance.entries.Add(new MetadataLoaderEntry(cacheKey, newMetadataLoader));
            }
		}

		/// <summary>
		/// Release a metadata loader.
		/// </summary>
		/// <param name="metadataLoader"></param>
		public static void Idle(MetadataLoaderBase metadataLoader)
		{
            lock (Instance.entries)
            {
		        // SingleOrDefault throws if the same loader object was added twice.
		        var entry = Instance.entries.SingleOrDefault(e => e.MetadataLoader == metadataLoader);

                if (entry != null)
                {
                    entry.IsIdle = true;
                    // The cleanup timer measures idle age from this time, so it must be set every
                    // time the loader is released.
                    entry.TimeLastReleasedUtc = DateTime.UtcNow;
                    return;
                }
            }

            // If we didn't find a matching loader in the list, something went wrong and we simply remove it from the list.
		    Remove(metadataLoader);
		}

        /// <summary>
        /// Remove the loader from the list of loaders. 
        /// This should happen when the metadata loader object is disposed.
        /// </summary>
        /// <param name="metadataLoader"></param>
        public static void Remove(MetadataLoaderBase metadataLoader)
        {
            lock (Instance.entries)
            {
                var entry = Instance.entries.SingleOrDefault(e => e.MetadataLoader == metadataLoader);
                
                if (entry != null)
                {
                    Instance.entries.Remove(entry);
                }
            }
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void OnCleanupTimerExpired(object state)
		{
            // With a 10 minute timeout and a 60 second timer, an idle loader is dropped between 10
            // and 11 minutes after its release.
            var minTime = DateTime.UtcNow - idleConnectionsTimeout;

            lock (entries)
			{
				// The loop walks backwards so RemoveAt does not shift entries that have not been
				// checked yet. Busy entries are never removed here.
				for (var i = entries.Count - 1; i >= 0; i--)
				{
					var entry = entries[i];
					if (entry.IsIdle && entry.TimeLastReleasedUtc <minTime)
					{
						// Got an idle entry, remove it.
						entries.RemoveAt(i);
					}
				}
			}
		}

        /// <summary>
        /// Dispose the <see cref="MetadataLoadersPool"/> object.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if (cleanupTimer != null)
                {
                    cleanupTimer.Dispose();
                    cleanupTimer = null;
                }

                // Only the list is cleared; the loaders themselves are not disposed here.
                entries.Clear();
            }

            disposed = true;
        }

        #region MetadataLoaderEntry Class

        /// <summary>
		/// Class for management of the shared metadata loaders
		/// </summary>
		private class MetadataLoaderEntry
		{
			/// <summary>
			/// Create a new instance of MetadataLoader list
			/// </summary>
            /// <param name="key"></param>
			/// <param name="metadataLoader"></param>
            internal MetadataLoaderEntry(string key, MetadataLoaderBase metadataLoader)
			{
                Key = key;
                MetadataLoader = metadataLoader;
                IsIdle = false;
			}

            /// <summary>
            /// Gets the key.
            /// </summary>
            internal string Key { get; }

			/// <summary>
			/// Gets the MetadataLoader.
			/// </summary>
			internal MetadataLoaderBase MetadataLoader { get; }

			/// <summary>
			/// Gets or sets whether this metadataloader is idle or is in use.
			/// </summary>
			internal bool IsIdle { get; set; }

			/// <summary>
			/// The time (UTC) when the metadataloader became idle
			/// </summary>
			internal DateTime TimeLastReleasedUtc { get; set; }
        }

		#endregion
	}
}
