using System;
using System.IO;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Reads and saves cached information of the provided type.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PreferenceFileManager
	{
		/// <summary>The name of the file where the synchronization time stamps are saved.</summary>
		private const string SynchronizationTimeStampsFileName = "synchronization-time-stamps.xml";

		/// <summary>The name of the file where the active user name is saved.</summary>
		private const string LastSynchronizedUserFileName = "last-synchronized-user.xml";

		/// <summary>
		/// The logger is keyed to PreferenceManager, so messages from this class appear under that
		/// logger's name.
		/// </summary>
		private readonly ILog log = LogManager.GetLogger(typeof(PreferenceManager));
		/// <summary>
		/// Stands in for the time stamps file when the file cache is off; this one instance is
		/// returned and updated in place.
		/// </summary>
		private readonly SynchronizationTimeStamps timeStampsForInMemoryCache = new SynchronizationTimeStamps();
		private readonly PersistenceManager persistenceManager;
		private bool useFileCache;

		/// <summary>
		/// Use cache files on disk or keep time stamps and username 
		/// only in memory (i.e. all files are empty).
		/// </summary>
		public bool UseFileCache
		{
			get { return this.useFileCache; }
			set { this.useFileCache = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PreferenceFileManager"/> class.
		/// </summary>
		/// <param name="useFileCache">If set to <c>false</c> cache files are not used.</param>
		/// <param name="persistenceManager">The persistence manager.</param>
		public PreferenceFileManager(bool useFileCache, PersistenceManager persistenceManager)
		{
			this.useFileCache = useFileCache;
			this.persistenceManager = persistenceManager;
		}

		/// <summary>
		/// Loads the file.
		/// </summary>
		/// <param name="type">The type of the cache.</param>
		/// <returns>The contents on the file specified as a <c>PreferenceCache</c> object.</returns>
		public PreferenceCache LoadFile(PreferenceCacheType type)
		{
			// An empty cache is the fallback, so callers never receive null when the file is
			// missing, unreadable or of another type.
			return this.LoadFile(PreferenceFileManager.GetFileName(type), new PreferenceCache());	
		}

		/// <summary>
		/// Saves the cache to disk.
		/// </summary>
		/// <param name="cache">The cache to save.</param>
		/// <param name="type">The type of the cache.</param>
		public void SaveFile(PreferenceCache cache, PreferenceCacheType type)
		{
			this.SaveFile(cache, PreferenceFileManager.GetFileName(type));
		}

		/// <summary>
		/// Loads the file.
		/// </summary>
		/// <typeparam name="T">The type of the value to load.</typeparam>
		/// <param name="type">The type of the cache.</param>
		/// <returns>
		/// The contents on the file specified, or an empty instance if there is no file.
		/// </returns>
		public T LoadFile<T>(PreferenceObjectCacheType type) where T : class, new()
		{
			return this.LoadFile<T>(PreferenceFileManager.GetFileName(type), new T());
		}

		/// <summary>
		/// Saves the cache to disk.
		/// </summary>
		/// <param name="cache">The cache to save.</param>
		/// <param name="type">The type of the cache.</param>
		public void SaveFile(object cache, PreferenceObjectCacheType type)
		{
			this.SaveFile(cache, PreferenceFileManager.GetFileName(type));
		}

		/// <summary>
		/// Gets the synchronization time stamps for the running <see cref="Application"/>.
		/// </summary>
		/// <returns>The synchronization time stamps.</returns>
		public SynchronizationTimeStamps LoadSynchronizationTimeStamps()
		{
			// With the file cache off, the same in-memory instance is returned on every call, so
			// callers share and may mutate it.
			if (!useFileCache)
			{
				return this.timeStampsForInMemoryCache;
			}

			// Falls back to a new empty instance when the file is missing or does not hold a
			// SynchronizationTimeStamps graph.
			SynchronizationTimeStamps timeStampsInFile = this.LoadFile(SynchronizationTimeStampsFileName, new SynchronizationTimeStamps());

			// Migrate from previous file-based username persistence.
			string legacyUserName = this.LoadFile(LastSynchronizedUserFileName, string.Empty);
			if (!string.IsNullOrEmpty(legacyUserName))
			{
				// The legacy file is deleted before its name is copied over; the name only reaches
				// disk when the time stamps are saved next.
				InternalIOUtilities.TryDeleteFile(GetFilePath(LastSynchronizedUserFileName));

				if (timeStampsInFile != null)
				{
					timeStampsInFile.Username = legacyUserName;
				}					
			}

			return timeStampsInFile;
		}

		/// <summary>
		/// Saves the synchronization time stamps for the running <see cref="Application"/>.
		/// </summary>
		/// <param name="timeStamps">The synchronization time stamps.</param>
		public void SaveSynchronizationTimeStamps(SynchronizationTimeStamps timeStamps)
		{
			if (this.useFileCache)
			{
				SaveFile(timeStamps, SynchronizationTimeStampsFileName);
				return;
			}
			// Copies into the shared instance rather than replacing it, so references returned
			// earlier see the new values.
			this.timeStampsForInMemoryCache.Set(timeStamps);
		}

		private static string GetFileName(PreferenceCacheType type)
		{
			switch (type)
			{
				case PreferenceCacheType.GlobalAndGroup:
					return "group.config";

				case PreferenceCacheType.User:
					return "user-settings.config";

				case PreferenceCacheType.LocalUser:
					return "local-user-settings.config";

				case PreferenceCacheType.Modified:
					return "modified-user.config";

				default:
					throw new EnumNotImplementedException<PreferenceCacheType>(type);
			}
		}

		/// <summary>
		/// The mapping of GlobalAndGroup and Modified to file names is part of the on-disk layout;
		/// changing a name here orphans existing files.
		/// </summary>
		private static string GetFileName(PreferenceObjectCacheType type)
		{
			switch (type)
			{
				case PreferenceObjectCacheType.GlobalAndGroup:
					return "modified-preference-objects-user.config";

				case PreferenceObjectCacheType.User:
					return "preference-objects-user.config";

				case PreferenceObjectCacheType.Modified:
					return "preference-objects-group.config";

				default:
					throw new EnumNotImplementedException<PreferenceObjectCacheType>(type);
			}
		}

		private static string GetFilePath(string fileName)
		{
			return Path.Combine(ProductConstants.GetLocalApplicationSettingsPath(), fileName);
		}

		/// <summary>
		/// Returns defaultValue when the file cache is off, when the file yields nothing, or when
		/// the loaded graph is not a T.
		/// </summary>
		private T LoadFile<T>(string fileName, T defaultValue) where T : class
		{
			if (this.useFileCache)
			{
				if (this.LoadObjectGraphFromFile(GetFilePath(fileName)) is T obj)
				{
					return obj;
				}
			}

            return defaultValue;
        }

		/// <summary>
		/// With the file cache off, saving does nothing, so data lives only as long as the caller
		/// holds it.
		/// </summary>
		private void SaveFile(object data, string fileName)
		{
            if (!this.useFileCache)
			{
				return;
			}
			this.SaveObjectGraphToFile(GetFilePath(fileName), data);
		}

	    /// <summary>
	    /// FileMode.Create truncates the file before serializing, so a serialization failure leaves
	    /// it empty or partial rather than keeping the old content.
	    /// </summary>
	    private void SaveObjectGraphToFile(string fileName, object graph)
	    {
	        DoMutexOperation(delegate
	                             {
	                                 try
	                                 {
	                                     using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
	                                     {
	                                         try
	                                         {
	                                             // A SerializationException is only logged; any other
	                                             // exception is logged and rethrown out of the mutex
	                                             // operation.
	                                             PersistenceManager.SerializeForPersistence(
	                                                fileStream, graph, null, null, null, null, null);
	                                         }
	                                         catch (SerializationException ex)
	                                         {
	                                             if (log.IsWarnEnabled)
	                                             {
	                                                 log.Warn(Localization.Format("Unable to serialize object graph to file '{0}'.", fileName), ex);
	                                             }
	                                         }
	                                         catch (Exception ex)
	                                         {
	                                             if (log.IsErrorEnabled)
	                                             {
	                                                 log.Error(Localization.Format("Serialization of object graph to file {0} failed.", fileName), ex);
	                                             }
	                                             throw;
	                                         }
	                                     }
	                                 }
	                                 catch (IOException ex)
	                                 {
	                                     if (log.IsErrorEnabled)
	                                     {
	                                         log.Error(Localization.Format("Unable to save object graph file '{0}'.", fileName), ex);
	                                     }
	                                 }
	                             });
	    }

	    /// <summary>
	    /// Returns null when the file is missing, cannot be opened or cannot be deserialized; other
	    /// exceptions propagate.
	    /// </summary>
	    private object LoadObjectGraphFromFile(string fileName)
		{
            var o = (object)null;
			DoMutexOperation(delegate
			{
                try
                {
                    if (File.Exists(fileName))
                    {
                        using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                        {
                            try
                            {
                                o = this.persistenceManager.DeserializePersistedGraph(fileStream);
                            }
                            catch (SerializationException ex)
                            {
                                if (this.log.IsWarnEnabled)
                                {
                                    this.log.Warn(Localization.Format("Unable to deserialize object graph from file '{0}'.", fileName), ex);
                                }
                            }
                            catch (Exception ex)
                            {
                                if (this.log.IsErrorEnabled)
                                {
                                    this.log.Error(Localization.Format("Deserialization of object graph from file {0} failed.", fileName), ex);
                                }
                                throw;
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    if (this.log.IsWarnEnabled)
                    {
                        this.log.Warn(Localization.Format("Unable to open the file '{0}'.", fileName), ex);
                    }
                }
			});
			return o;
		}

		private static void DoMutexOperation(InternalIOUtilities.MutexOperationExecuter executor)
		{
			// Every load and save in this class runs under this one named mutex, which serializes
			// file access between callers using the same name.
			InternalIOUtilities.DoMutexOperation("PreferencesFileMutex", executor);
		}
	}
}
