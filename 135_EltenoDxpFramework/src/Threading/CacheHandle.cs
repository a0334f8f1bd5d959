/*
 * Gives a worker access to a pair of shared caches, one for computed values and one for transient
 * errors. The constructor raises the reference count on both and Dispose lowers it again, so each
 * handle must be disposed once. Lookups try the value cache first and then the error cache.
 * Clearing of the error cache is forwarded as TransientErrorsCleared.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.Threading
{
	[DoNotUseOutsideAssembly]
	internal class CacheHandle : IDisposable
	{
		private readonly ReferenceCountedCache valueCache;
		private readonly ReferenceCountedCache errorCache;
		private DisposeTracker disposeTracker;

		internal event EventHandler TransientErrorsCleared;

		internal CacheHandle(ReferenceCountedCache valueCache, ReferenceCountedCache errorCache)
		{
			disposeTracker = DisposeTrackerLog<CacheHandle>.CreateDisposeTracker();

			this.valueCache = valueCache;
			this.errorCache = errorCache;
			this.valueCache.IncreaseReferenceCount();
			this.errorCache.IncreaseReferenceCount();
			this.errorCache.Cleared += RaiseErrorCacheCleared;
		}

		private void RaiseErrorCacheCleared(object sender, EventArgs e)
		{
			var handler = TransientErrorsCleared;
			handler?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Public test access
		/// </summary>
		internal static CacheHandle Create<TItem>(WorkerFactory workerFactory) where TItem : WorkItem
		{
			// CachingBehavior does not override Equals, so this compares against the static
			// singletons by reference.
			if (workerFactory.CachingBehavior.Equals(CachingBehavior.User))
			{
				var serviceProvider = AnalysisServices.GetService<CacheProviderOnUserLevel>();
				// Returns null when no provider service of this kind is registered.
				return serviceProvider?.CreateCacheHandle<TItem>(workerFactory);
			}
			if (workerFactory.CachingBehavior.Equals(CachingBehavior.Global))
			{
				var serviceProvider = AnalysisServices.GetService<CacheProviderOnGlobalLevel>();
				return serviceProvider?.CreateCacheHandle<TItem>(workerFactory);
			}
			// CachingBehavior.None and any other behavior end here.
			throw ExceptionHelper.InvalidOperation("Unsupported caching behavior for cache handle: {0}", workerFactory.CachingBehavior.GetType());
		}

		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);
			errorCache.Cleared -= RaiseErrorCacheCleared;
			valueCache.DecreaseReferenceCount();
			errorCache.DecreaseReferenceCount();
		}

		/// <returns>True if the cache contained the requested item</returns>
		internal bool TryPopulateResult(WorkItem workItem)
		{
			CacheableObject cacheableObject;
            if (valueCache.TryGetValue(workItem.CacheKey, out cacheableObject))
            {
                workItem.SetImmutableResult(cacheableObject);
                return true;
            }
            TimeSpan maxAge;
            // An error entry counts only when both its value and its max age are found. The worker
            // is then told the service is temporarily unavailable for that long.
            if (errorCache.TryGetValue(workItem.CacheKey, out cacheableObject) && errorCache.TryGetMaxAge(workItem.CacheKey, out maxAge))
            {
                workItem.SetServiceTemporarilyUnavailable(cacheableObject, maxAge);
                errorCache.ScheduleClearErrorCache();
                return true;
            }
            return false;
		}

		internal void Set(CacheableObject cacheKey, CacheableObject value)
		{
			valueCache.Set(cacheKey, value);
		}

		internal void SetError(CacheableObject cacheKey, CacheableObject errorResult, TimeSpan maxAge)
		{
			errorCache.Set(cacheKey, errorResult);
			errorCache.SetMaxAge(cacheKey, maxAge);
			// Each new error schedules the error cache to be cleared later.
			errorCache.ScheduleClearErrorCache();
		}

		internal void ResetTransientErrorsTimeout()
		{
			errorCache.ResetTransientErrorsTimeout();
		}
	}
}
