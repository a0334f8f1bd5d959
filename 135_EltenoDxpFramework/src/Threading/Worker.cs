/*
 * Defines the workers that process batches of work items. The non-generic base holds a batch size
 * limit and a threading model. Its HandleWorkItems checks that the batch is not empty,
 * impersonates the first item's application thread settings and calls HandleWorkItemsCore. The
 * generic override drops items whose result a cache can fill, reads the first remaining item's
 * model around the batch and calls DoBatchWorkCore, which reads each item's own model, calls
 * DoWorkCore and returns the item. Exceptions from the batch are logged and passed to the
 * application thread instead of being rethrown.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Threading
{
    /// <summary>
    /// Base class for an object that are doing work on work items.
    /// </summary>
    [ApiVersion("2.2.0")]
    [ActionModsApi("2.0", ActionModsApproval.Restricted, ActionModCapability.NotSafe, "Threading is not allowed.")]
    public abstract class Worker
    {
        /// <summary>
        /// Starts at 1, and the setter keeps it at 1 or more.
        /// </summary>
        private int maxBatchSize = 1;
        /// <summary>
        /// Default until WorkerFactory.Create overwrites it with the factory's model; it matches
        /// WorkerFactory.GetThreadingModelCore's own default.
        /// </summary>
        private ThreadingModel threadingModel = ThreadingModel.CreateDedicatedThreadingModel(1);

        [Protected]
        internal Worker()
        {
        }

        [ApiVersion("2.2.0")]
        protected internal int MaxBatchSize
        {
            [ApiVersion("2.2.0")]
            get
            {
                return maxBatchSize;
            }
            [ApiVersion("2.2.0")]
            set
            {
                // Zero and negative values fail the range check before the field changes, so the
                // batch size is always at least 1.
                Robustness.ValidateArgumentRange("MaxBatchSize", 1, int.MaxValue, value);
                maxBatchSize = value;
            }
        }

        [ApiVersion("2.2.0")]
        protected virtual void Dispose(bool disposing)
        {
        }

        [DoNotUseOutsideAssembly]
        internal void HandleWorkItems(IList<WorkItem> workItems)
        {
            // An empty list is refused here because the next step reads the first item's settings.
            Robustness.Validate(workItems.Count > 0, "No items when calling HandleWorkItems.");

            // The whole batch runs under the first item's application thread settings. Later items
            // with other settings still run under the first item's.
            workItems[0].ApplicationThreadSettings.ImpersonateWithNoCheck(() =>
            {
                HandleWorkItemsCore(workItems);
            });
        }

        /// <summary>
        /// Given the item that opens a batch, returns a test that says whether another item may
        /// join that batch.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal abstract Predicate<WorkItem> CreateBatchPredicate(WorkItem firstWorkItem);

        [DoNotUseOutsideAssembly]
        internal void Dispose()
        {
            // Forwards to the protected virtual overload with disposing set to true; by default
            // that overload does nothing.
            Dispose(true);
        }

        [DoNotUseOutsideAssembly]
        internal ThreadingModel ThreadingModel
        {
            get
            {
                return threadingModel;
            }
            // Set by WorkerFactory.Create right after the worker is built.
            set
            {
                threadingModel = value;
            }
        }

        [Protected]
        internal abstract void HandleWorkItemsCore(IList<WorkItem> workItems);
    }

    /// <summary>
    /// Generic base class for an object that is doing work on work items.
    /// </summary>
    /// <typeparam name="TModel">Model type for work items for this worker. Use <see cref="DocumentNode"/> if no specific model type is needed.</typeparam>
    /// <typeparam name="TItem">Work item type for this worker. Use <see cref="WorkItem"/> if no specific work item type is needed.</typeparam>
    [ApiVersion("2.2.0")]
    public abstract class Worker<TModel, TItem> : Worker
        where TModel : DocumentNode
        where TItem : WorkItem
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Worker));

        [Protected]
        internal Worker()
            : base()
        {
        }

        [ApiVersion("2.2.0")]
        protected virtual void DoWorkCore(TModel model, TItem workItem)
        {
        }

        [ApiVersion("2.2.0")]
        protected virtual void DoBatchWorkCore(IList<TItem> workItems)
        {
            // The level is checked first, so the message is formatted only when tracing is on.
            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.Trace(log, String.Format(System.Globalization.CultureInfo.InvariantCulture, "DoBatchWorkCore {0} items", workItems.Count));
            }
            foreach (TItem workItem in workItems)
            {
                // The finally makes ReturnItem run for an item even when reading its model or
                // DoWorkCore throws; the exception then leaves the loop and reaches the catch in
                // HandleWorkItemsCore.
                try
                {
                    workItem.ReadModel<TModel>((model) =>
                    {
                        DoWorkCore(model, workItem);
                    });
                }
                finally
                {
                    workItem.ReturnItem();
                }
            }
            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.Trace(log, String.Format(System.Globalization.CultureInfo.InvariantCulture, "DoBatchWorkCore {0} items finished", workItems.Count));
            }
        }

        [ApiVersion("2.2.0")]
        protected virtual Predicate<TItem> CreateBatchPredicateCore(TItem firstWorkItem)
        {
            // Null means no custom grouping; CreateBatchPredicate then uses a predicate that
            // accepts every item.
            return null;
        }

        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0", ActionModsApproval.SameAsType, ActionModCapability.NotSafe, "Elteno.Dxp.Framework.Threading.Worker")]
        public void Cancel(TItem workItem)
        {
            // A null item is rejected before the item is asked to cancel itself.
            Robustness.ValidateArgumentNotNull("workItem", workItem);
            workItem.Cancel();
        }

        [ApiVersion("2.2.0")]
        [ActionModsApi("2.0", ActionModsApproval.SameAsType, ActionModCapability.NotSafe, "Elteno.Dxp.Framework.Threading.Worker")]
        public TService GetService<TService>() where TService : class
        {
            // HandleWorkItemsCore uses this to find the ApplicationThread it reports errors to.
            return AnalysisServices.GetService<TService>();
        }

        internal override Predicate<WorkItem> CreateBatchPredicate(WorkItem firstWorkItem)
        {
            // The cast assumes the first item is a TItem, and an item of another type throws. The
            // typed predicate is wrapped so it can be returned as Predicate<WorkItem>, and each
            // candidate is cast the same way.
            Predicate<TItem> predicate = CreateBatchPredicateCore((TItem)firstWorkItem);
            if (predicate != null)
            {
                return (workItem) =>
                {
                    return predicate((TItem)workItem);
                };
            }
            // With no custom predicate, every item is accepted into the batch.
            return (_) =>
            {
                return true;
            };
        }

        internal override void HandleWorkItemsCore(IList<WorkItem> workItems)
        {
            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.Trace(log, String.Format(System.Globalization.CultureInfo.InvariantCulture, "HandleWorkItemsCore {0} items", workItems.Count));
            }

            // Sized to the input count, which is the upper bound because cache hits are left out.
            List<TItem> workItemsToRun = new List<TItem>(workItems.Count);
            foreach (var item in workItems)
            {
                TItem workItem = (TItem)item;
                // When caching is on, a cache handle may fill an item's result directly. Such an
                // item is returned at once and never reaches DoBatchWorkCore. For example, three
                // items where the second hits the cache leave two items to run.
                if (workItem.WorkerFactory.CachingBehavior.IsCachingEnabled)
                {
                    // The handle is disposed after each item, hit or miss. A null handle counts as
                    // a miss.
                    using (CacheHandle cacheHandle = CacheHandle.Create<TItem>(workItem.WorkerFactory))
                    {
                        if (cacheHandle != null && cacheHandle.TryPopulateResult(workItem))
                        {
                            workItem.ReturnItem();
                            continue;
                        }
                    }
                }

                workItemsToRun.Add(workItem);
            }

            try
            {
                // If every item was served from the cache, no model is read and nothing runs.
                if (workItemsToRun.Count > 0)
                {
                    // The first remaining item's model is read as a DocumentNode around the whole
                    // batch, and DoBatchWorkCore then reads each item's own model inside it.
                    workItemsToRun[0].ReadModel<DocumentNode>((node) =>
                    {
                        DoBatchWorkCore(workItemsToRun);
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the concrete worker type and handed to the
                // ApplicationThread service when one is registered. It is not rethrown, so
                // HandleWorkItems returns normally to its caller.
                log.Error(Localization.Format("Worker {0} threw an exception.", GetType().FullName), ex);
                ApplicationThread applicationThread = GetService<ApplicationThread>();
                if (applicationThread != null)
                {
                    applicationThread.UnhandledWorkerThreadException(ex);
                }
            }

            if (TraceLogger.IsTraceEnabled(log))
            {
                // The count logged is the incoming count, including items served from the cache.
                TraceLogger.Trace(log, String.Format(System.Globalization.CultureInfo.InvariantCulture, "HandleWorkItemsCore {0} items finished", workItems.Count));
            }
        }
    }
}
