/*
 * Hands out cache handles whose caches are shared per group id and work item type. Value caches
 * and error caches live in separate dictionaries, each behind its own lock. The first request for
 * a key creates the cache through the subclass's CreateFrameworkDataCache, and later requests
 * reuse it, because nothing here removes entries.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.Threading
{
	internal abstract class CacheProvider
	{
		private readonly bool clearCacheWhenNoClients;
		protected abstract IDataCacheWrapperForThreadingFramework CreateFrameworkDataCache(bool updateItemTimestampOnAccess);

		private readonly Dictionary<Pair<string, Type>, ReferenceCountedCache> valueCaches = new Dictionary<Pair<string, Type>, ReferenceCountedCache>();
		private readonly object valuesLock = new object();

		private readonly Dictionary<Pair<string, Type>, ReferenceCountedCache> errorCaches = new Dictionary<Pair<string, Type>, ReferenceCountedCache>();
		private readonly object errorsLock = new object();

		protected CacheProvider(bool clearCacheWhenNoClients)
		{
			this.clearCacheWhenNoClients = clearCacheWhenNoClients;
		}

		[DoNotUseOutsideAssembly]
		internal CacheHandle CreateCacheHandle<TItem>(WorkerFactory workerFactory) where TItem : WorkItem
		{
			var key = new KeyForSharingCache<TItem>(workerFactory);

			// When the setting gives transient errors an absolute max age, reading an error entry
			// does not refresh its timestamp. Value caches always refresh it.
			bool updateErrorCacheItemTimestampOnAccess = !Settings.Default.ThreadingCache_TransientErrorHasAbsoluteMaxAge;
			var valueCache = GetCache(valuesLock, valueCaches, key, true);
			var errorCache = GetCache(errorsLock, errorCaches, key, updateErrorCacheItemTimestampOnAccess);

			return new CacheHandle(valueCache, errorCache);
		}

		private ReferenceCountedCache GetCache<TItem>(object lockObject, IDictionary<Pair<string, Type>, ReferenceCountedCache> referenceCountedCaches, KeyForSharingCache<TItem> key, bool updateItemTimestampOnAccess) where TItem : WorkItem 
		{
			lock (lockObject)
			{
				ReferenceCountedCache cache;
				// Lookup and insert happen under one lock, so two threads cannot create separate
				// caches for the same key.
				if (referenceCountedCaches.ContainsKey(key))
				{
					cache = referenceCountedCaches[key];
				}
				else
				{
					cache = new ReferenceCountedCache(CreateFrameworkDataCache(updateItemTimestampOnAccess), clearCacheWhenNoClients);
					referenceCountedCaches.Add(key, cache);
				}
				return cache;
			}
		}

		/// <summary>
		/// Public test method
		/// </summary>
		internal IDataCacheWrapperForThreadingFramework CreateCache(bool updateItemTimestampOnAccess)
		{
			return CreateFrameworkDataCache(updateItemTimestampOnAccess);
		}

		/// <summary>
		/// Equal group id and item type give equal keys, so every worker factory in a group shares
		/// caches per item type.
		/// </summary>
		private sealed class KeyForSharingCache<TItem> : Pair<string, Type> where TItem : WorkItem
		{
			public KeyForSharingCache(WorkerFactory workerFactory) : base(workerFactory.GroupId, typeof(TItem))
			{
			}

			public override bool Equals(object obj)
			{
				var cacheKey = obj as KeyForSharingCache<TItem>;
				if (cacheKey == null)
				{
					return false;
				}
				return First.Equals(cacheKey.First) && Second.Equals(cacheKey.Second);
			}

			public override int GetHashCode()
			{
				// Example: with both hashes 0 the result is (851 + 0) * 37 + 0 = 31487.
				return ((23 * 37 + First.GetHashCode()) * 37 + Second.GetHashCode());
			}
		}
	}
}
