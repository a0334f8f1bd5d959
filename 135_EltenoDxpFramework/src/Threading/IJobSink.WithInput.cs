using System;

namespace Elteno.Dxp.Framework.Threading
{
    /// <summary>
    /// Like the single-type sink, but each job carries its own input.
    /// </summary>
    internal interface IJobSink<TInput, TOutput> : IDisposable
    {
        /// <summary>
        /// The input is handed to the job that produces the result for the handler.
        /// </summary>
        void Enqueue(TInput input, ResultHandler<TOutput> resultHandler);

        /// <summary>
        /// Cancels all jobs for this job sink.
        /// </summary>
        void CancelAll();
    }
}
