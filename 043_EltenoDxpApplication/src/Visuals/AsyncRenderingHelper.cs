/*
 * Caches work dispatchers for value renderers and for virtual column producers, creating each one
 * through the WorkManager service on first request and returning the same instance to later
 * callers. Each dispatcher is keyed by its owner's dispatcher Guid joined with the worker
 * factory's group id, so one Guid can map to several dispatchers. Each dictionary is guarded by
 * locking on the dictionary itself. A snapshot of both maps is used to reset or dispose every
 * dispatcher. Dispatchers whose factory has caching enabled forward worker model changes to the
 * Changed event.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    class AsyncRenderingHelper : IDisposable
    {
        /// <summary>
        /// Queue limit applied to every dispatcher this helper creates.
        /// </summary>
        const int MaxQueueSize = 100;
        /// <summary>
        /// Written only under disposedLock, but also read without the lock in Dispose as a quick
        /// early exit.
        /// </summary>
        bool isDisposed;
        DisposeTracker disposeTracker;
        private readonly object disposedLock = new object();

        /// <summary>
        /// Raised with EventArgs.Empty when a caching-enabled dispatcher reports a worker model
        /// change.
        /// </summary>
        public event EventHandler Changed;
        
        //Mapping from a ValueRendererSettings Guid to a ValueRendererWorkDispatcher
        readonly Dictionary<string, WorkDispatcher<ValueRenderers.ValueRendererWorkItem>>
          rendererSettingsToValueRendererWorkDispatcherMapping = 
          new Dictionary<string, WorkDispatcher<ValueRenderers.ValueRendererWorkItem>>();

        //Mapping from a virtual column producer Guid to a virtual value request dispatcher
        readonly Dictionary<string, WorkDispatcher<VirtualValueRequest>>
          virtualColumnProducerToVirtualValueRequestDispatcherMapping =
          new Dictionary<string, WorkDispatcher<VirtualValueRequest>>();


        public AsyncRenderingHelper()
        {
            this.disposeTracker = DisposeTrackerLog<AsyncRenderingHelper>.CreateDisposeTracker(DisposeTrackerLogOverhead.Low);
        }

        /// <summary>
        /// Returns the shared dispatcher for the column's renderer settings, creating and
        /// registering it on first request; throws InvalidOperationException when the column uses
        /// the default renderer.
        /// </summary>
        public WorkDispatcher<ValueRenderers.ValueRendererWorkItem> GetValueRendererWorkDispatcher(TableColumn tableColumn)
        {
            var settings = tableColumn.ValueRendererSettings;
            
            if (settings.TypeId == ValueRendererTypeIdentifiers.DefaultRenderer)
                throw new System.InvalidOperationException("Cannot create value renderer work dispatchers for the default renderer.");
            
            // The factory is built before the lock because its GroupId is part of the key; when a
            // dispatcher already exists, this factory is simply dropped.
            ValueRendererWorkerFactory newWorkerFactory = new ValueRendererWorkerFactory(settings);
            // The "N" format gives the Guid as 32 hex digits with no hyphens, and GroupId is
            // appended directly after it.
            string key = settings.DispatcherGuid.ToString("N") + newWorkerFactory.GroupId;

            // Lookup and creation share one lock, so concurrent callers with the same key end up
            // with a single dispatcher.
            lock (rendererSettingsToValueRendererWorkDispatcherMapping)
            {
                WorkDispatcher<ValueRenderers.ValueRendererWorkItem> dispatcher;
                
                if (rendererSettingsToValueRendererWorkDispatcherMapping.TryGetValue(key, out dispatcher))
                    return dispatcher;

                settings.Context.GetService<WorkManager>().CreateDispatcher(newWorkerFactory, settings, out dispatcher);
                dispatcher.MaxQueueSize = MaxQueueSize;

                // Hooks Changed only if the new dispatcher's factory caches results.
                this.AddWorkerModelChangedHandlerIfNeeded(dispatcher);

                rendererSettingsToValueRendererWorkDispatcherMapping[key] = dispatcher;
                return dispatcher;
            }
        }

        /// <summary>
        /// Same lookup-or-create pattern as the renderer method, but keyed on the
        /// VirtualColumnProducer found as an ancestor of the column's context.
        /// </summary>
        public WorkDispatcher<VirtualValueRequest> GetVirtualValueRequestDispatcher(VirtualColumn virtualColumn)
        {
            var producer = virtualColumn.Context.GetAncestor<VirtualColumnProducer>();

            WorkerFactory newWorkerFactory = producer.CreateWorkerFactory();
            string key = producer.DispatcherGuid.ToString("N") + newWorkerFactory.GroupId;

            lock (virtualColumnProducerToVirtualValueRequestDispatcherMapping)
            {
                WorkDispatcher<VirtualValueRequest> dispatcher;

                if (virtualColumnProducerToVirtualValueRequestDispatcherMapping.TryGetValue(key, out dispatcher))
                    return dispatcher;

                producer.Context.GetService<WorkManager>().CreateDispatcher(newWorkerFactory, producer, out dispatcher);
                
                this.AddWorkerModelChangedHandlerIfNeeded(dispatcher);
                
                // Queue size and handler are both set before the dispatcher is stored, so no other
                // caller can obtain it half configured.
                dispatcher.MaxQueueSize = MaxQueueSize;
                virtualColumnProducerToVirtualValueRequestDispatcherMapping[key] = dispatcher;
                return dispatcher;
            }
        }

        /// <summary>
        /// Works on a snapshot, so dispatchers added while the loop runs are not reset.
        /// </summary>
        public void ResetTransientErrorsTimeout()
        {
            foreach (var dispatcher in GetDispatchersThreadSafe())
            {
                dispatcher.ResetTransientErrorsTimeout();
            }
        }

        /// <summary>
        /// The locked test-and-set lets only one caller go on to dispose the dispatchers and the
        /// tracker, even if several call Dispose at once.
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
                return;

            bool unDisposed;
            lock (this.disposedLock)
            {
                unDisposed = !this.isDisposed;
                this.isDisposed = true;
            }

            if (!unDisposed)
                return;

            foreach (var dispatcher in GetDispatchersThreadSafe())
            {
                dispatcher.Dispose();
            }
            
            // Releases the tracker created in the constructor and clears the field through the ref
            // argument.
            DisposeTracker.DisposeAndClear(ref this.disposeTracker);
        }

        /// <summary>
        /// Copies the values of both maps into one immutable list, holding each dictionary's lock
        /// only while copying it, so the two locks are never held at the same time.
        /// </summary>
        ImmutableList<WorkDispatcher> GetDispatchersThreadSafe()
        {
            var dispatchers = new ImmutableListBuilder<WorkDispatcher>();
            lock (rendererSettingsToValueRendererWorkDispatcherMapping)
            {
                dispatchers.AddRange(rendererSettingsToValueRendererWorkDispatcherMapping.Values);
            }

            lock (virtualColumnProducerToVirtualValueRequestDispatcherMapping)
            {
                dispatchers.AddRange(virtualColumnProducerToVirtualValueRequestDispatcherMapping.Values);
            }
            return dispatchers.Build();
        }
        
        private void AddWorkerModelChangedHandlerIfNeeded<T>(WorkDispatcher<T> dispatcher) 
            where T:WorkItem
        {
            // Non-caching dispatchers get no handler and therefore never cause Changed to be
            // raised.
            if (dispatcher.GetWorkerFactory().CachingBehavior.IsCachingEnabled)
            {
                dispatcher.AddWorkerModelChangedHandler(new WorkerModelChangedHandler<T>((node, item) => this.RaiseChanged()));
            }
        }

        /// <summary>
        /// The delegate is copied to a local so a handler removed on another thread between the
        /// null check and the call cannot cause a NullReferenceException.
        /// </summary>
        private void RaiseChanged()
        {
            var handler = Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
