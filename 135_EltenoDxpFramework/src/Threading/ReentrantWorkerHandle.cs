/*
 * Shares one reentrant worker per worker-factory group id across any number of handles, counting
 * the handles in a static dictionary guarded by lockHandle. Creating or duplicating a handle adds
 * one to the count for its key, and disposing a handle subtracts one. The handle that brings the
 * count to zero disposes the worker and removes the entry, so a later Create builds a fresh
 * worker.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Elteno.Dxp.Framework.Threading
{
  [DoNotUseOutsideAssembly]
  internal class ReentrantWorkerHandle : IDisposable
  {
    private DisposeTracker disposeTracker = DisposeTrackerLog<ReentrantWorkerHandle>.CreateDisposeTracker();
    private static readonly Dictionary<string, Pair<Worker, int>> referenceCountedReentrantWorkers = new Dictionary<string, Pair<Worker, int>>();
    private static readonly object lockHandle = new object();

    private readonly Worker reentrantWorker;
    private readonly string key;
    private bool disposed;

    public static ReentrantWorkerHandle CreateReentrantWorkerHandle(WorkerFactory workerFactory)
    {
      Robustness.ValidateArgumentNotNull("workerFactory", workerFactory);
      // Only reentrant threading models may be shared. On Windows the calling thread must also be
      // in the multithreaded apartment.
      Robustness.Validate(workerFactory.ThreadingModel.IsReentrant, "Not a reentrant worker.");

      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      { // MacOS and Linux doesn't implement COM apartment states
        Robustness.Validate(Thread.CurrentThread.GetApartmentState().Equals(ApartmentState.MTA),
          @"The thread must be an MTA thread when creating a reentrant worker handle.");
      }
      var key = workerFactory.GroupId;
      lock (lockHandle)
      {
        Pair<Worker, int> pair;
        Worker worker;
        if (!referenceCountedReentrantWorkers.TryGetValue(key, out pair))
        {
          worker = workerFactory.Create();
          // A new entry starts at zero, and the constructor below raises it to 1.
          referenceCountedReentrantWorkers.Add(key, new Pair<Worker, int>(worker, 0));
        }
        else
        {
          worker = pair.First;
        }
        return (new ReentrantWorkerHandle(worker, key));
      }
    }

    private ReentrantWorkerHandle(Worker reentrantWorker, string key)
    {
      this.reentrantWorker = reentrantWorker;
      this.key = key;
      // Not locked here; every caller holds the dictionary for this key. Create and Duplicate
      // both hold lockHandle.
      referenceCountedReentrantWorkers[key].Second++;
    }

    public Worker ReentrantWorker
    {
      get { return (reentrantWorker); }
    }

    public ReentrantWorkerHandle Duplicate()
    {
      lock (lockHandle)
      {
        return (new ReentrantWorkerHandle(reentrantWorker, key));
      }
    }

    /// <summary>
    /// Disposing the same handle more than once has no further effect.
    /// </summary>
    public void Dispose()
    {
      // The disposed flag stops a second call from decrementing again. Example: two handles give a
      // count of 2; disposing one leaves 1, and disposing the other reaches 0 and disposes the
      // shared worker.
      DisposeTracker.DisposeAndClear(ref disposeTracker);
      lock (lockHandle)
      {
        if (disposed)
        {
          return;
        }
        disposed = true;
        var pair = referenceCountedReentrantWorkers[key];
        pair.Second--;
        if (pair.Second == 0)
        {
          pair.First.Dispose();
          referenceCountedReentrantWorkers.Remove(key);
        }
      }
    }
  }
}
