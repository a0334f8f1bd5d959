/*
 * Wraps a data cache with a client count and a backoff timer that clears cached transient errors.
 * Clients call IncreaseReferenceCount and DecreaseReferenceCount in pairs, and when the count
 * returns to zero with clearing requested, the cache is emptied. ScheduleClearErrorCache arms at
 * most one timer at a time, and each scheduling doubles the delay; ResetTransientErrorsTimeout
 * sets the delay back to 500 ms.
 */
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Threading;

namespace Elteno.Dxp.Framework.Threading
{
  [DoNotUseOutsideAssembly]
  internal class ReferenceCountedCache
  {
    private const int DefaultTransientErrorsMinTimeout = 500;
    private int referenceCount;
    private object referenceCountLock = new object();
    private readonly IDataCacheWrapperForThreadingFramework cache;
    private readonly bool clearCacheWhenNoClients;
    private readonly TimeSpan transientErrorsMaxAge;
    private readonly object lockCurrentTimeoutMilliseconds = new object();
    private long isScheduled = 0;
    /// <summary>
    /// Current delay before an error-clearing pass; it is written only inside the lock in
    /// TransientErrorsModifyTimeout.
    /// </summary>
    private double currentTimeoutMilliseconds;

    public ReferenceCountedCache(IDataCacheWrapperForThreadingFramework cache, bool clearCacheWhenNoClients)
    {
      this.cache = cache;
      this.clearCacheWhenNoClients = clearCacheWhenNoClients;
      transientErrorsMaxAge = Settings.Default.ThreadingCache_TransientErrorMaxAge;
    }

    public event EventHandler Cleared;

    private void Clear()
    {
      cache.Clear();
      var handler = Cleared;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }

    internal void IncreaseReferenceCount()
    {
      lock (referenceCountLock)
      {
        Robustness.Validate(referenceCount >= 0, "Negative reference count.".FormatInvariant());
        ++referenceCount;
      }
    }

    internal void DecreaseReferenceCount()
    {
      lock (referenceCountLock)
      {
        --referenceCount;
        Robustness.Validate(referenceCount >= 0, "Negative reference count.".FormatInvariant());
        // Empties the underlying cache directly, so Cleared is not raised on this path.
        if (referenceCount == 0 && clearCacheWhenNoClients)
        {
          cache.Clear();
        }
      }
    }

    internal bool TryGetValue(CacheableObject cacheKey, out CacheableObject value)
    {
      return cache.TryGetValue(cacheKey, out value);
    }

    internal void Set(CacheableObject cacheKey, CacheableObject value)
    {
      cache.Set(cacheKey, value);
    }

    internal bool TryGetMaxAge(CacheableObject cacheKey, out TimeSpan maxAge)
    {
      return cache.TryGetMaxAge(cacheKey, out maxAge);
    }

    internal void SetMaxAge(CacheableObject key, TimeSpan maxAge)
    {
      cache.SetMaxAge(key, maxAge);
    }

    #region Transient Errors

    [DoNotUseOutsideAssembly]
    internal void ResetTransientErrorsTimeout()
    {
      TransientErrorsModifyTimeout(old => DefaultTransientErrorsMinTimeout);
    }

    [DoNotUseOutsideAssembly]
    internal void ScheduleClearErrorCache()
    {
      // Returns when a clear is already pending; the timer callback sets the flag back to 0.
      if (1 == Interlocked.CompareExchange(ref isScheduled, 1, 0)) return;
      Timer clearingTimer = null;
      // Created without a due time; the Change call below starts it once, with a period of -1 so
      // that it does not repeat.
      clearingTimer = new Timer(state =>
      {
        clearingTimer.Dispose();
        clearingTimer = null;

        if (0 == Interlocked.CompareExchange(ref isScheduled, 0, 1)) return;

        Clear();
      });

      // Doubles the stored delay before using it. Example: after a reset to 500, successive
      // schedules wait 1000, 2000 and 4000 ms, up to the cap.
      clearingTimer.Change(
        TimeSpan.FromMilliseconds(TransientErrorsModifyTimeout(oldValue => 2 * oldValue)),
        TimeSpan.FromMilliseconds(-1));
    }

    /// <summary>
    /// Applies func to the stored delay and caps the result at the smaller of 256 s and the
    /// configured transient-error max age; for example, a 60 s max age caps the delay at 60000 ms.
    /// </summary>
    private double TransientErrorsModifyTimeout(Func<double, double> func)
    {
      var max = Math.Min(TimeSpan.FromSeconds(256).TotalMilliseconds,
        transientErrorsMaxAge.TotalMilliseconds);
      lock (lockCurrentTimeoutMilliseconds)
      {
        currentTimeoutMilliseconds = Math.Min(max,
          func(currentTimeoutMilliseconds));
        return currentTimeoutMilliseconds;
      }
    }

    #endregion
  }
}
