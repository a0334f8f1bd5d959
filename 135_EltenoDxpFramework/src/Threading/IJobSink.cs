using System;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// Queue of jobs whose results are delivered through handlers; dispose it to stop delivery.
	/// </summary>
	internal interface IJobSink<TOutput> : IDisposable
	{
		/// <summary>
		/// Enqueues a job onto the jobsink that queues jobs.
		/// </summary>
		/// <param name="resultHandler">the resulthandler that accepts a result object as a parameter, int where the result will be applied</param>
		void Enqueue(ResultHandler<TOutput> resultHandler);

		/// <summary>
		/// Cancels all jobs for this job sink.
		/// </summary>
		void CancelAll();
	}
}
