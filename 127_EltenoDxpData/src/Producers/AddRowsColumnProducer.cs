using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net;

namespace Elteno.Dxp.Data.Producers
{
	/// <summary>
	/// Adds the rows from a second <see cref="DataColumnProducer"/> to the rows of the original one.
	/// </summary>
	[Serializable]
	[PersistenceVersion(33, 0)]
	[PersistenceCompatibilityFieldAdded(33, 0, "DataExecutionInfo", typeof(DataExecutionInfo))]
	internal sealed class AddRowsColumnProducer : FilteredColumnProducer
	{
		private readonly UndoableCrossReferenceProperty<DataColumnProducer> originalData;
		private readonly UndoableCrossReferenceProperty<DataColumnProducer> addedData;
		private readonly UndoableProperty<AddRowsSettings> settings;
		private readonly UndoableProperty<string> producerKey;
		private readonly UndoableProperty<DataExecutionInfo> dataExecutionInfo;
		[NonSerialized]
		private readonly RuntimeProperty<DataPoolReference> dataReference;
		private static readonly ILog log = LogManager.GetLogger(typeof(AddRowsColumnProducer));
		/// <summary>
		/// Property names available on in DataColumns.
		/// </summary>
		public abstract new class PropertyNames : FilteredColumnProducer.PropertyNames
		{
			/// <summary>
			/// Protected constructor to avoid base having public constructor.
			/// </summary>
			protected PropertyNames() { }
		}
		/// <summary>
		/// Private properties for DataColumns.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor to avoid base having public constructor.
			/// </summary>
			protected PrivatePropertyNames() { }

			/// <summary>
			/// Gets the name of the ProducerKey property.
			/// </summary>
			public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");
			/// <summary>
			/// Gets the name of the OriginalData property.
			/// </summary>
			public static readonly PropertyName OriginalData = CreatePropertyName("OriginalData");
			/// <summary>
			/// Gets the name of the AddedData property.
			/// </summary>
			public static readonly PropertyName AddedData = CreatePropertyName("AddedData");
			/// <summary>
			/// Gets the name of the Settings property.
			/// </summary>
			public static readonly PropertyName Settings = CreatePropertyName("Settings");
			/// <summary>
			/// Gets the name of the DataExecutionInfo property.
			/// </summary>
			public static readonly PropertyName DataExecutionInfo = CreatePropertyName("DataExecutionInfo");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AddRowsColumnProducer"/> class.
		/// </summary>
		/// <param name="originalData">The original source of data in the table.</param>
		/// <param name="addedData">The data to be added to the table.</param>
		/// <param name="settings">The settings describing how the rows are added.</param>
		/// <param name="initialProducerKey">
		/// The initial Producer Key.
		/// By setting this, a client can provide a known producer key for use when saving AddRows Producers to file,
		/// which can then be used later on to correctly import the produce data.<br/>
		/// If this value is <code>null</code>, a random Guid is used as the producer key.
		/// </param>
		public AddRowsColumnProducer(DataColumnProducer originalData, DataColumnProducer addedData, AddRowsSettings settings, [CanBeNull] string initialProducerKey)
		{
			Robustness.ValidateArgumentNotNull("originalData", originalData);
			Robustness.ValidateArgumentNotNull("addedData", addedData);
			Robustness.ValidateArgumentNotNull("settings", settings);

			CreateProperty(PrivatePropertyNames.OriginalData, out this.originalData, originalData);
			CreateProperty(PrivatePropertyNames.AddedData, out this.addedData, addedData);
			CreateProperty(PrivatePropertyNames.Settings, out this.settings, settings);
			// When no key is given, a random Guid string makes the key unique, so saved data
			// cannot collide with another producer's data.
			CreateProperty(PrivatePropertyNames.ProducerKey, out this.producerKey, initialProducerKey ?? Guid.NewGuid().ToString());
			CreateProperty(PrivatePropertyNames.DataExecutionInfo, out this.dataExecutionInfo, DataExecutionInfo.CreateEmpty());
			
			InitRuntimeProperties(out this.dataReference);
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		AddRowsColumnProducer(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.OriginalData, out this.originalData);
			DeserializeProperty(info, context, PrivatePropertyNames.AddedData, out this.addedData);
			DeserializeProperty(info, context, PrivatePropertyNames.Settings, out this.settings);
			DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out this.producerKey);

