namespace Elteno.Dxp.Data.Producers
{
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Modeling;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Data.Persistence;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// A leaf producer for data views (the data viewtype of the DataView2Cxx class).
	/// These types of producers are only to be created by special system objects that know how to handle
	/// 'view mode tables'.
	/// They are not to be part of the main document tree.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class DataViewColumnProducer : DataColumnProducer
	{
		private readonly DataView2Cxx view;
		private readonly UndoableCrossReferenceProperty<DataTable> sourceTable;
		private readonly UndoableCrossReferenceList<DataSelection> additionalSelections;

		private readonly uint visibleColumnCount;
		private readonly BaseMapConfiguration baseMapConfiguration;
		[NonSerialized] private readonly RuntimeProperty<BaseMap> baseMap;

		private static readonly StatelessDependencyDeclarer BaseMapTrigger =
			new StatelessDependencyDeclarer(BaseMapTrigger_);

		private static readonly StatelessPropertyComputer<BaseMap> BaseMapComputer =
			new StatelessPropertyComputer<BaseMap>(BaseMapComputer_);

		/// <summary>
		/// The names of the persisted properties for the <see cref="DataViewColumnProducer"/> class. PropertyName
		/// objects are created once to avoid runtime boxing cost.
		/// </summary>
		public new abstract class PropertyNames : DataColumnProducer.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Source table for this produer.
			/// </summary>
			public static readonly PropertyName SourceTable =
				DocumentNode.PropertyNames.CreatePropertyName("SourceTable");
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName View = CreatePropertyName("View");
			public static readonly PropertyName BaseMapConfiguration = CreatePropertyName("BaseMapConfiguration");
			public static readonly PropertyName BaseMap = CreatePropertyName("BaseMap");
			public static readonly PropertyName AdditionalSelections = CreatePropertyName("AdditionalSelections");
			public static readonly PropertyName VisibleColumnCount = CreatePropertyName("VisibleColumnCount");
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DataViewColumnProducer"/> class.
		/// </summary>
		public DataViewColumnProducer(
			string name,
			QueryExpressionParsed expression,
			DataTable sourceTable,
			IList<DataSelection> additionalSelections,
			string rowIndexColumn,
			IList<string> groupByNames,
			Dictionary<string, string> groupByViewAliases,
			uint visibleColumnCount,
			string whereQuery)
		{
			using (Timing.BeginBlock("DataViewColumnProducerImpl.ctor"))
			{
				// The view is built over the source table alone, with empty axis and join maps and
				// the additional selections passed through.
				var view = DataView2Cxx.Create(sourceTable, name, expression,
										   DataViewAggregationBehavior.Auto,
										   new[] { sourceTable, },
										   new List<DataView2>(),
										   new Dictionary<AxisInformation, DataView2>(),
										   new Dictionary<AxisInformation, DataView2>(),
										   new Dictionary<string, DataTable>(),
										   additionalSelections,
										   DataViewType.Pre50DataView,
										   false,
										   false);

				CreateReadOnlyProperty(PrivatePropertyNames.View, view, out this.view);

				CreateProperty(PropertyNames.SourceTable, out this.sourceTable, sourceTable);

				BaseMapConfiguration buildBaseMapConfiguration;
				// A row index column selects an unaggregated map keyed by that column; without
				// one, the group-by columns build an aggregated map.
				if (string.IsNullOrEmpty(rowIndexColumn))
				{
					var expressions = new List<BaseMapConfiguration.BaseExpression>();
					var viewExpressions = new List<string>();
					// Each group-by name must have an entry in groupByViewAliases, or the
					// dictionary lookup throws KeyNotFoundException. The source and view
					// expression lists stay aligned by position.
					foreach (string columnName in groupByNames)
					{
						expressions.Add(new BaseMapConfiguration.BaseExpression(
							ExpressionUtilities.EscapeIdentifier(columnName),
							false,
							PlotDataAxisEvaluationMode.BeforeFiltering));

						viewExpressions.Add(ExpressionUtilities.EscapeIdentifier(groupByViewAliases[columnName]));
					}

					// The where query goes in as a one-item list, paired position by position with
					// a one-item list holding an empty string.
					buildBaseMapConfiguration = BaseMapConfiguration.CreateAggregated(expressions,
																				 viewExpressions,
																				 null,
																				 new List<string>{whereQuery},
																				 new List<string>{string.Empty},
																				 false);
				}
				else
				{
					buildBaseMapConfiguration = BaseMapConfiguration.CreateUnaggregated(rowIndexColumn,
																				   null,
																				   new List<string> { whereQuery },
																				   new List<string> { string.Empty });
				}

				CreateReadOnlyProperty(PrivatePropertyNames.BaseMapConfiguration,
									   buildBaseMapConfiguration,
									   out baseMapConfiguration);

				CreateProperty(PrivatePropertyNames.AdditionalSelections, out this.additionalSelections);
				// Selections are copied into the undoable list after it is created; the
				// constructor argument must not be null, because AddRange would throw.
				this.additionalSelections.AddRange(additionalSelections);

				CreateReadOnlyProperty(PrivatePropertyNames.VisibleColumnCount,
									   visibleColumnCount,
									   out this.visibleColumnCount);

				// Initialize all runtime properties.
				InitRuntimeProperties(out baseMap);
			}
		}

		/// <summary>
		/// Deserialization restores the same persisted properties that GetObjectData writes; the
		/// base map is not stored and is rebuilt by its runtime property.
		/// </summary>
		private DataViewColumnProducer(SerializationInfo info,
								 StreamingContext context) : base(info, context)
		{
			// Properties are read by name, so the order here does not have to match the order
			// GetObjectData writes them in.
			DeserializeProperty(info, context, PropertyNames.SourceTable, out sourceTable);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.View, out view);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.BaseMapConfiguration, out baseMapConfiguration);
			DeserializeProperty(info, context, PrivatePropertyNames.AdditionalSelections, out additionalSelections);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.VisibleColumnCount, out visibleColumnCount);

			// Initialize all runtime properties.
			InitRuntimeProperties(out baseMap);
		}

		/// <summary>
		/// Gets the DataPoolReferenceType for this instance.
		/// </summary>
		public override DataPoolReferenceType DataPoolReferenceType
		{
			get
			{
				return DataPoolReferenceType.DataView;
			}
		}

		/// <inheritdoc />
		public override bool UseStickyData
		{
			get { return false; }
		}

		/// <summary>
		/// A data view has no settings of its own to edit.
		/// </summary>
		public override bool EditSettings(bool topEmbedded)
		{
			throw ExceptionHelper.NotSupported("The settings of this producer cannot be edited.");
		}

		/// <summary>
		/// Gets whether the DataSource mapping and Column Definitions are valid.
		/// </summary>
		public override ValidationResult IsValid
		{
			get { return ValidationResult.Valid; }
		}

		/// <summary>
		/// Gets or sets whether the load should be a sticky load.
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

		/// <summary>
		/// Gets a string that identifies the source of the data.
		/// </summary>
		public override string DisplayString
		{
			get
			{
				return string.Empty;
			}
		}

		/// <inheritdoc />
		public override ResultProperties ResultProperties
		{
			get
			{
				return new ResultProperties();
			}
		}

		/// <inheritdoc />
		public override bool IsRefreshableByNeed
		{
			get
			{
				return false;
			}
		}

		/// <inheritdoc />
		public override bool NeedsRefresh
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets a key that uniquely identifies the data source.
		/// </summary>
		public override string ProducerKey
		{
			get
			{
				// Producers of this kind are not pooled, so no pool key exists.
				throw ExceptionHelper.NotSupported("This producer does not use the data pool.");
			}
		}

		/// <summary>
		/// Gets the source table for this producer.
		/// </summary>
		public DataTable SourceTable
		{
			get
			{
				return sourceTable.Value;
			}
		}

		/// <summary>
		/// Gets a value indicating if this producer is a leaf producer or not.
		/// </summary>
		public override bool IsLeafProducer
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the low level ID.
		/// </summary>
		public override CxxTableId LowLevelId
		{
			get
			{
				return view.GetLowLevelId();
			}
		}

		/// <summary>
		/// Gets the data representation.
		/// </summary>
		public BaseMap BaseMap
		{
			get
			{
				return baseMap.Value;
			}
		}

		/// <inheritdoc />
		public override bool SavePersistentData
		{
			get
			{
				return false;
			}
		}

		/// <inheritdoc />
		public override bool HasData
		{
			get { return false; }
		}

		/// <inheritdoc />
		protected override Trigger SettingsTrigger
		{
			get { return Trigger.NeverTrigger; }
		}

		/// <inheritdoc />
		public override bool CanUseLinkedData()
		{
			// Accessing linked data is treated as a sign that this producer ended up in the
			// document tree, where it must not be.
			throw ExceptionHelper.InvalidOperation("DataViewColumnProducer should not be in the tree.");
		}

		/// <inheritdoc />
		public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
		{
			return new HashSet<DataColumnProducer>();
		}

		/// <inheritdoc />
		public override bool IsRefreshable(bool refreshEmbeddedSources)
		{
			return false;
		}

		/// <inheritdoc />
		public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
		{
			return new DataColumnProducer[0];
		}

		/// <inheritdoc />
		public override bool TryGetAddRowsOriginColumn(out string columnName)
		{
			columnName = null;
			return false;
		}

		/// <summary>
		/// Checks if this producer contains any editable settings.
		/// </summary>
		/// <returns>True if there are any editable settings, false otherwise.</returns>
		public override bool HasEditableSettings(bool topEmbedded)
		{
			return false;
		}

		/// <inheritdoc />
		public override HashSet<DataColumnProducer> GetAllFrozenChildren()
		{
			return new HashSet<DataColumnProducer>();
		}

		/// <inheritdoc />
		public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
		{
		}

		/// <summary>
		/// Gets the enumerator of the columns. The enumerator has a snapshot view of the underlying collection,
		/// that is, changes made after the enumerator was created will not be reflected in the Enumerator property.
		/// </summary>
		/// <returns>An enumerator of the columns.</returns>
		public override IEnumerator<IDataColumn> GetEnumerator()
		{
			// Starts at -1 so the pre-increment makes the first column index 0; enumeration stops
			// once visibleColumnCount columns have been yielded. Example: with a count of 3,
			// columns 0, 1 and 2 are returned and the fourth ends the loop. A count of 0 yields
			// nothing.
			var loops = -1;
			foreach (IDataColumn col in view.GetColumns())
			{
				// The count is a uint, so the int counter is promoted for the comparison; the
				// counter starts at 0 here, so it never meets the count as a negative value.
				if (++loops == visibleColumnCount)
				{
					yield break;
				}
				yield return col;
			}
		}

		/// <summary>
		/// Refreshes the data from the source synchronously.
		/// </summary>
		/// <param name="loadSettings">The load settings.</param>
		/// <returns></returns>
		/// <exception cref="InvalidOperationException">Cannot be refreshed.</exception>
		public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
		{
			throw ExceptionHelper.InvalidOperation("Cannot be refreshed");
		}

		/// <summary>
		/// Tries to get a collection of type <see cref="DataColumn"/> by name.
		/// </summary>
		/// <param name="name">The name of the requested collection.</param>
		/// <param name="column">Output parameter.  Will be set to null if the the column cannot be found.</param>
		/// <returns>True if a column with <paramref name="name" /> exists, false otherwise.</returns>
		public override bool TryGetColumn(string name, out IDataColumn column)
		{
			return view.TryGetColumn(name, out column);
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

		[DoNotUseOutsideAssembly]
		internal override ProducerResult GetColumnsAndProperties()
		{
			throw ExceptionHelper.InvalidOperation("Data views should not be stored in the pool.");
		}

		/// <inheritdoc />
		internal override HashSet<string> RemoveErroneusExternalIdsPre50()
		{
			return new HashSet<string>();
		}

		/// <inheritdoc />
		internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
		{
			throw new InvalidOperationException("This producer should not be part of the tree");
		}

		internal override void HandleColumnRemoval(IEnumerable<DataColumnSignature> removedColumns)
		{
			throw ExceptionHelper.InvalidOperation("A dataview cannot remove columns");
		}

		/// <inheritdoc />
		internal override void AssignEmptyData()
		{
			throw ExceptionHelper.InvalidOperation("DataViewColumnProducerImpl should not be assigned empty data.");
		}

		internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate,
			HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
		}

		/// <inheritdoc />
		internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
		{
			throw ExceptionHelper.InvalidOperation("DataViewColumnProducer does not support data table history since it is not part of any table.");
		}

		/// <inheritdoc />
		internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
		{
			return false;
		}

		/// <inheritdoc />
		internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
		{
			return false;
		}

		/// <summary>
		/// Fills a SerializationInfo object with the information neessary to serialize this object.
		/// </summary>
		/// <param name="info"> The SerializationInfo to populate with data.</param>
		/// <param name="context"> The destination for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first, then the properties that the deserializing constructor
			// reads back by name.
			base.GetObjectData(info, context);

			SerializeProperty(info, context, sourceTable);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.View, view);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.BaseMapConfiguration, baseMapConfiguration);

			SerializeProperty(info, context, additionalSelections);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.VisibleColumnCount, visibleColumnCount);
		}

		private static Trigger BaseMapTrigger_(DocumentNode node)
		{
			// The base map is recomputed whenever the view's Columns property changes, so row
			// mapping follows the view's column set.
			return Trigger.CreatePropertyTrigger(
				((DataViewColumnProducer) node).view,
				DataView2.PropertyNames.Columns);
		}

		private static BaseMap BaseMapComputer_(DocumentNode node)
		{
			var producer = (DataViewColumnProducer)node;

			// Starts with every source row set, then intersects each additional selection into it,
			// so with no additional selections every row stays in the mask. Example: with 10 rows
			// and selections {1,2,3} and {2,3,4}, the mask ends as {2,3}.
			var totalMask = new IndexSet(producer.SourceTable.RowCount, true);
			foreach (DataSelection additionalSelection in producer.additionalSelections)
			{
				IndexSet localMask = additionalSelection.GetSelection(producer.SourceTable).AsIndexSet();
				// AsWritable is taken before And on each pass, and the result replaces totalMask,
				// so the next selection narrows what earlier ones left.
				totalMask = totalMask.AsWritable().And(localMask);
			}

			// Collects disposables the root map creates; they are handed to the BaseMap as an
			// immutable collection, so the BaseMap owns them after this method returns.
			var disableble = new DisposableCollection();
			// Row counts are read before the root map is built and are passed to the BaseMap
			// alongside it.
			int sourceRowCount = producer.SourceTable.RowCount;
			int viewRowCount = producer.view.GetRowCount();

			BaseMap2 rootMap =
				producer.baseMapConfiguration.CreateRootTableMap(
					producer.SourceTable, producer.view, disableble);
			var immutableMask = new ImmutableIndexSet(totalMask);

			var result = new BaseMap(sourceRowCount, viewRowCount, rootMap, immutableMask,
				new ImmutableDisposableCollection(disableble));
			return result;
		}

		/// <summary>
		/// Used by both constructors so that new and deserialized instances wire up the same
		/// runtime base map and Columns relay.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<BaseMap> baseMap)
		{
			CreateRuntimeProperty(PrivatePropertyNames.BaseMap,
								  out baseMap,
								  BaseMapTrigger, BaseMapComputer);

			// Relays the same trigger as a Columns change event on this producer, so listeners see
			// column changes together with the base map.
			CreateEventRelay(PropertyNames.Columns, BaseMapTrigger);
		}
	}
}
