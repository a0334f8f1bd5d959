/*
 * Keeps records of in-flight view work for inspection: pending view requests, data tasks while
 * they run, views created per table id, loading views and a loading-thread counter. Every record
 * captures the stack trace at its creation, and task records also capture their start time. All
 * collections share one lock, and readers get snapshots taken under it.
 */
namespace Elteno.Dxp.Data.AsyncImport
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Persistence;

    internal sealed class PendingViewRequestsTrackerService : IPendingViewRequestsTrackerService
    {
        private readonly object lockObject = new object();
        private readonly List<TrackedTask> trackedDataTasks = new List<TrackedTask>();
        private readonly Dictionary<PendingViewRequestsManager.ViewRequest, TrackedTask> pendingTasks = new Dictionary<PendingViewRequestsManager.ViewRequest, TrackedTask>();
        private readonly Dictionary<string, List<TrackedViewResult>> trackedViews = new Dictionary<string, List<TrackedViewResult>>();
        private readonly Dictionary<LoadingView, TrackedLoadingView> trackedLoadingViews = new Dictionary<LoadingView, TrackedLoadingView>();
        /// <summary>
        /// Changed only through the Inc and Dec methods and reset to zero by Clear.
        /// </summary>
        private uint loadingViewThreadCount;

        public uint LoadingViewThreadCount
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.loadingViewThreadCount;
                }
            }
        }

        public void IncLoadingViewThreadCount()
        {
            lock (this.lockObject)
            {
                this.loadingViewThreadCount++;
            }
        }

        public void DecLoadingViewThreadCount()
        {
            lock (this.lockObject)
            {
                this.loadingViewThreadCount--;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same request is added twice, so each
        /// request can be tracked only once until it is removed.
        /// </summary>
        public void AddPendingTask(PendingViewRequestsManager.ViewRequest task)
        {
            lock (this.lockObject)
            {
                this.pendingTasks.Add(task, TrackedTask.Pending(task.MinimumRowsRequested));
            }
        }

        /// <summary>
        /// Like AddPendingTask, but the record carries a timeout and is named as urgent.
        /// </summary>
        public void AddUrgentTask(PendingViewRequestsManager.ViewRequest task, int timeout)
        {
            lock (this.lockObject)
            {
                this.pendingTasks.Add(task, TrackedTask.Urgent(task.MinimumRowsRequested, timeout));
            }
        }

        /// <summary>
        /// Requests that were never tracked are skipped, since Dictionary.Remove just returns false
        /// for them.
        /// </summary>
        public void RemoveTasks(IEnumerable<PendingViewRequestsManager.ViewRequest> tasks)
        {
            lock (this.lockObject)
            {
                foreach (var task in tasks)
                {
                    this.pendingTasks.Remove(task);
                }
            }
        }

        public void AddLoadingView(LoadingView loadingView)
        {
            lock (this.lockObject)
            {
                // Recorded under the loading view's runtime type name. The same view cannot be
                // added again without a removal in between.
                this.trackedLoadingViews.Add(loadingView, new TrackedLoadingView(loadingView.GetType().ToString()));
            }
        }

        public void RemoveLoadingView(LoadingView loadingView)
        {
            lock (this.lockObject)
            {
                this.trackedLoadingViews.Remove(loadingView);
            }
        }

        /// <summary>
        /// Runs action synchronously while a data-processing record is listed, then files any
        /// non-null result under its table id. The record is removed in the finally block, so a
        /// failing action leaves no trace and its exception passes through.
        /// </summary>
        public CxxViewResult TrackDataTask(string name, ulong numberOfRows, Func<CxxViewResult> action)
        {
            var trackedTask = TrackedTask.DataProcessing(name, numberOfRows);

            lock (this.lockObject)
            {
                this.trackedDataTasks.Add(trackedTask);
            }

            try
            {
                var result = action();

                lock (this.lockObject)
                {
                    if (result != null)
                    {
                        // Results over the same table id collect in one list, one entry per
                        // tracked result.
                        var cxxTableId = result.TableId.LowLevelRepresentation;
                        List<TrackedViewResult> views;
                        if (!this.trackedViews.TryGetValue(cxxTableId, out views))
                        {
                            views = new List<TrackedViewResult>();
                            this.trackedViews.Add(cxxTableId, views);
                        }

                        views.Add(new TrackedViewResult(name, numberOfRows));
                    }
                }

                return result;
            }
            finally
            {
                lock (this.lockObject)
                {
                    this.trackedDataTasks.Remove(trackedTask);
                }
            }
        }

        /// <summary>
        /// Snapshot listing running data tasks first, then pending and urgent requests.
        /// </summary>
        public List<TrackedTask> GetAllTasks()
        {
            lock (this.lockObject)
            {
                var res = new List<TrackedTask>(this.trackedDataTasks);
                res.AddRange(this.pendingTasks.Values);
                return res;
            }
        }

        public Dictionary<string, List<TrackedViewResult>> GetAllCreatedViewIds()
        {
            lock (this.lockObject)
            {
                // A copy whose lists are copies too, so callers may walk them while tracking
                // goes on.
                var res = new Dictionary<string, List<TrackedViewResult>>();
                foreach (var pair in this.trackedViews)
                {
                    res.Add(pair.Key, new List<TrackedViewResult>(pair.Value));
                }

                return res;
            }
        }

        public List<TrackedLoadingView> GetAllLoadingViews()
        {
            lock (this.lockObject)
            {
                return new List<TrackedLoadingView>(this.trackedLoadingViews.Values);
            }
        }

        /// <summary>
        /// Empties the data tasks, created views and loading views and zeroes the counter. Pending
        /// requests stay tracked.
        /// </summary>
        public void Clear()
        {
            lock (this.lockObject)
            {
                this.trackedDataTasks.Clear();
                this.trackedViews.Clear();
                this.trackedLoadingViews.Clear();
                this.loadingViewThreadCount = 0;
            }
        }

        public sealed class TrackedViewResult
        {
            public TrackedViewResult(string name, ulong numberOfRows)
            {
                this.Name = name;
                this.NumberOfRows = numberOfRows;
                // Environment.StackTrace records where this result was tracked, so it can be
                // traced back to its caller.
                this.StackTrace = Environment.StackTrace;
            }

            public string Name { get; }

            public ulong NumberOfRows { get; }

            public string StackTrace { get; }
        }

        public sealed class TrackedTask
        {
            private TrackedTask(string name, ulong numberOfRows, int? timeout)
            {
                this.Name = name;
                this.NumberOfRows = numberOfRows;
                this.Timeout = timeout;
                this.StackTrace = Environment.StackTrace;
            }

            /// <summary>
            /// Local time at which the record was constructed.
            /// </summary>
            public DateTime StartTime { get; } = DateTime.Now;

            public static TrackedTask DataProcessing(string name, ulong numberOfRows)
            {
                return new TrackedTask(name, numberOfRows, null);
            }

            public static TrackedTask Pending(ulong numberOfRows)
            {
                return new TrackedTask("Pending task", numberOfRows, null);
            }

            public static TrackedTask Urgent(ulong numberOfRows, int timeout)
            {
                return new TrackedTask("Urgent task", numberOfRows, timeout);
            }

            public string Name { get; }

            public ulong NumberOfRows { get; }

            public string StackTrace { get; }

            /// <summary>
            /// Set only by Urgent; it is null for data-processing and pending records.
            /// </summary>
            public int? Timeout { get; }
        }

        public sealed class TrackedLoadingView
        {
            public TrackedLoadingView(string name)
            {
                this.Name = name;
                this.StackTrace = Environment.StackTrace;
            }

            public string Name { get; }

            public string StackTrace { get; }
        }
    }
}
