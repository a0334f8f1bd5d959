/*
 * Supplies the type-erased pieces that job sinks run on: a factory that turns a pool identifier
 * into workers, a worker that executes one item, the work item that holds input, computer and
 * output, and a progress that follows the item's cancellation. A sink creates one JobWorkItem per
 * request. A TypelessWorker later calls the item's Computer with the worker's model while the
 * item's progress is the current ProgressService progress, and stores the result through
 * SetOutput. Cancelling the item reaches running code through JobWorkItemProgress, which cancels
 * itself only once the item is at least 200 ms old.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Threading;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Threading
{
  [DoNotUseOutsideAssembly]
  internal class JobSinkHelper
  {
    /// <summary>
    /// Computer with model and input erased to object, so one worker type can serve sinks of any
    /// generic shape.
    /// </summary>
    internal delegate object TypelessComputer(DocumentNode documentNode, object obj);

    /// <summary>
    /// Builds a throwaway factory only to read its group id; GetGroupIdCore ignores the trigger and
    /// uses just the pool identifier's full name.
    /// </summary>
    internal static string GetGroupId(ThreadPoolIdentifier threadPoolIdentifier)
    {
      return (new TypelessWorkerFactory(Trigger.NeverTrigger, threadPoolIdentifier).GroupId);
    }

    public class TypelessWorkerFactory : WorkerFactory<TypelessWorker, DocumentNode>
    {
      private readonly Trigger trigger;
      private readonly ThreadPoolIdentifier threadPoolIdentifier;

      public TypelessWorkerFactory(Trigger trigger, ThreadPoolIdentifier threadPoolIdentifier)
      {
        this.trigger = trigger;
        this.threadPoolIdentifier = threadPoolIdentifier;
      }

      internal override string GetGroupIdCore()
      {
        return (threadPoolIdentifier.GetFullName());
      }

      /// <summary>
      /// Workers for the LowPriority pool run at the lowest thread priority; every other pool takes
      /// the base priority.
      /// </summary>
      internal override ThreadPriority GetPriorityCore()
      {
        if (threadPoolIdentifier.Equals(ThreadPoolIdentifiers.LowPriority))
        {
          return (ThreadPriority.Lowest);
        }
        else
        {
          return (base.GetPriorityCore());
        }
      }

      protected override Trigger GetWorkerModelTriggerCore(DocumentNode workerModel)
      {
        return (trigger);
      }

      /// <summary>
      /// InitWorker here pairs with DestroyWorker in TypelessWorker.Dispose, one call of each per
      /// worker.
      /// </summary>
      protected override JobSinkHelper.TypelessWorker CreateCore()
      {
        var worker = new TypelessWorker(threadPoolIdentifier);
        threadPoolIdentifier.InitWorker(worker);
        return (worker);
      }

      /// <summary>
      /// A pool whose full name contains RenderingThreadIdentifier gets one dedicated thread; every
      /// other pool is reentrant, which ReentrantWorkerHandle requires before it shares a worker.
      /// </summary>
      protected override ThreadingModel GetThreadingModelCore()
      {
        if (threadPoolIdentifier.GetFullName().ContainsOrdinal("RenderingThreadIdentifier"))
        {
          return (ThreadingModel.CreateDedicatedThreadingModel(1));
        }
        else
        {
          return (ThreadingModel.CreateReentrantThreadingModel());
        }
      }
    }

    [DoNotUseOutsideAssembly]
    internal class TypelessWorker : Worker<DocumentNode, JobSinkHelper.JobWorkItem>
    {
      private readonly ThreadPoolIdentifier threadPoolIdentifier;
      public TypelessWorker(ThreadPoolIdentifier threadPoolIdentifier)
      {
        this.threadPoolIdentifier = threadPoolIdentifier;
      }

      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          threadPoolIdentifier.DestroyWorker();
        }
        base.Dispose(disposing);
      }

      /// <summary>
      /// An item canceled before it starts is skipped and never gets output.
      /// </summary>
      protected override void DoWorkCore(DocumentNode model, JobWorkItem workItem)
      {
        if (workItem.IsCanceled)
        {
          return;
        }

        // The item's progress becomes the current one for the computation, so cancellation checks
        // inside the computer see this item. The previous progress is restored in finally even
        // when the computer throws.
        var originalProgress = ProgressService.CurrentProgress;
        try
        {
          ProgressService.CurrentProgress = workItem.Progress;
          workItem.SetOutput(workItem.Computer(model, workItem.Input));
        }
        catch (ProgressCanceledException)
        {
          // A progress cancellation becomes an item cancellation and leaves HasOutput false; any
          // other exception propagates.
          workItem.Cancel();
        }
        finally
        {
          ProgressService.CurrentProgress = originalProgress;
        }
      }
    }

    [DoNotUseOutsideAssembly]
    internal sealed class JobWorkItem : WorkItem
    {
      private readonly object input;
      private readonly JobWorkItemProgress progress;
      private readonly TypelessComputer typelessComputer;
      private readonly object lockObject = new object();
      private object output;
      private bool hasOutput;

      public JobWorkItem(object input, TypelessComputer typelessComputer)
      {
        this.input = input;
        this.typelessComputer = typelessComputer;

        progress = new JobWorkItemProgress(this);
      }

      public object Output
      {
        get
        {
          lock (lockObject)
          {
            return output;
          }
        }
      }

      public object Input
      {
        get
        {
          return input;
        }
      }

      public TypelessComputer Computer
      {
        get
        {
          return typelessComputer;
        }
      }

      public bool HasOutput
      {
        get
        {
          lock (lockObject)
          {
            return hasOutput;
          }
        }
      }

      public JobWorkItemProgress Progress
      {
        get
        {
          return (progress);
        }
      }

      /// <summary>
      /// Output can be set only once; a second call fails validation instead of replacing the first
      /// result.
      /// </summary>
      public void SetOutput(object result)
      {
        lock (lockObject)
        {
          Robustness.Validate(!hasOutput,
            "Already has output.".FormatInvariant());
          output = result;
          hasOutput = true;
        }
      }

      /// <summary>
      /// The item owns its input and output: either one that implements IDisposable is disposed
      /// along with the item, so a result must not be used after the item is disposed.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          progress.Dispose();
          if (input is IDisposable) ((IDisposable)input).Dispose();
          if (output is IDisposable) ((IDisposable)output).Dispose();
        }
        base.Dispose(disposing);
      }
    }

    [DoNotUseOutsideAssembly]
    internal sealed class JobWorkItemProgress : MonitorableProgress, IDisposable
    {
      /// <summary>
      /// Tick count taken at construction. The progress is built in the work item's constructor, so
      /// this marks when the item was created.
      /// </summary>
      private readonly int startTime;
      private readonly IDisposable jobCanceledCallbackTicket;
      private Timer delayTimer;

      public JobWorkItemProgress(JobWorkItem jobWorkItem)
        : base(string.Empty, string.Empty)
      {
        Robustness.ValidateArgumentNotNull("jobWorkItem", jobWorkItem);
        startTime = Environment.TickCount;
        jobCanceledCallbackTicket = jobWorkItem.RegisterCancelCallback(new Action(OnJobCanceled));
      }

      public void Dispose()
      {
        jobCanceledCallbackTicket.Dispose();
        if (delayTimer != null)
        {
          delayTimer.Dispose();
        }
      }

      /// <summary>
      /// Passes the item's cancellation on to the progress no earlier than 200 ms after creation.
      /// Example: an item canceled at 50 ms starts a one-shot timer (period -1) that calls Cancel
      /// 150 ms later; an item canceled at 300 ms cancels at once. The null check stops repeated
      /// callbacks from starting a second timer.
      /// </summary>
      private void OnJobCanceled()
      {
        const int delayMilliseconds = 200;
        int elapsed = Environment.TickCount - startTime;
        if (elapsed >= delayMilliseconds)
        {
          Cancel();
        }
        else if (delayTimer == null)
        {
          delayTimer = new Timer(
            state =>
            {
              Cancel();
            },
            null,
            delayMilliseconds - elapsed,
            -1);
        }
      }
    }
  }
}
