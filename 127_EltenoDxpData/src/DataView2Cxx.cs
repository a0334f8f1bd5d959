using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	#region DataView2Cxx

	/// <summary>
	/// A data view is a table with columns that references one table when calculated (the main table) .
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal abstract class DataView2Cxx : DataView2
	{
		#region Logging

		/// <summary>
		/// Initializes the <see cref="log4net.ILog"/> for this class.
		/// </summary>
		protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DataView2Cxx));

		#endregion

		#region PropertyNames
		// Keep these in alphabetical order

		/// <summary>
		/// Container class for all <see cref="PropertyName"/>s property owned
		/// directly by the <see cref="DataView2Cxx"/> class.
		/// </summary>
		public abstract class PropertyNames : DataView2.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The selectionsOutsideWhereClausesNameMapper property name
			/// </summary>
			public static readonly PropertyName SelectionsOutsideWhereClausesNameMapper =
				DocumentNode.PropertyNames.CreatePropertyName("SelectionsOutsideWhereClausesNameMapper");

			/// <summary>
			/// The selectionsInsideWhereClausesNameMapper property name
			/// </summary>
			public static readonly PropertyName SelectionsInsideWhereClausesNameMapper =
				DocumentNode.PropertyNames.CreatePropertyName("SelectionsInsideWhereClausesNameMapper");

			/// <summary>
			/// The DataViewDefinitionWithoutMarking property name
			/// </summary>
			public static readonly PropertyName DataViewDefinitionWithoutMarking =
				DocumentNode.PropertyNames.CreatePropertyName("DataViewDefinitionWithoutMarking");

			/// <summary>
			/// The ColumnsFallback property name
			/// </summary>
			public static readonly PropertyName ColumnsFallback =
				DocumentNode.PropertyNames.CreatePropertyName("ColumnsFallback");

			/// <summary>
			/// The Marking property name
			/// </summary>
			public static readonly PropertyName Marking =
				DocumentNode.PropertyNames.CreatePropertyName("Marking");

			/// <summary>
			/// The ResumeAutoZoom property name
			/// </summary>
			public static readonly PropertyName ResumeAutoZoom =
				DocumentNode.PropertyNames.CreatePropertyName("ResumeAutoZoom");
			}

		/// <summary>
		/// Container class for all <see cref="PropertyName"/>s property owned
		/// directly by the <see cref="DataView2Cxx"/> class.
		/// </summary>
		private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PrivatePropertyNames"/> class.
			/// </summary>
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// The dataView definition property name
			/// </summary>
			public static readonly PropertyName DataViewDefinition =
				DocumentNode.PropertyNames.CreatePropertyName("DataViewDefinition");

			/// <summary>
			/// The queryExpression property name
			/// </summary>
			public static readonly PropertyName QueryExpression =
				DocumentNode.PropertyNames.CreatePropertyName("QueryExpression");

			/// <summary>
			/// The aggregationBehavior property name
			/// </summary>
			public static readonly PropertyName AggregationBehavior =
				DocumentNode.PropertyNames.CreatePropertyName("AggregationBehavior");

			/// <summary>
			/// The source table property name
			/// </summary>
			public static readonly PropertyName SourceTables =
				DocumentNode.PropertyNames.CreatePropertyName("SourceTables");

			/// <summary>
			/// The column marker to table identifier property name
			/// </summary>
			public static readonly PropertyName ColumnMarkerToTableIdentifier =
				DocumentNode.PropertyNames.CreatePropertyName("ColumnMarkerToTableIdentifier");

			/// <summary>
			/// The main table property name
			/// </summary>
			public static readonly PropertyName MainTable =
				DocumentNode.PropertyNames.CreatePropertyName("MainTable");

			/// <summary>
			/// The gapFillingEnabled property name
			/// </summary>
			public static readonly PropertyName GapFillingEnabled =
				DocumentNode.PropertyNames.CreatePropertyName("GapFillingEnabled");

			/// <summary>
			/// The baseReferences property name
			/// </summary>
			public static readonly PropertyName BaseReferences =
				DocumentNode.PropertyNames.CreatePropertyName("BaseReferences");

			/// <summary>
			/// The onlyOneNonInteractiveSubset property name
			/// </summary>
			public static readonly PropertyName OnlyOneNonInteractiveSubset =
				DocumentNode.PropertyNames.CreatePropertyName("Interactive");
		}

		#endregion

		#region StatelessDependencyDeclarers Defintions
		protected static readonly StatelessDependencyDeclarer ColumnsTrigger =
			new StatelessDependencyDeclarer(ColumnsTrigger_);

		protected static readonly StatelessDependencyDeclarer ColumnsWithoutMarkingTrigger =
			new StatelessDependencyDeclarer(ColumnsWithoutMarkingTrigger_);

		private static readonly StatelessDependencyDeclarer ColumnsWithMarkingTrigger =
			new StatelessDependencyDeclarer(ColumnsWithMarkingTrigger_);

		private static readonly StatelessPropertyComputer<ViewHandle> ColumnsWithMarkingCompute =
			new StatelessPropertyComputer<ViewHandle>(ColumnsWithMarkingCompute_);

		private static readonly StatelessDependencyDeclarer ViewDefinitionTrigger =
			new StatelessDependencyDeclarer(ViewDefinitionTrigger_);

		private static readonly StatelessPropertyComputer<DataViewDefinition2> ViewDefinitionCompute =
			new StatelessPropertyComputer<DataViewDefinition2>(ViewDefinitionCompute_);

		private static readonly StatelessDependencyDeclarer ViewDefinitionWithoutMarkingTrigger =
			new StatelessDependencyDeclarer(ViewDefinitionWithoutMarkingTrigger_);

		private static readonly StatelessPropertyComputer<DataViewDefinition2> ViewDefinitionWithoutMarkingCompute =
			new StatelessPropertyComputer<DataViewDefinition2>(ViewDefinitionWithoutMarkingCompute_);
		#endregion

		#region Private fields

		private readonly UndoableCrossReferenceList<DataTable> sourceTables;
		private readonly UndoableDictionary<string, Guid> columnMarkerToTableIdentifier;
		private readonly QueryExpressionParsed queryExpression;

		/// <summary>
		/// The viewDefinition currently used by this calculated data view.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<DataViewDefinition2> viewDefinition;

		/// <summary>
		/// The viewDefinition currently used by this calculated data view.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<DataViewDefinition2> viewDefinitionWithoutMarking;

		/// <summary>
		/// The calculationResult currently used by this calculated data view.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ViewHandle> calculationResultWithMarking;

		/// <summary>
		/// The aggregationBehavior for the calculated data view.
		/// </summary>
		private readonly DataViewAggregationBehavior aggregationBehavior;

		/// <summary>
		/// Represent the main table used by this calculated data view.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataTable> mainTable;

		private readonly bool gapFillingEnabled;

		/// <summary>
		/// A mapping from data selection name to data selection
		/// </summary>
		private readonly GenericNameMapper selectionsOutsideWhereClausesNameMapper;

		/// <summary>
		/// A mapping from data selection name to data selection.
		/// </summary>
		private readonly GenericNameMapper selectionsInsideWhereClausesNameMapper;

		private readonly DataView2BaseReferences baseReferences;

		private readonly bool onlyOneNonInteractiveSubset;

		#endregion Private fields

		#region Protected properties

		/// <summary>
		/// Gets the cxx handle for the view with marking.
		/// </summary>
		protected abstract ViewHandle ColumnsWithMarkingFallback { get; }

		/// <summary>
		/// Gets the cxx handle for the view without marking.
		/// </summary>
		protected abstract ViewHandle ColumnsWithoutMarking { get; }

		/// <summary>
		/// Gets the cxx handle for the marking.
		/// </summary>
		protected abstract ViewHandle Marking { get; }

		/// <summary>
		/// Returns the Cxx handle for the view without marking or null if there is none.
		/// </summary>
		public abstract ViewHandle TryGetCxxViewHandleWithoutMarking();

		#endregion Protected properties

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DataView2Cxx"/> class.
		/// </summary>
		/// <param name="mainTable">The main table</param>
		/// <param name="name">The name of the view</param>
		/// <param name="expression">The query expression to evaluate</param>
		/// <param name="aggregationBehavior">The aggregation behavior</param>
		/// <param name="sourceTables">The source tables</param>
		/// <param name="sourceViews">The source views</param>
		/// <param name="hierarchyTables">The hierarchy tables</param>
		/// <param name="hierarchyTablesInOverExpressions">The hierarchy tables in over expressions</param>
		/// <param name="columnMarkerNameToTable">The column marker to table</param>
		/// <param name="additionalSelections">The additional selections</param>
		/// <param name="dataViewType">The data view type</param>
		/// <param name="gapFillingEnabled">Gap filling enabled flag</param>
		/// <param name="onlyOneNonInteractiveSubset">True if only one non interactive subset</param>
		protected DataView2Cxx(DataTable mainTable, string name, QueryExpressionParsed expression, DataViewAggregationBehavior aggregationBehavior,
							   IEnumerable<DataTable> sourceTables, IEnumerable<DataView2> sourceViews,
							   IDictionary<AxisInformation, DataView2> hierarchyTables, IDictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions,
							   IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections,
							   DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset)
			: base(name, additionalSelections, dataViewType)
		{
			using (Timing.BeginBlock("DataView2Cxx.ctor"))
			{
				this.aggregationBehavior = aggregationBehavior;
				queryExpression = expression;
				this.gapFillingEnabled = gapFillingEnabled;
				this.onlyOneNonInteractiveSubset = onlyOneNonInteractiveSubset;

				// Properties must be created before they are filled below. The runtime properties
				// come last because their triggers read these references.
				CreateProperty(PrivatePropertyNames.MainTable, out this.mainTable, mainTable);
				CreateProperty<DataTable>(PrivatePropertyNames.SourceTables, out this.sourceTables);
				CreateProperty<string, Guid>(PrivatePropertyNames.ColumnMarkerToTableIdentifier, out columnMarkerToTableIdentifier);
				CreateReadOnlyProperty(PropertyNames.SelectionsOutsideWhereClausesNameMapper, new GenericNameMapper(), out selectionsOutsideWhereClausesNameMapper);
				CreateReadOnlyProperty(PropertyNames.SelectionsInsideWhereClausesNameMapper, new GenericNameMapper(), out selectionsInsideWhereClausesNameMapper);
				CreateReadOnlyProperty(PrivatePropertyNames.BaseReferences, new DataView2BaseReferences(), out baseReferences);

				this.sourceTables.AddRange(sourceTables);
				foreach (DataView2 relatedView in sourceViews)
				{
					BaseReferences.SourceViews.Add(new DataView2Reference(relatedView));
				}
				foreach (KeyValuePair<AxisInformation, DataView2> relatedView in hierarchyTables)
				{
					BaseReferences.HierarchyTables.Add(relatedView.Key.Name, new DataView2Reference(relatedView.Value));
				}
				foreach (KeyValuePair<AxisInformation, DataView2> relatedView in hierarchyTablesInOverExpressions)
				{
					BaseReferences.HierarchyTablesInOverExpressions.Add(relatedView.Key, new DataView2Reference(relatedView.Value));
				}
				foreach (KeyValuePair<string, DataTable> columnMarker in columnMarkerNameToTable)
				{
					columnMarkerToTableIdentifier[columnMarker.Key] = columnMarker.Value.Id;
				}
				this.aggregationBehavior = aggregationBehavior;

				InitRuntimeProperties(out viewDefinitionWithoutMarking, out viewDefinition, out calculationResultWithMarking);
			}
		}

		#endregion

		#region Persistence events

		/// <summary>
		/// This constructor is required by the serialization mechanism
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected DataView2Cxx(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Each field is read here under the same property name GetObjectData writes it with. A
			// name changed on only one side breaks loading of saved views.
			DeserializeProperty(info, context, PrivatePropertyNames.SourceTables, out sourceTables);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.BaseReferences, out baseReferences);
			DeserializeProperty(info, context, PrivatePropertyNames.ColumnMarkerToTableIdentifier, out columnMarkerToTableIdentifier);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.QueryExpression, out queryExpression);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.AggregationBehavior, out aggregationBehavior);
			DeserializeProperty(info, context, PrivatePropertyNames.MainTable, out mainTable);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GapFillingEnabled, out gapFillingEnabled);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.OnlyOneNonInteractiveSubset, out onlyOneNonInteractiveSubset);
			DeserializeReadOnlyProperty(info, context, PropertyNames.SelectionsOutsideWhereClausesNameMapper, out selectionsOutsideWhereClausesNameMapper);
			DeserializeReadOnlyProperty(info, context, PropertyNames.SelectionsInsideWhereClausesNameMapper, out selectionsInsideWhereClausesNameMapper);

			InitRuntimeProperties(out viewDefinitionWithoutMarking, out viewDefinition, out calculationResultWithMarking);
		}

		#endregion

		#region Public and internal properties

		/// <summary>
		/// Gets the base references.
		/// </summary>
		public DataView2BaseReferences BaseReferences
		{
			get { return baseReferences; }
		}

		#endregion

		#region Protected and private properties

		/// <summary>
		/// Gets the mapping between tableselections outside the where clause and the corresponding selection.
		/// </summary>
		protected GenericNameMapper SelectionsOutsideWhereClausesNameMapper
		{
			get { return selectionsOutsideWhereClausesNameMapper; }
		}

		/// <summary>
		/// Gets the mapping between tableselections inside the where clause and the corresponding selection.
		/// </summary>
		protected GenericNameMapper SelectionsInsideWhereClausesNameMapper
		{
			get { return selectionsInsideWhereClausesNameMapper; }
		}

		/// <summary>
		/// Gets the calculation result with marking.
		/// </summary>
		private ViewHandle Result
		{
			get { return calculationResultWithMarking.Value; }
		}

		/// <summary>
		/// Gets the source data views.
		/// </summary>
		protected IList<DataView2> SourceDataViews
		{
			get
			{
				List<DataView2> ret = new List<DataView2>();
				foreach (DataView2Reference reference in BaseReferences.SourceViews)
				{
					if (reference.HasReference)
					{
						ret.Add(reference.Reference);
					}
				}
				return ret;
			}
		}

		protected IEnumerable<DataTable> SourceTablesIncludingRelated
		{
			get
			{
				// Each source table is yielded before its table group members, and every table
				// only once. For example, sources A and B in the same group {A, B, C} yield A, B,
				// C.
				HashSet<DataTable> yieldedTables = new HashSet<DataTable>();
				foreach (DataTable table in sourceTables)
				{
					if (!yieldedTables.Contains(table))
					{
						yield return table;
						yieldedTables.Add(table);
					}
					foreach (DataTable relatedTable in table.TableGroup.Tables)
					{
						if (!yieldedTables.Contains(relatedTable))
						{
							yield return relatedTable;
							yieldedTables.Add(relatedTable);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the hierarchy tables
		/// </summary>
		private IDictionary<string, DataView2> HierarchyTables
		{
			get
			{
				var ret = new Dictionary<string, DataView2>();
				foreach (KeyValuePair<string, DataView2Reference> reference in BaseReferences.HierarchyTables)
				{
					if (reference.Value.HasReference)
					{
						ret.Add(reference.Key, reference.Value.Reference);
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Gets the hierarchy tables in over expressions
		/// </summary>
		private IDictionary<AxisInformation, DataView2> HierarchyTablesInOverExpressions
		{
			get
			{
				var ret = new Dictionary<AxisInformation, DataView2>();
				foreach (KeyValuePair<AxisInformation, DataView2Reference> reference in BaseReferences.HierarchyTablesInOverExpressions)
				{
					if (reference.Value.HasReference)
					{
						ret.Add(reference.Key, reference.Value.Reference);
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Gets the viewDefinition used by this calculated data view.
		/// </summary>
		protected DataViewDefinition2 ViewDefinition
		{
			get { return viewDefinition.Value; }
		}

		/// <summary>
		/// Gets the viewDefinition used by this calculated data view.
		/// </summary>
		protected DataViewDefinition2 ViewDefinitionWithoutMarking
		{
			get { return viewDefinitionWithoutMarking.Value; }
		}

		/// <summary>
		/// Gets a value indicating whether the marking is computed as a separate query or not.
		/// </summary>
		private bool PerformSeparateMarkingQuery
		{
			get { return GetRootTable().Capabilites.ComputeMarkingAsSeparateQuery; }
		}

		/// <summary>
		/// Gets the query expression.
		/// </summary>
		protected QueryExpressionParsed QueryExpression
		{
			get { return queryExpression; }
		}

		/// <summary>
		/// Gets the source table.
		/// </summary>
		protected IList<DataTable> SourceTables
		{
			get { return sourceTables; }
		}

		/// <summary>
		/// Gets the aggregation behavior for the data view.
		/// </summary>
		protected DataViewAggregationBehavior AggregationBehavior
		{
			get { return aggregationBehavior; }
		}

		/// <summary>
		/// Creates or a new instance of the class <see cref="DataView2Cxx"/>.
		/// </summary>
		/// <param name="mainTable">The main table.</param>
		/// <param name="name">The name of the view.</param>
		/// <param name="expression">The query expression to evaluate.</param>
		/// <param name="aggregationBehavior">The aggregation behavior</param>
		/// <param name="sourceTables">The source tables.</param>
		/// <param name="sourceViews">The source views.</param>
		/// <param name="hierarchyTables">The hierarchy tables.</param>
		/// <param name="hierarchyTablesInOverExpressions">The hierarchy tables in over expressions.</param>
		/// <param name="columnMarkerNameToTable">Mapping from column marker name to table</param>
		/// <param name="additionalSelections">A mapping from name to selection to use when evaluating</param>
		/// <param name="dataViewType">The data view type</param>
		/// <param name="gapFillingEnabled">Gap filling enabled flag</param>
		/// <param name="onlyOneNonInteractiveSubset">True if only one non interactive subset</param>
		public static DataView2Cxx Create(DataTable mainTable, string name, QueryExpressionParsed expression, DataViewAggregationBehavior aggregationBehavior,
										  IEnumerable<DataTable> sourceTables, IEnumerable<DataView2> sourceViews,
										  IDictionary<AxisInformation, DataView2> hierarchyTables, IDictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions,
										  IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections,
										  DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset = false)
		{
			var list = sourceTables.ToList();

			// Streaming views are built only for external queries over a continuously streaming
			// source table. Everything else gets a snapshot view.
			if (IsExternalQuery(dataViewType) && list.Any(t => t.IsContinuousStreaming))
			{
				return new StreamingDataView2Cxx(mainTable, name, expression, aggregationBehavior, list, sourceViews, hierarchyTables, hierarchyTablesInOverExpressions, columnMarkerNameToTable, additionalSelections, dataViewType, gapFillingEnabled, onlyOneNonInteractiveSubset);
			}
			return new SnapshotDataView2Cxx(mainTable, name, expression, aggregationBehavior, list, sourceViews, hierarchyTables, hierarchyTablesInOverExpressions, columnMarkerNameToTable, additionalSelections, dataViewType, gapFillingEnabled, onlyOneNonInteractiveSubset);
		}

		#endregion Protected and private properties

		#region Public and Internal methods
		/// <summary>
		/// Returns a true if the data view has been evaluated, otherwise false.
		/// </summary>
		/// <returns>Returns a true if the data view has been evaluated, otherwise false.</returns>
		public override bool IsEvaluated()
		{
			return calculationResultWithMarking.IsEvaluated;
		}

		protected override bool IsEvaluatedAndValidInLiveCore()
		{
			return calculationResultWithMarking.IsEvaluatedAndValidInLive;
		}

		protected static bool IsExternalQuery(DataViewType viewType)
		{
			return viewType == DataViewType.ExternalOuterView || viewType == DataViewType.ExternalInnerView || viewType == DataViewType.ExternalHierarchy;
		}

		/// <summary>
		/// Go through all properties, calling the getter on all of them. Properties will be evaluated as needed for this.
		/// </summary>
		public override void ForceComputation()
		{
			foreach (var sources in SourceDataViews)
			{
				sources.ForceComputation();
			}
			// Forcing source views first means their results exist when this result is computed.
			if (Result == null)
			{
				throw ExceptionHelper.InvalidOperation("The result of a data view calculation may not be null.");
			}
		}

		public override Data.Cxx.CxxCreateViewResult GetCxxViewResult()
		{
			return Result.ViewResult;
		}

		public override ViewHandle GetViewHandle()
		{
			return Result;
		}
		public override void GetViewEvaluationErrors(ICollection<ViewHandleError> errors)
		{
			Result.GetViewEvaluationErrors(errors);
		}

		public override void GetViewEvaluationWarnings(ICollection<string> errors)
		{
			// Warnings are reported only when the result has no error. A marking issue is listed
			// before the result's own warnings.
			if (Result.Error == null)
			{
				if (ViewDefinition.MarkingIssue != null)
				{
					errors.Add(ViewDefinition.MarkingIssue);
				}
				errors.AddRange(Result.Warnings);
			}
		}

		/// <summary>
		/// Subscribes to streaming data notifications about a data view when used in live mode.
		/// </summary>
		/// <returns>A disposable environment subscription.</returns>
		public override StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			List<StreamingSubscriptionHandle> all = new List<StreamingSubscriptionHandle>();
			// One subscription is opened per mapped selection, inside and outside where clauses,
			// and all of them are returned in a single handle.
			foreach (KeyValuePair<string, MapperReference> item in SelectionsInsideWhereClausesNameMapper.Concat(SelectionsOutsideWhereClausesNameMapper))
			{
				SelectionMapperReference reference = (SelectionMapperReference)item.Value;
				all.Add(reference.Selection.SubscribeToStreamingData(GetRootTable()));
			}
			return new AggregatedStreamingSubscriptionHandle(all);
		}

		/// <summary>
		/// Get the hierarchy key set
		/// </summary>
		/// <param name="hierarchyName">Hierarchy name</param>
		/// <returns>Returns null if the hierarchy doesnt exist in the view</returns>
		public override IEnumerable<object[]> GetHierarchyKeySet(string hierarchyName)
		{
			// No hierarchies exist so null is correct
			return null;
		}

		/// <summary>
		/// Gets the number of columns.
		/// </summary>
		/// <returns>The number of columns.</returns>
		public override int GetColumnCount()
		{
			return ViewDefinition.ResultColumnDefinitions.Count;
		}

		/// <summary>
		/// Gets the names of all the columns in the view
		/// </summary>
		/// <returns>List of column names</returns>
		public override IList<string> GetColumnNames()
		{
			return ViewDefinition.ExpressionHandle.ViewColumnNames;
		}

		/// <summary>
		/// Gets the number of rows
		/// </summary>
		/// <returns>Number of rows</returns>
		public override int GetRowCount()
		{
			return Result.GetRowCount();
		}

		/// <summary>
		/// Checks if the column exists.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <returns>True if the column exist, false otherwise.</returns>
		public override bool ContainsColumn(string name)
		{
			return ViewDefinition.ResultColumnDefinitions.ContainsKey(name);
		}

		/// <summary>
		/// Gets a data column by index.
		/// </summary>
		/// <param name="index">The index of the column.</param>
		/// <returns>The column.</returns>
		public override IDataColumn GetColumn(int index)
		{
			return new CachedDataColumn(Result.GetColumn(index));
		}

		/// <summary>
		/// Gets a data column by name.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <returns>The column.</returns>
		public override IDataColumn GetColumn(string name)
		{
			return new CachedDataColumn(Result.GetColumn(name));
		}

		/// <summary>
		/// Gets the properties of a column
		/// </summary>
		/// <param name="name">Name of the column</param>
		/// <param name="origin">The column origin</param>
		/// <returns>The properties associated with the column</returns>
		public override ImmutableDataColumnProperties GetColumnProperties(string name, out ColumnOrigin origin)
		{
			Pair<ImmutableDataColumnProperties, ColumnOrigin> value;

			if (ViewDefinition.ResultColumnDefinitions.TryGetValue(name, out value))
			{
				origin = value.Second;
				return value.First;
			}
			origin = null;
			return null;
		}

		/// <summary>
		/// Check if the data table contains a specified hierarchy
		/// </summary>
		/// <param name="name">The hierarchy name</param>
		/// <returns>True is the a hierarchy exists</returns>
		public override bool ContainsHierarchy(string name)
		{
			return false;
		}

		/// <summary>
		/// Returns the single base table.
		/// </summary>
		/// <returns>The single base table.</returns>
		public override DataView2 GetBaseTable()
		{
			// Returns a base view only when the view has no direct source tables and its first
			// source view reference is set.
			if (sourceTables.Count != 0)
			{
				return null;
			}
			if (BaseReferences.SourceViews.Count == 0)
			{
				return null;
			}
			if (!BaseReferences.SourceViews[0].HasReference)
			{
				return null;
			}
			return BaseReferences.SourceViews[0].Reference;
		}

		/// <summary>
		/// Returns the root table.
		/// </summary>
		/// <returns></returns>
		public override DataTable GetRootTable()
		{
			return mainTable.Value;
		}

		public override bool HasDirectRootTable()
		{
			return sourceTables.Count > 0;
		}

		public override QualifiedTypeCheckContext CreateContextForMarking()
		{
			QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(base.Context.GetService<GlobalMethodRegistry>(), base.Context.GetService<IDataPropertyRegistry>(),
				base.Context.GetService<CxxSession>());
			context.Add(Name, ViewDefinitionWithoutMarking);
			return context;
		}
		/// <summary>
		/// Gets the <see cref="DataTableProperties"/> for this view.
		/// </summary>
		/// <returns></returns>
		protected override DataTableProperties GetTableProperties()
		{
			DataTable table = GetMainDataTable();
			if (table != null)
			{
				return table.Properties;
			}
			else
			{
				return new DataTableProperties(new UnboundPropertyContainer());
			}
		}

		public override Trigger GetViewDefinitionTrigger()
		{
			return 	Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.DataViewDefinition, PropertyNames.DataViewDefinitionWithoutMarking);
		}
		public override DataTable GetMainDataTable()
		{
			return mainTable.Value;
		}

		public override bool IsAwaitingStreamingData()
		{
			return Result.Error is NoResultYetViewHandleError;
		}

		public override bool IsAwaitingNonMarkingStreamingData()
		{
			return IsAwaitingStreamingData() && !(Result.Error is NoMarkingYetViewHandleError);
		}

		/// <summary>
		/// Tries to retrieve a column with the specified name.
		/// </summary>
		/// <param name="name">The name of the column.</param>
		/// <param name="column">The column, or null if no such column exists.</param>
		/// <returns>true if the column was found, otherwise false.</returns>
		public override bool TryGetColumn(string name, out IDataColumn column)
		{
			if (!ContainsColumn(name))
			{
				column = null;
				return false;
			}
			column = GetColumn(name);
			return true;
		}

		public override bool TryGetFeatureMap(string name, out FeatureMap featureMap)
		{
			featureMap = null;
			return false; // Chemistry column properties aren't supported by this data view type
		}

		public override string ConvertWhereClause(string whereClause, DisposableCollection objectsToDispose)
		{
			// Selections in the where clause are resolved against the root table, or against its
			// root table when that is a data view, and are turned into an index set first when
			// needed. Names are finally qualified with the root table's name.
			var columnExpression = ColumnExpressionParsed.Create(whereClause, this);
			var rootTable = GetRootTable();
			DataTable finalTable = rootTable;

			DataView dataView = finalTable as DataView;
			if (dataView != null)
			{
				finalTable = dataView.RootTable;
			}

			foreach (var selection in columnExpression.TableSelections)
			{
				Elteno.Dxp.Data.Selections.Selection convertedSelection = ((SelectionMapperReference)SelectionsInsideWhereClausesNameMapper[selection.FullName]).Selection.GetSelection2(finalTable);

				if (dataView != null && !(convertedSelection is Elteno.Dxp.Data.Selections.IndexSetSelection))
				{
					convertedSelection = Data.Selections.Selection.CreateFromIndexSet(convertedSelection.GetIndexSet(finalTable), finalTable);
				}

				ColumnExpressionParsed expression = convertedSelection.GetParsedWhereQuery(rootTable, objectsToDispose, null);
				columnExpression = columnExpression.ReplaceSelection<ColumnExpressionParsed>(selection.SelectionName, selection.TableName, expression);
			}

			columnExpression = columnExpression.QualifyNames(rootTable.Name);
			return columnExpression.Expression;
		}

		public bool HasEmptyMarking(PlotDataConfiguration plotDataConfiguration)
		{
			return HasEmptyMarking(plotDataConfiguration, out _);
		}
		#endregion Public and Internal methods

		#region Protected and private methods

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, sourceTables);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.BaseReferences, baseReferences);
			SerializeProperty(info, context, columnMarkerToTableIdentifier);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.QueryExpression, queryExpression);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.AggregationBehavior, aggregationBehavior);
			SerializeProperty(info, context, mainTable);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GapFillingEnabled, gapFillingEnabled);
			SerializeReadOnlyProperty(info, context, PropertyNames.SelectionsOutsideWhereClausesNameMapper, selectionsOutsideWhereClausesNameMapper);
			SerializeReadOnlyProperty(info, context, PropertyNames.SelectionsInsideWhereClausesNameMapper, selectionsInsideWhereClausesNameMapper);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.OnlyOneNonInteractiveSubset, onlyOneNonInteractiveSubset);
		}

		/// <summary>
		/// Configure the data view properties
		/// </summary>
		protected override void OnConfigure()
		{
			base.OnConfigure();
			BuildColumnNameMapper();
			BuildSelectionNameMapper();
		}

		#endregion Protected and private methods

		#region Tools

		/// <summary>
		/// Trigger for the view definition
		/// </summary>
		/// <param name="node"> Node to create the trigger from </param>
		/// <returns> The resulting trigger </returns>
		private static Trigger ViewDefinitionTrigger_(DocumentNode node)
		{
			var dataViewNode = (DataView2Cxx)node;
			Trigger dataViewRefTrigger = Trigger.CreateSubTreeTrigger(dataViewNode.BaseReferences, typeof(MapperReference), MapperReference.PropertyNames.Properties);
			Trigger sourceViewsTrigger = Trigger.CreateSubTreeTrigger(dataViewNode.BaseReferences, typeof(DataView2Reference), DataView2Reference.PropertyNames.ViewDefinition);
			Trigger columnNameMapperTrigger = Trigger.CreateSubTreeTrigger(dataViewNode.BaseReferences.NameMapper, typeof(MapperReference), MapperReference.PropertyNames.Values);
			Trigger selNameMapperOTrigger = Trigger.CreateSubTreeTrigger(dataViewNode.SelectionsOutsideWhereClausesNameMapper, typeof(SelectionMapperReference), MapperReference.PropertyNames.Values);
			Trigger selNameMapperITrigger = Trigger.CreateSubTreeTrigger(dataViewNode.SelectionsInsideWhereClausesNameMapper, typeof(SelectionMapperReference), MapperReference.PropertyNames.Values);

			// Row count changes of the main table invalidate the definition. Without a main table
			// nothing is watched for rows.
			Trigger rowsTrigger = Trigger.NeverTrigger;
			DataTable mainDataTable = dataViewNode.GetMainDataTable();
			if (mainDataTable != null)
			{
				rowsTrigger = Trigger.CreatePropertyTrigger(mainDataTable, DataTable.PropertyNames.RowCount);
			}

			return Trigger.CreateCompositeTrigger(dataViewRefTrigger,
												  sourceViewsTrigger,
												  columnNameMapperTrigger,
												  rowsTrigger,
												  selNameMapperOTrigger,
												  selNameMapperITrigger);
		}

		/// <summary>
		/// Trigger for the view definition
		/// </summary>
		/// <param name="node"> Node to create the trigger from </param>
		/// <returns> The resulting trigger </returns>
		private static Trigger ViewDefinitionWithoutMarkingTrigger_(DocumentNode node)
		{
			var dataViewNode = (DataView2Cxx)node;
			Trigger dataViewRefTrigger = Trigger.CreateSubTreeTrigger(dataViewNode.BaseReferences, typeof(MapperReference), MapperReference.PropertyNames.Properties);
			Trigger sourceViewsTrigger = Trigger.CreateSubTreeTrigger(dataViewNode.BaseReferences, typeof(DataView2Reference), DataView2Reference.PropertyNames.ViewDefinition);
			Trigger columnNameMapperTrigger = Trigger.CreateSubTreeTrigger(dataViewNode.BaseReferences.NameMapper, typeof(MapperReference), MapperReference.PropertyNames.Values);
			Trigger selNameMapperITrigger = Trigger.CreateSubTreeTrigger(dataViewNode.SelectionsInsideWhereClausesNameMapper, typeof(SelectionMapperReference), MapperReference.PropertyNames.Values);
			Trigger selNameMapperOTrigger = Trigger.NeverTrigger;

			Trigger rowsTrigger = Trigger.NeverTrigger;
			DataTable mainDataTable = dataViewNode.GetMainDataTable();
			if (mainDataTable != null)
			{
				rowsTrigger = Trigger.CreatePropertyTrigger(mainDataTable, DataTable.PropertyNames.RowCount);
				// The unmarked definition depends on outside selections only when they are folded
				// into it as a separate query. That happens only for non-aggregating,
				// non-implicitly-aggregating tables without external primary keys that compute
				// marking separately.
				if (dataViewNode.aggregationBehavior == DataViewAggregationBehavior.DoNotAggregate
				    && !mainDataTable.Capabilites.PerformsImplicitAggregation
				    && mainDataTable.Capabilites.ComputeMarkingAsSeparateQuery
				    && mainDataTable.ExternalPrimaryKeyColumns == null)
				{
					selNameMapperOTrigger = Trigger.CreateSubTreeTrigger(dataViewNode.SelectionsOutsideWhereClausesNameMapper,
					                                                typeof(SelectionMapperReference), MapperReference.PropertyNames.Values);
				}
			}
			return Trigger.CreateCompositeTrigger(dataViewRefTrigger,
												  sourceViewsTrigger,
												  columnNameMapperTrigger,
												  rowsTrigger,
												  selNameMapperITrigger,
												  selNameMapperOTrigger);
		}

		/// <summary>
		/// Calculation of the view definition
		/// </summary>
		/// <param name="node"> Node to calculate the definition from </param>
		/// <returns> The resulting data view definition </returns>
		private static DataViewDefinition2 ViewDefinitionCompute_(DocumentNode node)
		{
			return ((DataView2Cxx)node).CreateViewDefinition(false);
		}

		/// <summary>
		/// Calculation of the view definition
		/// </summary>
		/// <param name="node"> Node to calculate the definition from </param>
		/// <returns> The resulting data view definition </returns>
		private static DataViewDefinition2 ViewDefinitionWithoutMarkingCompute_(DocumentNode node)
		{
			return ((DataView2Cxx)node).CreateViewDefinition(true);
		}

		/// <summary>
		/// Gets triggers for both Columns and ColumnsFallback
		/// </summary>
		/// <returns></returns>
		protected Trigger GetBaseTriggers()
		{
			Trigger dataViewRefTrigger = Trigger.CreateSubTreeTrigger(BaseReferences, typeof(MapperReference),
				MapperReference.PropertyNames.Properties, MapperReference.PropertyNames.Values);

			DataOptimizationSettings optimizationSettings = base.Context.GetService<DataOptimizationSettings>();

			Trigger resetIfSwitchingPages = Trigger.NeverTrigger;

			// Results are dropped on page switches only when the optimization setting asks for it.
			// Locale changes trigger a refresh only when the setting is on and a provider exists.
			if (optimizationSettings.DropVisualizationMemoryWhenSwitchingPages)
			{
				resetIfSwitchingPages = base.Context.GetService<IDropVisualizationMemoryTriggerProvider>().GetDropVisualizationMemoryTrigger();
			}

			Trigger refreshForLocaleChanges = Trigger.NeverTrigger;

			if (Properties.Settings.Default.DataView_RefreshForLocaleChanges)
			{
				ILocaleTriggerProvider localeManager = base.Context.GetService<ILocaleTriggerProvider>();

				if(localeManager != null)
				{
					refreshForLocaleChanges = localeManager.GetLocaleTrigger();
				}
			}

			return Trigger.CreateCompositeTrigger(dataViewRefTrigger, resetIfSwitchingPages, refreshForLocaleChanges);
		}

		/// <summary>
		/// Trigger for columns.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The resulting trigger.</returns>
		private static Trigger ColumnsTrigger_(DocumentNode node)
		{
			var dataViewNode = (DataView2Cxx)node;
			Trigger baseTrigger = dataViewNode.GetBaseTriggers();
			Trigger selTriggerO = Trigger.CreateSubTreeTrigger(dataViewNode.SelectionsOutsideWhereClausesNameMapper,
			                                              typeof(SelectionMapperReference), MapperReference.PropertyNames.Values);
			Trigger selTriggerI = Trigger.CreateSubTreeTrigger(dataViewNode.SelectionsInsideWhereClausesNameMapper,
															   typeof(SelectionMapperReference), MapperReference.PropertyNames.Values);
			Trigger defTrigger = Trigger.CreatePropertyTrigger(dataViewNode, PrivatePropertyNames.DataViewDefinition);

			return Trigger.CreateCompositeTrigger(baseTrigger, selTriggerO, selTriggerI, defTrigger);
		}

		private static Trigger GetResumeAutoZoomTrigger(DocumentNode node)
		{
			var dataViewNode = (DataView2Cxx)node;

			Trigger dataViewRefTrigger = Trigger.CreateSubTreeTrigger(dataViewNode.BaseReferences.NameMapper, typeof(MapperReference),
				MapperReference.PropertyNames.Properties, MapperReference.PropertyNames.Values);
			Trigger selNameMapperITrigger = Trigger.CreateSubTreeTrigger(dataViewNode.SelectionsInsideWhereClausesNameMapper, typeof(SelectionMapperReference), MapperReference.PropertyNames.Values);

			return Trigger.CreateCompositeTrigger(dataViewRefTrigger, selNameMapperITrigger);
		}

		/// <summary>
		/// Trigger for columns.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The resulting trigger.</returns>
		private static Trigger ColumnsWithoutMarkingTrigger_(DocumentNode node)
		{
			var dataViewNode = (DataView2Cxx)node;
			Trigger baseTrigger = dataViewNode.GetBaseTriggers();
			Trigger selTriggerI = Trigger.CreateSubTreeTrigger(dataViewNode.SelectionsInsideWhereClausesNameMapper, typeof(SelectionMapperReference), MapperReference.PropertyNames.Values);
			Trigger defTrigger = Trigger.CreatePropertyTrigger(dataViewNode, PropertyNames.DataViewDefinitionWithoutMarking);
			return Trigger.CreateCompositeTrigger(baseTrigger, selTriggerI, defTrigger);
		}

		/// <summary>
		/// Trigger for columns with marking.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The resulting trigger.</returns>
		private static Trigger ColumnsWithMarkingTrigger_(DocumentNode node)
		{
			var dataViewNode = node;
			Trigger columnsTrigger = ColumnsTrigger.Invoke(dataViewNode);
			// The marked result also depends on the fallback, the unmarked columns and the marking
			// handles themselves.
			Trigger markingTrigger = Trigger.CreatePropertyTrigger(dataViewNode,  PropertyNames.ColumnsFallback, PropertyNames.ColumnsWithoutMarking, PropertyNames.Marking);
			return Trigger.CreateCompositeTrigger(columnsTrigger, markingTrigger);
		}

		/// <summary>
		/// Calculation of columns with marking.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The resulting view handle.</returns>
		private static ViewHandle ColumnsWithMarkingCompute_(DocumentNode node)
		{
			var dataViewNode = (DataView2Cxx)node;

			DataViewDefinition2 definition = dataViewNode.ViewDefinition;
			DataViewDefinition2 definitionWithoutMarking = dataViewNode.ViewDefinitionWithoutMarking;

			// A streaming issue takes priority. The view is returned empty with that error and no
			// query is run.
			if (!String.IsNullOrEmpty(definition.StreamingIssue))
			{
				return dataViewNode.BuildEmptyTable(definition.ExpressionHandle, new StreamingNotSupportedViewHandleError(definition.StreamingIssue));
			}
			// If either definition is still waiting for data, the result is an empty table with
			// NoResultYet. IsAwaitingStreamingData checks for that error.
			if (definition.WaitingForData || definitionWithoutMarking.WaitingForData)
			{
				ViewHandleError error = new NoResultYetViewHandleError();
				return dataViewNode.BuildEmptyTable(dataViewNode.ViewDefinition.ExpressionHandle, error);
			}

			// A source view still awaiting non-marking data makes this view wait too. A source
			// view with any other error yields an empty table with no error of its own.
			foreach (DataView2 child in dataViewNode.SourceDataViews)
			{
				if (child.IsAwaitingNonMarkingStreamingData())
				{
					ViewHandleError error = new NoResultYetViewHandleError();
					return dataViewNode.BuildEmptyTable(dataViewNode.ViewDefinition.ExpressionHandle, error);
				}

				var errors = new List<ViewHandleError>();
				child.GetViewEvaluationErrors(errors);
				if (errors.Any(v => !(v is NoResultYetViewHandleError)))
				{
					return dataViewNode.BuildEmptyTable(dataViewNode.ViewDefinition.ExpressionHandle);
				}
			}

			try
			{
				// BeforeAggregation puts marking inside the main query, so the fallback handle
				// already is the result. It is cloned so this property owns its own handle.
				if (definition.MarkingMode == DataViewMarkingComputation.BeforeAggregation)
				{
					return (ViewHandle)dataViewNode.ColumnsWithMarkingFallback.Clone();
				}

				ViewHandle columnsWithoutMarking = dataViewNode.ColumnsWithoutMarking;
				// An error in the unmarked view is passed through as is, because marking cannot be
				// layered on a failed result.
				if (columnsWithoutMarking.Error != null)
				{
					return (ViewHandle)columnsWithoutMarking.Clone();
				}
				if (definition.MarkingMode == DataViewMarkingComputation.PlotViewIndexSet)
				{
					return dataViewNode.CreateViewWithIndexSetMarking();
				}
				if (definition.MarkingMode == DataViewMarkingComputation.SeparateQuery)
				{
					return dataViewNode.CreateViewWithMarkingFromSeparateQuery();
				}
				return dataViewNode.CreateViewWithMarkingAfterAggregation();
			}
			catch (QueryExecutionException e)
			{
				Log.Error("Failed to execute query.", e);
				ViewHandleError error = new InternalViewHandleError(Elteno.Dxp.Data.Properties.Resources.DataView2Cxx_InternalPlotError, String.Empty);
				return dataViewNode.BuildEmptyTable(dataViewNode.ViewDefinition.ExpressionHandle, error);
			}
		}

		/// <summary>
		/// Cubes will create the marking in a different manner if it contains implicit aggregations. This will construct either of these two methods. If the marking expression has "aggregate cached" applied twice and the expression is constant then the method will return
		/// select aggm() over () as some_name from () as result_to Max(True) as __Marking__ in one query and select G1 as some_name, G2 as some_other_name from () as result_to Max(True) as __Marking__ in one query
		/// </summary>
		/// <returns>Returns the data viewfor the marking</returns>
		private ViewHandle CreateViewWithMarkingAfterAggregation(string markingExpression, IDictionary<string, System.Collections.Generic.List<string>> tableNameToColumnsToAdd, ViewHandleError error, IEnumerable<string> warnings)
		{
			DataManager manager = base.Context.GetService<DataManager>();
			GlobalMethodRegistry globalMethodRegistry = base.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = base.Context.GetService<IDataPropertyRegistry>();
			CxxSession session = base.Context.GetService<CxxSession>();
			ViewHandle inputView = ColumnsWithoutMarking;

			StringBuilder builder = new StringBuilder();
			builder.Append("CREATE VIEW ");
			Utilities.AppendIdentifier(builder, inputView.Name);
			builder.Append(" AS SELECT ");

			string seperator = string.Empty;
			foreach (string column in inputView.ViewResult.ColumnNames)
			{
				builder.Append(seperator);
				seperator = ", ";
				// Every column is copied from the input view except __Marking__. That column is
				// replaced by markingExpression, or left out when markingExpression is null; the
				// separator has already been written by then.
				if (column != "__Marking__")
				{
					Utilities.AppendIdentifier(builder, column, inputView.Name);
					builder.Append(" AS ");
					Utilities.AppendIdentifier(builder, column);
				}
				else if (markingExpression != null)
				{
					builder.Append(markingExpression);
					builder.Append(" AS ");
					Utilities.AppendIdentifier(builder, column);
				}
			}
			builder.Append(" FROM ");
			Utilities.AppendIdentifier(builder, inputView.Name);
			CreateViewExpressionParsed viewExpression = CreateViewExpressionParsed.Create(builder.ToString());

			QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(manager, propertyRegistry);
			context.Add(inputView.ViewResult, inputView.Name);
			foreach (DataView view in SourceTablesIncludingRelated.OfType<DataView>())
			{
				context.Add(view);
			}

			if(tableNameToColumnsToAdd != null)
			{
				context.HorribleHackForFreeColumnsDoNotUse(tableNameToColumnsToAdd);
			}

			CreateViewExpressionTypeChecked createViewExpression = viewExpression.CreateTypecheckedExpression(context, inputView.Name);

			MetadataBuilder mb = new MetadataBuilder(propertyRegistry);
			mb.Add(session, globalMethodRegistry, inputView.ViewResult, inputView.Name);

			DataTable rootTable = GetRootTable();
			mb.Add(rootTable, !rootTable.IsExternal);
			if (tableNameToColumnsToAdd != null)
			{
				mb.HorribleHackForFreeColumnsDoNotUse(tableNameToColumnsToAdd);
			}

			CxxCreateViewResult viewResult = CxxCreateViewResult.Create(createViewExpression, mb.Build(), session);
			return new ViewHandle(viewResult, session, globalMethodRegistry, error, warnings);
		}

		/// <summary>
		/// Cubes will create the marking in a different manner if it contains implicit aggregations. This will construct either of these two methods. If the marking expression has "aggregate cached" applied twice and the expression is constant then the method will return
		/// select aggm() over () as some_name from () as result_to Max(True) as __Marking__ in one query and select G1 as some_name, G2 as some_other_name from () as result_to Max(True) as __Marking__ in one query
		/// </summary>
		/// <returns>Returns the data viewfor the marking</returns>
		private ViewHandle CreateViewWithMarkingAfterAggregation()
		{
			var markingExpression = ViewDefinition.MarkingExpressions.Values.FirstOrDefault();
			return CreateViewWithMarkingAfterAggregation(markingExpression, ViewDefinition.TableNameToColumnsToAdd, null, null);
		}

		private ViewHandle CreateViewWithMarkingFromSeparateQuery()
		{
			GlobalMethodRegistry globalMethodRegistry = base.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = base.Context.GetService<IDataPropertyRegistry>();
			CxxSession session = base.Context.GetService<CxxSession>();
			ViewHandle inputView = ColumnsWithoutMarking;
			ViewHandle markingResults = Marking;

			if (markingResults == null)
			{
				// Until marking results exist, every row is unmarked (False) and the NoMarkingYet
				// error is attached. IsAwaitingNonMarkingStreamingData uses that error to tell
				// this wait apart from a wait for the data itself.
				return CreateViewWithMarkingAfterAggregation("False", null, new NoMarkingYetViewHandleError(), null);
			}

			if (markingResults.Error != null)
			{
				// A failed marking query does not fail the view. Rows show as unmarked and the
				// marking error becomes a warning.
				return CreateViewWithMarkingAfterAggregation("False", null, null, new []{markingResults.Error.GetShortDisplayMessage()});
			}

			//Create a query that will return the result of the view, and "sn" the grouping results of the marking against that view
			StringBuilder builder = new StringBuilder();
			builder.Append("CREATE VIEW ");
			Utilities.AppendIdentifier(builder, inputView.Name);
			builder.Append(" AS SELECT ");

			//If there are grouping expressions we can sn them later with a simple join
			//If there are no grouping expressions we need to check if result view is empty or not instead
			IList<ParsedSelectItem> columnNamesUsedInMarkCalc = GetMarkingGroupByColumns();

			var markingViewExpress = ViewDefinitionWithoutMarking.ExpressionHandle;

			//This is the columns that will be used in the select clause for the resulting table. Normaly it will only contain the first row of each grouping, however in some cases
			//multiple rows will be included. See below for details about that.
			List<string> columnsToSelect = new List<string>();

			//Add the columns the will be selected from the view and the marking calculation
			foreach (ParsedSelectItem groupingColumn in columnNamesUsedInMarkCalc)
			{
				//The grouping expressions from the marking could be complex expressions, and not nessecerly present in the the marking table. Thus we need to make a comparison
				//for each selectItem in the input. We could do a join with the full grouping expression but then we already basically have calculated the entire query.
				var comparison = new ParsedSqlAstComparer(groupingColumn, false, false);
				var firstAggComparison = new ParsedSqlAstComparer(ParsedSelectItem.FirstAgg(groupingColumn), false, false);

				//We have to determine the order within the sabl expression the corresponding column is in since we cannot change it in the union cube expression
				bool addedName = false;
				// Each marking grouping is matched to the first view column equal to it, either
				// directly or wrapped in a first aggregation. columnsToSelect therefore stays
				// aligned index by index with columnNamesUsedInMarkCalc for the join below.
				foreach (ColumnExpressionTypeChecked inputExpr in markingViewExpress.ColumnExpressions)
				{
					ParsedSelectItem parsedExpr = inputExpr.TypecheckedSyntaxTree.Parsed;
					if (parsedExpr.Accept(comparison))
					{
						addedName = true;
						columnsToSelect.Add(ExpressionUtilities.EscapeQualifiedName(parsedExpr.ImplicitAlias, inputView.Name));
						break;
					}

					if (parsedExpr.Accept(firstAggComparison))
					{
						addedName = true;
						columnsToSelect.Add(ExpressionUtilities.EscapeQualifiedName(parsedExpr.ImplicitAlias, inputView.Name));
						break;
					}
				}
				if (!addedName)
				{
					//The group expression was not found among the existing select items. Can it be a constant that "evaporated" under the look through constants rule?
					if (groupingColumn is ParsedColumnObject parsedColumnObject && parsedColumnObject.QualifiedColumnName.Name == "__Dummy_Constant__")
					{
						columnsToSelect.Add("1");
						continue;
					}
					throw ExceptionHelper.InvalidOperation("Grouping expression '{0}' not found in query", groupingColumn);
				}
			}

			//Construct the query that will return the result to be used with the marking

			string seperator = string.Empty;
			foreach (string column in inputView.ViewResult.ColumnNames)
			{
				builder.Append(seperator);
				seperator = ", ";

				//The marking will be calculated with sn separately
				if (column != "__Marking__")
				{
					Utilities.AppendIdentifier(builder, column, inputView.Name);
					Utilities.AppendAlias(builder, column);
				}
				else
				{
					// No marking columns means nothing is marked. Min(False) keeps the column's
					// type.
					if (markingResults.ColumnCount == 0)
					{
						//Used when marking is empty
						builder.Append("Min(False)");
						Utilities.AppendAlias(builder, column);
					}
					else if (columnNamesUsedInMarkCalc.Count == 0)
					{
						//Used when there are columns in the marking but no sn group
						builder.Append("(SELECT SN(Max(");
						Utilities.AppendIdentifier(builder, column, markingResults.Name);
						builder.Append("), False) FROM ");
						Utilities.AppendIdentifier(builder, markingResults.Name);
						builder.Append(')');
						Utilities.AppendAlias(builder, column);
					}
					else
					{
						//Used when there are sn columns in the marking and after the left join
						builder.Append("SN(");
						Utilities.AppendIdentifier(builder, column, markingResults.Name);
						builder.Append(", False)");
						Utilities.AppendAlias(builder, column);
					}
				}
			}
			builder.Append(" FROM ");

			//If there are no group columns we can just return the entire row. If there are group columns we should left single match the two tables
			if (columnNamesUsedInMarkCalc.Count == 0)
			{
				Utilities.AppendIdentifier(builder, inputView.Name);
			}
			else
			{
				builder.Append('(');
				Utilities.AppendIdentifier(builder, inputView.Name);
				builder.Append(" LEFT SINGLE MATCH JOIN ");
				Utilities.AppendIdentifier(builder, markingResults.Name);
				builder.Append(" ON ");
				seperator = string.Empty;

				//All of the group columns should be compared
				foreach (var columns in columnsToSelect.Zip(columnNamesUsedInMarkCalc, Tuple.Create))
				{
					builder.Append(seperator);
					seperator = " AND ";
					builder.Append(columns.Item1);
					builder.Append(" <=> ");
					Utilities.AppendIdentifier(builder, columns.Item2.ToString(), markingResults.Name);
				}
				builder.Append(')');
			}

			var viewExpression = CreateViewExpressionParsed.Create(builder.ToString());
			var typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
			typeCheckContext.Add(inputView.ViewResult);
			typeCheckContext.Add(markingResults.ViewResult);
			typeCheckContext.HorribleHackForFreeColumnsDoNotUse(ViewDefinition.TableNameToColumnsToAdd);
			CreateViewExpressionTypeChecked createViewExpression = viewExpression.CreateTypecheckedExpression(typeCheckContext, inputView.Name);

			MetadataBuilder mb = new MetadataBuilder(base.Context.GetService<DataManager>().Properties);
			mb.Add(session, globalMethodRegistry, inputView.ViewResult, null);
			mb.Add(session, globalMethodRegistry, markingResults.ViewResult, null);
			mb.HorribleHackForFreeColumnsDoNotUse(ViewDefinition.TableNameToColumnsToAdd);

			CxxCreateViewResult viewResult = CxxCreateViewResult.Create(createViewExpression, mb.Build(), session);
			return new ViewHandle(viewResult, session, globalMethodRegistry);
		}

		private ViewHandle CreateViewWithIndexSetMarking()
		{
			GlobalMethodRegistry globalMethodRegistry = base.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = base.Context.GetService<IDataPropertyRegistry>();
			CxxSession session = base.Context.GetService<CxxSession>();
			ViewHandle inputView = ColumnsWithoutMarking;
			// This relies on exactly one outside selection being a data marking with an index set.
			// CreateViewDefinition selects PlotViewIndexSet only in that case.
			TableSelection firstSelection = QueryExpression.TableSelectionsOutsideWhereClauses.First();
			IndexSet markingIndexSet = ((DataMarkingSelection)((SelectionMapperReference)SelectionsOutsideWhereClausesNameMapper[firstSelection.FullName]).Selection).PlotViewIndexSetMarking.Mask;

			StringBuilder builder = new StringBuilder();
			builder.Append("CREATE VIEW ");
			Utilities.AppendIdentifier(builder, inputView.ViewResult.ViewName);
			builder.Append(" AS SELECT ");

			string seperator = string.Empty;

			// __Marking__ is left out of the select list. It is re-added from the index set mask
			// when the view result is created.
			foreach (string column in inputView.ViewResult.ColumnNames)
			{
				if (column != "__Marking__")
				{
					builder.Append(seperator);
					seperator = ", ";
					Utilities.AppendIdentifier(builder, column, inputView.ViewResult.ViewName);
					builder.Append(" AS ");
					Utilities.AppendIdentifier(builder, column);
				}
			}
			builder.Append(" FROM ");
			Utilities.AppendIdentifier(builder, inputView.ViewResult.ViewName);
			CreateViewExpressionParsed viewExpression = CreateViewExpressionParsed.Create(builder.ToString());

			QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
			context.Add(inputView.ViewResult);
			CreateViewExpressionTypeChecked createViewExpression = viewExpression.CreateTypecheckedExpression(context, GetMainDataTable().Name);

			MetadataBuilder mb = new MetadataBuilder(propertyRegistry);
			mb.Add(session, globalMethodRegistry, inputView.ViewResult, null);

			CxxCreateViewResult viewResult = CxxCreateViewResult.Create(createViewExpression, mb.Build(), session, markingIndexSet, "__Marking__");
			return new ViewHandle(viewResult, session, globalMethodRegistry);
		}

		/// <summary>
		/// Builds an empty table with no data
		/// </summary>
		/// <param name="expression">The expression to use for naming the columns</param>
		/// <returns>An empty data view</returns>
		protected ViewHandle BuildEmptyTable(CreateViewExpressionTypeChecked expression)
		{
			return BuildEmptyTable(expression, (ViewHandleError)null);
		}

		/// <summary>
		/// Builds an empty table with no data, but with the error
		/// </summary>
		/// <param name="expression">The expression to use for naming the columns</param>
		/// <param name="error">The error</param>
		/// <returns>An empty data view with the supplied error</returns>
		protected ViewHandle BuildEmptyTable(CreateViewExpressionTypeChecked expression, Elteno.Dxp.Data.Access.Adapters.DataAdapterError error)
		{
			return BuildEmptyTable(expression, new DataAdapterViewHandleError(error));
		}

		/// <summary>
		/// Builds an empty table with no data, but with the error
		/// </summary>
		/// <param name="expression">The expression to use for naming the columns</param>
		/// <param name="error">The error</param>
		/// <returns>An empty data view with the supplied error</returns>
		protected ViewHandle BuildEmptyTable(CreateViewExpressionTypeChecked expression, ViewHandleError error)
		{
			GlobalMethodRegistry globalMethodRegistry = base.Context.GetService<GlobalMethodRegistry>();
			CxxSession session = base.Context.GetService<CxxSession>();
			return new ViewHandle(CxxCreateViewResult.CreateEmptyTable(expression, session), session, globalMethodRegistry, error);
		}

		/// <summary>
		/// Look inside the subquery to find the original expression.
		/// </summary>
		/// <param name="inputExpr">Starting expression</param>
		/// <param name="fromPart">From part to look in.</param>
		/// <returns>Expression found inside, or the same expression as entered.</returns>
		private static ParsedSelectItem FindExpression(ParsedSelectItem inputExpr, ParsedTableDefinition fromPart)
		{
			ParsedSelectItem result = null;
			var columnObject = inputExpr as ParsedColumnObject;
			// Follows a plain column reference down through nested subqueries to the select item
			// that defines it, and stops at the first non-column expression. If no item has the
			// matching alias, the expression found so far is kept.
			for (var subquery = fromPart as ParsedSubQuery; columnObject != null && subquery != null; subquery = subquery.Query.FromClause.SourceTables as ParsedSubQuery)
			{
				var name = columnObject.QualifiedColumnName.Name;
				result = subquery.Query.SelectClause.Columns.FirstOrDefault(e => e.ImplicitAlias == name);
				if (result != null)
				{
					inputExpr = result;
					columnObject = result as ParsedColumnObject;
				}
			}
			return inputExpr;
		}

		/// <summary>
		/// Extract the child parts of the ParsedGroupByClause and create copies
		/// or create "fake" versions of them if there was no ParsedGroupByClause.
		/// </summary>
		/// <returns> New versions to replace the old ones, or an empty collection. </returns>
		private IList<ParsedSelectItem> GetMarkingGroupByColumns()
		{
			DataViewDefinition2 viewDefinition = this.ViewDefinition;
			ParsedGroupByClause groupByClause = viewDefinition.ExpressionHandle.TypecheckedSyntaxTree.Parsed.Query.GroupByClause;
			if (groupByClause != null)
			{
				// An explicit GROUP BY is used as the marking grouping. A query that aggregates
				// without one has no groupings, meaning the whole result is a single group.
				return groupByClause.GroupByColumns.ToList();
			}
			else if (viewDefinition.ExpressionHandle.ContainsAggregationMethod())
			{
				// Selection expression with aggregation methods
				return new ParsedSelectItem[] { };
			}
			DataTable dataTable = GetRootTable();

			// External primary keys define the rows; cubes group by their dimensions. Otherwise
			// the grouping is the columns referenced by the first marking expression.
			if (dataTable.ExternalPrimaryKeyColumns != null)
			{
				// Use the externally defined group by primary keys such as for the ebs prediction functions
				return dataTable.ExternalPrimaryKeyColumns.Select(dcs => ParsedSelectItem.Column(new QualifiedName(dcs.Name, dataTable.Name))).ToList<ParsedSelectItem>();
			}
			else
			{
				if (dataTable.Capabilites.PerformsImplicitAggregation)
				{
					return GetCubeDimensions().ToList();
				}
				else
				{
					return ColumnExpressionParsed.Create(viewDefinition.MarkingExpressions.Values.First(), PreprocessorContext.Empty).ColumnNamesQualified.Select(ParsedSelectItem.Column).ToList<ParsedSelectItem>();
				}
			}
		}

		/// <summary>
		/// Returns a collection with all the non aggregation metric (member) expressions in the cube marking.
		/// This will be used as or to determine the group by columns for the marking.
		/// </summary>
		/// <returns>The aggregating expressions of the view, excluding the marking column</returns>
		private IEnumerable<ParsedSelectItem> GetCubeMeasureExpressions()
		{
			DataTable dataTable = GetRootTable();
			if (!dataTable.IsExternalCube)
			{
				yield break;
			}
			foreach(var columnExpression in ViewDefinition.ExpressionHandle.TypecheckedSyntaxTree.Query.Select.Columns)
			{
				if (columnExpression.IsAggregating)
				{
					if (columnExpression.Alias?.Parsed.Name != "__Marking__")
					{
						yield return columnExpression.Parsed;
					}
				}
			}
		}

		/// <summary>
		/// Returns all the dimensional measures within a cube
		/// </summary>
		/// <returns>The non-measure columns used by the view, excluding the marking column</returns>
		private IEnumerable<ParsedSelectItem> GetCubeDimensions()
		{
			DataTable dataTable = GetRootTable();
			if (!dataTable.IsExternalCube)
			{
				return new ParsedSelectItem[] {};
			}
			var set = new HashSet<ParsedColumnObject>();
			foreach(var columnExpression in ViewDefinition.ExpressionHandle.TypecheckedSyntaxTree.Query.Select.Columns)
			{
				if (columnExpression.Alias?.Parsed.Name != "__Marking__")
				{
					var allColumnsFinder = new AllColumnsFinder();
					columnExpression.Accept(allColumnsFinder);
					// Only non-measure columns of the cube become dimensions. A set is used so a
					// column that appears in several select items is added once.
					foreach (QualifiedName expr in (allColumnsFinder.QualifiedColumnNames.Where(n => !dataTable.Columns[n.Name].Values.IsCubeMeasure)))
					{
						set.Add(ParsedSelectItem.Column(expr));
					}
				}
			}
			return set;
		}

		protected CreateViewExpressionTypeChecked GetMarkingViewExpression()
		{
			var viewDefinition = this.ViewDefinition;
			IList<ParsedSelectItem> groupings = GetMarkingGroupByColumns();
			DataTable dataTable = GetRootTable();

			StringBuilder masterQuery = new StringBuilder();
			masterQuery.Append("CREATE VIEW ");
			Utilities.AppendIdentifier(masterQuery, Name + "_Marking");
			masterQuery.Append(" AS SELECT ");
			// Aggregated views reduce the marking per group with Max(True). Non-aggregated views
			// mark each row with True.
			if (AggregationBehavior == DataViewAggregationBehavior.Aggregate)
			{
				masterQuery.Append("Max(True)");
			}
			else
			{
				masterQuery.Append("True");
			}
			Utilities.AppendAlias(masterQuery, "__Marking__");

			StringBuilder markingQuery = new StringBuilder();
			markingQuery.Append("SELECT True");
			// The inner marking query selects True under a fresh GUID alias so its select list is
			// never empty and the alias cannot clash with a real column name.
			Utilities.AppendAlias(markingQuery, Guid.NewGuid().ToString());

			ParsedTableDefinition innerQuery = viewDefinition.ExpressionHandle.TypecheckedSyntaxTree.Query.From.Parsed.SourceTables;
			List<string> columns = new List<string>();
			HashSet<string> seen = new HashSet<string>();
			foreach (var groupingColumn in groupings)
			{
				var column = groupingColumn.ToString();
				// Groupings with the same text are emitted once, because duplicate aliases would
				// break the query.
				if (seen.Add(column))
				{
					var columnExpression = new ColumnExpressionParsed(FindExpression(groupingColumn, innerQuery)).WithoutAlias(false);
					columns.Add(column);
					markingQuery.Append(", ");
					markingQuery.Append(columnExpression.PrettyPrint(null));
					Utilities.AppendAlias(markingQuery, column);

					masterQuery.Append(", ");
					Utilities.AppendIdentifier(masterQuery, column, dataTable.Name);
					Utilities.AppendAlias(masterQuery, column);
				}
			}

			HashSet<string> selectedColumns = new HashSet<string>();
			foreach (ParsedSelectItem cubeMeasure in GetCubeMeasureExpressions())
			{
				ColumnExpressionParsed pce = new ColumnExpressionParsed(cubeMeasure);
				foreach (QualifiedName name in pce.ColumnNamesQualified)
				{
					if (selectedColumns.Add(name.Name))
					{
						markingQuery.Append(", ");
						Utilities.AppendIdentifier(markingQuery, name.Name, dataTable.Name);
						Utilities.AppendAlias(markingQuery, name.Name);
					}
				}

				// Each cube measure expression is added to the outer query once, using the same
				// seen set as the groupings so it is never repeated. A GUID alias avoids name
				// collisions.
				string key = pce.WithoutAlias(false).ToString();
				if (seen.Add(key))
				{
					masterQuery.Append(", ");
					masterQuery.Append(key);
					Utilities.AppendAlias(masterQuery, Guid.NewGuid().ToString());
				}
			}

			markingQuery.Append(" FROM ");
			Utilities.AppendIdentifier(markingQuery, dataTable.Name);
			markingQuery.Append(" WHERE ");
			markingQuery.Append(viewDefinition.MarkingExpressions.Values.First());

			masterQuery.Append(" FROM (");
			masterQuery.Append(markingQuery);
			masterQuery.Append(") AS ");
			Utilities.AppendIdentifier(masterQuery, dataTable.Name);

			// GROUP BY is added only when there are groupings. Otherwise the outer query collapses
			// to one row.
			if (columns.Count > 0)
			{
				masterQuery.Append(" GROUP BY ");
				string sep = string.Empty;
				foreach (string column in columns)
				{
					masterQuery.Append(sep);
					sep = ", ";
					Utilities.AppendIdentifier(masterQuery, column, dataTable.Name);
				}
			}

			var viewExpression = CreateViewExpressionParsed.Create(masterQuery.ToString());
			var context = new QualifiedTypeCheckContext(dataTable, null);
			return viewExpression.CreateTypecheckedExpression(context, dataTable.Name);
		}

		/// <summary>
		/// Populates the given name mapper with mappings from table selection to data selections.
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="nameToAdditionalSelection">A dictionary of additional data selections.</param>
		/// <param name="nameMapper">The name mapper that will be populated by this method.</param>
		/// <param name="tableSelections">The table selections that we need data selections for.</param>
		private void PopulateNameMapper(DataManager manager, Dictionary<string, DataSelection> nameToAdditionalSelection, GenericNameMapper nameMapper,
										HashSet<TableSelection> tableSelections)
		{
			foreach (TableSelection tableSelection in tableSelections)
			{
				// Names already mapped are kept. Selections resolve against the source table whose
				// name matches, else the first source table, and through a data view to its root
				// table.
				if (!nameMapper.ContainsKey(tableSelection.FullName))
				{
					DataTable selectionTable = sourceTables.FirstOrDefault(table => table.Name == tableSelection.TableName);
					if (selectionTable == null)
					{
						// With no source tables the root table stays null.
						if (sourceTables.Count > 0)
						{
							selectionTable = sourceTables[0];
						}
					}
					DataTable rootTable = selectionTable;
					if (rootTable is DataView dataView)
					{
						rootTable = dataView.RootTable;
					}
					DataSelection selection;
					// Additional selections win over document selections of the same name. If a
					// name is found in neither, it is left unmapped.
					if (nameToAdditionalSelection.TryGetValue(tableSelection.SelectionName, out selection))
					{
						nameMapper.Add(tableSelection.FullName, SelectionMapperReference.Create(selection, rootTable));
					}
					else
					{
						selection = manager.GetSelection(tableSelection.SelectionName);
						if (selection != null)
						{
							// It is OK to not be able to find the selection
							nameMapper.Add(tableSelection.FullName, SelectionMapperReference.Create(selection, rootTable));
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the view definition.
		/// </summary>
		/// <param name="excludeMarkingFromViewDefinition">True if the marking should not be included in the view definition.</param>
		/// <returns>The resulting view definition.</returns>
		private DataViewDefinition2 CreateViewDefinition(bool excludeMarkingFromViewDefinition)
		{
			var identifierToName = new Dictionary<Guid, string>();
			var tableNameToColumnsToAdd = new Dictionary<string, List<string>>();
			foreach (DataTable relatedTable in SourceTablesIncludingRelated)
			{
				identifierToName.Add(relatedTable.Id, relatedTable.Name);
				tableNameToColumnsToAdd.Add(relatedTable.Name, new List<string>());
			}
			DataTable mainDataTable = GetRootTable();
			var disposableCollection = new DisposableCollection();
			var usedSelections = new List<Data.Selections.Selection>();

			PlotDataConfiguration configuration = GetPlotDataConfiguration();

			// A separate marking query is used only when the root table asks for it, has no
			// external primary key columns, the view does not aggregate and the root table is not
			// an external cube. In every other case the marking is folded into the main query or
			// computed after aggregation.
			bool separateQuery = PerformSeparateMarkingQuery && mainDataTable.ExternalPrimaryKeyColumns == null && aggregationBehavior == DataViewAggregationBehavior.DoNotAggregate && !mainDataTable.IsExternalCube;
			QueryExpressionParsed expression = queryExpression;
			string errorOnQueryExpression = null;
			string streamingError = null;

			if (configuration != null && !configuration.SupportsStreaming && !FeatureToggles.AllowStreamingEverywhere)
			{
				foreach (TableSelection expressionInsideWhereClauses in expression.TableSelectionsInsideWhereClauses)
				{
					if (((SelectionMapperReference)SelectionsInsideWhereClausesNameMapper[expressionInsideWhereClauses.FullName]).Selection.DependsOnStreamingData(configuration.DataTable))
					{
						streamingError = Properties.Resources.StreamingError_LimitByMarkingNotSupported;
					}
				}
			}

			expression = ApplySelectionsInsideWhereClauses(expression, configuration, disposableCollection, tableNameToColumnsToAdd, out var waitingForData, out var hasFilteringIssue);

			// Marking defaults to being computed before aggregation, inside the main query. The
			// steps below may move it to after aggregation, to the plot view index set or to a
			// separate query. Any failed conversion drops it back to BeforeAggregation.
			var markingComputation = DataViewMarkingComputation.BeforeAggregation;
			var markingMapping = new Dictionary<string, string>();

			// The definition without marking always computes marking after aggregation, so its
			// query never carries the marking predicate and does not change when the marking
			// changes.
			if (excludeMarkingFromViewDefinition)
			{
				markingComputation = DataViewMarkingComputation.AfterAggregation;
			}
			else if (configuration != null && configuration.AdditionalDataConfigurations.Count == 0)
			{
				markingComputation = DataViewMarkingComputation.AfterAggregation;
				var tableSelections = expression.TableSelectionsOutsideWhereClauses;
				// The index set shortcut needs exactly one outside selection. It must be a data
				// marking whose index set was recorded against the current view without marking. A
				// mask for any other view id would mark the wrong rows.
				if (tableSelections.Count == 1)
				{
					var tableSelection = tableSelections.First();
					if (((SelectionMapperReference)SelectionsOutsideWhereClausesNameMapper[tableSelection.FullName]).Selection is DataMarkingSelection dataMarkingSelection)
					{
						
						var index = dataMarkingSelection.PlotViewIndexSetMarking;
						if (index != null)
						{
							CxxTableId plotViewId = index.PlotViewId;
							ViewHandle viewHandle = TryGetCxxViewHandleWithoutMarking();
							if (viewHandle != null && plotViewId.Equals(viewHandle.ViewResult.ViewId))
							{
								markingComputation = DataViewMarkingComputation.PlotViewIndexSet;
							}
						}
					}
				}

				if (markingComputation != DataViewMarkingComputation.PlotViewIndexSet)
				{
					foreach (TableSelection tableSelection in tableSelections)
					{
						Data.Selections.Selection selection = ((SelectionMapperReference)SelectionsOutsideWhereClausesNameMapper[tableSelection.FullName]).Selection.GetSelection2(mainDataTable);
						if (selection.IsValid)
						{
							// With only one non-interactive subset the marking is mapped to the
							// constant False rather than converted to a where query.
							if (onlyOneNonInteractiveSubset)
							{
								markingMapping.Add(tableSelection.SelectionName, "False");
							}
							else
							{
								// Remove all the push down selections since they are incorporated into the prediction, not applied as part as the outer query
								foreach (Data.Selections.Selection removeSubSelection in usedSelections)
								{
									selection = selection.RemoveSubSelection(removeSubSelection);
								}
								// Try to convert into sabl
								if (!selection.TryGetWhereQuery(this, configuration, disposableCollection,
									(name, dt, _, __) => tableNameToColumnsToAdd[name.TableName].Add(name.Name),
									out var tryExpression))
								{
									// Cannot extract where clauses
									markingComputation = DataViewMarkingComputation.BeforeAggregation;
									break;
								}
								else
								{
									markingMapping.Add(tableSelection.SelectionName, tryExpression);
								}
							}
						}
					}
					// Post-aggregation marking handles exactly one mapped expression. Zero
					// mappings (all selections invalid) or two or more fall back to marking inside
					// the query.
					if (markingMapping.Count != 1)
					{
						markingComputation = DataViewMarkingComputation.BeforeAggregation;
					}
				}
			}

			// Every outside selection is replaced in the expression below. When marking is not
			// BeforeAggregation the replacement is the constant False, and the real marking comes
			// from markingMapping or from a separate query.
			foreach (TableSelection tableSelection in expression.TableSelectionsOutsideWhereClauses)
			{
				DataSelection selection = ((SelectionMapperReference)SelectionsOutsideWhereClausesNameMapper[tableSelection.FullName]).Selection;

				// Only the first streaming error is kept. An error already set by a limiting
				// selection inside a where clause takes precedence.
				if (configuration != null && !configuration.SupportsStreaming && string.IsNullOrEmpty(streamingError) && selection.DependsOnStreamingData(configuration.DataTable) && !FeatureToggles.AllowStreamingEverywhere)
				{
					streamingError = Properties.Resources.StreamingError_MarkingNotSupported;
				}

				Data.Selections.Selection convertedSelection = selection.GetSelection2(mainDataTable);

				ColumnExpressionParsed fixedSelection;
				if (!convertedSelection.IsValid)
				{
					SelectionValidity validity = convertedSelection.Validity;
					fixedSelection = convertedSelection.GetParsedWhereQuery(mainDataTable, disposableCollection, null);
					// If the no data then we need to use the cxx api for that
					if (validity == SelectionValidity.NoDataYet)
					{
						markingComputation = DataViewMarkingComputation.SeparateQuery;
					}
					else
					{
						errorOnQueryExpression = Properties.Resources.ViewEvaluationWarning_MarkingCouldNotBeCreated;
					}
				}
				else if (!mainDataTable.Capabilites.SupportsMarkingExpression(convertedSelection, out var markingError))
				{
					errorOnQueryExpression = markingError;
					fixedSelection = new ColumnExpressionParsed(ParsedSelectItem.False);
					if (markingMapping.ContainsKey(tableSelection.SelectionName))
					{
						markingMapping[tableSelection.SelectionName] = "False";
					}
				}
				else
				{
					fixedSelection = convertedSelection.GetParsedWhereQuery(mainDataTable, disposableCollection, null);
					if (!fixedSelection.IsValid)
					{
						// Might be a type error among other things
						if (markingComputation == DataViewMarkingComputation.PlotViewIndexSet)
						{
							//Optimizations does not support interactive marked groups
							markingComputation = DataViewMarkingComputation.BeforeAggregation;
						}

						errorOnQueryExpression = fixedSelection.ErrorDisplayMessage;
						fixedSelection = new ColumnExpressionParsed(ParsedSelectItem.False);
						if (markingMapping.ContainsKey(tableSelection.SelectionName))
						{
							markingMapping[tableSelection.SelectionName] = "False";
						}
					}
					else
					{
						// A marking column is flagged to be added only for tables that do not
						// already contain it. Unqualified names are checked against every source
						// table.
						foreach (QualifiedName qualifiedName in fixedSelection.GetQualifiedColumnNames(false))
						{
							foreach (DataTable relatedTable in sourceTables)
							{
								if (!qualifiedName.HasTableName || relatedTable.Name == qualifiedName.TableName)
								{
									if (!relatedTable.ContainsColumn(qualifiedName.Name))
									{
										tableNameToColumnsToAdd[relatedTable.Name].Add(qualifiedName.Name);
									}
								}
							}
						}

						if (PerformSeparateMarkingQuery)
						{
							// The marking's columns are added to the select list so the separate
							// marking query can be joined back against them.
							if (separateQuery)
							{
								// We need to adjust the number when using the separate query of the number of rows. This error will only occurr if cpu pushdown is not possible.
								expression = expression.AddSelectColumns(fixedSelection.ColumnNamesQualified);
							}
							// Unless marking is already post-aggregation, the marking filter is
							// combined with every where-clause filter of the main query, each
							// wrapped in parentheses and joined with AND. The marking query then
							// sees only rows the view keeps. For example, marking "A > 1" and
							// where "B = 2" give "(A > 1) AND (B = 2)".
							if (markingComputation != DataViewMarkingComputation.AfterAggregation)
							{
								var whereExtractor = new WhereExpressionsExtractor();
								expression.SyntaxTree.Accept(whereExtractor);
								var filters = new[] {fixedSelection.Expression}.Concat(whereExtractor.Expressions);
								markingMapping[tableSelection.SelectionName] = string.Join(" AND ", filters.Select(f => $"({f})"));
								markingComputation = DataViewMarkingComputation.SeparateQuery;
								fixedSelection = new ColumnExpressionParsed(ParsedSelectItem.False);
							}
						}
					}

				}
				if (markingComputation != DataViewMarkingComputation.BeforeAggregation)
				{
					fixedSelection = new ColumnExpressionParsed(ParsedSelectItem.False);
				}
				// This replacement targets only the outside-where occurrence, as set by the last
				// two arguments. The inside-where occurrences were already replaced in
				// ApplySelectionsInsideWhereClauses.
				expression = expression.ReplaceSelection<QueryExpressionParsed>(tableSelection.SelectionName, tableSelection.TableName, fixedSelection, false, true);
			}

			// Every column the expression references on a related table is recorded, without
			// duplicates, so the free column list carries the full column set for each table.
			foreach (DataTable relatedTable in SourceTablesIncludingRelated)
			{
				//DataView hacking free columns can never match a table. (Table.Name is horrible!!)
				string tableName = relatedTable.Name;
				var tableColumnsToAdd = tableNameToColumnsToAdd[tableName];
				foreach (QualifiedName qualifiedColumn in expression.ColumnNamesQualified)
				{
					if (!qualifiedColumn.HasTableName || tableName == qualifiedColumn.TableName)
					{
						if (relatedTable.ContainsColumn(qualifiedColumn.Name) && !tableColumnsToAdd.Contains(qualifiedColumn.Name))
						{
							tableColumnsToAdd.Add(qualifiedColumn.Name);
						}
					}
				}
				// in case we dont have any columns, add one to make sure we get the right rowcount
				if (tableColumnsToAdd.Count == 0 && relatedTable.Columns.Count > 0)
				{
					foreach (DataColumn column in relatedTable.Columns)
					{
						if (!column.IsHierarchyColumn)
						{
							tableColumnsToAdd.Add(column.Name);
							break;
						}
					}
				}
			}

			Dictionary<string, List<string>> markerToExtraColumns = MarkerToExtraColumns(identifierToName, tableNameToColumnsToAdd);
			expression = expression.ReplaceFreeColumnMarkers(markerToExtraColumns);

			// Marking that is not computed inside the query lets the main query be cached, since
			// marking changes then do not alter its text.
			if (markingComputation != DataViewMarkingComputation.BeforeAggregation)
			{
				expression = expression.WithCaching();
			}
			return new DataViewDefinition2(GetMainDataTable().Name, GetName(), expression, SourceTablesIncludingRelated, SourceDataViews, HierarchyTables, HierarchyTablesInOverExpressions, base.Context.GetService<DataManager>(), base.Context.GetService<IDataPropertyRegistry>(),
										   aggregationBehavior, tableNameToColumnsToAdd, disposableCollection, markingComputation, markingMapping, gapFillingEnabled, hasFilteringIssue, errorOnQueryExpression, waitingForData, streamingError);
		}

		/// <summary>
		/// Enriches the given SABL expression with calls to the where-trick function for selections referenced inside where clauses.
		/// </summary>
		/// <param name="queryExpression"> The original SABL expression </param>
		/// <param name="plotDataConfiguration"> The visualization data configuration. </param>
		/// <param name="disposableCollection"> A disposable collection that needs to live while the enriched expression is alive </param>
		/// <param name="tableNameToColumnsToAdd"> Map of columns to add to tables </param>
		/// <param name="waitingForData"> Is some data source waiting for data? </param>
		/// <param name="hasFilteringIssue"> Has the filtered result been cleared because uncomputable filtering expressions occurred? </param>
		/// <returns></returns>
		private QueryExpressionParsed ApplySelectionsInsideWhereClauses(QueryExpressionParsed queryExpression, PlotDataConfiguration plotDataConfiguration, DisposableCollection disposableCollection, Dictionary<string, List<string>> tableNameToColumnsToAdd, out bool waitingForData, out bool hasFilteringIssue)
		{
			DataTable mainDataTable = GetRootTable();
			waitingForData = false;
			hasFilteringIssue = false;

			// If the marking expression became sends False the optimized calculation would fail (e.g. when there's a JOIN SINGLE MATCH)
			bool hasEmptyMarking = HasEmptyMarking(plotDataConfiguration, out var combinationMethodIsAnd);
			QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(mainDataTable.Context.GetService<DataManager>());
			foreach (DataTable table in sourceTables.OfType<DataView>())
			{
				// Instead of adding all source tables we should add only the referenced tables and columns (legacy-behavior: all the tables are added).
				context.Add(table);
			}
			foreach (DataView2 view in SourceDataViews.Where(v => !context.ContainsTable(v.Name)))
			{
				context.Add(view);
			}
			foreach (TableSelection expressionInsideWhereClauses in queryExpression.TableSelectionsInsideWhereClauses)
			{
				string selectionName = expressionInsideWhereClauses.SelectionName;
				DataSelection selection = ((SelectionMapperReference)SelectionsInsideWhereClausesNameMapper[expressionInsideWhereClauses.FullName]).Selection;
				foreach (DataTable sourceTable in sourceTables)
				{
					DataTable finalTable = sourceTable;
					if (finalTable is DataView dataView)
					{
						finalTable = dataView.RootTable;
					}
					var convertedSelection = selection.GetSelection2(finalTable);
					if (!convertedSelection.IsValid)
					{
						// An invalid selection filters to False. NoDataYet also sets
						// waitingForData so the view reports that it is awaiting data rather than
						// showing an empty result.
						if (convertedSelection.Validity == SelectionValidity.NoDataYet)
						{
							waitingForData = true;
						}
						hasFilteringIssue = true;

						queryExpression = queryExpression.ReplaceSelection<QueryExpressionParsed>(selectionName, sourceTable.Name, new ColumnExpressionParsed(ParsedSelectItem.False), true, false);
					}
					else
					{
						// Partial selections over a data view are materialised as an index set on
						// the root table, so the where query is evaluated against root rows. Full
						// and empty selections skip this step.
						if (sourceTable is DataView && !(convertedSelection is Data.Selections.IndexSetSelection) && !convertedSelection.IsFull() &&
							!convertedSelection.IsEmpty())
						{
							convertedSelection = Data.Selections.Selection.CreateFromIndexSet(convertedSelection.GetIndexSet(finalTable), finalTable);
						}

						if (selection is DataMarkingSelection && plotDataConfiguration != null)
						{
							bool containsSelection = plotDataConfiguration.SelectionConfigurations.
								Any(configuration => configuration.DetailMarkings.Contains(selection));

							// An empty detail marking is dropped (set to True) only when the
							// configuration allows ignoring markings and the markings are ANDed or
							// all empty.
							if (containsSelection && ((combinationMethodIsAnd) || hasEmptyMarking) &&
							    plotDataConfiguration.AllowIgnoreMarkingSelections && convertedSelection.IsEmpty())
							{
								queryExpression = queryExpression.ReplaceSelection<QueryExpressionParsed>(selectionName, sourceTable.Name, new ColumnExpressionParsed(ParsedSelectItem.True), true, false);
								continue;
							}
						}
						//Convert into sabl
						var finalExpression = convertedSelection.GetParsedWhereQuery(sourceTable, disposableCollection, (name, dt, _, origin) => context.AddAdditionalColumn(name, dt.DefaultProperties, origin));

						// Verify expression
						if (!finalExpression.IsValid)
						{
							hasFilteringIssue = true;
							queryExpression = queryExpression.ReplaceSelection<QueryExpressionParsed>(selectionName, sourceTable.Name, new ColumnExpressionParsed(ParsedSelectItem.False), true, false);
						}
						else
						{
							// A type-check failure is treated like an invalid expression. The
							// selection becomes False and hasFilteringIssue is set, rather than
							// the exception propagating.
							try
							{
								finalExpression.CreateTypecheckedExpression(context, sourceTable.Name);
							}
							catch (Data.Exceptions.ExpressionTypeException)
							{
								hasFilteringIssue = true;
								queryExpression = queryExpression.ReplaceSelection<QueryExpressionParsed>(selectionName, sourceTable.Name, new ColumnExpressionParsed(ParsedSelectItem.False), true, false);
								continue;
							}
							foreach (QualifiedName qualifiedName in finalExpression.GetQualifiedColumnNames(false))
							{
								foreach (DataTable relatedTable in SourceTablesIncludingRelated)
								{
									//DataView hacking free columns can never match a table. (Table.Name is horrible!!)
									if (!qualifiedName.HasTableName || relatedTable.Name == qualifiedName.TableName)
									{
										if (!relatedTable.ContainsColumn(qualifiedName.Name))
										{
											tableNameToColumnsToAdd[relatedTable.Name].Add(qualifiedName.Name);
										}
									}
								}
							}

							queryExpression = queryExpression.ReplaceSelection<QueryExpressionParsed>(selectionName, sourceTable.Name, finalExpression, true, false);
							// On the main table the selection is also replaced under the main
							// table's name, so the predicate is found even when the table is
							// referred to by an alias.
							if (sourceTable == mainDataTable)
							{
								// hack to be able to find free columns that ae not hijacked due to aliasing, needed for aggregated external datatables in cubes
								queryExpression = queryExpression.ReplaceSelection<QueryExpressionParsed>(selectionName, mainDataTable.Name, finalExpression, true, false);
							}
						}
					}
				}
			}
			return queryExpression;
		}

		protected PlotDataConfiguration GetPlotDataConfiguration()
		{
			IPlotDataConfigurationProvider plotDataConfigurationProvider = base.Context.GetService<IPlotDataConfigurationProvider>();
			if (plotDataConfigurationProvider == null)
			{
				return null;
			}
			return plotDataConfigurationProvider.DataConfiguration;
		}

		/// <summary>
		/// Counts detail markings inside where clauses for tables named in the query and how many
		/// are empty. Only the first selection configuration that has detail markings decides the
		/// result. Intersection means any empty marking counts as empty. Otherwise all markings
		/// must be empty: 2 of 2 empty is true, 1 of 2 is false, and 0 markings is false.
		/// </summary>
		private bool HasEmptyMarking(PlotDataConfiguration plotDataConfiguration, out bool combinationMethodIsAND)
		{
			combinationMethodIsAND = false;
			int markingCount = 0;
			int emptyMarkingCount = 0;
			foreach (TableSelection expressionInsideWhereClauses in queryExpression.TableSelectionsInsideWhereClauses)
			{
				DataSelection selection = ((SelectionMapperReference)SelectionsInsideWhereClausesNameMapper[expressionInsideWhereClauses.FullName]).Selection;

				foreach (DataTable sourceTable in sourceTables)
				{
					if (expressionInsideWhereClauses.TableName == sourceTable.Name)
					{
						DataTable finalTable = sourceTable;
						if (finalTable is DataView dataView)
						{
							finalTable = dataView.RootTable;
						}
						if (selection is DataMarkingSelection && plotDataConfiguration != null)
						{
							var convertedSelection = selection.GetSelection2(finalTable);

							bool containsSelection = plotDataConfiguration.SelectionConfigurations.
								Any(configuration => configuration.DetailMarkings.Contains(selection));

							if (containsSelection)
							{
								markingCount++;

								if (convertedSelection.IsEmpty())
								{
									emptyMarkingCount++;
								}
							}
						}
					}
				}
			}

			bool hasEmptyMarking = false;
			if (plotDataConfiguration != null)
			{
				foreach (var configuration in plotDataConfiguration.SelectionConfigurations)
				{
					if (configuration.DetailMarkings.Count > 0)
					{
						if (configuration.MarkingCombinationMethod == DataSelectionCombinationMethod.Intersection)
						{
							hasEmptyMarking = emptyMarkingCount > 0;

							if (plotDataConfiguration.AllowIgnoreMarkingSelections)
							{
								combinationMethodIsAND = true;
							}
							break;
						}
						else
						{
							hasEmptyMarking = markingCount > 0 && emptyMarkingCount == markingCount;
							break;
						}
					}
				}
			}
			return hasEmptyMarking;
		}

		/// <summary>
		/// Applies a mapping to the marker to extra columns dictionary.
		/// </summary>
		/// <param name="identifierToName">The mapping from the identifier to the new value.</param>
		/// <param name="tableNameToColumnsToAdd"></param>
		/// <returns>A new dictionary with the new value.</returns>
		private Dictionary<string, List<string>> MarkerToExtraColumns(Dictionary<Guid, string> identifierToName, Dictionary<string, List<string>> tableNameToColumnsToAdd)
		{
			var ret = new Dictionary<string, List<string>>();
			foreach (KeyValuePair<string, Guid> pair in columnMarkerToTableIdentifier)
			{
				string name;
				List<string> extraToAdd;
				if (identifierToName.TryGetValue(pair.Value, out name) && tableNameToColumnsToAdd.TryGetValue(name, out extraToAdd))
				{
					ret[pair.Key] = extraToAdd;
				}
			}
			return ret;
		}

		/// <summary>
		/// Gets the name of the owner owning this data view.
		/// </summary>
		/// <returns>The name or "Unkown Visualization"</returns>
		protected string GetOwningVisualizationName()
		{
			string owningVisualizationName = "Unknown Visualization";
			DocumentNode owner = base.Context.GetAncestor<DocumentNode>();
			while (owner != null)
			{
				var titled = owner as ITitledItem;
				if (titled != null)
				{
					owningVisualizationName = titled.Title;
					break;
				}
				owner = owner.Context.GetAncestor<DocumentNode>();
			}
			return owningVisualizationName;
		}

		/// <summary>
		/// Initialize the non serializable runtime properties
		/// </summary>
		/// <param name="viewDefinitionWithoutMarking">Dataview view definition property</param>
		/// <param name="viewDefinition">Data view definition property</param>
		/// <param name="calculationResultWithMarking">CalculationHandle property</param>
		private void InitRuntimeProperties(out RuntimeProperty<DataViewDefinition2> viewDefinitionWithoutMarking, out RuntimeProperty<DataViewDefinition2> viewDefinition, out RuntimeProperty<ViewHandle> calculationResultWithMarking)
		{
			// Value changes are relayed as view invalidations using the same trigger as the
			// columns.
			CreateEventRelay(DataView2.PropertyNames.Values, ColumnsTrigger, EventRelayMode.PropagateEventsInAffectedViews);

			CreateRuntimeProperty(PropertyNames.DataViewDefinitionWithoutMarking, out viewDefinitionWithoutMarking, ViewDefinitionWithoutMarkingTrigger, ViewDefinitionWithoutMarkingCompute);
			CreateRuntimeProperty(PrivatePropertyNames.DataViewDefinition, out viewDefinition, ViewDefinitionTrigger, ViewDefinitionCompute);
			CreateRuntimeProperty<ViewHandle>(DataView2.PropertyNames.Columns, out calculationResultWithMarking, ColumnsWithMarkingTrigger, ColumnsWithMarkingCompute);

			CreateEventRelay(PropertyNames.ResumeAutoZoom, GetResumeAutoZoomTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		/// <summary>
		/// Builds the selection name mapper
		/// </summary>
		private void BuildSelectionNameMapper()
		{
			var nameToAdditionalSelection = new Dictionary<string, DataSelection>();
			// Only the first additional selection with a given name is kept.
			foreach (DataSelection selection in AdditionalSelections)
			{
				if (!nameToAdditionalSelection.ContainsKey(selection.Name))
				{
					nameToAdditionalSelection.Add(selection.Name, selection);
				}
			}

			DataManager manager = base.Context.GetService<DataManager>();
			PopulateNameMapper(manager, nameToAdditionalSelection, SelectionsOutsideWhereClausesNameMapper, queryExpression.TableSelectionsOutsideWhereClauses);
			PopulateNameMapper(manager, nameToAdditionalSelection, SelectionsInsideWhereClausesNameMapper, queryExpression.TableSelectionsInsideWhereClauses);
		}

		/// <summary>
		/// Ensures that the external mapper is populated.
		/// </summary>
		private void BuildColumnNameMapper()
		{
			QueryExpressionParsed expressionWithQualifiedNames = queryExpression.QualifyNames(GetMainDataTable().Name);
			BaseReferences.NameMapper.Add(expressionWithQualifiedNames, SourceTablesIncludingRelated.ToList(), GetMainDataTable().Name);
		}

		/// <summary>
		/// Collects the expressions of all where clauses, skipping scalar sub queries.
		/// </summary>
		private sealed class WhereExpressionsExtractor : ParsedSqlAstVisitor
		{
			public List<string> Expressions { get; } = new List<string>();

			public override void Visit(ParsedScalarSubQuery scalarSubQuery)
			{
				// Noop for scalar sub quries since we dont want to go the these sub queries
			}

			public override void Visit(ParsedWhereClause whereClause)
			{
				Expressions.Add(whereClause.Statement.PrettyPrint());
				base.Visit(whereClause);
			}
		}
		#endregion Tools
	}

	#endregion
}
