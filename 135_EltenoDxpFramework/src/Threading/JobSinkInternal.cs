/*
 * Implements a job sink on top of a WorkDispatcher taken from the WorkManager in the document
 * context. Each Enqueue wraps the input and the typed result computer in a JobWorkItem and adds it
 * to the front or the back of the dispatcher's queue. Once the item is processed, the caller's
 * handler receives it inside a ResultContainer. Changes to the dispatcher's worker model are
 * forwarded to the sink's ModelChangedHandler, and disposing the sink disposes the dispatcher
 * once.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Framework.Threading
{
  [DoNotUseOutsideAssembly]
  internal sealed class JobSinkInternal<TModel, TInput, TOutput> : IJobSink<TInput, TOutput>
    where TModel : DocumentNode
  {
    private readonly bool addFirst;
    private readonly ResultComputer<TModel, TInput, TOutput> resultComputer;
    private readonly object lockObject = new object();
    private readonly WorkDispatcher<JobSinkHelper.JobWorkItem> workDispatcher;
    private bool isDisposed;

    /// <summary>
    /// Maximum number of queued items, held by the dispatcher. It starts at the constructor's
    /// initialMaxLength, which must be above zero.
    /// </summary>
    public int MaxLength
    {
      get
      {
        return (workDispatcher.MaxQueueSize);
      }
      set
      {
        workDispatcher.MaxQueueSize = value;
      }
    }

    /// <summary>
    /// documentNode is not checked here because the service-provider factory below passes null.
    /// </summary>
    private JobSinkInternal(TModel documentNode, Trigger trigger,
        ResultComputer<TModel, TInput, TOutput> resultComputer,
        ModelChangedHandler modelChangedHandler, int initialMaxLength, bool addFirst, ThreadPoolIdentifier threadPoolIdentifier, 
        WorkManager workManager, bool autoCancel = true)
    {
      Robustness.ValidateArgumentNotNull("resultComputer", resultComputer);
      Robustness.ValidateArgumentNotNull("trigger", trigger);
      Robustness.ValidateArgumentNotNull("modelChangedHandler", modelChangedHandler);
      Robustness.ValidateArgumentSatisfiesCondition(initialMaxLength > 0, "initialMaxLength", 
        "Expected initial length > 0, Got {0}", initialMaxLength);

      workManager.CreateDispatcher<JobSinkHelper.JobWorkItem>(
                new JobSinkHelper.TypelessWorkerFactory(trigger, threadPoolIdentifier),
                documentNode, out workDispatcher);

      workDispatcher.MaxQueueSize = initialMaxLength;
      // The dispatcher and node arguments are dropped, because the sink's handler takes no
      // arguments.
      workDispatcher.AddWorkerModelChangedHandler((dispatcher, node) => modelChangedHandler.Invoke());
      workDispatcher.AutoCancel = autoCancel;
      this.resultComputer = resultComputer;
      this.addFirst = addFirst;
    }

    public static IJobSink<TInput, TOutput> CreateJobSinkInternal(TModel documentNode, Trigger trigger,
       ResultComputer<TModel, TInput, TOutput> resultComputer,
       ModelChangedHandler modelChangedHandler, int initialMaxLength, bool addFirst, ThreadPoolIdentifier threadPoolIdentifier,  bool autoCancel = true)
    {
      Robustness.ValidateArgumentNotNull("documentNode", documentNode);
      var workManager = documentNode.Context.GetService<WorkManager>();
      var jobSink = new JobSinkInternal<TModel, TInput, TOutput>(documentNode, trigger,
       resultComputer, modelChangedHandler, initialMaxLength, addFirst, threadPoolIdentifier,  workManager, autoCancel);
      return jobSink;
    }

    /// <summary>
    /// Builds a sink for a parameterless computation on the given pool: no document node, a trigger
    /// that never fires, a no-op change handler, a queue length of 1 and front insertion.
    /// </summary>
    public static IJobSink<NoInput, TOutput> CreateJobSinkInternal(Func<TOutput> resultComputer, IServiceProvider serviceProvider, ThreadPoolIdentifier threadPoolIdentifier)
    {
      var workManager = (WorkManager) serviceProvider.GetService(typeof (WorkManager));
      var jobSink = new JobSinkInternal<DocumentNode, NoInput, TOutput>(null, Trigger.NeverTrigger,
        (node, input) => resultComputer(), () => { }, 1, true, threadPoolIdentifier, workManager, autoCancel:true);
      return jobSink;
    }

    /// <summary>
    /// The flag is flipped under the lock so that only the first call disposes the dispatcher; that
    /// disposal runs outside the lock.
    /// </summary>
    public void Dispose()
    {
      var isDisposing = false;
      lock (lockObject)
      {
        if (!isDisposed)
        {
          isDisposed = true;
          isDisposing = true;
        }
      }

      if (isDisposing)
      {
        workDispatcher.Dispose();
      }
    }

    public void CancelAll()
    {
      workDispatcher.CancelAll();
    }

    public void Enqueue(TInput input, ResultHandler<TOutput> resultHandler)
    {
      // Declared before it is assigned so that the computer lambda can capture the item and cancel
      // it.
      JobSinkHelper.JobWorkItem workItem = null;
      workItem = new JobSinkHelper.JobWorkItem(input, (model, inp) =>
      {
        var cancellableInput = inp as ICancellableInputToWorkItem;
        if (cancellableInput != null)
        {
          // An input that asks to be canceled immediately cancels the item, then checks the
          // current progress, which DoWorkCore set to this item's progress.
          if (cancellableInput.CancelImmediately)
          {
            workItem.Cancel();
            ProgressService.CurrentProgress.CheckCancel();
          }
        }
        return resultComputer((TModel)model, (TInput)inp);
      });
      workItem.PushResultHandler<JobSinkHelper.JobWorkItem>(processedItem =>
      {
        resultHandler(new ResultContainer<TOutput>(processedItem));
      });

      // Front insertion queues the newest request ahead of older ones.
      if (addFirst)
      {
        workDispatcher.AddFirst(workItem);
      }
      else
      {
        workDispatcher.AddLast(workItem);
      }
    }
  }
}