			// Files saved before version 33.0 carry no DataExecutionInfo entry, so an empty one is
			// created instead of read. This pairs with the version check in GetObjectData.
			if (context.GetPersistedVersion(info, typeof(AddRowsColumnProducer)).IsLessThan(33, 0))
			{
				CreateProperty(PrivatePropertyNames.DataExecutionInfo, out this.dataExecutionInfo, DataExecutionInfo.CreateEmpty());
			}
			else
			{
				DeserializeProperty(info, context, PrivatePropertyNames.DataExecutionInfo, out this.dataExecutionInfo);
			}
			
			InitRuntimeProperties(out this.dataReference);
		}

        /// <summary>
		/// Gets whether this producer has any editable settings.
		/// </summary>
		/// <param name="topEmbedded">Whether this producer is the first individual embedded producer.</param>
		/// <returns><code>true</code> if this producer has editable settings, otherwise <code>false</code>.</returns>
		public override bool HasEditableSettings(bool topEmbedded)
        {
	        // Editable settings are only those of the children. This producer adds none of its
	        // own.
	        return OriginalData.HasEditableSettings(topEmbedded) || AddedData.HasEditableSettings(topEmbedded);
        }

        /// <inheritdoc />
        protected override void OnConfigure()
        {
	        base.OnConfigure();
	        ComputeDataExecutionInfo();
        }

        /// <summary>
        /// Stores the new data computed on the ViewHandle received from the hub after the Producer has been fully readied.
        /// </summary>
        /// <param name="result">The result from the ready call.</param>
		public void SetNewData(ProducerReadyResult result)
		{
			InternalTransaction(new Executor(() =>
			{
				// Adding the cloned view to the pool yields the key it is stored under. Assigning
				// it here re-triggers the data reference, which the null check below then verifies
				// inside the same transaction.
				producerKey.Value = result.AddClonedViewToDataPool();
				dataExecutionInfo.Value = result.MainExecutionInfo;
				ReportIssuesForAttachedProducer(result.NotificationServiceInformation);

				// If the reference is still null, the exception is raised inside the transaction
				// rather than being left for later use of the producer.
				if (dataReference.Value == null)
				{
					throw new InvalidOperationException("The data reference should not be null.");
				}
			}));
		}

		/// <summary>
		/// Gets a value indicating whether the underlying data producer supports being refreshed when it is needed.
		/// </summary>
		public override bool IsRefreshableByNeed { get { return false; } }

