namespace Elteno.Dxp.Data
{
    using log4net;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.AsyncImport;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Import;
    using Elteno.Dxp.Data.Properties;
    using Elteno.Dxp.Data.Selections;
    using Elteno.Dxp.Data.Transformations;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Each node is created and restored through named undoable properties, and all three are
    /// written again in GetObjectData.
    /// </summary>
    [Serializable, NotPersisted, DoNotUseOutsideAssembly]
    internal class TranslatedPartialSelectionsList : DocumentNode
    {
        /// <summary>
        /// Owns the partial selections created by Add: combined roots, empty placeholders and
        /// translated selections. Add prunes it down to what the current root depends on.
        /// </summary>
        private readonly UndoableList<PartialSelection> selections;
        /// <summary>
        /// Latest combined selection. It stays null until the first Add.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<PartialSelection> root;
        /// <summary>
        /// Maps a table id to the translated or empty selection for a table other than the root's
        /// table. It is cleared and rebuilt on every Add after the first.
        /// </summary>
        private readonly UndoableDictionary<Guid, NameMappers.PartialSelectionReference> tableToResult;

        public TranslatedPartialSelectionsList()
        {
            base.CreateProperty<PartialSelection>(PropertyNames.Selections, out this.selections);
            base.CreateProperty<PartialSelection>(PropertyNames.Root, out this.root, null);
            base.CreateProperty<Guid, NameMappers.PartialSelectionReference>(PropertyNames.TableToResult, out this.tableToResult);
        }

        /// <summary>
        /// Reads back the same three property names that GetObjectData writes.
        /// </summary>
        private TranslatedPartialSelectionsList(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            base.DeserializeProperty<PartialSelection>(info, context, PropertyNames.Selections, out this.selections);
            base.DeserializeProperty<PartialSelection>(info, context, PropertyNames.Root, out this.root);
            base.DeserializeProperty<Guid, NameMappers.PartialSelectionReference>(info, context, PropertyNames.TableToResult, out this.tableToResult);
        }

