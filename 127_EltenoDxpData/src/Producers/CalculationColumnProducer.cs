namespace Elteno.Dxp.Data.Producers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Modeling;
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataOverview;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Hub;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Data.Persistence;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// A column producer which is backed by a calculation.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class CalculationColumnProducer: FilteredColumnProducer
	{
		/// <summary>
		/// Property names
		/// </summary>
		public new abstract class PropertyNames : FilteredColumnProducer.PropertyNames
		{
			/// <summary>Gets the name of the DependsOn property.</summary>
			public static readonly PropertyName DependsOn = DocumentNode.PropertyNames.CreatePropertyName("DependsOn");

			/// <summary>The name of the 'UpdateBehavior' property.</summary>
			public static readonly PropertyName UpdateBehavior = DocumentNode.PropertyNames.CreatePropertyName("UpdateBehavior");

			/// <summary>
			/// The name of the 'CalculationExecution' property.
			/// </summary>
			public static readonly PropertyName CalculationExecution = DocumentNode.PropertyNames.CreatePropertyName("CalculationExecution");
		}

		/// <summary>
		/// Property names
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// These names are the keys under which the private persisted properties are written in
			/// GetObjectData and read back in the deserialization constructor.
			/// </summary>
			public static readonly PropertyName ProducerKey = DocumentNode.PropertyNames.CreatePropertyName("ProducerKey");
			public static readonly PropertyName ProducerContext = DocumentNode.PropertyNames.CreatePropertyName("ProducerContext");
			public static readonly PropertyName PersistenceComparison = DocumentNode.PropertyNames.CreatePropertyName("PersistenceComparison");
		}

		/// <summary>
		/// Holds a GUID string that identifies the currently pushed data. It is replaced by
		/// UpdateProducerKey and AssignEmptyData every time data is pushed, and ColumnsCoreTrigger
		/// listens to it, so a new key makes the columns runtime property recompute.
		/// </summary>
		private readonly UndoableProperty<string> producerKey;
		private readonly UndoableProperty<ColumnProducerContext> producerContext;
		private readonly UndoableCrossReferenceProperty<Calculation> calculationExecution;
		/// <summary>
		/// Stays null until the producer is serialized for persistence.
		/// HasInputChangedSinceLastSave treats null as changed input.
		/// </summary>
		private readonly UndoableProperty<ProducerComparison> persistenceComparison;

		/// <summary>
		/// These runtime properties are not serialized. InitRuntimeProperties rebuilds them in both
		/// constructors.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<DataPoolReference> columns;
		[NonSerialized]
		private readonly RuntimeConstant<bool> hasEditableSettings;
		[NonSerialized]
		private readonly RuntimeProperty<bool> isRefreshableByNeed;

		/// <summary>
		/// tableToAddToIfNotTableProducer is non-null when the result adds columns to an existing
		/// table. In that case the view result is converted against that table before it is pushed.
		/// </summary>
		internal CalculationColumnProducer(Calculation calculationExecution, CxxViewResult producerResult, DataTable tableToAddToIfNotTableProducer)
			: base()
		{
			this.CreateProperty(CalculationColumnProducer.PropertyNames.CalculationExecution, out this.calculationExecution, calculationExecution);
			this.CreateProperty(PrivatePropertyNames.ProducerKey, out this.producerKey, Guid.NewGuid().ToString());
			this.CreateProperty(PrivatePropertyNames.PersistenceComparison, out this.persistenceComparison, null);
			// Reads this.Calculation, which comes from calculationExecution, so this must run
			// after that property is created.
			this.CreateProperty(PrivatePropertyNames.ProducerContext, out this.producerContext, new CalculationProducerContext(this.Calculation.DependsOnColumns));
			this.InitRuntimeProperties(out this.columns, out this.hasEditableSettings, out this.isRefreshableByNeed);

			ProducerResult newProducerResult = producerResult;
			if (tableToAddToIfNotTableProducer != null)
			{
				newProducerResult = UpdateCxxIfNonTableProducing(producerResult, tableToAddToIfNotTableProducer);
				// The original result is disposed only when a converted result replaced it. When
				// it is pushed unchanged, it is not disposed here.
				producerResult.Dispose();
			}
			// The data pool is taken from the calculation's context.
			this.PushData(calculationExecution.Context.GetService<DataPool>(), newProducerResult);
		}

		// deserialization constructor
		private CalculationColumnProducer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads the same four persisted properties that GetObjectData writes. The runtime
			// state is then rebuilt, because those fields are NonSerialized.
			this.DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out this.producerKey);
			this.DeserializeProperty(info, context, CalculationColumnProducer.PropertyNames.CalculationExecution, out this.calculationExecution);            
			this.DeserializeProperty(info, context, PrivatePropertyNames.ProducerContext, out this.producerContext);
			this.DeserializeProperty(info, context, PrivatePropertyNames.PersistenceComparison, out this.persistenceComparison);

			this.InitRuntimeProperties(out this.columns, out this.hasEditableSettings, out this.isRefreshableByNeed);
		}

		/// <summary>
		/// Compute function for the columns runtime property. It looks up the data the DataPool
		/// holds for this producer under its current reference type.
		/// </summary>
		private static readonly StatelessPropertyComputer<DataPoolReference> GetDataReference = GetDataReference_;
		private static DataPoolReference GetDataReference_(DocumentNode node)
		{
			CalculationColumnProducer self = (CalculationColumnProducer) node;
			return self.Context.GetService<DataPool>().GetData(self, self.DataPoolReferenceType);
		}

		/// <summary>
		/// Relays the calculation's NeedsRefresh property change as this producer's own
		/// NeedsRefresh event, through the relay set up in InitRuntimeProperties.
		/// </summary>
		private static readonly StatelessDependencyDeclarer NeedsRefreshTrigger = NeedsRefreshTrigger_;
		private static Trigger NeedsRefreshTrigger_(DocumentNode node)
		{
			CalculationColumnProducer self = (CalculationColumnProducer) node;

			return Trigger.CreatePropertyTrigger(self.Calculation, Calculation.PropertyNames.NeedsRefresh);
		}

		/// <summary>
		/// Makes IsRefreshableByNeed recompute when the calculation's UpdateBehavior changes.
		/// </summary>
		private static readonly StatelessDependencyDeclarer IsRefreshableByNeedTrigger = IsRefreshableByNeedTrigger_;
		private static Trigger IsRefreshableByNeedTrigger_(DocumentNode node)
		{
			CalculationColumnProducer self = (CalculationColumnProducer) node;

			return Trigger.CreatePropertyTrigger(self.Calculation, Calculation.PropertyNames.UpdateBehavior);
		}

		/// <summary>
		/// True only when the calculation's update behavior is Invalidate.
		/// </summary>
		private static readonly StatelessPropertyComputer<bool> IsRefreshableByNeedCompute = node => ((CalculationColumnProducer) node).UpdateBehavior == CalculationUpdateBehavior.Invalidate;

		private bool HasEditableSettingsCompute()
		{
			// True when the ViewRegistry contains an entry for the calculation's settings type.
			return this.Context.GetService<ViewRegistry>().Contains(this.Calculation.SettingsType);
		}

		private static ProducerResult UpdateCxxIfNonTableProducing(ProducerResult producerResult, DataTable tableToAddTo)
		{
			// Wraps a calculation result as columns added to tableToAddTo, using that table's
			// CxxSession and method registry. The input is not disposed here; the constructor,
			// PushEmptyData and ReplaceAll dispose it themselves after conversion.
			return CxxAddedColumnsResult.Create(tableToAddTo, producerResult, tableToAddTo.Context.GetService<CxxSession>(), tableToAddTo.Context.GetService<GlobalMethodRegistry>());
		}

		private bool CanBeUpdated()
		{
			// Additional-column producers can always be updated. A table producer asks the table's
			// root producer through CanProducerBeRefreshed, and that returns true when the root is
			// itself a CalculationColumnProducer.
			if (!this.IsTableProducer)
			{
				return true;
			}
			return this.Context.GetAncestor<DataTable>().Producer.CanProducerBeRefreshed(this);
		}

		private ViewHandle PrimaryKeyCompute()
		{
			// Used by ReplaceAll to capture the table's key columns before new data is pushed, so
			// that existing rows can be matched afterwards.
			return this.Context.GetAncestor<DataTable>().GetPrimaryKeyForRefresh();
		}

		/// <summary>
		/// A new GUID changes ProducerKey, which fires ColumnsCoreTrigger and makes the columns
		/// runtime property read the newly pushed data.
		/// </summary>
		private void UpdateProducerKey()
		{
			this.producerKey.Value = Guid.NewGuid().ToString();
		}

		private void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> columns, out RuntimeConstant<bool> hasEditableSettings, out RuntimeProperty<bool> isRefreshableByNeed)
		{
			// Sets up the event relays and runtime properties. It must run after
			// calculationExecution and producerKey exist, because the triggers read both of them.
			this.CreateEventRelay(CalculationColumnProducer.PropertyNames.UpdateBehavior, new StatelessDependencyDeclarer(this.UpdateBehaviorTrigger), default(EventRelayMode));
			this.CreateEventRelay(DataColumnProducer.PropertyNames.NeedsRefresh, NeedsRefreshTrigger, default(EventRelayMode));
			// The columns property depends on ProducerKey through ColumnsCoreTrigger and computes
			// its value from the DataPool through GetDataReference.
			this.CreateRuntimeProperty(FilteredColumnProducer.PropertyNames.ColumnsCore, out columns, new StatelessDependencyDeclarer(this.ColumnsCoreTrigger), GetDataReference);
			this.CreateRuntimeConstant(out hasEditableSettings, new PropertyComputer<bool>(this.HasEditableSettingsCompute));
			this.CreateRuntimeProperty(DataColumnProducer.PropertyNames.IsRefreshableByNeed, out isRefreshableByNeed, IsRefreshableByNeedTrigger, IsRefreshableByNeedCompute);
		}

		/// <summary>
		/// Gets a boolean indicating whether this producer has editable settings.
		/// </summary>
		/// <param name="topEmbedded">
		/// True if this column-producer will be the top producer on an embedded source.
		/// </param>
		public override bool HasEditableSettings(bool topEmbedded)
		{
			// The topEmbedded flag is ignored. The answer comes only from the runtime constant
			// computed by HasEditableSettingsCompute.
			return this.hasEditableSettings.Value;
		}

		/// <inheritdoc />
		public override bool NeedsRefresh
		{
			// The calculation must report that it needs a refresh, and CanBeUpdated must allow it.
			get { return this.Calculation.NeedsRefresh && this.CanBeUpdated(); }
		}

		/// <inheritdoc />
		public override bool CanUseLinkedData()
		{
			return true;
		}

		/// <inheritdoc />
		public override bool IsRefreshable(bool refreshEmbeddedSources)
		{
			return true;
		}

		/// <summary>
		/// Returns the producers that are refreshable for a given state of embedded sources.
		/// </summary>
		/// <param name="refreshEmbeddedSources">Whether embedded sources will be refreshed.</param>
		/// <returns>Returns a list of producers.</returns>
		public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
		{
			// The producer is a leaf, so the only refreshable producer is itself, whatever the
			// flag says.
			return new[] {this};
		}

		/// <inheritdoc />
		public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
		{
			if (this.Calculation.IsStandIn)
			{
				InvalidateColumns(true);
			}
			else
			{
				// Forced update because our producer may be inside an if_invalid that was not considered when the table (or ourselves) were invalidated.
				this.Calculation.Update(refreshDependentPartsOfTable: true);
			}

			yield break;
		}

		/// <inheritdoc />
		public override bool IsRefreshableByNeed
		{
			// Cached in the runtime property, which recomputes when the calculation's
			// UpdateBehavior changes.
			get { return this.isRefreshableByNeed.Value; }
		}

		/// <inheritdoc />
		public override ValidationResult IsValid
		{
			get
			{
				// Validity is taken entirely from the calculation.
				return ValidationResult.Create(this.Calculation.IsValid);
			}
		}

		/// <inheritdoc />
		public override bool UseStickyData { get { return true; } }

		/// <inheritdoc />
		public override DataPoolReferenceType DataPoolReferenceType
		{
			get
			{
				// Falls back to DataPoolReferenceType.Calculation when no calculation is set.
				// RefreshNonTableDefiningProducer uses the same fallback.
				return this.Calculation != null ? this.Calculation.DataPoolReferenceType : DataPoolReferenceType.Calculation;
			}
		}

		/// <inheritdoc/>
		public override bool ReloadDataForEachUser
		{
			get
			{
				return false;
			}
			set
			{
				// The getter always returns false, and any attempt to set the value throws
				// NotSupported.
				throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer.");
			}
		}

		/// <inheritdoc />
		public override string DisplayString { get { return string.Empty; } }

		/// <inheritdoc />
		public override ResultProperties ResultProperties { get { return this.columns.Value.ResultProperties; } }

		internal string CalculationName
		{
			get { return this.Calculation.Name; }
		}

		internal DataTable DataTable
		{
			get
			{
				// Walks up the document tree to the owning table. Several members here assume that
				// such an ancestor exists.
				return this.Context.GetAncestor<DataTable>();
			}
		}

		/// <inheritdoc />
		public override bool SavePersistentData
		{
			get
			{
				return true;
			}
		}

		/// <inheritdoc />
		public override bool HasData { get { return this.Context.GetService<DataPool>().ContainedCachedDataIgnoringContext(this); } }

		/// <inheritdoc />
		public override bool IsLeafProducer
		{
			get { return true; }
		}

		/// <inheritdoc />
		public override string ProducerKey { get { return this.producerKey.Value; } }

		/// <inheritdoc />
		protected override Trigger SettingsTrigger
		{
			get
			{
				return Trigger.CreateCompositeTrigger(
					base.SettingsTrigger,
					Trigger.CreatePropertyTrigger(this, DataColumnProducer.PropertyNames.NeedsRefresh));
			}
		}

		internal Calculation Calculation
		{
			// The calculation is held as an undoable cross-reference, not as an owned child.
			get { return calculationExecution.Value; }
		}

		private CalculationUpdateBehavior UpdateBehavior
		{
			get { return this.calculationExecution.Value.UpdateBehavior; }
		}

		/// <inheritdoc />
		internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
		{
			// Double dispatch: the visitor's overload for CalculationColumnProducer is selected.
			return visitor.Visit(this);
		}

		/// <inheritdoc />
		internal override void Accept(IDataColumnProducerVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			// The data overview node is delegated to the calculation.
			return this.Calculation.GetDataOverviewDataSourceNode();
		}

		/// <inheritdoc />
		public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
		{
			// There are three cases. An additional column saves its data only when the pool holds
			// cached data for it. A table producer that is not the top embedded one does the same.
			// A top embedded table producer is always added as embedded source data.
			DataTable table = this.Context.GetAncestor<DataTable>();
			DataPool dataPool = this.Context.GetService<DataPool>();
			if (this != table.Producer)
			{
				// additional column
				if (dataPool.ContainedCachedDataIgnoringContext(this))
				{
					container.AddData(this);
				}
			}
			else if (!topEmbedded)
			{
				if (dataPool.ContainedCachedDataIgnoringContext(this))
				{
					container.AddData(this);
				}
			}
			else
			{
				container.AddEmbeddedSourceData(this);
			}
		}

		/// <inheritdoc />
		public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
		{
			// The refresh runs only when isLeafAffected selects this producer. Any exception is
			// not thrown; it is passed to the continuation together with whether a refresh was
			// attempted.
			bool refresh = isLeafAffected(this);
			Exception exception = null;
			if (refresh)
			{
				exception = this.RefreshCore();
			}

			return continuation(exception, refresh, primaryKeyTable);
		}

		private Exception RefreshCore()
		{
			Exception exception = null;
			try
			{
				if (this.Calculation.IsStandIn)
				{
					InvalidateColumns(true);
				}
				else
				{
					// Forced update because our producer may be inside an if_invalid that was not considered when the table (or ourselves) were invalidated.
					this.Calculation.Update(refreshDependentPartsOfTable: true);
				}
			}
			catch (Exception ex)
			{
				exception = ex;
			}
			return exception;
		}

		/// <inheritdoc />
		public override HashSet<DataColumnProducer> GetAllFrozenChildren()
		{
			// The producer has no frozen children. A new empty set is returned on each call.
			return new HashSet<DataColumnProducer>();
		}

		/// <inheritdoc />
		public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
		{
			return new HashSet<DataColumnProducer>();
		}

		/// <inheritdoc />
		public override bool EditSettings(bool topEmbedded)
		{
			// Runs the calculation's editor inside an aggregated transaction. If progress
			// reporting is already running, the edit runs as a subtask of it; otherwise a new
			// progress operation is started. Cancelling counts as failure, and the transaction is
			// committed only when Edit returned true; otherwise it is rolled back.
			AggregatedTransactionHandle transaction = this.BeginAggregatedTransaction("Editing calculation");
			ProgressService progressService = this.Context.GetService<ProgressService>();
			bool success = false;
			try
			{
				if (progressService.InProgress)
				{
					ProgressService.CurrentProgress.ExecuteSubtask(Resources.EditingCalculation_Progress_Description.Format(CalculationName), () => success = this.Calculation.Edit());
				}
				else
				{
					progressService.ExecuteWithProgress(Resources.EditingCalculation_Progress_Title, Resources.EditingCalculation_Progress_Description.Format(CalculationName), () => success = this.Calculation.Edit());
				}
			}
			catch (ProgressCanceledException)
			{
				success = false;
			}

			if (success)
			{
				transaction.Commit();
			}
			else
			{
				transaction.Rollback();
			}

			return success;
		}

		/// <inheritdoc/>
		public override bool CanProducerBeRefreshed(DataColumnProducer producer)
		{
			return true;
		}

		/// <inheritdoc />
		internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
		{
			return false;
		}

		internal void SetTableRefreshing(bool refreshing)
		{
			// Sets the Refreshing flag on the owning table.
			this.DataTable.Refreshing = refreshing;
		}

		/// <summary>
		/// Pushes an empty result under a new producer key. A table producer pushes the empty view
		/// as is. An additional-column producer converts it against the table first and then
		/// disposes the unconverted original.
		/// </summary>
		internal void PushEmptyData()
		{
			this.UpdateProducerKey();
			CxxViewResult emptyResult = CxxViewResult.CreateEmpty(this.Context.GetService<CxxSession>(), this.Context.GetService<GlobalMethodRegistry>());
			ProducerResult producerResult = this.IsTableProducer ? (ProducerResult) emptyResult : UpdateCxxIfNonTableProducing(emptyResult, this.Context.GetAncestor<DataTable>());
			if (!this.IsTableProducer)
			{
				emptyResult.Dispose();
			}
			this.PushData(producerResult);

			// Touch relevant runtime properties to ensure dependencies are established.
			// Establish dependencies on stuff that filters may depend on.
			var unused = this.columns.Value;
		}

		/// <inheritdoc />
		public override bool TryGetAddRowsOriginColumn(out string columnName)
		{
			// A calculation producer never reports an add-rows origin column.
			columnName = null;
			return false;
		}

		/// <summary>
		/// For a table producer, columns are returned only while the pool holds cached data, and
		/// only for table columns with a SourceColumnImpl source whose producer column name this
		/// producer resolves. For an additional-column producer, the table columns with a
		/// CalculationColumnImpl source whose producer is this exact instance are returned.
		/// </summary>
		internal List<DataColumn> GetResultColumns()
		{
			using (Timing.BeginBlock("CalculationColumnProducer.GetResultColumns"))
			{
				var resultColumns = new List<DataColumn>();
				if (this.IsTableProducer)
				{
					if (this.Context.GetService<DataPool>().ContainedCachedDataIgnoringContext(this))
					{
						foreach (DataColumn column in this.DataTable.Columns)
						{
							IDataColumn unused;
							if (column.Source is SourceColumnImpl && this.TryGetColumn(column.Source.ColumnProducerColumnName, out unused))
								resultColumns.Add(column);
						}
					}
				}
				else
				{
					foreach (DataColumn column in this.DataTable.Columns)
					{
						// Defaults to empty result for not yet loaded.
						if (column.Source is CalculationColumnImpl && (object)this == column.Source.Producer)
							resultColumns.Add(column);
					}
				}
				return resultColumns;
			}
		}

		/// <inheritdoc />
		protected override CxxViewResult GetViewResultCore()
		{
			// Returns the result currently held by the columns runtime property, which reflects
			// the last data pushed under the current key.
			return (CxxViewResult) this.columns.Value.ProducerResult;
		}

		/// <inheritdoc />
		internal override ColumnProducerContext GetProducerContext()
		{
			return this.producerContext.Value;
		}

		internal void ClearResult()
		{
			// A table producer removes the whole table from the DataManager. An additional-column
			// producer removes only itself from its table.
			DataManager dataManager = this.Context.GetService<DataManager>();
			DataTable dataTable = this.DataTable;
			if (this.IsTableProducer)
			{
				dataManager.Tables.Remove(dataTable);
			}
			else
			{
				dataTable.RemoveAdditionalColumnProducer(this);
			}
		}

		internal override void AssignEmptyData()
		{
			DataPool dataPool = this.Context.GetService<DataPool>();
			// Unlike PushEmptyData, this writes GenerateEmptyData straight to the pool under the
			// new key and current context, and it neither converts the data nor touches the
			// columns property.
			this.producerKey.Value = Guid.NewGuid().ToString();
			dataPool.PushData(this.ProducerKey, this.GetProducerContext(), this.GenerateEmptyData());
		}

		internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings)
		{
			// Nothing is done when the input is unchanged since the last save and data already
			// exists. Like the other iterator methods, this runs only when the result is
			// enumerated.
			bool hasExistingData = this.HasData;
			if (this.HasInputChangedSinceLastSave() || !hasExistingData)
			{
				if (this.Calculation.IsStandIn)
				{
					InvalidateColumns(true);
				}
				else
				{
					// If the table is deparent, we might use cached calculations values (even though the input hasn't changed). However, the calculation might still need an update (because of an update stamp which has changed).
					// To avoid the use of possibly incorrect cached information, we must force a check first.
					if (this.IsTableProducer && hasExistingData)
					{
						// This table has data, so just invalidating it should work.
						this.Calculation.Invalidate();
					}
					else
					{
						// Forced update because our producer may be inside an if_invalid that was not considered when the table (or ourselves) were invalidated.
						this.Calculation.ForceCheckNeedsUpdating();
						this.Calculation.Update(refreshDependentPartsOfTable: true);
					}
				}
			}
			yield break;
		}

		internal bool HasInputChangedSinceLastSave()
		{
			// A null snapshot means the producer was never persisted, so the input counts as
			// changed. Otherwise a fresh snapshot of DependsOnColumns is compared. For example,
			// three saved columns of 100 rows against three columns that now have 120 rows differ
			// in row count, so the input has changed.
			return this.persistenceComparison.Value == null || !this.persistenceComparison.Value.Equals(new ProducerComparison(this.calculationExecution.Value.DependsOnColumns));
		}

		internal override HashSet<string> RemoveErroneusExternalIdsPre50()
		{
			// These producers does not have a reference to hard producers.
			return new HashSet<string>();
		}

		/// <summary>
		/// Replaces every current column with a constant null column of the right length and keeps
		/// each column's properties. When CanBeUpdated is false, an error notification is posted
		/// (if a notification service is present) and nothing changes.
		/// </summary>
		internal void InvalidateColumns(bool refreshDependentPartsOfTable)
		{
			DataTable table = this.Context.GetAncestor<DataTable>();
			if (!this.CanBeUpdated())
			{
				NotificationService notifications = this.Context.GetService<NotificationService>();
				if (notifications != null)
				{
					notifications.AddErrorNotification(Resources.CalculationFailedToCalculate, Resources.CalculationTableCouldNotBeUpdatedBecausePartsWereEmbedded.Format(table.Name), null);
				}
				return;
			}

			int rowCount;
			if (!this.IsTableProducer)
			{
				// Additional columns must match the table's row count, so that count is used
				// directly.
				rowCount = table.RowCount;
			}
			else
			{
				// A table producer uses the row count of its first column, or 0 when it has no
				// columns.
				rowCount = 0;
				foreach (IDataColumn column in this)
				{
					rowCount = column.RowValues.Count;
					break;
				}
			}

			CxxSession cxxSession = this.Context.GetService<CxxSession>();
			GlobalMethodRegistry registry = this.Context.GetService<GlobalMethodRegistry>();
			List<IDataPropertiesAccessor> properties = new List<IDataPropertiesAccessor>();
			foreach (IDataColumn column in this)
				properties.Add(column.Properties);
			// Creates one null column per existing column, in the same order and with the same
			// properties, each rowCount long.
			CxxViewResult nullResult = ColumnFactory.CreateConstantNullColumns(cxxSession, registry, rowCount, properties);
			this.ReplaceAll(nullResult, refreshDependentPartsOfTable);
		}

		/// <inheritdoc />
		protected override Trigger ColumnsCoreTrigger(DocumentNode node)
		{
			// The columns runtime property recomputes whenever ProducerKey changes, which happens
			// on every push.
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ProducerKey);
		}

		/// <inheritdoc />
		protected override IList<CxxDataColumn> ColumnsCoreCompute()
		{
			// Returns the column list of the data currently stored under the producer key.
			return this.columns.Value.Columns;
		}

		internal Trigger UpdateBehaviorTrigger(DocumentNode node)
		{
			// Used by the UpdateBehavior event relay so that changes to the calculation's setting
			// are raised on this producer.
			return Trigger.CreatePropertyTrigger(((CalculationColumnProducer) node).calculationExecution.Value, Calculation.PropertyNames.UpdateBehavior);
		}

		/// <summary>
		/// Pushes a new result inside an internal transaction. An additional-column result is
		/// converted against the table first. With refreshDependentPartsOfTable, the table is also
		/// re-synced, and for a table producer the dependent producers are refreshed. The
		/// unconverted input is disposed after the transaction for additional-column producers,
		/// including when CanBeUpdated stopped the push.
		/// </summary>
		internal void ReplaceAll(CxxViewResult producerResult, bool refreshDependentPartsOfTable)
		{
			using (Timing.BeginBlock("CalculationColumnProducer.ReplaceAll"))
				this.InternalTransaction(() =>
				{
					DataTable table = this.Context.GetAncestor<DataTable>();
					if (!this.CanBeUpdated())
					{
						NotificationService notifications = this.Context.GetService<NotificationService>();
						if (notifications != null)
						{
							notifications.AddErrorNotification(Resources.CalculationFailedToCalculate, Resources.CalculationTableCouldNotBeUpdatedBecausePartsWereEmbedded.Format(table.Name), null);
						}
						return;
					}

					ProducerResult newProducerResult = producerResult;
					if (!this.IsTableProducer)
					{
						newProducerResult = UpdateCxxIfNonTableProducing(producerResult, table);
					}

					if (refreshDependentPartsOfTable)
					{
						List<IDataColumn> unusedColumns = new List<IDataColumn>();
						// Collects the table's columns currently sourced from this producer, so
						// the sync step can treat them as the old set.
						foreach (DataColumn oldColumn in table.Columns)
							if (oldColumn.Source.Producer == this)
								unusedColumns.Add(oldColumn);

						// Only a table producer captures a primary key. The handle is disposed
						// when the block ends, and a null handle leaves keepColumns empty.
						using (ViewHandle tableAsPrimaryKey = this.IsTableProducer ? this.PrimaryKeyCompute() : null)
						{
							List<CxxDataColumn> keepColumns = new List<CxxDataColumn>();
							if (tableAsPrimaryKey != null)
							{
								for (int i = 0; i < tableAsPrimaryKey.ColumnCount; i++)
									keepColumns.Add(tableAsPrimaryKey.GetColumn(i));
							}

							// Update producer after getting primary key, that way we may keep the values and keep the rows.
							this.producerContext.Value = new ColumnProducerContext();
							this.UpdateProducerKey();
							this.PushData(newProducerResult);

							// Reading the columns here forces them to recompute against the new
							// key before the dependent producers refresh.
							var forceCacheCoherency = this.columns.Value;

							// Make sure that all producers using this producer as an input are updated.
							if (this.IsTableProducer)
							{
								// Reference equality keeps producers that compare equal by value
								// as separate entries.
								HashSet<DataColumnProducer> visited = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
								table.Producer.GetAllProducersInPathTo(this, visited);
								// Remove ourselves, we know that we are updated (and want to preserve rows).
								visited.Remove(this);
								// Each producer on the path from the table's root to this producer
								// is refreshed on its own, in the order returned by
								// SortProducersTopologically.
								foreach (DataColumnProducer p in DataTable.SortProducersTopologically(visited.ToList()))
								{
									p.RefreshThisProducerOnly();
								}
							}

							// Replaces the old columns with the producer's new ones, keeping the
							// key columns, and renames and reorders table columns to match the
							// producer.
							table.SyncWithExternalProducerUpdate(unusedColumns, keepColumns, this, ColumnsChangedBehavior.RenameColumnsToMatchProducer | ColumnsChangedBehavior.ReorderColumnsToMatchProducer);
						}
					}
					else
					{
						// Update producer after getting primary key, that way we may keep the values and keep the rows.
						this.producerContext.Value = new ColumnProducerContext();
						this.UpdateProducerKey();
						this.PushData(newProducerResult);
					}
				});

			if (!this.IsTableProducer)
			{
				producerResult.Dispose();
			}
		}

		/// <summary>
		/// The calculation's history is extended with an entry for removed columns.
		/// </summary>
		internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
		{
			DataHistoryBuilder builder = this.Calculation.GenerateDataHistory();
			GenerateRemovedColumnsEntry(builder);
			return builder;
		}

		/// <summary>
		/// Uses row counts to decide whether a refresh is needed. If this producer has no columns
		/// (rowCount stays -1) or its length already matches the table, only the pool's tables are
		/// unified. For example, with a table of 500 rows and columns of 400 rows, the calculation
		/// is re-checked and refreshed, and then callIfUpdated runs.
		/// </summary>
		internal override void RefreshNonTableDefiningProducer(Action callIfUpdated)
		{
			DataTable table = this.Context.GetAncestor<DataTable>();
			DataPool dataPool = this.Context.GetService<DataPool>();

			// Detect if table is already refreshed.
			int rowCount = -1;
			foreach (CxxDataColumn col in this.columns.Value.Columns)
			{
				rowCount = col.RowValues.Count;
				break;
			}
			if (rowCount < 0 || rowCount == table.RowCount)
			{
				dataPool.EnsureUnifiedCxxTables(this, this.Calculation == null ? DataPoolReferenceType.Calculation : this.Calculation.DataPoolReferenceType);
				return;
			}
			this.Calculation.ForceCheckNeedsUpdating();
			Exception exception = this.RefreshCore();
			// A refresh failure is rethrown here, and callIfUpdated is skipped.
			if (exception != null) throw exception;
			callIfUpdated();
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly]
		internal override ProducerResult GetColumnsAndProperties()
		{
			// This producer pushes its own data
			throw ExceptionHelper.InvalidOperation("Data should have been pushed.");
		}

		/// <summary>
		/// Does nothing for a table producer. For additional columns, oldViewResult is rebuilt
		/// against the table's current layout and pushed under a new key. oldViewResult is not
		/// disposed here.
		/// </summary>
		internal override void EnsureUnifiedCxxTables(ProducerResult oldViewResult)
		{
			using (Timing.BeginBlock("CalculationColumnProducer.EnsureUnifiedCxxTables"))
				this.InternalTransaction(() =>
				{
					if (this.IsTableProducer)
					{
						return;
					}
					DataTable table = this.Context.GetAncestor<DataTable>();
					ProducerResult newProducerResult = UpdateCxxIfNonTableProducing(oldViewResult, table);

					// Update producer after getting primary key, that way we may keep the values and keep the rows.
					this.UpdateProducerKey();
					this.PushData(newProducerResult);

					var forceCacheCoherency = this.columns.Value;
				});
		}

		internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<System.Action> actionsToPerformBeforeLoadingOnDemand)
		{
			// Not dependent on a connection
		}

		internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
		{
			return false;
		}

		internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
		{
			return false;
		}

		/// <summary>Computes zero or more document node dependencies that depend on this column producer. The dependencies are used to mark columns as out-of-sync when
		/// the column producer is changed.</summary>
		/// <returns>A list of dependencies.</returns>
		protected override ICollection<IDependentComponent> GetHardDependenciesCore()
		{
			// Besides the calculation, an additional-column producer depends on the table's own
			// producer, so changes there mark its columns out of sync.
			var dependencies = new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);
			dependencies.Add(this.calculationExecution.Value);
			if (!this.IsTableProducer)
				dependencies.Add(this.DataTable.Producer); // Adding my DataTables producer here instead of adding to each column producer of my DataTables. 
			return dependencies;
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The comparison snapshot is recomputed only during persistence serialization, so a
			// saved document records the input it was computed from. In other streaming contexts
			// the existing value, possibly null, is written unchanged.
			base.GetObjectData(info, context);

			this.SerializeProperty(info, context, this.calculationExecution);
			this.SerializeProperty(info, context, this.producerKey);
			this.SerializeProperty(info, context, this.producerContext);
			if (context.State == StreamingContextStates.Persistence)
			{
				this.persistenceComparison.Value = new ProducerComparison(this.calculationExecution.Value.DependsOnColumns);
			}
			this.SerializeProperty(info, context, this.persistenceComparison);
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		private sealed class ProducerComparison
		{
			/// <summary>
			/// The snapshot holds one hash of row values per input column, in column order, plus
			/// the first column's row count.
			/// </summary>
			private readonly List<HashValue> hashes;
			private readonly int rowCount;

			public ProducerComparison(IEnumerable<DataColumn> cols)
			{
				this.hashes = new List<HashValue>();

				if (cols == null)
				{
					this.rowCount = 0;
					return;
				}
				List<DataColumn> dataColumns = new List<DataColumn>(cols);
				// Only the first column's length is recorded. Null input and an empty list both
				// give rowCount 0 with no hashes, so those two compare equal.
				this.rowCount = dataColumns.Count > 0 ? dataColumns[0].RowValues.Count : 0;

				foreach (DataColumn column in dataColumns)
				{
					this.hashes.Add(column.RowValues.GetHashValue());
				}
			}

			public override bool Equals(object other)
			{
				ProducerComparison otherComparison = other as ProducerComparison;
				if (otherComparison == null)
				{
					return false;
				}
				// Column count, row count and every per-column hash must all match in order.
				// Reordered inputs therefore compare unequal.
				if (this.hashes.Count != otherComparison.hashes.Count)
				{
					return false;
				}
				if (this.rowCount != otherComparison.rowCount)
				{
					return false;
				}
				for (int i = 0; i < this.hashes.Count; i++)
				{
					if (!this.hashes[i].Equals(otherComparison.hashes[i]))
					{
						return false;
					}
				}
				return true;
			}

			public override int GetHashCode()
			{
				// Combines the values with seed 23 and multiplier 37. For example, rowCount 10
				// with no hashes gives 23 * 37 + 10 = 861. Large values wrap around in C#'s
				// default unchecked arithmetic.
				int hash = 23;
				hash = hash * 37 + this.rowCount.GetHashCode();
				foreach (HashValue valHash in this.hashes)
				{
					hash = hash * 37 + valHash.GetHashCode();
				}
				return hash;
			}
		}
	}
}
