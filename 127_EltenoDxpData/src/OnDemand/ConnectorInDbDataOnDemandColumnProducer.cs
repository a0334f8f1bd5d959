/*
 * Represents one table in the producer tree whose rows are never stored locally but fetched on
 * demand through a connector-in-db data on demand object. Four persistent, undoable properties are
 * serialized: the data on demand reference, the connection, the virtual join view id and the table
 * schema. The table wrapper, refresh flags and SQL where expression are runtime properties that
 * static compute delegates rebuild whenever their triggers fire. Refresh and prompt handling are
 * delegated to the data on demand object, which this producer wires to itself in OnConfigure
 * through output mappings. Connection updates remap the view id and rebuild the schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.ColumnHeuristics;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.OnDemand
{
	/// <summary>
	/// A node in the producer tree which represents a table imported with an data on demand connection fed by a connector-in-db.
	/// <seealso cref="ConnectorInDbDataOnDemandImpl"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(13, 0)]
	internal sealed class ConnectorInDbDataOnDemandColumnProducer : DataColumnProducer, IConnectorInDbColumnProducer
	{
		/// <summary>
		/// Static delegates are shared by every instance; each one receives the node and casts it
		/// back to this type, so they hold no per-instance state.
		/// </summary>
		private static readonly StatelessDependencyDeclarer TableTrigger = GetTableTrigger;
		private static readonly StatelessDependencyDeclarer ColumnsTrigger = GetColumnsTrigger;
		private static readonly StatelessDependencyDeclarer NeedsRefreshTrigger = GetNeedsRefreshTrigger;
		private static readonly StatelessDependencyDeclarer IsRefreshableByNeedTrigger = GetIsRefreshableByNeedTrigger;
		private static readonly StatelessDependencyDeclarer WhereExpressionTrigger = GetWhereExpressionTrigger;
		/// <summary>
		/// Compute delegates run lazily when the matching trigger above has fired; their results
		/// back the runtime properties created in InitRuntimeProperties.
		/// </summary>
		private static readonly StatelessPropertyComputer<CxxTableWrapper> TableCompute = ComputeTable;
		private static readonly StatelessPropertyComputer<bool> NeedsRefreshCompute = ComputeNeedsRefresh;
		private static readonly StatelessPropertyComputer<bool> IsRefreshableByNeedCompute = ComputeIsRefreshableByNeed;
		private static readonly StatelessPropertyComputer<ImmutablePair<SqlExpression, SqlParameterCollection>> WhereExpressionCompute = ComputeWhereExpression;

		/// <summary>
		/// A collection of persistent property names for this class.
		/// </summary>
		public sealed new class PropertyNames : DataColumnProducer.PropertyNames
		{
			public PropertyNames()
			{
			}

			/// <summary>
			/// The table schema describing the table, including what columns it contains.
			/// The name of the <see cref="DataTableSchema"/> is equal to the name of the table,
			/// but the names of the normal column schemas are the "initial" names for the columns
			/// in the table as created when it was imported. They don't reflect any subsequent
			/// renaming of the columns. The <see cref="OriginalName"/> of column schemas is also
			/// equal to the name of the expressions.
			/// </summary>
			/// <seealso cref="DataTable.Name"/>
			public static readonly PropertyName TableSchema = CreatePropertyName("TableSchema");
		}

		/// <summary>
		/// Names for properties that are not part of the public PropertyNames set; the class is
		/// abstract and only serves as a holder for these static names.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The cxx table that is used as the 'handle' in the UI layer
			/// via <see cref="DataTable.Table"/>.
			/// </summary>
			/// <seealso cref="DataColumnProducer.Table"/>
			public static readonly PropertyName Table = CreatePropertyName("Table");

			/// <summary>
			/// The name of the property holding a reference to the <see cref="ConnectorInDbDataOnDemandImpl"/>.
			/// </summary>
			public static readonly PropertyName DataOnDemand = CreatePropertyName("DataOnDemand");

			/// <summary>
			/// The name of the property holding a reference to the id of the table that this producer is part of.
			/// </summary>
			public static readonly PropertyName VirtualJoinViewId = CreatePropertyName("VirtualJoinViewId");

			/// <summary>
			/// The name of the property holding a reference to the connection.
			/// </summary>
			public static readonly PropertyName DataConnectionReference = CreatePropertyName("DataConnectionReference");

			/// <summary>
			/// The expression for the SQL where clause used, if any.
			/// </summary>
			public static readonly PropertyName WhereExpression = CreatePropertyName("WhereExpression");
		}

		/// <summary>
		/// Runtime properties are not serialized; they are recreated by InitRuntimeProperties in
		/// both constructors and recomputed from their triggers.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<bool> needsRefresh;

		[NonSerialized]
		private readonly RuntimeProperty<bool> isRefreshableByNeed;

		[NonSerialized]
		private readonly RuntimeProperty<ImmutablePair<SqlExpression, SqlParameterCollection>> whereExpression;

		/// <summary>
		/// Persistent and undoable; written in GetObjectData and read back by the deserialization
		/// constructor, together with the next three fields.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<ConnectorInDbDataOnDemandImpl> dataOnDemand;

		/// <summary>
		/// Can be remapped by UpdateConnectionDependent when the connection's virtual join views
		/// are renumbered.
		/// </summary>
		private readonly UndoableProperty<Guid> virtualJoinViewId;

		private readonly UndoableCrossReferenceProperty<ManagedDataConnection> dataConnectionReference;

		/// <summary>
		/// Held wrapped in ImmutableDataTableSchema; the TableSchema property unwraps it on read
		/// and wraps a new value on write.
		/// </summary>
		private readonly UndoableProperty<ImmutableDataTableSchema> tableSchema;

		[NonSerialized]
		private readonly RuntimeProperty<CxxTableWrapper> table;

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="dataOnDemand">The data on demand object used to import the data.</param>
		/// <param name="managedDataConnection">The connection used to query the table.</param>
		/// <param name="virtualJoinViewId">Id of table that this <see cref="DataColumnProducer"/> is part of.</param>
		/// <param name="tableSchema">The schema of this table.</param>
		public ConnectorInDbDataOnDemandColumnProducer(ConnectorInDbDataOnDemandImpl dataOnDemand, ManagedDataConnection managedDataConnection, Guid virtualJoinViewId, DataTableSchema tableSchema)
		{
			// Persistent properties are created before the runtime ones because the runtime
			// compute methods read DataOnDemand, DataConnectionReference and TableSchema.
			CreateProperty(PrivatePropertyNames.DataOnDemand, out this.dataOnDemand, dataOnDemand);
			CreateProperty(PrivatePropertyNames.DataConnectionReference, out this.dataConnectionReference, managedDataConnection);
			CreateProperty(PrivatePropertyNames.VirtualJoinViewId, out this.virtualJoinViewId, virtualJoinViewId);
			CreateProperty(PropertyNames.TableSchema, out this.tableSchema, new ImmutableDataTableSchema(tableSchema));

			// Init the table after properties so there is no risk that
			// it will be used before they are initialized.
			InitRuntimeProperties(out this.table, out this.needsRefresh, out this.isRefreshableByNeed, out this.whereExpression);
		}

		/// <summary>
		/// Deserializes the data.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		private ConnectorInDbDataOnDemandColumnProducer(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Restores the same four persistent properties that GetObjectData writes; the runtime
			// properties are rebuilt on the last line instead of being read.
			DeserializeProperty(info, context, PrivatePropertyNames.DataOnDemand, out this.dataOnDemand);
			DeserializeProperty(info, context, PrivatePropertyNames.DataConnectionReference, out this.dataConnectionReference);
			DeserializeProperty(info, context, PrivatePropertyNames.VirtualJoinViewId, out this.virtualJoinViewId);
			DeserializeProperty(info, context, PropertyNames.TableSchema, out this.tableSchema);
			InitRuntimeProperties(out this.table, out this.needsRefresh, out this.isRefreshableByNeed, out this.whereExpression);
		}

		#region DataColumnProducer Members

		/// <summary>
		/// Null when the compute step returned null, which happens while any output mapping has no
		/// data or when the where builder fails.
		/// </summary>
		public SqlExpression WhereExpression => this.whereExpression.Value == null ? null : this.whereExpression.Value.First;

		public override ValidationResult IsValid => ValidationResult.Valid;

		public override ResultProperties ResultProperties => new ResultProperties();

		/// <summary>
		/// Never null: with no computed pair an empty parameter collection is returned, so callers
		/// can enumerate it directly.
		/// </summary>
		public SqlParameterCollection Parameters => this.whereExpression.Value == null ? SqlQueryFactory.CreateParameterCollection() : this.whereExpression.Value.Second;

		public override bool UseStickyData => false;

		/// <summary>
		/// Fixed at false; assigning any value throws, so callers must not try to enable per-user
		/// reload for this producer.
		/// </summary>
		public override bool ReloadDataForEachUser
		{
			get
			{
				return false;
			}

			set
			{
				throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer.");
			}
		}

		public override string DisplayString => string.Empty;

		/// <summary>
		/// This producer has no data pool key, so any read throws rather than returning a value.
		/// </summary>
		public override string ProducerKey
		{
			get { throw ExceptionHelper.NotSupported("This producer does not use the data pool."); }
		}

		public Guid VirtualJoinViewId
		{
			get { return this.virtualJoinViewId.Value; }
			private set { this.virtualJoinViewId.Value = value; }
		}

		/// <summary>
		/// Prompt collection id is taken from the data on demand object.
		/// </summary>
		public override Guid PromptCollectionId => DataOnDemand.PromptCollectionId;

		public override bool LoadsDataOnDemand => true;

		public override ManagedDataConnection DataConnectionReference => this.dataConnectionReference.Value;

		public override DataPoolReferenceType DataPoolReferenceType
		{
			get { return DataPoolReferenceType.ConnectorInDb; }
		}

		public DataTableSchema TableSchema
		{
			get => tableSchema.Value.DataTableSchema;
			// Setting requires the node to sit under a DataManager, because the new schema's
			// properties are registered there straight after it is stored.
			private set
			{
				this.tableSchema.Value = new ImmutableDataTableSchema(value);
				this.Context.GetAncestor<DataManager>().Properties.RegisterPropertiesIfNecessary(value);
			}
		}

		/// <summary>
		/// Indicates whether this <see cref="DataColumnProducer"/> needs to be refreshed.
		/// </summary>
		public override bool NeedsRefresh => this.needsRefresh.Value;

		public override bool IsRefreshableByNeed => this.isRefreshableByNeed.Value;

		public override bool IsLeafProducer => true;

		/// <summary>
		/// Reading this forces the runtime table to be computed from the current schema if its
		/// trigger has fired.
		/// </summary>
		public override CxxTableId LowLevelId => Table.TableId;

		/// <summary>
		/// Returns the <see cref="ConnectorInDbDataOnDemandImpl"/> referenced in this producer.
		/// </summary>
		public ConnectorInDbDataOnDemandImpl DataOnDemand => dataOnDemand.Value;

		/// <seealso cref="UseStickyData"/>
		/// <returns><c>false</c></returns>
		public override bool SavePersistentData => false;

		/// <summary>
		/// Always return <c>false</c> - we never contain data.
		/// </summary>
		public override bool HasData => false;

		/// <summary>
		/// Fires when the data on demand object reports it needs refresh or when the schema,
		/// connection or view id changes. The reference declarer follows the referenced object, so
		/// replacing it also re-targets the trigger.
		/// </summary>
		protected override Trigger SettingsTrigger
		{
			get
			{
				return Trigger.CreateCompositeTrigger(
					Trigger.CreateMutablePropertyTrigger(
						this,
						PrivatePropertyNames.DataOnDemand,
						new ReferenceTriggerDeclarer<ConnectorInDbDataOnDemandImpl>(impl => ((IExternalColumnProducerUpdater)impl).GetNeedsRefreshTrigger())),
					Trigger.CreatePropertyTrigger(
						this,
						PropertyNames.TableSchema,
						PrivatePropertyNames.DataConnectionReference,
						PrivatePropertyNames.VirtualJoinViewId)
					);
			}
		}

		/// <summary>
		/// Exposes the data on demand object through the updater interface so its refresh, history
		/// and overview members can be called.
		/// </summary>
		private IExternalColumnProducerUpdater ExternalColumnProducerUpdater => dataOnDemand.Value;

		public CxxTableWrapper Table => this.table.Value;

		public override bool CanUseLinkedData()
		{
			return true;
		}

		public override bool IsRefreshable(bool refreshEmbeddedSources)
		{
			return true;
		}

		/// <summary>
		/// IsRefreshable is always true here, so this always returns a single-element array holding
		/// this producer.
		/// </summary>
		public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
		{
			return IsRefreshable(refreshEmbeddedSources) ? new[] { this } : Array.Empty<DataColumnProducer>();
		}

		/// <summary>
		/// Nothing is added because this producer keeps no persistent data.
		/// </summary>
		public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
		{
		}

		public override bool EditSettings(bool topEmbedded)
		{
			return DataOnDemand.Edit();
		}

		public override HashSet<DataColumnProducer> GetAllFrozenChildren()
		{
			// This producer has no frozen children.
			return new HashSet<DataColumnProducer>();
		}

		public override bool HasEditableSettings(bool topEmbedded)
		{
			return ExternalColumnProducerUpdater.IsEditable;
		}

		public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
		{
			// This producer does not need reloading.
			return new HashSet<DataColumnProducer>();
		}

		/// <summary>
		/// Column lookup and enumeration both go through the runtime table, so they reflect the
		/// current schema.
		/// </summary>
		public override bool TryGetColumn(string name, out IDataColumn column)
		{
			return Table.TryGetColumn(name, out column);
		}

		public override IEnumerator<IDataColumn> GetEnumerator()
		{
			return Table.CachedColumns.GetEnumerator();
		}

		/// <summary>
		/// Extends the table hash with a fixed type tag, the formatted where text and every
		/// parameter's name, type name and constant images. For example, one parameter holding two
		/// constant values adds four entries: its key, its type name and two images. Equal queries
		/// therefore hash equally, while any change in filter or values changes the hash.
		/// </summary>
		public override void AddAdditionalHashValuesForSimpleTableHashValue(HashValueBuilder builder)
		{
            builder.Add("ConnectorInDbDataOnDemandColumnProducer");
			var whereExpression = this.WhereExpression;
			if (whereExpression != null)
			{
				var formatter = new SqlQueryFormatter();
				builder.Add(formatter.DoFormat(whereExpression));
			}

			var parameterCollection = this.Parameters;
			if (parameterCollection != null)
			{
				foreach (var parameterValue in parameterCollection)
				{
					builder.Add(parameterValue.Key);
					builder.Add(parameterValue.Value.ValueType.TypeName);
					foreach (var constantValue in parameterValue.Value.AsSqlConstantValues())
					{
						builder.Add(constantValue.Image);
					}
				}
			}
		}

		public override bool TryGetAddRowsOriginColumn(out string columnName)
		{
			columnName = null;
			return false;
		}

		/// <summary>
		/// Because this is an iterator, the synchronous execution only runs after the caller has
		/// enumerated every prompt request; stopping enumeration early skips the execution.
		/// </summary>
		public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
		{
			var table = base.Context.GetAncestor<DataTable>();
			foreach (var promptRequest in GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings))
			{
				yield return promptRequest;
			}

			DataOnDemand.ExecuteSynchronously(true);
		}

		/// <summary>
		/// When this leaf is not affected, only the continuation runs, with changed set to false
		/// and no exception. Otherwise, exceptions from prompting or execution are recorded rather
		/// than thrown and passed to the continuation, which runs inline or from the callback given
		/// to Execute.
		/// </summary>
		public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
		{
			var changed = isLeafAffected(this);
			Exception exception = null;
			if (changed)
			{
				// In the inline case the callback contributes nothing, because the continuation is
				// called directly after execution instead.
				Func<IEnumerable<PromptRequest>> callback = () => Array.Empty<PromptRequest>();
				if (callContinuationAsync)
				{
					// The lambda captures the exception variable itself, so the callback sees any
					// exception recorded before Execute invokes it, not the null held at this
					// point.
					callback = () => AsyncCallback(exception, continuation);
				}
				var table = base.Context.GetAncestor<DataTable>();
				// A thrown exception is stored by the handler instead of propagating, and is then
				// handed to the continuation.
				foreach (var promptRequest in GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings).EnumerateWithExceptionHandling<PromptRequest, Exception>(e => exception = e))
				{
					yield return promptRequest;
				}

				foreach (var promptRequest in ExternalColumnProducerUpdater.Execute(callback).EnumerateWithExceptionHandling<PromptRequest, Exception>(e => exception = e))
				{
					yield return promptRequest;
				}

				// Inline mode: the continuation runs only after all prompt and execution requests
				// have been yielded.
				if (!callContinuationAsync)
				{
					foreach (var promptRequest1 in continuation(exception, changed, null))
					{
						yield return promptRequest1;
					}
				}
			}
			else
			{
				foreach (var promptRequest in continuation(exception, changed, null))
				{
					yield return promptRequest;
				}
			}
		}

		/// <summary>
		/// Runs the continuation inside an internal transaction with changed set to true. The
		/// transaction is flagged for commit only after every prompt request has been enumerated;
		/// if enumeration stops or throws, the handle is disposed unflagged.
		/// </summary>
		private IEnumerable<PromptRequest> AsyncCallback(Exception exception, Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation)
		{
			using (var handle = this.BeginInternalTransaction())
			{
				foreach (var promptRequest in continuation(exception, true, null))
				{
					yield return promptRequest;
				}
				handle.FlagForCommit();
			}
		}

		/// <summary>
		/// Prompt requests come entirely from the data on demand object, keyed by the owning
		/// table's name and id.
		/// </summary>
		public override IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests(string tableName, Guid? tableId, DataLoadSettings loadSettings)
		{
			return DataOnDemand.GetAllDataConnectionPromptRequests(tableName, tableId, loadSettings);
		}

		/// <summary>
		/// Adds exactly one subscription handle, obtained from the data on demand object.
		/// </summary>
		public override void SubscribeToStreamingData(IList<StreamingSubscriptionHandle> handles)
		{
			handles.Add(DataOnDemand.SubscribeToStreamingData());
		}

		public override bool IsAwaitingStreamingData()
		{
			return DataOnDemand.IsAwaitingStreamingData();
		}

		public override Trigger GetStreamingDataTrigger()
		{
			return DataOnDemand.GetStreamingDataTrigger();
		}

		public override bool CanProducerBeRefreshed(DataColumnProducer producer)
		{
			return true;
		}

		#endregion

		/// <summary>
		/// Fires only when the stored table schema changes.
		/// </summary>
		public Trigger CreateSchemaTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.TableSchema);
		}

		/// <summary>
		/// Only the connection prompt requests are yielded; no rows are loaded because data is
		/// fetched on demand.
		/// </summary>
		internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings)
		{
			var table = base.Context.GetAncestor<DataTable>();
			foreach (var promptRequest in GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings))
			{
				yield return promptRequest;
			}
		}

		internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		internal override void Accept(IDataColumnProducerVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			return ExternalColumnProducerUpdater.GetDataOverviewDataSourceNode();
		}

		/// <summary>
		/// Builds a single-table view over the current table's columns without taking ownership of
		/// them. A fresh GUID is used as its name on each call.
		/// </summary>
		internal override ProducerResult GetColumnsAndProperties()
		{
			var session = base.Context.GetService<CxxSession>();
			var globalMethodRegistry = base.Context.GetService<GlobalMethodRegistry>();
			var viewResult = CxxCreateViewResult.CreateSingleTableFromUnownedColumns(session, Guid.NewGuid().ToString(), Table.Columns.ToList<CxxDataColumn>());
			return new CxxViewResult(viewResult, Table.Properties, session, globalMethodRegistry, false, null, null);
		}

		/// <summary>
		/// Columns of this producer come from the schema, so removal is rejected outright.
		/// </summary>
		internal override void HandleColumnRemoval(IEnumerable<DataColumnSignature> removedColumns)
		{
			throw ExceptionHelper.InvalidOperation("Attempted to remove columns from a connector in-db data on demand column producer.");
		}

		internal override HashSet<string> RemoveErroneusExternalIdsPre50()
		{
			return new HashSet<string>();
		}

		internal override void AssignEmptyData()
		{
		}

		internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
		{
			return ExternalColumnProducerUpdater.GenerateDataHistory();
		}

		/// <summary>
		/// Ignores other connections by reference identity. For example, with map {A→B} and view id
		/// A, the id becomes B and the data on demand object decides whether this leaf is affected.
		/// Either way, the schema is rebuilt and the leaf is marked affected; adding it twice to
		/// the set is harmless.
		/// </summary>
		internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			if (!ReferenceEquals(DataConnectionReference, dataConnection))
			{
				return;
			}

			Guid newVirtualJoinViewId;
			if (virtualJoinViewsIdsToUpdate.TryGetValue(VirtualJoinViewId, out newVirtualJoinViewId))
			{
				VirtualJoinViewId = newVirtualJoinViewId;
				if (DataOnDemand.TryUpdateVirtualJoinViewId(dataConnection, virtualJoinViewsIdsToUpdate, actionsToPerformBeforeLoadingOnDemand))
				{
					affectedLeafProducers.Add(this);
				}
			}

			// Must follow the id remap so the schema is created for the new view id; pruning
			// prompt values then compares against that new schema.
			TableSchema = DataConnectionReference.CreateDataTableSchema(VirtualJoinViewId);
			DataConnectionReference.RemoveUnusedPromptValues(PromptCollectionId, TableSchema);
			affectedLeafProducers.Add(this);
		}

		internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
		{
			return false;
		}

		/// <summary>
		/// True only when this producer's single view id is in the set.
		/// </summary>
		internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
		{
			return virtualJoinViewsIds.Contains(VirtualJoinViewId);
		}

		internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
		{
			return ReferenceEquals(DataConnectionReference, dataConnection);
		}

		#region DocumentNode Members

		/// <summary>
		/// A soft dependency on the data on demand object alone, compared by reference identity.
		/// </summary>
		protected override ICollection<IDependentComponent> GetSoftDependenciesCore()
		{
			return new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default) { DataOnDemand };
		}

		/// <summary>
		/// Links the data on demand object back to this producer, registers the schema's
		/// properties, and installs one output mapping per output parameter of its function
		/// definition. CreateWhereExpression reads those mappings, and they replace any mapping
		/// already held for each output.
		/// </summary>
		protected override void OnConfigure()
		{
			base.OnConfigure();
			var columnProducerReference = new ConnectorInDbColumnProducerReference(this);
			DataOnDemand.SetColumnProducerReference(columnProducerReference);
			// First time after the whole tree has been deserialized.
			this.Context.GetAncestor<DataManager>().Properties.RegisterPropertiesIfNecessary(tableSchema.Value.DataTableSchema);
			foreach (var output in DataOnDemand.FunctionDefinition.OutputParameters)
			{
				DataOnDemand.OutputsImpl[output] = new ConnectorInDbOutputMapping(this);
			}
		}

		/// <summary>
		/// Writes the four persistent properties that the deserialization constructor reads back;
		/// runtime properties are left out.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.dataOnDemand);
			SerializeProperty(info, context, this.dataConnectionReference);
			SerializeProperty(info, context, this.virtualJoinViewId);
			SerializeProperty(info, context, this.tableSchema);
		}

		#endregion

		#region Compute methods

		/// <summary>
		/// The table wrapper is rebuilt only when the schema changes.
		/// </summary>
		private static Trigger GetTableTrigger(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger((ConnectorInDbDataOnDemandColumnProducer)node,
				PropertyNames.TableSchema);
		}

		/// <summary>
		/// Column events fire when either the table or the where expression changes.
		/// </summary>
		private static Trigger GetColumnsTrigger(DocumentNode node)
		{
			var ths = (ConnectorInDbDataOnDemandColumnProducer)node;
			return Trigger.CreateCompositeTrigger(
				GetTableTrigger(ths),
				GetWhereExpressionTrigger(ths)
			);
		}

		/// <summary>
		/// Builds the table wrapper from the current connection and schema using services looked up
		/// from the node's context.
		/// </summary>
		private static CxxTableWrapper ComputeTable(DocumentNode node)
		{
			var ths = (ConnectorInDbDataOnDemandColumnProducer)node;
			var session = node.Context.GetService<CxxSession>();
			var globalMethodRegistry = node.Context.GetService<GlobalMethodRegistry>();
			var cxsChReg = node.Context.GetService<ColumnHeuristicsRegistry>();
			var dataAdapterRegistry = node.Context.GetService<GlobalDataAdapterRegistry>();

			return CxxTableWrapper.CreateFromSchema(session, globalMethodRegistry, dataAdapterRegistry, ths.DataConnectionReference, ths.TableSchema, cxsChReg);
		}

		/// <summary>
		/// The refresh flags and their triggers are taken directly from the data on demand object's
		/// updater interface.
		/// </summary>
		private static Trigger GetNeedsRefreshTrigger(DocumentNode node)
		{
			var ths = (ConnectorInDbDataOnDemandColumnProducer)node;
			return ths.ExternalColumnProducerUpdater.GetNeedsRefreshTrigger();
		}

		private static bool ComputeNeedsRefresh(DocumentNode node)
		{
			var ths = (ConnectorInDbDataOnDemandColumnProducer)node;
			return ths.ExternalColumnProducerUpdater.NeedsRefresh;
		}

		private static Trigger GetIsRefreshableByNeedTrigger(DocumentNode node)
		{
			var ths = (ConnectorInDbDataOnDemandColumnProducer)node;
			return ths.ExternalColumnProducerUpdater.GetIsRefreshableByNeedTrigger();
		}

		private static bool ComputeIsRefreshableByNeed(DocumentNode node)
		{
			var ths = (ConnectorInDbDataOnDemandColumnProducer)node;
			return ths.ExternalColumnProducerUpdater.IsRefreshableByNeed;
		}

		private static ImmutablePair<SqlExpression, SqlParameterCollection> ComputeWhereExpression(DocumentNode node)
		{
			var ths = (ConnectorInDbDataOnDemandColumnProducer)node;
			return ths.CreateWhereExpression();
		}

		/// <summary>
		/// Recomputes the where expression on a schema change, an OutputChanged on any output
		/// mapping in the outputs subtree, or a change to the outputs collection itself.
		/// </summary>
		private static Trigger GetWhereExpressionTrigger(DocumentNode node)
		{
			var ths = (ConnectorInDbDataOnDemandColumnProducer)node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(ths, PropertyNames.TableSchema),
				Trigger.CreateSubTreeTrigger(ths.DataOnDemand.OutputsImpl, typeof(ConnectorInDbOutputMapping), ConnectorInDbOutputMapping.PropertyNames.OutputChanged),
				Trigger.CreatePropertyTrigger(ths.DataOnDemand.OutputsImpl, DataFunctionOutputCollectionImpl.PropertyNames.Outputs));
		}

		private ImmutablePair<SqlExpression, SqlParameterCollection> CreateWhereExpression()
		{
			// Any mapping without data yields null, which leaves WhereExpression null and
			// Parameters empty. With no outputs at all, Any is false and building proceeds.
			if (DataOnDemand.OutputsImpl.Cast<ConnectorInDbOutputMapping>().Any(o => o.Data == null))
			{
				// Column producer is being created. Not yet ready to compute where expression, so leave parameters untouched.
				return null;
			}

			//Prepare the parameters.
			using (var disposableColl = new DisposableCollection())
			{
				// Pairs each output mapping's settings with a reader over its data; the builder
				// turns these into the where clause.
				var inputParameterList = new List<Pair<InputParameterSettings, DataRowReader>>();

				foreach (ConnectorInDbOutputMapping mapping in DataOnDemand.OutputsImpl)
				{
					// Create a new view so that there aren't multiple readers on the same cxx view.
					var reader = CxxViewReader.CreateNonOwningReader(mapping.Data, new DisposableCollection());
					// We must dispose the view-reader, this will not dispose the attached cxxview.
					disposableColl.Add(reader);
					// Readers are disposed with the collection when the using block ends, after
					// the builder has consumed them.
					inputParameterList.Add(new Pair<InputParameterSettings, DataRowReader>(mapping.Settings, reader));
				}

				//Build the where part of Sql-Expression
				var metadata = DataOnDemandMetadata.CreateFromConnector(TableSchema);
				// Metadata is derived from the current schema, and the same schema and connection
				// are passed to the builder.
				var wherePartBuilder = new ConnectorWhereQueryParametersBuilder(inputParameterList, metadata, DataConnectionReference, TableSchema, new ImportContext(this));

				// When building fails, null is returned and the producer behaves as having no
				// where clause.
				if (wherePartBuilder.Build())
				{
					return new ImmutablePair<SqlExpression, SqlParameterCollection>(wherePartBuilder.BuildWhereExpression(), wherePartBuilder.Parameters);
				}
				return null;
			}
		}

		#endregion

		#region Runtime properties

		/// <summary>
		/// Each runtime property is paired with its static trigger and compute delegate. This is
		/// called from both constructors, after the persistent properties exist.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<CxxTableWrapper> tableRtp,
			out RuntimeProperty<bool> needsRefreshRtp,
			out RuntimeProperty<bool> isRefreshableByNeedRtp,
			out RuntimeProperty<ImmutablePair<SqlExpression, SqlParameterCollection>> whereExpressionRtp)
		{
			CreateRuntimeProperty(
				PrivatePropertyNames.Table,
				out tableRtp,
				TableTrigger,
				TableCompute);

			CreateRuntimeProperty(
				PropertyNames.NeedsRefresh,
				out needsRefreshRtp,
				NeedsRefreshTrigger,
				NeedsRefreshCompute
				);

			CreateRuntimeProperty(
				PropertyNames.IsRefreshableByNeed,
				out isRefreshableByNeedRtp,
				IsRefreshableByNeedTrigger,
				IsRefreshableByNeedCompute
				);

			CreateRuntimeProperty(
				PrivatePropertyNames.WhereExpression,
				out whereExpressionRtp,
				WhereExpressionTrigger,
				WhereExpressionCompute
				);

			// Relays column change events, raised by the Columns trigger, to the affected views.
			CreateEventRelay(PropertyNames.Columns, ColumnsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		#endregion
	}
}
