/*
 * Supplies a data table's columns straight from a data connection's virtual join view, not from
 * the data pool. Three stored, undoable and serialized properties (the connection reference, the
 * view id and an immutable schema) feed two runtime properties: the native table wrapper and the
 * view's static filter. Both are recomputed whenever TableSchema changes. Every refresh or load
 * path first yields the connection's prompt requests to the caller and only then acts on the
 * owning DataTable. EditSettings can swap this producer for an on-demand one inside an aggregated
 * transaction, and UpdateConnectionDependent remaps the view id and rebuilds the schema after the
 * shared connection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.ColumnHeuristics;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using CxxTableWrapper = Elteno.Dxp.Data.Cxx.CxxTableWrapper;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.DataOverview;

namespace Elteno.Dxp.Data.Producers {
    /// <summary>
    /// Represents a producer that creates data by loading data from
    /// a data connector or a data source.
    /// </summary>
    [Serializable]
    [PersistenceVersion(12, 0)]
    internal sealed class DataAccessColumnProducer : DataColumnProducer, IConnectorInDbColumnProducer {
        /// <summary>
        /// Shared by every instance: it holds no state and gets the producer from the node it is
        /// passed, building the table wrapper from the current schema and connection.
        /// </summary>
        private static readonly StatelessPropertyComputer<CxxTableWrapper> TableCompute =
            new(ComputeTable);

        /// <summary>
        /// Computes the WHERE expression for the view's static filter, or null when the view has
        /// none.
        /// </summary>
        private static readonly StatelessPropertyComputer<SqlExpression> StaticFilterCompute =
            new(ComputeStaticFilter);

        /// <summary>
        /// Both runtime properties use this declarer, so they depend only on TableSchema. A change
        /// to the view id or the connection reference alone does not recompute them.
        /// </summary>
        private static readonly StatelessDependencyDeclarer TableTrigger =
            new(GetTableTrigger);

        /// <summary>
        /// Not serialized; after deserialization the deserialization constructor rebuilds it
        /// through InitRuntimeProperties.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<CxxTableWrapper> table;

        /// <summary>
        /// The schema based on the latest virtual join view that was used.
        /// </summary>
        private readonly UndoableProperty<ImmutableDataTableSchema> tableSchema;

        /// <summary>
        /// The id of the virtual join view's that this producer should load data from.
        /// </summary>
        private readonly UndoableProperty<Guid> virtualJoinViewId;

        /// <summary>
        /// Cross reference to a connection held elsewhere in the document; DependsOnDataConnection
        /// and UpdateConnectionDependent compare it by reference, not by value.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<ManagedDataConnection> dataConnectionReference;

        /// <summary>
        /// Not serialized either; its value is null whenever the view has no filter nodes.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<SqlExpression> staticFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccessColumnProducer"/> class.
        /// </summary>
        /// <param name="managedDataConnection">
        /// The data connection that should be used.
        /// </param>
        /// <param name="virtualJoinViewId">
        /// The id of the virtual join view to use.
        /// </param>
        /// <param name="tableSchema">
        /// The schema.
        /// </param>
        public DataAccessColumnProducer(ManagedDataConnection managedDataConnection, Guid virtualJoinViewId,
                                        DataTableSchema tableSchema)
            : base() {
            // The stored properties are created first, and the runtime properties whose
            // computations read them are registered last.
            CreateProperty(PropertyNames.DataConnectionReference, out this.dataConnectionReference,
                           managedDataConnection);
            this.CreateProperty(PrivatePropertyNames.VirtualJoinViewId, out this.virtualJoinViewId, virtualJoinViewId);
            // The schema is stored wrapped in an ImmutableDataTableSchema; the TableSchema getter
            // unwraps it again.
            this.CreateProperty(PropertyNames.TableSchema, out this.tableSchema, new ImmutableDataTableSchema(tableSchema));
            this.InitRuntimeProperties(out this.table, out this.staticFilter);
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">
        /// Information about the serialization.
        /// </param>
        /// <param name="context">
        /// The context of the serialization.
        /// </param>
        private DataAccessColumnProducer(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            // Reads the three properties under the same names GetObjectData writes, so the names
            // here and there must stay in step.
            this.DeserializeProperty(info, context, PrivatePropertyNames.VirtualJoinViewId, out this.virtualJoinViewId);
            this.DeserializeProperty(info, context, PropertyNames.TableSchema, out this.tableSchema);
            this.DeserializeProperty(info, context, PropertyNames.DataConnectionReference, out this.dataConnectionReference);

            // Runtime properties are never persisted, so they are registered again exactly as in
            // the public constructor.
            this.InitRuntimeProperties(out this.table, out this.staticFilter);
        }

        /// <inheritdoc/>
        public override DataPoolReferenceType DataPoolReferenceType => DataPoolReferenceType.DataAccess;

        /// <inheritdoc/>
        public override ValidationResult IsValid => ValidationResult.Valid;

        /// <inheritdoc/>
        public override string ProducerKey {
            get {
                // This producer reports DataPoolReferenceType.DataAccess and has no pool key, so
                // any read of this property throws.
                throw ExceptionHelper.NotSupported("This producer does not use the data pool.");
            }
        }

        /// <inheritdoc/>
        public override bool UseStickyData => false;

        /// <inheritdoc/>
        public override bool IsRefreshableByNeed => false;

        /// <inheritdoc/>
        public override bool NeedsRefresh => false;

        /// <inheritdoc/>
        public override ResultProperties ResultProperties => this.Table.Properties;

        /// <inheritDoc/>
        public DataTableSchema TableSchema {
            get {
                return this.tableSchema.Value.DataTableSchema;
            }

            // Besides storing the wrapped schema, it registers the new schema's properties with
            // the ancestor DataManager, so the producer must already sit under one. Setting it
            // also fires TableTrigger and recomputes the table and static filter.
            private set {
                this.tableSchema.Value = new ImmutableDataTableSchema(value);
                this.Context.GetAncestor<DataManager>().Properties.RegisterPropertiesIfNecessary(value);
            }
        }

        /// <inheritDoc/>
        public Guid VirtualJoinViewId {
            get {
                return this.virtualJoinViewId.Value;
            }

            // Only UpdateConnectionDependent writes this. On its own it does not recompute the
            // runtime properties, but it is part of SettingsTrigger.
            private set {
                this.virtualJoinViewId.Value = value;
            }
        }

        /// <inheritdoc/>
        public override ManagedDataConnection DataConnectionReference => this.dataConnectionReference.Value;

        /// <inheritdoc/>
        public override bool IsLeafProducer => true;

        /// <inheritdoc/>
        public override CxxTableId LowLevelId => this.Table.TableId;

        /// <inheritdoc/>
        public override bool ReloadDataForEachUser {
            get {
                return false;
            }

            // The getter always reports false, and any attempt to set the value throws.
            set {
                throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer.");
            }
        }

        /// <inheritdoc/>
        public override string DisplayString => string.Empty;

        /// <inheritdoc/>
        public override bool SavePersistentData => false;

        /// <inheritdoc/>
        public override bool HasData => false;

        /// <summary>
        /// Static filter as defined by the virtual join view.
        /// </summary>
        internal SqlExpression StaticFilter => this.staticFilter.Value;

        /// <inheritdoc/>
        protected override Trigger SettingsTrigger =>
            Trigger.CreatePropertyTrigger(this, PropertyNames.TableSchema, PrivatePropertyNames.VirtualJoinViewId);

        /// <summary>
        /// Gets the table.
        /// </summary>
        public CxxTableWrapper Table {
            // Lazily built by ComputeTable and rebuilt after each TableSchema change;
            // ResultProperties, LowLevelId, column lookup and enumeration all go through it.
            get { return this.table.Value; }
        }

        /// <summary>
        /// An empty Guid marks a producer with no usable view; EditSettings refuses to run on it.
        /// </summary>
        private bool HasInvalidVirtualJoinView => this.VirtualJoinViewId.Equals(Guid.Empty);

        /// <inheritdoc/>
        public override bool CanUseLinkedData() {
            return true;
        }

        /// <inheritdoc/>
        public override bool IsRefreshable(bool refreshEmbeddedSources) {
            return true;
        }

        /// <inheritdoc/>
        public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources) {
            // IsRefreshable always returns true, so in practice this list always holds just this
            // producer.
            if (this.IsRefreshable(refreshEmbeddedSources)) {
                return new[] {this};
            }

            return new DataColumnProducer[] { };
        }

        /// <summary>
        /// Adds persistent data information (if any) to the data package.
        /// </summary>
        /// <param name="container">Specifies a data container builder.</param>
        /// <param name="topEmbedded">Indication of whether a supporting data source is the top-level embedded source or not.</param>
        /// <param name="isFrozenChild">True if part of a frozen column producer structure, otherwise false.</param>
        public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild) {
        }

        /// <inheritdoc/>
        public override IEnumerator<IDataColumn> GetEnumerator() {
            // Enumerates the columns the table wrapper has cached, not the schema.
            return this.Table.CachedColumns.GetEnumerator();
        }

        /// <inheritdoc/>
        protected override void OnConfigure() {
            base.OnConfigure();
            // Does the same registration as the TableSchema setter, which the constructors bypass
            // by writing the property directly; this covers a schema that came from construction
            // or deserialization.
            this.Context.GetAncestor<DataManager>().Properties.RegisterPropertiesIfNecessary(this.tableSchema.Value.DataTableSchema);
        }

        /// <inheritdoc/>
        public override bool TryGetColumn(string name, out IDataColumn column) {
            // Lookup is delegated to the table wrapper, so a name the schema lacks returns false.
            return this.Table.TryGetColumn(name, out column);
        }

        /// <inheritdoc/>
        public override bool TryGetAddRowsOriginColumn(out string columnName) {
            // This producer never adds rows, so it has no origin column.
            columnName = null;
            return false;
        }

        /// <summary>
        /// Changes the DataConnectionReference
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetDataConnectionReference(ManagedDataConnection value) {
            // Only the reference changes here; the table and filter, which watch TableSchema
            // alone, are not recomputed by this call.
            this.dataConnectionReference.Value = value;
        }

        //-------------------------------PromptExtensions---------------------------
        /// <inheritdoc/>
        public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings) {
            // Lazy iterator: nothing runs until the caller enumerates, and RefreshExternal is
            // reached only after the caller has read every prompt request to the end.
            DataTable table = this.Context.GetAncestor<DataTable>();
            foreach (var p in GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings)) {
                yield return p;
            }

            table.RefreshExternal();
        }

        /// <inheritdoc/>
        public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation,
                                                           bool callContinuationAsync,
                                                           Predicate<DataColumnProducer> isLeafAffected,
                                                           ViewHandle primaryKeyTable,
                                                           bool refreshEmbeddedSources,
                                                           DataLoadSettings loadSettings) {
            // The caller's predicate decides whether this leaf takes part. When it does not, no
            // prompts are raised and the continuation still runs, with changed false and exception
            // null.
            bool changed = isLeafAffected(this);
            Exception exception = null;
            if (changed) {
                DataTable table = this.Context.GetAncestor<DataTable>();
                // An exception while enumerating prompts goes to the callback and is stored in
                // exception, which is then handed to the continuation.
                foreach (var p in GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings).
                                   EnumerateWithExceptionHandling((Exception e) => exception = e)) {
                    yield return p;
                }

                this.Context.GetAncestor<DataTable>().RefreshExternal();
            }

            // The continuation's prompts are passed on after this producer's own, so a chain of
            // producers refreshes in sequence.
            foreach (var p in continuation(exception, changed, primaryKeyTable)) {
                yield return p;
            }
        }

        /// <inheritdoc/>
        public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser() {
            return new HashSet<DataColumnProducer>();
        }

        /// <inheritdoc/>
        public override bool HasEditableSettings(bool topEmbedded) {
            // Assumes this is the only producer of its table. Settings are editable only when
            // three checks pass: a linked connection needs the connectivity service to be online,
            // the connector must support on-demand loading, and the LoadDataOnDemand feature must
            // be licensed. For example, a linked connection while offline returns false before the
            // other two checks run.
            Robustness.Validate(this.Context.GetAncestor<DataTable>().Producers.Count == 1, "Unexpected number of producers.");

            if (this.DataConnectionReference.IsLinked) {
                if (!this.Context.GetService<ConnectivityService>().IsOnline) {
                    return false;
                }
            }

            if (!this.DataConnectionReference.ConsolidatedCapabilities.SupportsOnDemand) {
                return false;
            }

            if (!this.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.LoadDataOnDemand)) {
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public override HashSet<DataColumnProducer> GetAllFrozenChildren() {
            return new HashSet<DataColumnProducer>();
        }

        /// <inheritdoc/>
        public override bool EditSettings(bool topEmbedded) {
            // A producer without a valid view id must not reach this point;
            // HasInvalidVirtualJoinView decides that.
            Robustness.Validate(!this.HasInvalidVirtualJoinView, "Should not be able to edit settings for broken column producer.");

            PromptService promptService = this.Context.GetService<PromptService>();
            // When prompting is not allowed, no dialog can be shown, so the call reports that no
            // edit took place.
            if (promptService.PromptMode == PromptMode.NotAllowed) {
                return false;
            }

            var dataManager = this.Context.GetService<DataManager>();
            // The prompt model is filled from this producer's connection, view and schema.
            var promptModel = EditDataOnDemandPromptModel.CreateFromDataAccessColumnProducer(this, dataManager);
            // Everything the Execute callback changes in the document, including the new on-demand
            // view and the producer swap, is committed as one unit only when the prompt returns
            // Ok.
            using (var aggregatedTransaction = this.Transactions.BeginAggregatedTransaction()) {
                promptModel.Execute = () => {
                    // Only the choice not to load everything at once leads to a change; with
                    // LoadAllDataAtOnce set, the callback leaves the document as it is.
                    if (!promptModel.LoadAllDataAtOnce) {
                        // Registers an on-demand virtual join view on the same connection and view
                        // id, using the metadata, settings and caching choice from the prompt.
                        var newDataOnDemand = dataManager.DataOnDemand.AddConnectorInDbVirtualJoinView(promptModel.Metadata, this.DataConnectionReference,
                                                                                                       VirtualJoinViewId, promptModel.Settings,
                                                                                                       promptModel.AllowCaching);
                        // Carries this producer's prompting information over to the new
                        // implementation before that implementation's own prompts are collected.
                        this.DataConnectionReference.CopyPromptingInformation(this, newDataOnDemand.Implementation, true);

                        {
                            DataTable table = promptModel.DataTableReference;
                            // Connection login may be skipped, and the connections that already
                            // hold cached data for the table's producers are passed along.
                            var loadSettings = new DataLoadSettings(true, true, table, canSkipConnectionLogin: true, table.Producer.GetConnectionsWithCachedDataForAllProducers());
                            foreach (PromptRequest p in newDataOnDemand.Implementation.GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings)) {
                                // Each prompt is shown synchronously. A result that fails
                                // validation throws, which stops the callback before the table is
                                // replaced.
                                p.PromptResult = promptService.Prompt(p.PromptModel);
                                p.ValidateAndThrowExceptionIfNecessary();
                            }
                        }

                        // Inside a transaction, the table's producer is replaced with the new
                        // on-demand one, so this instance leaves the table. With Automatic refresh
                        // mode the new on-demand view runs at once; otherwise it waits.
                        this.InternalTransaction(new Executor(() => {
                            this.Context.GetAncestor<DataTable>().ReplaceWithExternal(newDataOnDemand.CreateProducer());
                            newDataOnDemand.RefreshMode = promptModel.RefreshMode;
                            if (promptModel.RefreshMode == DataTableRefreshMode.Automatic) {
                                newDataOnDemand.Execute();
                            }
                        }));
                    }
                };

                // Any result other than Ok returns before Commit, so the aggregated transaction is
                // disposed uncommitted.
                if (promptService.Prompt(promptModel) != PromptResult.Ok) {
                    return false;
                }

                aggregatedTransaction.Commit();
            }

            return true;
        }

        //-------------------------PromptRequestExtensions--------------------------
        /// <inheritdoc/>
        public override IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests(string tableName, Guid? tableId, DataLoadSettings loadSettings) {
            // Prompts are scoped by this producer's PromptCollectionId and schema, and they carry
            // the connection's named parameter values for the current view id.
            return this.DataConnectionReference.GetAllPromptRequests(loadSettings, this.PromptCollectionId,
                                                                     tableName, this.TableSchema, null,
                                                                     this.DataConnectionReference.
                                                                         GetConnectionNamedParameterValues(this.VirtualJoinViewId), tableId);
        }

        /// <summary>
        /// Returns true for any producer passed in, including null.
        /// </summary>
        public override bool CanProducerBeRefreshed(DataColumnProducer producer) {
            return true;
        }

        /// <summary>
        /// Fires on TableSchema only, the same property that drives the runtime properties.
        /// </summary>
        public Trigger CreateSchemaTrigger() {
            return Trigger.CreatePropertyTrigger(this, PropertyNames.TableSchema);
        }

        //----------------------------------Statics---------------------------------
        internal static IDataFormatter CreateFormatterFromFormatString(DataType dataType, string formatString, string currencyCulture) {
            // With an empty format string the data type's own formatter is returned as is. For
            // example, "C2" on a number formatter sets two decimals, the currency category and
            // group separators, while "N2" is stored as the plain FormatString. A date-time
            // formatter gets the string as its FormatString, and any other cloneable formatter is
            // returned as an unchanged clone.
            var formatter = dataType.Formatter;
            if (string.IsNullOrEmpty(formatString)) {
                return formatter;
            }

            // Must be able to clone the formatter.
            var icloneable = formatter as ICloneable;
            // A formatter that cannot be cloned is returned unchanged rather than modified in
            // place, since it is the instance held by the data type.
            if (icloneable == null) {
                return formatter;
            }

            // clone the formatter, unless it's broken!
            formatter = icloneable.Clone() as IDataFormatter;

            // change the formatter's Format string, if possible.
            var numberFormatter = formatter as NumberFormatter;
            if (numberFormatter != null) {
                // Special treatment for currency formatting
                if (formatString.StartsWith("C", true, Localization.InvariantCulture)) {
                    int desiredDecimals;
                    // The digits after the first character are parsed with the invariant culture.
                    // "C" alone or "Cx" leaves the decimal count as it was, and "C100" parses but
                    // falls outside 0 to 99, so it is ignored too.
                    if (formatString.Length > 1 && int.TryParse(formatString.Substring(1, formatString.Length - 1),
                                                                System.Globalization.NumberStyles.Integer, Localization.InvariantCulture,
                                                                out desiredDecimals)) {
                        if (desiredDecimals >= 0 && desiredDecimals <= 99) {
                            numberFormatter.DecimalDigits = desiredDecimals;
                        }
                    }

                    numberFormatter.Category = NumberFormatCategory.Currency;
                    numberFormatter.GroupSeparatorEnabled = true;
                    // The currency culture is set only when one is given and it differs from the
                    // formatter's CultureName.
                    if (currencyCulture != null && !Equals(numberFormatter.CultureName, currencyCulture)) {
                        numberFormatter.CurrencyCultureName = currencyCulture;
                    }
                } else {
                    numberFormatter.FormatString = formatString;
                }

                return formatter;
            }

            var dateTimeFormatter = formatter as DateTimeFormatter;
            if (dateTimeFormatter != null) {
                dateTimeFormatter.FormatString = formatString;
            }

            return formatter;
        }

        /// <inheritdoc/>
        internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings) {
            // Like RefreshSynchronously, but after all prompts have been enumerated this producer
            // is added to the settings' ProducersWithNewData instead of refreshing the table.
            DataTable table = this.Context.GetAncestor<DataTable>();
            foreach (var p in GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings)) {
                yield return p;
            }

            loadSettings.ProducersWithNewData.Add(this);
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode() {
            // The data overview node comes from the connection for the current view, and whether
            // the owning table is streaming is passed along.
            return this.DataConnectionReference.GetDataSourceNode(this.VirtualJoinViewId, this.Context.GetAncestor<DataTable>().IsContinuousStreaming);
        }

        internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor) {
            return visitor.Visit(this);
        }

        internal override void Accept(IDataColumnProducerVisitor visitor) {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        internal override void AssignEmptyData() {
        }

        /// <inheritdoc/>
        internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers) {
            // The menu path of the history depends on whether the owning table is continuous
            // streaming.
            bool isStreaming = this.Context.GetAncestor<DataTable>().IsContinuousStreaming;
            var registry = this.Context.GetService<GlobalDataAdapterRegistry>();
            var dataHistoryBuilder = this.DataConnectionReference.GenerateDataHistory(this.VirtualJoinViewId, registry,
                                                                                       isStreaming
                                                                                           ? Resources.StreamingDataAdapterHistory_MenuPath
                                                                                           : Resources.DataAdapterHistory_MenuPath,
                                                                                       this.PromptCollectionId);

            // Define the columns and which commands that define each column
            foreach (var column in this.Context.GetAncestor<DataTable>().Columns) {
                // Each column of the owning table adds its own history to the same builder.
                column.Source.AddHistoryForColumnsThatAreReallyInTheTree(dataHistoryBuilder);
            }

            return dataHistoryBuilder;
        }

        /// <inheritdoc/>
        internal override ProducerResult GetColumnsAndProperties() {
            var session = this.Context.GetService<CxxSession>();
            var methodRegistry = this.Context.GetService<GlobalMethodRegistry>();

            // The view is built from columns the table wrapper keeps, under a new random name on
            // every call.
            return new CxxViewResult(CxxCreateViewResult.CreateSingleTableFromUnownedColumns(
                                         session, Guid.NewGuid().ToString(), this.Table.Columns.ToList()), this.Table.Properties, session,
                                     methodRegistry);
        }

        /// <inheritdoc/>
        internal override HashSet<string> RemoveErroneusExternalIdsPre50() {
            return new HashSet<string>();
        }

        /// <inheritdoc/>
        internal override void HandleColumnRemoval(IEnumerable<DataColumnSignature> removedColumns) {
            // The schema fixes the columns, so removing any of them is always an error.
            throw ExceptionHelper.InvalidOperation("Attempt to remove columns from a data access column producer.");
        }

        /// <inheritdoc/>
        internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild) {
            return false;
        }

        internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection,
                                                         Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate,
                                                         HashSet<DataColumnProducer> affectedLeafProducers,
                                                         List<Action> actionsToPerformBeforeLoadingOnDemand) {
            // Only the very same connection instance counts; for any other connection the call
            // changes nothing and does not mark this producer as affected.
            if (!ReferenceEquals(this.DataConnectionReference, dataConnection)) {
                return; // not our update
            }

            Guid newGuid;
            // The map goes from old view id to new one; for example, if it maps A to B and this
            // producer uses A, it switches to B, and an id that is not in the map is kept.
            if (virtualJoinViewsIdsToUpdate.TryGetValue(this.VirtualJoinViewId, out newGuid)) {
                this.VirtualJoinViewId = newGuid;
            }

            // The schema is rebuilt even when the id did not change. The setter registers its
            // properties and recomputes the table and static filter, which by now see the new id.
            this.TableSchema = this.DataConnectionReference.CreateDataTableSchema(this.VirtualJoinViewId);
            // Stored prompt values that the rebuilt schema no longer uses are dropped from this
            // producer's prompt collection.
            this.DataConnectionReference.RemoveUnusedPromptValues(this.PromptCollectionId, this.TableSchema);

            affectedLeafProducers.Add(this);
        }

        internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds) {
            return virtualJoinViewsIds.Contains(this.VirtualJoinViewId);
        }

        internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection) {
            return ReferenceEquals(this.DataConnectionReference, dataConnection);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.virtualJoinViewId);
            this.SerializeProperty(info, context, this.tableSchema);
            this.SerializeProperty(info, context, this.dataConnectionReference);
        }

        private static CxxTableWrapper ComputeTable(DocumentNode node) {
            // The computers are registered only on this type, so the node is always this producer.
            var _this = (DataAccessColumnProducer)node;
            var session = node.Context.GetService<CxxSession>();
            var methodRegistry = node.Context.GetService<GlobalMethodRegistry>();
            var columnHeuristicsRegistry = node.Context.GetService<ColumnHeuristicsRegistry>();
            var globalDataAdapterRegistry = node.Context.GetService<GlobalDataAdapterRegistry>();
            // The table is built from the current schema and connection through the session and
            // registries found in the node's context.
            return CxxTableWrapper.CreateFromSchema(session, methodRegistry, globalDataAdapterRegistry,
                                                    _this.DataConnectionReference,
                                                    _this.TableSchema, columnHeuristicsRegistry);
        }

        private static SqlExpression ComputeStaticFilter(DocumentNode node) {
            var _this = (DataAccessColumnProducer)node;
            // A filter is produced only when the view exists on the connection and its static
            // filter is non-null with at least one node; in any other case the result is null.
            if (_this.DataConnectionReference.TryGetVirtualJoinView(_this.VirtualJoinViewId, out var virtualJoinView) &&
                virtualJoinView.StaticFilter != null && virtualJoinView.StaticFilter.Nodes.Count > 0) {
                    var where = new WhereExpressionFactory(_this.TableSchema, true);
                    return virtualJoinView.StaticFilter.CreateWhereExpression(where);
                }

            return null;
        }

        private static Trigger GetTableTrigger(DocumentNode node) {
            var _this = (DataAccessColumnProducer)node;
            // Declares the TableSchema dependency that both runtime properties share.
            return Trigger.CreatePropertyTrigger(_this, PropertyNames.TableSchema);
        }

        private void InitRuntimeProperties(out RuntimeProperty<CxxTableWrapper> columns, out RuntimeProperty<SqlExpression> staticFilter) {
            // The table is stored under the base class's Columns property name, not a name of its
            // own.
            this.CreateRuntimeProperty(DataColumnProducer.PropertyNames.Columns, out columns, TableTrigger, TableCompute);
            this.CreateRuntimeProperty(PrivatePropertyNames.StaticFilter, out staticFilter, TableTrigger, StaticFilterCompute);
        }

        /// <summary>
        /// Property names that other code can use to refer to this producer's properties; they
        /// extend the base producer's names.
        /// </summary>
        public sealed class PropertyNames : DataColumnProducer.PropertyNames {
            /// <summary>
            /// The name of the table schema property.
            /// </summary>
            public static readonly PropertyName TableSchema =
                DocumentNode.PropertyNames.CreatePropertyName("TableSchema");

            public static readonly PropertyName DataConnectionReference = DocumentNode.PropertyNames.CreatePropertyName("DataConnectionReference");

            public static readonly PropertyName Streaming = DocumentNode.PropertyNames.CreatePropertyName("Streaming");
        }

        /// <summary>
        /// Names used only inside this producer, for the view id and the static filter runtime
        /// property.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
            /// <summary>
            /// The name of the virtual join view's property.
            /// </summary>
            public static readonly PropertyName VirtualJoinViewId = DocumentNode.PropertyNames.CreatePropertyName("VirtualJoinViewId");

            /// <summary>
            /// The name of the static filter property.
            /// </summary>
            public static readonly PropertyName StaticFilter = DocumentNode.PropertyNames.CreatePropertyName("StaticFilter");
        }
    }
}
