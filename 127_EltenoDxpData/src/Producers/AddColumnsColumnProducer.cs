using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Operations;
using static Elteno.Dxp.Data.Operations.AddColumnsImplementation;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Producers
{
    /// <summary>
    /// Merges two tables horizontally.
    /// </summary>
    [Serializable]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityFieldAdded(33, 0, "DataExecutionInfo", typeof(DataExecutionInfo))]
    internal sealed class AddColumnsColumnProducer : FilteredColumnProducer
    {
        private readonly UndoableCrossReferenceProperty<DataColumnProducer> originalData;
        private readonly UndoableCrossReferenceProperty<DataColumnProducer> addedData;
        private readonly UndoableProperty<AddColumnsSettings> settings;
        private readonly UndoableProperty<String> producerKey;
        private readonly UndoableProperty<DataExecutionInfo> dataExecutionInfo;

        [NonSerialized]
        private readonly RuntimeProperty<DataPoolReference> dataReference;

        public new abstract class PropertyNames : FilteredColumnProducer.PropertyNames
        {
            protected PropertyNames() {}
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() {}

            public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");
            public static readonly PropertyName OriginalData = CreatePropertyName("OriginalData");
            public static readonly PropertyName AddedData = CreatePropertyName("AddedData");
            public static readonly PropertyName Settings = CreatePropertyName("Settings");
            public static readonly PropertyName DataExecutionInfo = CreatePropertyName("DataExecutionInfo");
        }

        /// <summary>
        /// Creates a new instance with the specified <paramref name="settings"/>.
        /// </summary>
        /// <param name="originalData">The original data, where more columns are to be added.</param>
        /// <param name="addedData">The data to add to the original data.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="initialProducerKey">The key used to find the cache for this producer. If null, a new key will be created.</param>
        public AddColumnsColumnProducer(DataColumnProducer originalData, DataColumnProducer addedData, AddColumnsSettings settings, string initialProducerKey)
        {
            Robustness.ValidateArgumentNotNull("originalData", originalData);
            Robustness.ValidateArgumentNotNull("addedData", addedData);
            Robustness.ValidateArgumentNotNull("settings", settings);

            CreateProperty(PrivatePropertyNames.OriginalData, out this.originalData, originalData);
            CreateProperty(PrivatePropertyNames.AddedData, out this.addedData, addedData);
            CreateProperty(PrivatePropertyNames.Settings, out this.settings, settings);
            // A null key means a fresh cache entry, so a new GUID is used. A key that is passed in
            // lets an existing data pool entry be found again.
            CreateProperty(PrivatePropertyNames.ProducerKey, out producerKey, initialProducerKey ?? Guid.NewGuid().ToString());
            CreateProperty(PrivatePropertyNames.DataExecutionInfo, out dataExecutionInfo, Data.DataExecutionInfo.CreateEmpty());

            this.InitRuntimeProperties(out dataReference);
        }

        AddColumnsColumnProducer(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.OriginalData, out originalData);
            DeserializeProperty(info, context, PrivatePropertyNames.AddedData, out addedData);
            DeserializeProperty(info, context, PrivatePropertyNames.Settings, out settings);
            DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out producerKey);
            // Files saved before persistence version 33.0 have no DataExecutionInfo entry, so an
            // empty one is created instead of reading a value that is not there.
            if (context.GetPersistedVersion(info, typeof(AddColumnsColumnProducer)).IsLessThan(33, 0))
            {
                CreateProperty(PrivatePropertyNames.DataExecutionInfo, out dataExecutionInfo, Data.DataExecutionInfo.CreateEmpty());
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.DataExecutionInfo, out dataExecutionInfo);
            }

            this.InitRuntimeProperties(out dataReference);
        }

        /// <summary>
        /// Returns DataReferenceType.AddColumns 
        /// </summary>
        public override DataPoolReferenceType DataPoolReferenceType
        {
            get { return DataPoolReferenceType.AddColumns; }
        }

        /// <summary>
        /// Always returns false. Reload data for each user is not supported for this producer.
        /// </summary>
        public override bool ReloadDataForEachUser
        {
            get { return false; }
            // The getter always returns false, so any attempt to enable reloading for each user
            // fails.
            set { throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer."); }
        }

        /// <summary>
        /// An empty string.
        /// </summary>
        public override string DisplayString => string.Empty;

        /// <summary>
        /// Not used in this derived type, always returns false.
        /// </summary>
        public override bool IsRefreshableByNeed => false;

        /// <summary>
        /// True if this producer need refresh since we could not load the data that we want, false otherwise.
        /// </summary>
        public override bool NeedsRefresh { get { return false; } }

        /// <summary>
        /// Returns <see cref="ValidationResult.Valid"/>.
        /// </summary>
        public override ValidationResult IsValid { get { return ValidationResult.Valid; } }

        /// <summary>
        /// True if settings can be edited in the settings dialog.
        /// </summary>
        /// <returns>True if settings can be edited in the settings dialog, otherwise false.</returns>
        public override bool HasEditableSettings(bool topEmbedded)
        {
            // Settings are editable only through the source producers. This producer has no dialog
            // of its own for its join settings.
            return this.OriginalData.HasEditableSettings(topEmbedded) || this.AddedData.HasEditableSettings(topEmbedded);
        }

        /// <summary>
        /// Contains all configuration that is to be applied during execution.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            this.ComputeDataExecutionInfo();
        }

        /// <inheritdoc/>
        public override bool UseStickyData { get { return true; } }

        /// <summary>
        /// Gets the result properties.
        /// </summary>
        public override ResultProperties ResultProperties
        {
            get { return this.dataReference.Value.ResultProperties; }
        }    

        /// <summary>
        /// Gets the DataExecutionInfo. This property is configured to be updated whenever the original data, added data or settings are changed.
        /// NOTE however, that the user is typically stopped from changing data in various ways according to the <see cref="ExtractionLockStatus"/>.
        /// </summary>
        public DataExecutionInfo DataExecutionInfo => this.dataExecutionInfo.Value;

        /// <summary>
        /// A static delegate, so every instance shares one stateless computer that works only from
        /// the node it is given.
        /// </summary>
        private static readonly StatelessPropertyComputer<DataPoolReference> GetDataReference = GetDataReference_;

        private void ComputeDataExecutionInfo()
        {
            AddColumnsConfigurationResult configurationResult;
            PartialDataLoadReport loadReport = new PartialDataLoadReport();
            AddColumnsImplementation.Properties dataProperties;
            // Configuration mode with int.MaxValue limits computes only which columns would be
            // added. The result feeds DataExecutionInfo and produces no data.
            AddColumnsImplementation.CalculateResult(Settings,
                this.OriginalData.GetViewResult(),
                AddedData.GetViewResult(),
                loadReport,
                base.Context.GetService<CxxSession>(),
                base.Context.GetService<GlobalMethodRegistry>(),
                base.Context.GetService<IDataPropertyRegistry>(),
                false,
                AddColumnsImplementation.CalculationMode.ConfigurationResult,
                false,
                out configurationResult,
                out dataProperties,
                int.MaxValue,
                int.MaxValue);
            // Replacing the value raises property change, so anything bound to DataExecutionInfo
            // sees the new added-column list.
            this.dataExecutionInfo.Value = CreateDataExecutionInfo(loadReport, configurationResult);
        }

        /// <summary>
        /// Internal use: Transforms the <paramref name="loadReport"/> and <paramref name="configurationResult"/> into a <see cref="DataExecutionInfo"/>.
        /// </summary>
        internal static DataExecutionInfo CreateDataExecutionInfo(PartialDataLoadReport loadReport, AddColumnsConfigurationResult configurationResult)
        {
            // The report is copied, so adding the notice below does not change the report the
            // caller passed in.
            PartialDataLoadReport newLoadReport = new PartialDataLoadReport(loadReport);
            var addedColumnNames =
                configurationResult.AdditionalColumnConfigurations
                    .Where((col) => !col.IsIgnored)
                    .Select((col) => col.Column.DisplaySignature.Name).ToList();
            // When every additional column is ignored, or there are none, the list is empty and
            // the history gets a notice instead of an empty list.
            if (!addedColumnNames.Any())
            {
                // Special case: Add a notice to warn the user that nothing was added.
                newLoadReport.AddNotice(Resources.DataTableHistory_AddColumns_NoColumnsAddedInformation);
            }

            // The column names are stored under the additional-information key that
            // GenerateDataHistoryAddedColumns reads back.
            return DataExecutionInfo.Create(newLoadReport, addedColumnNames);
        }

        /// <summary>
        /// Linked data can be used only if both the original and the added data can use linked data.
        /// </summary>
        public override bool CanUseLinkedData()
        {
            return this.OriginalData.CanUseLinkedData() && this.AddedData.CanUseLinkedData();
        }

        internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings)
        {
            // Linked data here means recomputing the configuration only. No prompts are ever
            // raised, so the sequence is empty.
            this.ComputeDataExecutionInfo();
            yield break;
        }

        private void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> dataReference)
        {
            // The data reference is tied to ColumnsCore and recomputed when ColumnsCoreTrigger
            // fires, that is, on a change to settings, the producer key, or either child's
            // columns.
            CreateRuntimeProperty(FilteredColumnProducer.PropertyNames.ColumnsCore, out dataReference, ColumnsCoreTrigger, GetDataReference);
        }

        /// <summary>
        /// Internal use: This method is called when the <see cref="ProducerReadyResult"/> object has been computed and is ready to be sent
        /// to a worker thread who will ingest the <see cref="ProducerResult"/> in the result into the DataPool.
        /// </summary>
        /// <param name="result">The <see cref="ProducerReadyResult"/> object containing the data produced by a background worker.</param>
        public void SetNewData(ProducerReadyResult result)
        {
            // All three updates happen in one transaction, so observers never see a new key
            // together with the old execution info.
            InternalTransaction(() =>
            {
                // The key comes back from the data pool when the cloned view is added, so later
                // lookups through the data reference find this result.
                producerKey.Value = result.AddClonedViewToDataPool();
                this.dataExecutionInfo.Value = result.MainExecutionInfo;
                ReportIssuesForAttachedProducer(result.NotificationServiceInformation);
                // This check runs inside the transaction, after the key change. A null reference
                // here means the new key did not resolve to pool data.
                if (dataReference.Value == null)
                {
                    throw new InvalidOperationException("The data reference should not be null.");
                }
            });
        }

        /// <summary>
        /// Retrieve all of the data producers that allow reload data for each user within the producer tree.
        /// </summary>
        /// <returns>All of the data producers that allows reload data for each user.</returns>
        public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
        {
            var producers = this.OriginalData.GetProducersThatAllowsReloadForEachUser();
            producers.AddRange(this.AddedData.GetProducersThatAllowsReloadForEachUser());
            return producers;
        }

        /// <summary>
        /// Gets a value indicating whether this producer is possible to refresh. This is true if any data source is refreshable in one or both of this data tables.
        /// </summary>
        public override bool IsRefreshable(bool refreshEmbeddedSources)
        {
            // A missing child means there is nothing to join, so the producer is not refreshable.
            if (this.OriginalData == null || this.AddedData == null)
            {
                return false;
            }

            // Refresh makes sense only when both sides can end up with data. If the original side
            // can refresh, the added side must already have data or be refreshable too.
            if (this.OriginalData.IsRefreshable(refreshEmbeddedSources))
            {
                return this.AddedData.HasData || this.AddedData.IsRefreshable(refreshEmbeddedSources);
            }

            // The original side cannot refresh here, so the added side must refresh and the
            // original must already hold data. For example, added refreshable with original empty
            // gives false.
            return this.AddedData.IsRefreshable(refreshEmbeddedSources) && this.OriginalData.HasData;
        }

        /// <summary>
        /// Collect all refreshable producers, including those of sub produces
        /// </summary>
        /// <param name="refreshEmbeddedSources">Indicates whether embedded source of any active column producer should be refreshed or not</param>
        public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
        {
            if (this.OriginalData == null || this.AddedData == null)
            {
                return new List<DataColumnProducer>();
            }

            bool include = false;
            ICollection<DataColumnProducer> original = OriginalData.GetRefreshableProducers(refreshEmbeddedSources);
            bool originalRefreshable = original.Count > 0;
            ICollection<DataColumnProducer> added = AddedData.GetRefreshableProducers(refreshEmbeddedSources);
            bool addedRefreshable = added.Count > 0;

            // Uses the same rule as IsRefreshable, but decides from whether the children return
            // any producers rather than from their flags.
            if (originalRefreshable)
            {
                if (addedRefreshable || AddedData.HasData)
                {
                    include = true;
                }
            }
            else
            {
                if (addedRefreshable && OriginalData.HasData)
                {
                    include = true;
                }
            }

            // If the join could not be completed, none of the children are returned either, so no
            // partial refresh is started through this producer.
            if (!include)
            {
                return new List<DataColumnProducer>();
            }

            // Children come first and this producer comes last, so the join is refreshed after
            // both of its inputs.
            List<DataColumnProducer> results = new List<DataColumnProducer>();
            results.AddRange(original);
            results.AddRange(added);
            results.Add(this);
            return results;
        }

        /// <inheritdoc />
        public override string ProducerKey => producerKey.Value;

        /// <summary>
        /// Gets the settings trigger.
        /// </summary>
        /// <value>The settings trigger.</value>
        protected override Trigger SettingsTrigger => Trigger.CreateCompositeTrigger(base.SettingsTrigger, Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.Settings));

        /// <inheritdoc />
        public override bool SavePersistentData => true;

        /// <inheritdoc />
        public override bool HasData => this.Context.GetService<DataPool>().HasData(this);

        /// <inheritdoc />
        public override bool IsLeafProducer => false;

        /// <inheritdoc />
        internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc />
        internal override void Accept(IDataColumnProducerVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc />
        internal override void GetAllProducersInTree(HashSet<DataColumnProducer> producers)
        {
            producers.Add(this);

            this.AddedData.GetAllProducersInTree(producers);
            this.OriginalData.GetAllProducersInTree(producers);
        }

        /// <inheritdoc />
        public override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            // The short-circuit means the original side's column name is preferred. The name is
            // kept only if the joined result actually contains that column.
            if (OriginalData.TryGetAddRowsOriginColumn(out columnName) || AddedData.TryGetAddRowsOriginColumn(out columnName))
            {
                IDataColumn dummy;
                if (this.HasData && this.TryGetColumn(columnName, out dummy))
                {
                    return true;
                }
            }
            // Clears any name written by a child call when the column is not present in this
            // producer's output.
            columnName = null;
            return false;
        }

        /// <inheritdoc />
        internal override void GetAllProducersInPathTo(DataColumnProducer producer, HashSet<DataColumnProducer> producersInPath)
        {
            producersInPath.Add(this);

            if (ReferenceEquals(producer, this))
            {
                return;
            }

            // Only the added side is checked. Any producer not found there is assumed to lie on
            // the original side.
            if (this.AddedData.ContainsProducer(producer))
            {
                this.AddedData.GetAllProducersInPathTo(producer, producersInPath);
            }
            else
            {
                this.OriginalData.GetAllProducersInPathTo(producer, producersInPath);
            }
        }

        /// <summary>
        /// The original data, where more columns are to be added.
        /// </summary>
        internal DataColumnProducer OriginalData
        {
            get { return originalData.Value; }
        }

        /// <summary>
        /// The data to add to the original data.
        /// </summary>
        internal DataColumnProducer AddedData
        {
            get { return addedData.Value; }
        }

        /// <summary>
        /// The settings.
        /// </summary>
        internal AddColumnsSettings Settings
        {
            get { return settings.Value; }
            set { settings.Value = value; }
        }

        /// <inheritdoc />
        internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand)
        {
            OriginalData.UpdateConnectionDependent(dataConnection, virtualJoinViewsIdsToUpdate, affectedLeafProducers, actionsToPerformBeforeLoadingOnDemand);
            AddedData.UpdateConnectionDependent(dataConnection, virtualJoinViewsIdsToUpdate, affectedLeafProducers, actionsToPerformBeforeLoadingOnDemand);
        }

        /// <inheritdoc />
        internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
        {
            return OriginalData.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds) || AddedData.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds);
        }

        /// <inheritdoc />
        internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
        {
            return OriginalData.DependsOnDataConnection(dataConnection) || AddedData.DependsOnDataConnection(dataConnection);
        }

        /// <summary>
        /// Internal use: Adds persistent data, as defined by <paramref name="container"/>.
        /// </summary>
        public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
        {
            // Embedded source data is added only at the top embedded level, before the children
            // add their own data.
            if (topEmbedded)
            {
                this.AddEmbeddedSourceDataIfTopProducer(container);
            }
            this.OriginalData.AddPersistentData(container, topEmbedded, isFrozenChild);
            this.AddedData.AddPersistentData(container, topEmbedded, isFrozenChild);
        }

        /// <summary>
        /// Internal use: Refreshes the producer this causing its data to be produced again (if the producer uses linked data).
        /// </summary>
        public override void RefreshThisProducerOnly() => UpdateProducerKeyAndForceRuntimePropertyEvaluation();

        /// <summary>
        /// Internal use: Reloads the data produced by this data column producer. If any child is prompted for input,
        /// the execution will be suspended.
        /// </summary>
        public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
        {
            this.UpdateProducerKeyAndForceRuntimePropertyEvaluation();
            yield break;
        }

        /// <summary>
        /// Internal use: Reloads the data produced by this data column producer and all its associated producers
        /// where <paramref name="isLeafAffected"/> is true. This includes any new primary key table produced by this
        /// or any child producer. The continuation will be invoked synchronous or asynchronous as specified.
        /// </summary>
        public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
        {
            // Even when nothing can be refreshed, the continuation is still called with no error
            // and no change, so the caller's chain always completes.
            if (!IsRefreshable(refreshEmbeddedSources))
            {
                return continuation(null, false, primaryKeyTable);
            }

            log.Debug("Refresh.");

            // The original data is refreshed first and the added data inside its continuation, so
            // both sides are refreshed in order before the join key changes.
            return OriginalData.Refresh((Exception exception, bool originalChanged, ViewHandle primaryKeys) =>
            {
                // An error from the original side stops the chain before the added side is
                // refreshed.
                if (exception != null)
                {
                    return continuation(exception, originalChanged, primaryKeys);
                }

                return AddedData.Refresh((Exception exception2, bool addedChanged, ViewHandle primaryKeys2) =>
                {
                    // The join is stale if either side changed. For example, original changed and
                    // added unchanged gives true.
                    var changed = originalChanged | addedChanged;

                    // A new key is set only on success with a change. Otherwise the cached join is
                    // kept.
                    if (exception2 == null && changed)
                    {
                        log.Debug("Refresh: Setting new producer key.");

                        UpdateProducerKeyAndForceRuntimePropertyEvaluation();
                    }

                    // The primary keys from the added side are passed on, since that was the last
                    // refresh in the chain.
                    return continuation(exception2, changed, primaryKeys2);
                }, callContinuationAsync, isLeafAffected, primaryKeys, refreshEmbeddedSources, loadSettings);
            }, callContinuationAsync, isLeafAffected, primaryKeyTable, refreshEmbeddedSources, loadSettings);
        }

        /// <summary>
        /// Allows the editing of settings for all source data producer starting from this producer and continuing recursively.
        /// </summary>
        /// <returns>True if settings were changed, false otherwise.</returns>
        public override bool EditSettings(bool topEmbedded)
        {
            bool changedSettingsForOriginalData = false;
            bool changedSettingsForAddedData = false;

            // Each side is edited only if it reports editable settings. Both sides may be edited
            // in one call.
            if (this.OriginalData.HasEditableSettings(topEmbedded))
            {
                changedSettingsForOriginalData = this.OriginalData.EditSettings(topEmbedded);
            }
            if (this.AddedData.HasEditableSettings(topEmbedded))
            {
                changedSettingsForAddedData = this.AddedData.EditSettings(topEmbedded);
            }
            return changedSettingsForOriginalData || changedSettingsForAddedData;
        }

        /// <inheritdoc />
        public override bool CanProducerBeRefreshed(DataColumnProducer producer)
        {
            if (ReferenceEquals(producer, this))
            {
                // NOTE: Refreshing this producer will also refresh the original data.
                // If only the added data is refreshed, the refresh system, see Refresh(), will not
                // ask for refreshing the original data. This may lead to an inconsistency in a frozen child, where the lengths of the original data and the added data
                // do not match, which leads to an exception in the refresh.
                // Hence we can only refresh this producer if both original and added data have been loaded.
                return this.OriginalData.HasData && this.AddedData.HasData;
            }

            // A producer under the added side may be refreshed only if the original side already
            // has data to join against, for the reason given in the note above.
            if (AddedData.ContainsProducer(producer))
            {
                if (!AddedData.CanProducerBeRefreshed(producer))
                {
                    return false;
                }

                return OriginalData.HasData;
            }

            // Anything not under the added side is treated as under the original side, so it needs
            // the added side to hold data.
            if (!OriginalData.CanProducerBeRefreshed(producer))
            {
                return false;
            }

            return AddedData.HasData;
        }

        /// <inheritdoc />
        public override HashSet<DataColumnProducer> GetAllFrozenChildren()
        {
            HashSet<DataColumnProducer> frozenChildren = OriginalData.GetAllFrozenChildren();
            frozenChildren.AddRange(AddedData.GetAllFrozenChildren());
            return frozenChildren;
        }

        /// <inheritdoc />
        public override bool ContainsProducer(DataColumnProducer producer)
        {
            return base.ContainsProducer(producer) || AddedData.ContainsProducer(producer) || OriginalData.ContainsProducer(producer);
        }

        internal override HashSet<string> RemoveErroneusExternalIdsPre50()
        {
            var originalResult = OriginalData.RemoveErroneusExternalIdsPre50();
            var addedResult = AddedData.RemoveErroneusExternalIdsPre50();

            // External ids removed from either child are also taken out of the column map, so the
            // map does not keep names that no longer exist.
            var newSettings = DataColumnSignature.RemoveExternalIdForColumnProducerNamesInMap(this.Settings.Map, originalResult, addedResult);
            // Settings are replaced through the property rather than changed in place, so the
            // Settings trigger fires.
            this.Settings = this.Settings.ReplaceMap(newSettings);

            var result = new HashSet<string>(originalResult);
            result.AddRange(addedResult);
            return result;
        }

        /// <inheritdoc />
        internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
        {
            // Direct children are checked first. Each replacement regenerates the key, because the
            // join inputs have changed.
            if (ReferenceEquals(oldChild, AddedData))
            {
                this.addedData.Value = newChild;
                this.RefreshThisProducerOnly();
                return true;
            }

            if (ReferenceEquals(oldChild, OriginalData))
            {
                this.originalData.Value = newChild;
                this.RefreshThisProducerOnly();
                return true;
            }

            // The added subtree is searched before the original subtree, and only the first match
            // is replaced.
            bool result = AddedData.ReplaceChildWith(oldChild, newChild);
            if (result)
            {
                this.RefreshThisProducerOnly();
            }
            else
            {
                result = OriginalData.ReplaceChildWith(oldChild, newChild);
                if (result)
                {
                    this.RefreshThisProducerOnly();
                }
            }

            return result;
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal override ColumnProducerContext GetProducerContext()
        {
            var originalContext = OriginalData.ResultKey;
            var addedContext = AddedData.ResultKey;
            // A result-key context is built only when both children have result keys. Otherwise a
            // plain context is used.
            if (originalContext != null && addedContext != null)
            {
                return new ResultKeyBasedProducerContext(originalContext, addedContext);
            }
            return new ColumnProducerContext();
        }

        internal override void AssignEmptyData()
        {
            var dataPool = this.Context.GetService<DataPool>();
            // A new key is set before pushing, so the empty data is stored under its own pool
            // entry and not under the previous result.
            this.producerKey.Value = Guid.NewGuid().ToString();
            dataPool.PushData(ProducerKey, GetProducerContext(), GenerateEmptyData());
        }
        /// <inheritdoc />
        protected override CxxViewResult GetViewResultCore()
        {
            return (CxxViewResult)this.dataReference.Value.ProducerResult;
        }

        internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
        {
            // With child producers included, the added side's history is nested as a detail and
            // this entry is chained after the original side's history.
            DataHistoryBuilder historyEntry = DataHistoryBuilder.CreateSelectMenuPath(UIPath.Data.AddContent);
            if (includeChildProducers)
            {
                historyEntry.AddDetail(this.AddedData.GenerateDataHistory(includeChildProducers));
                historyEntry.AddDetailText(Localization.Format(Resources.AddDataAsColumns, this.Context.GetAncestor<DataTable>().Name));
            }
            GenerateDataHistorySettings(historyEntry);

            if (includeChildProducers)
            {
                DataHistoryBuilder originalHistory = this.OriginalData.GenerateDataHistory(includeChildProducers);
                originalHistory.AddNextEntry(historyEntry);
                GenerateRemovedColumnsEntry(originalHistory);
                return originalHistory;
            }

            // Without child producers, only this step is described, including removed columns.
            GenerateRemovedColumnsEntry(historyEntry);
            AddColumnOrigins_DebugOnly(historyEntry);
            return historyEntry;
        }

        private void GenerateDataHistoryAddedColumns(DataHistoryBuilder entry)
        {
            ImmutableList<string> additionalColumns;
            if (this.DataExecutionInfo.AdditionalInformationDictionary.TryGetValue("addedColumnNames", out additionalColumns))
            {
                entry.AddDetail(Resources.DataTableHistory_AddedColumns, additionalColumns);
            }
        }
        /// <summary>
        /// Internal use: Generate data history for the add columns settings.
        /// </summary>
        private void GenerateDataHistorySettings(DataHistoryBuilder entry)
        {
            // The explicit column map is listed only when matching is kept. With automatic
            // matching it would be recomputed anyway.
            entry.AddDetail(Resources.DataTableHistory_MatchingBehavior, Settings.PerformAutomaticMatch ? Resources.DataTableHistory_RedoMatch : Resources.DataTableHistory_KeepMatch);
            if (!Settings.PerformAutomaticMatch)
            {
                entry.AddNames(Resources.DataTableHistory_MatchColumns, Settings.Map);
            }
            GenerateDataHistoryAddedColumns(entry);
            entry.AddNames(Resources.DataTableHistory_IgnoreColumns, Settings.IgnoredColumns);
            switch (Settings.JoinType)
            {
                case JoinType.InnerJoin:
                    entry.AddDetail(Resources.DataTableHistory_JoinColumnsType, Resources.DataTableHistory_JoinTypeInnerJoin);
                    break;
                case JoinType.LeftOuterJoin:
                    entry.AddDetail(Resources.DataTableHistory_JoinColumnsType, Resources.DataTableHistory_JoinTypeLeftOuterJoin);
                    break;
                case JoinType.RightOuterJoin:
                    entry.AddDetail(Resources.DataTableHistory_JoinColumnsType, Resources.DataTableHistory_JoinTypeRightOuterJoin);
                    break;
                case JoinType.FullOuterJoin:
                    entry.AddDetail(Resources.DataTableHistory_JoinColumnsType, Resources.DataTableHistory_JoinTypeFullOuterJoin);
                    break;
                case JoinType.LeftSingleMatchJoin:
                    entry.AddDetail(Resources.DataTableHistory_JoinColumnsType, Resources.DataTableHistory_JoinTypeLeftSingleMatchJoin);
                    break;
                case JoinType.RightSingleMatchJoin:
                    entry.AddDetail(Resources.DataTableHistory_JoinColumnsType, Resources.DataTableHistory_JoinTypeRightSingleMatchJoin);
                    break;
                default:
                    // Every JoinType needs its own history text. A value not listed here throws
                    // instead of being left out of the history.
                    throw new EnumNotImplementedException<JoinType>(Settings.JoinType);
            }
            entry.AddDetail(Resources.DataTableHistory_TreatEmptyValuesAsEqual, Settings.TreatEmptyValuesAsEqual ? Resources.Yes : Resources.No);
        }

        /// <summary>
        /// Internal use: Calculate and returns a <see cref="ProducerResult"/> for this producer.
        /// This is the same function used to retrieve the data but without attaching to or writing to the Data Pool.
        /// </summary>
        /// <remarks>
        /// There can be no side effects in this function. It must be thread safe.
        /// </remarks>
        internal override ProducerResult GetColumnsAndProperties()
        {
            // The remarks require no side effects. The counter, the progress subtask and the issue
            // report are the only outside effects.
            CorePerformanceCounters.Data.IncrementAddColumnsExecutionCount();
            ProducerResult result = null;
            PartialDataLoadReport addColumnsIssues = new PartialDataLoadReport();
            Framework.ApplicationModel.ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressForAddColumnsProducer, () =>
            {
                // Promotion is enabled only when this producer is the top producer of its data
                // table.
                var autoPromote = Context.GetAncestor<DataTable>().Producer == this;
                AddColumnsConfigurationResult dummy;
                AddColumnsImplementation.Properties dummy2;

                result = AddColumnsImplementation.CalculateResult(
                    settings.Value,
                    this.OriginalData.GetViewResult(),
                    this.AddedData.GetViewResult(),
                    addColumnsIssues,
                    base.Context.GetService<CxxSession>(),
                    base.Context.GetService<GlobalMethodRegistry>(),
                    base.Context.GetService<IDataPropertyRegistry>(),
                    true,
                    AddColumnsImplementation.CalculationMode.Data,
                    autoPromote,
                    out dummy, out dummy2,
                    int.MaxValue, int.MaxValue);
            });
            // Issues are collected in a local report inside the subtask and reported once after
            // the calculation finishes.
            ReportIssuesForAttachedProducer(new[] { DataExecutionInfo.Create(addColumnsIssues) });
            return result;
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, originalData);
            SerializeProperty(info, context, addedData);
            SerializeProperty(info, context, settings);
            SerializeProperty(info, context, producerKey);
            // Mirrors the version check in the deserializing constructor: DataExecutionInfo is
            // written only when saving at version 33.0 or later, so older formats never get a
            // field they cannot read.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(33, 0))
            {
                SerializeProperty(info, context, dataExecutionInfo);
            }
        }

        /// <summary>
        /// Contains all configuration that should be applied to the columns of this producer.
        /// </summary>
        protected override Trigger ColumnsCoreTrigger(DocumentNode node)
        {
            // Settings and ProducerKey are watched directly, and each child is watched for changes
            // to its Columns.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.Settings, PrivatePropertyNames.ProducerKey),
                Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(node, PrivatePropertyNames.OriginalData, DataColumnProducer.PropertyNames.Columns),
                Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(node, PrivatePropertyNames.AddedData, DataColumnProducer.PropertyNames.Columns)
                );
        }
        /// <inheritdoc/>
        protected override ICollection<IDependentComponent> GetHardDependenciesCore()
        {
            // A reference comparer is used, so the two children stay as two dependencies even if
            // they compare equal by value.
            return new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default) { OriginalData, AddedData };
        }
 
        /// <inheritdoc />
        protected override IList<CxxDataColumn> ColumnsCoreCompute()
        {
            return this.dataReference.Value.Columns;
        }

        private static DataPoolReference GetDataReference_(DocumentNode node)
        {
            var columnProducer = (DataColumnProducer)node;
            return columnProducer.Context.GetService<DataPool>().GetData(columnProducer, DataPoolReferenceType.AddColumns);
        }

        private void UpdateProducerKeyAndForceRuntimePropertyEvaluation()
        {
            // A new GUID gives the cache a key it has not seen, so the data reference has to be
            // produced again and cannot reuse the old pool entry.
            this.producerKey.Value = Guid.NewGuid().ToString();
            // Reading the value forces the runtime property to evaluate at once against the new
            // key, before the execution info is recomputed.
            var test = dataReference.Value;
            // Runs after the key change so the reported added columns and notices match the new
            // configuration.
            this.ComputeDataExecutionInfo();
        }

        private static readonly ILog log = LogManager.GetLogger(typeof (AddColumnsColumnProducer));
    }
}
