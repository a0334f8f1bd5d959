using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using Resources = Elteno.Dxp.Data.Properties.Resources;

using Elteno.Dxp.Data.Hub;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A node that can produces data associated with TDVs.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal abstract class DataColumnProducer : DocumentNode, IEnumerable<IDataColumn>, IDependentComponent
	{
		/// <summary>
		/// Member names.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The property name of the Columns property.
			/// </summary>
			public static readonly PropertyName Columns = CreatePropertyName("Columns");
			/// <summary>
			/// The property name of the NeedsRefresh property.
			/// </summary>
			public static readonly PropertyName NeedsRefresh = CreatePropertyName("NeedsRefresh");
			/// <summary> The property name for the IsRefreshableByNeed property. </summary>
			public static readonly PropertyName IsRefreshableByNeed = CreatePropertyName("IsRefreshableByNeed");
			/// <summary>The property name of the SettingsChanged property.
			/// </summary>
			public static readonly PropertyName SettingsChanged = CreatePropertyName("SettingsChanged");
			/// <summary>
			/// The property name of the CachingBehavior property.
			/// </summary>
			public static readonly PropertyName CachingBehavior = CreatePropertyName("CachingBehavior");
			/// <summary> The property name of the DataLoadTimeStamp property. </summary>
			public static readonly PropertyName DataLoadTimeStamp = CreatePropertyName("DataLoadTimeStamp");

			/// <summary> The property name of the StreamingData property. </summary>
			public static readonly PropertyName StreamingData = CreatePropertyName("StreamingData");
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(DataColumnProducer));

		/// <inheritdoc />
		public abstract DataPoolReferenceType DataPoolReferenceType { get; }

		/// <summary> Gets the result properties for this producer. </summary>
		public abstract ResultProperties ResultProperties { get; }

		/// <inheritdoc />
		public abstract ValidationResult IsValid { get; }

		/// <summary> Returns true if the edit link is able to refresh this producer on demand. </summary>
		public abstract bool IsRefreshableByNeed { get; }

		///<summary>
		/// Gets a value indicating whether the data needs to be refreshed.
		///</summary>
		public abstract bool NeedsRefresh { get; }

		/// <summary>
		/// Gets a value indicating whether sticky data can be used from data pool. Sticky data is
		/// stored between sessions, otherwise only valid for same session.
		/// </summary>
		public abstract bool UseStickyData { get; }

		/// <summary>
		/// Gets or sets a value indicating whether the data should be reloaded for each user when
		/// loaded into Elteno Analytics Server or Elteno Consumer.
		/// </summary>
		public abstract bool ReloadDataForEachUser { get; set; }

		/// <summary>
		/// Gets the data display string. This is referred to by DisplayString in the producer node.
		/// </summary>
		[UsedImplicitly]
		public abstract string DisplayString { get; }

		/// <summary>
		/// Gets a value indicating whether underlying data will be saved as persistent data.
		/// </summary>
		public abstract bool SavePersistentData { get; }

		/// <summary>
		/// Gets a string uniquely representing the ColumnProducerContext of this producer
		/// </summary>
		public abstract string ProducerKey { get; }

		/// <summary>
		/// Gets whether the column producer has any data at all.
		/// </summary>
		public abstract bool HasData { get; }

		/// <summary>
		/// Gets a value indicating whether this is a "leaf" producer node that produces data, as opposed to transforming data.
		/// </summary>
		public abstract bool IsLeafProducer { get; }

		/// <summary>
		/// Gets the producers that allow Reload Data For Each User.
		/// </summary>
		/// <returns>An empty HashSet if the producer can't use Reload Data For Each User.</returns>
		public abstract HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser();

		/// <summary>
		/// Returns set of frozen children that are part of the tree from the producer.
		/// </summary>
		/// <returns>The frozen children in the tree, including the current frozen child.</returns>
		public abstract HashSet<DataColumnProducer> GetAllFrozenChildren();

		/// <summary>
		/// Implemented as abstract to make sure that new producers must think about it.
		/// </summary>
		public abstract bool CanUseLinkedData();

		/// <summary>
		/// Returns whether this producer or any of its children supports being refreshed, and
		/// any change affecting it will make it need a refresh. An example of a non-refreshable
		/// producer vs a refreshable one is a LinkedJoinFunctionProducer in a SPZ file and a
		/// JoinFunctionProducer respectively.
		/// </summary>
		/// <param name="refreshEmbeddedSources">
		/// Whether to refresh embedded sources. Used, for example, when producing database
		/// settings for a .dxps file.
		/// </param>
		/// <returns>Returns whether this producer  can be refreshed.</returns>
		public abstract bool IsRefreshable(bool refreshEmbeddedSources);

		/// <summary>
		/// Returns the refreshable producers with this (query) producer as a descendant.
		/// </summary>
		/// <param name="refreshEmbeddedSources">
		/// Whether to refresh embedded sources. Used, for example, when producing database
		/// settings for a .dxps file.
		/// </param>
		/// <returns>
		/// Returns a sequence of all refreshable producers that contain this (query) producer as a descendant, ie the ancestors of this producer.
		/// </returns>
		public abstract ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources);

		#region Misc

		/// <summary>
		/// Gets the column in the DataTable that stores the column name derived from the
		/// destination IDataReader in CreateFromReader. The blank string as column name
		/// means the column does not exist.
		/// </summary>
		/// <param name="columnName">The <see cref="IDataColumn.Name"/> of the column in
		/// the <see cref="DataTable"/> that stores the <see cref="IDataColumn.Name"/> in
		/// the destination <see cref="IDataReader"/> in
		/// <see cref="CreateFromReader(DataReader, DataExecution)"/>.</param>
		/// <returns>True if there is such column.</returns>
		public abstract bool TryGetAddRowsOriginColumn(out string columnName);

		/// <summary>
		/// Adds persistent data to the container.
		/// </summary>
		/// <param name="container">The container where the data will be added.</param>
		/// <param name="topEmbedded">Indicator to call only once for each embedded source.</param>
		/// <param name="isFrozenChild">Indicator to call only once for each frozen child. Is partially the same as topEmbedded, but this indicator is used to make saved files consistent.</param>
		public abstract void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild);

		#endregion

		#region IIndexedColumnSource Members

		/// <inheritdoc />
		public abstract bool TryGetColumn(string name, out IDataColumn column);

		#endregion

		#region IEnumerable<IDataColumn> Members

		///<summary>
		///Returns an enumerator that iterates through the collection.
		///</summary>
		public abstract IEnumerator<IDataColumn> GetEnumerator();

		#endregion

		#region IEnumerable Members

		///<summary>
		///Returns an enumerator that iterates through the collection.
		///</summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Refreshes this producer and any dependants, taking whatever actions are necessary to
		/// load the data, such as prompting for inputs. This will create new data. If the data
		/// needs to be loaded sporadically as it's needed by a visualization, this method should
		/// not be called - instead change the storage option (CachingBehavior) of the source
		/// DataTable.
		/// </summary>
		/// <param name="loadSettings">The settings for the load.</param>
		public abstract IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings);


		///<summary>
		///Indicates if the settings are editable at this time.
		///</summary>
		///<param name="topEmbedded">True if this is the top EmbeddedDataSource in a tree of EmbeddedDataSources.</param>
		public abstract bool HasEditableSettings(bool topEmbedded);

		///<summary>
		///Edits the producer's data source settings.
		///</summary>
		///<param name="topEmbedded">True if this is the top EmbeddedDataSource in a tree of EmbeddedDataSources.</param>
		///<returns>True if anything was changed.</returns>
		public abstract bool EditSettings(bool topEmbedded);

		/// <summary>
		/// Accepts a visitor that returns a value.
		/// </summary>
		internal abstract T Accept<T>(IDataColumnProducerVisitor<T> visitor);

		/// <summary>
		/// Accepts a visitor.
		/// </summary>
		internal abstract void Accept(IDataColumnProducerVisitor visitor);

		bool IDependentComponent.ShouldBePresentInCycleDescriptions
		{
			get { return false; }
		}

		string IDependentComponent.DisplayName
		{
			get { return string.Empty; }
		}
		
		#region Internal
		
		internal static void ReportIssues(IEnumerable<DataExecutionInfo> infos, DataManager dataManager, DataTable table)
		{
			var report = dataManager.LoadReport;
			// Copies the sequence into a list because it is walked twice, once by Any and once by
			// the loop, and a lazy sequence might not allow a second pass.
			var list = new List<DataExecutionInfo>(infos);

			// Add issues to load report if any issues exist.
			if (report != null)
			{
				// A section header is only added when at least one info has notifications, so
				// tables with clean loads leave no empty section in the report.
				if (list.Any(i => i.HasNotifications()))
				{
					report.AddSection(Localization.Format(Resources.DataLoadReport_SectionHeader, table.Name));

					foreach (var info in list)
					{
						foreach (var error in info.Errors)
						{
							report.AddError(error);
						}
						foreach (var warning in info.Warnings)
						{
							report.AddWarning(warning);
						}
						foreach (var message in info.Informations)
						{
							report.AddNotification(message);
						}
					}
				}
			}
		}

		internal void ReportIssuesForAttachedProducer(IEnumerable<DataExecutionInfo> infos)
		{
			// Attached producers report under the name of the data table they sit in.
			ReportIssues(infos, Context.GetService<DataManager>(), Context.GetAncestor<DataTable>());
		}

		internal virtual CxxViewResult GetViewResult()
		{
			throw ExceptionHelper.NotImplemented("This producer does not support getviewresult yet");
		}

		internal virtual DataSourceNode GetDataOverviewDataSourceNode()
		{
			throw ExceptionHelper.NotSupported("GetDataSourceNode is not supported for producer of type {0}", GetType().Name);
		}

		#region Data Settings Editing

		/// <summary>
		/// Adds the embedded source data of this producer if it is the top producer of its data table.
		/// </summary>
		/// <param name="container">The container to save data in.</param>
		protected void AddEmbeddedSourceDataIfTopProducer(PersistentDataContainerBuilder container)
		{
			var table = Context.GetAncestor<DataTable>();
			// Only the table's top producer adds embedded source data, so a tree of producers
			// writes it once rather than once per node.
			if (this != table.Producer)
				return;
			container.AddEmbeddedSourceData(this);
		}

		/// <summary>
		/// Generates data history for the producer.
		/// </summary>
		/// <returns>The <see cref="DataHistoryBuilder"/> containing the history for the producer.</returns>
		internal abstract DataHistoryBuilder GenerateDataHistory(bool includeChildProducers);

		protected static void GenerateRemovedColumnsEntry(DataHistoryBuilder entry, IList<DataColumnSignature> removedColumns)
		{
			if (removedColumns.Count > 0)
			{
				var removedColumnsHistory = DataHistoryBuilder.CreateMenuPath(UIPath.Data.ColumnProperties);
				removedColumnsHistory.AddNames(Resources.DataTableHistory_RemoveColumns, removedColumns);
				entry.AddNextEntry(removedColumnsHistory);
			}
		}

		protected void GenerateReloadForEachUserEntry(DataHistoryBuilder entry)
		{
			var connectivity = Context.GetService<ConnectivityService>();

			// A frozen child, a table that embeds all source data, or a serverless connectivity
			// service makes reload-per-user meaningless here, so no history detail is written.
			if (Context.GetAncestor<DataTable>().Producer.GetAllFrozenChildren().Contains(this)
				|| Context.GetAncestor<DataTable>().EmbedAllSourceData()
				|| (connectivity != null && connectivity.Serverless))
			{
				// Don't write anything, since this setting is not relevant for this producer.
				return;
			}
			// Only producers that report themselves as allowing reload-per-user get the detail;
			// this also covers producers that return an empty set.
			if (!GetProducersThatAllowsReloadForEachUser().Contains(this))
			{
				return;
			}
			string reloadForEachUser = ReloadDataForEachUser ? Resources.Yes : Resources.No;
			// Compares against the localized Yes text produced just above, so the check stays
			// consistent in any language; embedded caching with reload on gets a distinct wording.
			if (CachingBehavior == DataCachingBehavior.Embedded && reloadForEachUser.Equals(Resources.Yes))
			{
				reloadForEachUser = Resources.DataTableHistory_ScheduledUpdatesReloadForEachUserStoredData;
			}
			entry.AddDetail(Resources.DataTableHistory_ScheduledUpdatesReloadForEachUser, reloadForEachUser);
		}
		#endregion
		#endregion

		/// <summary>
		/// Generates an empty result with the columns of the data table that this producer provides.
		/// </summary>
		/// <returns>The empty producer result.</returns>
		protected ProducerResult GenerateEmptyData()
		{
			var session = Context.GetService<CxxSession>();
			var methodRegistry = Context.GetService<GlobalMethodRegistry>();
			var table = Context.GetAncestor<DataTable>();
			using (var tableBuilder = new CxxTableBuilder(session))
			{
				var columnNames = new ImmutableListBuilder<string>(Array.Empty<string>());
				var columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(Array.Empty<ImmutableDataColumnProperties>());
				var columnOrigins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
				// Only columns whose source is this producer go into the empty result; columns
				// from other producers in the table are skipped.
				foreach (DataColumn column in table.Columns)
				{
					if (column.Source.Producer != this)
					{
						continue;
					}

					columnNames.Add(column.Source.ColumnProducerColumnName);
					// Columns whose type cannot be read without evaluation fall back to String so
					// the empty table still has a concrete column type.
					var dataType = column.DataTypeNoEvaluation ?? DataType.String;
					var properties = new WrappedPropertyContainer(dataType.DefaultProperties);
					// Values already in the type's default properties take precedence; the
					// column's own external name and id only fill gaps.
					if (!properties.PropertyExists("ExternalName"))
					{
						properties.SetProperty("ExternalName", column.ExternalName);
					}
					if (!properties.PropertyExists("ExternalId"))
					{
						properties.SetProperty("ExternalId", column.ExternalId);
					}
					var immutableProperties = new ImmutableDataColumnProperties(properties);
					columnOrigins.Add(ColumnOrigin.SourceColumn(column.Name, immutableProperties.ExternalId, DataOrigin.EmptyDataTable));
					columnProperties.Add(immutableProperties);
					// Each column is closed with zero rows, giving a table that has the schema but
					// no data.
					tableBuilder.GetRowValuesWriter(dataType.CxxDataType).SetEndOfStream();
				}

				var tableId = tableBuilder.BuildTable();
				// Column ids come from the built table in column order, which must line up with
				// columnNames, columnProperties and columnOrigins added in the same loop.
				var columnIds = new ImmutableList<CxxColumnId>(session.ColumnManager.Tables.GetAllCurrentColumnIds(tableId));
				var createViewResult = new CxxCreateViewResult(
					ProducerKey,
					tableId,
					columnNames.Build(),
					columnIds,
					columnProperties.Build(),
					columnOrigins.Build(),
					CxxQueryExecutionInfoCodes.None,
					CxxQueryExecutionErrorCodes.None);
				return new CxxViewResult(createViewResult, new ResultProperties(), session, methodRegistry, false, null, null);
			}
		}

		/// <summary>
		/// Adds the origins of the columns to the history when information flow debugging is enabled.
		/// </summary>
		protected void AddColumnOrigins_DebugOnly(DataHistoryBuilder builder)
		{
			// Column origins go into the history only when information-flow debugging is on;
			// otherwise nothing is written.
			if (!FeatureToggles.InformationFlowDebugging)
			{
				return;
			}

			if (HasData)
			{
				var origins = new Dictionary<string, string>();
				foreach (IDataColumn column in this)
				{
					// The cast assumes every column this producer yields is a CachedDataColumn;
					// any other column type throws here.
					var implementationColumn = ((CachedDataColumn)column).ImplementationColumn;
					// Dictionary.Add throws if two implementation columns share a name.
					origins.Add(implementationColumn.Properties.Name, implementationColumn.ColumnOrigin.DebugInfo);
				}
				builder.AddDetail("ColumnOrigins", origins);
				return;
			}

			builder.AddDetail("No column origin available since no data exists");
		}


		/// <summary>
		/// Defines true runtime dependencies, as opposed to design time dependencies as in
		/// DocumentNodesByStatelessDependencies. OK to return transitive closure.
		/// </summary>
		protected virtual ICollection<IDependentComponent> GetSoftDependenciesCore()
		{
			// The default has no runtime dependencies; a new empty list is returned on each call,
			// so callers may change it.
			return new List<IDependentComponent>(0);
		}

		/// <summary>
		/// Defines runtime dependencies that are presented to the user in AnalysisDependencies
		/// etc. Should be the minimal set and must _not_ include transitive dependencies.
		/// </summary>
		protected virtual ICollection<IDependentComponent> GetHardDependenciesCore()
		{
			return new List<IDependentComponent>(0);
		}

		/// <summary>
		/// Explicit interface members forward to the protected virtual Core methods so subclasses
		/// override the Core methods and leave the interface mapping alone.
		/// </summary>
		ICollection<IDependentComponent> IDependentComponent.GetHardDependencies()
		{
			return GetHardDependenciesCore();
		}

		/// <summary>
		/// Enumerating the first column is enough to make the producer materialize its columns; the
		/// loop returns at once, so an empty producer just does nothing.
		/// </summary>
		internal void ForceColumnsRuntimeProperty()
		{
			foreach (IDataColumn column in this)
			{
				return;
			}
		}

		ICollection<IDependentComponent> IDependentComponent.GetSoftDependencies()
		{
			return GetSoftDependenciesCore();
		}

		[DoNotUseOutsideAssembly]
		internal virtual ColumnProducerContext GetProducerContext()
		{
			return new ColumnProducerContext();
		}

		[DoNotUseOutsideAssembly]
		internal abstract ProducerResult GetColumnsAndProperties();

		/// <summary>
		/// Pushes data.
		/// </summary>
		protected void PushData(DataPool pool, ProducerResult producerResult)
		{
			// Data is keyed in the pool by ProducerKey together with the producer context; a
			// producer that returns a UniqueProducerContext therefore never shares pool entries
			// with another instance.
			pool.PushData(ProducerKey, GetProducerContext(), producerResult);
		}

		/// <summary>
		/// Pushes data.
		/// </summary>
		protected void PushData(ProducerResult producerResult)
		{
			PushData(Context.GetService<DataPool>(), producerResult);
		}

		/// <summary>
		/// Assign valid empty data.
		/// </summary>
		internal abstract void AssignEmptyData();

		/// <summary>
		/// Clears all producer caches and regenerates the cache for this producer. Used to
		/// ping-pong the data given to the Results Table.
		/// </summary>
		/// <param name="callIfUpdated">Callback when refresh is done.</param>
		internal virtual void RefreshNonTableDefiningProducer(Action callIfUpdated)
		{
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Returns whether this producer or any of its children supports being refreshed, or support linked data and
		/// any change affecting it will make it need a refresh. An example of a non-refreshable
		/// producer vs a refreshable one is a LinkedJoinFunctionProducer in a SPZ file and a
		/// JoinFunctionProducer respectively.
		/// </summary>
		/// <param name="producer">The producer to check if it is relevant for refresh.</param>
		/// <returns>False by default.</returns>
		/// <seealso cref="GetRefreshableProducers(bool)"/>
		public virtual bool CanProducerBeRefreshed(DataColumnProducer producer)
		{
			return false;
		}

		/// <summary>
		/// Returns whether the given producer is this or if it is part of the subtree rooted at this.
		/// </summary>
		/// <param name="producer">The producer to check if it is this or part of the subtree rooted at this.</param>
		/// <returns>True if the producer is a part of the subtree rooted at this, otherwise false.</returns>
		public virtual bool ContainsProducer(DataColumnProducer producer)
		{
			return this == producer;
		}

		/// <summary>
		/// Gets prompt request for the data load using supplied data load settings.
		/// Might include requests for the data connection and requests for source parameters.
		/// </summary>
		/// <param name="tableName">The name of the table to be created or updated.</param>
		/// <param name="tableId">The id of the table to be created or updated.</param>
		/// <param name="loadSettings">The load settings to use when getting prompt requests.</param>
		/// <returns>An ordered enumeration of prompt requests (data connection first, sql parameters second).</returns>
		public virtual IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests(string tableName, Guid? tableId, DataLoadSettings loadSettings)
		{
			// Throws on the first MoveNext rather than at the call, because the method is an
			// iterator; with a connection the base yields no prompts.
			if (DataConnectionReference == null)
			{
				throw ExceptionHelper.InvalidOperation("Prompting for parameters not supported for producers without a connection.");
			}
			// The base class has no prompts of its own; subclasses with connections supply them.
			yield break;
		}

		/// <summary>
		/// Returns the connections that have cached data for any of the producers rooted at "this" that should be cached linked and is not rolledback.
		/// </summary>
		/// <returns>Returns all connections that have cached data for any of the producers rooted at "this" that should be cached linked and is not rolledback.</returns>
		public HashSet<Guid> GetConnectionsWithCachedDataForAllProducers()
		{
			// Walks the whole producer tree through the visitor, not just this node.
			var visitor = new CachedDataInConnectionsVisitor(false);
			Accept((IDataColumnProducerVisitor)visitor);
			return visitor.Result;
		}

		/// <summary>
		/// Gets whether the producer is Linked.
		/// </summary>
		public virtual bool ShouldLoadLinkedData
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the caching behavior for this data column producer.
		/// </summary>
		public virtual DataCachingBehavior CachingBehavior
		{
			get { return DataCachingBehavior.Linked; }
			set
			{
				// Producers that do not override CachingBehavior are always Linked, and setting
				// the value throws.
				throw ExceptionHelper.NotSupported("Cannot be set for this type of producer.");
			}
		}

		/// <summary>
		/// Gets a string uniquely representing the data that the producer returns (including request-specific data, such as parameter values).
		/// </summary>
		public string ResultKey
		{
			get
			{
				var dataPool = Context.GetService<DataPool>();
				return dataPool.GetResultKey(this);
			}
		}

		/// <summary>
		/// Gets a value indicating whether there's embedded data stored for a DataColumnProducer.
		/// </summary>
		public bool HasEmbeddedData
		{
			get { return Context.GetService<DataPool>().HasEmbeddedData(this); }
		}

		/// <summary>
		/// Gets the readable data section keys that are selected in this producer..
		/// </summary>
		public IEnumerable<string> ReadableDataSectionKeys
		{
			get { return Context.GetService<DataManager>().ReadableDataSectionKeys; }
		}

		/// <summary>
		/// Gets the writable data section key.
		/// </summary>
		public string WritableDataSectionKey
		{
			get { return Context.GetService<DataManager>().WritableDataSectionKey; }
		}

		/// <summary>
		/// Gets all producers in the subtree of this.
		/// </summary>
		public HashSet<DataColumnProducer> AllProducersInTree
		{
			get
			{
				// Reference equality keeps producers that override Equals from collapsing into one
				// entry.
				var producers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
				GetAllProducersInTree(producers);
				return producers;
			}
		}

		/// <summary>
		/// Gets the low level id for this producer.
		/// </summary>
		public virtual CxxTableId LowLevelId
		{
			// Goes through GetViewResult, so on producers that do not override it this property
			// throws.
			get { return GetViewResult().View.ViewId; }
		}

		/// <summary>
		/// Gets the id that is tied to the data source associated with this producer.
		/// This can be used to store and retrieve prompt collections.
		/// </summary>
		public virtual Guid PromptCollectionId
		{
			get { return DocumentNodeId; }
		}

		/// <summary>
		/// Gets whether this implementation will retrieve data on demand when needed by some customer.
		/// </summary>
		public virtual bool LoadsDataOnDemand
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a reference to the connection this producer uses to load data. If this producer doesn't use a connection, it returns null.
		/// This is read-only because the reference should only be changed through the ManagedDataConnection.ChangeConnectionReference method.
		/// </summary>
		public virtual ManagedDataConnection DataConnectionReference
		{
			get { return null; }
		}

		/// <summary>
		/// If this Producer has handles to streaming data subscriptions,
		/// store them for later usage.
		/// </summary>
		/// <param name="handles">The handles to streaming subscriptions to store.</param>
		public virtual void SubscribeToStreamingData(IList<StreamingSubscriptionHandle> handles)
		{
		}

		/// <summary>
		/// Gets whether this producer has streaming data already pushed to it.
		/// </summary>
		/// <returns>True if already set, false otherwise.</returns>
		public virtual bool IsAwaitingStreamingData()
		{
			return false;
		}

		/// <summary>
		/// Gets the trigger which fires whenever this producer provides new streaming
		/// data.
		/// </summary>
		/// <returns>A trigger which fires if new streaming data has been added.</returns>
		public virtual Trigger GetStreamingDataTrigger()
		{
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Static relay lookups take the node and cast it, so the relay can be registered once in
		/// InitEventRelays and resolved per instance.
		/// </summary>
		private static Trigger SettingsTrigger_(DocumentNode node)
		{
			var dcp = (DataColumnProducer) node;
			return dcp.SettingsTrigger;
		}

		/// <summary>
		/// Gets a trigger that fires when the settings for this producer has been changed.
		/// </summary>
		protected abstract Trigger SettingsTrigger { get; }

		/// <summary>
		/// Both constructors call this, so producers built directly and producers deserialized from
		/// a file get the same relays.
		/// </summary>
		private void InitEventRelays()
		{
			// Needed such that SceneView.SceneDataColumnsByStatelessDependencies also does an update of one scene when the details window (with DataColumns) is changed.
			CreateEventRelay(PropertyNames.SettingsChanged, SettingsTrigger_);
			CreateEventRelay(PropertyNames.StreamingData, StreamingDataTrigger_);
		}

		private static Trigger StreamingDataTrigger_(DocumentNode node)
		{
			var dcp = (DataColumnProducer) node;
			return dcp.GetStreamingDataTrigger();
		}

		/// <summary>
		/// Loads linked data using the given load settings.
		/// </summary>
		/// <param name="loadSettings">The settings for the load.</param>
		/// <returns>Prompt requests for the load.</returns>
		[DoNotUseOutsideAssembly]
		internal virtual IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings)
		{
			yield break;
		}

		/// <summary>
		/// Returns the set of selections used by the producer.
		/// </summary>
		/// <returns>The list of selections used by the producer.</returns>
		internal virtual IList<DataSelection> GetUsedSelections()
		{
			return new List<DataSelection>();
		}

		/// <summary>
		/// Determines whether this instance can set caching behavior for the specified data cache type.
		/// </summary>
		/// <param name="cachingBehavior">The data cache type.</param>
		/// <returns>True if it is possible to set to the specified data cache type.</returns>
		public virtual bool CanSetCachingBehavior(DataCachingBehavior cachingBehavior)
		{
			return false;
		}

		/// <summary>
		/// Embeds data this producer chain if it is constructed with linked data
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual bool EmbedIfNeeded()
		{
			return false;
		}

		/// <summary>
		/// Gets the IDataColumn with the specified name.
		/// </summary>
		public bool TryGetColumn<TColumn>(string name, out TColumn column) where TColumn : class, IDataColumn
		{
			IDataColumn result;
			if (TryGetColumn(name, out result))
			{
				column = result as TColumn;
				// A column that exists but is not of type TColumn gives false with a null out
				// value, the same as a missing column.
				return column != null;
			}
			column = null;
			return false;
		}

		/// <summary>
		/// Returns all producers in the subtree of this.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual void GetAllProducersInTree(HashSet<DataColumnProducer> producers)
		{
			producers.Add(this);
		}

		/// <summary>
		/// Refreshes this producer without refreshing downstream producers.
		/// </summary>
		public virtual void RefreshThisProducerOnly()
		{
			throw ExceptionHelper.InvalidOperation("RefreshThisProducerOnly is not supported for producer of type '{0}'.", GetType().Name);
		}

		/// <summary>
		/// Adds additional values to the hash value of a simple table.
		/// </summary>
		/// <param name="builder">The hash value builder.</param>
		public virtual void AddAdditionalHashValuesForSimpleTableHashValue(HashValueBuilder builder)
		{
		}

		/// <summary>
		/// Gets prompt requests for this producer and all derived producers and adds all prompts non-asynchronously.
		/// </summary>
		/// <param name="continuation">Task to do after prompts have been added.</param>
		/// <param name="callContinuationAsync">True to call continuation asynchronously (in manager service).</param>
		/// <param name="isLeafAffected">Callback to determine leafs which will be affected by refresh (should always be filtered if there is a refresh constraint).</param>
		/// <param name="primaryKeyTable">The reference for the view for the table that the primary key belongs to, null to discover.</param>
		/// <param name="refreshEmbeddedSources">
		/// Whether to refresh embedded sources. Used, for example, when producing database
		/// settings for a .dxps file.
		/// </param>
		/// <param name="loadSettings">The refresh settings to use when refreshing.</param>
		/// <returns>Prompt requests for the run.</returns>
		public virtual IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
		{
			// The base has nothing to refresh and calls the continuation at once with no exception
			// and the given primary key table.
			return continuation(null, false, primaryKeyTable);
		}

		/// <summary>
		/// Is only relevant for lazy producers and will create the view.
		/// </summary>
		internal virtual void EnsureUnifiedCxxTables(ProducerResult oldViewResult)
		{
			// Table-defining producers may use this base as a no-op; any other producer that
			// reaches it throws.
			if (!IsTableProducer)
			{
				throw ExceptionHelper.InvalidOperation("Non-table-defining producers must implement Pre50CompatibilityEnsureUnifiedCxxTables");
			}
		}

		/// <summary>
		/// Gets a value if this instance of a producer is a table producer (is not attached to another producer)
		/// </summary>
		public bool IsTableProducer
		{
			get
			{
				var dataTable = Context.GetAncestor<DataTable>();
				// Null when the producer has no DataTable ancestor; membership in the table
				// producer's tree, not direct identity, decides the result.
				return dataTable != null && dataTable.Producer.AllProducersInTree.Contains(this);
			}
		}

		/// <summary>
		/// Gets the prompt mode for this data column producer.
		/// </summary>
		/// <returns>Returns the <see cref="DataSourcePromptMode"/>.</returns>
		internal DataSourcePromptMode GetPromptMode()
		{
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Getting prompt mode for producer of type {0}.", GetType().FullName);
			}
			var dataTable = Context.GetAncestor<DataTable>();
			// The data manager is looked up as an ancestor here, unlike the service lookup used
			// elsewhere; either one missing yields None.
			var dataManager = Context.GetAncestor<DataManager>();

			if (dataTable == null || dataManager == null)
			{
				if (log.IsDebugEnabled)
				{
					log.Debug("Data table or data manager is null, returning DataSourcePromptMode.None.");
				}
				return DataSourcePromptMode.None;
			}
			var saveSettings = new DataSaveSettings(dataManager, dataManager.SaveSettings);
			DataTableSaveSettings dataTableSaveSettings;
			// The prompt mode comes only from per-table save settings; a table with no entry gets
			// None.
			if (saveSettings.TryGetDataTableSettings(dataTable.Id, out dataTableSaveSettings))
			{
				// ReuseSettingsWithoutPrompting limits prompts to the required ones; otherwise all
				// prompts are shown.
				var mode = dataTableSaveSettings.ReuseSettingsWithoutPrompting
								 ? DataSourcePromptMode.RequiredOnly
								 : DataSourcePromptMode.All;
				if (log.IsDebugEnabled)
				{
					if (mode == DataSourcePromptMode.RequiredOnly)
					{
						log.Debug("Returning DataSourcePromptMode.RequiredOnly derived from save settings.");
					}
					else
					{
						log.Debug("Returning DataSourcePromptMode.All derived from save settings.");
					}
				}
				return mode;
			}

			log.Debug("No save settings for table, returning DataSourcePromptMode.None.");
			return DataSourcePromptMode.None;
		}

		/// <summary>
		/// Handles the removal of the given columns.
		/// </summary>
		internal abstract void HandleColumnRemoval(IEnumerable<DataColumnSignature> removedColumns);

		/// <summary>
		/// Replaces the direct child oldChild with newChild.
		/// If the child is replaced, oldChild must be deleted from the context, because it might be stored in a sub-context.
		/// </summary>
		/// <remarks>
		/// The reason to force everything into a single context is to make it easier for some algorithms to walk through all the parents
		/// of the document.
		/// </remarks>
		internal abstract bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild);
		/// <summary>
		/// Returns set of producers that can be refreshed that are part of the tree from the topmost producer in the tree until this producer. The topmost producer is the same producer as is returned in the GetRefreshableProducers method.
		/// </summary>
		internal virtual void GetAllProducersInPathTo(DataColumnProducer producer, HashSet<DataColumnProducer> producersInPath)
		{
			// The base is a single node, so the only valid path target is this producer itself;
			// any other producer fails validation.
			Robustness.Validate(producer == this, "Unexpected producer.");
			producersInPath.Add(this);
		}

		/// <summary>
		/// Removes the external ids of the columns in the table if they are erroneous from the loading bugs in SPF<= 4.8.
		/// </summary>
		/// <returns>Gets the set of external ids in the table if there exist unique ids, otherwise null.</returns>
		internal abstract HashSet<string> RemoveErroneusExternalIdsPre50();

		/// <summary>
		/// Updates the parts of this producer that depend on the given data connection.
		/// </summary>
		internal abstract void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand);

		/// <summary>
		/// Determines whether the data column producer depends on any of the supplied data connection.
		/// </summary>
		/// <param name="dataConnection">The dependency connection.</param>
		/// <returns>A value indicating whether the node depends on the supplied data connection.</returns>
		internal abstract bool DependsOnDataConnection(ManagedDataConnection dataConnection);

		/// <summary>
		/// Determines whether the data column producer references any of the specified virtual join view ids.
		/// </summary>
		/// <param name="virtualJoinViewsIds">The view ids of virtual join producers.</param>
		internal abstract bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds);
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DataColumnProducer"/> class.
		/// </summary>
		protected DataColumnProducer()
		{
			InitEventRelays();
		}

		/// <summary>
		/// Format constructor.
		/// </summary>
		/// <param name="info">A SerializationInfo object.</param>
		/// <param name="context">A StreamingContext object.</param>
		/// <exception cref="ArgumentNullException"><paramref name="info"/> is <see langword="null"/>.</exception>
		protected DataColumnProducer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			InitEventRelays();
		}

		#endregion
	}

	[Serializable]
	[PersistenceVersion(3, 0)]
	[DoNotUseOutsideAssembly]
	internal class UniqueProducerContext : ColumnProducerContext
	{
		readonly string uniqueId;

		/// <summary>
		/// Initializes a new instance of the <see cref="UniqueProducerContext"/> class.
		/// </summary>
		public UniqueProducerContext()
		{
			// Each new instance gets a fresh GUID, so two separately constructed contexts never
			// compare equal; identity survives only through serialization.
			uniqueId = Guid.NewGuid().ToString();
		}

		/// <summary>Format constructor; for serialization only.</summary>
		/// <param name="info">A <see cref="SerializationInfo"/> object.</param>
		/// <param name="context">A <see cref="StreamingContext"/> object.</param>
		/// <exception cref="ArgumentNullException"><paramref name="info"/> is null.</exception>
		/// <exception cref="ArgumentException">The subtype of this object is not retrievable using its type name and default constructor.</exception>
		protected UniqueProducerContext(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
			// Reads back the id written by GetObjectData under "Id", so a deserialized context
			// keeps its identity and still equals the context it was saved from.
			uniqueId = info.GetString("Id");
		}

		/// <inheritdoc />
		public override bool Equals(ColumnProducerContext other)
		{
			// The exact type check, not "is", keeps a subclass with the same id from matching, so
			// equality stays symmetric with the GetHashCode below.
			return other != null &&
				   other.GetType() == typeof(UniqueProducerContext) &&
				   ((UniqueProducerContext)other).uniqueId == uniqueId;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return Equals(obj as ColumnProducerContext);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Hashes the same string that Equals compares, so equal contexts always share a hash
			// code.
			return uniqueId.GetHashCodeOrdinal();
		}

		///<summary>
		///Returns a string representation for the current Object.
		///</summary>
		///<returns>
		///A string representation for the current Object 
		///</returns>
		public override string ToString()
		{
			return Localization.FormatInvariant("UniqueProducerContext: {0}", uniqueId);
		}

		///<summary>
		///Method used for serialization
		///</summary>
		///<param name="info">serialization info</param>
		///<param name="context">serialization context</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Id", uniqueId);
		}
	}

	/// <summary>
	/// Holds its display name, type and argument unchanged after construction.
	/// </summary>
	internal class RecentItem
	{
		readonly string argument;
		readonly string displayName;
		readonly RecentType type;

		public RecentItem(string displayName, RecentType type, string argument)
		{
			this.displayName = displayName;
			this.type = type;
			this.argument = argument;
		}

		public string Argument
		{
			get
			{
				return argument;
			}
		}

		public string DisplayName
		{
			get
			{
				return displayName;
			}
		}

		public RecentType Type
		{
			get
			{
				return type;
			}
		}

		#region Nested type: RecentType

		internal enum RecentType
		{
			File,
			Library,
		}

		#endregion
	}
}