		/// <summary>
		/// As data is precomputed, the settings of a Add Rows producer cannot be evaluated lazily.
		/// </summary>
		public override bool ReloadDataForEachUser { get { return false; } set { throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer."); } }

		/// <summary>
		/// This string is used as short description for this producer in the UI.
		/// </summary>
		public override string DisplayString { get { return string.Empty; } }

		/// <summary>
		/// Gets a value indicating whether the data pool needs a refresh to compute the current data set.
		/// </summary>
		public override bool NeedsRefresh { get { return false; } }
		/// <summary>
		/// Determines whether this node is valid.
		/// </summary>
		public override ValidationResult IsValid { get { return ValidationResult.Valid; } }

		/// <summary>
		/// Gets the type of reference the producer is pushing, used as a hint for the target when retrieving the data; see <see cref="DataPoolReferenceType"/>.
		/// </summary>
		public override DataPoolReferenceType DataPoolReferenceType { get { return DataPoolReferenceType.AddRows; } }

		/// <summary>
		/// Gets a value indicating whether the producer uses sticky data (e.g. referenced producers data will be used instead of applying the actual operation).
		/// </summary>
		public override bool UseStickyData { get { return true; } }

		/// <inheritdoc />
		public override bool CanUseLinkedData()
		{
			return OriginalData.CanUseLinkedData() && AddedData.CanUseLinkedData();
		}

		/// <summary>
		/// Computes the linked data asynchronously, returning any <see cref="PromptRequest"/>'s which need to be resolved first.
		/// </summary>
		/// <param name="loadSettings">The <see cref="DataLoadSettings"/> that were left unset before performing loadOperation, and will possibly be updated.</param>
		internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings)
		{
			ComputeDataExecutionInfo();
			// This is an iterator, so ComputeDataExecutionInfo runs only when the caller
			// enumerates the result. It never yields any prompts.
			yield break;
		}

		/// <summary>
		/// Gets all leaf children(ExternalColumnProducer or OnDemandColumnProducer) that allows reload data for each user.
		/// </summary>
		/// <returns>The producers found.</returns>
		public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
		{
			var result = OriginalData.GetProducersThatAllowsReloadForEachUser();
			result.AddRange(AddedData.GetProducersThatAllowsReloadForEachUser());
			return result;
		}

		/// <summary>
		/// Retrieves the column name which shows where the data added with AddRows originated from.
		/// </summary>
		/// <param name="columnName">Will hold the column name if true is returned, otherwise null.</param>
		/// <returns>True if the AddRowsOriginColumn could be retrieved.</returns>
		public override bool TryGetAddRowsOriginColumn(out string columnName)
		{
			// A row source column name in this producer's own settings takes precedence, and the
			// children are not consulted. If that column is not present in the current data, the
			// result is false.
			if (!string.IsNullOrEmpty(Settings.RowSourceColumnName))
			{
				if (HasData)
				{
					columnName = Settings.RowSourceColumnName;
					IDataColumn dummy;
                    if (TryGetColumn(columnName, out dummy))
					{
						return true;
					}
				}
			}
			else if (OriginalData.TryGetAddRowsOriginColumn(out columnName) ||
				AddedData.TryGetAddRowsOriginColumn(out columnName))
			{
				IDataColumn dummy;
				if (HasData && TryGetColumn(columnName, out dummy))
				{
					return true;
				}
			}
			
			// Every path that does not find the column ends here, so the out value is always null
			// when false is returned.
			columnName = null;
			return false;
		}

        /// <inheritdoc />
        public override bool IsRefreshable(bool refreshEmbeddedSources)
		{
			// A missing child makes the producer unrefreshable rather than causing an exception.
			if (OriginalData == null || AddedData == null)
			{
				return false;
			}

			// Refreshable means at least one side can be refreshed, and the other side can either
			// be refreshed too or already has data to combine with.
			if (OriginalData.IsRefreshable(refreshEmbeddedSources))
			{
				return (AddedData.HasData || AddedData.IsRefreshable(refreshEmbeddedSources));
			}
			else
			{
				return AddedData.IsRefreshable(refreshEmbeddedSources) && OriginalData.HasData;
			}
		}

		/// <inheritdoc />
		public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
		{
			if (OriginalData == null || AddedData == null )
			{
				return new List<DataColumnProducer>();
			}

			var refreshable = false;
			var originalProducers = OriginalData.GetRefreshableProducers(refreshEmbeddedSources);
			var hasOriginalRefreshables = originalProducers.Count > 0;
			var addedProducers = AddedData.GetRefreshableProducers(refreshEmbeddedSources);
			var hasAddedRefreshables = addedProducers.Count > 0;
            
			// This applies the same rule as IsRefreshable, using the children's refreshable
			// producer lists instead of their IsRefreshable results.
			if (hasOriginalRefreshables)
			{
				refreshable = hasAddedRefreshables || (AddedData.HasData);
			}
			else if (hasAddedRefreshables)
			{
				refreshable = OriginalData.HasData;
			}

			// If the rule fails, an empty list is returned even when one side alone has
			// refreshable producers.
			if (!refreshable)
			{
				return new List<DataColumnProducer>();
			}

			List<DataColumnProducer> producers = new List<DataColumnProducer>();
			producers.AddRange(originalProducers);
			producers.AddRange(addedProducers);
			// This producer is added last, after all children, so it comes after the producers it
			// depends on.
			producers.Add(this);

			return producers;
		}

		/// <summary>
		/// Gets the properties which presumably apply for the data referenced by the producer.
		/// </summary>
		/// <remarks>
		/// The properties are calculated up front and reflect the limitations of the operation.
		/// </remarks>
		public override ResultProperties ResultProperties { get { return dataReference.Value.ResultProperties; } }

		/// <summary>
		/// Gets the execution information computed for the added rows.
		/// </summary>
		public DataExecutionInfo DataExecutionInfo { get { return dataExecutionInfo.Value; } }

		/// <seealso cref="DataExecutionInfo"/>
		private void ComputeDataExecutionInfo()
		{
			PartialDataLoadReport addRowsIssues = new PartialDataLoadReport();
			// In configuration mode only the configuration result is kept. The int.MaxValue
			// arguments pass no lower limit to the calculation.
			AddRowsImplementation.CalculateResult(Settings, OriginalData.GetViewResult(), AddedData.GetViewResult(), addRowsIssues,
												Context.GetService<CxxSession>(),
												Context.GetService<GlobalMethodRegistry>(),
												Context.GetService<IDataPropertyRegistry>(),
												importMode: true,
												AddRowsImplementation.CalculationMode.ConfigurationResult, out var _, out var result,
												out var _, int.MaxValue, int.MaxValue);

			dataExecutionInfo.Value = CreateDataExecutionInfo(addRowsIssues, result);
		}

		// helper for ComputeDataExecutionInfo.
		internal static DataExecutionInfo CreateDataExecutionInfo(PartialDataLoadReport loadReport, AddRowsImplementation.AddRowsConfigurationResult configurationResult)
		{
			// Ignored additional columns are left out, so the history lists only the added columns
			// that actually appear in the result.
			var addedColumnNames = configurationResult.AdditionalColumnConfigurations.Where(col => !col.IsIgnored).Select(col => col.Column.DisplaySignature.Name);
			return DataExecutionInfo.Create(loadReport, addedColumnNames);
		}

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
			// This producer is added before its children.
			producers.Add(this);
			AddedData.GetAllProducersInTree(producers);
			OriginalData.GetAllProducersInTree(producers);
		}