        /// <summary>
        /// The first call only sets the root, then translates it. Later calls pick a base
        /// selection, remove the stored selections the base does not depend on, and combine the
        /// base with the new selection into a new root. Every call then rebuilds a selection for
        /// each other table in the group.
        /// </summary>
        public void Add(PartialSelection selection)
        {
            DataTable table = selection.Table;
            DataSelection ancestor = base.Context.GetAncestor<DataSelection>();
            DataTableCollection collection = table.Context.GetAncestor<DataTableCollection>();
            if (this.root.Value == null)
            {
                this.root.Value = selection;
            }
            else
            {
                PartialSelection root = this.root.Value;
                // Starts as every stored selection, compared by reference. Whatever remains in
                // this set after the branches below is removed from the list.
                HashSet<PartialSelection> source = new HashSet<PartialSelection>(this.selections, ReferenceEqualityComparer<PartialSelection>.Default);
                // When the new selection is on the root's table, the current root is the base and
                // its dependencies are kept.
                if (ReferenceEquals(root.Table, table))
                {
                    HashSet<PartialSelection> dependencies = new HashSet<PartialSelection>(ReferenceEqualityComparer<PartialSelection>.Default);
                    root.GetDependencies(dependencies);
                    source.RemoveAll(dependencies);
                }
                else
                {
                    IList<DataTableCollection.Edge> edges;
                    // When the root's table can reach the new table, the base is the selection
                    // translated to the new table by the previous Add. The map is read here,
                    // before it is cleared below.
                    if (collection.GetRoute(root.Table, table, ancestor, out edges))
                    {
                        root = this.tableToResult[table.Id].Selection;
                        HashSet<PartialSelection> dependencies = new HashSet<PartialSelection>(ReferenceEqualityComparer<PartialSelection>.Default);
                        root.GetDependencies(dependencies);
                        source.RemoveAll(dependencies);
                    }
                    else
                    {
                        // When the new table cannot be reached, the base is an empty Replace
                        // selection on the new table. It is added after the source set was built,
                        // so it survives the removal below, while none of the earlier selections
                        // do.
                        root = new PartialExplicitSelection(table, DataSelectionOperation.Replace, Elteno.Dxp.Data.Selections.Selection.CreateEmpty());
                        this.selections.Add(root);
                    }
                }
                this.selections.RemoveAll(new Predicate<PartialSelection>(source.Contains));
                // Old translations describe the previous root, so they are dropped and rebuilt
                // from the new root in the loop below.
                this.tableToResult.Clear();
                CombinedPartialSelection item = new CombinedPartialSelection(root, selection);
                this.selections.Add(item);
                this.root.Value = item;
            }
            // Example: a group of A, B and C with root on A and routes A→B and A→B→C. For B, B has
            // no selection yet and A resolves to the root, so T(root, A→B) is created and mapped
            // to B. For C, the step A→B reuses T(root, A→B), then T(T(root, A→B), B→C) is created
            // and mapped to C.
            foreach (DataTable otherTable in table.TableGroup.Tables)
            {
                if (!ReferenceEquals(otherTable, table))
                {
                    // Each target table starts from the root, and this value moves one step along
                    // the route per edge.
                    PartialSelection previousSelection = this.root.Value;
                    IList<DataTableCollection.Edge> route;
                    if (!collection.GetRoute(table, otherTable, ancestor, out route))
                    {
                        // An unreachable table gets an empty selection that uses the root's
                        // operation, so lookups for it still succeed.
                        PartialExplicitSelection emptySelection = new PartialExplicitSelection(otherTable, previousSelection.SelectionOperation, Elteno.Dxp.Data.Selections.Selection.CreateEmpty());
                        this.selections.Add(emptySelection);
                        this.tableToResult.Add(otherTable.Id, NameMappers.PartialSelectionReference.Create(emptySelection));
                    }
                    else
                    {
                        // The query casts each edge in the route, so every edge must be a
                        // table-to-table edge.
                        foreach (DataTableCollection.EdgeTableToTable edge in from DataTableCollection.EdgeTableToTable p in route
                            select p)
                        {
                            PartialSelection stepSelection;
                            // When the target table already has a selection (the root's table or
                            // one met on an earlier route), it is reused, so shared route prefixes
                            // are translated only once.
                            if (!this.TryGetPartialSelection(edge.ToNode, out stepSelection))
                            {
                                // This lookup only checks that the step's source table was already
                                // resolved. The translation itself starts from previousSelection.
                                if (!this.TryGetPartialSelection(edge.FromNode, out stepSelection))
                                {
                                    throw new InvalidOperationException();
                                }
                                stepSelection = TranslatedPartialSelection.Create(previousSelection, edge.Relation);
                                this.selections.Add(stepSelection);
                                this.tableToResult.Add(edge.ToNode.Id, NameMappers.PartialSelectionReference.Create(stepSelection));
                            }
                            previousSelection = stepSelection;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Names under which the three properties are created, stored and watched.
        /// </summary>
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Root = CreatePropertyName("Root");
            public static readonly PropertyName Selections = CreatePropertyName("Selections");
            public static readonly PropertyName TableToResult = CreatePropertyName("TableToResult");
        }

        /// <summary>
        /// Collects what GetDependencies gives for the target table's selection. It returns an
        /// empty list when the table is null or has no selection.
        /// </summary>
        private IEnumerable<PartialSelection> EnumerateSelections(DataTable targetTable)
        {
            List<PartialSelection> list = new List<PartialSelection>();
            if ((targetTable != null) && this.TryGetPartialSelection(targetTable, out PartialSelection selection))
            {
                selection.GetDependencies(list);
            }
            return list;
        }

        /// <summary>
        /// Writes the same three names that the deserialization constructor reads.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            base.SerializeProperty<PartialSelection>(info, context, this.selections);
            base.SerializeProperty<PartialSelection>(info, context, this.root);
            base.SerializeProperty<Guid, NameMappers.PartialSelectionReference>(info, context, this.tableToResult);
        }

        private static StreamingSubscriptionHandle SubscribeToPartialSelection(PartialSelection node) => 
            node.SubscribeToStreamingData();

        /// <summary>
        /// Counts as broken when selections exist without a root, when the root is broken, or when
        /// any stored selection is broken. An empty list with no root is not broken.
        /// </summary>
        public bool IsBroken()
        {
            if ((this.selections.Count > 0) && (this.root.Value == null))
            {
                return true;
            }
            return (((this.root.Value != null) && this.root.Value.IsBroken()) || this.selections.Any<PartialSelection>(s => {
                return s.IsBroken();
            }));
        }

        /// <summary>
        /// Captures the handle rather than the table, so each enumeration resolves the table again.
        /// If the handle's node is null, the result is an empty sequence.
        /// </summary>
        private static Func<TranslatedPartialSelectionsList, IEnumerable<PartialSelection>> GetSelectionEnumeratorForTableHandle(DocumentNodeHandle<DataTable> tableHandle) => 
            thisNode => thisNode.EnumerateSelections(tableHandle.Node);

        /// <summary>
        /// Matches the root's table by reference first, then the map by table id. On false, the out
        /// value may still hold the root, so callers must check the return value. targetTable is
        /// dereferenced for its Id.
        /// </summary>
        internal bool TryGetPartialSelection(DataTable targetTable, out PartialSelection selection)
        {
            selection = this.root.Value;
            if ((selection != null) && ReferenceEquals(targetTable, selection.Table))
            {
                return true;
            }
            NameMappers.PartialSelectionReference reference;
            if (this.tableToResult.TryGetValue(targetTable.Id, out reference))
            {
                selection = reference.Selection;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a dummy handle when the table has no selection yet. Otherwise the dynamic handle
        /// subscribes to each selection from EnumerateSelections and enumerates again whenever the
        /// Selections property changes.
        /// </summary>
        public StreamingSubscriptionHandle SubscribeToStreamingData(DataTable targetTable)
        {
            PartialSelection selection;
            if (!this.TryGetPartialSelection(targetTable, out selection))
            {
                return new DummyStreamingSubscriptionHandle();
            }
            DocumentNodeHandle<DataTable> tableHandle = new DocumentNodeHandle<DataTable>(targetTable);
            return new DynamicStreamingSubscriptionHandle<TranslatedPartialSelectionsList, PartialSelection>(this, GetSelectionEnumeratorForTableHandle(tableHandle), new Func<PartialSelection, StreamingSubscriptionHandle>(TranslatedPartialSelectionsList.SubscribeToPartialSelection), Trigger.CreatePropertyTrigger(this, new[] { PropertyNames.Selections }));
        }
    }

    /// <summary>
    /// Persists only TypeId and id. The load report is per connection and is not serialized.
    /// </summary>
    [Serializable, ExtensionBase(typeof(DataTransformationStandIn)), ApiVersion("2.1.0"), PersistenceVersion(6, 0)]
    public abstract class DataTransformation : ISerializable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataTransformation));

        private TypeIdentifier typeId;
        /// <summary>
        /// A new Guid for every construction, copy and Clone. Only the deserialization constructor
        /// keeps a stored value. AddToHashValue uses it.
        /// </summary>
        private Guid id;
        [NonSerialized]
        private PartialDataLoadReport loadReport;

        [Protected]
        internal DataTransformation()
        {
            this.id = Guid.NewGuid();
        }

        [ApiVersion("2.1.0")]
        protected DataTransformation(SerializationInfo info, StreamingContext context)
        {
            this.typeId = (TypeIdentifier) info.GetValue("TypeId", typeof(TypeIdentifier));
            this.id = (Guid) info.GetValue("id", typeof(Guid));
        }

        [Protected]
        internal DataTransformation(DataTransformation other)
        {
            this.typeId = other.typeId;
            this.id = Guid.NewGuid();
            this.loadReport = other.loadReport;
        }

        [ApiVersion("2.1.0")]
        public DataTransformationConnection Connect(ImportContext importContext, DataRowReader input)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Connecting to transformation of type {0}.", this.Name);
            }
            Internal.Diagnostics.CorePerformanceCounters.Data.IncrementTransformationConnectionCount();
            this.loadReport = new PartialDataLoadReport();
            DataTransformationConnection connection = this.ConnectCore(importContext, input);
            if (this.IsCustomDataTransformation)
            {
                // Input column origins are collected in column order and combined as a single
                // group for the custom-transformation origin.
                Framework.ImmutableCollections.ImmutableList<ColumnOrigin> immutableInputOrigins = new Framework.ImmutableCollections.ImmutableList<ColumnOrigin>(from c in input.Columns select c.ColumnOrigin);
                connection.SetCustomTransformationOrigins(ColumnOrigin.Combine(new[] { immutableInputOrigins }), DataOrigin.CustomDataTransformation(base.GetType()));
            }
            try
            {
                foreach (object promptModel in connection.GetPromptModels())
                {
                    // When prompting is not allowed, no prompts are shown and the connection is
                    // returned as is. A Cancel result ends the connect through the catch below.
                    if (importContext.PromptService.IsPromptingAllowed && (importContext.PromptService.Prompt(promptModel) == PromptResult.Cancel))
                    {
                        throw new PromptCanceledException();
                    }
                }
            }
            catch (Exception)
            {
                connection.Dispose();
                throw;
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Finished connecting to transformation of type {0}.", this.Name);
            }
            return connection;
        }

