/*
 * Lays out a document-model visualization that draws numeric measures as a colored grid. Rows and
 * columns come from category axes, and a dendrogram can be shown for the rows, the columns or
 * both. Persisted child nodes (axes, measures, colorings, dendrograms, sort settings) are created
 * by the default constructor or read back by the serialization constructor. Both constructors then
 * call InitRuntimeProperties, which registers computed values such as index maps, leaf identifiers
 * and dendrogram layouts, each paired with a trigger that declares when it is recomputed.
 * Rendering, marking, picking and highlighting all go through CreateLayout, which caches layout
 * data per panel. IsValidPlotDataSource and its message twin gate data source creation, and
 * sorting follows either a visible dendrogram or a single measure on the Y axis.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Configuration;
using Orientation = Elteno.Dxp.Application.Layout.Orientation;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a heat map, a data visualization that presents numeric data mapped into colors.
	/// </summary>
	[PersistenceVersion(6, 0)]
	[Serializable]
	[ToolContext]
	[ApiVersion("3.1.0")]
	public sealed class HeatMap : TrellisVisualization, IDendrogramProvider, IColorRuleVisualization, IRuleHost, IColoringHost, ITabularColoringPlot
	{
		/// <summary>
		/// Represents the supported serializable properties of the <see cref="HeatMap"/>
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : TrellisVisualization.PropertyNames
		{
			/// <summary>
			/// Gets the name of the SortBy property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName SortBy = DocumentNode.PropertyNames.CreatePropertyName("SortBy");

			/// <summary>
			/// Gets the name of the SortOrder property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName SortOrder = DocumentNode.PropertyNames.CreatePropertyName("SortOrder");

			/// <summary>
			/// Listed with the public names because the constructors,
			/// ConfigureRuleDefinitionTriggers and the ColorCategory property all reach it through
			/// PropertyNames.
			/// </summary>
			internal static readonly PropertyName ColorCategory = DocumentNode.PropertyNames.CreatePropertyName("ColorCategory");

            /// <summary>
            /// Keys of the two dendrogram layout runtime properties.
            /// GetDataTablesNeedsRefreshTrigger watches both, so a layout change also counts as a
            /// data table refresh trigger.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName RowDendrogramLayout = DocumentNode.PropertyNames.CreatePropertyName("RowDendrogramLayout");

            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName ColumnDendrogramLayout = DocumentNode.PropertyNames.CreatePropertyName("ColumnDendrogramLayout");
        }

        /// <summary>
        /// Keys for state used only inside this class: the serialized child nodes (axes, coloring,
        /// dendrograms, areas, details) and the runtime properties (index maps, leaf identifiers
        /// and leaf properties). The serialization constructor and GetObjectData must use the same
        /// key for each node, because SerializationInfo stores and looks up values by name.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Coloring = DocumentNode.PropertyNames.CreatePropertyName("Coloring");
            public static readonly PropertyName ColumnDendrogram = DocumentNode.PropertyNames.CreatePropertyName("ColumnDendrogram");
            public static readonly PropertyName ColumnDendrogramArea = DocumentNode.PropertyNames.CreatePropertyName("ColumnDendrogramArea");
            public static readonly PropertyName ColumnIndexMap = DocumentNode.PropertyNames.CreatePropertyName("ColumnIndexMap");
            public static readonly PropertyName ColumnLeafIdentifiers = DocumentNode.PropertyNames.CreatePropertyName("ColumnLeafIdentifiers");
            public static readonly PropertyName ColumnLeafProperties = DocumentNode.PropertyNames.CreatePropertyName("ColumnLeafProperties");
            public static readonly PropertyName Details = DocumentNode.PropertyNames.CreatePropertyName("Details");
			public static readonly PropertyName Measures = DocumentNode.PropertyNames.CreatePropertyName("Measures");
            public static readonly PropertyName RowDendrogram = DocumentNode.PropertyNames.CreatePropertyName("RowDendrogram");
            public static readonly PropertyName RowDendrogramArea = DocumentNode.PropertyNames.CreatePropertyName("RowDendrogramArea");
            public static readonly PropertyName RowIndexMap = DocumentNode.PropertyNames.CreatePropertyName("RowIndexMap");
            public static readonly PropertyName RowLeafIdentifiers = DocumentNode.PropertyNames.CreatePropertyName("RowLeafIdentifiers");
            public static readonly PropertyName RowLeafProperties = DocumentNode.PropertyNames.CreatePropertyName("RowLeafProperties");
			/// <summary>
			/// Not a stored value: this names the invariant keeper that runs HandleRenames,
			/// registered in DeclareInternalEventHandlers.
			/// </summary>
			public static readonly PropertyName UpdateColoringNames = DocumentNode.PropertyNames.CreatePropertyName("UpdateColoringNames");
			public static readonly PropertyName X = DocumentNode.PropertyNames.CreatePropertyName("X");
			public static readonly PropertyName Y = DocumentNode.PropertyNames.CreatePropertyName("Y");
		}

		/// <summary>
		/// Method groups cached once as static delegates and handed to CreateRuntimeProperty for
		/// every instance. The index-map declarers point at ColumnIndexMapTrigger and
		/// RowIndexMapTrigger, which return the dendrogram layout triggers, so each index map is
		/// recomputed on the same changes as the matching layout.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ColumnDendrogramLayoutTrigger = ColumnDendrogramLayoutTrigger_;
		private static readonly StatelessDependencyDeclarer ColumnIndexMapTriggerDeclarer = ColumnIndexMapTrigger;
		private static readonly StatelessDependencyDeclarer ColumnLeafIdentifiersTrigger = ColumnLeafIdentifiersTrigger_;
		private static readonly StatelessDependencyDeclarer RowDendrogramLayoutTrigger = RowDendrogramLayoutTrigger_;
		private static readonly StatelessDependencyDeclarer RowIndexMapTriggerDeclarer = RowIndexMapTrigger;
		private static readonly StatelessDependencyDeclarer RowLeafIdentifiersTrigger = RowLeafIdentifiersTrigger_;
		private static readonly StatelessPropertyComputer<DendrogramLayout> ColumnDendrogramLayoutCompute = ComputeColumnDendrogramLayout;
		private static readonly StatelessPropertyComputer<ImmutableRowIndexMap> ColumnIndexMapComputer = ColumnIndexMapComputer_;
		private static readonly StatelessPropertyComputer<DendrogramLayout> RowDendrogramLayoutCompute = ComputeRowDendrogramLayout;
		private static readonly StatelessPropertyComputer<ImmutableRowIndexMap> RowIndexMapComputer = RowIndexMapComputer_;
		/// <summary>
		/// Thresholds read through the static properties below by OldAutoConfigure_UNITTEST_ONLY.
		/// Among its other conditions, a row-number Y axis needs at most 100000 rows and at most
		/// 4000000 for rows times the default measure count.
		/// </summary>
		private static int maxAutoConfigureRowsForUnaggregatedPlot = 100000;
		private static int maxAutoConfigureGraphicalElementsForUnaggregatedPlot = 4000000;
		/// <summary>
		/// Default aggregation for numeric measures; GetDefaultAggregationMethodCore returns it for
		/// numeric types and the older auto-configuration uses it when Y groups rows and the table
		/// does not aggregate implicitly.
		/// </summary>
		[DoNotUseOutsideAssembly]
        internal const string DefaultHeatmapAggregationMethod = "Avg";

		/// <summary>
		/// Upper bound on automatically chosen numeric measures, shared by SelectMeasuresFromTable
		/// and DefaultMeasureCount. The same constant is also passed as the last argument of every
		/// TextPlotDetail built in this class.
		/// </summary>
		private const int MaxAutoConfiguredNumericMeasures = 100;

		/// <summary>
		/// colorCategory stays empty unless coloring is split by an X or Y axis expression;
		/// UpdateColorCategory resets it to empty when the measure axis has more than one
		/// expression or no axis expression matches any more.
		/// </summary>
		private readonly UndoableProperty<CategoryKey> colorCategory;
        private readonly ColoringCollection coloring;
        private readonly Dendrogram columnDendrogram;
        private readonly DendrogramArea columnDendrogramArea;
		/// <summary>
		/// The runtime properties carry NonSerialized, so none of their values are persisted; both
		/// constructors recreate them through InitRuntimeProperties, and their values come from the
		/// static computers declared above.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<DendrogramLayout> columnDendrogramLayout;
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableRowIndexMap> columnIndexMap;
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<CategoryKey>> columnLeafIdentifiers;
		[NonSerialized]
		private readonly RuntimeProperty<Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>>> columnLeafProperties;
		private readonly HeatMapDetails details;
		private readonly HeatMapMeasureAxis measureAxis;
        private readonly Dendrogram rowDendrogram;
        private readonly DendrogramArea rowDendrogramArea;
		[NonSerialized]
		private readonly RuntimeProperty<DendrogramLayout> rowDendrogramLayout;
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableRowIndexMap> rowIndexMap;
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<object[]>> rowLeafIdentifiers;
		[NonSerialized]
		private readonly RuntimeProperty<Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>>> rowLeafProperties;
		private readonly UndoableProperty<CategoryKey> sortBy;
		private readonly UndoableProperty<SortOrder> sortOrder;
        private readonly ScaleAxis xAxis;
        private readonly ScaleAxis yAxis;



        /// <summary>
        /// Builds a new heat map: categorical X (top) and Y (left) scale axes without gridlines,
        /// empty sort key and color category, a measure axis, and two dendrograms colored from
        /// HeatMapPreferences. The dendrogram areas are created after the dendrograms because their
        /// constructors read the RowDendrogram and ColumnDendrogram properties, which return those
        /// fields. The axis detail items likewise need xAxis and yAxis already assigned.
        /// </summary>
        HeatMap()
		{
			var pref = Context.GetService<PreferenceManager>().GetPreference<HeatMapPreferences>();

			CreateReadOnlyProperty(PrivatePropertyNames.X, new ScaleAxis("X", AxisConfiguration.CategoricalAxis(true), Alignment.Top), out xAxis);
            xAxis.Scale.ShowGridlines = false;

			CreateReadOnlyProperty(PrivatePropertyNames.Y, new ScaleAxis("Y", AxisConfiguration.CategoricalAxis(true), Alignment.Left), out yAxis);
            yAxis.Scale.ShowGridlines = false;
            yAxis.Scale.MaximumNumberOfTicks = 200;

			CreateReadOnlyProperty(PrivatePropertyNames.Coloring, new ColoringCollection(), out coloring);
			CreateProperty(PropertyNames.ColorCategory, out colorCategory, CategoryKey.Empty);

			CreateProperty(PropertyNames.SortBy, out sortBy, CategoryKey.Empty);
			CreateProperty(PropertyNames.SortOrder, out sortOrder, SortOrder.Ascending);

			CreateReadOnlyProperty(PrivatePropertyNames.Measures, new HeatMapMeasureAxis("Measures"), out measureAxis);

			CreateReadOnlyProperty(PrivatePropertyNames.RowDendrogram, new Dendrogram(Orientation.Vertical, pref.PruneLineColor, pref.PruneColorA, pref.PruneColorB), out rowDendrogram);

            CreateReadOnlyProperty(PrivatePropertyNames.ColumnDendrogram, new Dendrogram(Orientation.Horizontal, pref.PruneLineColor, pref.PruneColorA, pref.PruneColorB), out columnDendrogram);

            CreateReadOnlyProperty(PrivatePropertyNames.RowDendrogramArea, new DendrogramArea(RowDendrogram), out rowDendrogramArea);

            CreateReadOnlyProperty(PrivatePropertyNames.ColumnDendrogramArea, new DendrogramArea(ColumnDendrogram), out columnDendrogramArea);

            CreateReadOnlyProperty(PrivatePropertyNames.Details, new HeatMapDetails(), out details);

			GetDetails().Items.AddNamedItem(new AxisDetailItem(xAxis));
			GetDetails().Items.AddNamedItem(new AxisDetailItem(yAxis));

			coloring.LegendItem.Visible = true;
			InitLegendItems();
			// Must run last, after every persisted child exists, since the runtime computers read
			// axes, dendrograms and the measure axis.
			InitRuntimeProperties(out rowIndexMap, out columnIndexMap, out rowDendrogramLayout, out columnDendrogramLayout, out columnLeafIdentifiers, out columnLeafProperties, out rowLeafIdentifiers, out rowLeafProperties);
        }

		/// <summary>
		/// Deserialization constructor: reads each persisted child back under the same PropertyName
		/// that GetObjectData wrote, then recreates the runtime properties, which are not part of
		/// the serialized data.
		/// </summary>
		private HeatMap(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.X, out xAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, out yAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Coloring, out coloring);
			DeserializeProperty(info, context, PropertyNames.ColorCategory, out colorCategory);
			DeserializeProperty(info, context, PropertyNames.SortBy, out sortBy);
			DeserializeProperty(info, context, PropertyNames.SortOrder, out sortOrder);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Measures, out measureAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowDendrogram, out rowDendrogram);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnDendrogram, out columnDendrogram);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowDendrogramArea, out rowDendrogramArea);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnDendrogramArea, out columnDendrogramArea);
			InitRuntimeProperties(out rowIndexMap, out columnIndexMap, out rowDendrogramLayout, out columnDendrogramLayout, out columnLeafIdentifiers, out columnLeafProperties, out rowLeafIdentifiers, out rowLeafProperties);
		}

		///<summary>
		/// Gets or sets a category key for which color rule is used for coloring the measures.
		/// 
		/// </summary>
		[ApiVersion("3.1.0")]
		public CategoryKey ColorCategory
		{
			[ApiVersion("3.1.0")]
			get { return colorCategory.Value; }
			[ApiVersion("3.1.0")]
			set { colorCategory.Value = value; }
		}

		///<summary>
		/// Gets the collection of coloring instances namely color rules.
		/// 
		/// </summary>
		/// <returns>The collection of color rules.</returns>
		[ApiVersion("3.1.0")]
		public ColoringCollection Colorings
		{
			[ApiVersion("3.1.0")]
			get { return coloring; }
		}

		///<summary>
		/// Gets the <see cref="Dendrogram"/> used on the columns.
		/// 
		/// </summary>
		[ApiVersion("3.1.0")]
		public Dendrogram ColumnDendrogram
		{
			[ApiVersion("3.1.0")]
			get { return columnDendrogram; }
		}

		///<summary>
		/// Gets the HeatMapDetails.
		/// 
		/// </summary>
		[ApiVersion("3.1.0")]
		public HeatMapDetails Details
		{
			[ApiVersion("3.1.0")]
			get { return details; }
		}

		///<summary>
		/// Gets the heat map measure axis.
		/// 
		/// </summary>
		[ApiVersion("3.1.0")]
		public HeatMapMeasureAxis MeasureAxis
		{
			[ApiVersion("3.1.0")]
			get { return measureAxis; }
		}

		///<summary>
		/// Gets the <see cref="Dendrogram"/> used on the rows.
		/// 
		/// </summary>
		[ApiVersion("3.1.0")]
		public Dendrogram RowDendrogram
		{
			[ApiVersion("3.1.0")]
			get { return rowDendrogram; }
		}

		/// <summary>
		/// Gets or sets the <see cref="CategoryKey"/> used when sorting this heat map visualization with a single measure (as opposed to with a dendrogram).
		/// 
		/// </summary>
		[ApiVersion("3.1.0")]
		public CategoryKey SortBy
		{
			[ApiVersion("3.1.0")]
			get { return sortBy.Value; }
			[ApiVersion("3.1.0")]
			set
			{
				// SortBy must be non-null and hold at most one value. CategoryKey.Empty turns
				// measure sorting off; a key holding one measure display name makes
				// SetSortOrderUsingMeasure sort the Y axis by that measure.
				Robustness.ValidateArgumentNotNull("value", value);
				Robustness.Validate(value.Length <= 1, "The CategoryKey cannot contain more than one value.");
				sortBy.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the sort order of the axis values.
		/// 
		/// </summary>
		[ApiVersion("3.1.0")]
		public SortOrder SortOrder
		{
			[ApiVersion("3.1.0")]
			get { return sortOrder.Value; }
			[ApiVersion("3.1.0")]
			set { sortOrder.Value = value; }
		}

		///<summary>
		/// Gets the X axis (at the top of the heat map).
		/// 
		/// </summary>
		[ApiVersion("3.1.0")]
		public ScaleAxis XAxis
		{
			[ApiVersion("3.1.0")]
			get { return xAxis; }
		}

		///<summary>
		/// Gets the Y axis (to the left of the heat map).
		/// 
		/// </summary>
		[ApiVersion("3.1.0")]
		public ScaleAxis YAxis
		{
			[ApiVersion("3.1.0")]
			get { return yAxis; }
		}

		#region IDendrogramProvider members

        /// <summary>
        /// Each IDendrogramProvider member forwards a setting of the matching Dendrogram node:
        /// column members read columnDendrogram, row members read rowDendrogram.
        /// </summary>
        int IDendrogramProvider.ColumnPruneLevel
		{
			get { return columnDendrogram.PruningLevel; }
		}

        int IDendrogramProvider.RowPruneLevel
		{
			get { return rowDendrogram.PruningLevel; }
		}

		bool IDendrogramProvider.ShowColumnPruneLine
		{
			get { return columnDendrogram.ShowPruningLine; }
		}

		bool IDendrogramProvider.ShowRowPruneLine
		{
			get { return rowDendrogram.ShowPruningLine; }
		}

		bool IDendrogramProvider.UseColumnLogScale
		{
			get { return columnDendrogram.LogScale; }
		}

		bool IDendrogramProvider.UseRowLogScale
		{
			get { return rowDendrogram.LogScale; }
		}

		#endregion

        /// <summary>
        /// Read-only access to the static thresholds; no setter is exposed here.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static int MaxAutoConfigureRowsForUnaggregatedPlot
        {
            get { return maxAutoConfigureRowsForUnaggregatedPlot; }
        }

        [DoNotUseOutsideAssembly]
        internal static int MaxAutoConfigureGraphicalElementsForUnaggregatedPlot
        {
            get { return maxAutoConfigureGraphicalElementsForUnaggregatedPlot; }
        }

		/// <summary>
		/// The source is usable only when every check passes, in this order: no plot data errors,
		/// at least one included measure, no duplicate included measures, not too many cells for
		/// HeatMapDataSource, no plot messages, and, for an external table, an empty X axis.
		/// InvalidMessagePlotDataSource repeats the same checks in the same order, so a change here
		/// needs the matching change there.
		/// </summary>
		internal bool IsValidPlotDataSource
		{
			get
			{
				if (PlotDataModel.HasErrors)
					return false;

				var includedMeasures = ComputeIncludedMeasures();
				if (includedMeasures.Count == 0)
					return false;

				if (HasDuplicateMeasures())
					return false;

				if (HeatMapDataSource.IsTooLarge(this, includedMeasures))
					return false;

				if (GetPlotMessages().Count > 0)
					return false;

				//check external tables and empty x-axis
				if (Data.DataTableReference.IsExternal && !(XAxis.PlotExpression.IsEmpty))
					return false;

				return true;
			}
		}

		/// <summary>
		/// Returns the message of the first failing check, in the same order as
		/// IsValidPlotDataSource, or an empty string when all pass. Plot data errors are joined one
		/// per line; of the plot messages only the first one's text is returned.
		/// </summary>
		internal string InvalidMessagePlotDataSource
		{
			get
			{
				if (PlotDataModel.HasErrors)
				{
					List<string> errors = new List<string>();
					PlotDataModel.GetErrors(errors);
					return string.Join(Environment.NewLine, errors.ToArray());
				}

				var includedMeasures = ComputeIncludedMeasures();
				if (includedMeasures.Count == 0)
					return Properties.Resources.HeatMapClusteringErrorNoMeasures;
				if (HasDuplicateMeasures())
					return Properties.Resources.HeatMapClusteringIssueDuplicateLeafKeysForDendrogram;

				if (HeatMapDataSource.IsTooLarge(this, includedMeasures))
					return Properties.Resources.HeatMapDataSource_TooManyCells;

				var messages = GetPlotMessages();
				if (messages.Count > 0)
					return messages[0].Text;

				//external tables and empty x-axis
				if (Data.DataTableReference.IsExternal && !(XAxis.PlotExpression.IsEmpty))
					return Properties.Resources.HeatMapDataSourceExternalTableRequiresEmptyXAxis;

				return string.Empty;
			}
		}

		/// <summary>
		/// Get the Root data table
		/// </summary>
		internal DataTable RootDataTable
		{
			// The validity check runs only when no table is referenced; when a table is set, the
			// reference is returned without checks.
			get
			{
				if (Data.DataTableReference == null)
				{
					Robustness.Validate(IsValidPlotDataSource, InvalidMessagePlotDataSource);
				}
				return Data.DataTableReference;
			}
		}

		/// <summary>
		/// Get the row selection reference of the root data table
		/// </summary>
		internal RowSelection RootRowSelection
		{
			get
			{
				// Validates the source with InvalidMessagePlotDataSource as the message, then
				// wraps the main table's filtered rows as a row selection over that table.
				Robustness.Validate(IsValidPlotDataSource, InvalidMessagePlotDataSource);

				// GetFilteredRows gives null only without a table, which the check above rules out.
				return new RowSelection((Data.GetFilteredRows() ?? Selection.CreateEmpty()).GetIndexSet(Data.DataTableReference));
			}
		}

		/// <summary>
		/// Lists the categories colorings can be keyed by. With no color category it is one key per
		/// measure display name. Otherwise it is each distinct value of the view column for the
		/// axis level that GetColorCategoryInfo resolves from ColorCategory; for example, a Y level
		/// column holding A, B, A gives {A, B}. A null view yields an empty set.
		/// </summary>
		internal Set<CategoryKey> AvailableColorCategories
		{
			get
			{
				var xPlotDataAxisConfiguration = DataConfiguration.GetAxisConfiguration(XAxis.Name);
				var yPlotDataAxisConfiguration = DataConfiguration.GetAxisConfiguration(YAxis.Name);
				var dataView = this.PlotDataModel.View;

				PlotDataAxisConfiguration measureAxisXY; //It holds the information on whether measure axis is X or Y
				int categoryLevelIndex;

				string columnName = null;
				// measureAxisXY and categoryLevelIndex tell which axis and which nesting level the
				// color category matches; the level column name is derived only when that axis
				// configuration is non-empty.
				ColoringCollection.GetColorCategoryInfo(ColorCategory, xPlotDataAxisConfiguration, yPlotDataAxisConfiguration, out measureAxisXY, out categoryLevelIndex);
                if (measureAxisXY != null && !measureAxisXY.IsEmpty)
				{
					columnName = PlotDataModelNames.GetAxisLevelColumnName(measureAxisXY.Name, categoryLevelIndex);
				}

				Set<CategoryKey> colorCategories; // Values are the pretty-printed value names of the measure expressions, or the distinct values of X/Y axis
                if (CategoryKey.Empty.Equals(ColorCategory))
                {
                    var keys = new Set<CategoryKey>();
                    foreach (var header in measureAxis.AxisExpressionDisplayNames)
                    {
                        keys.Add(new CategoryKey(header));
                    }
                    return keys;
                }

				if (dataView == null)
				{
					return new Set<CategoryKey>();
				}

				var column = DataColumn.GetImplementationColumn(dataView.GetColumn(columnName));
				colorCategories = new Set<CategoryKey>();
                foreach (var columnValue in column.DistinctValues)
                {
                    colorCategories.Add(new CategoryKey(columnValue));
                }
				return colorCategories;
			}
		}

		/// <summary>
		/// Zooming is offered when either scale axis allows it.
		/// </summary>
		internal override bool CanZoom
		{
			get { return ((IZoomable)XAxis).CanZoom || ((IZoomable)YAxis).CanZoom; }
		}

		internal DendrogramArea ColumnDendrogramArea
		{
			get { return columnDendrogramArea; }
		}

		[DoNotUseOutsideAssembly]
		internal DendrogramLayout ColumnDendrogramLayout
		{
			get { return columnDendrogramLayout.Value; }
		}

		/// <summary>
		/// Unwraps the current value of the runtime property computed by ColumnIndexMapComputer_.
		/// </summary>
		internal IRowIndexMap ColumnIndexMap
		{
			get { return columnIndexMap.Value.RowIndexMap; }
		}

		[DoNotUseOutsideAssembly]
		internal IList<CategoryKey> ColumnLeafIdentifiers
		{
			get { return columnLeafIdentifiers.Value; }
		}

		[DoNotUseOutsideAssembly]
		internal Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>> ColumnLeafProperties
		{
			get { return columnLeafProperties.Value; }
		}

		[DoNotUseOutsideAssembly]
		internal override bool DrawPlotBorder
		{
			get { return false; }
		}

		internal override BaseScaleAdapter<ScaleAxis> CreateScaleAdapter(ScaleAxis axis, Action<ConfiguredScale, CategoryKey, FormattingOperations> handleFormattingAction, Func<AxisFormattingKey, FormattingNode> getFormattingNode, IScalesComputer<KeyValuePair<CategoryKey, string>> scalesComputer, IScalesComputer<CategoryKey> colorComputer)
		{
			return new HeatMapScaleAdapter(axis, handleFormattingAction, getFormattingNode);
		}

		[DoNotUseOutsideAssembly]
		internal override float PlotMargin
		{
			get { return 0.010526316f; }
		}

		internal DendrogramArea RowDendrogramArea
		{
			get { return rowDendrogramArea; }
		}

		[DoNotUseOutsideAssembly]
		internal DendrogramLayout RowDendrogramLayout
		{
			get { return rowDendrogramLayout.Value; }
		}

		[DoNotUseOutsideAssembly]
		internal IRowIndexMap RowIndexMap
		{
			get { return rowIndexMap.Value.RowIndexMap; }
		}

		[DoNotUseOutsideAssembly]
		internal IList<object[]> RowLeafIdentifiers
		{
			get { return rowLeafIdentifiers.Value; }
		}

		[DoNotUseOutsideAssembly]
		internal Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>> RowLeafProperties
		{
			get { return rowLeafProperties.Value; }
		}

		/// <summary>
		/// Beyond the base tables, a refresh is needed when either dendrogram's pruning is
		/// refreshable by need and needs refresh, or when either dendrogram itself reports
		/// NeedsRefresh.
		/// </summary>
		internal override bool AnyDataTableNeedsRefresh
		{
			get
			{
				if (base.AnyDataTableNeedsRefresh)
				{
					return true;
				}

				IExternalColumnProducerUpdater rowPruning = RowDendrogram.Pruning;
				IExternalColumnProducerUpdater columnPruning = ColumnDendrogram.Pruning;
				return (rowPruning.IsRefreshableByNeed && rowPruning.NeedsRefresh)
					|| (columnPruning.IsRefreshableByNeed && columnPruning.NeedsRefresh)
					|| rowDendrogram.NeedsRefresh
					|| columnDendrogram.NeedsRefresh;
			}
		}

		/// <summary>
		/// Measure sorting applies only when no row dendrogram is shown, no trellis is active, a
		/// SortBy key is set, the X axis is empty, and the SortBy display name maps to a view
		/// column with at least one valid row. RenderSortArrows and SetSortOrderUsingMeasure both
		/// depend on this.
		/// </summary>
		private bool IsSorting
		{
			get
			{
				if (RowDendrogram.Visible)
				{
					return false;
				}

				if (Trellis.IsTrellising)
				{
					return false;
				}

				if (SortBy.IsEmpty)
				{
					return false;
				}

				if (!XAxis.PlotExpression.IsEmpty)
				{
					return false;
				}

				// Try to create the column that is to be used as measure for sorting.
				string columnName;
                // The && chain stops at the first failing step, so View is dereferenced only after
                // the name lookup succeeds and View is known to be non-null.
                return PlotDataModel.TryGetPlotViewColumnNameFromDisplayName(SortBy.ToString(), out columnName)
					&& PlotDataModel.View != null
					&& PlotDataModel.View.TryGetColumn(columnName, out var column)
					&& DataColumn.GetImplementationColumn(column).InternalRowValues.HasValidRows;
			}
		}

		/// <summary>
		/// Vertical orientation maps to the row dendrogram and horizontal to the column dendrogram.
		/// A hidden dendrogram gives null, so callers must handle a missing layout; any other
		/// orientation value throws.
		/// </summary>
		DendrogramLayout IDendrogramProvider.GetDendrogramLayout(Orientation orientation)
		{
			if (orientation == Orientation.Vertical)
			{
                if (rowDendrogram.Visible)
                {
                    return RowDendrogramLayout;
                }
                return null;
			}
			else if (orientation == Orientation.Horizontal)
			{
                if (columnDendrogram.Visible)
                {
                    return ColumnDendrogramLayout;
                }
                return null;
			}
			else
			{
				throw ExceptionHelper.InvalidOperation("Unsupported orientation");
			}
		}

		/// <summary>
		/// Reuses the column layout trigger, so the column index map is recomputed on filtering, X
		/// nesting mode, column dendrogram data and measure expression changes.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static Trigger ColumnIndexMapTrigger(DocumentNode node)
		{
			return ColumnDendrogramLayoutTrigger_(node);
		}

		/// <summary>
		/// Fires when filtering changes or when the DataConfiguration of any Axis in this node's
		/// subtree changes. The node must be a HeatMap, since it is cast directly.
		/// </summary>
		[DoNotUseOutsideAssembly]
        internal static Trigger DendrogramInvalidationTrigger(DocumentNode documentNode)
		{
			var heatMap = (HeatMap)documentNode;

			// occurs when the pruning is invalidated, when the hierarchy is changed or when the selected axis expression is changed
			var filterTrigger = heatMap.Data.FilteringTrigger;

			var hierarchyTrigger = Trigger.CreateSubTreeTrigger(heatMap, typeof(Axis),
				new[] { Axis.PropertyNames.DataConfiguration });

			return Trigger.CreateCompositeTrigger(filterTrigger, hierarchyTrigger);
		}

		/// <summary>
		/// A null license manager counts as not licensed.
		/// </summary>
		internal static bool IsLicensedForDendrograms(LicenseManager licenseManager)
		{
			return (licenseManager != null) && (licenseManager.IsEnabled(LicensedFeatures.HierarchicalClustering));
		}

		[DoNotUseOutsideAssembly]
		internal static Trigger RowIndexMapTrigger(DocumentNode node)
		{
			return RowDendrogramLayoutTrigger_(node);
		}

		/// <summary>
		/// Formats the pattern with the title and, when the result exceeds 980 characters, drops
		/// the excess from the end of the title, appends "..." and formats again. For a formatted
		/// length of 1000, extraChars is 20, so the last 20 title characters are removed before the
		/// ellipsis is added. The pattern must be non-empty.
		/// </summary>
		internal static string TruncateTitle(string resourcePattern, string title)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("resourcePattern", resourcePattern);

			var truncatedTitle = Localization.Format(resourcePattern, title);
			const int maxTooltipLength = 980;

			var extraChars = truncatedTitle.Length - maxTooltipLength;
			if (extraChars > 0)
			{
				var partialTitle = title.Substring(0, title.Length - extraChars);
				truncatedTitle = Localization.Format(resourcePattern, partialTitle + "...");
			}

			return truncatedTitle;
		}

		/// <summary>
		/// Builds one measure per numeric column in table column order and stops once 100 are
		/// collected. With an aggregation method each measure applies that method to the column;
		/// with a null or empty method the bare column is used.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static ImmutableList<ColumnExpressionParsed> SelectMeasuresFromTable(DataTable baseTable, string aggregationMethod)
		{
			// Automatically add the measures to plot. Only include numeric columns.
			var result = new ImmutableListBuilder<ColumnExpressionParsed>();
			foreach (var dataColumn in baseTable.Columns)
			{
				if (dataColumn.Properties.DataType.IsNumeric)
				{
					if (!string.IsNullOrEmpty(aggregationMethod))
						result.Add(ColumnExpressionParsed.SingleColumnMethod(aggregationMethod, dataColumn.QualifiedName));
					else
						result.Add(ColumnExpressionParsed.Column(dataColumn.QualifiedName));

					// If user has dropped many columns (can be from streaming source files) and only few are numeric,
					// putting an upper limit on the measures set to be 100 for performance 
					if (result.Count >= MaxAutoConfiguredNumericMeasures)
					{
						break;
					}
				}
			}

			return result.Build();
		}

        /// <summary>
        /// Reorders the mapper's categories to follow the dendrogram leaves and returns, for each
        /// dendrogram leaf that matched a category, its position in the dendrogram leaf list.
        /// Categories absent from the dendrogram keep their relative order after the matched ones.
        /// Example: categories [A, B, C] and leaves [B, Z, A] give newOrder [1, 0, 2] and a result
        /// of [0, 2]. An invalid hierarchy, or the horizontal case below, returns an empty list
        /// with the old order already cleared.
        /// </summary>
        internal static IList<int> SetSortOrderUsingDendrogram(CategoryMapper rowMapper, Dendrogram dendrogram)
		{
			var t = Timing.BeginBlockOld("HeatMap.SetSortOrderUsingDendrogram");
			var resultIndices = new List<int>();

			// The finally block ends the timing block on every exit, including the early returns.
			try
			{
                // Clear any old sort order from the row mapper, sorting will be done by the dendrogram instead
                rowMapper.ClearSortOrder();

				PotentiallyInvalidDendrogramHierarchy hierarchyData;
				using (Timing.BeginBlock("HeatMap.SetSortOrderUsingDendrogram.GetAxisHierarchy"))
				{
					hierarchyData = dendrogram.DendrogramData;
					// If the dendrogram hierarchy is not valid, then don't try to sort by it.
					if (!hierarchyData.IsValid)
					{
						return new List<int>();
					}
				}

				// Determine the leaf keys from dendrogram
				var dendrogramLeafKeys = dendrogram.LeafIdentifiers;

				// Determine the leaf keys from the heat map's mapper
				Dictionary<ICategoryKey, int> heatMapLeafKeys;
				using (Timing.BeginBlock("HeatMap.SetSortOrderUsingDendrogram.GetLeaves.HeatMap"))
				{
					// Maps each category key to its first index. A repeated key keeps its earliest
					// position, while i still counts every category, so indices stay aligned with
					// the mapper.
					heatMapLeafKeys = new Dictionary<ICategoryKey, int>(rowMapper.CategoryCount);
					var i = 0;
					foreach (var leaf in rowMapper.GetCategoriesKeySet())
					{
						var leafValues = new CategoryKey(leaf);
						if (!heatMapLeafKeys.ContainsKey(leafValues))
						{
							heatMapLeafKeys.Add(leafValues, i);
						}
						i++;
					}
				}

				// For a column dendrogram with a non-empty X axis, an empty row hierarchy and a
				// category mode other than ShowAll, no reordering is done.
				var heatMap = dendrogram.Context.GetAncestor<HeatMap>();
				if ((heatMap != null)
					&& (!heatMap.XAxis.PlotExpression.IsEmpty)
					&& (dendrogram.Orientation == Orientation.Horizontal)
					&& (rowMapper.Hierarchy.RowCount == 0)
					&& (heatMap.XAxis.CategoryMode != CategoryMode.ShowAll))
				{
					return new List<int>();
				}

				// Initialize "unused" = all leaves in the heatMapLeaves set, so we later know "which heatMap leaves doesn't exist in the dendrogram".
				var unusedHeatMapLeaves = new IndexSet(rowMapper.CategoryCount, true);

				// newOrder is filled left to right, first with matched categories in dendrogram
				// order and then with the leftovers. heatMapLeafIx counts positions written;
				// indexXL counts dendrogram leaves seen.
				var newOrder = new int[rowMapper.CategoryCount];
				var heatMapLeafIx = 0;
				var indexXL = 0;

				// A category already placed is skipped, so a repeated dendrogram key contributes
				// once; every leaf, matched or not, advances indexXL.
				foreach (var key in dendrogramLeafKeys)
				{
					// Retrieve indices
                    if (heatMapLeafKeys.TryGetValue(key, out var heatMapIndex) && unusedHeatMapLeaves[heatMapIndex])
					{
						resultIndices.Add(indexXL);
						newOrder[heatMapLeafIx++] = heatMapIndex;
						unusedHeatMapLeaves[heatMapIndex] = false;
					}
					indexXL++;

				}

				// add the rest, which are those heat map leaves which were not part of the dendrogram
				foreach (var index in unusedHeatMapLeaves)
				{
					newOrder[heatMapLeafIx++] = index;
				}

				// Every category must be placed exactly once; a mismatch throws instead of
				// applying a partial order.
				if (heatMapLeafIx != rowMapper.CategoryCount)
				{
					throw ExceptionHelper.InvalidOperation(
							"Internal error: The resulting sort order is not the same number of resulting categories as the row mapper!");
				}

                rowMapper.SetSortOrder(newOrder, null, SortOrder.Descending, null);
			}
			finally
			{
				Timing.EndBlock(t);
			}
			return resultIndices;
		}

		[DoNotUseOutsideAssembly]
		internal static bool ShouldIncludeColumnInClustering(DataColumnProperties dataColumnProperties)
		{
			Robustness.ValidateArgumentNotNull("dataColumnProperties", dataColumnProperties);

			return dataColumnProperties.DataType.IsNumeric;
		}

        /// <summary>
        /// Picks a numeric column for the measure axis. X gets a categorical column, or a binned
        /// numeric one when the table supports binning, but only on a non-external table; Y is
        /// chosen the same way. A valid primary key then replaces Y with all key columns. Finally Y
        /// is reversed, prune columns are embedded, coloring is reset to one default numeric
        /// coloring, and Y labels go back to automatic layout.
        /// </summary>
        internal override void AutoConfigureCore()
        {
            base.AutoConfigureCore();

            var dt = Data.DataTableReference;

            // Every chosen column is added to addedColumns, and the set is passed to each later
            // Find call.
            var addedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
            var xColumn = ColumnCategories.FindNumericColumn(dt, addedColumns, null);

            // Always include a measures axis.
            Visualization.AutoConfigureAggregatingAxis(MeasureAxis, xColumn, dt, addedColumns);

            // X stays empty for external tables, which IsValidPlotDataSource requires of an
            // external table.
            if (!dt.IsExternal)
            {
                // Make HeatMap pick a Categorical column from only the main table for x axis
                DataColumn xCategoricalColumn = ColumnCategories.FindCategoricalColumn(dt, addedColumns, false);
                if (xCategoricalColumn != null)
                {
                    addedColumns.Add(xCategoricalColumn);
                    this.XAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(xCategoricalColumn);
                }
                else if (dt.Capabilites.SupportsBinning)
                {
                    // No categorical axis available - see if binning can be used to get one.
                    xColumn = ColumnCategories.FindNumericColumn(dt, addedColumns, null);
                    if (xColumn != null)
                    {
                        addedColumns.Add(xColumn);
                        this.XAxis.PlotExpression = PlotExpressionParsed.BinnedColumnLevelCategoricalWithMethod("AutoBinNumeric", xColumn.QualifiedName, 15, null);
                    }
                }
            }

            // Make HeatMap pick a Categorical column from only the main table for y axis
            DataColumn yCategoricalColumn = ColumnCategories.FindCategoricalColumn(dt, addedColumns, false);
            if (yCategoricalColumn != null)
            {
                addedColumns.Add(yCategoricalColumn);
                this.YAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(yCategoricalColumn);
            }
            else if (dt.Capabilites.SupportsBinning)
            {
                // No categorical axis available - see if binning can be used to get one.
                DataColumn yColumn2 = ColumnCategories.FindNumericColumn(dt, addedColumns, null);
                if (yColumn2 != null)
                {
                    addedColumns.Add(yColumn2);
                    this.YAxis.PlotExpression = PlotExpressionParsed.BinnedColumnLevelCategoricalWithMethod("AutoBinNumeric", yColumn2.QualifiedName, 15, null);
                }
            }

            // If we have a primary key defined, put it on the y axis. Will override any other settings.
            if (dt.HasValidPrimaryKey)
            {
                // Key columns are added to one categorical expression in primary-key order,
                // replacing whatever Y was chosen above.
                var pk = dt.PrimaryKey;
                var plotExpression = PlotExpressionParsed.EmptyCategorical;
                foreach (var col in pk)
                {
                    plotExpression = plotExpression.Add(PlotExpressionParsed.ColumnCategoricalUnqualified(col));
                }
                yAxis.PlotExpression = plotExpression;
            }
            // Set after the Y expression is final. RenderSortArrows and GeneratePlotDetailsCore
            // both read YAxis.Reversed.
            yAxis.Reversed = true;

            // Setup the pruning columns
            // It is done here (and only here) to make sure all dimensions are already set when the palette are read in init persistence
            RowDendrogram.Pruning.IsPruneColumnInitialized = false;
            RowDendrogram.Pruning.EmbedColumn();

            ColumnDendrogram.Pruning.IsPruneColumnInitialized = false;
            ColumnDendrogram.Pruning.EmbedColumn();

            // Configure the default coloring for heat map as this can use the now updated expressions
            AutoConfigureColoring();

            // Apparently, Y axis in heat map has different category mode than what is specified in the heuristics.
            // Reset it to Auto.
            YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
        }

		/// <summary>
		/// Creates a data source for a heat map plot
		/// </summary>
		/// <param name="emptyValueReplacement">A replacement strategy for empty values</param>
		/// <param name="normalization">An optional way to normalize the data source</param>
		internal DataSource CreateDataSource(HeatMapEmptyValueReplacement emptyValueReplacement, HeatMapNormalization normalization)
		{
			// Arguments and the plot data source are validated first. A null normalization returns
			// the plain data source; otherwise the source is passed through
			// HeatMapNormalization.ApplyNormalization.
			Robustness.ValidateArgumentNotNull("emptyValueReplacement", emptyValueReplacement);
			Robustness.Validate(IsValidPlotDataSource, InvalidMessagePlotDataSource);

			if (normalization == null)
			{
				return new HeatMapDataSource(this, emptyValueReplacement);
			}
			else
			{
				return HeatMapNormalization.ApplyNormalization(new HeatMapDataSource(this, emptyValueReplacement), normalization, this);
			}
		}

		/// <summary>
		/// Older auto-configuration used by tests. X stays empty so measures form the columns, and
		/// Y becomes a row number when the table has RowId and BaseRowId and is small enough. With
		/// 50000 rows and 100 numeric columns, 50000 × 100 = 5000000 exceeds 4000000, so a
		/// categorical column is used for Y instead.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void OldAutoConfigure_UNITTEST_ONLY()
		{
			base.AutoConfigureCore();

			var dt = Data.DataTableReference;

			// Always have a single x bucket with "Measures" header for now.
			xAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
			var methods = dt.Capabilites.MethodRegistry;
			if (methods.HasMethod("RowId") && methods.HasMethod("BaseRowId") && dt.RowCount <= MaxAutoConfigureRowsForUnaggregatedPlot && (dt.RowCount * DefaultMeasureCount(dt)) <= MaxAutoConfigureGraphicalElementsForUnaggregatedPlot)

			{
				// Use a row number expression to have all rows as separate buckets.
				yAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;
			}
			else
			{
				// Find a suitable Y axis
				var addedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
				var y1Column = ColumnCategories.FindCategoricalColumn(dt, addedColumns, false);
				if (y1Column != null)
				{
					this.YAxis.PlotExpression = PlotExpressionParsed.ColumnCategorical(y1Column);
				}
			}
			yAxis.Reversed = true;

			// If we have a primary key defined, put it on the y axis. Will override any other settings.
			if (dt.HasValidPrimaryKey)
			{
				var pk = dt.PrimaryKey;
				var plotExpression = PlotExpressionParsed.EmptyCategorical;
				foreach (var col in pk)
				{
					plotExpression = plotExpression.Add(PlotExpressionParsed.ColumnCategorical(col));
				}
				yAxis.PlotExpression = plotExpression;
			}

			// Automatically add the measures to plot.
			bool isBinningUsedOnY = !this.yAxis.PlotExpression.IsEqualTo(PlotExpressionParsed.RowNumberCategorical, true, false);
			// Measures are aggregated only when Y is not a row number, including when a primary
			// key replaced it: "Default" when the table aggregates implicitly, else Avg. With a
			// row-number Y the method stays empty, and SelectMeasuresFromTable uses bare columns.
			var defaultAggregationType = string.Empty;
			if (isBinningUsedOnY)
			{
				if (dt.Capabilites.PerformsImplicitAggregation)
				{
					defaultAggregationType = "Default";
				}
				else
				{
					defaultAggregationType = DefaultHeatmapAggregationMethod;
				}
			}
			MeasureAxis.PlotExpression = PlotExpressionParsed.Continuous(SelectMeasuresFromTable(dt, defaultAggregationType));

			// Let the zoom go back to defaults
			((IZoomable)XAxis).Reset();

			// Setup the pruning columns
			// It is done here (and only here) to make sure all dimensions are already set when the palette are read in init persistence
			RowDendrogram.Pruning.IsPruneColumnInitialized = false;
			RowDendrogram.Pruning.EmbedColumn();

			ColumnDendrogram.Pruning.IsPruneColumnInitialized = false;
			ColumnDendrogram.Pruning.EmbedColumn();

			// Configure the default coloring for heat map as this can use the now updated expressions
			AutoConfigureColoring();

			// Apparently, Y axis in heat map has different category mode than what is specified in the heuristics.
			// Reset it to Auto.
			YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
		}

		/// <summary>
		/// Tooltips are rebuilt when either axis' label renderer settings change, in addition to
		/// the base triggers.
		/// </summary>
		internal override Trigger CreateTooltipTrigger()
		{
			var xAxisTooltipTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(XAxis);
			var yAxisTooltipTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(YAxis);

			return Trigger.CreateCompositeTrigger(xAxisTooltipTrigger, yAxisTooltipTrigger, base.CreateTooltipTrigger());
		}

		/// <summary>
		/// Non-default X and Y label renderers come first, then the base renderers.
		/// </summary>
		internal override IEnumerable<ValueRendererSettings> GetTooltipRendererSettings()
		{
			var tooltipRenderers = XAxis.ScaleLabels.AllNonDefaultValueRenderers().Concat(YAxis.ScaleLabels.AllNonDefaultValueRenderers());

			return tooltipRenderers.Concat(base.GetTooltipRendererSettings());
		}

		#region DocumentNode

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		#endregion DocumentNode

		#region Non public API methods

		/// <summary>
		/// Checks if a heat-map should draw in tall-skinny mode.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool InTallSkinnyMode()
		{
			// Tall-skinny mode is simply a non-empty X axis. UpdateClusterColumns marks column
			// pruning invalid outside this mode.
			return !this.XAxis.PlotExpression.IsEmpty;
		}

		///<summary>
		/// Creates a row clusters column name
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string CreateRowClustersColumnName()
		{
            // The cluster column name is the resource pattern filled with the title, shortened by
            // TruncateTitle when it would exceed 980 characters.
            return HeatMap.TruncateTitle(Properties.Resources.HeatMapRowClustersColumnName, Title);
		}

		///<summary>
		/// Creates a column clusters column name
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string CreateColumnClustersColumnName()
		{
            return HeatMap.TruncateTitle(Properties.Resources.HeatMapColumnClustersColumnName, Title);
        }

		///<summary>
		/// Removes all data references in this heat map
		/// </summary>
		internal override void ClearDataReferencesCore()
		{
			// Clears the axes, the measure expression and the details after the base references.
			base.ClearDataReferencesCore();
			xAxis.ClearDataReferences();
			yAxis.ClearDataReferences();
			MeasureAxis.Expression = string.Empty;
			Details.ClearDataReferences();
		}

		/// <summary>
		/// Compute the measures to include in heat-map clustering
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IndexSet ComputeIncludedMeasures()
		{
			EnsureInvariantHolds(PropertyNames.MultipleTableMatches);

			// One bit per measure expression, in measure-axis order. A bit is set only when the
			// measure's display name maps to a view column whose type is numeric. Measures missing
			// from the view, and every measure while the view is empty, stay excluded. Example:
			// measures m1 and m2 numeric and m3 a string give bits 1, 1, 0, and Count 2.
			var result = new IndexSet(this.MeasureAxis.PlotExpression.AxisExpressions.Count, false);

			var measurePos = 0;
			foreach (string expressionDisplayName in this.MeasureAxis.AxisExpressionDisplayNames)
			{
				if (this.PlotDataModel.TryGetPlotViewColumnNameFromDisplayName(expressionDisplayName, out string columnName)
					&& !this.PlotDataModel.HasEmptyView
					&& this.PlotDataModel.View.TryGetColumn(columnName, out var column))
				{
					result[measurePos] = ShouldIncludeColumnInClustering(column.Properties);
				}
				measurePos++;
			}
			return result;
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);

			// Each configuration gets a fresh GUID-based view name, so views built from separate
			// configurations never share a name.
			conf.ViewName = string.Format("HeatMap{0}", Guid.NewGuid().ToString());
			conf.SupportsColumnNames = false;

			conf.IncludeHierarchyIndexColumns = false;

			var f0 = XAxis.FeatureMapDefinition;
			if (f0 != null) conf.AddFeatureMapDefinition(f0);

			var f1 = YAxis.FeatureMapDefinition;
			if (f1 != null) conf.AddFeatureMapDefinition(f1);

			// Set last so it reads HasExpressionColumns after the base configuration and the
			// feature maps have been added.
			conf.IgnoreColumnNames = conf.HasExpressionColumns;
		}

		/// <summary>
		/// Plot data is rebuilt on any axis data configuration change in the subtree and on the
		/// details' own triggers.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);

			// Atm, trigger in all axis changes
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), new[] {Axis.PropertyNames.DataConfiguration}));

			// Trigger if any relevant detail data changes
			Details.ConfigurePlotDataTriggers(triggers);
		}

		/// <summary>
		/// Rule definitions depend on the colorings and on ColorCategory, which decides whether
		/// colorings are split by an axis level.
		/// </summary>
		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);
			coloring.ConfigureRuleDefinitionTriggers(triggers);
			triggers.Add(Trigger.CreatePropertyTrigger(this, new[] { PropertyNames.ColorCategory }));
		}

		/// <summary>
		/// Registers rule definitions for each used coloring. When ColorCategory matches an axis
		/// level, each coloring gets a condition tying it to that level's values, and a typed fake
		/// column is added for the level. Otherwise the colorings are those assigned to the measure
		/// categories. Expression columns become fake columns for type checking, and each coloring
		/// then configures its rules with matching column names and display names.
		/// </summary>
		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);
			var xPlotDataAxisConfiguration = configurationBuilder.DataConfiguration.GetAxisConfiguration(XAxis.Name);
			var yPlotDataAxisConfiguration = configurationBuilder.DataConfiguration.GetAxisConfiguration(YAxis.Name);
			PlotDataAxisConfiguration measureAxisXY; //It holds the information on whether measure axis is X or Y
			int categoryLevelIndex;
            string columnName = null;
            ColoringCollection.GetColorCategoryInfo(ColorCategory, xPlotDataAxisConfiguration, yPlotDataAxisConfiguration, out measureAxisXY, out categoryLevelIndex);
			bool axisToSplitColoringBy = (measureAxisXY != null) && (!measureAxisXY.IsEmpty);
			if (axisToSplitColoringBy)
			{
                columnName = PlotDataModelNames.GetAxisLevelColumnName(measureAxisXY.Name, categoryLevelIndex);
			}
			// Maps each coloring to its condition over the axis level column; the rule definition
			// builder receives it for the axis split case.
			var columnNames = new Dictionary<Coloring, string>(); //used by coloring to create a condition to check for category
			var coloringsUsed = new Set<Coloring>(ReferenceEqualityComparer<Coloring>.Default);

			if (axisToSplitColoringBy)
			{
				var measureAxisExpressionTypeChecked = this.MeasureAxis.PlotExpressionTypeChecked;
				var measualDataType = measureAxisExpressionTypeChecked.IsValid ? measureAxisExpressionTypeChecked.Expression.AxisExpressions[0].DataType : DataType.Undefined;
                var axisDataType = measureAxisXY.LevelTypes[categoryLevelIndex];
                configurationBuilder.TypeCheckContext.AddAdditionalFakeColumn(new QualifiedName(columnName, configurationBuilder.DataConfiguration.ViewName),
                    axisDataType.DefaultProperties, measureAxisXY.LevelColumnOrigins[categoryLevelIndex]);
				//Group the coloring for the category key between numeric and non numeric coloring
				//as currently rule definition is tied to number and, category key in heatmap is same whether it is row or column.
                coloring.GetIndexedPropertyInformationForColoring(measualDataType, axisDataType, out var numericColoringForCategory, out var coloringDefault);
				var genericColoring = new StringBuilder();
				var genericColoringDelimiter = string.Empty;
				// For a coloring mapped to values a and b, the condition reads a = col OR b = col,
				// with a and b formatted as constants. Each value also adds ((col IS NULL) OR v <>
				// col) to genericColoring, joined by AND across all colorings. The default
				// coloring therefore matches rows whose level value is null or equals none of the
				// listed values.
				foreach (var coloringMapping in numericColoringForCategory)
				{
					var coloringCondition = new StringBuilder();
					var coloringConditionFixedDelimiter = "";
					foreach (var categoryKey in coloringMapping.Value)
					{
						coloringCondition.Append(coloringConditionFixedDelimiter);
						coloringConditionFixedDelimiter = " OR ";
						var formatter = new FormatConstantVisitor(categoryKey.GetPart(0));

						coloringCondition.Append(axisDataType.Accept(formatter));
						coloringCondition.Append(" = ");
						coloringCondition.Append(ExpressionUtilities.EscapeIdentifier(columnName));
						//generatic coloring 
						genericColoring.Append(genericColoringDelimiter);
						genericColoringDelimiter = " AND ";
						genericColoring.Append("((");
						genericColoring.Append(ExpressionUtilities.EscapeIdentifier(columnName));
						genericColoring.Append(" IS NULL) OR ");
						genericColoring.Append(axisDataType.Accept(formatter));
						genericColoring.Append(" <> ");
						genericColoring.Append(ExpressionUtilities.EscapeIdentifier(columnName));
						genericColoring.Append(')');
					}
					columnNames[coloringMapping.Key] = coloringCondition.ToString();
				}
				// The default coloring receives the generic condition; when no values are mapped,
				// that string is empty.
				if (coloringDefault != null)
				{
					columnNames[coloringDefault] = genericColoring.ToString();
				}
				coloringsUsed.AddRange(columnNames.Keys);
			}
			else
			{
				// Without an axis split, the colorings used are those assigned to the measure
				// categories.
				var availableCategories = ColoringCollection.GetAvailableCategories(measureAxis.PlotExpression);
				coloringsUsed.AddRange(coloring.GetColoringsForCategories(availableCategories));
			}

			// Expression columns are registered as fake columns so rule expressions that reference
			// them pass type checking.
			foreach (var expressionColumn in configurationBuilder.DataConfiguration.ValidExpressionColumns)
			{
				var realType = expressionColumn.DataType;
				configurationBuilder.TypeCheckContext.AddAdditionalFakeColumn(expressionColumn.ColumnName, realType.DefaultProperties, expressionColumn.Origin);
			}

			foreach (var coloringToApply in coloringsUsed)
			{
                // Names and display names come from parallel walks over the measures, so entry k
                // of each list refers to the same measure.
                var colorKeys = GetCalculationColumnNames(coloringToApply, axisToSplitColoringBy);
                var displayNames = GetCalculationColumnDisplayNames(coloringToApply, axisToSplitColoringBy);
                // Only a non-empty axis configuration takes this branch, since its coloring needs
                // an entry in columnNames.
                if (axisToSplitColoringBy)
                {
                    // On this branch columnNames has an entry for every coloring in coloringsUsed,
                    // because coloringsUsed was filled from its keys.
                    var ruleDefinitionContextBuilder = RuleDefinitionContextBuilder.CreateForCategories(coloringToApply.DocumentNodeId,
                          colorKeys, displayNames, Coloring.ColoringPlaceHolderColumn, columnName, columnNames[coloringToApply]);
                    coloringToApply.ConfigureRuleDefinitions(configurationBuilder, ruleDefinitionContextBuilder, Trellis, null);
                }
                else
                {
                    var ruleDefinitionContextBuilder = RuleDefinitionContextBuilder.CreateForMultipleColumns(coloringToApply.DocumentNodeId,
                        colorKeys, displayNames, Coloring.ColoringPlaceHolderColumn);
                    coloringToApply.ConfigureRuleDefinitions(configurationBuilder, ruleDefinitionContextBuilder, Trellis, null);
                }
            }
		}

		/// <summary>
		/// Returns the panel's layout, or null when the view is empty or no layout-items handle
		/// exists. The per-view-context HeatMapPlotLayoutContext is created on first use and
		/// stored. Layout data is cached under a GUID key kept in the panel's custom properties. A
		/// hit reuses the cached data; a miss builds a full layout and stores its data under a new
		/// key. InitViewContext clears the cache, so old keys then miss.
		/// </summary>
		internal HeatMapLayout CreateLayout(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			if (PlotDataModel.HasEmptyView)
			{
				return null;
			}

			HeatMapLayout result;

			// The handle is disposed when this block ends, after the layout has been built.
			using (var visualViewContextLayoutItemsDisposableCollectionHandle = viewContext.LayoutItemsHandle)
			{
				if (visualViewContextLayoutItemsDisposableCollectionHandle == null)
				{
					return null;
				}
				VisualViewContextLayoutItems visualViewContextLayoutItems = visualViewContextLayoutItemsDisposableCollectionHandle.Value;
				var ctx1 = visualViewContextLayoutItems.HeatMapPlotLayoutContext;
				if (ctx1 == null)
				{
					ctx1 = new HeatMapPlotLayoutContext(this);
					visualViewContextLayoutItems.HeatMapPlotLayoutContext = ctx1;
				}

				result = null;
				if (panel.CustomProperties.TryGetValue("HeatMapLayoutDataCacheKey", out var cacheKey) && GetLayoutCache(visualViewContextLayoutItems).TryGetValue((string)cacheKey, out var data))
				{
					result = new HeatMapLayout(this, ctx, ctx1, panel, data);
				}

				if (result == null)
				{
					result = new HeatMapLayout(this, ctx, ctx1, panel);
					string key = Guid.NewGuid().ToString();

					panel.CustomProperties["HeatMapLayoutDataCacheKey"] = key;
					GetLayoutCache(visualViewContextLayoutItems).Set(key, result.GetLayoutData());
				}
			}

			return result;
		}

		/// <summary>
		/// Builds a text grid from the rows FillMatrix fills. The first list is the header: Y
		/// expression names, then one entry per used X column. One list per used Y row follows,
		/// holding that row's formatted Y values and then its cell strings. Nothing is added when
		/// there is no view or no cell was filled.
		/// </summary>
		internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
		{
			if (PlotDataModel.View == null)
			{
				return;
			}

			var rowMapper = XAxis.Categorical.RowMapper;
			var columnMapper = YAxis.Categorical.RowMapper;
			// Each dimension is the mapper's numeric range width plus one; a range from 0 to 9
			// gives 10 slots, which FillMatrix indexes by category.
			var width = (int)rowMapper.NumericRange.Width + 1;
			var height = (int)columnMapper.NumericRange.Width + 1;
			var matrix = new string[width, height];
			var usedX = new IndexSet(width, false);
			var usedY = new IndexSet(height, false);
			FillMatrix(matrix, usedX, usedY);

			if (usedX.IsEmpty || usedY.IsEmpty)
			{
				return;
			}

			var xIndices = new int[usedX.Count];
			bool reversed = XAxis.Reversed;
			int i = 0;
			// X indices are taken in ascending order, reversed when the X axis is reversed: used
			// {1, 4, 7} gives [1, 4, 7], or [7, 4, 1] when reversed.
			foreach (var index in usedX)
			{
				xIndices[reversed ? usedX.Count - 1 - i : i] = index;
				i++;
			}
			
			// Y runs the other way: ascending only when the Y axis is reversed, so used {2, 5}
			// gives [5, 2] on a non-reversed axis.
			var yIndices = new int[usedY.Count];
			var j = 0;
			reversed = YAxis.Reversed;
			foreach (var index in usedY)
			{
				yIndices[reversed ? j : usedY.Count - 1 - j] = index;
				j++;
			}

			var columnHeader = new List<IPlotDetail>();
			bool showMeasureHeader;
			if (!YAxis.PlotExpression.IsEmpty)
			{
				//// heat map column values are from YAxis
				foreach (var axisExpression in YAxis.PlotExpression.AxisExpressions)
				{
					columnHeader.Add(new TextPlotDetail(axisExpression.GetDisplayName(null, false, false, null), MaxAutoConfiguredNumericMeasures));
				}
			}

			// With an empty X axis, a column without formatted values is labeled with the first
			// measure's display name.
			showMeasureHeader = XAxis.PlotExpression.IsEmpty;
			foreach (var xIndex in xIndices)
			{
				var bucketNumber = rowMapper.MapCategoryToLeaf(xIndex);
				var header = rowMapper.GetFormattedLeafValues(bucketNumber);
				if (showMeasureHeader && header.Length == 0)
				{
					header = new string[] { MeasureAxis.PlotExpression.AxisExpressions[0].GetDisplayName(null, false, false, null) };
				}
				columnHeader.Add(new TextPlotDetail(String.Join(Properties.Resources.LevelDelimiterDisplayString, header), MaxAutoConfiguredNumericMeasures));

			}

			toolTips.Add(columnHeader);

			// Y values lead each row only when Y has an expression, matching the Y names added to
			// the header.
			bool showRowHeader = !YAxis.PlotExpression.IsEmpty;
			foreach (var yIndex in yIndices)
			{
				var toolTip = new List<IPlotDetail>();
				if (showRowHeader)
				{
					var bucketNumber = columnMapper.MapCategoryToLeaf(yIndex);
					var header = columnMapper.GetFormattedLeafValues(bucketNumber);
					foreach (var eachHeader in header)
					{
						toolTip.Add(new TextPlotDetail(eachHeader, MaxAutoConfiguredNumericMeasures));
					}
				}

				foreach (var xIndex in xIndices)
				{
					// Cells FillMatrix never set are still null and become empty text.
					var value = matrix[xIndex, yIndex];
					toolTip.Add(new TextPlotDetail(value ?? string.Empty, MaxAutoConfiguredNumericMeasures));
				}

				toolTips.Add(toolTip);
			}
		}

		/// <summary>
		/// Adds the X and Y data configurations to the base axes.
		/// </summary>
		internal override IList<IDataAxis> GetAxes()
		{
			var result = base.GetAxes();
			result.Add(xAxis.DataConfiguration);
			result.Add(yAxis.DataConfiguration);
			return result;
		}

		internal override IZoomable[] GetAxesForZoom()
		{
			IZoomable[] result = new ScaleAxis[] { this.XAxis, this.YAxis };
			return result;
		}

		/// <summary>
		/// Legend items come in this order: base items, coloring, row dendrogram, column
		/// dendrogram.
		/// </summary>
		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);
			items.Add(this.coloring.LegendItem);
            items.Add(this.RowDendrogram.LegendItem);
            items.Add(this.ColumnDendrogram.LegendItem);
        }

		internal override Details GetDetails()
		{
			return details;
		}

		/// <summary>
		/// Describes the axes for conversion to other visualizations. Y is added before X; the Y
		/// undo action clears Reversed, and the X update action docks the scale near. The measure
		/// axis is labeled "Y" for at most one measure and "Measures" otherwise.
		/// </summary>
		internal override DimensionDescriptionCollection GetDimensions()
		{
			var result = new DimensionDescriptionCollection(Title);

			Action<Axis> update = axis =>
				{
					var scaleAxis = axis as ScaleAxis;
					if (scaleAxis != null)
					{
						scaleAxis.Scale.Dock = ScaleDock.Near;
					}
				};

			Action<Axis> undo = axis =>
				{
					var scaleAxis = axis as ScaleAxis;
					if (scaleAxis != null)
					{
						scaleAxis.Reversed = false;
					}
				};

			var yDescription = new DimensionDescription(string.Empty, YAxis, undo);
			result.AddDimension(yDescription);

			var xDescription = new DimensionDescription(string.Empty, XAxis, update);
			result.AddDimension(xDescription);

			if (MeasureAxis.PlotExpression.AxisExpressions.Count <= 1)
			{
				// use header "Y" for measures axis.
				var measureDescrption = new DimensionDescription("Y", MeasureAxis);
				result.AddDimension(measureDescrption);
			}
			else
			{
				// use header "Measures" for measures axis.
				var measureDescrption = new DimensionDescription("Measures", MeasureAxis);
				result.AddDimension(measureDescrption);
			}
			return result;
		}

		/// <summary>
		/// One expression column per measure index, followed by the details' columns.
		/// </summary>
		internal override IList<IExpressionColumn> GetExpressionColumns()
		{
			var results = base.GetExpressionColumns();

			for (int i = 0; i < MeasureAxis.PlotExpression.AxisExpressions.Count; i++)
			{
				results.Add(new HeatMapMeasureExpressionColumn(MeasureAxis, i));
			}

			Details.AddExpressionColumns(results);

			return results;
		}

		/// <summary>
		/// X and Y axis detail items with an expression get the heat map's own retriever; returning
		/// null leaves every other item to default handling.
		/// </summary>
		internal override DetailsRetriever GetPlotDetailOverride(DetailItem detailItem, DataRowCursorBuilder cursorBuilder)
		{
            if (detailItem is AxisDetailItem axisDetailItem)
            {
                if (axisDetailItem.Axis.Equals(xAxis) || axisDetailItem.Axis.Equals(yAxis))
                {
                    var axis = (ScaleAxis)axisDetailItem.Axis;
                    if (!axis.PlotExpression.IsEmpty)
                    {
                        return HeatmapRowAndColumnPlotDetail(cursorBuilder, axis, detailItem.IncludeValueName);
                    }
                }
            }
            return null;
		}

		/// <summary>
		/// Sort order is recomputed when either dendrogram's clustering settings, visibility or
		/// data change, or when SortBy or SortOrder change.
		/// </summary>
		internal override void GetSortOrderTrigger(DocumentNode target, IList<Trigger> triggers)
		{
			triggers.Add(Trigger.CreatePropertyTrigger(rowDendrogram, new[] { Dendrogram.PropertyNames.ClusteringSettings, Dendrogram.PropertyNames.Visible, Dendrogram.PropertyNames.DendrogramData }));
            triggers.Add(Trigger.CreatePropertyTrigger(columnDendrogram, new[] { Dendrogram.PropertyNames.ClusteringSettings, Dendrogram.PropertyNames.Visible, Dendrogram.PropertyNames.DendrogramData }));
			triggers.Add(Trigger.CreatePropertyTrigger(this, new[] { PropertyNames.SortBy, PropertyNames.SortOrder }));
			base.GetSortOrderTrigger(target, triggers);
		}

		/// <summary>
		/// Automatically converts correct kinds of dimensions to heatmap dimensions based on the <see cref="DimensionDescriptionKind">DimensionDescriptionKind</see>
		/// </summary>
		/// <param name="sourceVisualization">the visualization to copy dimensions from</param>
		/// <returns>True, if the visualization had appropriate dimensions</returns>
		internal override bool InitFrom(Visualization sourceVisualization)
		{
			// base.InitFrom runs even when false is returned for a source without dimensions.
			base.InitFrom(sourceVisualization);
			var dimensionCollection = sourceVisualization.GetDimensions();

			if (dimensionCollection.Count == 0)
			{
				return false;
			}

			List<DimensionDescription> extraDimensions = new List<DimensionDescription>();
			// look first for Y categorical
			DimensionDescription yDimension = dimensionCollection.GetCategoricalDimension(string.Empty, extraDimensions);
			// Y claims the first categorical dimension and X the next. The shared extraDimensions
			// list carries leftovers between calls, and the measure axis takes a continuous
			// dimension. Coloring is reset afterwards, since the measure expressions may have
			// changed.
			InitAxisFromDimension(YAxis, yDimension, false, extraDimensions);

			var xDimension = dimensionCollection.GetCategoricalDimension(string.Empty, extraDimensions);
			InitAxisFromDimension(XAxis, xDimension, false, extraDimensions);

			var measure = dimensionCollection.GetContinuousDimension(string.Empty, extraDimensions);
			InitAxisFromDimension(MeasureAxis, measure, true, extraDimensions);

			AutoConfigureColoring();
			return true;
		}

		/// <summary>
		/// Get the preferences determining default settings of this class
		/// </summary>
		/// <param name="preferenceManager">The global preference manager</param>
		/// <returns>The preference</returns>
		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<HeatMapPreferences>();
		}

		/// <summary>
		/// Clears cached layout data so no panel reuses layout computed for an earlier view
		/// context. Then it registers the scales as device mapper providers and adds the dendrogram
		/// areas and single-scale areas for both axes.
		/// </summary>
		internal override void InitViewContext(Plot2dViewContext viewContext)
		{
			base.InitViewContext(viewContext);
			using (var visualViewContextLayoutItemsDisposableCollectionHandle = viewContext.LayoutItemsHandle)
			{
				if (visualViewContextLayoutItemsDisposableCollectionHandle != null)
				{
					VisualViewContextLayoutItems visualViewContextLayoutItems = visualViewContextLayoutItemsDisposableCollectionHandle.Value;
					GetLayoutCache(visualViewContextLayoutItems).Clear();
				}
			}
			viewContext.PlotLayout.SetPanelDeviceMapperProviders(XAxis.Scale, YAxis.Scale);
			viewContext.PlotLayout.AddPageArea(this.rowDendrogramArea);
            viewContext.PlotLayout.AddPageArea(this.columnDendrogramArea);
			viewContext.PlotLayout.AddPageArea(new SingleScalePageArea(xAxis, /* allowStretch = */ false));
			viewContext.PlotLayout.AddPageArea(new SingleScalePageArea(yAxis, /* allowStretch = */ false));
		}

		internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point)
		{
		}

		/// <summary>
		/// X and Y axes never auto-bin. For the measure axis, heuristics are applied and a default
		/// coloring is created once for each rule type among the measure data types; returning true
		/// ends handling there. Other axes continue to the scale-label renderer setup and the base
		/// handling.
		/// </summary>
		internal override bool OnConfigureAxis(IDataAxis axis, PlotHeuristics heuristics)
		{
			// If the axis is of type x or y present then set the AllowAutoBin to false.
			// Auto binning is not allowed in heatmap for x and y axis because heatmap is two dimension and binning in x or y would result in making it 3 dimension
			if (xAxis.Equals(axis) || yAxis.Equals(axis))
			{
				// Configure the axis so that AutoBin is not possible.
				heuristics.SetProperty("AllowAutoBin", false);
			}
			// Apply common heuristics for measure axis and the axis labels. Returning true indicates the axis was handled.
			if (measureAxis.Equals(axis))
			{
				heuristics.Apply(this);
				var colorSchemePreferences = Context.GetService<PreferenceManager>().GetPreference<ColorSchemePreferences>();
                foreach (var dataType in measureAxis.AxisExpressionDisplayNameToDataType.Values)
                {
                    // String and Boolean get a categorical scheme from the preferences, or a
                    // categorical rule when no scheme is set; numeric and temporal types get a
                    // default continuous rule. Each Default…Reference check keeps two measures of
                    // one type from creating two colorings.
                    Coloring.TryConvertDataTypeToColorRuleCategory(dataType, out ColorRuleType ruleCategory);
                    switch (ruleCategory)
                    {
                        case ColorRuleType.String:
                            if (Colorings.DefaultStringReference == null)
                            {
                                var rules = Colorings.AddNew(Properties.Resources.ColorRuleCollectionsDefaultString);
                                if (!Coloring.SetDefaultScheme(rules, RuleMode.Categorical, colorSchemePreferences))
                                {
                                    rules.AddCategoricalColorRule();
                                }
                                Colorings.DefaultStringReference = rules;
                            }
                            break;
                        case ColorRuleType.Numeric:
                            if (Colorings.DefaultNumericReference == null)
                            {
                                var rules = Colorings.AddNew(Properties.Resources.ColorRuleCollectionsDefaultNumeric);
                                rules.AddDefaultContinuousColorRule();
                                Colorings.DefaultNumericReference = rules;
                            }
                            break;
                        case ColorRuleType.Date:
                            if (Colorings.DefaultDateReference == null)
                            {
                                var rules = Colorings.AddNew(Properties.Resources.ColorRuleCollectionsDefaultDate);
                                rules.AddDefaultContinuousColorRule();
                                Colorings.DefaultDateReference = rules;
                            }
                            break;
                        case ColorRuleType.Time:
                            if (Colorings.DefaultTimeReference == null)
                            {
                                var rules = Colorings.AddNew(Properties.Resources.ColorRuleCollectionsDefaultTime);
                                rules.AddDefaultContinuousColorRule();
                                Colorings.DefaultTimeReference = rules;
                            }
                            break;
                        case ColorRuleType.DateTime:
                            if (Colorings.DefaultDateTimeReference == null)
                            {
                                var rules = Colorings.AddNew(Properties.Resources.ColorRuleCollectionsDefaultDateTime);
                                rules.AddDefaultContinuousColorRule();
                                Colorings.DefaultDateTimeReference = rules;
                            }
                            break;
                        case ColorRuleType.TimeSpan:
                            if (Colorings.DefaultTimeSpanReference == null)
                            {
                                var rules = Colorings.AddNew(Properties.Resources.ColorRuleCollectionsDefaultTimeSpan);
                                rules.AddDefaultContinuousColorRule();
                                Colorings.DefaultTimeSpanReference = rules;
                            }
                            break;
                        case ColorRuleType.Boolean:
                            if (Colorings.DefaultBooleanReference == null)
                            {
                                var rules = Colorings.AddNew(Properties.Resources.ColorRuleCollectionsDefaultBoolean);
                                if (!Coloring.SetDefaultScheme(rules, RuleMode.Categorical, colorSchemePreferences))
                                {
                                    rules.AddCategoricalColorRule();
                                }
                                Colorings.DefaultBooleanReference = rules;
                            }
                            break;
                    }
                }
                return true;
			}

			ValueRendererSettingsAdapter.ConfigureScaleLabelRendererFromHeuristics(heuristics, this.Data, this.XAxis);
			ValueRendererSettingsAdapter.ConfigureScaleLabelRendererFromHeuristics(heuristics, this.Data, this.YAxis);

			return base.OnConfigureAxis(axis, heuristics);
		}

		internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo)
		{
			// Mark, pick and highlight all build the layout through CreateLayout; a null layout
			// means there is nothing to act on.
			HeatMapLayout layout = CreateLayout(viewContext, ctx, panel);
			if (layout != null)
			{
				layout.Mark(markInfo);
			}
		}

		internal override void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo)
		{
			// CreateLayout can return null on an empty view or a missing layout handle.
			HeatMapLayout layout = CreateLayout(viewContext, ctx, panel);
			if (layout == null)
			{
				return;
			}
			IndexSet indices = layout.PickNext(pickInfo.Direction);
			if (indices != null)
			{
				pickInfo.Result = new PickResult(indices);
			}
		}

		internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
		{
			HeatMapLayout layout = CreateLayout(viewContext, ctx, panel);
			if (layout != null)
			{
				layout.Pick(viewContext, pickInfo);
			}
		}

		internal override void LogRendering()
		{
			CorePerformanceCounters.Visualization.IncreaseHeatMapRenderCount();
		}

		/// <summary>
		/// Renders inside a timing block, then reports issues for each visible dendrogram. A
		/// circular-dependency warning is added only when it is both cyclic and manually updated,
		/// plus whatever DendrogramIssueReporter finds in its data.
		/// </summary>
		internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
            using (Timing.BeginBlock("HeatMap.OnRenderPanel"))
			{
				HeatMapLayout layout = CreateLayout(viewContext, ctx, panel);

				if (layout != null)
				{
					layout.Render();
				}
			}
            //Visualize result of Dendrogram
            if (this.RowDendrogram.Visible)
            {
                if (this.RowDendrogram.IsCyclic && this.RowDendrogram.ManualUpdate)
                {
                    viewContext.PlotIssues.Report(Properties.Resources.HeatMapRowClusteringIssueCircularDependencyTitle, Properties.Resources.HeatMapClusteringIssueCircularDependencyMessage, SeverityRank.Warning);
                }

                DendrogramIssueReporter.Report(this.RowDendrogram.DendrogramData, Properties.Resources.HeatMapRowDendrogram, viewContext.PlotIssues);

            }

            if (this.ColumnDendrogram.Visible)
            {
                if (this.ColumnDendrogram.IsCyclic && this.ColumnDendrogram.ManualUpdate)
                {
                    viewContext.PlotIssues.Report(Properties.Resources.HeatMapColumnClusteringIssueCircularDependencyTitle, Properties.Resources.HeatMapClusteringIssueCircularDependencyMessage, SeverityRank.Warning);
                }

                DendrogramIssueReporter.Report(this.ColumnDendrogram.DendrogramData, Properties.Resources.HeatMapColumnDendrogram, viewContext.PlotIssues);
            }
		}

		internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows)
		{
			HeatMapLayout layout = CreateLayout(viewContext, ctx, panel);
			if (layout != null)
			{
				layout.RenderHighlight(viewContext, highlightedPanelRows);
			}
		}

		internal override void OnZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, Plot2dViewContext viewContext, Plot2dPanel panel, PointF point, double zoomFactor)
		{
			ZoomUtilities.ZoomAroundPoint(zoomResult, panel, point, zoomFactor, xAxis, yAxis);
		}

		[Protected]
		internal override ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF rectangle)
		{
			Robustness.ValidateArgumentNotNull("panel", panel);
			return ZoomUtilities.ZoomRectangle(rectangle, panel.XDeviceMapper, this.XAxis, panel.YDeviceMapper, this.YAxis);
		}

		internal void RenderSortArrows(Alignment alignment, RenderContext renderContext, IList<RenderedLabel> renderedLabels, RectangleF clipArea)
		{
			// Arrows appear only on top or bottom labels while measure sorting applies, and only
			// under the label whose text equals SortBy.
			if ((alignment == Alignment.Top || alignment == Alignment.Bottom) && IsSorting)
			{
				// Move the up arrow 1 pixel down to match the distance to the middle of the labels at the top
				var arrowColor = ColorInfo.Gray(153);
				foreach (var currentLabel in renderedLabels)
				{
					if (currentLabel.Label == SortBy.ToString())
					{
						var middleOfLabel = (int)(currentLabel.Bounds.Left + (currentLabel.Bounds.Width / 2) + 0.5f); // round up to consistent pixel position
						// Up means high values on top: descending on a reversed Y axis, or
						// ascending on a normal one. AutoConfigureCore reverses Y, so a descending
						// sort there draws an up arrow.
						var isUpPointerMeaningHighValuesOnTop = ((SortOrder == SortOrder.Descending) && YAxis.Reversed) || ((SortOrder == SortOrder.Ascending) && !YAxis.Reversed);

						if (alignment == Alignment.Top)
						{
							if (isUpPointerMeaningHighValuesOnTop)
							{
								BoxPlotStatisticsTable.DrawArrow(renderContext, new RectangleF(middleOfLabel - 7, clipArea.Bottom - 8, 12, 11), PickDirection.Up, arrowColor);
							}
							else
							{
								BoxPlotStatisticsTable.DrawArrow(renderContext, new RectangleF(middleOfLabel - 7, clipArea.Bottom - 9, 12, 11), PickDirection.Down, arrowColor);
							}
						}
						else
						{
							if (isUpPointerMeaningHighValuesOnTop)
							{
								BoxPlotStatisticsTable.DrawArrow(renderContext, new RectangleF(middleOfLabel - 7, clipArea.Top - 3, 12, 11), PickDirection.Up, arrowColor);
							}
							else
							{
								BoxPlotStatisticsTable.DrawArrow(renderContext, new RectangleF(middleOfLabel - 7, clipArea.Top - 4, 12, 11), PickDirection.Down, arrowColor);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A trellised view keeps the base order only. A visible dendrogram sorts its own axis, the
		/// row dendrogram for Y and the column dendrogram for X; otherwise only Y can be sorted by
		/// measure.
		/// </summary>
		internal override void SetSortOrder(DocumentNode target, CategoryMapper rowMapper)
		{
			base.SetSortOrder(target, rowMapper);

			if (Trellis.IsTrellising)
			{
				return;
			}

            Dendrogram dendrogram = null;
			if (target == YAxis && RowDendrogram.Visible)
			{
				dendrogram = RowDendrogram;
			}

			if (target == XAxis && ColumnDendrogram.Visible)
			{
				dendrogram = ColumnDendrogram;
			}

			if (dendrogram != null)
			{
                SetSortOrderUsingDendrogram(rowMapper, dendrogram);
				return;
			}

			// Sorting by a measure is only done on the Y axis.
			if (target == YAxis)
			{
				SetSortOrderUsingMeasure(rowMapper);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void SortingLabelClicked(object sender, EventArgs e)
		{
			// The sender must be a Plot2dButton whose Tag holds the label text; either cast throws
			// otherwise.
			var button = (Plot2dButton)sender;
			var label = (string)button.Tag;

			UpdateSortBy(label);
		}

		internal override bool SupportsFilterRulesCore()
		{
			return true;
		}

		/// <summary>
		/// Changing the data table is refused while either dendrogram is visible.
		/// </summary>
		protected override bool SupportsTryChangeDataTable(DataTable newDataTable)
		{
			if (RowDendrogram.Visible || ColumnDendrogram.Visible)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds the two dendrogram layout properties to the base refresh trigger.
		/// </summary>
		internal override Trigger GetDataTablesNeedsRefreshTrigger()
        {
            var triggers = new List<Trigger>();
            triggers.Add(base.GetDataTablesNeedsRefreshTrigger());
            triggers.Add(Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(this, PropertyNames.RowDendrogramLayout),
                Trigger.CreatePropertyTrigger(this, PropertyNames.ColumnDendrogramLayout)));
			return Trigger.CreateCompositeTrigger(triggers.ToArray());
		}

		/// <summary>
		/// Only the X axis reports table column names, which are the measure display names; every
		/// other axis gets null.
		/// </summary>
		internal IList<string> TablePlotColumnDisplayNames(Axis axis)
		{
			if (!ReferenceEquals(axis, this.XAxis))
			{
				return null;
			}

			return this.MeasureAxis.AxisExpressionDisplayNames;
		}

		/// <summary>
		/// Numeric types default to Avg; other types use the base rule.
		/// </summary>
		internal override string GetDefaultAggregationMethodCore(DataType dataType, bool preferFirstToCount, IDataAxis axis)
		{
			if ((dataType != null) && dataType.IsNumeric)
				return DefaultHeatmapAggregationMethod;

			return base.GetDefaultAggregationMethodCore(dataType, preferFirstToCount, axis);
		}

		/// <summary>
		/// Multiple selections are split into panels only when no trellis is active yet.
		/// </summary>
		internal override void HandleMultipleSelectionsCore()
		{
			if (!this.Trellis.IsTrellising)
			{
				this.Trellis.TrellisMode = TrellisMode.Panels;
				Visualization.ApplySelectionsOnAxis(this.Trellis.PanelAxis);
			}
		}

		/// <summary>
		/// Adds configuration errors for visible dendrograms combined with a trellis, with
		/// ShowFilteredRange on either axis, or, unless streaming is allowed everywhere, with
		/// streaming data. The streaming checks are an else-if chain, so at most one streaming
		/// error is added: main table first, then other referenced tables, then filterings that
		/// depend on streaming data.
		/// </summary>
		internal override void GeneratePlotMessagesCore(IList<PlotMessage> messages)
		{
			base.GeneratePlotMessagesCore(messages);
            if (Trellis.IsTrellising)
			{
                if (this.RowDendrogram.Visible || this.ColumnDendrogram.Visible)
				{
                    messages.Add(PlotMessage.Error(Properties.Resources.ConfigurationError_DendrogramCombinedWithTrellis));
				}
			}

            if ((this.XAxis.CategoryMode == CategoryMode.ShowFilteredRange) || (this.YAxis.CategoryMode == CategoryMode.ShowFilteredRange))
            {
                if (this.RowDendrogram.Visible || this.ColumnDendrogram.Visible)
                {
                    messages.Add(PlotMessage.Error(Properties.Resources.ConfigurationError_DendrogramCombinedWithShowFilteredRange));
                }
            }

			if (!FeatureToggles.AllowStreamingEverywhere)
			{
                 if (this.Data.DataTableReference != null &&
					(this.RowDendrogram.Visible || this.ColumnDendrogram.Visible)) // Are there any dendrograms?
				{
					// Heat maps with dendrograms do currently not supported streaming tables and streaming selections
					if (this.Data.DataTableReference.IsContinuousStreaming)
					{
						messages.Add(PlotMessage.Error(Properties.Resources.ConfigurationError_DendrogramsNoSupportedWithStreamingMainTable));
					}
					else if (this.DataConfiguration.AllReferencedTables.Any(table => table.IsContinuousStreaming))
					{
						messages.Add(PlotMessage.Error(Properties.Resources.ConfigurationError_DendrogramsNoSupportedWithStreamingSecondaryTable));
					}
					else if (this.Data.Filterings.Any(selection => selection.DependsOnStreamingData(this.Data.DataTableReference)))
					{
						messages.Add(PlotMessage.Error(Properties.Resources.ConfigurationError_DendrogramsNoSupportedWhenLimitedByStreamingMarking));
					}
				}
			}
		}

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			yield return "heat-map";
			foreach (var e in base.EnumerateClassesCore())
			{
				yield return e;
			}
		}

		/// <summary>
		/// Returns true if aggregation is enabled
		/// </summary>
		/// <returns>True if aggregation is enabled</returns>
		protected internal override bool IsAggregationEnabled()
		{
			// Aggregation is off only when Y contains a row number and X is empty, that is, one
			// bucket per row.
			if (yAxis.PlotExpression.ContainsRowNumber() && xAxis.PlotExpression.IsEmpty)
			{
				return false;
			}

			return true;
		}

		#endregion Non public API methods

		#region Protected API methods

		/// <summary>
		/// Registers three handlers. UpdateClusterColumns runs when the X expression, any trellis
		/// axis expression, or dendrogram visibility or manual update changes. UpdateColorCategory
		/// runs on data configuration changes. HandleRenames is an invariant keeper on column
		/// names.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

            var clusteringTrigger = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this.Trellis.RowAxis, Axis.PropertyNames.PlotExpression),
				Trigger.CreatePropertyTrigger(this.Trellis.ColumnAxis, Axis.PropertyNames.PlotExpression),
				Trigger.CreatePropertyTrigger(this.Trellis.PageAxis, Axis.PropertyNames.PlotExpression),
				Trigger.CreatePropertyTrigger(this.Trellis.PanelAxis, Axis.PropertyNames.PlotExpression),
                Trigger.CreatePropertyTrigger(this.RowDendrogram, Dendrogram.PropertyNames.Visible, Dendrogram.PropertyNames.ManualUpdate),
                Trigger.CreatePropertyTrigger(this.ColumnDendrogram, Dendrogram.PropertyNames.Visible, Dendrogram.PropertyNames.ManualUpdate));
		var xAxisInvalidationTrigger = Trigger.CreatePropertyTrigger(this.XAxis, Axis.PropertyNames.PlotExpression);

			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteInCurrentView,
				this.UpdateClusterColumns,
                xAxisInvalidationTrigger, clusteringTrigger);
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, this.UpdateColorCategory, Trigger.CreatePropertyTrigger(this, Visualization.PropertyNames.DataConfiguration));

			// The mutable trigger follows whatever table is currently referenced and watches the
			// Name of its columns, so renames in a newly assigned table are seen as well.
			var dataTableReferenceTrigger = Trigger.CreateMutablePropertyTrigger(Data, VisualizationData.PropertyNames.DataTableReference,
				(DataTable table) => Trigger.CreateSubTreeTrigger(table, typeof(DataColumn), DataColumn.PropertyNames.Name));

			eventManager.AddInvariantKeeper(this.HandleRenames, PrivatePropertyNames.UpdateColoringNames, dataTableReferenceTrigger);
		}

		/// <summary>
		/// Writes each child under the same key the deserialization constructor reads; runtime
		/// properties are not written.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Coloring, coloring);
			SerializeProperty(info, context, colorCategory);
			SerializeProperty(info, context, sortBy);
			SerializeProperty(info, context, sortOrder);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Measures, measureAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.X, xAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, yAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, details);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowDendrogram, rowDendrogram);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnDendrogram, columnDendrogram);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowDendrogramArea, rowDendrogramArea);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnDendrogramArea, columnDendrogramArea);
		}

		/// <summary>
		/// Returns the heat map itself for its own type and for each interface it implements here,
		/// otherwise defers to the base.
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(HeatMap))
			{
				return this;
			}

			if (serviceType == typeof(IDendrogramProvider))
			{
				return this;
			}

			if (serviceType == typeof(IColorRuleVisualization))
			{
				return this;
			}

			if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
			{
				return this;
			}

			if (serviceType == typeof(ITabularColoringPlot))
			{
				return this;
			}

			return base.GetService(serviceType);
		}

		/// <summary>
		/// After configuration, waits for the transaction to complete. If either pruning is owned
		/// by another node id, it re-owns both prunings and recreates their prune columns in a new
		/// transaction. Data view evaluation on the application thread is suppressed meanwhile.
		/// </summary>
		protected override void OnConfigured()
        {
            base.OnConfigured();

			AddTransactionCompletingCallback(delegate
			{
				using (new DataViewEvaluationOnApplicationThreadSuppression())
				{
					if (DocumentNodeId != this.RowDendrogram.Pruning.OwningGuid || DocumentNodeId != this.ColumnDendrogram.Pruning.OwningGuid)
					{
						// We need to delay this change until the transaction is completing. We cannot change the node structure as we are
						// adding it to the document tree.
						Transactions.ExecuteTransaction(delegate
						{
							SetupDendrogramPruningDuplicate(RowDendrogram.Pruning, CreateRowClustersColumnName());
							SetupDendrogramPruningDuplicate(ColumnDendrogram.Pruning, CreateColumnClustersColumnName());
						});
					}
				}
			});
		}

		/// <summary>
		/// Encodes which axes are set as a three-digit number: measure = 100, X = 10, Y = 1.
		/// Measure and Y give 101 and the Y title; measure, X and Y give 111. A measure alone (100)
		/// or any state without a measure falls to the default title.
		/// </summary>
		protected override string GenerateAutoTitleCore()
		{
			int hasMeasure = this.MeasureAxis.PlotExpression.IsEmpty ? 0 : 100;
			int hasX = this.XAxis.PlotExpression.IsEmpty ? 0 : 10;
			int hasY = this.YAxis.PlotExpression.IsEmpty ? 0 : 1;
			int state = hasMeasure + hasX + hasY;
			switch (state)
			{
				case 100 + 10:
					return Properties.Resources.HeatMapAutoTitleX;
				case 100 + 0 + 1:
					return Properties.Resources.HeatMapAutoTitleY;
				case 100 + 10 + 1:
					return Properties.Resources.HeatMapAutoTitleXandY;
				default:
					return Properties.Resources.HeatMapDefaultTitle;
			}
		}

		#endregion Protected API methods

		/// <summary>
		/// Column layout depends on filtering, X nesting mode, column dendrogram data and the
		/// measure expression.
		/// </summary>
		private static Trigger ColumnDendrogramLayoutTrigger_(DocumentNode node)
		{
			var visualization = (HeatMap)node;
			var triggers = new List<Trigger>
			{
				visualization.Data.FilteringTrigger,
				Trigger.CreatePropertyTrigger(visualization.XAxis, Axis.PropertyNames.NestingMode),
                Trigger.CreatePropertyTrigger(visualization.ColumnDendrogram, Dendrogram.PropertyNames.DendrogramData),
				Trigger.CreatePropertyTrigger(visualization.MeasureAxis, Axis.PropertyNames.Expression)
			};
			return Trigger.CreateCompositeTrigger(triggers.ToArray());
		}

		// When a) the categorical map is computed, and b) node filtering changes
		private static ImmutableRowIndexMap ColumnIndexMapComputer_(DocumentNode node)
		{
			// With an empty X axis the columns are the measures. An invalid source gives a null
			// map, an automatic dendrogram gives an identity map over the column leaves, and a
			// manual dendrogram maps each of its leaves to that leaf's position among the current
			// column leaves, or to -1. With an X expression, each X node's root rows are repeated
			// once per included measure and mapped many-to-many to root table rows.
			var heatMap = (HeatMap)node;
			var dataView = heatMap.PlotDataModel.View;
			if (heatMap.XAxis.PlotExpression.IsEmpty)
			{
				if (!heatMap.IsValidPlotDataSource)
				{
					return ImmutableRowIndexMap.Wrap((IRowIndexMap)null);
				}
                var columnClusterer = heatMap.ColumnDendrogram;
				var columnLeafIdentifiers = heatMap.ColumnLeafIdentifiers;
				if (!columnClusterer.ManualUpdate)
					return ImmutableRowIndexMap.Wrap(new IdentityIndexMap(columnLeafIdentifiers.Count));
				var columnClusterLeafIdentifiers = columnClusterer.ManualLeafIdentifiers;
				// Example: current leaves [m1, m2, m3] and manual leaves [m3, m9, m1]; if
				// includedLeaves holds m1 and m3, the mapping is [2, -1, 0].
				var includedLeaves = CategoryKey.Match(columnClusterLeafIdentifiers, columnLeafIdentifiers);

				var leafPositions = new Dictionary<CategoryKey, int>();
				var i = 0;
				foreach (var identifier in columnLeafIdentifiers)
				{
					if (includedLeaves.Contains(identifier))
						leafPositions.Add(identifier, i);
					else
						leafPositions.Add(identifier, -1);
					i++;
				}

				var indexMapping = new List<int>();

				foreach (var identifier in columnClusterLeafIdentifiers)
				{
					if (includedLeaves.Contains(identifier))
					{
						var identifier1 = identifier;
						var columnMapperPosition = leafPositions[identifier1];
						indexMapping.Add(columnMapperPosition);
					}
					else
					{
						indexMapping.Add(-1);
					}
				}

				return ImmutableRowIndexMap.Wrap(new IndexMap(indexMapping));
			}
			else
			{
				var axisRedNode = DataColumn.GetImplementationHierarchy(heatMap.XAxis.Column);
				// Repeat yields each X node's set once per included measure: with two included
				// measures, S0, S1 become S0, S0, S1, S1.
				return ImmutableRowIndexMap.WrapManyToMany(Repeat(GetRootDataTableIndexes(dataView, axisRedNode), heatMap.ComputeIncludedMeasures().Count), dataView.GetRootTable().RowCount);
			}
		}

		/// <summary>
		/// Collects the values of filtered X leaves whose measure is included, in leaf order. Leaf
		/// numbers are made zero-based by subtracting FirstLeaf to index the included set, then
		/// shifted back to read the values. An X mapper that is not a CategoryMapper gives an empty
		/// list.
		/// </summary>
		private static ImmutableList<CategoryKey> ColumnLeafIdentifiersCompute(DocumentNode node)
		{
			var heatMap = (HeatMap)node;
			var identifierList = new List<CategoryKey>();
			if (heatMap != null)
			{
				var mapper = heatMap.XAxis.RawRowMapper as CategoryMapper;
				if (mapper != null)
				{
					var included = heatMap.ComputeIncludedColumnLeafNodes(mapper);
					foreach (var node1 in mapper.FilteredLeafNodes)
					{
						var leafx = node1 - mapper.FirstLeaf;
						if (included[leafx])
						{
							var identifier = new CategoryKey(mapper.GetLeafValues(leafx + mapper.FirstLeaf));
							identifierList.Add(identifier);
						}
					}
                }
			}
			return new ImmutableList<CategoryKey>(identifierList);
		}

		private static Trigger ColumnLeafIdentifiersTrigger_(DocumentNode node)
		{
			var visualization = (HeatMap)node;
			var triggers = new List<Trigger>
			{
				visualization.Data.FilteringTrigger,
				Trigger.CreatePropertyTrigger(visualization.XAxis, Axis.PropertyNames.Expression),
				Trigger.CreatePropertyTrigger(visualization.MeasureAxis, Axis.PropertyNames.Expression)
			};
			return Trigger.CreateCompositeTrigger(triggers.ToArray());
		}

		/// <summary>
		/// Requires the X raw mapper to be a CategoryMapper; the cast throws otherwise.
		/// </summary>
		private static Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>> ColumnLeafPropertiesCompute(DocumentNode node)
		{
			return ((CategoryMapper)((HeatMap)node).XAxis.RawRowMapper).GetLeafProperties();
		}

		// The dendrogram layout is computed from the dendrogram data (or more precisely its validity), and the continuous range on the axis (emptyness or not).
        private static DendrogramLayout ComputeColumnDendrogramLayout(DocumentNode node)
        {
            // Null when the column dendrogram data is invalid or the X mapper is null or empty.
            // The last argument is true only for a non-empty X axis over a non-external table.
            var heatMap = (HeatMap)node;
            var hierarchyData = heatMap.ColumnDendrogram.DendrogramData;

            if (!hierarchyData.IsValid)
            {
                return null;
            }

            var xCategoryMapper = heatMap.XAxis.Categorical.RowMapper;
            if ((xCategoryMapper == null) || (xCategoryMapper.IsEmpty))
            {
                return null;
            }

            bool xExpressionHasColumns = !heatMap.XAxis.PlotExpression.IsEmpty && !heatMap.Data.DataTableReference.IsExternal;

            return new DendrogramLayout(
                hierarchyData.ValidHierarchy,
                new DendrogramUMapper(xCategoryMapper, heatMap.ColumnDendrogram),
                xExpressionHasColumns);
        }

		// The dendrogram layout is computed from the dendrogram data (or more precisely its validity), and the continuous range on the axis (emptyness or not).
        private static DendrogramLayout ComputeRowDendrogramLayout(DocumentNode node)
        {
            // Mirrors the column layout for Y; here the last argument depends only on the table
            // not being external.
            var heatMap = (HeatMap)node;
            var hierarchyData = heatMap.RowDendrogram.DendrogramData;

            if (!hierarchyData.IsValid)
            {
                return null;
            }

            var yCategoryMapper = heatMap.YAxis.Categorical.RowMapper;
            if ((yCategoryMapper == null) || (yCategoryMapper.IsEmpty))
            {
                return null;
            }

            return new DendrogramLayout(
                hierarchyData.ValidHierarchy,
                new DendrogramUMapper(yCategoryMapper, heatMap.RowDendrogram),
                // yExpressionHasColumns =
                !heatMap.Data.DataTableReference.IsExternal);
        }

		/// <summary>
		/// Creates the cache on first use and stores it on the layout items, so every panel of one
		/// view context shares it.
		/// </summary>
		private static DataCache<string, HeatMapLayoutData> GetLayoutCache(VisualViewContextLayoutItems visualViewContextLayoutItems)
		{
			var cache = visualViewContextLayoutItems.HeatMapLayoutCache;
			if (cache == null)
			{
				cache = new DataCache<string, HeatMapLayoutData>();
				visualViewContextLayoutItems.HeatMapLayoutCache = cache;
			}
			return cache;
		}

		/// <summary>
		/// Lazily yields, for each hierarchy node of dh, the set of root-table rows in it.
		/// Aggregated base maps supply the sets directly. For non-aggregated maps, rows are read
		/// sorted by node index and grouped: node values 0, 0, 1, 3 with row ids 5, 2, 7, 9 yield
		/// {2, 5}, {7}, {9}. Nodes without rows yield nothing, and negative row ids are left out.
		/// Being an iterator, the null check and disposal of objectsToDispose happen only during
		/// enumeration.
		/// </summary>
		private static IEnumerable<IndexSet> GetRootDataTableIndexes(DataView2WithHierarchies dataView, CxxDataHierarchy dh)
		{
			Robustness.ValidateArgumentNotNull("dataView", dataView);

			using (DisposableCollection objectsToDispose = new DisposableCollection())
			{
				var map = dataView.CreateBaseMap(objectsToDispose);
				var aggregatedMap = map as CxxAggregatedBaseMap;
				var nonAggregatedMap = map as CxxNonAggregatedBaseMap;

				if (aggregatedMap != null)
				{
					foreach (IndexSet set in aggregatedMap.GetRootDataTableIndexesForNodes_ForHeatMapOnly(dh.Name))
					{
						yield return set;
					}
				}
				else if (nonAggregatedMap != null)
				{
					var builder = new DataRowCursorBuilder(dataView);
					var baseRowIndexCursor = builder.Create<int>(dataView.GetColumn("__RowId__"));
					int baseRowCount = dataView.GetRootTable().RowCount;
					var redNodeCursor = builder.Create<int>(dataView.GetColumn(PlotDataModelNames.GetAxisIndexColumnName(dh.Name)));
					builder.AddOrderBy(redNodeCursor, SortOrder.Ascending); // Quicker extraction after sorting
					using (DataRowCursor2 cursor = builder.Build())
					{
						int lastRedNode = -1;
						IndexSetBuilder rBuilder = null;
						while (cursor.MoveNext())
						{
							// Rows arrive grouped by hierarchy node because of the ascending
							// sort. One IndexSet is emitted each time the node value changes, plus
							// a final one after the loop.
							if (lastRedNode != redNodeCursor.CurrentValue)
							{
								// lastRedNode starts at -1, so no empty set is emitted before the
								// first row.
								if (lastRedNode >= 0)
								{
									yield return rBuilder.Build();
								}
								rBuilder = new IndexSetBuilder(baseRowCount);
								lastRedNode = redNodeCursor.CurrentValue;
							}
							int rIndex = baseRowIndexCursor.CurrentValue;
							if (rIndex >= 0)
								rBuilder.AddIndex(rIndex);
						}
						// Emits the final group; with no rows at all, nothing is yielded.
						if (lastRedNode >= 0)
							yield return rBuilder.Build();
					}
				}
				else
				{
					throw ExceptionHelper.InvalidOperation("Unexpected base map.");
				}
			}
		}

		/// <summary>
		/// Yields one set per view row, holding that row's base row, or nothing when its id is
		/// negative; aggregated maps supply sets over all view rows directly.
		/// </summary>
		private static IEnumerable<IndexSet> GetRootDataTableIndexes(DataView2WithHierarchies dataView)
		{
			Robustness.ValidateArgumentNotNull("dataView", dataView);

			using (DisposableCollection objectsToDispose = new DisposableCollection())
			{
				var map = dataView.CreateBaseMap(objectsToDispose);
				var aggregatedMap = map as CxxAggregatedBaseMap;
				var nonAggregatedMap = map as CxxNonAggregatedBaseMap;

				if (aggregatedMap != null)
				{
					var allItems =
						new IndexSet(dataView.GetRowCount(), true).SetReadOnly();
					foreach (var set in aggregatedMap.GetRootDataTableIndexes_ForHeatMapOnly(allItems))
					{
						yield return set;
					}
				}
				else if (nonAggregatedMap != null)
				{
					var builder = new DataRowCursorBuilder(dataView);
					var baseRowIndexCursor = builder.Create<int>(dataView.GetColumn("__RowId__"));
					int baseRowCount = dataView.GetRootTable().RowCount;
					using (DataRowCursor2 cursor = builder.Build())
					{
						while (cursor.MoveNext())
						{
							var rIndex = baseRowIndexCursor.CurrentValue;
							var set = new IndexSet(baseRowCount, false);
							if (rIndex >= 0)
								set[rIndex] = true;
							yield return set;
						}
					}
				}
				else
				{
					throw ExceptionHelper.InvalidOperation("Unexpected base map.");
				}
			}
		}

		/// <summary>
		/// Yields each set count times in a row; a count of 0 yields nothing.
		/// </summary>
		private static IEnumerable<IndexSet> Repeat(IEnumerable<IndexSet> indexes, int count)
		{
			foreach (var set in indexes)
			{
				for (var i = 0; i < count; i++)
					yield return set;
			}
		}

		/// <summary>
		/// Row layout depends on filtering, Y nesting mode and row dendrogram data.
		/// </summary>
		private static Trigger RowDendrogramLayoutTrigger_(DocumentNode node)
		{
			var visualization = (HeatMap)node;
			var triggers = new List<Trigger>
			{
				visualization.Data.FilteringTrigger,
				Trigger.CreatePropertyTrigger(visualization.YAxis, Axis.PropertyNames.NestingMode),
				Trigger.CreatePropertyTrigger(visualization.RowDendrogram, Dendrogram.PropertyNames.DendrogramData)
			};
			return Trigger.CreateCompositeTrigger(triggers.ToArray());
		}

		// When a) the categorical map is computed, and b) node filtering changes
		private static ImmutableRowIndexMap RowIndexMapComputer_(DocumentNode node)
		{
			// Without a view, gives an empty many-to-many map sized to the data table's rows. When
			// either axis is empty there is one set per view row; otherwise one set per Y
			// hierarchy node.
			var heatMap = (HeatMap)node;
			var dataView = heatMap.PlotDataModel.View;
			if (dataView == null)
				return ImmutableRowIndexMap.WrapManyToMany(new IndexSet[0], heatMap.Data.DataTableReference.RowCount);
			IEnumerable<IndexSet> mapping;
			if (heatMap.XAxis.PlotExpression.IsEmpty)
			{
				mapping = GetRootDataTableIndexes(dataView);
			}
			else if (heatMap.YAxis.PlotExpression.IsEmpty)
			{
				mapping = GetRootDataTableIndexes(dataView);
			}
			else
			{
				var axisRedNode = DataColumn.GetImplementationHierarchy(heatMap.YAxis.Column);
				mapping = GetRootDataTableIndexes(dataView, axisRedNode);
			}
			return ImmutableRowIndexMap.WrapManyToMany(mapping, dataView.GetRootTable().RowCount);
		}

		/// <summary>
		/// Filled only for a valid source: walks the filtered Y leaf values and checks for
		/// cancellation at entries 0, 5000, 10000 and so on.
		/// </summary>
		private static ImmutableList<object[]> RowLeafIdentifiersCompute(DocumentNode node)
		{
			var visualization = (HeatMap)node;
			var row = new List<object[]>();
			if (visualization.IsValidPlotDataSource)
			{
				var mapper = (CategoryMapper)visualization.YAxis.RawRowMapper;
				int i = 0;
				foreach (var entry in mapper.GetFilteredLeafNodeValues())
				{
					row.Add(entry);
					//Improve the responsiveness of the UI during the progress bar
					//PERF, check for cancel every 5000 rows.
					if (i % 5000 == 0)
					{
                        ProgressService.CurrentProgress.CheckCancel();
					}
					i++;
				}
			}
			return new ImmutableList<object[]>(row);
		}

		/// <summary>
		/// Counts numeric columns up to 100, so a table with 250 numeric columns counts as 100.
		/// </summary>
		private static int DefaultMeasureCount(DataTable dataTable)
		{
			int measureCount = 0;
			foreach (var dc in dataTable.Columns)
			{
				if (dc.Properties.DataType.IsNumeric)
				{
					measureCount += 1;
					if (measureCount >= MaxAutoConfiguredNumericMeasures)
					{
						break;
					}
				}
			}
			return measureCount;
		}

		/// <summary>
		/// Row leaf identifiers and row leaf properties both recompute when the Y raw row mapper
		/// changes.
		/// </summary>
		private static Trigger RowLeafIdentifiersTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((HeatMap)node).YAxis, Axis.PropertyNames.RawRowMapper);
		}

		private static Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>> RowLeafPropertiesCompute(DocumentNode node)
		{
			return ((CategoryMapper)((HeatMap)node).YAxis.RawRowMapper).GetLeafProperties();
		}

		/// <summary>
		/// True when two included measures print to the same expression text. A measure is skipped
		/// only when its column is found and is not numeric; measures missing from the view still
		/// take part. Two identical average expressions on one column give true.
		/// </summary>
		private bool HasDuplicateMeasures()
		{
			var duplicationCheck = new Set<string>();
			foreach (var expression in this.MeasureAxis.PlotExpression.AxisExpressions)
			{
				var displayName = expression.GetDisplayName(this.Data.DataTableReference, true, false, null);
				if (this.PlotDataModel.TryGetPlotViewColumnNameFromDisplayName(displayName, out string columnName)
					&& !this.PlotDataModel.HasEmptyView
					&& this.PlotDataModel.View.TryGetColumn(columnName, out var column)
					&& !HeatMap.ShouldIncludeColumnInClustering(column.Properties))
				{
					// Column is not to be included.
					continue;
				}

				var s = expression.PrettyPrint();
				if (duplicationCheck.Contains(s))
					return true;
				duplicationCheck.Add(s);
			}

			return false;
		}

		/// <summary>
		/// Replaces all colorings with one default numeric coloring, records it as the numeric
		/// default, and resets it with enforce set, so ResetColoring gives it the default scheme or
		/// gradient.
		/// </summary>
		private void AutoConfigureColoring()
		{
			Colorings.Clear();
			var rules = Colorings.AddNew(Properties.Resources.ColorRuleCollectionsDefaultNumeric);
            Colorings.DefaultNumericReference = rules;
			((IColoringHost)this).ResetColoring(rules, true);
		}

		/// <summary>
		/// Marks which raw X leaves belong to included measures by cycling through the measure
		/// bits. With bits 1, 0, 1 over 6 leaves, leaves 0 to 5 get 1, 0, 1, 1, 0, 1. When no
		/// measure is included, every leaf is excluded.
		/// </summary>
		private IndexSet ComputeIncludedColumnLeafNodes(CategoryMapper rawRowMapper)
		{
			var set = ComputeIncludedMeasures();

			var result = new IndexSet(rawRowMapper.LeafCount, false);
			if (set.Count == 0)
				return result;

			for (int i = 0; i < rawRowMapper.LeafCount; i++)
			{
				var rootNode = i % set.Capacity;
				result[i] = set[rootNode];
			}

			return result;
		}

		/// <summary>
		/// Does nothing, not even take ownership, without a data table. Otherwise it claims the
		/// pruning for this node and creates its prune column only when the pruning is initialized,
		/// whichever dendrogram the pruning belongs to.
		/// </summary>
		private void SetupDendrogramPruningDuplicate(DendrogramPruning pruning, string columnName)
		{
			if (Data.DataTableReference == null)
				return;
			pruning.OwningGuid = (DocumentNodeId);

			if (RowDendrogram.Pruning == pruning && pruning.IsPruneColumnInitialized)
			{
				pruning.CreatePruneColumn(Data.DataTableReference, columnName);
			}

			if (ColumnDendrogram.Pruning == pruning && pruning.IsPruneColumnInitialized)
			{
				pruning.CreatePruneColumn(Data.DataTableReference, columnName);
			}
		}

		/// <summary>
		/// Fills a matrix with data from a view in the correct order.
		/// </summary>
		private void FillMatrix(string[,] cells, IndexSet usedX, IndexSet usedY)
		{
			// Fills cells[x, y] with formatted measure values from rows whose __Marking__ value is
			// true and whose X and Y category indices are valid, and flags the used slots. For
			// measure i, the X slot is the category of leaf FirstLeaf + leafIndex × measureCount +
			// i. With 3 measures and leafIndex 2, measures 0 to 2 land on leaves FirstLeaf + 6, 7
			// and 8. Invalid values are stored as empty strings.
			var view = PlotDataModel.View;
			if (view == null)
			{
				return;
			}

			var builder = new DataRowCursorBuilder(view);

			var columnMapper = this.XAxis.Categorical.RowMapper;
			var rowMapper = this.YAxis.Categorical.RowMapper;
			var xLeafCursor = columnMapper.CreateCategoryIndicesCursor(builder);
			var yLeafCursor = rowMapper.CreateCategoryIndicesCursor(builder);
			ExpressionCursor<int> leafCursor;
			if (view.TryGetColumn(XAxis.Name + "LeafNodeIndex", out _))
				// Check for hierarchical bucket column
				leafCursor = builder.Create<int>(view.GetColumn("XLeafNodeIndex"));
			else
				leafCursor = builder.CreateValidConstant(0, DataType.Integer);

			// Create view and cursors.
			var measureCursors = new List<ExpressionCursor<string>>();
			// A cursor is made only for measures whose view column exists, so index i below counts
			// present columns.
			var mappedColumns = new List<CxxDataColumn>();
            foreach (var expression in this.MeasureAxis.AxisExpressionDisplayNames)
			{
				var measureColumnName = PlotDataModel.GetPlotViewColumnNameFromDisplayName(expression);
				if (view.TryGetColumn(measureColumnName, out var column))
				{
					mappedColumns.Add(DataColumn.GetImplementationColumn(column));
					measureCursors.Add(builder.CreateFormatted(column));
				}
			}

			var markingColumn = view.GetColumn("__Marking__");
			var markingCursor = builder.Create<bool>(markingColumn);

			// Fill the matrix.
			int numberOfMeasures = measureCursors.Count;
			using (DataRowCursor2 rowCursor = builder.Build())
			{
                while (rowCursor.MoveNext())
                {
                    if (markingCursor == null || markingCursor.CurrentValue)
                    {
                        if (xLeafCursor.IsCurrentValueValid && yLeafCursor.IsCurrentValueValid)
                        {
                            for (int i = 0; i < numberOfMeasures; i++)
                            {
                                var leafNodeIndex = columnMapper.FirstLeaf + (leafCursor.CurrentValue * ((numberOfMeasures == 0)? 1: numberOfMeasures));
                                var xNode = columnMapper.MapLeafToCategory(leafNodeIndex + i);
                                var yNode = yLeafCursor.CurrentValue;
                                if (!measureCursors[i].IsCurrentValueValid)
                                {
                                    cells[xNode, yNode] = string.Empty;
                                }
                                else
                                {
                                    cells[xNode, yNode] = measureCursors[i].CurrentValue;
                                }
                                usedX[xNode] = true;
                                usedY[yNode] = true;
                            }
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Passes renamed columns to the colorings only when a table exists, aggregation is off, no
		/// color category is set, and the transaction carries a RenamedColumns dictionary for that
		/// table.
		/// </summary>
		private void HandleRenames()
		{
            if (this.Data.DataTableReference != null
                && this.IsAggregationEnabled() == false
				&& this.ColorCategory.IsEmpty
                && TransactionContext.TryGetInfo<Dictionary<string, string>>(this.Data.DataTableReference, "RenamedColumns", out var table))
            {
                this.Colorings.HandleRenames(table);
            }
        }

		/// <summary>
		/// The retriever formats the current row's hierarchy path on the axis. Its header is empty
		/// without value names, the axis name in PropertyNames mode, or otherwise the level names
		/// joined by the level delimiter. DisplayMode is read once, when the retriever is created.
		/// </summary>
		private DetailsRetriever HeatmapRowAndColumnPlotDetail(DataRowCursorBuilder cursorBuilder, ScaleAxis axis, bool includeValueName)
		{
			var localDisplayMode = Details.DisplayMode;
			var cursor = new FormattedHierarchyCursor(cursorBuilder, axis);
			return new DetailsRetriever(() =>
			{
				var count = cursor.LevelCount;
				var bucketPath = cursor.NodePath(count);
				string headers;
				if (!includeValueName)
					headers = string.Empty;
				else if (localDisplayMode == DetailsDisplayMode.PropertyNames)
					headers = axis.Name;
				else
				{
					var entries = new string[count];
					for (int i = 0; i < entries.Length; i++)
					{
						entries[i] = cursor.LevelName(i);
					}
					headers = String.Join(Properties.Resources.LevelDelimiterDisplayString, entries);
				}
				return new TextPlotDetail(headers, bucketPath, MaxAutoConfiguredNumericMeasures);
			});
		}

		/// <summary>
		/// Creates each runtime property with its trigger and computer; both constructors call this
		/// because these fields are NonSerialized. Leaf properties reuse the leaf identifier
		/// triggers, so each pair recomputes on the same changes.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<ImmutableRowIndexMap> rowIndexMap, out RuntimeProperty<ImmutableRowIndexMap> columnIndexMap, out RuntimeProperty<DendrogramLayout> rowDendrogramLayout, out RuntimeProperty<DendrogramLayout> columnDendrogramLayout, out RuntimeProperty<ImmutableList<CategoryKey>> columnLeafIdentifiers, out RuntimeProperty<Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>>> columnLeafProperties, out RuntimeProperty<ImmutableList<object[]>> rowLeafIdentifiers, out RuntimeProperty<Tuple<ImmutableList<DataColumnProperties>, ImmutableList<ColumnOrigin>>> rowLeafProperties)
		{
			CreateRuntimeProperty(PrivatePropertyNames.RowIndexMap, out rowIndexMap, RowIndexMapTriggerDeclarer, RowIndexMapComputer);
			CreateRuntimeProperty(PrivatePropertyNames.ColumnIndexMap, out columnIndexMap, ColumnIndexMapTriggerDeclarer, ColumnIndexMapComputer);
			CreateRuntimeProperty(PropertyNames.RowDendrogramLayout, out rowDendrogramLayout, RowDendrogramLayoutTrigger, RowDendrogramLayoutCompute);
            CreateRuntimeProperty(PropertyNames.ColumnDendrogramLayout, out columnDendrogramLayout, ColumnDendrogramLayoutTrigger, ColumnDendrogramLayoutCompute);
			CreateRuntimeProperty(PrivatePropertyNames.ColumnLeafIdentifiers, out columnLeafIdentifiers, ColumnLeafIdentifiersTrigger, ColumnLeafIdentifiersCompute);
			CreateRuntimeProperty(PrivatePropertyNames.RowLeafIdentifiers, out rowLeafIdentifiers, RowLeafIdentifiersTrigger, RowLeafIdentifiersCompute);
			CreateRuntimeProperty(PrivatePropertyNames.RowLeafProperties, out rowLeafProperties, RowLeafIdentifiersTrigger, RowLeafPropertiesCompute);
			CreateRuntimeProperty(PrivatePropertyNames.ColumnLeafProperties, out columnLeafProperties, ColumnLeafIdentifiersTrigger, ColumnLeafPropertiesCompute);
		}

		/// <summary>
		/// Clears any previous order first, so turning sorting off restores the natural order. It
		/// then sorts by the SortBy column's numeric values over their minimum-to-maximum range;
		/// descending passes true to the sorter.
		/// </summary>
		private void SetSortOrderUsingMeasure(CategoryMapper rowMapper)
		{
            rowMapper.ClearSortOrder();

            if (!IsSorting)
            {
                return;
            }

            // Try to create a column that is to be used as measure for sorting.
            string columnName = null;
            if (!PlotDataModel.TryGetPlotViewColumnNameFromDisplayName(SortBy.ToString(), out columnName))
            {
                return;
            }

            IDataColumn column = null;
            if (!PlotDataModel.View.TryGetColumn(columnName, out column))
            {
                return;
            }

			var sortingColumn = DataColumn.GetImplementationColumn(column);
			if (!sortingColumn.InternalRowValues.HasValidRows)
			{
				return;
			}

			var sortingRowMapper = ContinuousRowMapper.Create(column, new Range(column.RowValues.GetMinNumericValue().ValidValue, column.RowValues.GetMaxNumericValue().ValidValue));

			if (SortOrder == SortOrder.Ascending)
			{
				RowMapperSorter.SortRowMapper(rowMapper, sortingRowMapper, (IndexSet)null, false, PlotDataModel.View);
			}
			else
			{
				RowMapperSorter.SortRowMapper(rowMapper, sortingRowMapper, (IndexSet)null, true, PlotDataModel.View);
			}
		}

		/// <summary>
		/// Keeps both pruning columns in step. A pruning is marked invalid when the view is empty,
		/// a trellis is active, or its dendrogram is neither visible nor manually updated; column
		/// pruning is also invalid when X is empty. Otherwise the pruning is updated.
		/// </summary>
		private void UpdateClusterColumns(DocumentNode node, PropertyName name)
		{
			using (new DataViewEvaluationOnApplicationThreadSuppression())
			{
                var isTrellising = this.Trellis.IsTrellising;
                var notTallSkinny = !InTallSkinnyMode();
                var hasEmptyView = this.PlotDataModel.HasEmptyView;
                var rowPruningInvalid = hasEmptyView || isTrellising || (!this.RowDendrogram.Visible && !this.RowDendrogram.ManualUpdate);
                var columnPruningInvalid = hasEmptyView || isTrellising || (!this.ColumnDendrogram.Visible && !this.ColumnDendrogram.ManualUpdate) || notTallSkinny;
                if (rowPruningInvalid)
                {
                    this.RowDendrogram.Pruning.UpdateInvalid();
                }
                else
                {
					this.RowDendrogram.Pruning.Update();
                }

                if (columnPruningInvalid)
                {
                    this.ColumnDendrogram.Pruning.UpdateInvalid();
                }
                else
                {
                    this.ColumnDendrogram.Pruning.Update();
                }
            }
		}

        // Resets the coloring category when it no longer matches an expression on the X or Y axis
        private void UpdateColorCategory(DocumentNode changedNode, PropertyName propertyName)
		{
			// Splitting coloring by an axis needs a single measure, so the category is cleared
			// otherwise. Y expressions are searched before X, and a category that matches neither
			// is cleared.
			if (!MeasureAxis.PlotExpression.IsSingle)
			{
				colorCategory.Value = CategoryKey.Empty;
				return;
			}

			bool found = false;
			foreach (var axisExpression in this.YAxis.PlotExpression.AxisExpressions)
			{
				if (Equals(this.ColorCategory, new CategoryKey(axisExpression.GetDisplayName(null, false, false, null))))
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				foreach (var axisExpression in this.XAxis.PlotExpression.AxisExpressions)
				{
					if (Equals(this.ColorCategory, new CategoryKey(axisExpression.GetDisplayName(null, false, false, null))))
					{
						found = true;
						break;
					}
				}
			}

			if (!found)
				colorCategory.Value = CategoryKey.Empty;
		}

		/// <summary>
		/// Clicking cycles the sort. A new label sorts ascending by it; the same label turns
		/// ascending into descending, and a third click clears SortBy and resets the order to
		/// ascending. An empty or null label clears SortBy.
		/// </summary>
		private void UpdateSortBy(string label)
		{
			if (!String.IsNullOrEmpty(label))
			{
				var labelKey = new CategoryKey(label);

				// If the user clicks the same header twice, the sort order is inversed.
				if (labelKey.Equals(this.SortBy))
				{
					if (this.SortOrder == SortOrder.Ascending)
					{
						this.SortOrder = SortOrder.Descending;

					}
					else
					{
						Transactions.ExecuteTransaction(delegate
							{
								this.SortOrder = SortOrder.Ascending;
								this.SortBy = CategoryKey.Empty;
							});
					}
					return;
				}

				Transactions.ExecuteTransaction(delegate
				{
					this.SortOrder = SortOrder.Ascending;
					this.SortBy = labelKey;
				});
			}
			else
			{
				this.SortBy = CategoryKey.Empty;
			}
		}

		/// <summary>
		/// Coloring defaults come from ColorPalette.
		/// </summary>
		Color IColoringHost.DefaultColor
		{
			get { return ColorPalette.DefaultColor; }
		}

		Color IColoringHost.DefaultEmptyColor
		{
			get { return ColorPalette.DefaultEmptyColor; }
		}

		PlaceHolderColumn IRuleHost.PlaceHolderColumn
		{
			get
			{
				return Coloring.ColoringPlaceHolderColumn;
			}
		}

		/// <summary>
		/// Capability flags read by coloring code: per-column evaluation, per-trellis evaluation
		/// and multiple color scales are supported; coloring text is not.
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
		{
			get { return true; }
		}

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis { get { return true; } }

		bool IColorRuleVisualization.SupportsSetColorOnText { get { return false; } }

		bool IColorRuleVisualization.SupportsMultipleColorScales
		{
			get { return true; }
		}

        /// <summary>
        /// Finds a formatter for a coloring from the measures it colors. If all of them share an
        /// equal formatter, that one is returned; otherwise the formatter of the first type that
        /// all their types cast to without losing range. If the first column's casts are [A, B, C]
        /// and the second's include B and C, the candidates become [B, C] and B wins. The result is
        /// null for an empty view or measure axis, or when no measure uses the coloring.
        /// </summary>
        IDataFormatter IColoringHost.GetFormatterForColoring(Coloring coloring)
        {
            if (this.PlotDataModel.HasEmptyView)
            {
                return null;
            }
            if (MeasureAxis.PlotExpression.IsEmpty)
            {
                return null;
            }
            IDataFormatter formatter = null;
            IList<DataType> removedDataTypes = null;
            var first = true;
            foreach (var axisExpression in this.MeasureAxis.PlotExpression.AxisExpressions)
            {
                var axisExpressionDisplayName = axisExpression.GetDisplayName(null, false, false, null);
                var specificCategory = new CategoryKey(axisExpressionDisplayName);
                var specificColoring = Colorings.GetColoringForCategory(specificCategory);
                var valueIsEqual = specificColoring != null && specificColoring.Equals(coloring);
                if (valueIsEqual)
                {
                    var columnName = this.PlotDataModel.GetPlotViewColumnNameFromDisplayName(axisExpressionDisplayName);
                    var column = this.PlotDataModel.View.GetColumn(columnName);

                    if (!first)
                    {
                        formatter = formatter != null && formatter.Equals(column.Properties.Formatter) ? formatter : null; // Determine if all columns use the same formatter, only if so we can use it.
                        IList<DataType> dts = new List<DataType>();
                        IList<DataType> columnCasts = column.Properties.DataType.CastsWithoutLossOfRange;
                        foreach (DataType prevCast in removedDataTypes)
                        {
                            if (columnCasts.Contains(prevCast))
                                dts.Add(prevCast);
                        }
                        removedDataTypes = dts;
                    }
                    else
                    {
                        formatter = column.Properties.Formatter;
                        removedDataTypes = column.Properties.DataType.CastsWithoutLossOfRange;
                        first = false;
                    }
                }
            }
            if (formatter != null)
                return formatter;

            if (removedDataTypes != null && removedDataTypes.Count > 0)
                return removedDataTypes[0].Formatter;

            return null;
        }

        DataType IColoringHost.GetTypeForCategory(ICategoryKey category)
        {
            return ((ITabularColoringPlot)this).GetExpressionDataType(category);
        }

        /// <summary>
        /// Adds a copy of the coloring; when asked and the source has a categorical rule,
        /// SetColoring is applied to the copy with true.
        /// </summary>
        void IColoringHost.ImportColoring(Coloring coloring, bool applyCategoricalAsPalette)
		{
			var newColoring = Colorings.AddCopy(coloring);

			if (applyCategoricalAsPalette && coloring.GetCategoricalColorRule() != null)
			{
				newColoring.SetColoring(coloring, true);
			}
		}

		/// <summary>
		/// In categorical mode, background rules are removed and the default scheme applied in one
		/// transaction. When no default scheme applies, or the mode is not categorical, the
		/// coloring's own ResetBackgroundColoring runs.
		/// </summary>
		void IColoringHost.ResetBackgroundColoring(Coloring rules, RuleMode ruleMode)
		{
            var preferenceManager = rules.Context.GetService<PreferenceManager>();
            var colorSchemePreferences = preferenceManager.GetPreference<ColorSchemePreferences>();
            var defaultColoring = false;
            if (ruleMode == RuleMode.Categorical)
            {
                rules.Transactions.ExecuteTransaction(() =>
                {
                    rules.RemoveAllBackgroundRules();
                    defaultColoring = Coloring.SetDefaultScheme(rules, ruleMode, colorSchemePreferences);
                });
            }
            if (!defaultColoring)
                rules.ResetBackgroundColoring(this, ruleMode);
        }

        /// <summary>
        /// Skipped unless rules exist and enforce is set. String and Boolean rules try the
        /// categorical default scheme first. Otherwise the coloring is cleared, given the palette
        /// defaults and per-trellis evaluation off, then gets a categorical rule or the min,
        /// average and max gradient. EvaluatePerColumn always follows HeatMapPreferences.
        /// </summary>
        void IColoringHost.ResetColoring(Coloring rules, bool enforce)
		{
			if (rules == null || !enforce) // If the rules are not relevant we just skip this.
			{
				return;
			}

			var preferenceManager = Context.GetService<PreferenceManager>();

			// Some rules should be single colored, e.g. string values and booleans.
			// For those we pick a value off the palette.
			var preferences = preferenceManager.GetPreference<HeatMapPreferences>();
			var colorSchemePreferences = preferenceManager.GetPreference<ColorSchemePreferences>();
			rules.Transactions.ExecuteTransaction(delegate
				{
					var singleColored = (rules.RuleType == ColorRuleType.String || rules.RuleType == ColorRuleType.Boolean);

					// First see if we should use the default scheme.
					var defaultColoring = false;
					if (singleColored)
					{
						defaultColoring = Coloring.SetDefaultScheme(rules, RuleMode.Categorical, colorSchemePreferences);
					}

					// Otherwise set it according to our palette.
					if (!defaultColoring)
					{
						rules.Clear();
						rules.DefaultColor = ((IColoringHost)this).DefaultColor;
						rules.EmptyColor = ((IColoringHost)this).DefaultEmptyColor;
						rules.EvaluatePerTrellis = false;
						if (singleColored)
						{
							rules.AddCategoricalColorRule();
						}
						else
						{
							((IColoringHost)this).SetDefaultGradient(rules, IntervalMode.Gradient);
						}
					}

					rules.EvaluatePerColumn = preferences.ColoringPerColumn;
				});
		}

		void IColoringHost.ResetColoring()
		{
			AutoConfigureColoring();
		}

		/// <summary>
		/// Pairs each available color category with its coloring.
		/// </summary>
		List<Pair<Coloring, RuleResultKey>> IColoringHost.GetColoringsAndKeys()
		{
			return Coloring.GenerateColoringKeyPairs(this.AvailableColorCategories, this.Colorings);
		}

		/// <summary>
		/// Three-point gradient from the heat map scheme colors at the minimum, average and maximum
		/// values.
		/// </summary>
		void IColoringHost.SetDefaultGradient(Coloring rules, IntervalMode intervalMode)
		{
            var colors = ColorSchemeDefinition.HeatMapContinuousColorRuleColors;
			rules.AddContinuousColorRule(
				new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, colors.Item1),
				new KeyValuePair<ConditionValue, Color>(ConditionValue.AverageValue, colors.Item2),
				new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, colors.Item3)
			).IntervalMode = intervalMode;
		}

		IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			return Colorings;
		}

		#region ITabularColoringPlot API

		bool ITabularColoringPlot.SupportColorByOther
		{
			get { return false; }
		}

		/// <summary>
		/// A single measure answers every category with its own type. With several, the category
		/// text must equal a measure display name, else Undefined is returned.
		/// </summary>
		DataType ITabularColoringPlot.GetExpressionDataType(ICategoryKey category)
		{
			if (!MeasureAxis.PlotExpression.IsEmpty)
			{
				if (MeasureAxis.PlotExpression.IsSingle)
					return MeasureAxis.AxisExpressionDisplayNameToDataType.Values.ToArray()[0]; // For missing parts of category names, column matching is done on the expression, thus unless part of the expression, just return.
				if (MeasureAxis.AxisExpressionDisplayNameToDataType.TryGetValue(category.ToString(), out var dataType))
				{
					return dataType;
				}
			}
			return DataType.Undefined;
		}

		/// <summary>
		/// Same lookup as GetExpressionDataType, converted to a rule type; an unknown category
		/// reports String and returns false.
		/// </summary>
		bool ITabularColoringPlot.TryGetTypeForCategory(CategoryKey category, out ColorRuleType type)
		{
			if (MeasureAxis.PlotExpression.IsSingle)
			{
				var dataType = MeasureAxis.AxisExpressionDisplayNameToDataType.Values.ToArray()[0];
				return Coloring.TryConvertDataTypeToColorRuleCategory(dataType, out type); // For missing parts of category names, column matching is done on the expression, thus unless part of the expression, just return.
			}

			if (MeasureAxis.AxisExpressionDisplayNameToDataType.TryGetValue(category.ToString(), out var expressionDataType))
			{
				return Coloring.TryConvertDataTypeToColorRuleCategory(expressionDataType, out type);
			}
			else
			{
				type = ColorRuleType.String;
				return false;
			}
		}

		#endregion

		/// <summary>
		/// After compatibility handling, both scale axes accept complex values.
		/// </summary>
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			this.xAxis.Configuration.SupportsComplex = true;
			this.yAxis.Configuration.SupportsComplex = true;
		}

		/// <summary>
		/// Get the Calculation Column Display Names (not qualified) for the colorings <see cref="Coloring">rule</see>.
		/// </summary>
		/// <param name="rules">The rule to compute the column name for.</param>
		/// <param name="hasAxisToSplitColoringBy">True if color per axis is active, otherwise false.</param>
		/// <returns>The name of the calculation column (not qualified)</returns>
		private IList<ICategoryKey> GetCalculationColumnDisplayNames(Coloring rules, bool hasAxisToSplitColoringBy)
		{
			// Display names in the same order as GetCalculationColumnNames. With an axis split
			// there is one entry, for the first measure; otherwise one per measure whose coloring
			// is this rule, compared by reference. Empty without a data table.
			var result = new List<ICategoryKey>();
			if (this.Data.DataTableReference == null)
			{
				return result; // Early exit.
			}
			if (hasAxisToSplitColoringBy)
			{
                result.Add(new CategoryKey(this.measureAxis.PlotExpression.AxisExpressions[0].GetDisplayName(null, false, false, null)));
			}
			else
			{
				foreach (var axisExpression in this.MeasureAxis.PlotExpression.AxisExpressions)
				{
					var specificCategory = new CategoryKey(axisExpression.GetDisplayName(null, false, false, null));
					var specificColoring = this.coloring.GetColoringForCategory(specificCategory);

					if (specificColoring == rules)
					{
						result.Add(specificCategory);
					}
				}
			}
			return result;
		}


		/// <summary>
		/// Get the Calculation Column Name (not qualified) for the colorings <see cref="Coloring">rule</see>.
		/// </summary>
		/// <param name="rules">The rule to compute the column name for.</param>
        /// <param name="hasAxisToSplitColoringBy">True if we split coloring per axis, otherwise false.</param>
        /// <returns>The name of the calculation column (not qualified)</returns>
        private IList<ICategoryKey> GetCalculationColumnNames(Coloring rules, bool hasAxisToSplitColoringBy)
		{
			// With an axis split only column 0 of the measure axis is used. Otherwise the index
			// counts skipped measures too, so measures [A, B, C] with A and C on this rule give
			// the columns generated for indices 0 and 2.
			var result = new List<ICategoryKey>();
			if (this.Data.DataTableReference == null)
			{
				return result; // Early exit.
			}
			if (hasAxisToSplitColoringBy)
			{
				var expressionColumn = PlotDataModel.GenerateColumnName(MeasureAxis.Name, 0);
                result.Add(new CategoryKey(expressionColumn));
			}
            else
            {
                int index = 0;
                foreach (var axisExpression in this.MeasureAxis.PlotExpression.AxisExpressions)
                {
                    var axisExpressionDisplayName = axisExpression.GetDisplayName(null, false, false, null);
                    var specificCategory = new CategoryKey(axisExpressionDisplayName);
                    var specificColoring = this.coloring.GetColoringForCategory(specificCategory);

                    if (specificColoring == rules)
                    {
                        var expressionColumn = PlotDataModel.GenerateColumnName(MeasureAxis.Name, index);
                        result.Add(new CategoryKey(expressionColumn));
                    }
                    index++;
                }
            }
            return result;
        }
    }
}
