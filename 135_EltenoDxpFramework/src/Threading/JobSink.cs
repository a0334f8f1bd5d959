/*
 * Two wrappers around job sinks. The two-parameter sink adapts the three-parameter one to the
 * no-input interface, and the three-parameter sink builds and forwards every call to an internal
 * sink.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Threading
{
	[DoNotUseOutsideAssembly]
	internal sealed class JobSink<TModel, TOutput> : IJobSink<TOutput> where TModel : DocumentNode
	{
		private readonly JobSink<TModel, NoInput, TOutput> jobSink;

		public JobSink(JobSink<TModel, NoInput, TOutput> jobSink)
		{
			this.jobSink = jobSink;
		}

		public void Dispose()
		{
			jobSink.Dispose();
		}

		public void Enqueue(ResultHandler<TOutput> resultHandler)
		{
			// The no-input variant always passes null as the input.
			jobSink.Enqueue(null, resultHandler);
		}

		public void CancelAll()
		{
			jobSink.CancelAll();
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class JobSink<TModel, TInput, TOutput> : IJobSink<TInput, TOutput> where TModel : DocumentNode
	{
		private readonly IJobSink<TInput, TOutput> jobSinkInternal;

		public JobSink(TModel documentNode, Trigger trigger, ResultComputer<TModel, TInput, TOutput> resultComputer, ModelChangedHandler modelChangedHandler, ThreadPoolIdentifier threadPoolIdentifier, bool autoCancel = true)
		{
			// Automatic cancellation is on unless the caller passes false.
			jobSinkInternal = JobSinkInternal<TModel, TInput, TOutput>.CreateJobSinkInternal(documentNode, trigger, resultComputer, modelChangedHandler, 1, false, threadPoolIdentifier, autoCancel);
		}

		public void Enqueue(TInput input, ResultHandler<TOutput> resultHandler)
		{
			jobSinkInternal.Enqueue(input, resultHandler);
		}

		public void CancelAll()
		{
			jobSinkInternal.CancelAll();
		}

		public void Dispose()
		{
			jobSinkInternal.Dispose();
		}
	}
}
