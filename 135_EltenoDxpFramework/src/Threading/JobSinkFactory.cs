/*
 * Builds job sinks that run a computation over a document node on a thread pool. The two data
 * sinks adapt a model-only function to the three-type JobSink by ignoring the NoInput argument,
 * then wrap it in the two-type JobSink; they differ only in the pool they target. The view sink
 * keeps the caller's input and passes the auto-cancel choice through.
 */
using Elteno.Dxp.Framework.DocumentModel;
using System;
namespace Elteno.Dxp.Framework.Threading
{
  internal static class JobSinkFactory
  {
    public static IJobSink<TOutput> CreateDataSink<TModel, TOutput>(TModel documentNode, Trigger trigger, Func<TModel, TOutput> outputComputer, ModelChangedHandler modelChangedHandler) where TModel : DocumentNode
    {
      return (new JobSink<TModel, TOutput>(new JobSink<TModel, NoInput, TOutput>(documentNode, trigger, (model, input) => outputComputer(model), modelChangedHandler, ThreadPoolIdentifiers.DataThreads)));
    }

    public static IJobSink<TOutput> CreateLessPrioritizedDataSink<TModel, TOutput>(TModel documentNode, Trigger trigger, Func<TModel, TOutput> outputComputer, ModelChangedHandler modelChangedHandler) where TModel : DocumentNode
    {
      // Same as CreateDataSink except that it targets the LowPriority pool, whose workers run at
      // ThreadPriority.Lowest.
      return (new JobSink<TModel, TOutput>(new JobSink<TModel, NoInput, TOutput>(documentNode, trigger, (model, input) => outputComputer(model), modelChangedHandler, ThreadPoolIdentifiers.LowPriority)));
    }

    public static IJobSink<TInput, TOutput> CreateViewSink<TModel, TInput, TOutput>(TModel documentNode, Trigger trigger, Func<TModel, TInput, TOutput> outputComputer, ModelChangedHandler modelChangedHandler, bool autoCancel = true)
      where TModel : DocumentNode
    {
      return (new JobSink<TModel, TInput, TOutput>(documentNode, trigger, (model, input) => outputComputer(model, input), modelChangedHandler, ThreadPoolIdentifiers.DataThreads, autoCancel));
    }
  }
}
