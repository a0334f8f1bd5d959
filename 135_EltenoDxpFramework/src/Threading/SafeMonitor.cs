/*
 * Offers public monitor helpers: a disposable lock scope and a polling wait. Wait and PulseAll
 * call Monitor directly, so the caller must hold lockObject.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Threading;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Threading
{
  [ApiVersion("3.0.0")]
  [ActionModsApi("2.0", ActionModsApproval.Beta, ActionModCapability.None, "Threading is not allowed.")]
  public static class SafeMonitor
  {
    private const int MaxSleepTime = 32; // milliseconds

    [ApiVersion("3.0.0")]
    [Obsolete("Use lock instead.")]
    public static IDisposable Lock(object lockObject)
    {
      return new LockContext(lockObject);
    }

    [ApiVersion("3.0.0")]
    [Obsolete("Use Monitor.Wait instead.")]
    public static void Wait(object lockObject, WaitUntilFalseComputer waitUntilFalseComputer)
    {
      // Polls the condition and waits 0, 1, 2, 4 and so on ms between checks, never more than 32
      // ms. A missed pulse therefore delays the loop by at most 32 ms.
      var sleepTime = 0u; // milliseconds
      while (waitUntilFalseComputer())
      {
        Monitor.Wait(lockObject, (int)sleepTime);
        sleepTime = sleepTime == 0 ? 1 : sleepTime * 2;
        if (sleepTime > MaxSleepTime)
        {
          sleepTime = MaxSleepTime;
        }
      }
    }

    [ApiVersion("3.0.0")]
    [Obsolete("Use Monitor.PulseAll instead.")]
    public static void PulseAll(object lockObject)
    {
      Monitor.PulseAll(lockObject);
    }

    [ApiVersion("3.0.0")]
    [ActionModsApi("2.0", ActionModsApproval.Deprecated, ActionModCapability.None, "Elteno.Dxp.Framework.Threading.SafeMonitor")]
    public delegate bool WaitUntilFalseComputer();

    /// <summary>
    /// Enters the monitor when constructed and exits it on Dispose, so Dispose must run once, on
    /// the thread that entered.
    /// </summary>
    private sealed class LockContext : IDisposable
    {
      private object lockObject;
      internal LockContext(object lockObject)
      {
        this.lockObject = lockObject;
        Monitor.Enter(lockObject);
      }

      public void Dispose()
      {
        Monitor.Exit(lockObject);
      }
    }
  }
}