		/// <inheritdoc />
		internal override void GetAllProducersInPathTo(DataColumnProducer producer, HashSet<DataColumnProducer> producersInPath)
		{
			producersInPath.Add(this);

			if (producer == this)
			{
				return;
			}

			// The added side is searched first. Any other producer is assumed to lie on the
			// original side.
			if (AddedData.ContainsProducer(producer))
			{
				AddedData.GetAllProducersInPathTo(producer, producersInPath);
				return;
			}

			OriginalData.GetAllProducersInPathTo(producer, producersInPath);
		}

		/// <summary>
		/// Gets a producer key that uniquely identifies this computed result.
		/// </summary>
		public override string ProducerKey { get { return producerKey.Value; } }

		/// <inheritdoc />
		protected override Trigger SettingsTrigger => Trigger.CreateCompositeTrigger(base.SettingsTrigger, Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.Settings));

		/// <summary>
		/// Gets a value indicating whether this producer should save persistent data files.
		/// </summary>
		public override bool SavePersistentData { get { return true; } }
		/// <summary>
		/// Gets a value indicating whether this producer has loaded its data.
		/// </summary>
		public override bool HasData
		{
			get { return Context.GetService<DataPool>().HasData(this); }
		}
		/// <summary>
		/// Gets a value indicating whether this is a leaf producer, that is whether it is a retrieval type producer that has to get its data from outside of Elteno. AddRowsColumnProducer is not a leaf producer; this property always returns false.
		/// </summary>
		public override bool IsLeafProducer { get { return false; } }

		/// <summary>
		/// Gets the producer that supplies the original data.
		/// </summary>
		internal DataColumnProducer OriginalData { get { return originalData.Value; } }
		/// <summary>
		/// Gets the producer that supplies the data to add.
		/// </summary>
		internal DataColumnProducer AddedData { get { return addedData.Value; } }

		/// <inheritdoc />
		internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			OriginalData.UpdateConnectionDependent(dataConnection, virtualJoinViewsIdsToUpdate, affectedLeafProducers, actionsToPerformBeforeLoadingOnDemand);
			AddedData.UpdateConnectionDependent(dataConnection, virtualJoinViewsIdsToUpdate, affectedLeafProducers, actionsToPerformBeforeLoadingOnDemand);
		}

		/// <inheritdoc />
		internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
		{
			return OriginalData.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds) ||
				AddedData.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds);
		}

		/// <inheritdoc />
		internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
		{
			return OriginalData.DependsOnDataConnection(dataConnection) ||
				AddedData.DependsOnDataConnection(dataConnection);
		}

		/// <summary>
		/// Gets or sets the settings that stores how the added rows and original rows are related.
		/// </summary>
		internal AddRowsSettings Settings
		{
			get { return this.settings.Value; }
			set { this.settings.Value = value; }
		}

		/// <inheritdoc />
		public override HashSet<DataColumnProducer> GetAllFrozenChildren()
		{
			var r = OriginalData.GetAllFrozenChildren();
			r.AddRange(AddedData.GetAllFrozenChildren());
			return r;
		}

		/// <inheritdoc />
		public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
		{
			// Embedded source data is added only for the top embedded producer, before the
			// children add their own data.
			if (topEmbedded)
			{
				AddEmbeddedSourceDataIfTopProducer(container);
			}

			OriginalData.AddPersistentData(container, topEmbedded, isFrozenChild);
			AddedData.AddPersistentData(container, topEmbedded, isFrozenChild);
		}

        /// <inheritdoc />
		public override bool EditSettings(bool topEmbedded)
		{
			var added = false;
			var original = false;

			// Each child is edited only if it reports editable settings. The result is true if
			// either edit made a change.
			if (OriginalData.HasEditableSettings(topEmbedded))
			{
				original = OriginalData.EditSettings(topEmbedded);
			}

			if (AddedData.HasEditableSettings(topEmbedded))
			{
				added = AddedData.EditSettings(topEmbedded);
			}

			return (original || added);
		}

        /// <inheritdoc />
        public override bool CanProducerBeRefreshed(DataColumnProducer producer)
		{
			if (producer == this)
			{
				// Refreshing this producer by itself needs data on both sides.
				return OriginalData.HasData && AddedData.HasData;
			}
			else if (AddedData.ContainsProducer(producer))
			{
				if (!AddedData.CanProducerBeRefreshed(producer))
				{
					return false;
				}

				return OriginalData.HasData;
			}
			else
			{
				if (!OriginalData.CanProducerBeRefreshed(producer))
				{
					return false;
				}

				return AddedData.HasData;
			}
		}

		/// <summary>
		/// Checks whether the entire super-tree contains a producer.
		/// </summary>
		public override bool ContainsProducer(DataColumnProducer producer)
		{
			return base.ContainsProducer(producer) || AddedData.ContainsProducer(producer) || OriginalData.ContainsProducer(producer);
		}

        /// <inheritdoc />
        public override void RefreshThisProducerOnly()
        {
	        UpdateProducerKeyAndForceRuntimePropertyEvaluation();
        }

        /// <inheritdoc />
        public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
        {
	        UpdateProducerKeyAndForceRuntimePropertyEvaluation();
	        // This is an iterator, so nothing is refreshed until the sequence is enumerated.
	        yield break;
        }

        /// <inheritdoc />
        public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
        {
			// When the producer is not refreshable, the continuation is still called with no error
			// and no change, so the caller's chain always completes.
			if (!IsRefreshable(refreshEmbeddedSources))
			{
				return continuation(null, false, primaryKeyTable);
			}

			log.Debug("Refresh.");

			// The original side is refreshed first, and the added side is refreshed only inside
			// its continuation. The primary keys coming out of the original refresh are handed on
			// to the added refresh.
			return OriginalData.Refresh(
				(exception, originalChanged, primaryKeys) =>
				{
					// If the original refresh fails, the added data is never refreshed and the
					// error goes straight to the caller.
					if (exception != null)
					{
						return continuation(exception, originalChanged, primaryKeys);
					}

					return AddedData.Refresh(
						(exception2, addedChanged, primaryKeys2) =>
						{
							// The combined result counts as changed when either side changed.
							var combinedChanged = addedChanged || originalChanged;

							// A new key is taken only when the added refresh succeeded and
							// something changed. Otherwise the existing pooled data and key are
							// kept.
							if (exception2 == null && combinedChanged)
							{
								log.Debug("Refresh: Setting new producer key.");
								UpdateProducerKeyAndForceRuntimePropertyEvaluation();
							}

							return continuation(exception2, combinedChanged, primaryKeys2);
						}
					, callContinuationAsync, isLeafAffected, primaryKeys, refreshEmbeddedSources, loadSettings);
				}
			, callContinuationAsync, isLeafAffected, primaryKeyTable, refreshEmbeddedSources, loadSettings);
		}

		/// <inheritdoc />
		internal override void AssignEmptyData()
		{
			DataPool dataPool = Context.GetService<DataPool>();

			// A fresh key is assigned before pushing, so the empty data is stored under its own
			// key and does not replace data stored under the old one.
			this.producerKey.Value = Guid.NewGuid().ToString();

			dataPool.PushData(this.ProducerKey, GetProducerContext(), GenerateEmptyData());
		}

		/// <inheritdoc />
		internal override HashSet<string> RemoveErroneusExternalIdsPre50()
		{
			var removedExternalIds = OriginalData.RemoveErroneusExternalIdsPre50();

			var removedAddedMapExt = AddedData.RemoveErroneusExternalIdsPre50();

			// External ids removed from either child are also stripped from the column map, so the
			// map keeps matching the renamed child columns.
			var newMap = DataColumnSignature.RemoveExternalIdForColumnProducerNamesInMap(Settings.Map, removedExternalIds, removedAddedMapExt);

			// The map is replaced through the Settings setter, so the change goes through the
			// undoable property.
			Settings = Settings.ReplaceMap(newMap);

			var allRemovedExternalIds = new HashSet<string>(removedExternalIds);

			allRemovedExternalIds.AddRange(removedAddedMapExt);

			return allRemovedExternalIds;
		}

		/// <inheritdoc />
		internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
		{
			// Direct children are matched by reference first, then nested descendants, added side
			// before original. Each successful replacement refreshes this producer so a new key is
			// taken.
			if (oldChild == AddedData)
			{
				addedData.Value = newChild;
				RefreshThisProducerOnly();
				return true;
			}
			if (oldChild == OriginalData)
			{
				originalData.Value = newChild;
				RefreshThisProducerOnly();
				return true;
			}
			else if (AddedData.ReplaceChildWith(oldChild, newChild))
			{
				RefreshThisProducerOnly();
				return true;
			}
			else if (OriginalData.ReplaceChildWith(oldChild, newChild))
			{
				RefreshThisProducerOnly();
				return true;
			}

			return false;
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly]
		internal override ColumnProducerContext GetProducerContext()
		{
			// A result-key-based context is possible only when both children have a result key.
			// Otherwise a plain context is used.
			var originalKey = OriginalData.ResultKey;
			var addedKey = AddedData.ResultKey;
			if ((originalKey != null) && (addedKey != null))
			{
				return new ResultKeyBasedProducerContext(originalKey, addedKey);
			}
			else
			{
				return new ColumnProducerContext();
			}
		}

		/// <inheritdoc />
		protected override CxxViewResult GetViewResultCore()
		{
			return (CxxViewResult)dataReference.Value.ProducerResult;
		}

		/// <summary>
		/// Generates data history for this column producer; see <see cref="DataHistoryEntry"/>.
		/// </summary>
		/// <returns>The data history (<see cref="DataHistoryEntry"/>) for this producer.</returns>
		/// <param name="includeChildProducers">Indicates whether data history should be generated for this producer and all of its child producers.</param>
		internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
		{
			DataHistoryBuilder entry = DataHistoryBuilder.CreateSelectMenuPath(UIPath.Data.AddContent);
			if (includeChildProducers)
			{
				entry.AddDetail(AddedData.GenerateDataHistory(includeChildProducers));
				entry.AddDetailText(Localization.Format(Resources.AddDataAsRows, Context.GetAncestor<DataTable>().Name));
			}

			entry.AddDetail(Resources.DataTableHistory_MatchingBehavior, Settings.PerformAutomaticMatch ? Resources.DataTableHistory_RedoMatch : Resources.DataTableHistory_KeepMatch);

			// Explicit column matches are listed only when automatic matching is off, because
			// automatic matching recomputes them.
			if (!Settings.PerformAutomaticMatch)
			{
				entry.AddNames(Resources.DataTableHistory_MatchColumns, Settings.Map);
			}

			GenerateDataHistoryAddedColumns(entry);
			entry.AddNames(Resources.DataTableHistory_IgnoreColumns, Settings.IgnoredColumns);

			if (!string.IsNullOrEmpty(Settings.RowSourceColumnName))
			{
				entry.AddDetail(Resources.DataTableHistory_AddRows_ColumnShowingRowOrigin, Settings.RowSourceColumnName);

				// The value identifying existing rows is recorded only when a new source column is
				// created.
				if (Settings.CreateNewSourceColumn)
				{
					entry.AddDetail(Resources.DataTableHistory_AddRows_ExistingRowsIdentifyingValue, Settings.OriginalRowSourceValue);
				}

				entry.AddDetail(Resources.DataTableHistory_AddRows_NewRowsIdentifyingValue, Settings.NewRowSourceValue);
			}

			// With children included, the returned history is the original side's chain, with this
			// entry appended after it. The added side's history is nested inside this entry as a
			// detail.
			if (includeChildProducers)
			{
				var childHistory = OriginalData.GenerateDataHistory(includeChildProducers);
				childHistory.AddNextEntry(entry);
				GenerateRemovedColumnsEntry(childHistory);
				return childHistory;
			}

			GenerateRemovedColumnsEntry(entry);
			AddColumnOrigins_DebugOnly(entry);
			return entry;
		}

		private void GenerateDataHistoryAddedColumns(DataHistoryBuilder entry)
		{
			// The "addedColumnNames" entry is looked up by name. When it is absent or empty, no
			// added-columns detail is written.
			if( this.DataExecutionInfo.AdditionalInformationDictionary.TryGetValue("addedColumnNames", out var columnNames) && columnNames.Any() )
				entry.AddDetail(Resources.DataTableHistory_AddRows_AdditionalColumnsAdded, columnNames);
		}

        /// <inheritdoc />
		internal override ProducerResult GetColumnsAndProperties()
		{
			CorePerformanceCounters.Data.IncrementAddRowsExecutionCount();

			ProducerResult result = null;

			var addRowsIssues = new PartialDataLoadReport();

			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressForAddRowsColumnProducer, () =>
			{
				// Issues are collected into addRowsIssues during the calculation and reported only
				// after the subtask finishes.
				result = AddRowsImplementation.CalculateResult(settings.Value, OriginalData.GetViewResult(), AddedData.GetViewResult(), addRowsIssues,
														Context.GetService<CxxSession>(),
														Context.GetService<GlobalMethodRegistry>(),
														Context.GetService<IDataPropertyRegistry>(),
														importMode: true,
														AddRowsImplementation.CalculationMode.Data, out var _, out var _, out var _, int.MaxValue, int.MaxValue);
			});

			// The issues are wrapped in a new DataExecutionInfo for reporting only. The stored
			// dataExecutionInfo is left unchanged.
			ReportIssuesForAttachedProducer(new[] { DataExecutionInfo.Create(addRowsIssues) });

			return result;
		}

		/// <inheritdoc />
		protected override Trigger ColumnsCoreTrigger(DocumentNode node)
        {
			Trigger originalDataTrigger = Trigger.CreateMutablePropertyTrigger(node, PrivatePropertyNames.OriginalData, ColumnsCoreReferenceTrigger);
			// ProducerKey is listed alongside Settings so that any key change, whether from a
			// refresh, SetNewData or AssignEmptyData, re-triggers the data reference lookup.
			Trigger settingsTrigger = Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.Settings, PrivatePropertyNames.ProducerKey);
			Trigger addedDataTrigger = Trigger.CreateMutablePropertyTrigger(node, PrivatePropertyNames.AddedData, ColumnsCoreReferenceTrigger);

			return Trigger.CreateCompositeTrigger(settingsTrigger, originalDataTrigger, addedDataTrigger);
		}

		/// <inheritdoc />
		protected override ICollection<IDependentComponent> GetHardDependenciesCore()
		{
			// Reference equality keeps both children as separate dependencies even if they compare
			// equal.
			return new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default) { OriginalData, AddedData };
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.originalData);
			SerializeProperty(info, context, this.addedData);
			SerializeProperty(info, context, this.settings);
			SerializeProperty(info, context, this.producerKey);

			// DataExecutionInfo is written only when persisting at 33.0 or later, so files saved
			// for an older version do not contain a field that version cannot read.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(33, 0))
			{
                SerializeProperty(info, context, this.dataExecutionInfo);
			}
		}

		/// <inheritdoc />
		protected override IList<CxxDataColumn> ColumnsCoreCompute() => this.dataReference.Value.Columns;

		private static DataPoolReference GetDataReference_(DocumentNode node)
		{
			// The node is always this producer's own node, as registered by InitRuntimeProperties.
			DataColumnProducer addRows = (DataColumnProducer)node;

			return addRows.Context.GetService<DataPool>().GetData(addRows, DataPoolReferenceType.AddRows);
		}

		private static readonly StatelessPropertyComputer<DataPoolReference> GetDataReference = new StatelessPropertyComputer<DataPoolReference>(GetDataReference_);

		private static Trigger ColumnsCoreReferenceTrigger_(DataColumnProducer dcp)
		{
			return Trigger.CreatePropertyTrigger(dcp, DataColumnProducer.PropertyNames.Columns);
		}

		private static readonly ReferenceTriggerDeclarer<DataColumnProducer> ColumnsCoreReferenceTrigger = new ReferenceTriggerDeclarer<DataColumnProducer>(ColumnsCoreReferenceTrigger_);

		/// <summary>
		/// Initialize the runtime properties
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> dataReference)
		{
			// The data reference is recomputed whenever ColumnsCoreTrigger fires, which covers
			// changes to settings, the key, either child reference, or either child's columns.
			CreateRuntimeProperty(FilteredColumnProducer.PropertyNames.ColumnsCore, out dataReference, new StatelessDependencyDeclarer(this.ColumnsCoreTrigger), GetDataReference);
		}

		/// <summary>
		/// Forces the Producer key to be regenerated and the runtime properties computed
		/// </summary>
		private void UpdateProducerKeyAndForceRuntimePropertyEvaluation()
		{
			// A fresh key changes ProducerKey, which the settings trigger in ColumnsCoreTrigger
			// watches. That invalidates the cached data reference, so the next read fetches it
			// from the pool again.
			producerKey.Value = Guid.NewGuid().ToString();

			// The value is read and discarded only to force the runtime property to be evaluated
			// now rather than on first use.
			var _ = dataReference.Value;

			// This runs after the reference is refreshed, so the execution info describes the
			// current children.
			ComputeDataExecutionInfo();
		}
	}
}
