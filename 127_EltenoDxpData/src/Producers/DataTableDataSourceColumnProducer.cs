using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Producers
{
	/// <summary> 
	/// Implements a data column producer that contributes data to a <see cref="DataTable"/> from a <see cref="DataSource"/>.
	/// A copy can be made using the <see cref="DataFlow"/>.
	/// Used when the data source is a <see cref="DataTableDataSource"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(23, 0)]
	sealed class DataTableDataSourceColumnProducer : SourceColumnProducer
	{
		#region Nested classes

		#region Property Name struct

		/// <summary>
		/// Contains the name of the properties for the <see cref="DataTableDataSourceColumnProducer"/> class.
		/// </summary>
		public abstract class PropertyNames : SourceColumnProducer.PropertyNames
		{
			/// <summary>
			/// Placeholder for property name access.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		#endregion

		#region PrivatePropertyNames struct

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }
			public static readonly PropertyName SourceTable = CreatePropertyName("SourceTable");
		}

		#endregion

		#endregion

		#region PropertyDefinition accessors - used in serialization

		readonly UndoableCrossReferenceProperty<DataTable> sourceTable;

		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DataTableDataSourceColumnProducer"/> class.
		/// </summary>
		/// <param name="dataFlow">Data flow object of the producer.</param>
		public DataTableDataSourceColumnProducer(DataFlow dataFlow)
			: this(dataFlow, null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataTableDataSourceColumnProducer"/> class.
		/// </summary>
		/// <param name="dataFlow">Data flow object of the producer.</param>
		/// <param name="initialProducerKey">Initial producer key.</param>
		/// <param name="initialTransformationNotifications">List of transformation notifications.</param>
		public DataTableDataSourceColumnProducer(DataFlow dataFlow, string initialProducerKey, List<DataExecutionInfo> initialTransformationNotifications)
			: base(dataFlow, initialProducerKey, initialTransformationNotifications)
		{
			this.CreateProperty(PrivatePropertyNames.SourceTable, out this.sourceTable, null);
		}
		#endregion

		#region Serialization constructor

		/// <summary>
		/// Constructor required for de-serialization.
		/// </summary>
		private DataTableDataSourceColumnProducer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeProperty(info, context, PrivatePropertyNames.SourceTable, out this.sourceTable);
			// The tag is read back in ResolveCompatibility once all tables are available to look
			// up by id.
			if (this.GetPersistedVersion(info, context, typeof(DataTableDataSourceColumnProducer)).IsLessThan(23, 0))
			{
				// Documents older than 23.0 get a compatibility tag, which is resolved in ResolveCompatibility.
				this.AddCompatibilityItem(context, "Version", "Pre23.0");
			}
		}
		#endregion

		#region Public

		#region Properties - read only

		/// <summary>
		/// Gets the type of data pool reference.
		/// </summary>
		public override DataPoolReferenceType DataPoolReferenceType
		{
			get { return DataPoolReferenceType.DataTableDataSource; }
		}

		/// <summary>
		/// Returns the referenced table.
		/// </summary>
		internal DataTable SourceTable
		{
			get { return this.sourceTable.Value; }
			set { this.sourceTable.Value = value; }
		}

		internal DataTableDataSource DataSource
		{
			// The cast assumes the data flow's source is a DataTableDataSource. Any other source
			// makes this throw InvalidCastException.
			get { return (DataTableDataSource)this.DataFlow.DataSource; }
		}

		private DataTable OwningTable
		{
			get { return this.Context.GetAncestor<DataTable>(); }
		}

		/// <summary>
		/// Gets the information whether this data column producer has data readily available when the method <see cref="DataColumnProducer.GetData"/> is called.
		/// Normally, this value is <c>false</c> for calculated columns that need to be completely recalculated when getting the actual data,
		/// and <c>true</c> for external sources.
		/// </summary>
		public override bool LoadsDataOnDemand
		{
			get 
			{
				DataTable sourceTable = this.SourceTable;
				// Data is loaded on demand only while the link is live: a source table exists,
				// this producer is not embedded, the flow is linkable, and the source itself loads
				// on demand.
				return sourceTable != null &&
					// Embedded tables will never be refreshed. If this producer is embedded, but it refers to another table that is not embedded, don't refresh that table.
					CachingBehavior != DataCachingBehavior.Embedded &&
					DataFlow.IsLinkable &&
					sourceTable.AnyProducerLoadsDataOnDemand;
			}
		}
		#endregion

		/// <summary>
		/// Determines whether it is possible to assign the provided caching behavior to this data column producer.
		/// </summary>
		/// <param name="cachingBehavior">The caching behavior of interest.</param>
		/// <returns>
		/// <c>true</c> if it is possible to assign the caching behavior; otherwise <c>false</c>.
		/// </returns>
		public override bool CanSetCachingBehavior(DataCachingBehavior cachingBehavior)
		{
			if (cachingBehavior == CachingBehavior) return true;
			// Cached is never allowed for a table-to-table link. The current behavior is always
			// accepted, so re-assigning it is a no-op.
			if (cachingBehavior == DataCachingBehavior.Cached) return false;
			return base.CanSetCachingBehavior(cachingBehavior);
		}

		#endregion

		#region Internal

		internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		internal override void Accept(IDataColumnProducerVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Gets a data source node representing the data source of this producer node.
		/// </summary>
		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			if (SourceTable == null)
			{
				// With no linked table, the node falls back to the data flow's own source, which
				// is the embedded copy.
				return this.DataFlow.GetDataOverviewDataSourceNode();
			}
			return DataSourceNode.Create("DataTableDataSource.svg", SourceTable.Name);
		}

		internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
		{
			if (DataFlow == null)
			{
				throw ExceptionHelper.InvalidOperation("No Data flow specified.");
			}

			DataHistoryBuilder dataHistory = DataHistoryBuilder.CreateSelectMenuPath(UIPath.Data.AddContent);
			((DataTableDataSource)this.DataFlow.DataSource).AddDataHistory(dataHistory, this);
			// No need to separate transformations here, as transformations of loaded data should be listed, since
			// the loading of the actual data is a complete operation
			dataHistory.AddTransformations(DataFlow.ImmutableTransformations, TransformationNotifications);
			return AddNonDataFlowHistory(dataHistory);
		}

		internal override bool EmbedIfNeeded()
		{
			return EmbedIfNeeded(true);
		}
		
		bool EmbedIfNeeded(bool allowAccessingData)
		{
			// A producer that is not yet placed under a table has nothing to form a cycle with.
			if (OwningTable != null)
			{
				//Check if referring to a table that refers to this table (directly or transitively)
				ICollection<IDependentComponent> selfDependencies = ((IDependentComponent)this.OwningTable.Producer).GetHardDependencies();
				// A cycle exists when the hard dependencies of the owning table's producer lead
				// back to themselves. In that case the link is cut by embedding, because a cycle
				// would make the dependency sort impossible.
				if (TopologicalSort.CircularReferenceExists(selfDependencies, dcp => dcp.GetHardDependencies()))
				{
					Embed(allowAccessingData);
					return true;
				}
			}
			return false;
		}

		internal override ColumnProducerContext GetProducerContext(DataSourceConnection connection, DataUpdateSchedule schedule)
		{
			// A new context is returned on each call, so this producer never shares a loading
			// context with another one.
			return new UniqueProducerContext();
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems,
			CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			// Compatibility item "Version" was added in deserialization constructor for older than 23 only.
			string version = (string)compatibilityItems.Get(this, "Version");
			if (version != null && version.EqualsOrdinal("Pre23.0"))
			{
				// Documents older than 23.0 can hold a source table that differs from the id
				// stored in the data source. The id is taken as authoritative.
				var sourceTableId = this.DataSource.DataTableId;
				if (this.SourceTable != null && sourceTableId != this.SourceTable.Id)
				{
					DataTable table;
					if (Context.GetService<DataManager>().Tables.TryGetValue(sourceTableId, out table))
					{
						SourceTable = table; // We don't know if the source has changed.								
					}
					else
						SourceTable = null; 
					var thisTable = this.Context.GetAncestor<DataTable>();
					// No refresh and no data access happen while a document is still being
					// resolved.
					SourceTableChanged(false, thisTable, false);
				}
			}
		}

		#endregion

		#region Protected

		/// <summary>
		/// Serializes the object data that are not stored in the property model.
		/// </summary>
		/// <param name="info">The serialization info to use.</param>
		/// <param name="context">The streaming context to use.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.sourceTable);
		}

		/// <summary>
		/// Looks up the source table referenced by the data source.
		/// </summary>
		protected override void OnConfigure()
		{
			base.OnConfigure();
			DataTable sourceTable;
			// If the id is not found, SourceTable keeps its previous value, which is null for a
			// newly created producer.
			if (Context.GetService<DataManager>().Tables.TryGetValue(DataSource.DataTableId, out sourceTable))
			{
				SourceTable = sourceTable;
			}
		}

		#endregion

		#region private

		internal static ICollection<IDependentComponent> GetHardDependencies(DataTable sourceTable, DataSource dataSource)
		{
			// Reference equality keeps distinct columns separate even if they compare equal by
			// value.
			HashSet<IDependentComponent> dependencies = new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);

			// Embedding a linkable table breaks refreshable table
			if (sourceTable != null && dataSource.IsLinkable)
			{
				foreach (DataColumn column in sourceTable.Columns)
					dependencies.Add(column);

				// The source table's producer is included as well as its columns, so a change of
				// producer also re-sorts dependents.
				dependencies.Add(sourceTable.Producer);
			}
			return dependencies;
		}

		protected override ICollection<IDependentComponent> GetHardDependenciesCore()
		{
			return GetHardDependencies(this.SourceTable, this.DataFlow);
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			Trigger sourceTableTrigger = Trigger.CreateMutablePropertyTrigger(this, PrivatePropertyNames.SourceTable, SourceTableChangedReferenceTrigger);
			// Registered as initially non-dirty, so SourceTableChanged runs only after a real
			// change of the source table or its tracked parts, not at registration.
			eventManager.AddInvariantKeeperInitiallyNonDirty(new Executor(this.SourceTableChanged), PrivatePropertyNames.SourceTable, sourceTableTrigger);
			Trigger owningTableProducerTrigger = Trigger.CreatePropertyTrigger(this.OwningTable, DataTable.PropertyNames.ColumnProducer);
			// A change to the owning table's producer can create or remove a cycle, so the
			// embedding check is repeated immediately.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, new InternalEventHandler(this.OwningTableProducerChanged), owningTableProducerTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<DataTable> SourceTableChangedReferenceTrigger = SourceTableChangedReferenceTrigger_;
		private static Trigger SourceTableChangedReferenceTrigger_(DataTable dt)
		{
			return Trigger.CreateCompositeTrigger(
				//DataColumnCollection are replaced every time a change occurs in a table
				Trigger.CreatePropertyTrigger(dt.Columns, DataColumnCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(dt.Columns, typeof(DataColumn), DataColumn.PropertyNames.RowValues),
				Trigger.CreateSubTreeTrigger(dt, typeof(CalculationColumnProducer), DataColumnProducer.PropertyNames.Columns),
				Trigger.CreateSubTreeTrigger(dt, typeof(SourceColumnProducer), DataColumnProducer.PropertyNames.Columns),
				Trigger.CreateSubTreeTrigger(dt, typeof(ConnectorImportColumnProducer), DataColumnProducer.PropertyNames.Columns),
				Trigger.CreateSubTreeTrigger(dt, typeof(ExternalColumnProducer), DataColumnProducer.PropertyNames.Columns),
				//Change producer on every add and remove to trigger dependency-sort (if the connection is used in the table)
				Trigger.CreatePropertyTrigger(dt, DataTable.PropertyNames.ColumnProducer)
			);
		}

		void SourceTableChanged()
		{
			DataTable thisTable = this.Context.GetAncestor<DataTable>();
			HashSet<DataTable> tablesQueuedForRefresh;
			TransactionContext.TryGetInfo(thisTable.Context.GetAncestor<DataTableCollection>(), "TablesQueuedForRefresh", out tablesQueuedForRefresh);
			// Refresh only when the owning table's producer allows it and the table is not already
			// queued for refresh in the current transaction. This keeps one transaction from
			// refreshing the same table twice.
			var refresh = thisTable.Producer.CanProducerBeRefreshed(this) && (tablesQueuedForRefresh == null || !tablesQueuedForRefresh.Contains(thisTable));
			// Data access is allowed here, unlike the compatibility path, which passes false.
			SourceTableChanged(refresh, thisTable, true);
		}

		void SourceTableChanged(bool refresh, DataTable thisTable, bool allowAccessingData)
		{
			if (SourceTable == null)
			{
				Embed(allowAccessingData);
				return;
			}

			//We need to check for IsExternal as table may only disappear on Refresh(not for source-change)
			if (SourceTable.IsExternal)
			{
				// Clear the reference before embedding. An external table can disappear on
				// refresh, so this producer keeps the embedded copy instead of a link to it.
				SourceTable = null;
				Embed(allowAccessingData);
				return;
			}

			// The cycle check runs only after the null and external cases, because both of those
			// already embed and return.
			if (EmbedIfNeeded(allowAccessingData)) return;

			if (refresh && allowAccessingData)
			{
				// Embedding all source data first lets a refresh start from a consistent state.
				// The result tells whether that succeeded for every producer.
				var embeddedAll = thisTable.EmbedAllSourceData();
				// prevent refresh if this would bring the table out of sync
				if (!embeddedAll && this.CachingBehavior == DataCachingBehavior.Embedded)
				{
					return;
				}

				var dataSource = this.DataSource;
				// Only sources set to update automatically reload on a source change. Other update
				// behaviors keep the current data until an explicit refresh.
				if (dataSource.UpdateBehavior == DataTableDataSourceUpdateBehavior.Automatic)
				{
					var settings = new DataLoadSettings(false, false, this, true, new HashSet<Guid>());
					// The predicate limits the refresh to this producer, so the other producers in
					// the table are not reloaded.
					thisTable.Refresh(false, delegate(DataColumnProducer p) { return p == this; }, embeddedAll, settings);
				}
			}
		}

		void OwningTableProducerChanged(DocumentNode node, PropertyName propertyName)
		{
			// May require embedding/unembedding
			this.EmbedIfNeeded();
		}

		void Embed(bool allowAccessingData)
		{
			DataTableDataSource newSource = this.DataSource;
			newSource.Embed();
			// The data flow is rebuilt around the now embedded source and keeps the existing
			// transformations, so only the source changes and the applied steps survive.
			this.DataFlow = new DataFlow(newSource,
				this.DataFlow.Transformations,
				newSource.DocumentTitle);
			// The caching behavior switches to Embedded only when data may be read and this
			// producer has data. During compatibility resolution data access is off, so only the
			// source is embedded.
			if (allowAccessingData && HasData)
			{
				CachingBehavior = DataCachingBehavior.Embedded;
			}
		}

		#endregion

	}
}
