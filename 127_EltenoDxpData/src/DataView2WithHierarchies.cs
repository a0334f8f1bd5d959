/*
 * Wraps a main data view and adds one hierarchy column per axis, built from per-axis hierarchy
 * tables, plus feature maps over those hierarchies. Most data-view queries are forwarded to the
 * main view. Hierarchy columns are not stored. A runtime property computes them from the axis
 * definitions, the stored hierarchy expressions and the referenced views, and declares a
 * dependency on the referenced views. The constructor copies all inputs into undoable properties.
 * The deserialization constructor restores them by property name, and both then call
 * InitRuntimeProperties to rebuild the non-serialized cache and event relays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data
{
	[Serializable]
	[InternalNotPersistedAttribute]
	[NotPersisted]
	internal class DataView2WithHierarchies : DataView2
	{
		public new abstract class PropertyNames : DataView2.PropertyNames
		{
			protected PropertyNames()
			{
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// Keys for the stored state. CachedResults names the runtime property, which is
			/// computed and never serialized.
			/// </summary>
			public static readonly PropertyName MainTable = CreatePropertyName("MainTable");
			public static readonly PropertyName HierarchyTables = CreatePropertyName("HierarchyTables");
			public static readonly PropertyName AxisDefinitions = CreatePropertyName("AxisDefinitions");
			public static readonly PropertyName AxisNameToColumnNameIndex = CreatePropertyName("AxisNameToColumnNameIndex");
			public static readonly PropertyName FeatureMaps = CreatePropertyName("FeatureMaps");
			public static readonly PropertyName BaseMapConfiguration = CreatePropertyName("BaseMapConfiguration");
			public static readonly PropertyName CachedResults = CreatePropertyName("CachedResults");
			public static readonly PropertyName FeatureMapTables = CreatePropertyName("FeatureMapTables");
			public static readonly PropertyName Expressions = CreatePropertyName("Expressions");
		}

		private readonly UndoableProperty<DataView2Reference> mainView;
		/// <summary>
		/// Keyed by AxisInformation.Name, so the same axis names used in axisNameToLevelNames and
		/// expressions must find their table here.
		/// </summary>
		private readonly UndoableDictionary<string, DataView2Reference> hierarchyTables;
		/// <summary>
		/// The list order fixes the order of the extra columns after the main view's columns, as
		/// used by GetColumnNames and GetColumn(int), and the order in which hierarchies are built.
		/// </summary>
		private readonly UndoableList<Pair<string, ImmutableList<string>>> axisNameToLevelNames;
		/// <summary>
		/// Holds one entry per axis, filled in step with axisNameToLevelNames. It is searched by
		/// axis name in CachedResultsCompute_ rather than by position.
		/// </summary>
		private readonly UndoableList<Pair<string, int>> axisNameToColumnNameIndex;
		private readonly UndoableDictionary<string, FeatureMapDefinition> featureMapDefinitions;
		private readonly UndoableDictionary<string, DataView2Reference> featureMapTables;
		private readonly BaseMapConfiguration baseMapConfiguration;
		/// <summary>
		/// Holds only the expression text of each HierarchyExpressionParsed, and
		/// CachedResultsCompute_ parses it again for each axis.
		/// </summary>
		private readonly ImmutableDictionary<string, string> expressions;

		/// <summary>
		/// Not serialized: every constructor recreates it through InitRuntimeProperties, and its
		/// value is rebuilt on demand.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<CachedResults> cachedResults;

		private static readonly StatelessDependencyDeclarer CachedResultsTrigger = CachedResultsTrigger_;

		private static readonly StatelessPropertyComputer<CachedResults> CachedResultsCompute = CachedResultsCompute_;

		/// <summary>
		/// The base view gets no data selections, because columns and rows come from the main view.
		/// In the dictionaries, a repeated key overwrites the earlier entry.
		/// </summary>
		public DataView2WithHierarchies(string name, DataView2 mainView, Dictionary<AxisInformation, DataView2> hierarchyTables, Dictionary<string, (IList<string>, int)> axisNameToLevelNamesAndColumnNamesLevel, Dictionary<string, DataView2> featureMapTables, IList<FeatureMapDefinition> featureMapDefinitions, BaseMapConfiguration baseMapConfiguration, DataViewType dataViewType, Dictionary<string, HierarchyExpressionParsed> expressions)
			: base(name, Array.Empty<DataSelection>(), dataViewType)
		{
			CreateProperty(PrivatePropertyNames.MainTable, out this.mainView, new DataView2Reference(mainView));
			CreateProperty<string, DataView2Reference>(PrivatePropertyNames.HierarchyTables, out this.hierarchyTables);
			CreateProperty(PrivatePropertyNames.AxisDefinitions, out axisNameToLevelNames);
			CreateProperty(PrivatePropertyNames.AxisNameToColumnNameIndex, out axisNameToColumnNameIndex);
			CreateProperty<string, FeatureMapDefinition>(PrivatePropertyNames.FeatureMaps, out this.featureMapDefinitions);
			CreateProperty<string, DataView2Reference>(PrivatePropertyNames.FeatureMapTables, out this.featureMapTables);
			var exprBuilder = new ImmutableDictionaryBuilder<string, string>();
			foreach (var pair in expressions)
			{
				exprBuilder.Add(pair.Key, pair.Value.Expression);
			}
			CreateReadOnlyProperty(PrivatePropertyNames.Expressions, exprBuilder.Build(), out this.expressions);

			foreach (var entry in hierarchyTables)
			{
				this.hierarchyTables[entry.Key.Name] = new DataView2Reference(entry.Value);
			}
			foreach (var def in featureMapDefinitions)
			{
				this.featureMapDefinitions[def.Name] = def;
			}
			// Both axis lists are appended in the same iteration, so entry i of each refers to the
			// same axis.
			foreach (var anColNI in axisNameToLevelNamesAndColumnNamesLevel)
			{
				axisNameToLevelNames.Add(Pair.Create(anColNI.Key, new ImmutableList<string>(anColNI.Value.Item1)));
				axisNameToColumnNameIndex.Add(Pair.Create(anColNI.Key, anColNI.Value.Item2));
			}
			foreach (var fmEntry in featureMapTables)
			{
				this.featureMapTables[fmEntry.Key] = new DataView2Reference(fmEntry.Value);
			}
			// Stored as a plain field and written with SerializeReadOnlyProperty in GetObjectData,
			// so it round-trips without being undoable.
			this.baseMapConfiguration = baseMapConfiguration;
			// Runs after every stored property exists, because the cache computation and triggers
			// read them.
			InitRuntimeProperties(out cachedResults);
		}

		/// <summary>
		/// Each property is read back by its PropertyName. That is why the order here may differ
		/// from the write order in GetObjectData.
		/// </summary>
		public DataView2WithHierarchies(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.MainTable, out mainView);
			DeserializeProperty<string, DataView2Reference>(info, context, PrivatePropertyNames.HierarchyTables, out hierarchyTables);
			DeserializeProperty(info, context, PrivatePropertyNames.AxisDefinitions, out axisNameToLevelNames);
			DeserializeProperty(info, context, PrivatePropertyNames.AxisNameToColumnNameIndex, out axisNameToColumnNameIndex);
			DeserializeProperty<string, FeatureMapDefinition>(info, context, PrivatePropertyNames.FeatureMaps, out featureMapDefinitions);
			DeserializeProperty<string, DataView2Reference>(info, context, PrivatePropertyNames.FeatureMapTables, out featureMapTables);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.BaseMapConfiguration, out baseMapConfiguration);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Expressions, out expressions);
			InitRuntimeProperties(out cachedResults);
		}

		public DataView2 MainView
		{
			get { return mainView.Value.Reference; }
		}

		public override Trigger GetViewDefinitionTrigger()
		{
			return MainView.GetViewDefinitionTrigger();
		}

		public DataView2 GetHierarchyTable(string name) => hierarchyTables[name].Reference;

		/// <summary>
		/// Unlike IsEvaluated, streaming status also considers every hierarchy table, because
		/// hierarchy columns are built from them.
		/// </summary>
		public override bool IsAwaitingStreamingData() => MainView.IsAwaitingStreamingData() || hierarchyTables.Any(h => h.Value.Reference.IsAwaitingStreamingData());

		public override bool IsAwaitingNonMarkingStreamingData() => MainView.IsAwaitingNonMarkingStreamingData() || hierarchyTables.Any(h => h.Value.Reference.IsAwaitingNonMarkingStreamingData());

		public override bool IsEvaluated() => MainView.IsEvaluated();

		public override void ForceComputation() => MainView.ForceComputation();

		public override StreamingSubscriptionHandle SubscribeToStreamingData() => MainView.SubscribeToStreamingData();

		public override CxxCreateViewResult GetCxxViewResult() => MainView.GetCxxViewResult();

		public override ViewHandle GetViewHandle() => MainView.GetViewHandle();

		public override string ConvertWhereClause(string whereClause, DisposableCollection objectsToDispose) => MainView.ConvertWhereClause(whereClause, objectsToDispose);

		/// <summary>
		/// The name is resolved through GetColumn(string), so it works for axis names whose
		/// hierarchy is in the cache.
		/// </summary>
		public override IEnumerable<object[]> GetHierarchyKeySet(string hierarchyName) => DataColumn.GetImplementationHierarchy(GetColumn(hierarchyName)).GetNodePathKeys();

		/// <summary>
		/// For example, a main view with 5 columns and 2 axes reports 7 columns.
		/// </summary>
		public override int GetColumnCount() => MainView.GetColumnCount() + axisNameToLevelNames.Count;

		public override IList<string> GetColumnNames()
		{
			return MainView.GetColumnNames().Concat(axisNameToLevelNames.Select(p => p.First)).ToList();
		}

		public override int GetRowCount() => MainView.GetRowCount();

		/// <summary>
		/// Returns null when no base map is configured. Only the root-table path receives
		/// objectsToDispose.
		/// </summary>
		public BaseMap2 CreateBaseMap(DisposableCollection objectsToDispose)
		{
			if (baseMapConfiguration == null)
			{
				return null;
			}
			if (HasDirectRootTable())
			{
				return baseMapConfiguration.CreateRootTableMap(GetRootTable(), this, objectsToDispose);
			}
			return baseMapConfiguration.CreateBaseMap(MainView.GetBaseTable(), this);
		}

		/// <summary>
		/// A name counts as a column when it is a main-view column or has a hierarchy table, which
		/// is keyed by the same axis names as the cached hierarchies.
		/// </summary>
		public override bool ContainsColumn(string name) => MainView.ContainsColumn(name) || hierarchyTables.ContainsKey(name);

		public override IDataColumn GetColumn(int index)
		{
			if (index < MainView.GetColumnCount())
			{
				return MainView.GetColumn(index);
			}
			// Example: with 5 main columns, index 6 gives hidx 1, the second axis in
			// axisNameToLevelNames.
			var hidx = index - MainView.GetColumnCount();
			var name = axisNameToLevelNames[hidx];
			return new CachedHierarchyColumn(cachedResults.Value.GetHierarchy(name.First));
		}

		public override IDataColumn GetColumn(string name)
		{
			if (MainView.ContainsColumn(name))
			{
				return MainView.GetColumn(name);
			}
			// Reading cachedResults.Value may trigger computation of every hierarchy. An unknown
			// name throws KeyNotFoundException from the cache dictionary.
			return new CachedHierarchyColumn(cachedResults.Value.GetHierarchy(name));
		}

		public override ImmutableDataColumnProperties GetColumnProperties(string name, out ColumnOrigin origin)
		{
			if (MainView.ContainsColumn(name))
			{
				return MainView.GetColumnProperties(name, out origin);
			}
			// Hierarchy columns have no stored column properties, so both the result and the
			// origin are null.
			origin = null;
			return null;
		}

		public override bool ContainsHierarchy(string name)
		{
			return hierarchyTables.ContainsKey(name);
		}

		public override DataView2 GetBaseTable() => MainView.GetBaseTable();

		public override DataTable GetRootTable() => MainView.GetRootTable();

		public override bool HasDirectRootTable() => MainView.HasDirectRootTable();

		public override QualifiedTypeCheckContext CreateContextForMarking() => MainView.CreateContextForMarking();

		// Methods for supporting view2 data table behaviour are overridden here to forward to the main table.
		protected override DataTableProperties GetTableProperties() => MainView.DataTableProperties;

		public override DataTable GetMainDataTable() => MainView.GetMainDataTable();

		public override void GetViewEvaluationErrors(ICollection<ViewHandleError> errors) => MainView.GetViewEvaluationErrors(errors);

		public override void GetViewEvaluationWarnings(ICollection<string> errors) => MainView.GetViewEvaluationWarnings(errors);

		public override bool TryGetColumn(string name, out IDataColumn column)
		{
			// The check comes first so that unknown names return false instead of reaching the
			// cache lookup, which throws.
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
			FeatureMapDefinition definition;
			if (!featureMapDefinitions.TryGetValue(name, out definition))
			{
				featureMap = null;
				return false;
			}

			// Hierarchies are gathered in the definition's axis order. This touches the cache,
			// which forces its computation, before the main-view status check below.
			var hiers = new List<CxxDataHierarchy>();
			var cache = cachedResults.Value;
			foreach (var axisName in definition.AxisNames)
			{
				var hierarchyColumn = cache.GetHierarchy(axisName);
				hiers.Add(hierarchyColumn);
			}
			
			if (MainView.HasErrorOrAwaitsStreamingData())
			{
				featureMap = null;
				return false;
			}

			// Assumes every feature map definition has a table under the same name in
			// featureMapTables.
			featureMap = new FeatureMap(definition, MainView, hiers, featureMapTables[name].Reference);
			return true;
		}

		/// <summary>
		/// The cached hierarchies are not written. They are recomputed after deserialization.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, hierarchyTables);
			SerializeProperty(info, context, mainView);
			SerializeProperty(info, context, axisNameToLevelNames);
			SerializeProperty(info, context, axisNameToColumnNameIndex);
			SerializeProperty(info, context, featureMapDefinitions);
			SerializeProperty(info, context, featureMapTables);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.BaseMapConfiguration, baseMapConfiguration);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Expressions, expressions);
		}

		protected override bool IsEvaluatedAndValidInLiveCore()
		{
			// If the main view is valid in live, this view should be, too.
			return MainView.IsEvaluatedAndValidInLive();
		}

		/// <summary>
		/// Maps each hierarchy's Name to the hierarchy. A repeated name keeps the last one, and an
		/// unknown name throws KeyNotFoundException.
		/// </summary>
		[ImmutableAttribute]
		private class CachedResults
		{
			private readonly Dictionary<string, CxxDataHierarchy> hierarchies;

			public CachedResults(IList<CxxDataHierarchy> hierarchies)
			{
				var d = new Dictionary<string, CxxDataHierarchy>();
				foreach (var h in hierarchies)
				{
					d[h.Name] = h;
				}
				this.hierarchies = d;
			}

			public CxxDataHierarchy GetHierarchy(string name)
			{
				return hierarchies[name];
			}
		}

		/// <summary>
		/// Invalidates the cache when anything under the referenced DataView2Reference subtree
		/// changes its mapped values, such as the main or a hierarchy view.
		/// </summary>
		private static Trigger CachedResultsTrigger_(DocumentNode node)
		{
			return Trigger.CreateSubTreeTrigger((DataView2WithHierarchies)node, typeof(DataView2Reference), MapperReference.PropertyNames.Values);
		}

		/// <summary>
		/// Builds one CxxDataHierarchy per axis in axisNameToLevelNames order, pairing the main
		/// view with that axis's hierarchy table.
		/// </summary>
		private static CachedResults CachedResultsCompute_(DocumentNode node)
		{
			var view = (DataView2WithHierarchies)node;
			var hiers = new List<CxxDataHierarchy>();
			foreach (var axisDef in view.axisNameToLevelNames)
			{
				var axisName = axisDef.First;
				var hierView = view.GetHierarchyTable(axisName);
				var levelNames = new List<string>(axisDef.Second);
				// Both views are computed before their view handles and type context are taken
				// below.
				view.MainView.ForceComputation();
				hierView.ForceComputation();
				var qualCtx = QualifiedTypeCheckContext.Create(view.MainView);
				var hierExpr = HierarchyExpressionParsed.Create(view.expressions[axisName]);
				int l = 0;

				ImmutableListBuilder<ParsedSelectItem> builder = new ImmutableListBuilder<ParsedSelectItem>();
				// Levels that refer to qualified columns are replaced by a reference to the main
				// view's precomputed axis-level column, while other levels keep their own syntax
				// tree. Example: with three levels where only levels 0 and 2 name columns, levels
				// 0 and 2 become references to level columns 0 and 2, and level 1 keeps its
				// expression. The counter l advances for every level, so column indexes match
				// level positions.
				foreach (var le in hierExpr.LevelExpressions)
				{
					if (le.ColumnNamesQualified.Count > 0)
					{
						var levelColName = PlotDataModelNames.GetAxisLevelColumnName(axisName, l);
						builder.Add(ParsedSelectItem.Column(new QualifiedName(levelColName, view.MainView.Name)));
					}
					else
					{
						builder.Add(le.SyntaxTree);
					}

					l++;
				}
				// Rebuilds the statement with the rewritten level list, keeping the original name,
				// type and base hierarchy, and its pretty-printed text is passed to the hierarchy.
				var syntaxTree = new ParsedHierarchyStatement(hierExpr.SyntaxTree.Name, hierExpr.SyntaxTree.Type,
					builder.Build(), hierExpr.SyntaxTree.BaseHierarchy);

				// First throws InvalidOperationException if the axis has no column-index entry,
				// which the constructor prevents by filling both lists together.
				var levelNamesAndColumnNamesLevel = view.axisNameToColumnNameIndex.First(p => StringExtensionMethods.EqualsOrdinal(p.First, axisName));
#pragma warning disable CS0618 // Type or member is obsolete
				var hier = new CxxDataHierarchyImpl(axisName, syntaxTree.PrettyPrint(), view.MainView.GetViewHandle(),
					hierView.GetViewHandle(), view.MainView, levelNames, levelNamesAndColumnNamesLevel.Second,
					true, node.Context.GetService<GlobalMethodRegistry>(), qualCtx, false);
#pragma warning restore CS0618 // Type or member is obsolete
				hiers.Add(hier);
			}
			return new CachedResults(hiers);
		}

		/// <summary>
		/// Fires on changes to MapperReference properties or values anywhere in the subtree, and
		/// drives the Values and Columns event relays.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ColumnsTrigger = ColumnsTrigger_;

		private static Trigger ColumnsTrigger_(DocumentNode node)
		{
			return Trigger.CreateSubTreeTrigger(node, typeof(MapperReference), MapperReference.PropertyNames.Properties, MapperReference.PropertyNames.Values);
		}
		
		
		/// <summary>
		/// Relays Values and Columns change events to affected views and registers the cache with
		/// its trigger and compute function. Both constructors call it last.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<CachedResults> cachedResults)
		{
			CreateEventRelay(PropertyNames.Values, ColumnsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.Columns, ColumnsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateRuntimeProperty(PrivatePropertyNames.CachedResults, out cachedResults, CachedResultsTrigger, CachedResultsCompute);
		}
	}
}