        /// <summary>
        /// Empty by default. GenerateDataHistory calls it after adding the transformation name.
        /// </summary>
        [ApiVersion("2.1.0")]
        protected virtual void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
        }

        [ApiVersion("2.1.0")]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            this.GetObjectData(info, context);
        }

        [ApiVersion("2.1.0")]
        protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("TypeId", this.typeId);
            info.AddValue("id", this.id);
        }

        internal virtual DataTransformation Clone()
        {
            DataTransformation transformation = (DataTransformation) PersistenceManager.Clone(this);
            transformation.id = Guid.NewGuid();
            return transformation;
        }

        internal DataTransformation CloneWithLoadReport()
        {
            DataTransformation transformation = this.Clone();
            if (this.loadReport != null)
            {
                transformation.loadReport = new PartialDataLoadReport(this.loadReport);
            }
            return transformation;
        }

        internal object CreateLoadingViewPromptModel(ImportContext importContext, DataRowReader input, DisposableCollection disposables, out ExistingViewLoadingView inputView)
        {
            ExistingViewLoadingView view;
            CxxSession session = importContext.GetService<CxxSession>();
            Computations.GlobalMethodRegistry globalMethodRegistry = importContext.GetService<Computations.GlobalMethodRegistry>();
            IPendingViewRequestsTrackerService pendingViewRequestsTracker = importContext.GetService<IPendingViewRequestsTrackerService>();
            IDataPropertyRegistry propertyRegistry = importContext.GetService<IDataPropertyRegistry>();
            SnapshotSafeImportContext snapshotSafeImportContext = new SnapshotSafeImportContext(importContext);
            string name = Guid.NewGuid().ToString();
            using (Persistence.CxxViewResult result = new Persistence.CxxViewResult(CxxCreateViewResult.Create(input, session, propertyRegistry, name), input.ResultProperties, session, globalMethodRegistry, false, null, null))
            {
                view = ExistingViewLoadingView.CreateFromViewWithAutomaticStart(result, session, globalMethodRegistry, pendingViewRequestsTracker);
                inputView = view;
                // The loading view and the model's transformation view go into disposables because
                // they outlive the using block, which disposes only the view result.
                disposables.Add(inputView);
                Persistence.CxxViewResult inputMeta = AsyncExecutor.Execute<Persistence.CxxViewResult>(importContext.PromptService, tree => view.GetMetadata(tree));
                if (!TryCreateLoadingViewPromptModel(snapshotSafeImportContext, inputView, inputMeta, out TransformationPromptModel model))
                {
                    return null;
                }
                disposables.Add(model.TransformationView);
                return ((model.ReplacementPromptModel != null) ? model.ReplacementPromptModel.PromptModel : (object) model);
            }
        }

        internal virtual void GenerateDataHistory(DataHistoryBuilder builder, DataExecutionInfo dataExecutionInfo)
        {
            builder.DataExecutionInfo = dataExecutionInfo;
            builder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_TransformationName, this.TypeId.DisplayName);
            this.GenerateDataHistoryCore(builder);
        }

        internal virtual bool MayHaveDifferentOutputEvenIfInputIsIdentical() => 
            false;

        internal virtual HashSet<Guid> GetLibraryDependencies() => 
            new HashSet<Guid>();

        /// <summary>
        /// Only the id goes into the hash, so by default two otherwise equal transformations hash
        /// differently.
        /// </summary>
        internal virtual void AddToHashValue(Elteno.Dxp.Data.Collections.HashValueBuilder builder)
        {
            builder.Add(this.id.ToString());
        }

        internal void ResolveTypeId(Elteno.Dxp.Data.Transformations.GlobalDataTransformationRegistry registry)
        {
            if (this.typeId != null)
            {
                foreach (Elteno.Dxp.Data.Transformations.DataTransformationFactory factory in registry.GetAllDataTransformations())
                {
                    if (factory.TypeId.Equals(this.typeId))
                    {
                        this.typeId = factory.TypeId;
                    }
                }
            }
            else
            {
                foreach (Elteno.Dxp.Data.Transformations.DataTransformationFactory factory in registry.GetAllDataTransformations())
                {
                    if (factory.DataTransformationType == base.GetType())
                    {
                        this.typeId = factory.TypeId;
                    }
                }
            }
        }

        internal virtual bool HasUiEditableSettings(ConnectivityService connectivityService) => 
            true;

        internal abstract bool DoesAddRowsOriginColumnSurvive(string inputOriginColumn);
        internal abstract Elteno.Dxp.Data.Transformations.InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session, Computations.GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry);
        internal abstract TransformationLoadingView CreateLoadingView(LoadingView input, SnapshotSafeImportContext importContext);
        /// <summary>
        /// Returning false makes CreateLoadingViewPromptModel return null.
        /// </summary>
        internal abstract bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input, Persistence.CxxViewResult inputMeta, out TransformationPromptModel promptRequest);
        [ApiVersion("2.1.0")]
        protected abstract DataTransformationConnection ConnectCore(ImportContext importContext, DataRowReader input);

        internal Guid Id =>
            this.id;

        public TypeIdentifier TypeId
        {
            [ApiVersion("2.1.0")]
            get
            {
                return this.typeId;
            }
            // Null is rejected. Once set, the value can change only to an identifier with the same
            // Name.
            internal set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                if ((this.typeId != null) && (this.typeId.Name != value.Name))
                {
                    throw new InvalidOperationException("The TypeId name cannot be changed.");
                }
                this.typeId = value;
            }
        }

        public virtual string Name
        {
            [ApiVersion("2.1.0")]
            get
            {
                // An unresolved type id gives an empty name rather than null.
                if (this.typeId == null)
                {
                    return string.Empty;
                }
                return this.typeId.DisplayName;
            }
        }

        internal virtual string DescriptiveName =>
            this.Name;

        internal virtual bool IsCustomDataTransformation =>
            false;

        /// <summary>
        /// Null until Connect runs or a copy or clone carries a report over.
        /// </summary>
        public PartialDataLoadReport LoadReport
        {
            [ApiVersion("2.1.0")]
            get
            {
                return this.loadReport;
            }
        }
    }

    /// <summary>
    /// Takes the place of a transformation whose extension type cannot be loaded. The serialized
    /// data is kept in missingExtension, so it is written back unchanged, and connecting passes
    /// input through while reporting an error.
    /// </summary>
    [Serializable, ExtensionStandIn, PersistenceVersion(3, 0)]
    internal sealed class DataTransformationStandIn : DataTransformation, IExplicitlyClonable
    {
        /// <summary>
        /// Data of the missing extension. It is unset when the private parameterless constructor is
        /// used.
        /// </summary>
        private readonly MissingExtension missingExtension;

        private DataTransformationStandIn()
        {
        }

        private DataTransformationStandIn(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Base fields are read by the base constructor. StandInHelper then fills the
            // missing-extension data, using the base GetObjectData as a delegate.
            this.missingExtension = StandInHelper.Deserialize(info, context, new StandInHelper.GetObjectDataMethod(base.GetObjectData));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Writes the base keys first, then the stored extension data.
            StandInHelper.Serialize(info, context, this.missingExtension);
        }

        /// <summary>
        /// Rows pass through unchanged, so each output row maps to the same input row.
        /// </summary>
        internal override Elteno.Dxp.Data.Transformations.InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session, Computations.GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry) => 
            Elteno.Dxp.Data.Transformations.InputRowMapTo.SameRow;

        /// <summary>
        /// Reports that output may differ even for identical input.
        /// </summary>
        internal override bool MayHaveDifferentOutputEvenIfInputIsIdentical() => 
            true;

        internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input, Persistence.CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
        {
            promptRequest = null;
            return false;
        }

        internal override TransformationLoadingView CreateLoadingView(LoadingView input, SnapshotSafeImportContext importContext) => 
            new ConnectionBasedTransformationLoadingView(input, this, importContext);

        internal override bool DoesAddRowsOriginColumnSurvive(string inputOriginColumn) => 
            false;

        /// <summary>
        /// Does not call the base, so the execution info and the transformation name are not set
        /// here. Only the missing extension and its name are recorded.
        /// </summary>
        internal override void GenerateDataHistory(DataHistoryBuilder builder, DataExecutionInfo dataExecutionInfo)
        {
            builder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_TransformationExtension, Elteno.Dxp.Data.Properties.Resources.DataTableHistory_MissingExtension);
            builder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_ExtensionName, this.MissingExtensionName);
        }

        object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext) => 
            StandInHelper.Clone(this, dict, targetState, sContext, dContext);

        /// <summary>
        /// Lets the stored extension data update its references after cloning.
        /// </summary>
        void IExplicitlyClonable.UpdateReferences(CloneDict dict)
        {
            this.missingExtension.UpdateReferences(dict);
        }

        /// <summary>
        /// The error is added only when the connection's factory runs, and the input reader is
        /// returned unchanged. Connect has already created LoadReport before ConnectCore is called.
        /// </summary>
        protected override DataTransformationConnection ConnectCore(ImportContext importContext, DataRowReader input) => 
            DataTransformationConnection.CreateConnection(() =>
            {
                this.LoadReport.AddError(Localization.FormatInvariant(Elteno.Dxp.Data.Properties.Resources.TransformationStandInError, new object[] { this.MissingExtensionName }));
                return input;
            });

        internal string MissingExtensionName =>
            this.missingExtension.MissingExtensionName;
    }
}
