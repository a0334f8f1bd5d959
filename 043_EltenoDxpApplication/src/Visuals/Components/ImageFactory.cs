/*
 * Renders value images away from the UI thread for one renderer settings node and returns an
 * AsyncValueRendererResult at once, which is completed when a renderer work item finishes. The
 * constructor builds a WorkDispatcher for plain renderer settings, or for the inner renderer of
 * VirtualValueRendererSettings together with a VirtualValueProducer. CreateRendererResult then
 * either queues a renderer work item directly, or first asks the virtual column producer for a
 * computed value, whose request handler queues the renderer item. One callback built in
 * CreateResultAsynchronously completes the result, balances the BackgroundJobTrackerService job
 * count and raises ImageReady only for work that finished asynchronously. A signature of node ids
 * lets owners test whether the factory still fits changed settings.
 */
using System;
using System.Text;
using System.Threading;

using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Factory for creating images asynchronously with the support from work threads.
    /// </summary>
    class ImageFactory : IDisposable
    {
        /// <summary>
        /// Maximum queue size for tool tips etc.
        /// </summary>
        public const int WorkDispatcherMaxQueueSizeLabels = 10000;

        /// <summary>
        /// Maximum queue size for details on demand.
        /// </summary>
        public const int WorkDispatcherMaxQueueSizeDetails = 20;

        /// <summary>
        /// Concatenated DocumentNodeIds built by GenerateSignature in the constructor and compared
        /// by IsValidFor.
        /// </summary>
        private readonly string signature;
        /// <summary>
        /// Assigned only for virtual settings that have both an inner renderer and a column
        /// producer; otherwise it stays null, which Dispose and WaitAllCaution check for.
        /// </summary>
        private readonly VirtualValueProducer virtualValuesProducer;
        /// <summary>
        /// Handle to the virtual settings node; each VirtualAndRendererInput takes a snapshot from
        /// it, so a request works on a copy of the settings as they were when it was made.
        /// </summary>
        private readonly DocumentNodeHandle<VirtualValueRendererSettings> rendererSettigsHandle;
        /// <summary>
        /// True for any VirtualValueRendererSettings, even when the constructor returns early
        /// without creating a dispatcher.
        /// </summary>
        private readonly bool hasVirtualValueColumn;
        private readonly BackgroundJobTrackerService backgroundJobTrackerService;
        private DisposeTracker disposeTracker;
        /// <summary>
        /// Taken from the worker factory's caching behavior; when true, items are queued with
        /// AddFirst, otherwise they run through ExecuteSynchronously.
        /// </summary>
        private readonly bool isCachingEnabled;

        /// <summary>
        /// Null when no WorkManager service exists or the virtual settings are incomplete;
        /// CreateRendererResult then hands back results that this class never completes.
        /// </summary>
        private readonly WorkDispatcher<ValueRendererWorkItem> valueRendererWorkDispatcher;

        /// <summary>
        /// Gets raised when the image factory is ready to provide an image.
        /// This most likely means that a job has finished but it could also for other reasons.
        /// </summary>
        public event EventHandler<EventArgs> ImageReady;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageFactory"/> class.
        /// </summary>
        /// <param name="rendererSettings"></param>
        /// <param name="maxQueueSize"></param>
        public ImageFactory(ValueRendererSettings rendererSettings, int maxQueueSize)
        {
            Robustness.ValidateArgumentNotNull("rendererSettings", rendererSettings);
            disposeTracker = DisposeTrackerLog<ImageFactory>.CreateDisposeTracker();
            this.backgroundJobTrackerService = rendererSettings.Context.GetService<BackgroundJobTrackerService>();
            // The service is required because every dispatched job calls AddJob before it starts
            // and RemoveJob in the result callback.
            if(this.backgroundJobTrackerService == null)
            {
                throw ExceptionHelper.InvalidOperation("The BackgroundJobTrackerService must be registered.");
            }
            this.hasVirtualValueColumn = rendererSettings is VirtualValueRendererSettings;
            this.signature = GenerateSignature(rendererSettings);

            WorkManager workManager = rendererSettings.Context.GetService<WorkManager>();
            // Without a WorkManager the factory stays usable but inert: no dispatcher is created,
            // and every result comes back empty.
            if (workManager == null) return;

            if (hasVirtualValueColumn)
            {
                VirtualValueRendererSettings virtualValueRendererSettings = (VirtualValueRendererSettings) rendererSettings;
                ValueRendererSettings vvRenderer = virtualValueRendererSettings.ValueRenderer;
                // Incomplete virtual settings leave the factory without a dispatcher, like a
                // missing WorkManager does.
                if (vvRenderer == null) return;
                if (virtualValueRendererSettings.VirtualColumnProducer == null) return;

                // The dispatcher is built for the inner renderer, since the virtual settings only
                // supply the value that is rendered.
                this.CreateValueRendererWorkDispatcher(workManager, vvRenderer, maxQueueSize, out isCachingEnabled, out valueRendererWorkDispatcher);

                // Model changes on the producer's worker raise ImageReady through
                // VirtualValuesAccessorModelChangedHandler; maxQueueSize also bounds the producer.
                this.virtualValuesProducer = VirtualValueProducer.Create(VirtualValuesAccessorModelChangedHandler, virtualValueRendererSettings.VirtualColumnProducer, 1, maxQueueSize);
                rendererSettigsHandle = new DocumentNodeHandle<VirtualValueRendererSettings>(virtualValueRendererSettings);
            }
            else
            {
                // Passing the fields themselves as out arguments lets
                // CreateValueRendererWorkDispatcher read this.valueRendererWorkDispatcher right
                // after assigning it.
                this.CreateValueRendererWorkDispatcher(workManager, rendererSettings, maxQueueSize, out isCachingEnabled, out valueRendererWorkDispatcher);
            }
        }

        /// <summary>
        /// Decide if the supplied settings are valid for this factory.
        /// </summary>
        /// <param name="rendererSettings"></param>
        /// <returns></returns>
        public bool IsValidFor(ValueRendererSettings rendererSettings)
        {
            // The signature covers the node id and, for virtual settings, the producer and inner
            // renderer ids, so replacing either child makes the factory invalid even when the
            // settings node id is the same.
            string settingsSignature = GenerateSignature(rendererSettings);
            return Object.Equals(this.signature, settingsSignature);
        }

        /// <summary>
        /// Disposes the factory.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Create a renderer result, this method takes a lot of time and shouldn't be executed on the main Ui thread.
        /// Returned image will be empty but the value will get filled when possible.If called when not UI thread then ImageReady eventHandler will be triggered when image is available.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="properties"></param>
        /// <param name="dataValue"></param>
        /// <param name="formattedValue"></param>
        /// <param name="pixelRatio"></param>
        /// <returns>The rendererResult.</returns>
        public AsyncValueRendererResult CreateRendererResult(int width, int height, DataValueProperties properties, DataValue dataValue, string formattedValue, float pixelRatio)
        {
            object workItem;
            if (valueRendererWorkDispatcher == null)
            {
                // Nothing is queued, so this result is never completed and ImageReady is never
                // raised for it.
                return new AsyncValueRendererResult(width, height);
            }
            if (hasVirtualValueColumn)
            {
                // On this path properties and formattedValue are ignored; the renderer later gets
                // the properties and formatted text of the computed virtual value.
                workItem = new VirtualAndRendererInput(valueRendererWorkDispatcher, virtualValuesProducer, dataValue, rendererSettigsHandle);
            }
            else
            {
                // The caller's values are rendered as given, with no virtual column lookup.
                ValueRendererArgs args = new ValueRendererArgs(width, height, properties, dataValue, formattedValue, pixelRatio);
                workItem =  new ValueRendererWorkItem(args);
            }
            return this.CreateResultAsynchronously(workItem, width, height, pixelRatio);
        }

        /// <summary>
        /// Chains a virtual value request to a renderer work item, so the computed value is
        /// rendered once the producer delivers it.
        /// </summary>
        [DoNotUseOutsideAssembly]
        static class VirtualAndRendererHelper
        {
            public static void SetupRendererCallbackAndBeginGetVirtualValue(VirtualValueProducer virtualValueProducer, WorkDispatcher<ValueRendererWorkItem> renderDispatcher,
                Snapshot<DocumentNode> snapshot, DataValue dataValue, int width, int height, WorkItemHandler<ValueRendererWorkItem> returnItemCallback, bool isRendererCaching, float pixelRatio)
            {
                // The handler is built first and takes its own snapshot copy, which it disposes
                // when it runs, so it must not run more than once.
                var virtualValueRequestHandler = GetVirtualValueRequestHandler(renderDispatcher, width, height, returnItemCallback, snapshot, isRendererCaching,pixelRatio);

                Snapshot<DocumentNode> localSnapshot = null;
                // A local copy is read and disposed here so the caller's snapshot stays open for
                // the VirtualAndRendererInput that owns it.
                snapshot.Read(node => localSnapshot = Snapshot<DocumentNode>.CreateFromSnapshotNode(node));

                Robustness.Validate(localSnapshot != null, Localization.FormatInvariant("Failed to take snapshot"));
                using (localSnapshot)
                {
                     localSnapshot.Read(node =>
                     {
                         Robustness.Validate(node != null, Localization.FormatInvariant("Inconsistent (null) virtual value renderer settings"));
                         // The snapshot must hold the virtual settings node; any other type fails
                         // validation before the cast below.
                         Robustness.Validate(node is VirtualValueRendererSettings, Localization.FormatInvariant("Unexpected type of rendering settings."));
                         var virtualValueRendererSettings = (VirtualValueRendererSettings) node;

                         // With zero columns there is nothing to compute, so a null string value
                         // carrying the configuration message as its formatted text is queued
                         // instead.
                         if (virtualValueRendererSettings.VirtualColumnProducer.Columns.Count == 0)
                         {
                             var noValueRows = new DataValueProperties(string.Empty, DataType.String);
                             var noValueRowsDataValue = DataValue.CreateNullValue();
                             var rendererWorkItem = new ValueRendererWorkItem(new ValueRendererArgs(width, height, noValueRows, noValueRowsDataValue, Resources.ValueTransformationMustBeConfiguredToOneColumn, pixelRatio));
                             rendererWorkItem.PushResultHandler(returnItemCallback);
                             // The item is canceled before it is added, so when
                             // renderResultCallback gets it, it neither raises ImageReady nor
                             // completes the result, but it still removes the job and releases the
                             // input.
                             CancelBeforeEnqueuing(rendererWorkItem);
                             renderDispatcher.AddFirst(rendererWorkItem);

                         }
                         else
                         {
                             // Only the first column producer is asked, with a one-element array
                             // holding the input value; the result arrives later in
                             // virtualValueRequestHandler.
                             virtualValueRendererSettings.VirtualColumnProducer.First.BeginGetValue(new[] { dataValue }, virtualValueRequestHandler, virtualValueProducer);
                         }
                     });
                }
            }

            private static WorkItemHandler<VirtualValueRequest> GetVirtualValueRequestHandler(WorkDispatcher<ValueRendererWorkItem> renderDispatcher, int width, int height, WorkItemHandler<ValueRendererWorkItem> returnItemCallback, Snapshot<DocumentNode> snapshotToCopy, bool isRendererCaching, float pixelRatio)
            {
                Snapshot<DocumentNode> localSnapshot = null;
                snapshotToCopy.Read(node => localSnapshot = Snapshot<DocumentNode>.CreateFromSnapshotNode(node));
                // Captured so the non-caching branch can tell whether the request finished on the
                // thread that started it.
                Thread dispatchThread = Thread.CurrentThread;
                return virtualValueRequest =>
                           {
                               // The snapshot copy made above is disposed at the end of this
                               // invocation.
                               using (localSnapshot)
                               {
                                   var resultProperties = new DataValueProperties(virtualValueRequest.Properties);
                                   DataValue resultValue = virtualValueRequest.ResultValue;
                                   bool isVirtualValueRequestCanceled = virtualValueRequest.IsCanceled;
                                   // A canceled request gets empty text and skips formatting; its
                                   // renderer item is canceled too, so no image is produced.
                                   string resultFormattedValue = isVirtualValueRequestCanceled ? string.Empty : FormatResult(virtualValueRequest);
                                   var rendererWorkItem = new ValueRendererWorkItem(new ValueRendererArgs(width, height, resultProperties, resultValue, resultFormattedValue, pixelRatio));
                                   if (isVirtualValueRequestCanceled)
                                   {
                                       CancelBeforeEnqueuing(rendererWorkItem);
                                   }

                                   localSnapshot.Read(
                                       node =>
                                           {
                                               // With caching the item is queued at the front and
                                               // its result reaches returnItemCallback later
                                               // through the dispatcher.
                                               if (isRendererCaching)
                                               {
                                                   rendererWorkItem.PushResultHandler(returnItemCallback);
                                                   renderDispatcher.AddFirst(rendererWorkItem);
                                               }
                                               else
                                               {
                                                   // Tag true tells renderResultCallback that this run
                                                   // happened on the starting thread, so it sets
                                                   // completedSynchronouslyWithSuccess instead of
                                                   // raising ImageReady.
                                                   bool isSynchronousItem = Thread.CurrentThread == dispatchThread;
                                                   rendererWorkItem.Tag = isSynchronousItem;
                                                   renderDispatcher.ExecuteSynchronously(rendererWorkItem, returnItemCallback);
                                               }
                                           });
                                   // The request is returned only after its properties, value and
                                   // formatted text have been copied into the renderer item.
                                   virtualValueRequest.ReturnItem();
                               }
                           };
            }

            private static void CancelBeforeEnqueuing(ValueRendererWorkItem rendererWorkItem)
            {
                rendererWorkItem.Cancel();
            }

            /// <summary>
            /// Formats with the first column producer's formatter; when the request model has no
            /// producer, the formatter stays null and TableCell.Format receives null.
            /// </summary>
            private static string FormatResult(VirtualValueRequest request)
            {
                IDataFormatter formatter = null;
                request.ReadModel<VirtualColumnProducer>(virtualColumnProducer =>
                                      {
                                          if (virtualColumnProducer != null)
                                          {
                                              formatter = virtualColumnProducer.First.Properties.Formatter;
                                          }
                                      });
                return TableCell.Format(request.ResultValue, formatter);
            }
        }

        /// <summary>
        /// Carries one virtual request from CreateRendererResult to CreateResultAsynchronously and
        /// owns a snapshot of the settings, which Dispose releases.
        /// </summary>
        [DoNotUseOutsideAssembly]
        class VirtualAndRendererInput : IDisposable
        {
            private readonly VirtualValueProducer virtualValueProducer;
            private readonly WorkDispatcher<ValueRendererWorkItem> valueRendererDispatcher;
            private readonly DataValue dataValue;
            private Snapshot<DocumentNode> snapshot;

            public VirtualAndRendererInput(WorkDispatcher<ValueRendererWorkItem> renderDispatcher,
                                           VirtualValueProducer virtualValueProducer, DataValue dataValue, DocumentNodeHandle<VirtualValueRendererSettings> rendererNodeHandle)
            {
                this.valueRendererDispatcher = renderDispatcher;
                this.virtualValueProducer = virtualValueProducer;
                this.dataValue = dataValue;

                // rendererNodeHandle.Node is sometimes a live node and sometimes a snapshot.
                var handleNode = rendererNodeHandle.Node;
                // A snapshot node is copied; otherwise a new snapshot is taken from the live node.
                if (handleNode != null && IsSnapshot(handleNode))
                {
                    snapshot = Snapshot<DocumentNode>.CreateFromSnapshotNode(handleNode);
                }
                else
                {
                    var liveNode = rendererNodeHandle.LiveNode;
                    // A null handle node also ends up here and fails, because the live node can't
                    // equal null.
                    Robustness.Validate(liveNode != null && liveNode.Equals(handleNode), Localization.FormatInvariant("Attempt to post a documentnode in an invalid state."));
                    snapshot = Snapshot<DocumentNode>.Create(liveNode);
                }
            }

            public DataValue DataValue
            {
                get { return dataValue; }
            }

            public VirtualValueProducer VirtualValueProducer
            {
                get { return virtualValueProducer; }
            }

            public WorkDispatcher<ValueRendererWorkItem> RenderDispatcher
            {
                get { return valueRendererDispatcher; }
            }

            public Snapshot<DocumentNode> Snapshot
            {
                get { return snapshot; }
            }

            public void Dispose()
            {
                // Setting snapshot to null makes a second Dispose do nothing.
                if (snapshot != null)
                {
                    snapshot.Dispose();
                    snapshot = null;
                }
                GC.SuppressFinalize(this);
            }

            private static bool IsSnapshot(DocumentNode node)
            {
                return node.NodeInternals.NodeState.IsSnapshot;
            }
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The model-changed handler is removed before the dispatcher is disposed, so it no
                // longer raises ImageReady for this factory.
                DisposeTracker.DisposeAndClear(ref disposeTracker);
                if (this.valueRendererWorkDispatcher != null)
                {
                    this.valueRendererWorkDispatcher.RemoveWorkerModelChangedHandler(ValueRendererWorkDispatcherModelChangeHandler);
                    this.valueRendererWorkDispatcher.Dispose();
                }
                if (this.virtualValuesProducer != null)
                {
                    this.virtualValuesProducer.Dispose();
                }
            }
        }

        /// <summary>
        /// Any model change on the virtual value worker is reported as a possible new image.
        /// </summary>
        void VirtualValuesAccessorModelChangedHandler(WorkDispatcher<VirtualValueRequest> workdispatcher, DocumentNode workermodel)
        {
            FireImageReady();
        }

        /// <summary>
        /// Same for the renderer worker; both go through FireImageReady.
        /// </summary>
        void ValueRendererWorkDispatcherModelChangeHandler(WorkDispatcher<ValueRendererWorkItem> workDispatcher, DocumentNode workerModel)
        {
            FireImageReady();
        }

        /// <summary>
        /// Returns a result of the given size straight away and sets up one callback that completes
        /// it, for either kind of work item.
        /// </summary>
        AsyncValueRendererResult CreateResultAsynchronously(object workItem, int width, int height, float pixelRatio)
        {
            AsyncValueRendererResult result = new AsyncValueRendererResult(width, height);
            // Used by the callback to tell whether the work finished on the caller's thread.
            Thread dispatchingThread = Thread.CurrentThread;
            // Written by the callback and read after dispatch; it stays true only when the
            // callback ran on the caller's thread or for an item tagged true.
            bool completedSynchronouslyWithSuccess = false;

            var virtualAndRendererInput = workItem as VirtualAndRendererInput;
            WorkItemHandler<ValueRendererWorkItem> renderResultCallback = delegate(ValueRendererWorkItem item)
                                                                          {
                                                                              if (item.IsCanceled == false)
                                                                              {
                                                                                  // Asynchronous completion raises ImageReady so
                                                                                  // owners fetch the image again; synchronous
                                                                                  // completion only sets the flag, because the caller
                                                                                  // already gets the completed result.
                                                                                  if (((item.Tag == null || (bool) item.Tag == false)) && dispatchingThread.Equals(Thread.CurrentThread) == false)
                                                                                  {
                                                                                      FireImageReady();
                                                                                  }
                                                                                  else
                                                                                  {
                                                                                      completedSynchronouslyWithSuccess = true;
                                                                                  }
                                                                              }

                                                                              // A canceled item or one without an immutable result
                                                                              // leaves the result incomplete.
                                                                              if (item.IsCanceled == false && item.HasImmutableResult)
                                                                              {
                                                                                  result.Complete((ValueRendererResult)item.ImmutableResult);
                                                                              }

                                                                              // Every callback removes the job that AddJob
                                                                              // registered before dispatch, canceled or not.
                                                                              this.backgroundJobTrackerService.RemoveJob();

                                                                              item.ReturnItem();
                                                                              // After synchronous success the input is still in
                                                                              // use by the dispatching code, which disposes it
                                                                              // after setup returns.
                                                                              if (virtualAndRendererInput != null && completedSynchronouslyWithSuccess == false)
                                                                              {
                                                                                  virtualAndRendererInput.Dispose();
                                                                              }

                                                                          };
            if (hasVirtualValueColumn)
            {
                if (virtualAndRendererInput != null)
                {
                    this.backgroundJobTrackerService.AddJob();
                    VirtualAndRendererHelper.SetupRendererCallbackAndBeginGetVirtualValue(virtualAndRendererInput.VirtualValueProducer, virtualAndRendererInput.RenderDispatcher,
                                                                                                   virtualAndRendererInput.Snapshot, virtualAndRendererInput.DataValue, width, height, renderResultCallback, isCachingEnabled, pixelRatio);
                    // The callback skipped disposal for this case, so it happens here once setup
                    // has returned.
                    if (completedSynchronouslyWithSuccess)
                    {
                        virtualAndRendererInput.Dispose();
                    }
                }
            }
            else
            {
                var valueRendererWorkItem = workItem as ValueRendererWorkItem;
                if (valueRendererWorkItem != null)
                {
                    var rendererWorkItem = valueRendererWorkItem;
                    // Args must be present before the job is counted and dispatched.
                    Robustness.Validate(rendererWorkItem.ValueRendererArgs != null, "Inconsistent value renderer args.");
                    this.backgroundJobTrackerService.AddJob();
                    if (isCachingEnabled)
                    {
                        rendererWorkItem.PushResultHandler(renderResultCallback);
                        valueRendererWorkDispatcher.AddFirst(rendererWorkItem);
                    }
                    else
                    {
                        // Tag true marks the run as synchronous, so success sets
                        // completedSynchronouslyWithSuccess and no ImageReady is raised.
                        rendererWorkItem.Tag = true;
                        valueRendererWorkDispatcher.ExecuteSynchronously(rendererWorkItem, renderResultCallback);
                    }
                }
            }
            return result;
        }

        void FireImageReady()
        {
            // Copying the delegate first means a subscriber that leaves after the null check can't
            // cause a null call.
            var handler = ImageReady;
            if (handler != null)
                handler(this, new EventArgs());
        }

        /// <summary>
        /// For plain settings with id A the signature is A's text; for virtual settings A with
        /// producer B and renderer C it is A, B and C joined with no separator.
        /// </summary>
        static string GenerateSignature(ValueRendererSettings settings)
        {
            var sb = new StringBuilder();

            sb.Append(settings.DocumentNodeId);

            var virtualSettings = settings as VirtualValueRendererSettings;
            if (virtualSettings != null)
            {
                if (virtualSettings.VirtualColumnProducer != null)
                {
                    sb.Append(virtualSettings.VirtualColumnProducer.DocumentNodeId);
                }
                if (virtualSettings.ValueRenderer != null)
                {
                    sb.Append(virtualSettings.ValueRenderer.DocumentNodeId);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Wait for all background tasks to complete, only intended to use in test environment.
        /// </summary>
        public void WaitAllCaution()
        {
            // The producer is awaited first because its request handler can still add items to the
            // renderer dispatcher.
            if (this.virtualValuesProducer != null)
            {
                this.virtualValuesProducer.WaitAll();
            }
            if(this.valueRendererWorkDispatcher != null)
            {
                this.valueRendererWorkDispatcher.WaitAll();
            }
        }

        void CreateValueRendererWorkDispatcher(WorkManager workManager, ValueRendererSettings valueRendererSettings, int maxQueueSize, out bool isCachingEnabled, out WorkDispatcher<ValueRendererWorkItem> valueRendererWorkDispatcher)
        {
            ValueRendererWorkerFactory vrFactory = new ValueRendererWorkerFactory(valueRendererSettings);
            isCachingEnabled = vrFactory.CachingBehavior.IsCachingEnabled;
            workManager.CreateDispatcher(vrFactory, valueRendererSettings,out valueRendererWorkDispatcher);
            // This reads the field that was just assigned through the out parameter, which the
            // constructor binds to this field.
            if (this.valueRendererWorkDispatcher == null)
            {
                throw ExceptionHelper.InvalidOperation("The WorkDispatcher is not initialized.");
            }
            // The queue limit and the model-changed handler are set only after creation succeeds;
            // Dispose removes the handler again.
            this.valueRendererWorkDispatcher.MaxQueueSize = maxQueueSize;
            this.valueRendererWorkDispatcher.AddWorkerModelChangedHandler(ValueRendererWorkDispatcherModelChangeHandler);
        }
    }
}
