/*
 * Hands a processed JobWorkItem to result handlers and controls when that item goes back to its
 * dispatcher. The status properties read the item. Dispose runs once and returns the item through
 * ReturnItem, while the finalizer path only logs. The generic subclass adds the typed Result and
 * Input, and it can feed its result into a following sink and then dispose itself.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Reflection;

namespace Elteno.Dxp.Framework.Threading
{
  internal class ResultContainer : IDisposable
  {
    /// <summary>
    /// When set, each container records the stack at its creation, so the finalizer log can show
    /// where an undisposed container came from.
    /// </summary>
    private static readonly bool FinalizerLoggingEnabled = Elteno.Dxp.Internal.Properties.Settings.Default.FinalizerLoggingEnabled;

    private readonly object lockObject = new object();
    private readonly String callstack;
    private readonly JobSinkHelper.JobWorkItem jobWorkItem;
    private bool disposed;
    private DisposeTracker disposeTracker;

    [DoNotUseOutsideAssembly]
    internal ResultContainer(JobSinkHelper.JobWorkItem jobJobWorkItem)
    {
      this.jobWorkItem = jobJobWorkItem;
      if (FinalizerLoggingEnabled)
      {
        callstack = Environment.StackTrace;
      }
      disposeTracker = DisposeTrackerLog<ResultContainer>.CreateDisposeTracker();
    }

    protected ResultContainer()
    {
      throw ExceptionHelper.NotSupported("A result container must have a work item.");
    }

    ~ResultContainer()
    {
      CorePerformanceCounters.DocumentModelFramework.FinalizerCalledFramework();
      var log = log4net.LogManager.GetLogger(typeof(ResultContainer));
      Dispose(false);
      if (FinalizerLoggingEnabled)
      {
        log.InfoFormat("Finalize {0}. {1}", GetType().Name, callstack);
      }
      else
      {
        if (log.IsDebugEnabled)
        {
          log.DebugFormat("Finalize {0}.", GetType().Name);
        }
      }
    }

    public bool HasResult
    {
      get
      {
        return JobWorkItem.HasOutput;
      }
    }

    /// <summary>
    /// An item that finished without output also counts as canceled, so this is true whenever
    /// HasResult is false.
    /// </summary>
    public bool IsCanceled
    {
      get
      {
        return JobWorkItem.IsCanceled || !JobWorkItem.HasOutput;
      }
    }

    public bool IsResultValid
    {
      get
      {
        return JobWorkItem.IsResultValid;
      }
    }

    public Snapshot<DocumentNode> SnapShot
    {
      get
      {
        return JobWorkItem.SnapShot;
      }
    }

    [DoNotUseOutsideAssembly, Protected]
    internal JobSinkHelper.JobWorkItem JobWorkItem
    {
      get
      {
        return jobWorkItem;
      }
    }

    /// <summary>
    /// The container is kept in disposables until the posted action runs. If Add fails, the
    /// container disposes itself at once. The posted action runs only if Remove still succeeds.
    /// </summary>
    public void InvokeAsynchronouslyOnApplicationThread(Disposables disposables, Action action)
    {
      if (!disposables.Add(this))
      {
        Dispose();
        return;
      }
      try
      {
        JobWorkItem.WorkDispatcher.ApplicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
        {
          if (!disposables.Remove(this))
          {
            return;
          }
          action();
        }));
      }
      catch (TargetInvocationException)
      {
        // A failed post disposes the container before rethrowing, because no action will run to
        // release it.
        Dispose();
        throw;
      }
    }

    public void ReadNode(Action<DocumentNode> action)
    {
      JobWorkItem.ReadModel(action);
    }

    /// <summary>
    /// Only the first call runs Dispose(true) and suppresses finalization; later calls just return.
    /// </summary>
    public void Dispose()
    {
      var disposing = false;
      lock (lockObject)
      {
        if (!disposed)
        {
          disposed = true;
          disposing = true;
        }
      }

      if (!disposing) return;
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only explicit disposal returns the work item. The finalizer passes false, so nothing happens
    /// here on that path.
    /// </summary>
    internal void Dispose(bool disposing)
    {
      if (disposing)
      {
        JobWorkItem.ReturnItem();
        DisposeTracker.DisposeAndClear(ref disposeTracker);
      }
    }
  }

  internal sealed class ResultContainer<TResult> : ResultContainer
  {
    [DoNotUseOutsideAssembly]
    internal ResultContainer(JobSinkHelper.JobWorkItem jobJobWorkItem)
      : base(jobJobWorkItem)
    {
    }

    private ResultContainer()
    {
    }

    public TResult Result
    {
      get
      {
        return ((TResult)JobWorkItem.Output);
      }
    }

    public object Input
    {
      get
      {
        return JobWorkItem.Input;
      }
    }

    internal static ResultContainer<TResult> CreateCanceledResultContainer()
    {
      return new ResultContainer<TResult>();
    }

    /// <summary>
    /// An uncanceled result is enqueued on nextSink from inside ReadNode, with this container's
    /// Result as the input. In both branches the container is disposed afterwards, so callers must
    /// not use it after this call.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal void ChainToNextAndDispose<TOut2>(IJobSink<TResult, TOut2> nextSink, ResultHandler<TOut2> resultHandler)
    {
      if (IsCanceled)
      {
        resultHandler(ResultContainer<TOut2>.CreateCanceledResultContainer());
      }
      else
      {
        this.ReadNode((node) =>
          {
            nextSink.Enqueue(Result, resultHandler);
          });
      }
      Dispose();
    }

    internal void EndWorkItemStatusHandler()
    {
      JobWorkItem.EndWorkItemStatusHandler();
    }
  }
}
