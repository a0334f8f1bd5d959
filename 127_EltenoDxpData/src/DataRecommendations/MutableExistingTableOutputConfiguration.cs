/*
 * Models output that goes into a table already in the document: rows or columns added to it, or
 * its data or data source replaced. Each instance keeps the target table, the producer being
 * written to, a reference-counted loading view of that producer and optional view metadata.
 * CreateInitialTarget combines these into an ExistingProducerTarget. Factories that receive an
 * existing loading view increase its count before storing it, and Dispose decreases it. When a
 * replace item is removed from an external table, the remaining items move into a new-table
 * configuration inserted just before this one.
 */
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using ExistingViewLoadingView = Elteno.Dxp.Data.AsyncImport.ExistingViewLoadingView;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal class MutableExistingTableOutputConfiguration : MutableAddDataOutputConfiguration
    {
        /// <summary>
        /// View metadata of the target producer. It is null when built for replacement or from an
        /// external table.
        /// </summary>
        private readonly Persistence.CxxViewResult targetMetadata;

        private MutableExistingTableOutputConfiguration(IEnumerable<MutableConfigurationItem> items,  DataTable dataTable, DataColumnProducer target, Elteno.Dxp.Internal.Utilities.ReferenceCounted<LoadingView> targetProducerLoadingView, bool isRecommended, Persistence.CxxViewResult targetMetadata) :
            base(items, false, dataTable.Name, false, isRecommended)
        {
            this.DataTable = dataTable;
            this.TargetProducer = target;
            this.TargetProducerLoadingView = targetProducerLoadingView;
            this.targetMetadata = targetMetadata;
        }

        public override AddDataOutputConfiguration CreateImmutableClone()
        {
            return ExistingTableOutputConfiguration.CloneFromMutable(this);
        }

        public static MutableExistingTableOutputConfiguration CloneFromImmutable(ExistingTableOutputConfiguration outputConfig)
        {
            List<MutableConfigurationItem> outputItems = new List<MutableConfigurationItem>();
            foreach (var item in outputConfig.ConfigurationItems)
            {
                outputItems.Add(item.CreateMutableClone());
            }
            // The clone shares the immutable configuration's loading view, so the count is raised
            // to keep the view alive until this clone's Dispose lowers it again.
            Elteno.Dxp.Internal.Utilities.ReferenceCounted<LoadingView> loadingView = outputConfig.TargetProducerLoadingView;
            loadingView.IncreaseReferenceCount();
            Persistence.CxxViewResult targetMeta = outputConfig.TargetMetadata;
            return new MutableExistingTableOutputConfiguration(outputItems, outputConfig.DataTable, outputConfig.TargetProducer, loadingView, outputConfig.IsRecommended, targetMeta);
        }

        /// <summary>
        /// Replaces the whole table: the table's own producer is the target, and the action is a
        /// ReplaceTableAction built from the table's session and method registry services.
        /// </summary>
        public static MutableExistingTableOutputConfiguration CreateForReplaceDataTable(DataTable dataTable, AddDataInput input)
        {
            CxxSession session = dataTable.Context.GetService<CxxSession>();
            GlobalMethodRegistry registry = dataTable.Context.GetService<GlobalMethodRegistry>();

            return CreateForReplaceData(dataTable, dataTable.Producer, input, new ReplaceTableAction(dataTable, session, registry));
        }

        protected override void SetReplaceDataTableAction(Pair<Internal.Utilities.ReferenceCounted<AddDataInput>, Persistence.CxxViewResult> inputAndOptionalMetadata, DataManager dataManager)
        {
            // Only allowed on an empty configuration, so the replace item becomes item 0, which is
            // the index then passed to Invalidate.
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(IsEmpty, "Expected an empty existing data table");
            ReplaceTableAction action = new ReplaceTableAction(DataTable, DataTable.Context.GetService<CxxSession>(), DataTable.Context.GetService<GlobalMethodRegistry>());
            var item = MutableConfigurationItem.CreateWithClonedInput(inputAndOptionalMetadata, action, null, dataManager);
            this.ConfigurationItems.Add(item);
            Invalidate(0, dataManager, false);
        }

        /// <summary>
        /// Replaces only the data source: sourceProducer becomes the target, and it need not be the
        /// table's own producer.
        /// </summary>
        public static MutableExistingTableOutputConfiguration CreateForReplaceDataSource(DataTable dataTable, DataColumnProducer sourceProducer, AddDataInput input)
        {
            CxxSession session = dataTable.Context.GetService<CxxSession>();
            GlobalMethodRegistry registry = dataTable.Context.GetService<GlobalMethodRegistry>();

            return CreateForReplaceData(dataTable, sourceProducer, input, new ReplaceDataSourceAction(session, registry));
        }


        private static MutableExistingTableOutputConfiguration CreateForReplaceData(DataTable dataTable, DataColumnProducer target, AddDataInput input, AddDataOutputAction action)
        {
            // The target's loading view is a ReplaceDataLoadingView, whose read members throw,
            // because the existing data is to be replaced and must not be read.
            var replaceLoadingView = new Elteno.Dxp.Internal.Utilities.ReferenceCounted<LoadingView>(new ReplaceDataLoadingView(target.Context.GetService<IPendingViewRequestsTrackerService>()));
            // The item's target wraps the same view object that this configuration keeps counted,
            // with null metadata.
            MutableConfigurationItem item = MutableConfigurationItem.Create(input, outputAction: action, target: new ExistingProducerTarget(target, replaceLoadingView.Value, null), dataManager: dataTable.Context.GetService<DataManager>());

            return new MutableExistingTableOutputConfiguration(new[] { item }, dataTable, target, replaceLoadingView, false, null);
        }

        public static MutableExistingTableOutputConfiguration CreateEmpty(DataColumnProducer target, Elteno.Dxp.Internal.Utilities.ReferenceCounted<LoadingView> loadingView, Persistence.CxxViewResult targetMeta)
        {
            // The caller keeps its own reference and this instance takes an extra one, which
            // Dispose releases.
            loadingView.IncreaseReferenceCount();
            // The table is found as an ancestor of the target producer's context.
            return new MutableExistingTableOutputConfiguration(Array.Empty<MutableConfigurationItem>(), target.Context.GetAncestor<DataTable>(), target, loadingView, false, targetMeta);
        }

        public static MutableExistingTableOutputConfiguration CreateEmpty(DataTable dataTable)
        {
            // The decrease queued here balances the increase made by the inner CreateEmpty. It
            // runs when the block ends, even if fetching metadata throws.
            using (var toDispose = new DisposableCollection())
            {
                Elteno.Dxp.Internal.Utilities.ReferenceCounted<LoadingView> loadingView;
                // External tables get the read-refusing ReplaceDataLoadingView; other tables get
                // an ExistingViewLoadingView over their own producer, created with automatic
                // start.
                if (dataTable.IsExternal)
                {
                    loadingView = new Elteno.Dxp.Internal.Utilities.ReferenceCounted<LoadingView>(new ReplaceDataLoadingView(dataTable.Context.GetService<IPendingViewRequestsTrackerService>()));
                }
                else
                {
                    loadingView = new Elteno.Dxp.Internal.Utilities.ReferenceCounted<LoadingView>(ExistingViewLoadingView.CreateFromProducerWithAutomaticStart(dataTable.Producer));
                }
                toDispose.Add(() => loadingView.DecreaseReferenceCount());

                // Metadata is fetched only for tables that are not external, by running the view's
                // GetMetadata through AsyncExecutor with the prompt service; external tables get
                // null.
                var targetMeta = dataTable.IsExternal ? null : AsyncExecutor.Execute(dataTable.Context.GetService<Framework.ApplicationModel.PromptService>(), loadingView.Value.GetMetadata);
                return CreateEmpty(dataTable.Producer, loadingView, targetMeta);
            }
        }

        public DataTable DataTable { get; }
        public DataColumnProducer TargetProducer{ get; }
        public Elteno.Dxp.Internal.Utilities.ReferenceCounted<LoadingView> TargetProducerLoadingView { get; }

        public override bool CreatesNewTable => false;

        public override bool ShouldBeRemovedIfEmpty => false;

        public Persistence.CxxViewResult TargetMetadata => targetMetadata;

        public override void ChangeActionToReplaceDataTable(int index, Access.AddData.IAddDataEngine engine)
        {
            var item = ConfigurationItems[index];
            // Only item 0 may switch to replace, and only from an add-rows or add-columns action.
            // The action is swapped on the existing item and Invalidate is called from that index.
            Internal.Utilities.Robustness.Validate(index == 0, "Only the first item can be set as replace data");
            Internal.Utilities.Robustness.Validate(item.OutputAction.AddDataOutputType == AddDataOutputType.Columns || item.OutputAction.AddDataOutputType == AddDataOutputType.Rows, "Expected change from add rows or add columns.");
            ReplaceTableAction action = new ReplaceTableAction(DataTable, DataTable.Context.GetService<CxxSession>(), DataTable.Context.GetService<GlobalMethodRegistry>());
            item.ReplaceOutputAction(action);
            Invalidate(index, engine.DataManager, false);
        }

        protected override AddDataTarget CreateInitialTarget()
        {
            // Each call builds a fresh target from the stored producer, the loading view's current
            // value and the stored metadata.
            return new ExistingProducerTarget(this.TargetProducer, this.TargetProducerLoadingView.Value, targetMetadata);
        }

        protected override void HandleFirstConfigurationItemRemoved(Access.AddData.IAddDataEngine engine, MutableAddDataOutputConfigurationCollection collection, UniqueNameCreator makeUniqueName, MutableConfigurationItem removedItem, DisposableCollection toDispose)
        {
            // Nothing happens if the configuration is now empty, if the removed item was not a
            // replace, or if the table is not external.
            if (ConfigurationItems.Count > 0)
            {
                if (removedItem.OutputAction.AddDataOutputType == AddDataOutputType.Replace)
                {
                    if (DataTable.IsExternal)
                    {
                        //if a change to external data table was removed then recreate all output configurations as now external table
                        var next = ConfigurationItems[0]; 

                        // The new configuration is named after the next item's suggested table
                        // name, made unique by makeUniqueName. It is inserted just before this
                        // configuration, so the output order is kept.
                        MutableNewTableOutputConfiguration newOutputConfiguration = MutableNewTableOutputConfiguration.CreateEmpty(makeUniqueName.Invoke(engine.DataManager, null, next.Input.SuggestedTableName));
                        collection.Insert(collection.IndexOf(this), newOutputConfiguration);
                        // The promoted item now creates the new table, so its action becomes
                        // AddTableAction; the items after it keep their actions.
                        next.ReplaceOutputAction(new AddTableAction(engine.DataManager, 100));
                        newOutputConfiguration.ConfigurationItems.Add(next);
                        // Items are moved, not copied. Example: with items [Replace, Rows A,
                        // Columns B], removing Replace gives the new table [A as AddTable, B] and
                        // leaves this configuration empty.
                        ConfigurationItems.RemoveAt(0);
                        newOutputConfiguration.ConfigurationItems.AddRange(ConfigurationItems);
                        ConfigurationItems.Clear();

                        newOutputConfiguration.Invalidate(0, engine.DataManager, false);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first, and then the loading view reference held by this instance
            // is released.
            base.Dispose(disposing);
            if (disposing)
            {
                TargetProducerLoadingView.DecreaseReferenceCount();
            }
        }

        /// <summary>
        /// Loading view for data that is about to be replaced. Reading its full view or its rows
        /// throws InvalidOperationException, it reports no origin column, and it never replaces a
        /// child view.
        /// </summary>
        private class ReplaceDataLoadingView : LoadingView
        {
            public ReplaceDataLoadingView(IPendingViewRequestsTrackerService trackerService) : base(trackerService)
            {
            }

            public override Persistence.CxxViewResult FullView => throw new InvalidOperationException("Attempt to get full view from data that should be replaced.");

            public override AsyncTree.AsyncResult<Persistence.CxxViewResult> GetAtLeastFirstNRowsView(ProgressHandler currentSubTree, ulong minimumRows, LoadingViewRequestOptions options)
            {
                throw new InvalidOperationException("Attempt to read data that should be replaced.");
            }

            public override string SuggestedOriginColumnName => null;

            public override bool TryGetAddRowsOriginColumn(out string columnName)
            {
                columnName = null;
                return false;
            }

            /// <summary>
            /// Holds nothing of its own to release.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
            }

            internal override bool ReplaceChildWith(LoadingView oldChild, LoadingView newChild)
            {
                return false;
            }
        }
    }
}
