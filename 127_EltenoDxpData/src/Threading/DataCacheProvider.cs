using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Threading
{
    /// <summary>
    /// The cache provider on global level.
    /// </summary>
    [DoNotUseOutsideAssembly]
    class DataCacheProviderOnGlobalLevel : CacheProviderOnGlobalLevel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataCacheProviderOnGlobalLevel"/> class.
        /// </summary>
        /// <param name="isRichAnalysisApplication">
        /// Flags if it is run in a rich analysis application.
        ///  </param>
        public DataCacheProviderOnGlobalLevel(bool isRichAnalysisApplication) : base(isRichAnalysisApplication) { }

        /// <summary>
        /// Implementation to implement in subclasses
        /// </summary>
        /// <param name="updateItemTimestampOnAccess">Flag to indicate whether the timestamp for a cache item should be updated when it is regularly accessed. That is, should an item really time out, or create a timeout from first creation?</param>
        protected override IDataCacheWrapperForThreadingFramework CreateFrameworkDataCache(bool updateItemTimestampOnAccess) 
        {
            // The flag decides whether each read extends an item's lifetime or whether it expires
            // at a fixed time after it was created.
            return new DataCacheWrapperForThreadingFramework(updateItemTimestampOnAccess);
        }
    }

    /// <summary>
    /// The cache provider on user level.
    /// </summary>
    [DoNotUseOutsideAssembly]
    class DataCacheProviderUserLevel : CacheProviderOnUserLevel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataCacheProviderUserLevel"/> class.
        /// </summary>
        /// <param name="clearCacheWhenNoClients">
        /// Flags if cache should be cleared when no clients are present.
        /// </param>
        public DataCacheProviderUserLevel(bool clearCacheWhenNoClients): base(clearCacheWhenNoClients) { }

        /// <summary>
        /// Implementation to implement in subclasses
        /// </summary>
        /// <param name="updateItemTimestampOnAccess">Flag to indicate whether the timestamp for a cache item should be updated when it is regularly accessed. That is, should an item really time out, or create a timeout from first creation?</param>
        protected override IDataCacheWrapperForThreadingFramework CreateFrameworkDataCache(bool updateItemTimestampOnAccess)
        {
            // This uses the same wrapper as the global provider; the two levels differ only in
            // what they pass to their base classes.
            return new DataCacheWrapperForThreadingFramework(updateItemTimestampOnAccess);
        }
    }

    /// <summary>
    /// The data cache wrapper for threading framework.
    /// </summary>
    class DataCacheWrapperForThreadingFramework : IDataCacheWrapperForThreadingFramework, IDisposable
    {
        private readonly DataCache<CacheableObject, CacheableObject> cache;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCacheWrapperForThreadingFramework"/> class.
        /// </summary>
        public DataCacheWrapperForThreadingFramework()
            : this(true) 
        {
            // Runs after the chained constructor; it repeats the default value of the field.
            disposed = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCacheWrapperForThreadingFramework"/> class.
        /// </summary>
        /// <param name="updateItemTimestampOnAccess">
        /// The update item timestamp on access.
        /// </param>
        public DataCacheWrapperForThreadingFramework(bool updateItemTimestampOnAccess)
        {
            // By default, reads extend item lifetime; the second argument is fixed to false for
            // every cache this wrapper creates.
            cache = new DataCache<CacheableObject, CacheableObject>(updateItemTimestampOnAccess, false);
        }

        #region TIME-CONTROLLED CACHE

        /// <summary>
        /// Updates a Cached item
        /// </summary>
        /// <param name="key">The key.</param>
        public void Set(CacheableObject key, CacheableObject value)
        {
            cache.Set(key, value);
        }

        /// <summary>
        /// Sets the item maximum age. This is not effective before the new key-value
        /// pair is set in the cache.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="maxAge">
        /// The max age.
        /// </param>
        public void SetMaxAge(CacheableObject key, TimeSpan maxAge)
        {
            // A new maximum age takes effect only once the key's value is set again.
            cache.SetMaxAge(key, maxAge);
        }

        /// <summary>
        /// Remove item from cache, if exists.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        public void Remove(CacheableObject key)
        {
            cache.Remove(key);
        }

        /// <summary>
        /// Tries to get the item maximum age from the cache. If the item doesn't yet
        /// exist, false is returned and the maximum age parameter will
        /// be set to null.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="maxAge">
        /// The max age.
        /// </param>
        /// <returns>
        /// True if the item being searched for is cached and can be used.
        /// </returns>
        public bool TryGetMaxAge(CacheableObject key, out TimeSpan maxAge)
        {
            // Returns false when the key is absent, and then maxAge holds the default TimeSpan.
            return cache.TryGetMaxAge(key, out maxAge);
        }

        #endregion

        #region NOT TIME-CONTROLLED CACHE
        /// <summary>
        /// Tries to get the item from the Cache. If the item doesn't yet
        /// exist in the cache, false is returned and the item parameter will
        /// be set to the default value for the type it is requested to delivered in.
        /// 
        /// If the item has expired, false is returned and the item parameter
        /// is set to the expired item as listed in the cache.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// True if the item being searched for is in the cache, false if that
        /// is not the case.
        /// </returns>
        public bool TryGetValue(CacheableObject key, out CacheableObject value)
        {
            // An expired item also returns false, but value then holds the stale item, so check
            // the result before using value.
            return cache.TryGetValue(key, out value);
        }

        /// <summary>
        /// Clears all cached items.
        /// </summary>
        public void Clear()
        {
            cache.Clear();
        }

        /// <summary>
        /// Gets the number of elements contained in the cache.
        /// </summary>
        public int Count
        { 
            get 
            { 
                
                    return cache.Count; 
                
            } 
        }

        /// <summary>
        /// Controls the default max age, that is by default how long should the item be valid after
        /// it has been put in the cache?
        /// </summary>
        public TimeSpan DefaultMaxAge
        {
            get { return cache.DefaultMaxAge; }
            // Changing the default affects only items added afterwards.
            set { cache.DefaultMaxAge = value; }
        }
        #endregion

        public void Dispose() 
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag makes repeated Dispose calls harmless; disposing is always true here because
        /// there is no finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    cache.Dispose();
                }
                disposed = true;
            }
        }
    }
}
