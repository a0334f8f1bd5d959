/*
 * Represents an on-demand data source that loads through a managed data connection and one of its
 * virtual join views. It keeps the connection, the view id, a reference to the resulting column
 * producer and a prompt collection id as undoable document properties. CreateProducer builds a
 * producer from a schema derived from the connection, and once SetColumnProducerReference stores a
 * reference, GetResultProducer, HasResultProducer and IsStale all follow it. SetSettings rebuilds
 * the function definition and replaces inputs and outputs only when the new function context
 * differs from the current one. An invariant keeper removes this node once the stored producer
 * reference has lost its target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Access.Modeling;

using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

using Elteno.Dxp.Internal.Utilities;

using Elteno.Dxp.Data.DataFunctions;

using Elteno.Dxp.Services;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Import;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;

using EventManager= Elteno.Dxp.Framework.DocumentModel.InternalEventManager;


namespace Elteno.Dxp.Data.OnDemand
{
	/// <summary>
	/// The 21.100 markers must match the version check in the deserialization constructor and the
	/// PromptCollectionId name below.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 100)]
	[PersistenceCompatibilityFieldAdded(21, 100, "PromptCollectionId", typeof(Guid))]
	internal sealed class ConnectorInDbDataOnDemandImpl : BaseDataOnDemandImpl
	{
		#region Property names

		public abstract new class PropertyNames : BaseDataOnDemandImpl.PropertyNames
		{
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// Names of the four stored properties plus the key under which the producer-removal
		/// invariant keeper is registered.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName DataConnection = CreatePropertyName("DataConnection");

			public static readonly PropertyName HandleProducerRemoved = CreatePropertyName("HandleProducerRemoved");

			public static readonly PropertyName VirtualJoinViewId = CreatePropertyName("VirtualJoinViewId");

			public static readonly PropertyName ProducerReference = CreatePropertyName("ProducerReference");

			#region 21.1

			public static readonly PropertyName PromptCollectionId = CreatePropertyName("PromptCollectionId");

			#endregion
		}

		#endregion Property names

		/// <summary>
		/// May hold null; Name, prompt requests, CreateDataConnectionContext and
		/// GetDataSourceNodeCore each test for that before using it.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<ManagedDataConnection> dataConnection;
		/// <summary>
		/// Null until SetColumnProducerReference is called, and while null there is no result
		/// producer, so IsStale returns true.
		/// </summary>
		private readonly UndoableProperty<ConnectorInDbColumnProducerReference> producerReference;
		private readonly UndoableProperty<Guid> virtualJoinViewId;

		/// <summary>
		/// Passed along to every connection call that needs prompting state: prompt requests,
		/// function context, the settings builder and data history.
		/// </summary>
		private readonly UndoableProperty<Guid> promptCollectionId;

		#region Constructors and ISerializable implementation

		/// <summary>
		/// The producer reference always starts as null, so a newly created instance reports itself
		/// stale until a reference is set.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ConnectorInDbDataOnDemandImpl(DataOnDemandMetadata metaData, ManagedDataConnection dataConnection, Guid virtualJoinViewId, IEnumerable<DataOnDemandFunctionInputReference> inputReferences, DataFunctionDefinition functionDefinition, Guid promptCollectionId)
			: base(metaData, inputReferences, functionDefinition)
		{
			CreateProperty(PrivatePropertyNames.DataConnection, out this.dataConnection, dataConnection);
			CreateProperty(PrivatePropertyNames.VirtualJoinViewId, out this.virtualJoinViewId, virtualJoinViewId);
			CreateProperty(PrivatePropertyNames.ProducerReference, out this.producerReference, null);
			CreateProperty(PrivatePropertyNames.PromptCollectionId, out this.promptCollectionId, promptCollectionId);
		}

		private ConnectorInDbDataOnDemandImpl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.DataConnection, out this.dataConnection);
			DeserializeProperty(info, context, PrivatePropertyNames.VirtualJoinViewId, out this.virtualJoinViewId);
			DeserializeProperty(info, context, PrivatePropertyNames.ProducerReference, out this.producerReference);

			// Files saved before 21.100 lack this field, so a new random Guid is created; such a
			// file gets a different id on each load until it is saved again, since GetObjectData
			// always writes the field.
			if (GetPersistedVersion(info, context, typeof(ConnectorInDbDataOnDemandImpl)).GreaterThanOrEqual(21, 100))
				DeserializeProperty(info, context, PrivatePropertyNames.PromptCollectionId, out this.promptCollectionId);
			else
				CreateProperty(PrivatePropertyNames.PromptCollectionId, out this.promptCollectionId, Guid.NewGuid());
		}

		#endregion Constructors and ISerializable implementation

		public override DataPoolReferenceType DataPoolReferenceType
		{
			get { return DataPoolReferenceType.OnDemandConnectorInDb; }
		}

		#region Overrides

		#region Read-only property metadata

		internal override string Name
		{
			get
			{
				// Example: with a connection the name is "DataOnDemand-" followed by the
				// GuidConverter form of its id, and without one it is "DataOnDemand-(null)".
				var connectionIdAsStr = this.DataConnection == null ? "(null)" : GuidConverter.Convert(this.DataConnection.Id);
				return "DataOnDemand-" + connectionIdAsStr;
			}
		}

		internal override bool HasResultProducer
		{
			get
			{
				return this.GetResultProducer() != null;
			}
		}

		internal override Guid PromptCollectionId
		{
			get { return this.promptCollectionId.Value; }
		}

		#endregion Read-only property metadata
		#endregion Overrides

		#region Target

		internal ManagedDataConnection DataConnection
		{
			get { return this.dataConnection.Value; }
		}

		/// <summary>
		/// No transformations are supported here, which matches CreateProducer rejecting any
		/// non-empty list.
		/// </summary>
		protected override IList<DataTransformation> Transformations
		{
			get { return null; }
		}

		protected override IDictionary<Guid, DataExecutionInfo> TransformationNotifications
		{
			get { return null; }
		}

		protected override bool IsEditable
		{
			get
			{
				return ConnectorDataOnDemandSharedFunctions.IsEditable(VirtualJoinViewId, DataConnection, this.GetResultProducer());
			}
		}

		private Guid VirtualJoinViewId
		{
			get { return this.virtualJoinViewId.Value; }
			set { this.virtualJoinViewId.Value = value; }
		}

		#endregion Target
		#region Overrides

		/// <summary>
		/// CreateSchema throws when there is no connection, but it is only evaluated in the branch
		/// where the connection is non-null; otherwise the base implementation answers.
		/// </summary>
		public override IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests( string tableName, Guid? tableId, DataLoadSettings loadSettings)
		{
			var connection = this.DataConnection;
			return connection != null ? connection.GetAllPromptRequests(loadSettings, this.promptCollectionId.Value, tableName,
				this.CreateSchema(), this.Settings, connection.GetConnectionNamedParameterValues(this.VirtualJoinViewId), tableId) :
				base.GetAllDataConnectionPromptRequests(tableName, tableId, loadSettings);
		}

		public override DataColumnProducer CreateProducer(IList<DataTransformation> transformations)
		{
			// Precondition: the list must be null or empty, or Robustness.Validate rejects the
			// call.
			Robustness.Validate(transformations == null || transformations.Count == 0, "Transformations are not allowed.");

			// An existing referenced producer is reused, and a new one is built only when none
			// exists; this method does not store the new producer, because the reference is set
			// separately through SetColumnProducerReference.
			var producer = GetResultProducer();
			if (producer != null)
				return producer;

			return new ConnectorInDbDataOnDemandColumnProducer(this, this.DataConnection, this.VirtualJoinViewId, this.CreateSchema());
		}

		public override void SetSettings(DataOnDemandSettings settings, bool allowCaching)
		{
			using (var txn = BeginInternalTransaction())
			{
				// The builder derives a new function definition, input references and named
				// arguments from the settings together with this node's metadata, connection, view
				// id and prompt collection id.
				var builder = DataOnDemandFunctionDefinitionBuilder.CreateFromConnectorInDb(Context.GetService<DataManager>(), settings, Metadata, DataConnection, VirtualJoinViewId, this.PromptCollectionId, allowCaching);
				builder.Build();

				// Compares the current definition and inputs with the rebuilt ones, so equal
				// settings leave the document untouched.
				var context = new DataFunctionContext(FunctionDefinition, InputsImpl.GetAsKeyValuePairs());
				var newContext = new DataFunctionContext(builder.FunctionDefinition, from kvp in builder.Arguments
																						select new KeyValuePair<string, DataFunctionInputImpl>(kvp.Key.Name, kvp.Value));

				if (!newContext.Equals(context))
				{
					// Inputs are cleared before the new definition is set and refilled by argument
					// name, so no input belonging to the old definition remains.
					InputsImpl.Clear();
					SetFunctionDefinition(builder.FunctionDefinition);
					InputReferences = builder.InputReferences;

					foreach (var kvp in builder.Arguments)
						InputsImpl[kvp.Key.Name] = kvp.Value;

					// Outputs are rebuilt only when a producer exists, and each output parameter
					// gets its own mapping over that same producer; the cast requires the producer
					// to be a ConnectorInDbDataOnDemandColumnProducer.
					if (HasResultProducer)
					{
						OutputsImpl.Clear();
						foreach (var output in FunctionDefinition.OutputParameters)
							OutputsImpl[output] = new ConnectorInDbOutputMapping((ConnectorInDbDataOnDemandColumnProducer)GetResultProducer());
					}
				}
				// Reached whether or not anything changed, since an unchanged context simply skips
				// the edits above.
				txn.FlagForCommit();
			}
		}

		public override void Validate()
		{

		}

		public override bool IsStale()
		{
			return !HasResultProducer;
		}
		#endregion Overrides
		#region Implementation

		#region PropertyAccessMethods

		internal void SetColumnProducerReference(ConnectorInDbColumnProducerReference reference)
		{
			this.producerReference.Value = reference;
		}

		#endregion PropertyAccessMethods

		/// <summary>
		/// Returns false only for a different connection. Example: with the map {A→B} and a current
		/// id of A, the id becomes B; with a current id of C it stays C, and both cases return
		/// true.
		/// </summary>
		internal override bool TryUpdateVirtualJoinViewId(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			if (DataConnection != dataConnection)
				return false;

			Guid newVirtualJoinViewId;
			if (virtualJoinViewsIdsToUpdate.TryGetValue(VirtualJoinViewId, out newVirtualJoinViewId))
			{
				VirtualJoinViewId = newVirtualJoinViewId;
				return true;
			}
			return true;
		}

		internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
		{
			return virtualJoinViewsIds.Contains(VirtualJoinViewId);
		}

		internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
		{
			return DataConnection == dataConnection;
		}

		protected override DataFunctionContext CreateDataConnectionContext()
		{
			var connection = this.DataConnection;
			// Returns null instead of throwing when there is no connection.
			return connection != null ? connection.CreateDataFunctionContext(FunctionDefinition, Settings, this.PromptCollectionId, VirtualJoinViewId) : null;
		}

		protected override bool EditCore(PromptService promptService)
		{
			// The factory passed to the shared edit routine builds a DataAccessColumnProducer for
			// the chosen schema and, when a connection exists, copies this node's prompting
			// information onto it.
			return ConnectorDataOnDemandSharedFunctions.EditCore(promptService, this, this.DataConnection, this.VirtualJoinViewId, FunctionDefinition, this.ResultTable, this.GetResultProducer(), (table, schema) =>
			{
				var newProducer = new DataAccessColumnProducer(this.DataConnection, this.VirtualJoinViewId, schema);
				if (this.DataConnection != null)
					this.DataConnection.CopyPromptingInformation(newProducer, this, false);
				return newProducer;
			});
		}

		protected override void DeclareInternalEventHandlers(EventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Runs HandleProducerRemoved whenever the Reference property of any
			// ConnectorInDbColumnProducerReference in this node's subtree changes.
			eventManager.AddInvariantKeeper(HandleProducerRemoved, PrivatePropertyNames.HandleProducerRemoved, Trigger.CreateSubTreeTrigger(this, typeof(ConnectorInDbColumnProducerReference), MapperReference.PropertyNames.Reference));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Writes the same four properties that the deserialization constructor reads back by
			// name.
			this.SerializeProperty(info, context, this.dataConnection);
			SerializeProperty(info, context, this.virtualJoinViewId);
			SerializeProperty(info, context, this.producerReference);
			SerializeProperty(info, context, this.promptCollectionId);
		}

		protected override HashSet<Guid> GetLibraryDependenciesCore()
		{
			return ConnectorDataOnDemandSharedFunctions.GetLibraryDependenciesCore(DataConnection);
		}

		protected override DataSourceNode GetDataSourceNodeCore()
		{
			// Without a connection, a generic node is built from the data connection icon and
			// Name.
			if (DataConnection == null)
				return DataSourceNode.Create("DataConnection.svg", this.Name);

			// The streaming flag is false when there is no result table yet.
			return DataConnection.GetDataSourceNode(VirtualJoinViewId, ResultTable?.IsContinuousStreaming ?? false);
		}

		protected override DataHistoryBuilder GenerateInitialImplementationSpecificHistoryBuilder()
		{
			return DataConnection.GenerateDataHistory(VirtualJoinViewId, Context.GetService<GlobalDataAdapterRegistry>(), Resources.DataAdapterHistory_MenuPath, this.PromptCollectionId);
		}

		/// <summary>
		/// Removes this node only when a reference was set and has since lost its producer; a
		/// reference that was never set leaves the node in place.
		/// </summary>
		private void HandleProducerRemoved()
		{
			if (producerReference.Value != null && !producerReference.Value.HasReference)
				RemoveSelf();
		}

		protected override DataColumnProducer GetResultProducer()
		{
			return producerReference.Value?.Producer;
		}

		/// <summary>
		/// Callers are CreateProducer and GetAllDataConnectionPromptRequests; the validation throws
		/// when the connection is missing.
		/// </summary>
		private DataTableSchema CreateSchema()
		{
			var connection = this.DataConnection;
			Robustness.Validate(connection != null, "Cannot create a schema when there is no data connection.");
			return connection.CreateDataTableSchema(this.VirtualJoinViewId);
		}
		#endregion Implementation
	}
}
