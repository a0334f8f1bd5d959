/*
 * Runs progress operations without a UI and reports failure as a returned exception rather than by
 * throwing. When monitorable progress is enabled, the operation runs inside a MonitorableProgress
 * that is exposed as CurrentProgress only while it runs.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
  internal class HeadlessProgressService : ProgressService
  {
    private readonly bool useMonitorableProgress;

    internal HeadlessProgressService(bool useMonitorableProgress)
    {
      this.useMonitorableProgress = useMonitorableProgress;
    }

    internal override TimeSpan ActionModMaxExecutionTime
    {
      // A fixed one-hour limit is reported whatever the operation.
      get { return TimeSpan.FromHours(1); }
    }

    internal override Exception Spawn(string title, string description, ProgressOperation operation)
    {
      return SpawnCore(title, description, operation, this.useMonitorableProgress);
    }

    private static Exception SpawnCore(string title, string description, ProgressOperation operation, bool useMonitorableProgress)
    {
      // Stays null on success, so a null return means the operation completed.
      Exception result = null;
      try
      {
        if (useMonitorableProgress)
        {
          try
          {
            var progress = new MonitorableProgress(title, description);
            CurrentProgress = progress;
            progress.Start<object>(delegate
            {
              operation();
              return null;
            });
          }
          finally
          {
            // Cleared in finally, so a failing operation never leaves a stale CurrentProgress
            // behind.
            CurrentProgress = null;
          }
        }
        else
        {
          operation();
        }
      }
      catch (Exception ex)
      {
        result = ex;
      }      
      
      return result;
    }
  }
}
