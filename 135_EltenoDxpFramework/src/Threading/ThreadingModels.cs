/*
 * Defines threading models that pair a reentrancy flag with a thread limit, plus a throttler that
 * slows a producing thread according to how many jobs are still unfinished. Outside the assembly,
 * models are created through the static factories on the abstract base, because its constructor is
 * internal. The dedicated model caps its limit at processor count times a per-core setting. The
 * throttler shares one countdown between Throttle, which a producer calls before each job, and
 * Signal, which each finished job calls once.
 */
using System;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Threading
{
    [ApiVersion("3.0.0")]
    [ActionModsApi("2.0", ActionModsApproval.NeedsReview, ActionModCapability.Read, "Threading is not allowed.")]
    public abstract class ThreadingModel
    {
        private readonly int maxNumberOfThreads;

        internal ThreadingModel(int maxNumberOfThreads)
        {
            this.maxNumberOfThreads = maxNumberOfThreads;
        }

        [ApiVersion("3.0.0")]
        [ActionModsApi("2.0", ActionModsApproval.AllowedAsIs, ActionModCapability.Read, "Elteno.Dxp.Framework.Threading.ThreadingModel")]
        public static ThreadingModel CreateReentrantThreadingModel()
        {
            return new ReentrantThreadingModel();
        }

        [ApiVersion("3.0.0")]
        [ActionModsApi("2.0", ActionModsApproval.AllowedAsIs, ActionModCapability.Read, "Elteno.Dxp.Framework.Threading.ThreadingModel")]
        public static ThreadingModel CreateDedicatedThreadingModel(int maxNumberOfThreads)
        {
            // Zero or negative counts are rejected here. The dedicated constructor then caps the
            // value, so asking for 64 threads on 8 cores with 2 per core yields 16.
            Robustness.ValidateArgumentRange(nameof(maxNumberOfThreads), 1, int.MaxValue, maxNumberOfThreads);
            return new DedicatedThreadingModel(maxNumberOfThreads);
        }

        internal static ThreadingModel CreateBackwardCompatibility2_2ThreadingModel()
        {
            return new BackwardCompatibility2_2ThreadingModel();
        }

        internal int MaxNumberOfThreads
        {
            get { return maxNumberOfThreads; }
        }

        internal static int DefaultMaxNumberOfThreads
        {
            // With 4 processors and a per-core setting of 2, this gives 8.
            get { return Environment.ProcessorCount * Properties.Settings.Default.ThreadingModel_MaxNumberOfThreadsPerCore; }
        }

        internal abstract bool IsReentrant { get; }
    }

    [DoNotUseOutsideAssembly]
    internal class ThreadGroupModel : ThreadingModel
    {
        private readonly string threadPoolIdentifier;
        public ThreadGroupModel(string threadPoolIdentifier) : base(1)
        {
            this.threadPoolIdentifier = threadPoolIdentifier;
        }

        internal override bool IsReentrant
        {
            get { return true; }
        }

        public string ThreadPoolIdentifier
        {
            get { return threadPoolIdentifier; }
        }
    }

    [DoNotUseOutsideAssembly]
    internal class ReentrantThreadingModel : ThreadingModel
    {
        public ReentrantThreadingModel() : base(1)
        {
        }

        internal override bool IsReentrant
        {
            get { return true; }
        }
    }

    [DoNotUseOutsideAssembly]
    internal class DedicatedThreadingModel : ThreadingModel
    {
        internal DedicatedThreadingModel(int maxNumberOfThreads) : base(Math.Min(ThreadingModel.DefaultMaxNumberOfThreads, maxNumberOfThreads)) { }

        internal override bool IsReentrant
        {
            get { return false; }
        }
    }

    internal class BackwardCompatibility2_2ThreadingModel : DedicatedThreadingModel
    {
        /// <summary>
        /// The dedicated constructor takes the smaller of the default limit and 1, so this stays 1
        /// unless the default limit is below one.
        /// </summary>
        public BackwardCompatibility2_2ThreadingModel() : base(1)
        {
        }
    }

    internal class WorkerThreadThrottler : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WorkerThreadThrottler));
        private readonly int wait;
        private readonly int maxWait;
        /// <summary>
        /// The event starts at zero, which counts as set; its count is the number of jobs started
        /// through Throttle and not yet signalled.
        /// </summary>
        private readonly CountdownEvent countdown = new CountdownEvent(0);

        public WorkerThreadThrottler(int waitMs = 25, int maxWaitMs = 500)
        {
            maxWait = maxWaitMs;
            wait = waitMs;
        }

        public void Throttle()
        {
            if (wait <= 0) return;

            // A set event means no jobs are outstanding, so this job is counted as the first and
            // no waiting is done.
            if (countdown.IsSet)
            {
                countdown.Reset(1);
                return;
            }

            int count = countdown.CurrentCount;
            // The wait grows with the backlog and is capped. With the defaults, 3 unfinished jobs
            // give 75 ms and 30 give 500 ms rather than 750. Wait returns early if every
            // outstanding job signals first.
            int mswait = Math.Min(maxWait, wait * count);
            TraceLogger.Trace(log, $"Throttling Thread '{Thread.CurrentThread.Name}' at most {mswait} ms due to {count} unfinished jobs.");
            countdown.Wait(mswait);

            // A set CountdownEvent cannot be incremented, so if every job finished during the
            // wait, Reset(1) counts this job instead.
            if (!countdown.TryAddCount(1))
            {
                countdown.Reset(1);
            }
        }

        public void Signal()
        {
            // When wait is zero or negative, Throttle never adds a count, so Signal must also
            // return early or it would signal an empty count.
            if (wait <= 0) return;

            try
            {
                countdown.Signal();
            }
            catch (ObjectDisposedException e)
            {
                log.Error($"Failed to signal from thread '{Thread.CurrentThread.Name}' because throttler has already been disposed: '{e}'");
            }
            catch (InvalidOperationException e)
            {
                // Raised when there are more signals than counted jobs; it is logged rather than
                // passed to the worker.
                log.Error($"Failed to signal from thread '{Thread.CurrentThread.Name}' because throttler is already set: '{e}'");
            }
        }

        public void Dispose()
        {
            countdown.Dispose();
        }
    }
}
