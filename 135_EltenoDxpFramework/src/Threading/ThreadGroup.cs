/*
 * Starts a fixed set of worker threads for one worker factory, all sharing one work-item
 * warehouse, and counts how many users hold the group. Disposing the group disposes every thread.
 */
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Threading
{
  [DoNotUseOutsideAssembly]
  internal class ThreadGroup : IDisposable
  {
    private int referenceCount;
    private readonly List<WorkerThread> threads;
    private readonly WorkItemWarehouse warehouse;

    public ThreadGroup(WorkItemWarehouse warehouse, WorkerFactory workerFactory, WorkerStats workerStats, WorkManager workManager)
    {
      this.warehouse = warehouse;
      var threadCount = workerFactory.ThreadingModel.MaxNumberOfThreads;
      threads = new List<WorkerThread>();
      var groupId = workerFactory.GroupId;

      // Thread names drop the ThreadPoolIdentifiers+ part of the group id only when something
      // comes before it. Example:
      // "A/Elteno.Dxp.Framework.Threading.ThreadPoolIdentifiers+DataThreads" splits into two parts
      // and gives DataThreads. A group id that starts with the prefix splits into one part and is
      // used whole.
      var groupIdSplittedByString = groupId.Split(new[] { "Elteno.Dxp.Framework.Threading.ThreadPoolIdentifiers+" },
        System.StringSplitOptions.RemoveEmptyEntries);

      var name = groupIdSplittedByString.Length == 2 ? groupIdSplittedByString[1] : groupId;
      for (var i = 0; i < threadCount; ++i)
      {
        var workerThread = new WorkerThread(warehouse, workerStats, workerFactory.Priority, workManager, workerFactory.GroupId, name);
        threads.Add(workerThread);
        workerThread.CreateWorker(workerFactory);
      }
    }

    /// <summary>
    /// The count is not synchronized here, so callers must serialize increments and decrements.
    /// </summary>
    internal int DecrementReferenceCount()
    {
      --referenceCount;
      return referenceCount;
    }

    internal int IncrementReferenceCount()
    {
      referenceCount++;
      return referenceCount;
    }

    internal IList<WorkerThread> Threads
    {
      get { return threads; }
    }

    internal WorkItemWarehouse Warehouse
    {
      get { return warehouse; }
    }

    public void Dispose()
    {
      foreach (var workerThread in threads)
      {
        workerThread.Dispose();
      }
    }
  }
}
