/*
 * Builds and runs the units of work for a parallel data-table load, where each LoadableEntity
 * covers one producer in a table's producer tree, one column computed outside that tree, or one
 * per-table finalization step. Static factories walk the producer tree with a visitor. They create
 * child entities before their parents, add every entity to a shared list, and map each producer or
 * column to the entity that produces it. InitDependencies turns those mappings into each entity's
 * Inputs. Within an entity, GetPromptRequests records settings and may switch to stored data,
 * StartExecuting computes results into fields (often on a background task) and reports through
 * onFinished, ApplyResult hands those results to the producer or table, and Dispose releases
 * whatever was not handed over. TreeFinalizer reconciles the table's columns and builds the
 * primary key mapping, which tags entities and TableFinalizer later use to remap rows and publish
 * a replace-data event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Columns;

namespace Elteno.Dxp.Data.AsyncImport
{
    /// <summary>
    /// Base of every load work item. Each entity names the document components it reads, and
    /// InitDependencies resolves them into Inputs. Entities whose IsDependentOnTreeFinalizer is
    /// true also get their table's TreeFinalizer as an input, which places them after the producer
    /// tree and the column reconciliation.
    /// </summary>
    [DoNotUseOutsideAssembly]
    abstract class LoadableEntity : IDisposable
    {
        /// <summary>
        /// A fresh random identifier created once per instance and fixed for the entity's lifetime,
        /// so two entities always carry distinct values.
        /// </summary>
        internal Guid CollisionGuid { get; } = Guid.NewGuid();
        /// <summary>
        /// Null until InitDependencies runs, so Inputs also returns null before that call.
        /// </summary>
        private ImmutableList<LoadableEntity> inputs;
        protected LoadableEntity()
        {
            this.inputs = null;
        }
        /// <summary>
        /// Number of loading views chained inside one entity. The base value 1 stands for a single
        /// step, and CacheableSourceLoadableEntity adds one for each transformation in its chain.
        /// </summary>
        public virtual int InternalPathLength
        {
            get { return 1; }
        }
        /// <summary>
        /// Requests that in-flight work stop. Several entities that run entirely on the application
        /// thread throw here instead of cancelling.
        /// </summary>
        public abstract void Cancel();
        /// <summary>
        /// Called on the application thread. Each override reports completion through onFinished,
        /// with null on success or the exception on failure. It does so either directly before
        /// returning or by passing onFinished to StartBackgroundTaskFromApplicationThread.
        /// </summary>
        public abstract void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken);
        /// <summary>
        /// When true, InitDependencies adds the table's tree finalizer to Inputs. Column-level
        /// entities and TableFinalizer return true, and tree entities and the tree finalizer itself
        /// return false.
        /// </summary>
        protected abstract bool IsDependentOnTreeFinalizer { get; }
        /// <summary>
        /// Components this entity reads. InitDependencies maps each one to its entity, or walks
        /// that component's hard dependencies when it has no entity of its own.
        /// </summary>
        protected abstract IEnumerable<IDependentComponent> GetInputDependentComponents();
        /// <summary>
        /// Publishes the results that StartExecuting left in fields into the producer, column or
        /// table. It runs after the entity's StartExecuting has completed.
        /// </summary>
        public abstract void ApplyResult(DataManager dataManager);
        public abstract void ForceColumnsRuntimeProperty();
        public abstract void Dispose();
        
        /// <summary>
        /// Overrides are iterators, so their bodies only run as the caller enumerates. Some
        /// overrides record settings or switch to stored data while iterating, so a caller that
        /// stops early skips those steps.
        /// </summary>
        public abstract IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings);
        public abstract void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot);
        public abstract void ExplicitlySetCanceled();

        /// <summary>
        /// Holds the primary key mapping of one table across its entities. TreeFinalizer calls Init
        /// after it has reconciled the columns, and tags entities and TableFinalizer read Mapping
        /// afterwards. Mapping stays null until Init has run.
        /// </summary>
        internal sealed class PrimaryKeyConstructor
        {
            /// <summary>
            /// Key columns the table had before this load. Init compares them against the reloaded
            /// table.
            /// </summary>
            private readonly IList<CxxDataColumn> previousPrimaryKey;
            private PrimaryKeyColumnsMapping mapping;

            public PrimaryKeyConstructor(IList<CxxDataColumn> previousPrimaryKey)
            {
                this.previousPrimaryKey = previousPrimaryKey;
                this.mapping = null;
            }

            public PrimaryKeyColumnsMapping Mapping { get { return this.mapping; } }

            /// <summary>
            /// Builds the mapping from the previous key columns to the table as it now stands. It
            /// must run after the columns have been renamed and reordered, otherwise the mapping
            /// would describe the old layout.
            /// </summary>
            public void Init(DataTable table)
            {
                this.mapping = PrimaryKeyColumnsMapping.Create(table, this.previousPrimaryKey);
            }
        }
        
        /// <summary>
        /// Entity for one producer in the table's producer tree. IsDependentOnTreeFinalizer is
        /// false because the tree finalizer waits for these entities, not the other way round.
        /// Composite entities read their child entities' output through GetResult.
        /// </summary>
        internal abstract class TreeProducerLoadableEntity : LoadableEntity
        {
            /// <summary>
            /// The producer this entity loads, kept for the shared helpers below. Derived classes
            /// keep their own typed copy because this field is private.
            /// </summary>
            private readonly DataColumnProducer producer;

            protected TreeProducerLoadableEntity(DataColumnProducer producer)
            {
                this.producer = producer;
            }

            protected override bool IsDependentOnTreeFinalizer
            {
                get { return false; }
            }

            /// <summary>
            /// Records in loadInfo that this producer has new data, keyed by its document node id,
            /// and then replaces the producer's data with empty data.
            /// </summary>
            public void AssignEmptyData(AsyncLoadInfo loadInfo)
            {
                loadInfo.SetTreeProducerHasNewData(this.producer.DocumentNodeId);
                this.producer.AssignEmptyData();
            }

            /// <summary>
            /// Returns the producer's current view. Composite entities call this from
            /// StartExecuting to seed their ExistingViewLoadingView inputs, so they read whatever
            /// the child entity has applied by then.
            /// </summary>
            public CxxViewResult GetResult()
            {
                return this.producer.GetViewResult();
            }

            /// <summary>
            /// Sealed here so every tree entity forwards to its producer. Non-tree entities use
            /// their own sealed path in NonTreeColumnLoadableEntity instead.
            /// </summary>
            public sealed override void ForceColumnsRuntimeProperty()
            {
                this.producer.ForceColumnsRuntimeProperty();
            }

            /// <summary>
            /// Lets each transformation in the view's chain, as reported by GetTransformations,
            /// write its properties into the snapshot.
            /// </summary>
            protected static void UpdateDataPropertyRegistrySnapshotForTransformations(LoadingView loadingView, DataPropertyRegistrySnapshot snapshot)
            {
                foreach (var ti in loadingView.GetTransformations())
                {
                    ti.UpdateDataPropertyRegistrySnapshot(snapshot);
                }
            }
        }

        /// <summary>
        /// Shared logic for producers that import from a source through a loading view plus
        /// optional transformations, with the option of keeping the producer's stored data. The
        /// constructor chains the views, GetPromptRequests decides whether stored data is reused,
        /// StartExecuting runs the import on a background task, and ApplyResult either checks that
        /// stored data exists or passes the new view to SetNewData.
        /// </summary>
        private abstract class CacheableSourceLoadableEntity<TLoadingView> : TreeProducerLoadableEntity where TLoadingView : BackgroundImportLoadingView
        {
            /// <summary>
            /// Owns the source view and every transformation view built in the constructor, and
            /// releases them together in Dispose.
            /// </summary>
            private readonly DisposableCollection disposables;
            private readonly DataColumnProducer producer;
            /// <summary>
            /// Wraps the parent progress. Execute drives the chain's load on the background task,
            /// and Cancel or ExplicitlySetCanceled stop it.
            /// </summary>
            private readonly SequentialProgressHandler progressHandler;
            /// <summary>
            /// Head of the chain. It is started manually in StartLoading and is the only view whose
            /// data loading Cancel stops directly.
            /// </summary>
            private readonly TLoadingView sourceLoadingView;
            /// <summary>
            /// Last view of the chain. Its result becomes the producer's data, and it is also the
            /// view whose transformations update the property registry.
            /// </summary>
            private readonly LoadingView finalView;
            /// <summary>
            /// Request for every row (ulong.MaxValue) made on the final view in the constructor.
            /// Its Result is read on the background task after progressHandler.Execute has driven
            /// the load.
            /// </summary>
            private readonly AsyncTree.AsyncResult<CxxViewResult> viewResult;
            /// <summary>
            /// Number of views in the chain, so 1 plus the number of transformations.
            /// </summary>
            private readonly int internalPathLength;

            /// <summary>
            /// When true, the producer keeps its stored data: no inputs, no prompts and no load. It
            /// is volatile because the background task's catch block may set it, and the
            /// application thread later reads it in ApplyResult.
            /// </summary>
            private volatile bool useOldData;
            /// <summary>
            /// Written on the background task and consumed by ApplyResult. It stays null when
            /// stored data is used.
            /// </summary>
            private CxxViewResult result;
            /// <summary>
            /// Captured from the load settings in GetPromptRequests because ApplyResult receives no
            /// settings but may need to mark the document dirty.
            /// </summary>
            private IDocumentManager documentManager;
            /// <summary>
            /// Set by the background task when a load succeeded in a case where stored cached data
            /// could have been kept. ApplyResult then marks the document dirty.
            /// </summary>
            private volatile bool setDirty;
            /// <summary>
            /// CanTryLoad from the load settings. StartExecuting uses it to decide whether a failed
            /// load may fall back to stored data.
            /// </summary>
            private bool canTryLoad;
            /// <summary>
            /// Set when a producer-key override forces stored data on a producer that is not
            /// Embedded. StartExecuting then still records the producer as having new data.
            /// </summary>
            private volatile bool usesDataFromScheduledUpdatesCache;

            /// <summary>
            /// Applies an override key taken from the load settings to the producer.
            /// </summary>
            protected abstract void SetProducerKey(string producerKey);
            /// <summary>
            /// Starts the manual-start source view. It is called on the application thread just
            /// before the background task drives the chain.
            /// </summary>
            protected abstract void StartLoading(TLoadingView loadingView, Snapshot<DataManager> dataManagerSnapshot, LoadableEntityBusyToken busyToken);
            /// <summary>
            /// Turns the loaded result and the final view into a ready result and stores it in the
            /// producer.
            /// </summary>
            protected abstract void SetNewData(DataManager dataManager, CxxViewResult result, LoadingView finalView);

            /// <summary>
            /// Builds the view chain source, then transformation 1, up to transformation N. Every
            /// view is registered for disposal and counted in internalPathLength. For example, two
            /// transformations give three views and an InternalPathLength of 3.
            /// </summary>
            protected CacheableSourceLoadableEntity(DataColumnProducer producer, MonitorableProgress parentProgress, TLoadingView sourceLoadingView, IEnumerable<DataTransformation> transformations)
                : base(producer)
            {
                this.producer = producer;
                this.disposables = new DisposableCollection();
                this.progressHandler = new SequentialProgressHandler(parentProgress);
                this.sourceLoadingView = sourceLoadingView;
                this.finalView = this.sourceLoadingView;
                this.disposables.Add(this.finalView);
                // One import context shared by every transformation view of this producer.
                var transactionContext = new SnapshotSafeImportContext(producer);
                this.internalPathLength = 1;
                foreach (var transformation in transformations)
                {
                    // Each transformation wraps the view built so far, so transformations apply in
                    // the order the data flow lists them.
                    this.finalView = transformation.CreateLoadingView(this.finalView, transactionContext);
                    this.disposables.Add(this.finalView);
                    ++this.internalPathLength;
                }

                // The request is made while the source view is not yet started. StartLoading
                // starts that view later, just before the background task reads the result.
                this.viewResult = this.finalView.GetAtLeastFirstNRowsView(this.progressHandler, ulong.MaxValue, LoadingViewRequestOptions.None);
                // Embedded producers keep the data stored with the document from the start. They
                // therefore report no inputs and no prompts, and do no loading.
                this.useOldData = producer.CachingBehavior == DataCachingBehavior.Embedded;
            }

            /// <summary>
            /// Stops both the progress that drives the chain and the source view's own data
            /// loading.
            /// </summary>
            public sealed override void Cancel()
            {
                this.progressHandler.Cancel();
                this.sourceLoadingView.CancelDataLoading();
            }

            /// <summary>
            /// Walks the transformations reachable from the final view, so the source view itself
            /// adds nothing here.
            /// </summary>
            public sealed override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
                UpdateDataPropertyRegistrySnapshotForTransformations(this.finalView, snapshot);
            }

            public sealed override int InternalPathLength
            {
                get
                {
                    return internalPathLength;
                }
            }

            /// <summary>
            /// One-way switch. Nothing in this class sets useOldData back to false.
            /// </summary>
            protected void SetUseOldData()
            {
                useOldData = true;
            }

            /// <summary>
            /// Yields nothing when stored data is reused, so the entity does not wait on inputs it
            /// will not read. Because this is an iterator, useOldData is read only when enumeration
            /// starts.
            /// </summary>
            protected sealed override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                if (this.useOldData)
                {
                    yield break;
                }

                foreach (var d in this.GetInputDependentComponentsCore())
                {
                    yield return d;
                }
            }

            /// <summary>
            /// Hook for derived sources that read other document components, such as another data
            /// table. The default has none.
            /// </summary>
            protected virtual IEnumerable<IDependentComponent> GetInputDependentComponentsCore()
            {
                yield break;
            }

            /// <summary>
            /// Records the document manager and CanTryLoad for later steps, then looks for a
            /// producer-key override keyed by the producer's document node id as a string. An
            /// override forces stored data. For producers that are not Embedded, it also sets
            /// usesDataFromScheduledUpdatesCache so that new data is still recorded.
            /// </summary>
            public sealed override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                this.documentManager = loadSettings.DocumentManager;
                this.canTryLoad = loadSettings.CanTryLoad;
                string producerKey;
                if (loadSettings.ProducerDocumentNodeIdToProducerKeyOverride.TryGetValue(this.producer.DocumentNodeId.ToString(), out producerKey))
                {
                    this.SetProducerKey(producerKey);
                    this.SetUseOldData();
                    // In case the producer key override is set, we unconditionally ask to use producerKey embedded data.
                    if (this.producer.CachingBehavior != DataCachingBehavior.Embedded)
                    {
                        this.usesDataFromScheduledUpdatesCache = true;
                    }
                }

                // Embedded producers also stop here, because the constructor already set
                // useOldData for them.
                if (this.useOldData)
                {
                    yield break;
                }

                // A failed load may fall back to stored data only when loading is optional, the
                // producer is Cached, and it already holds data. For example, a Cached producer
                // with no stored data gets false here, so any error while loading propagates.
                var keepOldDataOnError = loadSettings.CanTryLoad
                    && this.producer.CachingBehavior == DataCachingBehavior.Cached
                    && this.producer.HasData;

                // Derived prompts are yielded lazily, so an override in GetPromptRequestsCore can
                // still switch to stored data during enumeration.
                foreach (var request in this.GetPromptRequestsCore(loadSettings, keepOldDataOnError))
                {
                    yield return request;
                }
            }

            /// <summary>
            /// Hook for source-specific prompts. keepOldDataOnError tells the override whether
            /// falling back to stored data is allowed.
            /// </summary>
            protected virtual IEnumerable<PromptRequest> GetPromptRequestsCore(DataLoadSettings loadSettings, bool keepOldDataOnError)
            {
                yield break;
            }

            public sealed override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Must run on the application thread because StartLoading and the background-task
                // helper both require it.
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();

                var producerId = this.producer.DocumentNodeId;
                // Stored-data path: completes synchronously and reports success without starting
                // any view.
                if (this.useOldData)
                {
                    // Overridden producers that are not Embedded are still recorded in loadInfo as
                    // having new data, even though nothing loads.
                    if (this.usesDataFromScheduledUpdatesCache)
                    {
                        loadInfo.SetTreeProducerHasNewData(producerId);
                    }
                    // Marks the progress finished because Execute will never run for it on this
                    // path.
                    this.progressHandler.ExplicitlySetFinished();
                    onFinished(null);
                    return;
                }

                // The same three conditions as keepOldDataOnError, using the CanTryLoad value
                // captured in GetPromptRequests.
                var tryLoad = this.canTryLoad
                    && this.producer.CachingBehavior == DataCachingBehavior.Cached
                    && this.producer.HasData;

                // Starts the source view on the application thread before the background task
                // drives the chain.
                this.StartLoading(this.sourceLoadingView, dataManagerSnapshot, busyToken);

                StartBackgroundTaskFromApplicationThread(
                    () =>
                    {
                        try
                        {
                            // Drives the whole chain. Only if it and the result read both succeed
                            // does the entity record new data and store the result.
                            this.progressHandler.Execute();

                            this.result = this.viewResult.Result;
                            loadInfo.SetTreeProducerHasNewData(producerId);
                            // True only when a Cached producer with stored data has just been
                            // replaced, which is exactly when ApplyResult marks the document
                            // dirty.
                            this.setDirty = tryLoad;
                        }
                        catch
                        {
                            // Errors are rethrown, and so reach onFinished, unless stored data may
                            // be kept. In that case the entity switches to stored data, completes
                            // successfully, and ApplyResult confirms that data exists.
                            if (!tryLoad)
                            {
                                throw;
                            }
                            this.useOldData = true;
                        }
                    },
                    applicationThreadSettings,
                    onFinished);
            }

            /// <summary>
            /// Runs on the stored-data path or with the result the background task left behind.
            /// </summary>
            public sealed override void ApplyResult(DataManager dataManager)
            {
                if (this.useOldData)
                {
                    // A producer with no stored data cannot be kept as it is, so the load fails
                    // with an ImportException naming its document node id.
                    if (!this.producer.HasData)
                    {
                        throw new ImportException(Localization.FormatInvariant("Expected producer with document node id '{0}' to have stored data available", this.producer.DocumentNodeId));
                    }
                    return;
                }

                // Passes the result read on the background task together with the last view of the
                // chain.
                this.SetNewData(dataManager, this.result, this.finalView);
                if(this.setDirty)
                {
                    // Uses the document manager captured in GetPromptRequests, so that method must
                    // have been enumerated before this point.
                    this.documentManager.SetDirty();
                }
            }

            public sealed override void ExplicitlySetCanceled()
            {
                // Marks the progress as canceled without touching the source view.
                this.progressHandler.ExplicitlySetCanceled();
            }

            /// <summary>
            /// Disposes the source view and every transformation view. The result passed to
            /// SetNewData is not disposed by this entity.
            /// </summary>
            public override void Dispose()
            {
                this.disposables.Dispose();
            }
        }

        /// <summary>
        /// Imports from another data table of the document. Its inputs are that table's columns and
        /// producer, so InitDependencies places those tables' entities in its Inputs.
        /// </summary>
        private sealed class DataTableDataSourceLoadableEntity : CacheableSourceLoadableEntity<DataTableDataSourceLoadingView>
        {
            private readonly DataTableDataSourceColumnProducer producer;
            private readonly DataTableDataSource dataSource;

            private DataTableDataSourceLoadableEntity(DataTableDataSourceColumnProducer producer, DataTableDataSource dataSource, MonitorableProgress parentProgress, DataTableDataSourceLoadingView sourceLoadingView, IEnumerable<DataTransformation> transformations)
                : base(producer, parentProgress, sourceLoadingView, transformations)
            {
                this.producer = producer;
                this.dataSource = dataSource;
            }

            /// <summary>
            /// Must run on the application thread. It reads the thread's settings, and it uses the
            /// source node's display name as the view's image name.
            /// </summary>
            internal static DataTableDataSourceLoadableEntity Create(DataTableDataSourceColumnProducer producer, MonitorableProgress parentProgress, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService)
            {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();

                var applicationThreadSettings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;

                var dataFlow = producer.DataFlow;

                // The cast throws if the producer's data flow holds a different data source type.
                var dataTableDataSource = (DataTableDataSource)dataFlow.DataSource;
                var imageName = dataTableDataSource.GetDataOverviewDataSourceNode().DisplayName;
                var sourceLoadingView = DataTableDataSourceLoadingView.CreateWithManualStart(session, globalMethodRegistry, trackerService, imageName, applicationThreadSettings);

                return new DataTableDataSourceLoadableEntity(producer, dataTableDataSource, parentProgress, sourceLoadingView, dataFlow.ImmutableTransformations);
            }

            protected override void StartLoading(DataTableDataSourceLoadingView loadingView, Snapshot<DataManager> dataManagerSnapshot, LoadableEntityBusyToken busyToken)
            {
                // Starts the view on the producer's source table with its own clone of the
                // snapshot rather than the caller's instance.
                loadingView.Start(this.dataSource, this.producer.SourceTable, dataManagerSnapshot.Clone());
            }

            /// <summary>
            /// Yields the source table's columns, skipping hierarchy columns unless the data source
            /// includes hierarchies, and then the table's producer. For example, a table with
            /// columns A, B and hierarchy column H, with IncludeHierarchies false, yields A, B and
            /// the producer.
            /// </summary>
            protected override IEnumerable<IDependentComponent> GetInputDependentComponentsCore()
            {
                var table = this.producer.SourceTable;
                bool includeHierarchies = this.producer.DataSource.IncludeHierarchies;
                foreach (var c in table.Columns)
                {
                    if(includeHierarchies || !c.IsHierarchyColumn)
                        yield return c;
                }

                yield return table.Producer;
            }

            /// <summary>
            /// The ready result is created from the data flow's data source. The same call outputs
            /// the producer key that is stored with the new data.
            /// </summary>
            protected override void SetNewData(DataManager dataManager, CxxViewResult result, LoadingView finalView)
            {
                DataSource dataSource = this.producer.DataFlow.DataSource;
                ProducerReadyResult producerReadyResult;
                string producerKey;
                producerReadyResult = ProducerReadyResult.CreateForDataSourceWithRegisteredProperties(dataSource, result, finalView, dataManager, out producerKey);
                this.producer.SetNewData(producerReadyResult, dataSource, producerKey);
            }

            protected override void SetProducerKey(string producerKey)
            {
                this.producer.SetProducerKey(producerKey);
            }
        }
        
        /// <summary>
        /// Entity for on-demand producers. Loading does nothing here beyond collecting the
        /// data-connection prompts of the owning table.
        /// </summary>
        private sealed class DataOnDemandColumnProducerLoadableEntity : TreeProducerLoadableEntity
        {
            private readonly DataOnDemandColumnProducer producer;
            private readonly int internalPathLength;

            /// <summary>
            /// Must be built on the application thread, as the check below enforces.
            /// </summary>
            public DataOnDemandColumnProducerLoadableEntity(DataOnDemandColumnProducer producer)
                : base(producer)
            {
                // We create the data base loadable entities on the application thread
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();                
                this.producer = producer;
                this.internalPathLength = 1;
            }

            public override int InternalPathLength
            {
                get { return this.internalPathLength; }
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void Cancel()
            {
            }

            /// <summary>
            /// Completes at once without recording new data for the producer in loadInfo.
            /// </summary>
            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                onFinished(null);
            }

            /// <summary>
            /// Prompts are collected for the owning table's name and id, found by walking up the
            /// producer's context to its DataTable.
            /// </summary>
            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                var dataTable = this.producer.Context.GetAncestor<DataTable>();
                foreach (var request in this.producer.GetAllDataConnectionPromptRequests(dataTable.Name, dataTable.Id, loadSettings))
                {
                    yield return request;
                }
            }

            public override void ApplyResult(DataManager dataManager)
            {
            }

            public override void ExplicitlySetCanceled()
            {
            }
            
            public override void Dispose()
            {
            }

            /// <summary>
            /// No inputs, so InitDependencies gives this entity an empty Inputs list.
            /// </summary>
            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield break;
            }
        }
        
        /// <summary>
        /// Imports through a data source loading view created from the producer's data flow.
        /// </summary>
        private sealed class SourceColumnProducerLoadableEntity : CacheableSourceLoadableEntity<DataSourceLoadingView>
        {
            private readonly SourceColumnProducer producer;

            private DataSource configuredDataSource;
            private ImmutableList<Guid> informationLinkDataSourceIds;
            private bool loadEmptySourceData;

            /// <summary>
            /// Starts with an empty list of information link data source ids, so InitLimitations
            /// registers nothing until ids are present.
            /// </summary>
            private SourceColumnProducerLoadableEntity(SourceColumnProducer producer, MonitorableProgress parentProgress, DataSourceLoadingView sourceLoadingView, IEnumerable<DataTransformation> transformations)
                : base(producer, parentProgress, sourceLoadingView, transformations)
            {
                this.producer = producer;
                this.informationLinkDataSourceIds = ImmutableList<Guid>.Empty;
            }

            /// <summary>
            /// Must run on the application thread, which supplies the thread settings for the view.
            /// </summary>
            internal static SourceColumnProducerLoadableEntity Create(SourceColumnProducer producer, MonitorableProgress parentProgress, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService)
            {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();

                var applicationThreadSettings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;

                var dataFlow = producer.DataFlow;

                // Creates the view from the data flow's data source with manual start.
                // StartLoading supplies the snapshot, services and busy token when execution
                // begins.
                var sourceLoadingView = DataSourceLoadingView.CreateWithManualStart(dataFlow.DataSource, session, globalMethodRegistry, trackerService, applicationThreadSettings);

                return new SourceColumnProducerLoadableEntity(producer, parentProgress, sourceLoadingView, dataFlow.ImmutableTransformations);
            }

            /// <summary>
            /// Adds this entity to the shared map under each information link data source id it
            /// holds. A reference-equality set is created for an id seen for the first time, so all
            /// entities that use one source end up in the same set.
            /// </summary>
            public override void InitLimitations(Dictionary<Guid, HashSet<LoadableEntity>> informationLinkDataSourceToEntities)
            {
                foreach (var informationLinkDataSourceId in this.informationLinkDataSourceIds)
                {
                    HashSet<LoadableEntity> dependentLoadableEntities;
                    if (!informationLinkDataSourceToEntities.TryGetValue(informationLinkDataSourceId, out dependentLoadableEntities))
                    {
                        dependentLoadableEntities = new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default);
                        informationLinkDataSourceToEntities.Add(informationLinkDataSourceId, dependentLoadableEntities);
                    }

                    dependentLoadableEntities.Add(this);
                }
            }

            protected override void StartLoading(DataSourceLoadingView loadingView, Snapshot<DataManager> dataManagerSnapshot, LoadableEntityBusyToken busyToken)
            {
                // Passes a snapshot clone, the producer context's progress service and import
                // settings, the busy token, and whether empty source data should be loaded.
                loadingView.Start(dataManagerSnapshot.Clone(), this.configuredDataSource, this.producer.Context.GetService<ProgressService>(), this.producer.Context.GetService<DataImportSettings>(), busyToken, this.loadEmptySourceData);
            }

            protected override void SetNewData(DataManager dataManager, CxxViewResult result, LoadingView finalView)
            {
                ProducerReadyResult producerReadyResult;
                string producerKey;
                // Uses the configured data source both to build the ready result and as the source
                // recorded with the new data and its producer key.
                producerReadyResult = ProducerReadyResult.CreateForDataSourceWithRegisteredProperties(this.configuredDataSource, result, finalView, dataManager, out producerKey);
                this.producer.SetNewData(producerReadyResult, this.configuredDataSource, producerKey);
            }

            protected override void SetProducerKey(string producerKey)
            {
                this.producer.SetProducerKey(producerKey);
            }
        }

        /// <summary>
        /// In-database connector producers load nothing here. StartExecuting only records the
        /// producer as having new data and completes, and GetPromptRequests forwards the
        /// connection's prompts.
        /// </summary>
        private sealed class ConnectorInDbLoadableEntity : TreeProducerLoadableEntity
        {
            private readonly DataAccessColumnProducer producer;

            public ConnectorInDbLoadableEntity(DataAccessColumnProducer producer)
                : base(producer)
            {
                this.producer = producer;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void Cancel()
            {
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Recording new data here lets loadInfo see a change for this producer even though
                // no rows are fetched by this entity.
                loadInfo.SetTreeProducerHasNewData(this.producer.DocumentNodeId);
                onFinished(null);
            }

            public override void ApplyResult(DataManager dataManager)
            {
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }

            /// <summary>
            /// Prompts are collected for the owning table's name and id, found through the
            /// producer's context.
            /// </summary>
            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                var dataTable = this.producer.Context.GetAncestor<DataTable>();
                foreach (var request in this.producer.GetAllDataConnectionPromptRequests(dataTable.Name, dataTable.Id, loadSettings))
                {
                    yield return request;
                }
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield break;
            }
        }

        /// <summary>
        /// On-demand variant of the in-database connector. It behaves the same way: it records new
        /// data, completes at once, and forwards the connection's prompts.
        /// </summary>
        private sealed class ConnectorInDbDataOnDemandLoadableEntity : TreeProducerLoadableEntity
        {
            private readonly ConnectorInDbDataOnDemandColumnProducer producer;

            public ConnectorInDbDataOnDemandLoadableEntity(ConnectorInDbDataOnDemandColumnProducer producer) : base(producer)
            {
                this.producer = producer;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void Cancel()
            {
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Records the producer as having new data before completing synchronously.
                loadInfo.SetTreeProducerHasNewData(producer.DocumentNodeId);
                onFinished(null);
            }

            public override void ApplyResult(DataManager dataManager)
            {
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                var dataTable = this.producer.Context.GetAncestor<DataTable>();
                foreach (var request in this.producer.GetAllDataConnectionPromptRequests(dataTable.Name, dataTable.Id, loadSettings))
                {
                    yield return request;
                }
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield break;
            }
        }

        /// <summary>
        /// Imports through a connector view built from a data connection reference, a virtual
        /// joined view and a table schema.
        /// </summary>
        private sealed class ConnectorImportLoadableEntity : CacheableSourceLoadableEntity<ConnectorImportLoadingView>
        {
            private readonly ConnectorImportColumnProducer producer;

            private ConnectorImportLoadableEntity(ConnectorImportColumnProducer producer, MonitorableProgress parentProgress, ConnectorImportLoadingView sourceLoadingView, IEnumerable<DataTransformation> transformations)
                : base(producer, parentProgress, sourceLoadingView, transformations)
            {
                this.producer = producer;
            }

            /// <summary>
            /// Resolves the virtual joined view's source node (passing false to GetDataSourceNode)
            /// for the image name, then builds a manual-start connector view over the connection,
            /// schema and prompt collection.
            /// </summary>
            internal static ConnectorImportLoadableEntity Create(ConnectorImportColumnProducer producer, MonitorableProgress parentProgress, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService)
            {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();

                var applicationThreadSettings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;

                Guid virtualJoinedViewId = producer.VirtualJoinViewId;
                var imageName = producer.DataConnectionReference.GetDataSourceNode(virtualJoinedViewId, false).DisplayName;

                var sourceLoadingView = ConnectorImportLoadingView.CreateWithManualStart(producer.DataConnectionReference, virtualJoinedViewId, producer.TableSchema, producer.PromptCollectionId, session, trackerService, globalMethodRegistry, imageName, applicationThreadSettings);

                // Transformations come from the producer itself rather than from a data flow.
                return new ConnectorImportLoadableEntity(producer, parentProgress, sourceLoadingView, producer.ImmutableTransformations);
            }

            /// <summary>
            /// Yields the connection's prompts first. The skip check below runs only when the
            /// caller asks for the element after the last prompt, that is, after it has processed
            /// every yielded prompt.
            /// </summary>
            protected override IEnumerable<PromptRequest> GetPromptRequestsCore(DataLoadSettings loadSettings, bool keepOldDataOnError)
            {
                var dataTable = this.producer.Context.GetAncestor<DataTable>();
                foreach (var request in this.producer.GetAllDataConnectionPromptRequests(dataTable.Name, dataTable.Id, loadSettings))
                {
                    yield return request;
                }

                // A connection the user skipped falls back to stored data only when that is
                // allowed. StartExecuting and ApplyResult then take the stored-data path.
                if (keepOldDataOnError
                    && loadSettings.SkippedDataConnections.Contains(this.producer.DataConnectionReference.Id))
                {
                    SetUseOldData();
                }
            }

            protected override void StartLoading(ConnectorImportLoadingView loadingView, Snapshot<DataManager> dataManagerSnapshot, LoadableEntityBusyToken busyToken)
            {
                // Starts the connector view with a clone of the snapshot and the producer's
                // connection reference.
                loadingView.Start(dataManagerSnapshot.Clone(), this.producer.DataConnectionReference);
            }

            protected override void SetNewData(DataManager dataManager, CxxViewResult result, LoadingView finalView)
            {
                ProducerReadyResult producerReadyResult;
                // No producer key is produced or stored for connector imports.
                producerReadyResult = ProducerReadyResult.CreateWithRegisteredProperties(result, finalView, dataManager);
                this.producer.SetNewData(producerReadyResult);
            }

            protected override void SetProducerKey(string producerKey)
            {
                this.producer.SetProducerKey(producerKey);
            }
        }
        
        /// <summary>
        /// Applies a producer's transformations to the view of its input entity. An
        /// ExistingViewLoadingView heads the chain and is seeded with the input's result in
        /// StartExecuting. The full-row request on the final view is made in the constructor and
        /// resolved on a background task.
        /// </summary>
        private sealed class TransformationProducerLoadableEntity : TreeProducerLoadableEntity
        {
            private readonly DataTransformationColumnProducer producer;
            /// <summary>
            /// Entity built for OriginalData. Its GetResult seeds startView.
            /// </summary>
            private readonly TreeProducerLoadableEntity input;
            
            /// <summary>
            /// Head of the chain. It is created empty and only gets a view when Start is called in
            /// StartExecuting.
            /// </summary>
            private readonly ExistingViewLoadingView startView;
            private readonly LoadingView finalView;
            private readonly SequentialProgressHandler progressHandler;
            private readonly AsyncTree.AsyncResult<CxxViewResult> asyncResult;
            private readonly DisposableCollection disposables;

            private CxxViewResult result;

            public TransformationProducerLoadableEntity(DataTransformationColumnProducer producer, TreeProducerLoadableEntity input, MonitorableProgress parentProgress, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService)
                : base(producer)
            {
                this.producer = producer;
                this.input = input;

                // Manual start, so the chain can be built and requested before the input data
                // exists.
                this.startView = ExistingViewLoadingView.CreateFromViewWithManualStart(session, globalMethodRegistry, trackerService);
                this.disposables = new DisposableCollection();
                this.disposables.Add(this.startView);
                this.finalView = this.startView;
                var transactionContext = new SnapshotSafeImportContext(producer);
                // Each transformation wraps the previous view, and every view is registered for
                // disposal.
                foreach (var transformation in this.producer.ImmutableTransformations)
                {
                    this.finalView = transformation.CreateLoadingView(this.finalView, transactionContext);
                    this.disposables.Add(this.finalView);
                }

                this.progressHandler = new SequentialProgressHandler(parentProgress);
                // Requests every row from the final view. The result is read on the background
                // task after Execute.
                this.asyncResult = this.finalView.GetAtLeastFirstNRowsView(this.progressHandler, ulong.MaxValue, LoadingViewRequestOptions.None);
            }

            /// <summary>
            /// OriginalData is the producer the creator mapped to the input entity, so
            /// InitDependencies places that entity in Inputs.
            /// </summary>
            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield return this.producer.OriginalData;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
                UpdateDataPropertyRegistrySnapshotForTransformations(this.finalView, snapshot);
            }

            /// <summary>
            /// Cancels only the progress. There is no separate source view to stop.
            /// </summary>
            public override void Cancel()
            {
                this.progressHandler.Cancel();
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Transformations that may give different output for identical input make the
                // producer count as having new data. Without such a transformation, this method
                // records nothing in loadInfo.
                if (this.producer.ImmutableTransformations.Any(t => t.MayHaveDifferentOutputEvenIfInputIsIdentical()))
                {
                    loadInfo.SetTreeProducerHasNewData(this.producer.DocumentNodeId);
                }
                // Feeds the input entity's current view into the head of the chain before the
                // background task drives it.
                this.startView.Start(this.input.GetResult());
                StartBackgroundTaskFromApplicationThread(
                    () =>
                    {
                        this.progressHandler.Execute();
                        this.result = this.asyncResult.Result;
                    },
                    applicationThreadSettings,
                    onFinished);
            }

            /// <summary>
            /// Wraps the background result with the final view and hands it to the producer.
            /// </summary>
            public override void ApplyResult(DataManager dataManager)
            {
                var producerReady = ProducerReadyResult.CreateWithRegisteredProperties(this.result, this.finalView, dataManager);
                this.producer.SetNewData(producerReady);
            }

            public override void ExplicitlySetCanceled()
            {
                this.progressHandler.ExplicitlySetCanceled();
            }

            /// <summary>
            /// Releases the head view and every transformation view.
            /// </summary>
            public override void Dispose()
            {
                this.disposables.Dispose();
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }
        }

        /// <summary>
        /// Combines two tree inputs: target is the original data and input is the added data. Each
        /// is exposed through its own ExistingViewLoadingView, and both feed an AddRowsLoadingView.
        /// </summary>
        private sealed class AddRowsColumnProducerLoadableEntity : TreeProducerLoadableEntity
        {
            private readonly AddRowsColumnProducer producer;
            private readonly TreeProducerLoadableEntity target;
            private readonly TreeProducerLoadableEntity input;

            /// <summary>
            /// Seeded from target in StartExecuting. The creator passes the OriginalData entity as
            /// target.
            /// </summary>
            private readonly ExistingViewLoadingView targetView;
            /// <summary>
            /// Seeded from input in StartExecuting. The creator passes the AddedData entity as
            /// input.
            /// </summary>
            private readonly ExistingViewLoadingView inputView;
            private readonly AddRowsLoadingView loadingView;
            private readonly DisposableCollection disposableCollection;
            private readonly SequentialProgressHandler progressHandler;
            private readonly AsyncTree.AsyncResult<CxxViewResult> asyncResult;

            private CxxViewResult result;

            public AddRowsColumnProducerLoadableEntity(AddRowsColumnProducer producer, TreeProducerLoadableEntity target, TreeProducerLoadableEntity input, MonitorableProgress parentProgress,
                CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService)
                : base(producer)
            {
                this.producer = producer;
                this.target = target;
                this.input = input;

                this.targetView = ExistingViewLoadingView.CreateFromViewWithManualStart(session, globalMethodRegistry, trackerService);
                this.inputView = ExistingViewLoadingView.CreateFromViewWithManualStart(session, globalMethodRegistry, trackerService);
                this.disposableCollection = new DisposableCollection();
                this.disposableCollection.Add(this.targetView);
                this.disposableCollection.Add(this.inputView);
                // Built from the producer's settings with an empty property registry. Both
                // existing views are started only in StartExecuting.
                this.loadingView = new AddRowsLoadingView(this.producer.Settings, this.inputView, this.targetView, session, globalMethodRegistry, EmptyDataPropertyRegistry.Instance, trackerService);
                this.disposableCollection.Add(this.loadingView);

                this.progressHandler = new SequentialProgressHandler(parentProgress);
                // Requests every row of the combined view up front, and resolves it on the
                // background task.
                this.asyncResult = this.loadingView.GetAtLeastFirstNRowsView(this.progressHandler, ulong.MaxValue, LoadingViewRequestOptions.None);
            }

            /// <summary>
            /// Depends on both OriginalData and AddedData, so both input entities end up in Inputs.
            /// </summary>
            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield return this.producer.OriginalData;
                yield return this.producer.AddedData;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
                this.loadingView.UpdateDataPropertyRegistrySnapshot(snapshot);
            }

            public override void Cancel()
            {
                this.progressHandler.Cancel();
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Both existing views must be started before the background task asks for the
                // combined result.
                this.inputView.Start(this.input.GetResult());
                this.targetView.Start(this.target.GetResult());
                StartBackgroundTaskFromApplicationThread(
                    () =>
                    {
                        this.progressHandler.Execute();
                        this.result = this.asyncResult.Result;
                    },
                    applicationThreadSettings,
                    onFinished);
            }

            public override void ApplyResult(DataManager dataManager)
            {
                // Hands the combined result to the producer using the variant without properties,
                // with the add-rows view.
                var producerReady = ProducerReadyResult.CreateWithNoProperties(this.result, this.loadingView, dataManager);
                this.producer.SetNewData(producerReady);
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }

            public override void ExplicitlySetCanceled()
            {
                this.progressHandler.ExplicitlySetCanceled();
            }

            public override void Dispose()
            {
                this.disposableCollection.Dispose();
            }
        }

        /// <summary>
        /// Same shape as the add-rows entity, but joins columns. Target holds the original data and
        /// input holds the added data, each behind its own existing view feeding an
        /// AddColumnsLoadingView.
        /// </summary>
        private sealed class AddColumnsColumnProducerLoadableEntity : TreeProducerLoadableEntity
        {
            private readonly AddColumnsColumnProducer producer;
            private readonly TreeProducerLoadableEntity target;
            private readonly TreeProducerLoadableEntity input;

            private readonly ExistingViewLoadingView targetView;
            private readonly ExistingViewLoadingView inputView;
            private readonly AddColumnsLoadingView loadingView;
            private readonly DisposableCollection disposableCollection;
            private readonly SequentialProgressHandler progressHandler;
            private readonly AsyncTree.AsyncResult<CxxViewResult> asyncResult;

            private CxxViewResult result;

            public AddColumnsColumnProducerLoadableEntity(AddColumnsColumnProducer producer, TreeProducerLoadableEntity target, TreeProducerLoadableEntity input, MonitorableProgress parentProgress,
                CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService)
                : base(producer)
            {
                this.producer = producer;
                this.target = target;
                this.input = input;

                this.targetView = ExistingViewLoadingView.CreateFromViewWithManualStart(session, globalMethodRegistry, trackerService);
                this.inputView = ExistingViewLoadingView.CreateFromViewWithManualStart(session, globalMethodRegistry, trackerService);
                this.disposableCollection = new DisposableCollection();
                this.disposableCollection.Add(this.targetView);
                this.disposableCollection.Add(this.inputView);
                // Built from the producer's settings with an empty property registry. The existing
                // views stay unstarted until StartExecuting.
                this.loadingView = new AddColumnsLoadingView(this.producer.Settings, this.inputView, this.targetView, session, globalMethodRegistry, EmptyDataPropertyRegistry.Instance, trackerService);
                this.disposableCollection.Add(this.loadingView);

                this.progressHandler = new SequentialProgressHandler(parentProgress);
                this.asyncResult = this.loadingView.GetAtLeastFirstNRowsView(this.progressHandler, ulong.MaxValue, LoadingViewRequestOptions.None);
            }

            /// <summary>
            /// Depends on both sides of the join, so both input entities are placed in Inputs.
            /// </summary>
            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield return this.producer.OriginalData;
                yield return this.producer.AddedData;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
                this.loadingView.UpdateDataPropertyRegistrySnapshot(snapshot);
            }

            public override void Cancel()
            {
                this.progressHandler.Cancel();
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Starts both sides before the background task resolves the joined view.
                this.inputView.Start(this.input.GetResult());
                this.targetView.Start(this.target.GetResult());
                StartBackgroundTaskFromApplicationThread(
                    () =>
                    {
                        this.progressHandler.Execute();
                        this.result = this.asyncResult.Result;
                    },
                    applicationThreadSettings,
                    onFinished);
            }

            public override void ApplyResult(DataManager dataManager)
            {
                // The variant without properties wraps the joined result together with the
                // add-columns view.
                var producerReady = ProducerReadyResult.CreateWithNoProperties(this.result, this.loadingView, dataManager);
                this.producer.SetNewData(producerReady);
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }

            public override void ExplicitlySetCanceled()
            {
                this.progressHandler.ExplicitlySetCanceled();
            }

            public override void Dispose()
            {
                this.disposableCollection.Dispose();
            }
        }

        /// <summary>
        /// Produces a view without the removed columns through one ComputeView call on a background
        /// task, rather than through a loading view chain.
        /// </summary>
        private class RemoveColumnsColumnProducerLoadableEntity : TreeProducerLoadableEntity
        {
            private readonly RemoveColumnsColumnProducer producer;
            private readonly TreeProducerLoadableEntity input;
            /// <summary>
            /// Child progress under the parent, or null when there is no parent. Every use checks
            /// for null.
            /// </summary>
            private readonly MonitorableProgress progress;
            private readonly GlobalMethodRegistry globalMethodRegistry;
            private readonly CxxSession session;
            private CxxViewResult resultView;

            internal RemoveColumnsColumnProducerLoadableEntity(RemoveColumnsColumnProducer producer, TreeProducerLoadableEntity input, MonitorableProgress parentProgress,
                GlobalMethodRegistry globalMethodRegistry, CxxSession session)
                : base(producer)
            {
                this.producer = producer;
                this.input = input;
                this.globalMethodRegistry = globalMethodRegistry;
                this.session = session;
                // The child is created once in the constructor, so its title appears under the
                // parent even before execution starts.
                this.progress = parentProgress == null ? null : parentProgress.CreateChild(Resources.RemoveColumnsSubProgressTitle);
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                // The input producer is exposed as Producer. It is mapped to the input entity,
                // which therefore lands in Inputs.
                yield return this.producer.Producer;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void Cancel()
            {
                if (this.progress != null)
                {
                    this.progress.Cancel();
                }
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // The input view and the removed-column list are read on the application thread
                // and captured for the background task.
                var inputView = this.input.GetResult();
                var removedColumns = this.producer.RemovedColumns;
                StartBackgroundTaskFromApplicationThread(() =>
                {
                    // Runs under this.progress, which the helper installs as the current progress
                    // while the task runs.
                    this.resultView = RemoveColumnsColumnProducer.ComputeView(inputView, removedColumns, this.globalMethodRegistry, this.session);
                }, this.progress, applicationThreadSettings, onFinished);
            }

            public override void ApplyResult(DataManager dataManager)
            {
                // Hands the computed view to the producer with no properties attached.
                var producerReady = ProducerReadyResult.CreateWithNoProperties(this.resultView, dataManager);
                this.producer.SetNewData(producerReady);
            }

            public override void ExplicitlySetCanceled()
            {
                if (this.progress != null)
                {
                    this.progress.ExplicitlySetCanceled();
                }
            }

            /// <summary>
            /// Disposes the computed view if one exists and clears the field, so a second call does
            /// nothing.
            /// </summary>
            public override void Dispose()
            {
                if (this.resultView != null)
                {
                    this.resultView.Dispose();
                    this.resultView = null;
                }
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }
        }

        /// <summary>
        /// Completes at once and records new data. The actual linking happens in ApplyResult on the
        /// application thread, by enumerating LoadLinkedData with null.
        /// </summary>
        private class RemoveRowsColumnProducerLoadableEntity : TreeProducerLoadableEntity
        {
            private readonly RemoveRowsColumnProducer producer;

            internal RemoveRowsColumnProducerLoadableEntity(RemoveRowsColumnProducer producer)
                : base(producer)
            {
                this.producer = producer;
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                // Depends on OriginalData, whose entity the creator built while visiting this
                // producer.
                yield return this.producer.OriginalData;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void Cancel()
            {
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                loadInfo.SetTreeProducerHasNewData(this.producer.DocumentNodeId);
                onFinished(null);
            }

            public override void ApplyResult(DataManager dataManager)
            {
                // Enumerating is what drives LoadLinkedData, so the loop must run to the end. Any
                // prompt it yields is treated as an error.
                foreach (PromptRequest request in this.producer.LoadLinkedData(null))
                {
                    // With no load token and no load settings, there should be no prompt requests
                    throw new InvalidOperationException("Unexpected prompt request");
                }
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }
        }

        /// <summary>
        /// Placeholder for an embedded table's producer. The table's data is already present, so
        /// every step is empty.
        /// </summary>
        private sealed class EmbeddedDataTableLoadableEntity : TreeProducerLoadableEntity
        {
            /// <summary>
            /// Wraps the table's own producer, which lets the tree finalizer's input resolve to
            /// this entity.
            /// </summary>
            public EmbeddedDataTableLoadableEntity(DataTable dataTable)
                : base(dataTable.Producer)
            {
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield break;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void Cancel()
            {
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // We do not expect AssignEmptyData to be called on the DataTable producer of an embedded table. This is because loadInfo.SetTreeProducerHasNewData would subsequently not have
                // any affect.
                onFinished(null);
            }

            public override void ApplyResult(DataManager dataManager)
            {
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }
        }

        /// <summary>
        /// Placeholder for frozen producers. There is no loading, no inputs and no prompts, and
        /// StartExecuting completes at once.
        /// </summary>
        private sealed class FrozenColumnProducerLoadableEntity : TreeProducerLoadableEntity
        {
            public FrozenColumnProducerLoadableEntity(FrozenColumnProducer producer)
                : base(producer)
            {
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield break;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void Cancel()
            {
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                onFinished(null);
            }

            public override void ApplyResult(DataManager dataManager)
            {
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }
        }

        /// <summary>
        /// Tree-side placeholder for external producers. It completes at once. External columns are
        /// refreshed by ExternalNonTreeLoadableEntity instead.
        /// </summary>
        private sealed class ExternalColumnProducerTreeLoadableEntity : TreeProducerLoadableEntity
        {
            public ExternalColumnProducerTreeLoadableEntity(ExternalColumnProducer producer)
                : base(producer)
            {
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield break;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void Cancel()
            {
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                onFinished(null);
            }

            public override void ApplyResult(DataManager dataManager)
            {
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }
        }

        /// <summary>
        /// Tree entity for a calculation producer. If the producer's input changed since the last
        /// save, it invalidates the calculation on the application thread. Otherwise it completes
        /// with nothing to do.
        /// </summary>
        private sealed class CalculationColumnProducerTreeLoadableEntity : TreeProducerLoadableEntity
        {
            private readonly CalculationColumnProducer producer;

            public CalculationColumnProducerTreeLoadableEntity(CalculationColumnProducer producer)
                : base(producer)
            {
                this.producer = producer;
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void Cancel()
            {
                throw ExceptionHelper.InvalidOperation("Did not expect calculation tree entity to get cancelled since it always runs on the application thread");
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Invalidation happens synchronously before onFinished, so entities waiting on
                // this one see an invalidated calculation.
                if (this.producer.HasInputChangedSinceLastSave())
                {
                    this.producer.Calculation.Invalidate();
                }
                onFinished(null);
            }

            public override void ApplyResult(DataManager dataManager)
            {
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }

            /// <summary>
            /// Depends on every column the calculation reads, plus every column of each table it
            /// reads as a whole.
            /// </summary>
            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                foreach (var dependOnColumn in this.producer.Calculation.DependsOnColumns)
                {
                    yield return dependOnColumn;
                }

                foreach (var dependOnTable in this.producer.Calculation.DependsOnTables)
                {
                    foreach (var c in dependOnTable.Columns)
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>
        /// Visitor over a column's implementation that picks the non-tree entity for that column,
        /// or returns null for columns that come straight from the producer tree. seenCalculations
        /// is shared across one table's columns so that several outputs of one calculation share a
        /// single entity. IsDuplicate tells the caller that such an entity was reused.
        /// </summary>
        private sealed class LoadableEntitySideColumnCreator : IDataColumnImplVisitor<LoadableEntity>
        {
            private readonly MonitorableProgress tableProgress;
            /// <summary>
            /// The column being visited. Created entities take it as their own column, which
            /// ForceColumnsRuntimeProperty later re-checks.
            /// </summary>
            private readonly DataColumn column;
            private readonly Dictionary<Calculation, CalculationNonTreeLoadableEntity> seenCalculations;
            private readonly PrimaryKeyConstructor primaryKeyConstructor;
            /// <summary>
            /// Set only when an existing calculation entity is reused for this column.
            /// </summary>
            private bool duplicate;
            private readonly bool tableIsEmbedded;

            public LoadableEntitySideColumnCreator(MonitorableProgress tableProgress, DataColumn column, Dictionary<Calculation, CalculationNonTreeLoadableEntity> seenCalculations, PrimaryKeyConstructor primaryKeyConstructor, bool tableIsEmbedded)
            {
                this.tableProgress = tableProgress;
                this.column = column;
                this.seenCalculations = seenCalculations;
                this.primaryKeyConstructor = primaryKeyConstructor;
                this.tableIsEmbedded = tableIsEmbedded;
                duplicate = false;
            }

            public bool IsDuplicate { get { return duplicate; } }

            /// <summary>
            /// Source columns get no entity of their own. CreateForNonTreeColumns maps them to the
            /// tree finalizer instead.
            /// </summary>
            public LoadableEntity Visit(SourceColumnImpl column)
            {
                return null;
            }

            public LoadableEntity Visit(TagsColumnImpl column)
            {
                return new TagsColumnLoadableEntity(column, this.tableProgress, this.column, this.primaryKeyConstructor, this.tableIsEmbedded);
            }

            public LoadableEntity Visit(CalculatedColumnImpl column)
            {
                return new CalculatedColumnLoadableEntity((CalculatedColumnProducer)column.Producer, this.tableProgress, this.column);
            }

            /// <summary>
            /// External producers get their own entity. Calculation producers reuse the entity of
            /// an already seen calculation, adding this producer as another output. Any other
            /// producer type is rejected. For example, with outputs X then Y of one calculation, X
            /// creates the entity, and Y joins its Outputs and gets the same entity back with
            /// IsDuplicate true.
            /// </summary>
            public LoadableEntity Visit(CalculationColumnImpl column)
            {
                var producer = column.Producer;
                var external = producer as ExternalColumnProducer;
                if (external != null)
                {
                    return new ExternalNonTreeLoadableEntity(external, this.column);
                }

                var calculated = producer as CalculationColumnProducer;
                if (calculated != null)
                {
                    CalculationNonTreeLoadableEntity entity;
                    if (this.seenCalculations.TryGetValue(calculated.Calculation, out entity))
                    {
                        duplicate = true;
                        entity.Outputs.Add(calculated);
                        return entity;
                    }
                    else
                    {
                        entity = new CalculationNonTreeLoadableEntity(calculated.Calculation, calculated, this.column);
                        this.seenCalculations.Add(calculated.Calculation, entity);
                        return entity;
                    }
                }

                throw ExceptionHelper.NotSupported("Unexpected producer type {0}", producer.GetType().FullName);
            }

            public LoadableEntity Visit(HierarchyColumnImpl column)
            {
                return new HierarchyLoadableEntity((HierarchyColumnProducer)column.Producer, this.tableProgress, this.column);
            }

            /// <summary>
            /// Hierarchy columns that come from the source are produced by the tree, so they map to
            /// the tree finalizer.
            /// </summary>
            public LoadableEntity Visit(SourceHierarchyImpl column)
            {
                return null;
            }

            public LoadableEntity Visit(SourcePartialHierarchyImpl column)
            {
                return null;
            }
        }

        /// <summary>
        /// Base of column-level entities. They depend on the tree finalizer and have no prompts or
        /// registry updates. After the derived step, ForceColumnsRuntimeProperty re-checks the
        /// column's DataType invariant.
        /// </summary>
        protected abstract class NonTreeColumnLoadableEntity : LoadableEntity
        {
            private readonly DataColumn column;

            protected NonTreeColumnLoadableEntity(DataColumn column)
            {
                this.column = column;
            }

            protected abstract void ForceColumnsRuntimePropertyCore();

            protected sealed override bool IsDependentOnTreeFinalizer
            {
                get { return true; }
            }

            /// <summary>
            /// Sealed so that every column entity runs its own step first and the DataType
            /// invariant check last.
            /// </summary>
            public sealed override void ForceColumnsRuntimeProperty()
            {
                this.ForceColumnsRuntimePropertyCore();
                this.column.EnsureInvariantHolds(DataColumn.PropertyNames.DataType);
            }

            public sealed override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }

            public sealed override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }
        }

        /// <summary>
        /// Computes a calculated column's initial result on a background task, unless the data pool
        /// already has data for the producer. A successful result is handed to the producer in
        /// ApplyResult.
        /// </summary>
        private sealed class CalculatedColumnLoadableEntity : NonTreeColumnLoadableEntity
        {
            private readonly CalculatedColumnProducer producer;
            private readonly MonitorableProgress progress;
            /// <summary>
            /// Stays null when computation was skipped, when there were too many rows, or after
            /// Dispose.
            /// </summary>
            private ProducerResult initialResult;

            public CalculatedColumnLoadableEntity(CalculatedColumnProducer producer, MonitorableProgress tableProgress, DataColumn column)
                : base(column)
            {
                this.producer = producer;
                // Child progress titled with the column name, or null when there is no table
                // progress.
                this.progress = tableProgress == null ? null : tableProgress.CreateChild(Localization.FormatInvariant(Resources.CalculatingColumnSubProgressTitle, column.Name));
            }

            public override void Cancel()
            {
                if (this.progress != null)
                {
                    this.progress.Cancel();
                }
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Data already held by the data pool is reused, so nothing is recomputed and the
                // progress is marked finished.
                if (producer.Context.GetService<DataPool>().HasData(producer))
                {
                    // Reuse data calculated previously and move on
                    if (this.progress != null) this.progress.ExplicitlySetFinished();
                    onFinished(null);
                    return;
                }
                
                var session = producer.Context.GetService<CxxSession>();
                var globalMethodRegistry = producer.Context.GetService<GlobalMethodRegistry>();
                // Cloned on the application thread, then owned by the background task, which
                // disposes it through the using block.
                var clonedDataManagerSnapshot = dataManagerSnapshot.Clone();
                StartBackgroundTaskFromApplicationThread(
                    () =>
                    {
                        using (clonedDataManagerSnapshot)
                        {
                            // The background code reaches the producer through a
                            // DocumentNodeHandle whose Node is read inside the snapshot's Read
                            // callback.
                            var producerHandle = new DocumentNodeHandle<CalculatedColumnProducer>(this.producer);
                            clonedDataManagerSnapshot.Read(new Action<DataManager>(dataManager =>
                            {
                                bool hasTooManyRows;
                                this.initialResult = producerHandle.Node.ComputeInitialResult(session, globalMethodRegistry, dataManager.Properties, out hasTooManyRows);
                                // A result over the row limit is dropped, so ApplyResult leaves
                                // the producer's initial result unset.
                                if (hasTooManyRows)
                                {
                                    this.initialResult = null;
                                }
                            }));
                        }
                    },
                    this.progress,
                    applicationThreadSettings,
                    onFinished);
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                // The producer's hard dependencies are its inputs, so this column waits for the
                // columns it is calculated from.
                foreach (var d in ((IDependentComponent)this.producer).GetHardDependencies())
                {
                    yield return d;
                }
            }

            public override void ApplyResult(DataManager dataManager)
            {
                if (this.initialResult != null)
                {
                    // Only a computed result is passed on. When the pool already had data, nothing
                    // is set.
                    this.producer.SetInitialEmbeddedResult(this.initialResult);
                }
            }

            /// <summary>
            /// After runtime properties are forced, the producer's initial result is cleared again
            /// whenever one was set. This entity still holds the result until Dispose.
            /// </summary>
            protected override void ForceColumnsRuntimePropertyCore()
            {
                this.producer.ForceColumnsRuntimeProperty();

                if (this.initialResult != null)
                {
                    this.producer.SetInitialEmbeddedResult(null);
                }
            }

            public override void ExplicitlySetCanceled()
            {
                if (this.progress != null)
                {
                    this.progress.ExplicitlySetCanceled();
                }
            }

            /// <summary>
            /// Detaches the result from the producer before disposing it, so the producer is never
            /// left holding a disposed result.
            /// </summary>
            public override void Dispose()
            {
                if (this.initialResult != null)
                {
                    this.producer.SetInitialEmbeddedResult(null);
                    this.initialResult.Dispose();
                    this.initialResult = null;
                }
            }
        }

        /// <summary>
        /// One entity per calculation, shared by every output column. Updating the calculation once
        /// covers all outputs, and ForceColumnsRuntimeProperty forces each output.
        /// </summary>
        private sealed class CalculationNonTreeLoadableEntity : NonTreeColumnLoadableEntity
        {
            private readonly Calculation calculation;
            /// <summary>
            /// Never empty, because the constructor adds the first output and the side-column
            /// creator only appends more.
            /// </summary>
            private readonly List<CalculationColumnProducer> outputs;

            public CalculationNonTreeLoadableEntity(Calculation calculation, CalculationColumnProducer output, DataColumn column)
                : base(column)
            {
                this.calculation = calculation;
                outputs = new List<CalculationColumnProducer>() { output };
            }

            /// <summary>
            /// Exposed so the side-column creator can add further outputs of the same calculation.
            /// </summary>
            public List<CalculationColumnProducer> Outputs { get { return outputs; } }

            public override void Cancel()
            {
                throw ExceptionHelper.InvalidOperation("Did not expect calculation non tree entity to get cancelled since it always runs on the application thread");
            }

            public override void ApplyResult(DataManager dataManager)
            {
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }

            protected override void ForceColumnsRuntimePropertyCore()
            {
                foreach (var output in this.outputs)
                {
                    output.ForceColumnsRuntimeProperty();
                }
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // The first output decides whether the calculation must be updated, because all
                // outputs share this one calculation.
                if (this.outputs[0].HasInputChangedSinceLastSave())
                {
                    calculation.ForceCheckNeedsUpdating();
                    // The check is forced before Update runs with false.
                    calculation.Update(false);
                }

                DataPool dataPool = this.outputs[0].Context.GetService<DataPool>();
                // Every output gets unified tables in the data pool, each using its own reference
                // type.
                this.outputs.ForEach(o => dataPool.EnsureUnifiedCxxTables(o, o.DataPoolReferenceType));

                onFinished(null);
            }

            /// <summary>
            /// Same dependency rule as the calculation's tree entity: the columns it reads, plus
            /// all columns of the tables it reads.
            /// </summary>
            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                foreach (var dependOnColumn in this.calculation.DependsOnColumns)
                {
                    yield return dependOnColumn;
                }

                foreach (var dependOnTable in this.calculation.DependsOnTables)
                {
                    foreach (var c in dependOnTable.Columns)
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a hierarchy column's hierarchy tables and main table on a background task.
        /// ApplyResult hands both to the producer.
        /// </summary>
        private sealed class HierarchyLoadableEntity : NonTreeColumnLoadableEntity
        {
            private readonly HierarchyColumnProducer producer;
            private readonly MonitorableProgress progress;
            /// <summary>
            /// Built on the background task together with mainTable. Ownership passes to the
            /// producer in ApplyResult, which clears both fields.
            /// </summary>
            private ViewHandleCollection hierarchyTables;
            private ViewHandle mainTable;

            public HierarchyLoadableEntity(HierarchyColumnProducer producer, MonitorableProgress tableProgress, DataColumn column)
                : base(column)
            {
                this.producer = producer;
                this.progress = tableProgress == null ? null : tableProgress.CreateChild(Localization.FormatInvariant(Resources.CalculatingHierarchySubProgressTitle, column.Name));
            }

            public override void Cancel()
            {
                if (this.progress != null)
                {
                    this.progress.Cancel();
                }
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Cloned on the application thread and disposed by the background task's using
                // block.
                var clonedDataManagerSnapshot = dataManagerSnapshot.Clone();
                StartBackgroundTaskFromApplicationThread(
                    () =>
                    {
                        using (clonedDataManagerSnapshot)
                        {
                            var producerHandle = new DocumentNodeHandle<HierarchyColumnProducer>(this.producer);
                            clonedDataManagerSnapshot.Read(new Action<DataManager>(dataManager =>
                            {
                                var producer2 = producerHandle.Node;
                                this.hierarchyTables = HierarchyColumnProducer.CreateHierarchyTable(producer2);
                                // The main table is built from the hierarchy tables just created,
                                // so the two are set together.
                                this.mainTable = HierarchyColumnProducer.CreateMainTable(producer2, this.hierarchyTables);
                            }));
                        }
                    },
                    this.progress,
                    applicationThreadSettings,
                    onFinished);
            }

            /// <summary>
            /// Waits for the columns the hierarchy is built from, through the producer's hard
            /// dependencies.
            /// </summary>
            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                foreach (var d in ((IDependentComponent)this.producer).GetHardDependencies())
                {
                    yield return d;
                }
            }

            public override void ApplyResult(DataManager dataManager)
            {
                // Hands both tables to the producer, then clears the fields so Dispose does not
                // release what the producer now holds.
                this.producer.SetInitialResults(this.hierarchyTables, this.mainTable);
                this.mainTable = null;
                this.hierarchyTables = null;
            }

            protected override void ForceColumnsRuntimePropertyCore()
            {
                this.producer.ForceColumnsRuntimeProperty();
            }

            public override void ExplicitlySetCanceled()
            {
                if (this.progress != null)
                {
                    this.progress.ExplicitlySetCanceled();
                }
            }

            /// <summary>
            /// mainTable is non-null only when results were built but never applied. In that case
            /// the producer's initial results are cleared and both tables are disposed.
            /// hierarchyTables is set whenever mainTable is.
            /// </summary>
            public override void Dispose()
            {
                if (this.mainTable != null)
                {
                    this.producer.SetInitialResults(null, null);
                    this.mainTable.Dispose();
                    this.hierarchyTables.Dispose();

                    this.mainTable = null;
                    this.hierarchyTables = null;
                }
            }
        }

        /// <summary>
        /// Recomputes a tags column after reload, moving each tag's rows through the primary key
        /// mapping to the new row positions. The work runs on a background task over a copy, and
        /// ApplyResult swaps the copy in.
        /// </summary>
        private sealed class TagsColumnLoadableEntity : NonTreeColumnLoadableEntity
        {
            private readonly TagsColumnImpl column;
            private readonly MonitorableProgress progress;
            private readonly PrimaryKeyConstructor primaryKeyConstructor;

            /// <summary>
            /// Shallow copy of the current tags. The background task remaps it in place, and
            /// ApplyResult installs it.
            /// </summary>
            private Dictionary<string, IndexSet> newTags;
            /// <summary>
            /// Decided by loadInfo in StartExecuting. ApplyResult replaces the tags only when this
            /// is true.
            /// </summary>
            private bool shouldTagsBeCalculated;

            public TagsColumnLoadableEntity(TagsColumnImpl column, MonitorableProgress tableProgress, DataColumn parentDataColumn, PrimaryKeyConstructor primaryKeyConstructor, bool tableIsEmbedded)
                : base(parentDataColumn)
            {
                this.column = column;
                this.primaryKeyConstructor = primaryKeyConstructor;
                // Embedded tables get no progress child, so progress stays null and every use
                // checks for null.
                if (!tableIsEmbedded)
                {
                    this.progress = tableProgress == null ? null : tableProgress.CreateChild(Localization.FormatInvariant(Resources.CalculatingTagsColumnSubProgressTitle, parentDataColumn.Name));
                }
            }

            public override void Cancel()
            {
                if (this.progress != null)
                {
                    this.progress.Cancel();
                }
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Whether the tags need recomputing is decided by loadInfo for this particular
                // entity.
                this.shouldTagsBeCalculated = loadInfo.ShouldTagsBeCalculated(this);
                if (!this.shouldTagsBeCalculated)
                {
                    if (this.progress != null)
                    {
                        this.progress.ExplicitlySetFinished();
                    }
                    onFinished(null);
                    return;
                }

                // Works on a shallow copy, so the column keeps its current tags until ApplyResult
                // replaces them.
                this.newTags = this.column.TagsShallowCopy;
                // Row count of the reloaded table, read on the application thread and captured for
                // the background task.
                int newRowCount = this.column.Context.GetAncestor<DataTable>().RowCount;
                // Remaps the copied tag index sets to newRowCount using the mapping that
                // TreeFinalizer built through its Init call. The mapping is read when the
                // background task runs.
                StartBackgroundTaskFromApplicationThread(() => TagsColumnImpl.HandleReplaceData(this.primaryKeyConstructor.Mapping, newRowCount, this.newTags), this.progress, applicationThreadSettings, onFinished);
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield break;
            }

            public override void ApplyResult(DataManager dataManager)
            {
                if (this.shouldTagsBeCalculated)
                {
                    this.column.ReplaceTags(this.newTags);
                }
                // Consistency is enforced whether or not the tags were recomputed.
                this.column.EnsureConsistency();
            }

            protected override void ForceColumnsRuntimePropertyCore()
            {
                // Reading ImplementationColumn is enough to force its creation. The value itself
                // is discarded.
                var ensureCreated = this.column.ImplementationColumn;
            }

            public override void ExplicitlySetCanceled()
            {
                if (this.progress != null)
                {
                    this.progress.ExplicitlySetCanceled();
                }
            }
            
            public override void Dispose()
            {
            }
        }

        /// <summary>
        /// Last step for a table. It depends on every column, sends a replace-data event when the
        /// tree loaded new data, updates the load report and cached values, and ends the table's
        /// refresh.
        /// </summary>
        private sealed class TableFinalizer : LoadableEntity
        {
            private readonly DataTable table;
            private readonly MonitorableProgress tableProgress;
            private readonly PrimaryKeyConstructor primaryKeyConstructor;
            private bool hasLoadedNewTreeData;

            public TableFinalizer(DataTable table, MonitorableProgress tableProgress, PrimaryKeyConstructor primaryKeyConstructor)
            {
                this.table = table;
                this.tableProgress = tableProgress;
                this.primaryKeyConstructor = primaryKeyConstructor;

                // Registers the table's producer in the load transaction's PendingProducers set.
                // ApplyResult removes it again, so the set holds tables whose finalization has not
                // yet been applied.
                HashSet<DataColumnProducer> pendingProducers;
                TransactionContext.TryGetInfo(DataManager.LoadTransactionMarker, "PendingProducers", out pendingProducers);
                pendingProducers.Add(table.Producer);
            }

            protected override bool IsDependentOnTreeFinalizer
            {
                get { return true; }
            }

            public override void Cancel()
            {
                throw ExceptionHelper.InvalidOperation("Did not expect the table finalizer to get cancelled since it always runs on the application thread");
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Read on the application thread at execution time. ApplyResult uses the stored
                // flag.
                this.hasLoadedNewTreeData = loadInfo.HasLoadedNewTreeData(this.table);
                onFinished(null);
            }

            /// <summary>
            /// Depends on every column of the table. Through CreateForNonTreeColumns this means
            /// every column entity, and the tree finalizer for source columns.
            /// </summary>
            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                foreach (var c in this.table.Columns)
                {
                    yield return c;
                }
            }

            public override void ApplyResult(DataManager dataManager)
            {
                if (hasLoadedNewTreeData)
                {
                    // Uses the mapping built by TreeFinalizer and the table's current row count,
                    // and only runs when the tree produced new data.
                    this.table.SendReplaceDataEvent(this.primaryKeyConstructor.Mapping, this.table.RowCount, false, false);
                }

                HashSet<DataColumnProducer> pendingProducers;
                TransactionContext.TryGetInfo(DataManager.LoadTransactionMarker, "PendingProducers", out pendingProducers);
                pendingProducers.Remove(this.table.Producer);

                var loadReport = dataManager.LoadReport;

                // Reports invalid columns first, then caches the distinct value count, and for
                // tables that are not external the distinct values of every column.
                loadReport.AddInvalidColumns(this.table);
                this.table.TryCacheDistinctValueCount();
                if (!this.table.IsExternal)
                {
                    foreach (var c in this.table.Columns)
                    {
                        c.TryCacheDistinctValues();
                    }
                }
                // Validation and the end of refreshing come after all caching. The table progress
                // is finished last.
                this.table.ValidateColumnOwnership();
                this.table.Refreshing = false;
                if (this.tableProgress != null)
                {
                    this.tableProgress.ExplicitlySetFinished();
                }
            }

            public override void ForceColumnsRuntimeProperty()
            {
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void ExplicitlySetCanceled()
            {
                if (this.tableProgress != null)
                {
                    this.tableProgress.ExplicitlySetCanceled();
                }
            }

            public override void Dispose()
            {
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }
        }

        /// <summary>
        /// Runs once the table's producer tree has loaded. It updates the table's low-level id and,
        /// when new tree data arrived, reconciles the columns with the producer and builds the
        /// primary key mapping.
        /// </summary>
        private sealed class TreeFinalizer : LoadableEntity
        {
            /// <summary>
            /// The table's top producer. Its mapped entity, the top tree entity, is this
            /// finalizer's only input.
            /// </summary>
            private readonly DataColumnProducer topTreeEntity;
            private readonly DataTable table;
            private readonly PrimaryKeyConstructor primaryKeyConstructor;
            private bool hasLoadedNewTreeData;

            public TreeFinalizer(DataColumnProducer topTreeEntity, DataTable table, PrimaryKeyConstructor primaryKeyConstructor)
            {
                this.topTreeEntity = topTreeEntity;
                this.table = table;
                this.primaryKeyConstructor = primaryKeyConstructor;
            }

            /// <summary>
            /// False, because this is the finalizer the column-level entities wait for.
            /// </summary>
            protected override bool IsDependentOnTreeFinalizer
            {
                get { return false; }
            }

            public override void Cancel()
            {
                throw ExceptionHelper.InvalidOperation("Did not expect the tree finalizer to get cancelled since it always runs on the application thread");
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // Records whether any tree producer of this table reported new data during this
                // load.
                this.hasLoadedNewTreeData = loadInfo.HasLoadedNewTreeData(this.table);
                onFinished(null);
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield return this.topTreeEntity;
            }

            public override void ApplyResult(DataManager dataManager)
            {
                // Runs every time, even when no new data was loaded.
                this.table.UpdateLowLevelId();

                if (!hasLoadedNewTreeData)
                {
                    return;
                }

                var loadReport = dataManager.LoadReport;
                // Reconciles the table's columns with the producer's output by renaming and
                // reordering to match, prompting for matches if needed, and matching by producer
                // column name where applicable.
                var newCachedValues = table.ColumnProducerChanged(ColumnsChangedBehavior.RenameColumnsToMatchProducer | ColumnsChangedBehavior.ReorderColumnsToMatchProducer | ColumnsChangedBehavior.PromptForMatchIfNeeded, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
                // The values returned by the reconciliation are recorded in the load report
                // against this table.
                loadReport.AddTableChanges(newCachedValues, table);

                // The mapping is built only after the columns are reconciled. Tags entities and
                // TableFinalizer read it afterwards.
                this.primaryKeyConstructor.Init(this.table);
            }

            public override void ForceColumnsRuntimeProperty()
            {
                // Only source columns are checked here. Non-tree columns run the same check in
                // NonTreeColumnLoadableEntity.
                foreach (var c in this.table.Columns.Where(c => c.Source.IsSourceColumn))
                {
                    c.EnsureInvariantHolds(DataColumn.PropertyNames.DataType);
                }
            }

            public override void UpdateDataPropertyRegistrySnapshot(DataPropertyRegistrySnapshot snapshot)
            {
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }

            public override IEnumerable<PromptRequest> GetPromptRequests(DataLoadSettings loadSettings)
            {
                yield break;
            }
        }
        
        /// <summary>
        /// Refreshes an external producer's non-table-defining part synchronously on the
        /// application thread, passing an empty callback.
        /// </summary>
        private sealed class ExternalNonTreeLoadableEntity : NonTreeColumnLoadableEntity
        {
            private readonly ExternalColumnProducer producer;

            public ExternalNonTreeLoadableEntity(ExternalColumnProducer producer, DataColumn column)
                : base(column)
            {
                this.producer = producer;
            }

            public override void StartExecuting(Snapshot<DataManager> dataManagerSnapshot, AsyncLoadInfo loadInfo, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished, LoadableEntityBusyToken busyToken)
            {
                // The refresh runs before onFinished, so it has returned by the time completion is
                // reported.
                this.producer.RefreshNonTableDefiningProducer(() => { });
                onFinished(null);
            }

            public override void Cancel()
            {
                throw ExceptionHelper.InvalidOperation("Did not expect external column producer non tree entity to get cancelled since it always runs on the application thread");
            }

            protected override IEnumerable<IDependentComponent> GetInputDependentComponents()
            {
                yield break;
            }

            public override void ApplyResult(DataManager dataManager)
            {
            }

            protected override void ForceColumnsRuntimePropertyCore()
            {
                this.producer.ForceColumnsRuntimeProperty();
            }

            public override void ExplicitlySetCanceled()
            {
            }

            public override void Dispose()
            {
            }
        }

        /// <summary>
        /// For every column, creates its non-tree entity or maps the column to the tree finalizer.
        /// A reused calculation entity is not added to tableEntities again, but the column is still
        /// mapped to it. For example, a calculation producing X and Y adds one entity and maps both
        /// X and Y to it. Dictionary.Add throws if a column is already mapped.
        /// </summary>
        public static void CreateForNonTreeColumns(DataTable table, MonitorableProgress tableProgress, LoadableEntity treeFinalizer, List<LoadableEntity> tableEntities, Dictionary<IDependentComponent, LoadableEntity> dependentComponentToEntity, PrimaryKeyConstructor primaryKeyConstructor, bool tableIsEmbedded)
        {
            // Reference equality, so two distinct Calculation objects never share an entity even
            // if they compare equal.
            var seenCalculations = new Dictionary<Calculation, CalculationNonTreeLoadableEntity>(ReferenceEqualityComparer<Calculation>.Default);

            foreach (var c in table.Columns)
            {
                // A new creator per column, because each creator carries that column and its own
                // duplicate flag.
                var creator = new LoadableEntitySideColumnCreator(tableProgress, c, seenCalculations, primaryKeyConstructor, tableIsEmbedded);
                var entity = c.Source.Accept(creator);
                if (entity != null)
                {
                    if (!creator.IsDuplicate)
                    {
                        tableEntities.Add(entity);
                    }
                    dependentComponentToEntity.Add(c, entity);
                }
                else
                {
                    dependentComponentToEntity.Add(c, treeFinalizer);
                }
            }
        }

        /// <summary>
        /// Visits a table's producer tree depth first. Composite producers visit their inputs
        /// before creating themselves, so child entities appear earlier in loadables. Every created
        /// entity is mapped from its producer, and Dictionary.Add throws on a producer already
        /// present.
        /// </summary>
        private sealed class TreeProducerLoadableEntityCreator : IDataColumnProducerVisitor<TreeProducerLoadableEntity>
        {
            private readonly List<LoadableEntity> loadables;
            private readonly MonitorableProgress parentProgress;
            private readonly CxxSession session;
            private readonly GlobalMethodRegistry globalMethodRegistry;
            private readonly IPendingViewRequestsTrackerService trackerService;
            private readonly Dictionary<IDependentComponent, LoadableEntity> dependentComponentToEntity;

            public TreeProducerLoadableEntityCreator(List<LoadableEntity> loadables, MonitorableProgress parentProgress, CxxSession session,
                GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService, Dictionary<IDependentComponent, LoadableEntity> dependentComponentToEntity)
            {
                this.loadables = loadables;
                this.parentProgress = parentProgress;
                this.session = session;
                this.globalMethodRegistry = globalMethodRegistry;
                this.trackerService = trackerService;
                this.dependentComponentToEntity = dependentComponentToEntity;
            }

            public TreeProducerLoadableEntity Visit(AddColumnsColumnProducer producer)
            {
                // Children are visited first, and their entities are passed in so StartExecuting
                // can read their results.
                var original = producer.OriginalData.Accept(this);
                var added = producer.AddedData.Accept(this);
                var entity = new AddColumnsColumnProducerLoadableEntity(producer, original, added, this.parentProgress, this.session, this.globalMethodRegistry, trackerService);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(AddRowsColumnProducer producer)
            {
                var original = producer.OriginalData.Accept(this);
                var added = producer.AddedData.Accept(this);
                var entity = new AddRowsColumnProducerLoadableEntity(producer, original, added, this.parentProgress, this.session, this.globalMethodRegistry, trackerService);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }
            
            /// <summary>
            /// Calculated columns are built by the side-column creator, so reaching one here is an
            /// error.
            /// </summary>
            public TreeProducerLoadableEntity Visit(CalculatedColumnProducer producer)
            {
                throw ExceptionHelper.InvalidOperation("Calculated columns should be handled through the non tree column creator");
            }

            public TreeProducerLoadableEntity Visit(CalculationColumnProducer producer)
            {
                var entity = new CalculationColumnProducerTreeLoadableEntity(producer);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(ConnectorImportColumnProducer producer)
            {
                var entity = ConnectorImportLoadableEntity.Create(producer, this.parentProgress, this.session, this.globalMethodRegistry, trackerService);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }
            
            public TreeProducerLoadableEntity Visit(ConnectorInDbDataOnDemandColumnProducer producer)
            {
                var entity = new ConnectorInDbDataOnDemandLoadableEntity(producer);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(DataAccessColumnProducer producer)
            {
                var entity = new ConnectorInDbLoadableEntity(producer);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(DataOnDemandColumnProducer producer)
            {
                var entity = new DataOnDemandColumnProducerLoadableEntity(producer);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(DataTableDataSourceColumnProducer producer)
            {
                var entity = DataTableDataSourceLoadableEntity.Create(producer, this.parentProgress, this.session, this.globalMethodRegistry, trackerService);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(DataTransformationColumnProducer producer)
            {
                var original = producer.OriginalData.Accept(this);
                var entity = new TransformationProducerLoadableEntity(producer, original, this.parentProgress, this.session, this.globalMethodRegistry, trackerService);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(DataViewColumnProducer producer)
            {
                // Data view producers are rejected outright during parallel load.
                throw ExceptionHelper.NotSupported("Unexpectedly found data view column producer while loading data in parallel. This indicates a file so old it is not supported by parallel load.");
            }

            public TreeProducerLoadableEntity Visit(ExternalColumnProducer producer)
            {
                var entity = new ExternalColumnProducerTreeLoadableEntity(producer);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(FrozenColumnProducer producer)
            {
                var entity = new FrozenColumnProducerLoadableEntity(producer);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            /// <summary>
            /// Hierarchy columns are handled by the side-column creator, so reaching one here is an
            /// error.
            /// </summary>
            public TreeProducerLoadableEntity Visit(HierarchyColumnProducer producer)
            {
                throw ExceptionHelper.InvalidOperation("Hierarchies should be handled through the non tree column creator");
            }

            public TreeProducerLoadableEntity Visit(RemoveColumnsColumnProducer producer)
            {
                // The input is exposed as Producer, and its entity becomes the input whose view is
                // trimmed.
                var input = producer.Producer.Accept(this);
                var entity = new RemoveColumnsColumnProducerLoadableEntity(producer, input, this.parentProgress, this.globalMethodRegistry, this.session);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(RemoveRowsColumnProducer producer)
            {
                // OriginalData is visited only to create and map its entities. The returned entity
                // is not kept because this entity takes only the producer.
                producer.OriginalData.Accept(this);
                var entity = new RemoveRowsColumnProducerLoadableEntity(producer);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }

            public TreeProducerLoadableEntity Visit(SourceColumnProducer producer)
            {
                var entity = SourceColumnProducerLoadableEntity.Create(producer, this.parentProgress, this.session, this.globalMethodRegistry, trackerService);
                this.loadables.Add(entity);
                this.dependentComponentToEntity.Add(producer, entity);
                return entity;
            }
        }

        /// <summary>
        /// Creates the tree based loadable entities from the producer of the data table, followed by the tree finalizer of the table.
        /// </summary>
        /// <param name="dataTable">The table in which the producer resides.</param>
        /// <param name="loadables">The list of loadables entities to which we should add new entities.</param>
        /// <param name="parentProgress">The parent progress</param>
        /// <param name="session">The session used when loading the table.</param>
        /// <param name="globalMethodRegistry">The global method registry.</param>
        /// <param name="trackerService">The pending view requests tracker service.</param>
        /// <param name="dependentComponentToEntity">The dependent component to loadable entity that we uses to map a column to its corresponding infospace.</param>
        /// <param name="primaryKeyConstructor">Container class for table primary key after load is done. </param>
        /// <param name="treeFinalizer">outputs a the loadable entity needed to finalize the construction of the table.</param>
        public static TreeProducerLoadableEntity CreateForLinkedDataTable(DataTable dataTable, List<LoadableEntity> loadables, MonitorableProgress parentProgress, CxxSession session,
            GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService, Dictionary<IDependentComponent, LoadableEntity> dependentComponentToEntity, PrimaryKeyConstructor primaryKeyConstructor,
            out LoadableEntity treeFinalizer)
        {
            // Visiting the table's producer creates the entities of the whole tree, children
            // first, in loadables.
            var topTreeLoadableEntity = dataTable.Producer.Accept(new TreeProducerLoadableEntityCreator(loadables, parentProgress, session, globalMethodRegistry, trackerService, dependentComponentToEntity));

            // Added after every tree entity, and wired to the table's producer, which is mapped to
            // the top tree entity.
            treeFinalizer = new TreeFinalizer(dataTable.Producer, dataTable, primaryKeyConstructor);
            loadables.Add(treeFinalizer);

            return topTreeLoadableEntity;
        }

        /// <summary>
        /// Embedded tables get one placeholder entity for the table's producer and a tree finalizer
        /// without a primary key constructor.
        /// </summary>
        public static TreeProducerLoadableEntity CreateForEmbeddedDataTable(DataTable dataTable, List<LoadableEntity> loadables, out LoadableEntity treeFinalizer)
        {
            var loadableEntity = new EmbeddedDataTableLoadableEntity(dataTable);
            loadables.Add(loadableEntity);

            treeFinalizer = new TreeFinalizer(dataTable.Producer, dataTable, null);
            loadables.Add(treeFinalizer);

            return loadableEntity;
        }

        /// <summary>
        /// The table finalizer is returned without being added to any list, so the caller decides
        /// where it goes.
        /// </summary>
        public static LoadableEntity CreateTableFinalizer(DataTable table, MonitorableProgress tableProgress, LoadableEntity.PrimaryKeyConstructor primaryKeyConstructor)
        {
            return new TableFinalizer(table, tableProgress, primaryKeyConstructor);
        }

        /// <summary>
        /// Entities this one depends on, as computed by InitDependencies. It is null before that
        /// call.
        /// </summary>
        public ImmutableList<LoadableEntity> Inputs
        {
            get { return this.inputs; }
        }

        /// <summary>
        /// Computes Inputs. Each component this entity reads is replaced by its mapped entity, and
        /// an unmapped component is replaced by its hard dependencies, searched recursively until
        /// mapped ones are found. For example, an unmapped column whose hard dependency is producer
        /// P, mapped to entity E, contributes E.
        /// </summary>
        public void InitDependencies(Dictionary<IDependentComponent, LoadableEntity> dependentComponentToEntities, Dictionary<LoadableEntity, DataTable> entityToDataTables, Dictionary<DataTable, LoadableEntity> tableToTreeFinalizer)
        {
            // Reference equality makes an entity reached through several components count only
            // once.
            var dependencies = new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default);
            
            void AddFirstDependentEntities(IEnumerable<IDependentComponent> dependentComponents)
            {
                foreach (var dependendComponent in dependentComponents)
                {
                    LoadableEntity dependnedEntity;
                    if (dependentComponentToEntities.TryGetValue(dependendComponent, out dependnedEntity))
                    {
                        dependencies.Add(dependnedEntity);
                    }
                    else
                    {
                        AddFirstDependentEntities(dependendComponent.GetHardDependencies());
                    }
                }
            }

            // entityToDataTables must hold this entity and tableToTreeFinalizer its table,
            // otherwise the indexers throw KeyNotFoundException.
            if (this.IsDependentOnTreeFinalizer)
            {
                dependencies.Add(tableToTreeFinalizer[entityToDataTables[this]]);
            }

            AddFirstDependentEntities(GetInputDependentComponents());

            // The order of Inputs follows the set's enumeration, not the order in which components
            // were found.
            this.inputs = new ImmutableList<LoadableEntity>(dependencies);
        }

        /// <summary>
        /// No limitations by default. Only source column entities register themselves by
        /// information link data source id.
        /// </summary>
        public virtual void InitLimitations(Dictionary<Guid, HashSet<LoadableEntity>> informationLinkDataSourceToEntities)
        {
        }

        /// <summary>
        /// Convenience overload that runs the executor without its own progress.
        /// </summary>
        protected static void StartBackgroundTaskFromApplicationThread(Action executor, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished)
        {
            StartBackgroundTaskFromApplicationThread(executor, null, applicationThreadSettings, onFinished);
        }

        /// <summary>
        /// Runs the executor on a new long-running task under the application thread settings'
        /// impersonation. The given progress, or an IgnoringReportsProgress when it is null, serves
        /// as ProgressService.CurrentProgress. Success is reported with onFinished(null), and an
        /// exception that reaches the outer catch is passed to onFinished.
        /// </summary>
        internal static void StartBackgroundTaskFromApplicationThread(Action executor, MonitorableProgress executorProgress, ApplicationThreadSettings applicationThreadSettings, Action<Exception> onFinished)
        {
            // Must be called on the application thread, even though the work itself runs
            // elsewhere.
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            var task = new Task(() =>
            {
                try
                {
                    // The thread's previous current progress is restored in finally, so the task
                    // leaves the ambient progress as it found it.
                    var previousProgress = ProgressService.CurrentProgress;
                    try
                    {
                        applicationThreadSettings.ImpersonateWithNoCheck(() =>
                        {
                            // A null progress becomes an IgnoringReportsProgress, so the executor
                            // can always report progress.
                            var progress = (Progress)executorProgress ?? new IgnoringReportsProgress();
                            ProgressService.CurrentProgress = progress;
                            progress.Start(executor);
                            onFinished(null);
                        });
                    }
                    finally
                    {
                        ProgressService.CurrentProgress = previousProgress;
                    }
                }
                catch (Exception ex)
                {
                    onFinished(ex);
                }
            }, TaskCreationOptions.LongRunning);
            // The task is started immediately. Completion is signalled only through onFinished.
            task.Start();
        }
    }
}
