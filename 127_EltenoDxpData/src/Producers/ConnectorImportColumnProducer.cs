/*
 * Imports one table from a data connection's virtual join view and exposes its columns as a
 * document node whose state can be undone. The persistent properties are the connection, producer
 * key, table schema, view id, reload flag, caching behavior, load time stamp, transformations and
 * their notifications. They are created in the constructor or read back by the versioned
 * persistence constructor. Four runtime properties hang off them in a chain: a new ProducerKey
 * recomputes the DataPool reference, the heuristic columns, the column list and the name map.
 * Loading runs through TryLoadData, which yields prompt requests and then calls LoadData.
 * CreateView builds and runs the SQL select for the schema and applies the row limit, and
 * GetColumnsAndProperties runs the transformations over that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.ColumnHeuristics;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using DataColumnSchema = Elteno.Dxp.Data.Access.DataColumnSchema;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using PropertyName = Elteno.Dxp.Framework.DocumentModel.PropertyName;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Data.Producers
{
	/// <summary>
	/// Class producing data from a data connection.
	/// </summary>
	[Serializable]
	[PersistenceVersion(44, 0)]
	[PersistenceCompatibilityFieldAdded(19, 0, "ReloadDataForEachUser", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(25, 0, "CachingBehavior", typeof(DataCachingBehavior))]
	[PersistenceCompatibilityFieldAdded(25, 0, "DataLoadTimeStamp", typeof(DateTime))]
	[PersistenceCompatibilityFieldAdded(44, 0, "Transformations", typeof(UndoableList<DataTransformation>))]
	[PersistenceCompatibilityFieldAdded(44, 0, "TransformationNotifications", typeof(UndoableDictionary<Guid, DataExecutionInfo>))]
	internal sealed class ConnectorImportColumnProducer : DataColumnProducer, ICacheableSourceDataProducer
	{
		/// <summary>
		/// Each computer/declarer pair is static and shared by every instance.
		/// InitRuntimeProperties passes the pairs to CreateRuntimeProperty. The declarer names the
		/// property whose change invalidates the value, and the computer rebuilds the value from
		/// the node it is handed.
		/// </summary>
		private static readonly StatelessPropertyComputer<ImmutableList<IDataColumn>> ColumnsCompute = new StatelessPropertyComputer<ImmutableList<IDataColumn>>(ColumnsCompute_);
		private static readonly StatelessDependencyDeclarer ColumnsTrigger = new StatelessDependencyDeclarer(ColumnsTrigger_);
		private static readonly StatelessPropertyComputer<ImmutableDictionary<string, IDataColumn>> NameToColumnMapCompute = new StatelessPropertyComputer<ImmutableDictionary<string, IDataColumn>>(NameToColumnMapCompute_);
		private static readonly StatelessDependencyDeclarer NameToColumnMapTrigger = new StatelessDependencyDeclarer(NameToColumnMapTrigger_);
		private static readonly StatelessPropertyComputer<DataPoolReference> PoolReferenceCompute = new StatelessPropertyComputer<DataPoolReference>(PoolReferenceCompute_);
		private static readonly StatelessDependencyDeclarer PoolReferenceTrigger = new StatelessDependencyDeclarer(PoolReferenceTrigger_);
		private static readonly StatelessPropertyComputer<ImmutableList<CxxDataColumn>> ColumnsWithHeuristicsCompute = new StatelessPropertyComputer<ImmutableList<CxxDataColumn>>(ColumnsWithHeuristicsCompute_);
		private static readonly StatelessDependencyDeclarer ColumnsWithHeuristicsTrigger = new StatelessDependencyDeclarer(ColumnsWithHeuristicsTrigger_);
		/// <summary>
		/// Not serialized. ColumnsCompute_ rebuilds it from columnsWithHeuristics, and it is the
		/// sequence GetEnumerator returns.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<IDataColumn>> columns;
		/// <summary>
		/// Reference to the connection this table imports from. DependsOnDataConnection and
		/// UpdateConnectionDependent compare it by reference against the connection they receive.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<ManagedDataConnection> dataConnectionReference;
		/// <summary>
		/// Maps each column's Properties.Name to the column and backs TryGetColumn. It is not
		/// serialized and is rebuilt from the enumerated columns.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableDictionary<string, IDataColumn>> nameToColumnMap;
		/// <summary>
		/// DataPool reference for the current ProducerKey. ResultProperties, GetViewResult and
		/// LoadData all read from it.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<DataPoolReference> poolReference;
		/// <summary>
		/// Key under which this producer's data sits in the DataPool. Every assignment (a fresh
		/// Guid string, an override from load settings, or the key returned by SetNewData) is the
		/// trigger for the pool reference, columns and name map.
		/// </summary>
		private readonly UndoableProperty<string> producerKey;
		/// <summary>
		/// Holds the schema inside an ImmutableDataTableSchema, and the TableSchema property wraps
		/// and unwraps it on each access.
		/// </summary>
		private readonly UndoableProperty<ImmutableDataTableSchema> tableSchema;
		/// <summary>
		/// Guid.Empty here makes HasInvalidVirtualJoinView true, which blocks settings editing.
		/// </summary>
		private readonly UndoableProperty<Guid> virtualJoinViewId;
		/// <summary>
		/// Defaults to false in both constructors, including documents saved before version 19.0.
		/// </summary>
		private readonly UndoableProperty<bool> reloadDataForEachUser;
		/// <summary>
		/// Defaults to Linked. The setter only accepts values that CanSetCachingBehavior allows.
		/// </summary>
		private readonly UndoableProperty<DataCachingBehavior> cachingBehavior;
		/// <summary>
		/// Starts at new DateTime(0). GenerateDataHistory treats zero ticks as an unknown load
		/// time.
		/// </summary>
		private readonly UndoableProperty<DateTime> dataLoadTimeStamp;
		/// <summary>
		/// The pool columns after column heuristics have run, or the raw pool columns when this
		/// producer is not the table's own producer. It is not serialized.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<CxxDataColumn>> columnsWithHeuristics;
		/// <summary>
		/// Execution info keyed by transformation Id, as LoadData fills it. It is persisted only
		/// from version 44.0.
		/// </summary>
		private readonly UndoableDictionary<Guid, DataExecutionInfo> transformationNotifications;
		/// <summary>
		/// Transformations applied to the imported rows in list order by GetColumnsAndProperties.
		/// Incoming lists are always cloned before they are stored here.
		/// </summary>
		private readonly UndoableList<DataTransformation> transformations;

		/// <summary>
		/// Named properties.
		/// </summary>
		public abstract class PropertyNames : DataColumnProducer.PropertyNames
		{
			/// <summary>Prevent the creation of base class instances.</summary>
			protected PropertyNames() : base()
			{
			}
		}

		/// <summary>
		/// These names are the keys passed to CreateProperty, DeserializeProperty and the property
		/// triggers below, so each field is looked up under the same name in all three places.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>Prevent the creation of base class instances.</summary>
			protected PrivatePropertyNames() : base()
			{
			}
			/// <summary>
			/// Used as a name for the runtime pool reference and as the trigger of
			/// ColumnsWithHeuristics, which links the two steps of the recompute chain.
			/// </summary>
			public static readonly PropertyName DataConnectionReference = DocumentNode.PropertyNames.CreatePropertyName("DataConnectionReference");
			public static readonly PropertyName DataPoolReference = DocumentNode.PropertyNames.CreatePropertyName("DataPoolReference");
			public static readonly PropertyName NameToColumnMap = DocumentNode.PropertyNames.CreatePropertyName("NameToColumnMap");
			public static readonly PropertyName ColumnsWithHeuristics = DocumentNode.PropertyNames.CreatePropertyName("ColumnsWithHeuristics");

			/// <summary>
			/// This one name is the trigger for the pool reference, the column list and the name
			/// map.
			/// </summary>
			public static readonly PropertyName ProducerKey = DocumentNode.PropertyNames.CreatePropertyName("ProducerKey");
			public static readonly PropertyName TableSchema = DocumentNode.PropertyNames.CreatePropertyName("TableSchema");
			public static readonly PropertyName VirtualJoinViewId = DocumentNode.PropertyNames.CreatePropertyName("VirtualJoinViewId");
			public static readonly PropertyName ReloadDataForEachUser = DocumentNode.PropertyNames.CreatePropertyName("ReloadDataForEachUser");

			/// <summary>
			/// Both transformation names were added in persistence version 44.0. Older documents
			/// get empty collections and newer ones are read and written under these names.
			/// </summary>
			public static readonly PropertyName TransformationNotifications = DocumentNode.PropertyNames.CreatePropertyName("TransformationNotifications");
			public static readonly PropertyName Transformations = DocumentNode.PropertyNames.CreatePropertyName("Transformations");
		}

		/// <summary>
		/// Creates all persistent properties first, then fills transformations, then registers the
		/// runtime properties, because the runtime computers read the persistent fields. Caching
		/// starts Linked, the time stamp at zero ticks, and reload-for-each-user false.
		/// </summary>
		public ConnectorImportColumnProducer(ManagedDataConnection managedDataConnection, Guid virtualJoinViewId, DataTableSchema tableSchema, IEnumerable<DataTransformation> transformations, string initialProducerKey = null, List<DataExecutionInfo> initialTransformationNotifications = null)
		{
			CreateProperty(PrivatePropertyNames.DataConnectionReference, out this.dataConnectionReference, managedDataConnection);
			// With no initial key, a new Guid string is used. That gives this instance a key of
			// its own for the DataPool lookup.
			CreateProperty(PrivatePropertyNames.ProducerKey, out this.producerKey, initialProducerKey ?? Guid.NewGuid().ToString());
			CreateProperty(PrivatePropertyNames.TableSchema, out this.tableSchema, new ImmutableDataTableSchema(tableSchema));
			CreateProperty(PrivatePropertyNames.VirtualJoinViewId, out this.virtualJoinViewId, virtualJoinViewId);
			CreateProperty(PrivatePropertyNames.ReloadDataForEachUser, out this.reloadDataForEachUser, false);
			CreateProperty(PrivatePropertyNames.Transformations, out this.transformations);
			CreateProperty(PrivatePropertyNames.TransformationNotifications, out this.transformationNotifications);
			CreateProperty(DataColumnProducer.PropertyNames.CachingBehavior, out this.cachingBehavior, DataCachingBehavior.Linked);
			CreateProperty(DataColumnProducer.PropertyNames.DataLoadTimeStamp, out this.dataLoadTimeStamp, new DateTime(0));

			// Stores clones, so the instances the caller passed in are not the ones this node
			// holds.
			this.transformations.ReplaceAll(transformations.Select(t => t.Clone()));
			// Runs only after transformations are filled, because
			// UpdateTransformationNotifications is handed the stored list together with the
			// supplied notifications.
			if (initialTransformationNotifications != null)
				ProducerReadyResult.UpdateTransformationNotifications(this.transformationNotifications, initialTransformationNotifications, this.transformations);

			// Runtime properties are never persisted. Both constructors register them here, after
			// every persistent field exists.
			InitRuntimeProperties(out poolReference, out nameToColumnMap, out columns, out columnsWithHeuristics);
		}

		/// <summary>
		/// Constructor used by the persistence system only.
		/// </summary>
		private ConnectorImportColumnProducer(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The saved version decides which fields exist. Each missing field is created with the
			// same default the public constructor uses.
			PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(ConnectorImportColumnProducer));
			DeserializeProperty(info, context, PrivatePropertyNames.DataConnectionReference, out this.dataConnectionReference);
			DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out this.producerKey);
			DeserializeProperty(info, context, PrivatePropertyNames.TableSchema, out this.tableSchema);
			DeserializeProperty(info, context, PrivatePropertyNames.VirtualJoinViewId, out this.virtualJoinViewId);
			// Documents older than 19.0 have no ReloadDataForEachUser entry, so it gets false.
			if (persistedVersion.IsLessThan(19, 0))
				CreateProperty(PrivatePropertyNames.ReloadDataForEachUser, out this.reloadDataForEachUser, false);
			else
				DeserializeProperty(info, context, PrivatePropertyNames.ReloadDataForEachUser, out this.reloadDataForEachUser);
			// Documents older than 25.0 have neither caching nor time stamp, so they get Linked
			// and zero ticks.
			if (persistedVersion.IsLessThan(25, 0))
			{
				CreateProperty(DataColumnProducer.PropertyNames.CachingBehavior, out this.cachingBehavior, DataCachingBehavior.Linked);
				CreateProperty(DataColumnProducer.PropertyNames.DataLoadTimeStamp, out this.dataLoadTimeStamp, new DateTime(0));
			}
			else
			{
				DeserializeProperty(info, context, DataColumnProducer.PropertyNames.CachingBehavior, out this.cachingBehavior);
				DeserializeProperty(info, context, DataColumnProducer.PropertyNames.DataLoadTimeStamp, out this.dataLoadTimeStamp);
			}
			// Documents older than 44.0 carry no transformations, so both collections start empty.
			if (persistedVersion.IsLessThan(44, 0))
			{
				CreateProperty(PrivatePropertyNames.Transformations, out this.transformations);
				CreateProperty(PrivatePropertyNames.TransformationNotifications, out this.transformationNotifications);
			}
			else
			{
				DeserializeProperty(info, context, PrivatePropertyNames.Transformations, out this.transformations);
				DeserializeProperty(info, context, PrivatePropertyNames.TransformationNotifications, out this.transformationNotifications);
			}
			// Registered last, as in the public constructor, so that the triggers refer to
			// properties that are already created.
			InitRuntimeProperties(out poolReference, out nameToColumnMap, out columns, out columnsWithHeuristics);
		}

		#region Computes and Triggers

		/// <summary>
		/// Wraps each heuristic column in a CachedDataColumn and keeps their order. The resulting
		/// list is what enumerating the producer yields.
		/// </summary>
		private static ImmutableList<IDataColumn> ColumnsCompute_(DocumentNode node)
		{
			ImmutableListBuilder<IDataColumn> results = new ImmutableListBuilder<IDataColumn>();
			foreach (CxxDataColumn cxxDataColumn in ((ConnectorImportColumnProducer)node).columnsWithHeuristics.Value)
				results.Add(new CachedDataColumn(cxxDataColumn));
			return results.Build();
		}

		/// <summary>
		/// The column list is recomputed whenever ProducerKey is assigned.
		/// </summary>
		private static Trigger ColumnsTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ProducerKey);
		}

		/// <summary>
		/// Enumerates the producer itself, which goes through GetEnumerator and the columns
		/// property, and keys each column by its Properties.Name.
		/// </summary>
		private static ImmutableDictionary<string, IDataColumn> NameToColumnMapCompute_(DocumentNode node)
		{
			ImmutableDictionaryBuilder<string, IDataColumn> results = new ImmutableDictionaryBuilder<string, IDataColumn>();
			foreach (IDataColumn column in ((ConnectorImportColumnProducer)node))
				results.Add(column.Properties.Name, column);
			return results.Build();
		}

		/// <summary>
		/// The name map is recomputed whenever ProducerKey is assigned.
		/// </summary>
		private static Trigger NameToColumnMapTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ProducerKey);
		}

		/// <summary>
		/// Asks the DataPool service for the reference stored for this producer under the
		/// ConnectorImport type.
		/// </summary>
		private static DataPoolReference PoolReferenceCompute_(DocumentNode node)
		{
			return node.Context.GetService<DataPool>().GetData((ConnectorImportColumnProducer)node, DataPoolReferenceType.ConnectorImport);
		}

		/// <summary>
		/// A new key means a new pool entry, so the reference is fetched again on each ProducerKey
		/// change.
		/// </summary>
		private static Trigger PoolReferenceTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ProducerKey);
		}

		/// <summary>
		/// Second step of the chain: heuristics are recomputed when the pool reference changes, not
		/// directly on the key.
		/// </summary>
		private static Trigger ColumnsWithHeuristicsTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.DataPoolReference);
		}

		/// <summary>
		/// Heuristics run when the producer is not a table producer, or when it is the Producer of
		/// its ancestor DataTable. In every other case the pool columns are returned as they are.
		/// </summary>
		private static ImmutableList<CxxDataColumn> ColumnsWithHeuristicsCompute_(DocumentNode node)
		{
			ConnectorImportColumnProducer producer = (ConnectorImportColumnProducer)node;
			if (!producer.IsTableProducer || producer.Context.GetAncestor<DataTable>().Producer == producer)
			{
				ColumnHeuristicsRegistry heuristics = producer.Context.GetService<ColumnHeuristicsRegistry>();
				GlobalMethodRegistry globalMethods = producer.Context.GetService<GlobalMethodRegistry>();
				CxxSession session = producer.Context.GetService<CxxSession>();
				return new ImmutableList<CxxDataColumn>(heuristics.ComputeHeuristics(globalMethods, session, producer.poolReference.Value.Columns));
			}
			return new ImmutableList<CxxDataColumn>(producer.poolReference.Value.Columns);
		}
		#endregion

		/// <summary>
		/// Takes out parameters so that both constructors can assign their readonly runtime fields
		/// through this one registration helper.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> poolReference, out RuntimeProperty<ImmutableDictionary<string, IDataColumn>> nameToColumnMap, out RuntimeProperty<ImmutableList<IDataColumn>> columns, out RuntimeProperty<ImmutableList<CxxDataColumn>> columnsWithHeuristics)
		{
			CreateRuntimeProperty(PrivatePropertyNames.DataPoolReference, out poolReference, PoolReferenceTrigger, PoolReferenceCompute);
			CreateRuntimeProperty(PrivatePropertyNames.NameToColumnMap, out nameToColumnMap, NameToColumnMapTrigger, NameToColumnMapCompute);
			CreateRuntimeProperty(DataColumnProducer.PropertyNames.Columns, out columns, ColumnsTrigger, ColumnsCompute);
			CreateRuntimeProperty(PrivatePropertyNames.ColumnsWithHeuristics, out columnsWithHeuristics, ColumnsWithHeuristicsTrigger, ColumnsWithHeuristicsCompute);
		}

		/// <summary>
		/// Always reports valid, without looking at the schema or the connection.
		/// </summary>
		public override ValidationResult IsValid
		{
			get { return ValidationResult.Valid; }
		}

		/// <summary>
		/// Read from the pool reference, so the value follows the current ProducerKey.
		/// </summary>
		public override ResultProperties ResultProperties
		{
			get { return poolReference.Value.ResultProperties; }
		}

		/// <summary>
		/// Never refreshed on demand, and NeedsRefresh below is always false as well.
		/// </summary>
		public override bool IsRefreshableByNeed
		{
			get { return false; }
		}

		public override bool NeedsRefresh
		{
			get { return false; }
		}

		/// <summary>
		/// Matches the type passed to DataPool.GetData in PoolReferenceCompute_.
		/// </summary>
		public override DataPoolReferenceType DataPoolReferenceType
		{
			get { return DataPoolReferenceType.ConnectorImport; }
		}

		/// <summary>
		/// Gets a value indicating whether the values in this producer are guaranteed
		/// to remain constant for the lifetime of the producer (i.e. "sticky").
		/// </summary>
		public override bool UseStickyData
		{
			get { return true; }
		}

		/// <summary>
		/// A leaf producer with no children. This is why GetAllFrozenChildren is empty and
		/// ReplaceChildWith always returns false.
		/// </summary>
		public override bool IsLeafProducer
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the data connection reference. Can only return null if the framework is constructing an unfinished instance of this class.
		/// </summary>
		public override ManagedDataConnection DataConnectionReference
		{
			get { return dataConnectionReference.Value; }
		}

		/// <summary>
		/// The private setter is used only by UpdateConnectionDependent. Each set stores a new
		/// immutable wrapper, which fires SettingsTrigger.
		/// </summary>
		public DataTableSchema TableSchema
		{
			get { return tableSchema.Value.DataTableSchema; }
			private set { tableSchema.Value = new ImmutableDataTableSchema(value); }
		}

		/// <summary>
		/// <c>true</c> if it is to be loaded separately for each user.
		/// <c>false</c> if it is to be loaded once for the entire system.
		/// </summary>
		public override bool ReloadDataForEachUser
		{
			get { return reloadDataForEachUser.Value; }
			set { reloadDataForEachUser.Value = value; }
		}

		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		public override string DisplayString
		{
			get { return tableSchema.Value.DataTableSchema.TableDisplayName; }
		}

		/// <summary>
		/// Gets the current producer key for this producer or <c>null</c> if this producer has not been loaded.
		/// </summary>
		public override string ProducerKey
		{
			// Null only if null is assigned. Both constructors give a key, either passed in or a
			// new Guid string.
			get { return producerKey.Value; }
		}

		/// <summary>
		/// Gets or sets if the data for this producer is cached and linked or embedded.
		/// </summary>
		public override DataCachingBehavior CachingBehavior
		{
			// The setter checks through CanSetCachingBehavior first. For example, asking for
			// Embedded while HasData is false throws InvalidOperationException and leaves the
			// value unchanged.
			get { return cachingBehavior.Value; }
			set
			{
				if (!CanSetCachingBehavior(value))
					throw new InvalidOperationException("Cannot set CachingBehavior if there is no data.");
				cachingBehavior.Value = value;
			}
		}

		/// <summary>
		/// Gets the time stamp for when the data was loaded.
		/// </summary>
		public DateTime DataLoadTimeStamp
		{
			get { return dataLoadTimeStamp.Value; }
		}

		public override bool SavePersistentData
		{
			get { return true; }
		}

		public override bool HasData
		{
			// Asks the DataPool service whether it holds data for this producer.
			get { return Context.GetService<DataPool>().HasData(this); }
		}

		/// <summary>
		/// Gets or sets the ID of this producer's top-level VirtualJoinView.
		///
		/// Note that this property maintains its value through the node's lifetime. It holds the value of the latest
		/// assigned virtual join view ID, even if the document is not saved. This is done to preserve the consumer stamps.
		///
		/// The connector imports are used to identify one unique VirtualJoinViewsId which represents a unique query
		/// This is not guaranteed to be the same value upon reloading the visualization if it was not saved after being changed
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Guid VirtualJoinViewId
		{
			// The setter is called by UpdateConnectionDependent when the connection remaps view
			// ids.
			get { return virtualJoinViewId.Value; }
			set { virtualJoinViewId.Value = value; }
		}

		/// <summary>
		/// Returns the live undoable dictionary, not a snapshot, so callers that change it change
		/// this node.
		/// </summary>
		public UndoableDictionary<Guid, DataExecutionInfo> TransformationNotifications
		{
			get { return transformationNotifications; }
		}

		public ImmutableList<DataTransformation> ImmutableTransformations
		{
			// Wraps the current transformations in an ImmutableList on each call.
			// GenerateDataHistory reads them through this property.
			get { return new ImmutableList<DataTransformation>(transformations); }
		}

		/// <summary>
		/// Lists the settings-level properties only. ProducerKey and the transformations are not in
		/// this trigger.
		/// </summary>
		protected override Trigger SettingsTrigger
		{
			get
			{
				return Trigger.CreatePropertyTrigger(this,
					PrivatePropertyNames.TableSchema,
					PrivatePropertyNames.ReloadDataForEachUser,
					PrivatePropertyNames.VirtualJoinViewId,
					PropertyNames.CachingBehavior,
					PropertyNames.DataLoadTimeStamp);
			}
		}

		private bool HasInvalidVirtualJoinView
		{
			// Guid.Empty means no view is attached. HasEditableSettings then returns false and
			// EditSettings fails validation.
			get { return VirtualJoinViewId.Equals(Guid.Empty); }
		}

		/// <summary>
		/// Keeping the current value is always allowed. Cached and Embedded need data to already
		/// exist, and Linked is always allowed. Any other enum value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public override bool CanSetCachingBehavior(DataCachingBehavior cachingBehavior)
		{
			if (cachingBehavior == CachingBehavior)
				return true;
			switch (cachingBehavior)
			{
				case DataCachingBehavior.Cached:
				case DataCachingBehavior.Embedded:
					return HasData;
				case DataCachingBehavior.Linked:
					return true;
				default:
					throw new ArgumentOutOfRangeException("cachingBehavior", cachingBehavior, null);
			}
		}

		public override bool CanUseLinkedData()
		{
			// Linked data can be used either when the producer is Linked, or when data is already
			// present to fall back on.
			return CachingBehavior == DataCachingBehavior.Linked || HasData;
		}

		public override bool IsRefreshable(bool refreshEmbeddedSources)
		{
			// Embedded data is refreshed only when embedded sources are included. For example,
			// with Embedded and refreshEmbeddedSources false the result is false, while Cached or
			// Linked give true.
			return refreshEmbeddedSources || CachingBehavior != DataCachingBehavior.Embedded;
		}

		public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
		{
			// Returns either this producer alone or an empty array, depending on IsRefreshable.
			if (IsRefreshable(refreshEmbeddedSources))
				return new[] { this };
			return new DataColumnProducer[] { };
		}

		public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
		{
			// Always offers this producer for per-user reload, whatever the current flag value is.
			return new HashSet<DataColumnProducer> { this };
		}

		public override bool CanProducerBeRefreshed(DataColumnProducer producer)
		{
			return true;
		}

		public override IEnumerator<IDataColumn> GetEnumerator()
		{
			// Enumerates the cached column list, which is recomputed when ProducerKey changes.
			return columns.Value.GetEnumerator();
		}

		public ConnectorImportLoadingView CreateLoadingView()
		{
			// Collects the services and the data source node's display name from this node's
			// context. The static overload checks that it runs on the application thread.
			return CreateLoadingView(Context.GetService<DataManager>(), DataConnectionReference, VirtualJoinViewId, (DataTableSchema)TableSchema,
				PromptCollectionId, Context.GetService<CxxSession>(), Context.GetService<GlobalMethodRegistry>(),
				DataConnectionReference.GetDataSourceNode(VirtualJoinViewId, false).DisplayName);
		}

		/// <summary>
		/// Clones the incoming list before anything else. Notifications are copied while the old
		/// list is still stored, because CopyTransformationNotifications needs both the old and the
		/// new transformations.
		/// </summary>
		public void ReplaceTransformations(IEnumerable<DataTransformation> transformations, bool copyNotifications)
		{
			List<DataTransformation> newTransformations = transformations.Select(t => t.Clone()).ToList();
			if (copyNotifications)
				ProducerReadyResult.CopyTransformationNotifications(transformationNotifications, this.transformations, newTransformations);
			this.transformations.ReplaceAll(newTransformations);

			// New clones have their type ids resolved right away, instead of waiting for the next
			// transaction to complete.
			ResolveTypeId();
		}

		/// <summary>
		///  Transfers the result from an async producer ! NOTE ! This method must be called by the application thread
		/// </summary>
		public void SetNewData(ProducerReadyResult result)
		{
			// Everything runs in one internal transaction. The transformations are replaced before
			// the new key is set, and the key comes from adding the result's cloned view to the
			// DataPool, which is what makes the pool reference point at the new data.
			InternalTransaction(() =>
			{
				transformations.ReplaceAll(result.GetClonedTransformations());
				producerKey.Value = result.AddClonedViewToDataPool();
				// The time stamp is set when the result is applied, not when the load ran.
				dataLoadTimeStamp.Value = DateTime.Now;
				ProducerReadyResult.UpdateTransformationNotifications(transformationNotifications, result.TransformationExecutionInfo, transformations);
				ResolveTypeId();
				ReportIssuesForAttachedProducer(result.NotificationServiceInformation);
				// With false, LoadData only confirms that a pool reference exists for the new key,
				// and throws if it does not.
				LoadData(willPotentiallyLoadData: false);
			});

		}

		public void SetProducerKey(string producerKey)
		{
			// Sets the key directly, outside any transaction opened here. The runtime properties
			// that depend on the key follow it.
			this.producerKey.Value = producerKey;
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Makes type id resolution run each time a transaction on this node completes.
			AddTransactionCompletingCallback(ResolveTypeId);
		}

		/// <summary>
		/// Try to resolve type id for any pending transformations.
		/// </summary>
		private void ResolveTypeId()
		{
			// If no transformation registry service exists, nothing is resolved and no error is
			// raised.
			GlobalDataTransformationRegistry transformationRegistry = Context.GetService<GlobalDataTransformationRegistry>();
			if (transformationRegistry != null)
			{
				foreach (DataTransformation transformation in transformations)
					transformation.ResolveTypeId(transformationRegistry);
			}
		}

		public static ConnectorImportLoadingView CreateLoadingView(DataManager dataManager,
			ManagedDataConnection dataConnection, Guid virtualJoinViewId, DataTableSchema tableSchema,
			Guid promptCollectionId, CxxSession session, GlobalMethodRegistry globalMethodRegistry, string displayName)
		{
			// Throws unless called on the application thread, because the settings are read from
			// that thread's ApplicationThreadSettings.
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();

			ApplicationThreadSettings settings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;

			// The view is created with automatic start and registered with the pending view
			// requests tracker service from the data manager's context.
			return ConnectorImportLoadingView.CreateWithAutomaticStart(dataConnection, virtualJoinViewId, tableSchema, promptCollectionId,
				session, dataManager.Context.GetService<IPendingViewRequestsTrackerService>(), globalMethodRegistry, displayName, settings);
		}

		public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
		{
			// Frozen children add nothing. A top embedded producer delegates to
			// AddEmbeddedSourceDataIfTopProducer.
			if (isFrozenChild)
				return;

			if (topEmbedded)
				AddEmbeddedSourceDataIfTopProducer(container);
			else if (CachingBehavior != DataCachingBehavior.Linked)
			{
				if (!HasData) throw ExceptionHelper.InvalidOperation("Trying to save non-existing embedded data for producer of type ConnectorImportColumnProducer");
				container.AddEmbeddedSourceData(this);
			}
		}

		public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
		{
			// A synchronous refresh keeps the existing data on error, whatever the caching
			// behavior is.
			return TryLoadData(loadSettings, true);
		}

		public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync,
			Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
		{
			// This is an iterator, so none of it runs until the caller enumerates it. A producer
			// that cannot be refreshed calls the continuation with no exception and changed false.
			if (!IsRefreshable(refreshEmbeddedSources))
			{
				foreach (PromptRequest promptRequest in continuation(null, false, primaryKeyTable))
					yield return promptRequest;
			}
			else
			{
				// Data loads only when isLeafAffected accepts this producer. Existing data is kept
				// on error only when CachingBehavior is Cached.
				bool changed = isLeafAffected(this);
				Exception exception = null;
				if (changed)
					foreach (PromptRequest promptRequest in TryLoadData(loadSettings, CachingBehavior == DataCachingBehavior.Cached).EnumerateWithExceptionHandling((Exception e) => { exception = e; }))
						yield return promptRequest;
				foreach (PromptRequest promptRequest in continuation(exception, changed, primaryKeyTable))
					yield return promptRequest;
			}
		}

		public override bool TryGetColumn(string name, out IDataColumn column)
		{
			// Looks the name up in the map built from the column list. For example, if no column
			// has that name it returns false.
			return nameToColumnMap.Value.TryGetValue(name, out column);
		}

		public override HashSet<DataColumnProducer> GetAllFrozenChildren()
		{
			// Always an empty set, since a leaf producer has no frozen children.
			return new HashSet<DataColumnProducer>();
		}

		public override bool HasEditableSettings(bool topEmbedded)
		{
			// Each check returns false as soon as it fails. In order they are: top embedded, the
			// table producer refusing refresh, no on-demand support, no valid view, a linked
			// connection while offline, and an unlicensed on-demand feature.
			if (topEmbedded)
				return false;

			if (!Context.GetAncestor<DataTable>().Producer.CanProducerBeRefreshed(this))
				return false;

			if (!DataConnectionReference.ConsolidatedCapabilities.SupportsOnDemand)
				return false;

			if (HasInvalidVirtualJoinView)
				return false;

			if (DataConnectionReference.IsLinked && !Context.GetService<ConnectivityService>().IsOnline)
				return false;

			if (!Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.LoadDataOnDemand))
				return false;

			return true;
		}

		public override bool EditSettings(bool topEmbedded)
		{
			// The validation checks HasInvalidVirtualJoinView, which HasEditableSettings also
			// rejects.
			Robustness.Validate(!HasInvalidVirtualJoinView, "Should not be able to edit settings for broken column producer.");

			PromptService promptService = Context.GetService<PromptService>();
			// Returns false right away when prompting is not allowed, without building the prompt
			// model.
			if (promptService.PromptMode == PromptMode.NotAllowed)
				return false;

			DataManager dataManager = Context.GetService<DataManager>();

			EditDataOnDemandPromptModel promptModel = EditDataOnDemandPromptModel.CreateFromConnectorImportColumnProducer(this, dataManager);

			// Commit is reached only when the prompt returns Ok. On any other result the method
			// returns false before calling Commit.
			using (AggregatedTransactionHandle handle = Transactions.BeginAggregatedTransaction())
			{
				promptModel.Execute = () =>
				{
					// Choosing to load all data at once leaves this import unchanged. Otherwise
					// the table is switched to an on-demand source.
					if (promptModel.LoadAllDataAtOnce) return;

					var resultTable = Context.GetAncestor<DataTable>();

					var dataOnDemand = dataManager.DataOnDemand.AddConnectorImportVirtualJoinView(
						promptModel.Metadata, DataConnectionReference, VirtualJoinViewId, promptModel.Settings,
						promptModel.AllowCaching);
					// Copies the prompting information from this producer to the new on-demand
					// implementation before its prompt requests are gathered.
					DataConnectionReference.CopyPromptingInformation(this, dataOnDemand.Implementation, true);
					DataTable dataTableReference = promptModel.DataTableReference;
					var loadSettings = new DataLoadSettings(
						true, true, dataTableReference, true, dataTableReference.Producer.GetConnectionsWithCachedDataForAllProducers());
					foreach (PromptRequest promptRequest in dataOnDemand.Implementation.GetAllDataConnectionPromptRequests(dataTableReference.Name,
						dataTableReference.Id, loadSettings))
					{
						// Each request is prompted and validated in turn, and the first one that
						// fails validation throws out of Execute.
						promptRequest.PromptResult = promptService.Prompt(promptRequest.PromptModel);
						promptRequest.ValidateAndThrowExceptionIfNecessary();
					}

					InternalTransaction(() =>
					{
						// In the freshly generated source view, the operation tied to this
						// producer is swapped for the on-demand operation, using the refresh mode
						// chosen in the prompt.
						var sourceView = resultTable.GenerateSourceView();
						DataOperation previousImportOperation = sourceView.Internals.GetOperation(this);
						sourceView.Internals.ReplaceSourceOperation(previousImportOperation, dataOnDemand, promptModel.RefreshMode);
					});
				};
				if (promptService.Prompt(promptModel) != PromptResult.Ok)
					return false;
				handle.Commit();
			}
			return true;
		}

		public override IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests(string tableName, Guid? tableId, DataLoadSettings loadSettings)
		{
			// Builds the requests from the shared prompt collection, the table schema and the
			// named parameter values of this producer's view.
			return DataConnectionReference.GetAllPromptRequests(loadSettings, PromptCollectionId, tableName, TableSchema, null,
				DataConnectionReference.GetConnectionNamedParameterValues(VirtualJoinViewId), tableId);
		}

		internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		internal override void Accept(IDataColumnProducerVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal override HashSet<string> RemoveErroneusExternalIdsPre50()
		{
			// Always returns an empty set.
			return new HashSet<string>();
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			// Returns the connection's data source node for the current view id.
			return DataConnectionReference.GetDataSourceNode(VirtualJoinViewId, false);
		}

		internal override void AssignEmptyData()
		{
			DataPool dataPool = Context.GetService<DataPool>();

			// The key changes first so that the pool reference is recomputed for the same key the
			// empty data is pushed under.
			producerKey.Value = Guid.NewGuid().ToString();
			dataPool.PushData(ProducerKey, GetProducerContext(), GenerateEmptyData());
		}

		internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings)
		{
			// An embedded producer does not reload. It only checks that the pool reference exists.
			if (CachingBehavior == DataCachingBehavior.Embedded)
				LoadData(willPotentiallyLoadData: false); //We do not try to load embedded data. Just load the embedded CXX data.
			else
			{
				// A Cached producer keeps its old data if the load fails.
				foreach (PromptRequest promptRequest in TryLoadData(loadSettings, CachingBehavior == DataCachingBehavior.Cached))
					yield return promptRequest;
				Exception exception;
				// A warning is added only when this load kept old data and the connection was not
				// one of the skipped ones.
				if (!loadSettings.SkippedDataConnections.Contains(DataConnectionReference.Id) && loadSettings.ProducersWithOldData.TryGetValue(this, out exception))
					Context.GetService<NotificationService>().AddNotification(NotificationType.Warning, Properties.Resources.LoadingData, Resources.LoadingData_ErrorLoadingDataUsingCachedData, exception.ToString());
			}
		}

		internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
		{
			GlobalDataAdapterRegistry registry = Context.GetService<GlobalDataAdapterRegistry>();
			DataHistoryBuilder builder = DataConnectionReference.GenerateDataHistory(
				VirtualJoinViewId, registry, Resources.ImportedConnectorHistory_MenuPath, PromptCollectionId);
			builder.AddTransformations(ImmutableTransformations, TransformationNotifications);

			// A time stamp of zero ticks is shown as unknown. Any other value is formatted with
			// the "g" pattern in the current culture.
			string dataLoadTimeStamp = DataLoadTimeStamp.Ticks > 0 ? DataLoadTimeStamp.ToString("g", Localization.CurrentCulture) : Resources.DataLoadTimestamp_Unknown;
			builder.AddDetail(Resources.DataHistory_DataLoadedAt, dataLoadTimeStamp);
			// Adds the reload-for-each-user entry after the load time detail.
			GenerateReloadForEachUserEntry(builder);

			return builder;
		}

		internal override CxxViewResult GetViewResult()
		{
			// Casts the pool's ProducerResult to the CxxViewResult that the load produced.
			return (CxxViewResult)poolReference.Value.ProducerResult;
		}

		internal override ProducerResult GetColumnsAndProperties()
		{
			// A configured limit of zero is turned into int.MaxValue. CreateView reads that as no
			// limit and adds no row count to the query.
			int rowLimit = Context.GetService<DataImportSettings>().ConnectorImportRowLimit;
			// If ConnectorImportRowLimit == 0, there is no row limit.
			if (rowLimit == 0) rowLimit = int.MaxValue;
			CxxSession session = Context.GetService<CxxSession>();
			GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
			DataManager dataManager = Context.GetService<DataManager>();
			DataPropertyRegistry dataPropertyRegistry = dataManager.Properties;

			PartialDataLoadReport loadReport = new PartialDataLoadReport();
			CxxViewResult viewResult = CreateView(DataConnectionReference, VirtualJoinViewId, (DataTableSchema)TableSchema, PromptCollectionId,
				session, this, globalMethodRegistry, rowLimit, null, loadReport);
			// Only the Error and Warning categories become notifications, each with its own title.
			// Other categories are left out.
			if (loadReport.Items.Count > 0)
			{
				NotificationService notificationService = Context.GetService<NotificationService>();
				foreach (DataLoadReport.Item issue in loadReport.Items)
				{
					if (issue.Category == "Error")
						notificationService.AddErrorNotification(Resources.ConnectorImport_ImportNotAllowedTitle, issue.Message, null);
					else if (issue.Category == "Warning")
						notificationService.AddWarningNotification(Resources.ConnectorImportRowsLimitedTitle, issue.Message, null);
				}
			}

			// Without transformations, the view is returned as it is and no reader is created.
			if (transformations.Count == 0)
				return viewResult;

			CxxViewResult cxxResult;
			// Owns every reader and connection made for the chain. All of them are disposed when
			// the block ends, which is after the final columns have been built.
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				// The first reader owns viewResult, so disposing the collection also releases that
				// view.
				DataRowReader reader = CxxViewReader.CreateOwningReader(viewResult, null);
				toDispose.Add(reader);

				try
				{
					ImportContext importContext = new ImportContext(dataManager);
					foreach (DataTransformation transformation in transformations)
					{
						// Copied into a local that the subtask lambda captures.
						var transformation1 = transformation;
						ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Internal.Utilities.Localization.Format(Resources.ProgressForTheTransformation, transformation1.Name), () =>
						{
							DataTransformationConnection connection = transformation1.Connect(importContext, reader);
							toDispose.Add(connection);
							// Each transformation's output becomes the next one's input. For
							// example, with two transformations the chain is view reader, then
							// T1's reader, then T2's reader, and the final reader is the last one.
							reader = connection.ExecuteTransformation();
							toDispose.Add(reader);
						});
					}
				}
				catch (CanceledException)
				{
					throw;
				}
				catch (DataException)
				{
					throw;
				}
				catch (Exception exception)
				{
					throw new ImportException("Failed to execute transformations", exception);
				}

				// Reset is disabled on the final reader before the columns are built from it. Its
				// result properties are cloned so that registration works on a copy.
				reader.DisableReset();
				ResultProperties resultProperties = reader.ResultProperties.Clone();
				dataPropertyRegistry.ConvertValuesAndRegisterResultPropertiesIfNecessary(resultProperties, true, false, null);
				cxxResult = ColumnFactory.CreateColumns(reader, null, dataPropertyRegistry.GetStandardProperties(), dataPropertyRegistry, globalMethodRegistry,
					session, false, new PartialDataLoadReport(), resultProperties, null, false);

				// If reporting the transformation issues throws, the new result is disposed. The
				// caller receives cxxResult only when reporting succeeds.
				try
				{
					ReportIssuesForAttachedProducer(transformations.Select(t => DataExecutionInfo.Create(t.LoadReport)));
					return cxxResult;
				}
				catch
				{
					cxxResult.Dispose();
					throw;
				}
			}
		}

		public static List<DataColumnProperties> GetSchemaDataColumnProperties(DataTableSchema schema)
		{
			// One generator is shared across all columns. The list stays index-aligned with
			// schema.Columns, which CreateView depends on.
			UniqueNameGenerator uniqueNameGenerator = new UniqueNameGenerator();
			List<DataColumnProperties> columnProperties = new List<DataColumnProperties>();
			foreach (DataColumnSchema column in (IEnumerable<DataColumnSchema>)schema.Columns)
				columnProperties.Add(DataColumnProperties.Create(column, uniqueNameGenerator, false));
			return columnProperties;
		}

		/// <summary>
		/// Helper function for reporting the columns with zero rows to registered PendingSourceView requests, and returning
		/// a callback that will report the remaining columns in the table when the data load operation that calls the callback
		/// is finished (reporting some rows and the full table). If there is no PendingViewRequestsManager, or
		/// no valid PendingSourceViewHandles in the manager, does nothing and returns null.
		/// </summary>
		internal static PartialTableCallback RunZeroRowsViewRequestsAndGetPartialTableCallback(PendingViewRequestsManager pendingViewRequestsManager, CxxSession session,
			ManagedDataConnection connection, DataTableSchema schema,
			ImmutableList<string> names, ImmutableList<ImmutableDataColumnProperties> columnProperties, ImmutableList<ColumnOrigin> columnOrigins,
			ResultProperties resultProperties)
		{
			// Without a manager there is nothing to report, and the returned callback is null.
			if (pendingViewRequestsManager == null)
				return null;
			// Runs the requests at zero rows, with a factory that builds an empty table holding
			// the given names, properties and origins.
			pendingViewRequestsManager.RunPotentialViewRequests(0, delegate
			{
				CxxCreateViewResult createTableResult = CxxCreateViewResult.CreateEmptyTable(session, names, columnProperties, columnOrigins);
				return new CxxTable(createTableResult.ViewId, createTableResult.ColumnIds);
			}, columnProperties, columnOrigins, resultProperties);
			// The returned callback later passes the number of rows read and the builder's table
			// to the same requests.
			return delegate(ulong rowsRead, CxxTableBuilder tableBuilder)
			{
				pendingViewRequestsManager.RunPotentialViewRequests(rowsRead, tableBuilder.BuildTableAndContinueWriting, columnProperties, columnOrigins, resultProperties);
			};
		}

		internal static CxxViewResult CreateView(ManagedDataConnection dataConnection, Guid virtualJoinViewId, DataTableSchema schema,
			Guid promptCollectionId, CxxSession session, IServiceProvider serviceProvider, GlobalMethodRegistry globalMethodRegistry, int rowLimit,
			PendingViewRequestsManager pendingViewRequestsManager, PartialDataLoadReport loadReport)
		{
			// The counter is incremented on every call, including the paths that return an empty
			// result.
			CorePerformanceCounters.Data.IncrementConnectorImportExecutionCount();

			List<SqlColumnReference> selectItems = new List<SqlColumnReference>();
			ResultProperties resultProperties = ResultProperties.Create(schema);

			// A schema with no columns sends no query. It returns an empty result named after the
			// schema's display name.
			if (schema.Columns.Count == 0)
			{
				resultProperties.SetProperty("Name", schema.DisplayName);
				CxxViewResult emptyResult = CxxViewResult.CreateEmpty(session, globalMethodRegistry, resultProperties);
				PerformReportForTestingPurposes(pendingViewRequestsManager, session, loadReport, emptyResult);
				return emptyResult;
			}

			var columnPropertiesCollection = new ImmutableListBuilder<ImmutableDataColumnProperties>();
			var dataColumnNames = new ImmutableListBuilder<string>();
			var schemaColumnDataProperties = GetSchemaDataColumnProperties(schema);
			// Builds three parallel lists: the column properties, their names, and select items
			// that alias each qualified column to that name.
			for (int i = 0; i < schema.Columns.Count; ++i)
			{
				DataColumnSchema columnSchema = schema.Columns[i];
				var immutableProps = new ImmutableDataColumnProperties(schemaColumnDataProperties[i]);
				columnPropertiesCollection.Add(immutableProps);
				dataColumnNames.Add(immutableProps.Name);
				selectItems.Add(SqlQueryFactory.CreateAliasColumnReference(SqlQueryFactory.CreateQualifiedColumnName(schema.Name, columnSchema.Name, columnSchema.ValueType), immutableProps.Name));
			}

			// Asks for one row more than the limit so that going over it can be detected. For
			// example, a limit of 1000 requests 1001 rows. int.MaxValue means no row count, which
			// also keeps the +1 from overflowing.
			int? rowCount = rowLimit >= int.MaxValue ? (int?)null : rowLimit + 1;
			SqlSelectClause selectClause = SqlQueryFactory.CreateSelectClause(selectItems, false, rowCount);
			SqlFromClause fromClause = SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(schema.Name), schema.Name));

			VirtualJoinView virtualJoinView;
			// A schema with columns but no matching view is an error instead of an empty result.
			if (!dataConnection.TryGetVirtualJoinView(virtualJoinViewId, out virtualJoinView))
				throw new InvalidOperationException("There was no VirtualJoinView for this producer. Though it wasn't an emptyschema" +
					" The VirtualJoinViewId was: " + virtualJoinViewId);
			// When the view does not allow Import, an error is put in the load report and an empty
			// result is returned. GetColumnsAndProperties turns that error into a notification.
			if (!virtualJoinView.AllowedImportModes.HasFlag(AllowedImportModes.Import))
			{
				loadReport.AddError(Localization.Format(Resources.ConnectorImport_ImportNotAllowedSummary, virtualJoinView.Name));
				CxxViewResult nonAllowedImportModeEmptyResult = CxxViewResult.CreateEmpty(session, globalMethodRegistry, resultProperties);
				PerformReportForTestingPurposes(pendingViewRequestsManager, session, loadReport, nonAllowedImportModeEmptyResult);
				return nonAllowedImportModeEmptyResult;
			}

			SqlWhereClause staticFilterWhereClause = null;
			// A where clause is added only for a static filter that has nodes and produces a
			// non-null expression.
			if (virtualJoinView.StaticFilter != null && virtualJoinView.StaticFilter.Nodes.Count > 0)
			{
				//JDBC does not need values since there are no input parameters. However ODBC driver does, and will throw if the expression is empty (and empty value is not allowed)
				var wheremaker = new WhereExpressionFactory(schema, fillEmptyWithNull: true);
				SqlExpression whereExpression = virtualJoinView.StaticFilter.CreateWhereExpression(wheremaker);
				if (whereExpression != null)
					staticFilterWhereClause = SqlQueryFactory.CreateWhereClause(whereExpression);
			}

			// The prompt parameters are appended first, then the view's named parameter defaults.
			SqlQuery query = SqlQueryFactory.CreateQuery(selectClause, fromClause, staticFilterWhereClause, null, null, null, null);
			query = dataConnection.AppendPromptParameters(query, schema, promptCollectionId, null);
			query = virtualJoinView.AppendNamedParametersDefaultValues(query);

			var columnNames = dataColumnNames.Build();
			var columnProperties = columnPropertiesCollection.Build();
			GlobalDataAdapterRegistry dataAdapterRegistry = dataConnection.Context.GetService<GlobalDataAdapterRegistry>();
			ManagedDataConnectionLink connectionLink = dataConnection.ManagedDataConnectionLink;
			DataSchema extendedDataSchema = connectionLink.ExtendedDataSchema;
			DataAdapterExecutionContext dataAdapterExecutionContext = new DataAdapterExecutionContext(serviceProvider);

			var columnOrigins = ColumnOrigin.Create(dataAdapterRegistry, dataAdapterExecutionContext,
				connectionLink.ManagedDataSource.DataSourceLink, extendedDataSchema, schema);
			// This can be null when there is no pending view requests manager. The query still
			// runs either way.
			PartialTableCallback reportColumnsAndGetCallback = RunZeroRowsViewRequestsAndGetPartialTableCallback(pendingViewRequestsManager,
				session, dataConnection, schema, columnNames, columnProperties, columnOrigins, resultProperties);

			var documentPath = DataManager.GetDocumentPath(dataConnection);
			var logContext = LogHelper.CreateQueryLogContextFromVisualization("ConnectorImport", documentPath, string.Empty);

			DataAdapterMethodResult<DataAdapterQueryResultContent> loadResult = dataConnection.ExecuteMashupQuery(query,
				schema, dataAdapterExecutionContext, logContext, reportColumnsAndGetCallback);
			// A failed load throws an ImportException carrying the detailed error, with the short
			// message set as the user message.
			if (!loadResult.Successful) //In the case of cancel we should have thrown an exception.
				throw ExceptionHelper.SetUserMessage(new ImportException(loadResult.Error.GetDetailedError()),
					loadResult.Error.GetShortDisplayMessage());

			var cxxStoreResultMetadata = loadResult.Content.Metadata;
			var resultDataColumnIds = new ImmutableListBuilder<CxxColumnId>();
			// Takes one column id per metadata column, by index from the result data.
			for (ulong i = 0; i < (ulong)cxxStoreResultMetadata.Columns.Count; ++i)
			{
				resultDataColumnIds.Add(loadResult.Content.Data[i]);
			}

			// The view gets a new Guid string as its name and pairs the data's table id with the
			// names, properties and origins built above.
			var viewResult = new CxxViewResult(
				new CxxCreateViewResult(Guid.NewGuid().ToString(), loadResult.Content.Data.Id,
					columnNames, resultDataColumnIds.Build(), columnProperties, columnOrigins, CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None),
				resultProperties, session, globalMethodRegistry);

			// The first column's row count shows whether the query went past the limit. If it did,
			// the view is rebuilt from a reader that keeps only the first rowLimit rows, and a
			// warning is added.
			if (rowLimit > 0 && viewResult.Columns[0].RowCount > rowLimit)
			{
				using (var limitedReader = new FirstNRowsReader(CxxViewReader.CreateOwningReader(viewResult, null), rowLimit, true))
				{
					viewResult = new CxxViewResult(CxxCreateViewResult.Create(limitedReader, session, viewResult.View.ViewName, ulong.MaxValue, false),
						resultProperties, session, globalMethodRegistry);
				}
				loadReport.AddWarning(Localization.Format(Resources.ConnectorImportRowsLimitedSummary, rowLimit, virtualJoinView.Name));
			}

			PerformReportForTestingPurposes(pendingViewRequestsManager, session, loadReport, viewResult);
			return viewResult;
		}

		/// <summary>
		/// Report the positive result of a ConnectorImportColumnProducer load to any pending view request in the provided
		/// PendingViewRequestsManager.
		/// </summary>
		private static void PerformReportForTestingPurposes(PendingViewRequestsManager pendingViewRequestsManager, CxxSession session,
			PartialDataLoadReport loadReport, CxxViewResult fullView)
		{
			// Does nothing without a manager. ulong.MaxValue is passed as the rows read, and the
			// factory clones the full view's table.
			pendingViewRequestsManager?.RunPotentialViewRequests(ulong.MaxValue, () =>
			{
				var tmpTable = new CxxTable(fullView.TableId, fullView.Columns.Select(c => c.Id));
				return session.ColumnManager.CloneTable(tmpTable);
			}, fullView, loadReport);
		}

		internal override void HandleColumnRemoval(IEnumerable<DataColumnSignature> removedColumns)
		{
		}

		internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
		{
			// Always false, since a leaf producer has no children to replace.
			return false;
		}

		public override bool TryGetAddRowsOriginColumn(out string columnName)
		{
			// Never has an origin column for added rows.
			columnName = null;
			return false;
		}

		internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate,
			HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			// Reacts only to its own connection. It applies any remapped view id, rebuilds the
			// schema for the current id, prunes unused prompt values and marks itself affected.
			if (DataConnectionReference == dataConnection)
			{
				Guid updatedViewId;
				if (virtualJoinViewsIdsToUpdate.TryGetValue(VirtualJoinViewId, out updatedViewId))
					VirtualJoinViewId = updatedViewId;
				TableSchema = DataConnectionReference.CreateDataTableSchema(VirtualJoinViewId);
				DataConnectionReference.RemoveUnusedPromptValues(PromptCollectionId, TableSchema);
				affectedLeafProducers.Add(this);
			}
		}

		internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
		{
			// Compares only this producer's own view id.
			return virtualJoinViewsIds.Contains(VirtualJoinViewId);
		}

		internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
		{
			// Compared by reference, like in UpdateConnectionDependent.
			return DataConnectionReference == dataConnection;
		}

		protected override void OnConfigure()
		{
			base.OnConfigure();
			// Type ids are resolved before loading. LoadData rebuilds the notifications only when
			// none were restored, so saved notifications are kept.
			ResolveTypeId();
			var refreshTransformationNotificationsFromTheLoadOperation = transformationNotifications.Count == 0;
			// We only want to keep the original transformation notifications, not overwrite them.
			LoadData(refreshTransformationNotificationsFromTheLoadOperation);
			// Set after LoadData, so a configured producer always carries a non-zero time stamp.
			dataLoadTimeStamp.Value = DateTime.Now;
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, dataConnectionReference);
			SerializeProperty(info, context, producerKey);
			SerializeProperty(info, context, tableSchema);
			SerializeProperty(info, context, virtualJoinViewId);
			SerializeProperty(info, context, reloadDataForEachUser);
			SerializeProperty(info, context, cachingBehavior);
			SerializeProperty(info, context, dataLoadTimeStamp);
			// The transformation collections are written only when saving at version 44.0 or
			// later, matching the check in the persistence constructor.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(44, 0))
			{
				SerializeProperty(info, context, transformations);
				SerializeProperty(info, context, transformationNotifications);
			}
		}

		private TransactionHandle BeginTryLoadData(DataLoadSettings loadSettings, ref bool tryLoad)
		{
			// Loading with existing data as a fallback needs all three: the caller's wish,
			// CanTryLoad and data already present.
			tryLoad = tryLoad && loadSettings.CanTryLoad && HasData;
			if (!tryLoad)
			{
				string overridenKey;
				// Without a fallback, the key is taken from the override for this node id if there
				// is one, or else a new Guid string. The returned handle is a dummy.
				if (loadSettings.ProducerDocumentNodeIdToProducerKeyOverride.TryGetValue(DocumentNodeId.ToString(), out overridenKey))
					producerKey.Value = overridenKey;
				else
					producerKey.Value = Guid.NewGuid().ToString();
				return TransactionHandle.CreateDummyHandle();
			}
			// With a fallback, a real internal transaction is opened and the new key is set inside
			// it.
			TransactionHandle handle = BeginInternalTransaction(true, false);
			producerKey.Value = Guid.NewGuid().ToString(); //Need to load in same transaction else we might create a chain of producers and we don't want that
			return handle;
		}

		private IEnumerable<PromptRequest> TryLoadData(DataLoadSettings loadSettings, bool keepExistingDataOnError)
		{
			DataTable table = Context.GetAncestor<DataTable>();
			// The ref argument changes keepExistingDataOnError for the rest of this method. The
			// prompt requests are yielded before any data is touched.
			using (TransactionHandle handle = BeginTryLoadData(loadSettings, ref keepExistingDataOnError))
			{
				foreach (PromptRequest promptRequest in GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings))
					yield return promptRequest;

				// A skipped connection stops the load and is recorded as old data. The table is
				// marked broken only when there is no existing data to keep.
				if (keepExistingDataOnError || loadSettings.HasTopLevelData)
				{
					if (loadSettings.SkippedDataConnections.Contains(DataConnectionReference.Id))
					{
						if (!keepExistingDataOnError)
							loadSettings.BrokenTables.Add(table);
						loadSettings.ProducersWithOldData.Add(this, new KeepExistingDataException());
						yield break;
					}
				}

				try
				{
					// An ImportException is swallowed only when existing data is kept. Otherwise
					// it propagates.
					LoadData(willPotentiallyLoadData: true);
				}
				catch (ImportException exception)
				when (keepExistingDataOnError)
				{
					loadSettings.ProducersWithOldData.Add(this, exception);
					yield break;
				}
				// On success the time stamp is updated, the producer is listed as having new data,
				// and the transaction is flagged for commit.
				dataLoadTimeStamp.Value = DateTime.Now;
				loadSettings.ProducersWithNewData.Add(this);
				handle.FlagForCommit();
				// The document is marked dirty only on the fallback path.
				if (keepExistingDataOnError)
					loadSettings.DocumentManager.SetDirty();
			}
		}

		/// <summary>
		/// This method should only be called from inside a transaction OR before an undo link is created (i.e. before it's exposed and can be undone).
		/// </summary>
		internal void LoadData(bool willPotentiallyLoadData)
		{
			//clone here and not earlier so as not to destroy the transformations in case of import error
			if (willPotentiallyLoadData)
				transformations.ReplaceAll(transformations.Select(t => t.Clone()));

			// Reads the pool reference for the current key. Without one the load cannot go on, so
			// null throws.
			DataPoolReference savedData = poolReference.Value;
			if (savedData == null)
				throw new InvalidOperationException("The data reference should not be null.");
			if (willPotentiallyLoadData)
			{
				// The notifications are rebuilt from each transformation's LoadReport and keyed by
				// its Id, which replaces any earlier entries.
				Dictionary<Guid, DataExecutionInfo> executionInfo = new Dictionary<Guid, DataExecutionInfo>();
				foreach (DataTransformation transformation in transformations)
					executionInfo[transformation.Id] = DataExecutionInfo.Create(transformation.LoadReport);
				transformationNotifications.ReplaceAll(executionInfo);
				DataPropertyRegistry registry = Context.GetAncestor<DataManager>().Properties;

				// Registers each result column's properties with the registry, then converts and
				// registers the result-level properties.
				CxxViewResult queryResult = (CxxViewResult)savedData.ProducerResult;
				foreach (CxxDataColumn column in queryResult.Columns)
				{
					WrappedPropertyContainer container = new WrappedPropertyContainer(column.Properties);
					registry.AssignPropertiesFromDataRowReader(true, container, registry.GetStandardProperties(), null);
				}
				registry.ConvertValuesAndRegisterResultPropertiesIfNecessary(queryResult.ResultProperties, false, true, null);
			}
		}
	}
}
