/*
 * Builds the tiles of a KPI visualization from its plot data. Each tile is one leaf of the tile
 * axis and can show a last Y value, an optional comparative value, an optional sparkline and
 * colors. ComputeTiles makes one pass over the sorted plot view. It groups consecutive rows that
 * share a tile leaf into a sparkline and keeps the last row with a valid X for each tile.
 * ComputeOtherValues then revisits only those rows to add colors, comparative and sort values, and
 * fills gaps in the tile hierarchy with empty tiles. Sort orders the finished tiles across KPIs
 * and caps them at 100.
 */
using System;
using Elteno.Dxp.Data.Cxx;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Application.Visuals.Configuration.Sparkline;
using Elteno.Dxp.Application.Visuals.Configuration.TileBy;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The persistence attributes list the format version that GetObjectData writes and the fields
	/// added or removed per version. The deserialization constructor branches on them: data below
	/// version 26 gets ShowSparkline off, below 27 reads the old ShowTimeLabelInTile value into
	/// ShowXLabelInTile, and below 29 gets the default empty tile text and no stored empty tile
	/// color.
	/// </summary>
	[Serializable]
	[PersistenceVersion(29, 0)]
	[PersistenceCompatibilityTypeAdded(25, 0)]
	[PersistenceCompatibilityFieldAdded(26, 0, "ShowSparkline", typeof(int))]
	[PersistenceCompatibilityFieldAdded(27, 0, "ShowXLabelInTile", typeof(bool))]
	[PersistenceCompatibilityFieldRemoved(27, 0, "ShowTimeLabelInTile", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(29, 0, "EmptyTileText", typeof(string))]
	[PersistenceCompatibilityFieldAdded(29, 0, "EmptyTileColor", typeof(ColorInfo))]
    [ApiVersion("7.8.0")]
    public sealed class KpiVisualization : Visualization, IColorRuleVisualization
	{
		/// <summary>
		/// Represents the names of the mutable properties of a KPI visualization.
		/// </summary>
		/// <remarks>Read more about properties on the PropertyNames member class at its declaration point.</remarks>
		[ApiVersion("7.8.0")]
		public new abstract class PropertyNames : Visualization.PropertyNames
		{
			/// <summary>
			/// Represents the PropertyName of the IncludeOrigin property. Specifies whether the value zero is included in the minimum and
			/// maximum values of the scale on the X-axis.
			/// </summary>
			[ApiVersion("7.8.0")]
			public static readonly PropertyName IncludeOrigin = CreatePropertyName("IncludeOrigin");

			/// <summary>
			/// Represents the PropertyName of the ShowXLabelInTile property. Specifies whether the value is displayed on the X-axis instead
			/// of on the tile.
			/// </summary>
			[ApiVersion("7.8.0")]
			public static readonly PropertyName ShowXLabelInTile = CreatePropertyName("ShowXLabelInTile");

			/// <summary>
			/// Represents the PropertyName of the ShowSparklineScale property. Specifies whether the Sparkline scale is displayed.
			/// </summary>
			[ApiVersion("7.8.0")]
			public static readonly PropertyName ShowSparklineScale = CreatePropertyName("ShowSparklineScale");

			/// <summary>
			/// Represents the PropertyName of ShowSparkline. Specifies whether the Sparkline is displayed.
			/// </summary>
			[ApiVersion("7.8.0")]
			public static readonly PropertyName ShowSparkline = CreatePropertyName("ShowSparkline");

			/// <summary>
			/// Represents the PropertyName of EmptyTileText. Sets what is displayed when all data on a tile is empty.
			/// </summary>
			[ApiVersion("7.9.0")]
			public static readonly PropertyName EmptyTileText = CreatePropertyName("EmptyTileText");

            /// <summary>
            /// Styled property whose default is the palette's default empty color. The
            /// EmptyTileColor accessor falls back to this default whenever no explicit color has
            /// been stored, and the public EmptyTileColor name below is this same object seen as a
            /// plain PropertyName.
            /// </summary>
            internal static readonly StyledPropertyName<ColorInfo> EmptyTileColorInfo = CreateStyledPropertyName("EmptyTileColor", ColorInfo.FromColor(ColorPalette.DefaultEmptyColor));

			/// <summary>
			/// Represents the PropertyName of EmptyTileColor. Sets the color of the tiles when there is no data.
			/// </summary>
			[ApiVersion("7.9.0")]
			public static readonly PropertyName EmptyTileColor = EmptyTileColorInfo;

			#region Not exposed but included in compatibility

			/// <summary>
			/// Holds no stored value. InitRuntimeProperties attaches an event relay to this name,
			/// so it fires when plot values, marking or the render trigger change, and
			/// ValuesTrigger listens to it.
			/// </summary>
			internal static readonly PropertyName Values = CreatePropertyName("Values");

			#endregion Not exposed but included in compatibility

			/// <summary>
			/// This constructor prevents external instantiation of this class. Inherit from the containing class instead.
			/// </summary>
			protected PropertyNames()
			{}
		}

		/// <summary>
		/// Text placed in empty tiles for the Y and comparative values. It is also the value used
		/// when data persisted before version 29 has no stored text.
		/// </summary>
		[NonSerialized] internal const string DefaultEmptyTileText = "-";

		/// <summary>
		/// Holds the single-click action; PerformAction and the HasAction flag of each data tile
		/// both depend on whether it is enabled.
		/// </summary>
		private readonly PlotActions actions;

		/// <summary>
		/// Its coloring gives the per-row tile colors in ComputeOtherValues, and GetService hands
		/// it out as the coloring host and rule host.
		/// </summary>
		private readonly ColorAxis colorAxis;

		/// <summary>
		/// Read by GetRange, which widens the Y scale of the sparklines so that zero lies inside
		/// it.
		/// </summary>
		private readonly UndoableProperty<bool> includeOrigin;

		/// <summary>
		/// Continuous value shown next to Y in each tile; when its row mapper cannot give a numeric
		/// cursor, tiles get empty comparative text and a null comparative value.
		/// </summary>
		private readonly KpiComparativeAxis comparativeAxis;

		/// <summary>
		/// When true, tiles carry formatted minimum and maximum scale labels taken from the Y
		/// device mapping.
		/// </summary>
		private readonly UndoableProperty<bool> showSparklineScale;

		/// <summary>
		/// Expression column whose numeric value on a tile's representative row becomes that tile's
		/// SortValue, or NaN when there is no column or the value is invalid.
		/// </summary>
		private readonly KpiSortColumn sortColumn;

		/// <summary>
		/// When false, ComputeOtherValues creates no X label cursors, so each data tile's
		/// FormattedXvalue stays an empty string.
		/// </summary>
		private readonly UndoableProperty<bool> showXLabelInTile;

		/// <summary>
		/// Categorical axis whose leaf nodes become tiles; the plot view is sorted by it, which
		/// keeps the rows of one tile next to each other.
		/// </summary>
		private readonly CategoricalAxis tileAxis;

		/// <summary>
		/// Sets the horizontal position of sparkline points; rows whose X value is invalid add no
		/// point.
		/// </summary>
		private readonly KpiXAxis xAxis;

		/// <summary>
		/// Gives each tile its last value and the vertical sparkline positions; its formatting
		/// produces the displayed text.
		/// </summary>
		private readonly KpiYAxis yAxis;

		/// <summary>
		/// When false, data tiles get null point lists, so ToJson writes no points, markLastPoint
		/// or scale labels.
		/// </summary>
		private readonly UndoableProperty<bool> showSparkline;

		/// <summary>
		/// Shown in empty tiles in place of the Y and comparative values when those parts exist.
		/// </summary>
		private readonly UndoableProperty<string> emptyTileText;

		/// <summary>
		/// Constructor for deserialization.
		/// </summary>
		KpiVisualization() {
			// Sets the defaults of a new visualization: sparkline on, scale off, origin not
			// forced, X label not in the tile, and "-" as the empty text. Every readonly field has
			// to be assigned in each constructor.
			CreateProperty(PropertyNames.ShowSparklineScale, out showSparklineScale, false);
			CreateProperty(PropertyNames.IncludeOrigin, out includeOrigin, false);
			CreateProperty(PropertyNames.ShowXLabelInTile, out showXLabelInTile, false);

			// The read-only properties are child nodes created fresh here and owned by this
			// visualization; persistence reads and writes them under the PrivatePropertyNames
			// keys.
			CreateReadOnlyProperty(PrivatePropertyNames.Actions, new PlotActions(), out actions);
			CreateReadOnlyProperty(PrivatePropertyNames.XAxis, new KpiXAxis(), out xAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.YAxis, new KpiYAxis(), out yAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.TileAxis, new CategoricalAxis("Tile"), out tileAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.ComparativeAxis, new KpiComparativeAxis("Comparative"), out comparativeAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.ColorAxis, new ColorAxis("Color", AxisConfiguration.ContinuousAxis()), out colorAxis);
			// An empty sort expression leaves SortColumn.Column unset, so every data tile gets a
			// NaN sort value until an expression is given.
			CreateReadOnlyProperty(PrivatePropertyNames.SortColumn, new KpiSortColumn(string.Empty), out sortColumn);
			CreateProperty(PropertyNames.ShowSparkline, out showSparkline, true);
			CreateProperty(PropertyNames.EmptyTileText, out emptyTileText, DefaultEmptyTileText);

			// Runs after all properties exist. The Values relay is not persisted, so both
			// constructors must create it.
			InitRuntimeProperties();
		}

		/// <summary>
		/// Reads the child nodes and the two flags present in every persisted version. It then uses
		/// the persisted version to decide whether each later field can be read or must be created
		/// with a default, since older data has no entry for it.
		/// </summary>
		KpiVisualization(SerializationInfo info, StreamingContext context) : base(info, context) {
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.XAxis, out xAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Actions, out actions);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.YAxis, out yAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColorAxis, out colorAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ComparativeAxis, out comparativeAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TileAxis, out tileAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SortColumn, out sortColumn);

			DeserializeProperty(info, context, PropertyNames.ShowSparklineScale, out showSparklineScale);
			DeserializeProperty(info, context, PropertyNames.IncludeOrigin, out includeOrigin);

			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(KpiVisualization));
			
			if (persistedVersion.IsLessThan(26, 0)) {
				// Data older than version 26 had no sparkline setting, so it gets false here,
				// while a new visualization starts with true.
				CreateProperty(PropertyNames.ShowSparkline, out showSparkline, false);
			}
			else {
				DeserializeProperty(info, context, PropertyNames.ShowSparkline, out showSparkline);
			}
			
            if (persistedVersion.IsLessThan(27, 0)) {
				// Migrate ShowTimeLabelInTile to ShowXLabelInTile
				bool value = info.GetBoolean("ShowTimeLabelInTile");
				CreateProperty(PropertyNames.ShowXLabelInTile, out showXLabelInTile, value);
			}
			else {
				DeserializeProperty(info, context, PropertyNames.ShowXLabelInTile, out showXLabelInTile);
            }

			if (persistedVersion.IsLessThan(29, 0))
			{
				// Before version 29 neither empty tile field existed, so the default text is used
				// and no stored color is read.
				CreateProperty(PropertyNames.EmptyTileText, out emptyTileText, DefaultEmptyTileText);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.EmptyTileText, out emptyTileText);
				// The empty tile color has no backing field; it is read by property name and later
				// accessed through the nullable property methods.
				DeserializeProperty(info, context, PropertyNames.EmptyTileColorInfo);
			}

			InitRuntimeProperties();
		}

		/// <inheritdoc />
		public KpiXAxis XAxis
		{ [ApiVersion("7.8.0")] get { return xAxis; } }

		/// <inheritdoc />
		public KpiYAxis YAxis
		{ [ApiVersion("7.8.0")] get { return yAxis; } }

		/// <inheritdoc />
		public ColorAxis ColorAxis
		{ [ApiVersion("7.8.0")] get { return colorAxis; } }

		/// <inheritdoc />
		public bool IncludeOrigin
		{
			[ApiVersion("7.8.0")] get { return includeOrigin.Value; }
			[ApiVersion("7.8.0")] set { includeOrigin.Value = value; }
		}

		/// <inheritdoc />
		public bool ShowXLabelInTile
		{
			[ApiVersion("7.8.0")] get { return showXLabelInTile.Value; }
			[ApiVersion("7.8.0")] set { showXLabelInTile.Value = value; }
		}

		/// <inheritdoc />
		public KpiComparativeAxis ComparativeAxis
		{ [ApiVersion("7.8.0")] get { return comparativeAxis; } }

		/// <inheritdoc />
		public bool ShowSparkline
		{
			[ApiVersion("7.8.0")] get { return showSparkline.Value; }
			[ApiVersion("7.8.0")] set { showSparkline.Value = value; }
		}

		/// <inheritdoc />
		public bool ShowSparklineScale
		{
			[ApiVersion("7.8.0")] get { return showSparklineScale.Value; }
			[ApiVersion("7.8.0")] set { showSparklineScale.Value = value; }
		}

		/// <inheritdoc />
		public KpiSortColumn SortColumn
		{ [ApiVersion("7.8.0")] get { return sortColumn; } }

		/// <inheritdoc />
		public Axis TileAxis
		{ [ApiVersion("7.8.0")] get { return tileAxis; } }

		/// <inheritdoc />
		public string EmptyTileText
		{
			// CreateEmptyKpiTile copies this text into the Y and comparative slots of empty tiles.
			[ApiVersion("7.9.0")] get { return emptyTileText.Value; }
			[ApiVersion("7.9.0")] set { emptyTileText.Value = value; }
		}

		/// <inheritdoc />
		public ColorInfo EmptyTileColor
		{
			// Reading never gives null: when no explicit color is stored, the styled default is
			// returned. Setting stores an explicit color, which EmptyTileColorSetting then
			// exposes.
			[ApiVersion("7.9.0")] get { return EmptyTileColorSetting ?? PropertyNames.EmptyTileColorInfo.DefaultValue; }
			[ApiVersion("7.9.0")] set {  EmptyTileColorSetting = value;  }
		}

		/// <summary>
		/// Raw nullable state of the empty tile color, where null means no explicit color has been
		/// set.
		/// </summary>
		internal ColorInfo? EmptyTileColorSetting
		{
			get { return GetNullableProperty(PropertyNames.EmptyTileColorInfo); }
			set { SetNullableProperty(PropertyNames.EmptyTileColorInfo, value); }
		}		
		
		/// <summary>
		/// Together with the three flags below, tells color rule code that rules cannot be
		/// evaluated per column or per trellis, cannot color text and cannot use several scales.
		/// GetColoring matches this by yielding the one coloring of the color axis.
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
		{ get { return false; } }

        bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
		{ get { return false; } }

		bool IColorRuleVisualization.SupportsSetColorOnText
		{ get { return false; } }

		bool IColorRuleVisualization.SupportsMultipleColorScales
		{ get { return false; } }

		internal PlotActions Actions
		{ get { return actions; } }

		/// <summary>
		/// Fires whenever the Values relay fires, that is on changes to plot values, marking or
		/// rendering.
		/// </summary>
		internal Trigger ValuesTrigger
		{ get { return Trigger.CreatePropertyTrigger(this, PropertyNames.Values); } }

		/// <summary>
		/// KPI tiles show no legend, so the base class is told that a visible legend is not
		/// supported.
		/// </summary>
		internal override bool SupportsVisibleLegend { get { return false; } }

		/// <summary>
		/// The base class reads this minimum bin count when it time-bins an axis for this
		/// visualization.
		/// </summary>
		internal override int MinNumberOfBinsWhenTimeBinning { get { return 10; } }

		internal override bool SupportsFillTimeSeriesGaps { get { return true; } }

		/// <summary>
		/// Yields the base class configurations lazily first, then the sparkline, tile, time axis,
		/// Y axis and comparative axis configurations in that fixed order.
		/// </summary>
		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties() {

			foreach (IConfigurableProperty configProp in base.GetConfigurableProperties()) {
				yield return configProp;
			}
			yield return SparklineConfiguration.Create(this);
			yield return new TileByConfiguration(this);
			yield return new TimeAxisConfiguration(this);
			yield return new KpiYAxisConfiguration(this);
			yield return new KpiComparativeAxisConfiguration(this);
		}

		/// <summary>
		/// Yields exactly one coloring, consistent with SupportsMultipleColorScales being false.
		/// </summary>
		IEnumerable<Coloring> IColorRuleVisualization.GetColoring() {
			yield return colorAxis.Coloring;
		}

		/// <summary>
		/// Orders tiles into rows for display and caps the total at 100 tiles. The outer key groups
		/// tiles by KPI and the inner key is the tile leaf. It returns null for null input. With
		/// newRowPerKpi, each KPI gets its own row; otherwise all KPIs share one row.
		/// </summary>
		internal static IEnumerable<IEnumerable<KpiTile>> Sort(bool newRowPerKpi, KpiSortMode sortMode, Dictionary<Guid, Dictionary<HierarchyNodeIndex, KpiTile>> tiles) {
			if (tiles == null) {
				return null;
			}

			// Budget shared by all rows; each row that is added subtracts its size.
			int remaining = 100;

			// Unsorted, per KPI: rows follow dictionary order. Because Select is deferred, the
			// budget is spent as the caller enumerates the rows. For example, KPIs with 60, 50 and
			// 30 tiles give rows of 60 and 40; the third KPI returns null and is filtered out.
			if (sortMode == KpiSortMode.None) {
				if (newRowPerKpi) {
					return tiles.Values.Select(d => {
						if (remaining == 0) {
							return null;
						}

						var kpis = d.Values;
						if (kpis.Count >= remaining) {
							var toSelect = kpis.Take(remaining);
							remaining = 0;
							return toSelect;
						}
						remaining -= kpis.Count;
						return kpis;
					}).Where(s => s != null);
				}
				// Unsorted, single row: every KPI's tiles are flattened in dictionary order and
				// the first 100 are kept.
				return new[] { tiles.Values.SelectMany(d => d.Values).Take(100) };
			}

			List<IEnumerable<KpiTile>> toReturn = new List<IEnumerable<KpiTile>>();

			foreach (KeyValuePair<Guid, Dictionary<HierarchyNodeIndex, KpiTile>> kpi in tiles) {
				// Each tuple holds the tile, a KPI position and the leaf index used for
				// tie-breaking. Per KPI, only that KPI's tiles are used, with position 0.
				// Otherwise the tiles of all KPIs are collected, each tagged with its KPI's
				// position, so the first pass of the loop already has every tile.
				List<Tuple<KpiTile, int, HierarchyNodeIndex>> sortedTilesAndIndices =
					newRowPerKpi ? kpi.Value.Select(nodeKvp => new Tuple<KpiTile, int, HierarchyNodeIndex>(nodeKvp.Value, 0, nodeKvp.Key)).ToList() :
					tiles
						.SelectMany((kpiKvp, i) => kpiKvp.Value.Select(nodeKvp => new Tuple<KpiTile, int, HierarchyNodeIndex>(nodeKvp.Value, i, nodeKvp.Key)))
						.ToList();

				// The comparer orders by label or by SortValue depending on the mode, then breaks
				// ties by KPI position and then by leaf index, both ascending in every mode.
				sortedTilesAndIndices.Sort((e1, e2) => {
					#region Alphabetical sort
					// Alphabetical modes compare the formatted tile label ordinally and then the Y
					// display name. Both comparisons are negated for ReverseAlphabetical, so "b"
					// comes before "a".
					if (KpiSortMode.Alphabetical == sortMode || KpiSortMode.ReverseAlphabetical == sortMode) {

						int compare = string.Compare(e1.Item1.FormattedTileValue, e2.Item1.FormattedTileValue, StringComparison.Ordinal);
						if (compare != 0) {
							return KpiSortMode.Alphabetical == sortMode ? compare : -compare;
						}

						//sort by y name
						compare = string.Compare(e1.Item1.YDisplayName, e2.Item1.YDisplayName, StringComparison.Ordinal);
						if (compare != 0) {
							return KpiSortMode.Alphabetical == sortMode ? compare : -compare;
						}
					}
					#endregion Alphabetical sort
					#region Non-alphabetical sort
					else {

						// NaN values, meaning no sort value, always go after real numbers in both
						// directions.
						bool isTile1NAN = double.IsNaN(e1.Item1.SortValue);
						bool isTile2NAN = double.IsNaN(e2.Item1.SortValue);

						// Returning 1 puts e1, which has no sort value, after e2, which has one.
						if (isTile1NAN && !isTile2NAN) {
							return 1;
						}

						if (!isTile1NAN && isTile2NAN) {
							return -1;
						}

						// If statement needed to avoid NaNs
						if (!isTile1NAN) {
							// Only HighestFirst reverses the numeric order; every other
							// non-alphabetical mode sorts ascending. With values 5, 2, NaN and an
							// empty tile's double.MinValue, HighestFirst gives 5, 2, MinValue, NaN
							// and ascending gives MinValue, 2, 5, NaN.
							int compare = e1.Item1.SortValue.CompareTo(e2.Item1.SortValue);
							if (compare != 0) {
								return KpiSortMode.HighestFirst != sortMode ? compare : -compare;
							}
						}
					}
					#endregion non-alphabetical sort
					// Reached when the mode comparison is equal, and also for two NaN values, so
					// equal keys keep a fixed order by KPI position and then leaf index.
					int kpiIndexCompare = e1.Item2.CompareTo(e2.Item2);
					if (kpiIndexCompare == 0) {
						return e1.Item3.Value.CompareTo(e2.Item3.Value);
					}
					return kpiIndexCompare;
				});

				// In single-row mode the first pass already sorted every KPI's tiles, so the
				// method returns the first 100 there.
				if (!newRowPerKpi) {
					return new[] { sortedTilesAndIndices.Take(100).Select(e => e.Item1) };
				}

				// The KPI that uses up the budget is cut to the remaining count, and no later KPI
				// gets a row.
				if (sortedTilesAndIndices.Count >= remaining) {
					toReturn.Add(sortedTilesAndIndices.Take(remaining).Select(e => e.Item1));
					break;
				}

				// This KPI fits completely, so the budget shrinks by its size. For example, 30
				// tiles against a budget of 100 leave 70 for the next KPI.
				remaining -= sortedTilesAndIndices.Count;
				toReturn.Add(sortedTilesAndIndices.Select(e => e.Item1));
			}

			return toReturn;
		}

		/// <summary>
		/// Double dispatch: the visitor's Visit overload for this type handles this visualization.
		/// </summary>
		internal override void Accept(IVisualizationVisitor visitor) {
			visitor.Visit(this);
		}

		/// <summary>
		/// Copies the marking color setting from a parent KPI chart, then picks X and Y columns the
		/// same way a line chart does, recording them as used. The tile axis then gets the first
		/// categorical column not already taken by X or Y.
		/// </summary>
		internal override void AutoConfigureCore() {
			base.AutoConfigureCore();
			SyncPropertiesWithKpiChart();

			HashSet<DataColumn> usedDataColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			LineChart.AutoConfigureXandYAxes(this, usedDataColumns, xAxis, yAxis);

			if (Data.DataTableReference != null) {
				DataColumn c = ColumnCategories.FindCategoricalColumn(Data.DataTableReference, usedDataColumns, false);
				if (c != null)	{
					usedDataColumns.Add(c);
					TileAxis.AxisMode = AxisMode.Categorical;
					TileAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(c);
				}
			}
			// The color axis refers to the Y axis value, so tile colors follow each tile's Y value
			// rather than a separate column.
			ColorAxis.PlotExpression = PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression("Y");
			SetDefaultFormatting(YAxis);
		}

		/// <summary>
		/// Every axis and the sort expression lose their column references, so no part of the
		/// configuration still points at the old data.
		/// </summary>
		internal override void ClearDataReferencesCore() {
			base.ClearDataReferencesCore();

			XAxis.ClearDataReferences();
			YAxis.ClearDataReferences();
			TileAxis.ClearDataReferences();
			ComparativeAxis.ClearDataReferences();
			ColorAxis.ClearDataReferences();
			SortColumn.Expression = string.Empty;
		}

		/// <summary>
		/// Color rule requests are answered by the visualization itself, while coloring host and
		/// rule host requests go to the color axis, which owns the coloring.
		/// </summary>
		protected override object GetService(Type serviceType) {
			if(serviceType == typeof(IColorRuleVisualization)) {
				return this;
			}

			if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost)) {
				return colorAxis;
			}

			return base.GetService(serviceType);
		}

		/// <summary>
		/// Builds the tiles of one KPI keyed by tile leaf. It returns an empty dictionary when
		/// there is no view, the plot data has errors, streaming data is still awaited, or X cannot
		/// give a numeric cursor. The box gives the style colors used in the second pass.
		/// </summary>
		internal Dictionary<HierarchyNodeIndex, KpiTile> ComputeTiles(Box box) {
			Dictionary<HierarchyNodeIndex, KpiTile> returnedTiles = new Dictionary<HierarchyNodeIndex, KpiTile>();
			DataView2WithHierarchies view = PlotDataModel.View;
			if (view == null || PlotDataModel.HasErrors) {
				return returnedTiles;
			}

			if (PlotDataModel.IsAwaitingStreamingData()) {
				return returnedTiles;
			}

			// Sparkline points are mapped into a fixed 210 by 50 drawing space, leaving a one-unit
			// margin on each side.
			Size graphicalExpressionSpace = new Size(210, 50); // We assume that we have left-aligned(top) text: xyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyy  aaaa
			// yyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyyy

			IDataFormatter yFormatter = null;
			// The tile mapper is treated as categorical and the Y mapper as continuous; X may be
			// either kind, so it stays behind the numeric interface.
			CategoricalRowMapper tileMapper = (CategoricalRowMapper)TileAxis.RowMapper;
			INumericRowMapper xMapper = XAxis.RowMapper;
			ContinuousRowMapper yMapper = (ContinuousRowMapper)YAxis.RowMapper;

			// Every cursor below comes from this one builder, so all of them advance together with
			// the row cursor it builds later.
			DataRowCursorBuilder conditionsBuilder = new DataRowCursorBuilder(view);
			ExpressionCursor<bool> markingCursor = conditionsBuilder.Create<bool>(view.GetColumn(PlotDataModel.MarkingColumnName));
			// Gives the leaf node of the tile hierarchy for the current row; a change of leaf ends
			// one tile's run of rows.
			HierarchyNodeIndex.Cursor tileCursor = new HierarchyNodeIndex.Cursor(conditionsBuilder, view, TileAxis.Name, TileAxis.PlotExpression.AxisExpressions.Count, 0);
			tileMapper.CreateCategoryIndicesCursor(conditionsBuilder);

			ExpressionCursorBuilder<double> xCursorFactory;
			// Without numeric X values no sparkline point can be placed, so no tiles are produced
			// at all.
			if (!xMapper.TryCreateTransformedNumericCursor(out xCursorFactory)) {
				return returnedTiles;
			}
			ExpressionCursor<double> xCursor = conditionsBuilder.Create(xCursorFactory);
			CategoricalRowMapper xCategoricalMapper = xMapper as CategoricalRowMapper;

			// Holds the X label of the latest sampled point. When no X label cursor exists it
			// stays empty.
			string xUniqueFormattedHierarchyString = string.Empty;  //keep the last if not categorical
			FormattedHierarchyCursor xFormattedHierarchyCursor = null;
			ExpressionCursor<string> xNonCategoricalRowvalues = null;
			// X labels come from a hierarchy node path when X is categorical with a hierarchy. A
			// continuous X uses either a formatted node path or the formatted column value. Any
			// other X gives no label.
			if (xCategoricalMapper != null && xCategoricalMapper.Hierarchy != null) {
				xFormattedHierarchyCursor = new FormattedHierarchyCursor(conditionsBuilder, xAxis, view);
			}
			else if (XAxis.AxisMode == AxisMode.Continuous) {
				IDataColumn xColumn = Axis.GetDataColumn(XAxis.Name, view);
				if (xMapper is CxxHierarchyContinuousRowMapper) {
					// Hierarchy string used, i.e. X-axis has an expression with the form "Hierarchical(MyHierarchy,&quot;MyHierarchy&quot;).([MyString])"
					xNonCategoricalRowvalues = conditionsBuilder.CreateFormattedNodePath(xColumn.GetImplementationHierarchy(), string.Empty,
						Dxp.Application.Properties.Resources.LevelDelimiterDisplayString, string.Empty, false);
				}
				else {
					// Column used directly
					xNonCategoricalRowvalues = conditionsBuilder.CreateFormatted(xColumn);
				}
			}

			ExpressionCursorBuilder<double> yCursorBuilder;
			// Y is optional. Without it, tiles get a NaN value, no points and empty formatted
			// texts.
			bool hasYCursor = yMapper.TryCreateTransformedNumericCursor(out yCursorBuilder);
			ExpressionCursor<double> yCursor = null;
			if (hasYCursor) {
				// The Y formatter is chosen from the Y column's data type so that values are
				// formatted to match that type.
				DataType type = YAxis.Column.Properties.DataType;
				yFormatter = yAxis.Formatting.GetFormatter(type);
				yCursor = conditionsBuilder.Create(yCursorBuilder);
			}

            // X maps its whole numeric range onto 1..209 and Y onto 49..1, so larger Y values sit
            // higher, since device Y grows downward. For example, Y over 0..10 puts 0 at 49 and 10
            // at 1. The Y range first passes through GetRange, which can widen it to include zero.
            DeviceMapper xMapping = new DeviceMapper(xMapper.NumericRange, new RangeF(1, graphicalExpressionSpace.Width - 1));
            DeviceMapper yMapping = new DeviceMapper(GetRange(yMapper.NumericRange), new RangeF(graphicalExpressionSpace.Height - 1, 1));
            
			ExpressionCursor<int> rowIndexCursor = conditionsBuilder.CreateRowIndex();
			// One flag per view row; each tile sets the flag of its representative row, and the
			// second pass reads only those rows.
			IndexSet valueRows = new IndexSet(view.GetRowCount());
			// Keyed by representative row index, so the second pass can find each tile's
			// first-pass data when it reaches that row.
			Dictionary<int, IncompleteTileData> incompleteTiles = new Dictionary<int, IncompleteTileData>();
			// Note: Trellis panel highlighting is not be taken into account here,
			// since we feel that it is too confusing for this type of visualization.
			ExpressionCursor<int> yFeatureIndex = YAxis.FeatureMap != null ? YAxis.FeatureMap.CreateCursor(conditionsBuilder) : null;
			using (Timing.BeginBlock("KpiVisualization.ComputeTiles")) {
				using (DataRowCursor2 linesCursor = conditionsBuilder.Build()) {
					// Each pass of the outer loop takes one run of rows with the same tile leaf.
					// The inner loop advances the cursor, so the for statement has no step. Rows
					// with an invalid X at the start of a run are skipped before the run begins.
					for (bool hasMoreLines = linesCursor.MoveNext(); hasMoreLines;) {
						if (!xCursor.IsCurrentValueValid) {
							hasMoreLines = linesCursor.MoveNext();
							continue;
						}

						// Seeded from the run's first row and overwritten on every later row with
						// a valid X, even when that row's Y is invalid.
						double lastY = hasYCursor ? yCursor.CurrentValue : double.NaN;

						int lastRowIndex = rowIndexCursor.CurrentValue;
						// A new sampler for each tile collects that tile's points together with
						// their X and Y labels.
						Miniatures.SparklineMiniatureVisualization.LineSampler lsampler = new Miniatures.SparklineMiniatureVisualization.LineSampler();
						HierarchyNodeIndex lastLeafIndex = tileCursor.CurrentLeaf;
						bool isMarked = markingCursor.CurrentValue;
						// With individual scaling, the Y mapping is rebuilt from the active range
						// of this run's feature, so each sparkline spans the full height of its
						// own range. The rebuilt mapping stays in use for later tiles.
						if (YAxis.FeatureMap != null && YAxis.IndividualScaling) {
							Range range = YAxis.Continuous.GetActiveRange(yFeatureIndex.CurrentValue);
							yMapping = new DeviceMapper(GetRange(range), new RangeF(graphicalExpressionSpace.Height - 1, 1));
						}
						using (Timing.BeginBlock("KpiVisualization.ComputeTiles.AccumulatePoints")) {
							// Collects rows until the tile leaf changes or rows run out. This
							// works only because ConfigurePlotData sorts the view by the tile
							// axis, which keeps the rows of a tile together.
							do {
								if (xCursor.IsCurrentValueValid) {
									double nextX = xCursor.CurrentValue;

									if (hasYCursor) {
										lastY = yCursor.CurrentValue;
										if (yCursor.IsCurrentValueValid) {
											// A point is added only when both X and Y are valid,
											// together with its X label and formatted Y for hover
											// display.
											PointF point = new PointF(xMapping.MapToDevice(nextX), yMapping.MapToDevice(lastY));
											string formattedY = yMapper.GetFormattedValue(yCursor.CurrentValue, yFormatter, null);
											if (xFormattedHierarchyCursor != null) {
												xUniqueFormattedHierarchyString = xFormattedHierarchyCursor.NodePath();
											}
											else if (xNonCategoricalRowvalues != null) {
												xUniqueFormattedHierarchyString = xNonCategoricalRowvalues.CurrentValue;
											}

											lsampler.AddPoint(point, xUniqueFormattedHierarchyString, formattedY);
										}
									}

									// Moves only on rows with a valid X, so after the run it
									// identifies the tile's last valid-X row, which is the one
									// with the highest X under the ascending X sort.
									lastRowIndex = rowIndexCursor.CurrentValue;
								}
								// A tile counts as marked when any row in its run is marked,
								// including rows whose X is invalid.
								isMarked = isMarked || markingCursor.CurrentValue;
								hasMoreLines = linesCursor.MoveNext();
							}
							while (hasMoreLines && lastLeafIndex == tileCursor.CurrentLeaf);
						}
						// Marks the representative row for the second pass. Each run ends on a
						// different row, so the index is unique for each tile.
						valueRows[lastRowIndex] = true;
						// Despite its name, yMin holds the formatted last Y value. The scale texts
						// format the ends of the numeric range the Y mapping currently uses, so
						// that range includes zero when IncludeOrigin is set.
						string yMin = hasYCursor ? yMapper.GetFormattedValue(lastY, yFormatter, null) : string.Empty;
						string yMaxScaleText = hasYCursor ? yMapper.GetFormattedValue(yMapping.NumericRange.High, yFormatter, null) : string.Empty;
						string yMinScaleText = hasYCursor ? yMapper.GetFormattedValue(yMapping.NumericRange.Low, yFormatter, null) : string.Empty;

						Miniatures.SparklineMiniatureVisualization.PointsAndFormattedPoints pfp =
							lsampler.GetPointsAndFormattedPoints();
						IncompleteTileData tile = new IncompleteTileData {
							LinePoints = pfp.Points,
							FormattedLinePoints = pfp.FormattedPoints,
							YValue = lastY,
							FormattedYValue = yMin,
							LeafNodeIndex = lastLeafIndex,
							IsMarked = isMarked,
							YMaxScale = yMaxScaleText,
							YMinScale = yMinScaleText
						};

						incompleteTiles.Add(lastRowIndex, tile);
					}
				}
				// Runs inside the same timing block; it fills the result dictionary from the
				// first-pass data, adding colors, comparative and sort values and empty tiles.
				ComputeOtherValues(view, valueRows, xMapper, tileMapper, incompleteTiles, returnedTiles, box);
			}

			return returnedTiles;
		}

		/// <summary>
		/// Returns the single plot view column generated for the Y axis name, or an empty list when
		/// the view does not exist yet.
		/// </summary>
		internal IList<IDataColumn> GetYAxisColumns() {

			List<IDataColumn> columns = new List<IDataColumn>();

			DataView2WithHierarchies view = PlotDataModel.View;
			if (view == null) {
				return columns;
			}

			string Y_columnName = PlotDataModel.GenerateColumnName(YAxis.Name, -1);
			columns.Add(view.GetColumn(Y_columnName));
			return columns;
		}

		/// <summary>
		/// Same lookup as for Y, but for the comparative axis.
		/// </summary>
		internal IList<IDataColumn> GetComparativeAxisColumns() {
			List<IDataColumn> columns = new List<IDataColumn>();

			DataView2WithHierarchies view = PlotDataModel.View;
			if (view == null) {
				return columns;
			}

			string comparativeAxisColumnName = PlotDataModel.GenerateColumnName(ComparativeAxis.Name, -1);
			columns.Add(view.GetColumn(comparativeAxisColumnName));
			return columns;
		}

		/// <summary>
		/// A new Guid gives each configuration its own view name. The ascending sorts on the tile
		/// axis and then X are what ComputeTiles depends on: each tile's rows come together and in
		/// X order, so sparklines run left to right.
		/// </summary>
		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf) {
			base.ConfigurePlotData(conf);
			conf.ViewName = "Kpi" + Guid.NewGuid();
			FeatureMapDefinition featureMapDefinition = YAxis.FeatureMapDefinition;
			if(featureMapDefinition != null) {
				conf.AddFeatureMapDefinition(featureMapDefinition);
			}
			conf.AddSorting(TileAxis, SortOrder.Ascending);
			conf.AddSorting(XAxis, SortOrder.Ascending);
		}

		/// <summary>
		/// The plot data is rebuilt when any axis below this node changes its feature map or data
		/// configuration, or when the color axis changes whether its color column is included in
		/// the plot view.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers) {
			base.ConfigurePlotDataTriggers(triggers);
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.FeatureMapDefinition));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));
			triggers.Add(Trigger.CreateSubTreeTrigger(colorAxis, typeof(Coloring), Coloring.PropertyNames.IncludeColorColumnInPlotView));
		}

		/// <summary>
		/// The color axis supplies the rule definitions; no extra argument is given for them.
		/// </summary>
		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder) {
			base.ConfigureRuleDefinitions(configurationBuilder);
			colorAxis.ConfigureRuleDefinitions(configurationBuilder, null);
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers) {
			base.ConfigureRuleDefinitionTriggers(triggers);
			colorAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose) {
		}

		/// <summary>
		/// Describes the X, Y, Color and Group axes so that another visualization can copy this
		/// setup; InitFrom below reads the same four names.
		/// </summary>
		internal override DimensionDescriptionCollection GetDimensions() {
			DimensionDescriptionCollection dimensions = base.GetDimensions();

			DimensionDescription xDescription = new DimensionDescription("X", XAxis);
			dimensions.AddDimension(xDescription);

			DimensionDescription yDescription = new DimensionDescription("Y", YAxis);
			dimensions.AddDimension(yDescription);

			DimensionDescription colorDescription = new DimensionDescription("Color", ColorAxis);
			dimensions.AddDimension(colorDescription);

			DimensionDescription groupDescription = new DimensionDescription("Group", TileAxis);
			dimensions.AddDimension(groupDescription);
			return dimensions;
		}

		/// <summary>
		/// Recomputes the tiles and builds one tooltip entry per marked tile, listing its tile
		/// label, X label, Y value and comparative value. Cancellation is checked after each tile.
		/// </summary>
		internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips) {
			StyleSheet sheet = Context.GetService<StyleManager>().StyleSheet;
			// Builds the style box for the visual content from the current style sheet and locks
			// it before it is used to compute colors.
			Box box = Box.CreatePath(ContainmentModel.VisualContent, sheet);
			box.Lock();

			foreach (KeyValuePair<HierarchyNodeIndex, KpiTile> kpi in ComputeTiles(box).Where(k => k.Value.IsMarked)) {
				List<IPlotDetail> plotDetails = new List<IPlotDetail> {
							new TextPlotDetail(TileAxis.PlotExpression.GetDisplayString(GetAxisNameMap()), kpi.Value.FormattedTileValue),
							new TextPlotDetail(XAxis.PlotExpression.GetDisplayString(GetAxisNameMap()), kpi.Value.FormattedXvalue),
							new TextPlotDetail(kpi.Value.YDisplayName, kpi.Value.FormattedYValue),
							new TextPlotDetail(kpi.Value.ComparativeAxisDisplayName, kpi.Value.FormattedComparativeValue)
						};
				toolTips.Add(plotDetails);
				ProgressService.CurrentProgress.CheckCancel();
				ProgressService.CurrentProgress.TryReportProgress();
			}
		}

		/// <summary>
		/// Adds the data configurations of all five axes, so the base class treats each of them as
		/// an input to the plot data.
		/// </summary>
		internal override IList<IDataAxis> GetAxes() {
			IList<IDataAxis> axes = base.GetAxes();
			axes.Add(tileAxis.DataConfiguration);
			axes.Add(xAxis.DataConfiguration);
			axes.Add(yAxis.DataConfiguration);
			axes.Add(colorAxis.DataConfiguration);
			axes.Add(comparativeAxis.DataConfiguration);

			return axes;
		}

		/// <summary>
		/// Adds the sort column so that its expression is evaluated together with the plot data.
		/// </summary>
		internal override IList<IExpressionColumn> GetExpressionColumns() {
			IList<IExpressionColumn> columns = base.GetExpressionColumns();
			columns.Add(SortColumn);
			return columns;
		}

		/// <summary>
		/// Fires when the scale visibility or the origin setting changes, because either one alters
		/// the sparkline scale texts.
		/// </summary>
		internal Trigger GetSettingsTrigger() {
			return Trigger.CreatePropertyTrigger(this, PropertyNames.ShowSparklineScale, PropertyNames.IncludeOrigin);
		}

		internal override bool SupportsSelections() {
			return true;
		}

		/// <summary>
		/// Selections are applied only through the tile axis, and only when that axis is not
		/// parameterized.
		/// </summary>
		internal override void HandleMultipleSelectionsCore() {
			if (!TileAxis.IsParameterized) {
				ApplySelectionsOnAxis(TileAxis);
			}
		}

		/// <summary>
		/// Runs the base copy and clears the description first. It returns false when the source
		/// exposes no dimensions, after those steps have already run. Dimensions are matched in the
		/// order Y, Group, X, Color, and the used list keeps any source dimension from being
		/// assigned twice.
		/// </summary>
		internal override bool InitFrom(Visualization sourceVisualization) {
			base.InitFrom(sourceVisualization);

			DescriptionExpression = string.Empty;

			DimensionDescriptionCollection descriptions = sourceVisualization.GetDimensions();

			if (descriptions.Count == 0) {
				return false;
			}

			List<DimensionDescription> used = new List<DimensionDescription>();

			DimensionDescription yDimension = descriptions.GetContinuousDimension("Y", used);
			if (yDimension != null) {
				InitAxisFromDimension(YAxis, yDimension, true, used, true);
			}

			DimensionDescription groupDimension = descriptions.GetCategoricalDimension("Group", used);
			if (groupDimension != null) {
				InitAxisFromDimension(TileAxis, groupDimension, false, used);
			}

			DimensionDescription xDimension = descriptions.GetCategoricalDimension("X", used);
			if (xDimension != null) {
				InitAxisFromDimension(XAxis, xDimension, false, used);
			}

			DimensionDescription colorDimension = descriptions.GetContinuousDimension("Color", used);
			if (colorDimension != null) {
				InitAxisFromDimension(ColorAxis, colorDimension, true, used);
			}

			return true;
		}

		/// <summary>
		/// Does nothing unless the single-click action is enabled; the context passes the tile's
		/// hierarchy path, its value and its comparative value.
		/// </summary>
		internal void PerformAction(object[] hierarchyPathValues, object value, object comparativeValue) {
			if (Actions.SingleClickAction.Enabled) {
				KpiVisualizationActionContext context =
					new KpiVisualizationActionContext(hierarchyPathValues, value, comparativeValue, this);
				Actions.SingleClickAction.Execute(context);
			}
		}

		internal override bool SupportsFilterRulesCore() {
			return true;
		}

		/// <summary>
		/// Configuring pulls the marking color setting from the parent KPI chart again.
		/// </summary>
		protected override void OnConfigure() {
			base.OnConfigure();
			SyncPropertiesWithKpiChart();
		}

		/// <summary>
		/// Picks the most specific title for the axes that are set. Y alone gives a title
		/// expression naming the Y axis short display name. Without a Y expression the default
		/// title is used, even when X or tile are set.
		/// </summary>
		protected override string GenerateAutoTitleCore() {
			if (!YAxis.PlotExpression.IsEmpty && !XAxis.PlotExpression.IsEmpty && !TileAxis.PlotExpression.IsEmpty) {
				return Dxp.Application.Properties.Resources.KpiVisualizationAutoTitleYaxisPerXaxisAndTileAxis;
			}
			if (!YAxis.PlotExpression.IsEmpty && !XAxis.PlotExpression.IsEmpty) {
				return Dxp.Application.Properties.Resources.KpiVisualizationAutoTitleYaxisPerXaxis;
			}
			if (!YAxis.PlotExpression.IsEmpty && !TileAxis.PlotExpression.IsEmpty) {
				return Dxp.Application.Properties.Resources.KpiVisualizationAutoTitleYaxisPerTileAxis;
			}
			if (!YAxis.PlotExpression.IsEmpty) {
				return "${Axis.Y.ShortDisplayName}";
			}

			return Dxp.Application.Properties.Resources.KpiVisualizationDefaultTitle;
		}

		/// <summary>
		/// Gives localized names for X and Y when display strings are built from axis expressions.
		/// </summary>
		internal override IDictionary<string, string> GetAxisNameMap() {

			AxisNameMap map = new AxisNameMap(new Dictionary<string, string> {
				{ "X", Properties.Resources.DisplayName_X_KpiVisualization },
				{ "Y", Properties.Resources.DisplayName_Y_KpiVisualization }
			});

			return map.Map;
		}

		/// <summary>
		/// Writes the same names that the deserialization constructor reads. SerializationInfo
		/// looks entries up by name, so the write order does not affect reading.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			// Primitives (alphabetical)
			SerializeProperty(info, context, showXLabelInTile);

			// References
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TileAxis, tileAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.XAxis, xAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.YAxis, yAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColorAxis, colorAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ComparativeAxis, comparativeAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SortColumn, sortColumn);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Actions, actions);

			//Primitives
			SerializeProperty(info, context, showSparklineScale);
			SerializeProperty(info, context, includeOrigin);
			SerializeProperty(info, context, showSparkline);
			SerializeProperty(info, context, emptyTileText);

			// Styles
			SerializeProperty(info, context, PropertyNames.EmptyTileColorInfo);
		}

		/// <summary>
		/// The handler is registered only when the visualization sits under a KPI chart. It copies
		/// the chart's settings again whenever the chart's properties change.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);

			KpiChart kpiChart = Context.GetAncestor<KpiChart>();
			if (kpiChart != null) {
				eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, (DocumentNode sender, PropertyName property) => {
						SyncPropertiesWithKpiChart();
					}, kpiChart.GetPropertiesTrigger());
			}
		}

		/// <summary>
		/// Copies the marking color setting from the nearest KPI chart ancestor; without one,
		/// nothing changes.
		/// </summary>
		void SyncPropertiesWithKpiChart() {
			KpiChart kpiChart = Context.GetAncestor<KpiChart>();

			if (kpiChart != null) {
				UseSeparateColorForMarkedItems = kpiChart.UseSeparateColorForMarkedItems;
			}
		}

		/// <summary>
		/// Second pass over the representative rows only, in view order. Each row becomes a final
		/// KpiTile. When the tile axis is a valid categorical axis with a hierarchy, every category
		/// node with no data, whether before, between or after the data tiles, gets an empty tile,
		/// so every category appears.
		/// </summary>
		void ComputeOtherValues(DataView2WithHierarchies view, IndexSet valueRows, INumericRowMapper xRowMapper,
				CategoricalRowMapper tileRowMapper, Dictionary<int, IncompleteTileData> incompleteTiles, Dictionary<HierarchyNodeIndex, KpiTile> tiles, Box box) {

			using (Timing.BeginBlock("KpiVisualization.ComputeTiles. OtherValues")) {
				// Colors of unmarked tiles come from the style box; marked tiles use
				// MarkedColorEffect instead.
				ColorEffect colorEffect = GetUnmarkedColorEffect(box);

				string yDisplayName = YAxis.PlotExpression.GetDisplayString(GetAxisNameMap());
				string xDisplayName = XAxis.PlotExpression.GetDisplayString(GetAxisNameMap());
				string comparativeDisplayName = ComparativeAxis.PlotExpression.GetDisplayString(GetAxisNameMap());

				DataRowCursorBuilder builder = new DataRowCursorBuilder(view);
				ExpressionCursor<int> rowIndexCursor = builder.CreateRowIndex();
				// Limits the cursor to the rows flagged in the first pass, so each visited row has
				// an entry in incompleteTiles.
				builder.Where(valueRows);

				ExpressionCursor<double> sortColumnCursor = null;
				if (SortColumn.Column != null) {
					sortColumnCursor = builder.CreateNumeric(SortColumn.Column);
				}

				// Gives the color axis color for each visited row, which becomes the tile's
				// background.
				IDataRowCompatibleCursor<ColorInfo> colorCursor = colorAxis.CreateColorCursor(true, 0, builder);

				ContinuousRowMapper comparativeRowMapper = ComparativeAxis.GetContinuousAxis().RowMapper;
				IDataFormatter comparativeDataFormatter = Formatting.GetFormatter(ComparativeAxis, ComparativeAxis.Column);

				ExpressionCursorBuilder<double> comparativeCursorBuilder;
				// Without a comparative cursor, tiles get empty comparative text and a null
				// comparative value.
				bool hasCompartiveCursor = comparativeRowMapper.TryCreateTransformedNumericCursor(out comparativeCursorBuilder);
				ExpressionCursor<double> comparativeCursor = hasCompartiveCursor ? builder.Create(comparativeCursorBuilder) : null;

				CategoricalRowMapper xCategoricalRowMapper = xRowMapper as CategoricalRowMapper;
				string xUniqueFormattedHierarchyString = string.Empty;  //keep the last if not categorical
				FormattedHierarchyCursor tileFormattedHierarchyCursor = null;
				// Tile labels come from the tile hierarchy path; without a hierarchy, labels stay
				// empty and belongsOnTile is false.
				if (tileRowMapper != null && tileRowMapper.Hierarchy != null) {
					tileFormattedHierarchyCursor = new FormattedHierarchyCursor(builder, tileAxis, view);
				}

				FormattedHierarchyCursor xFormattedHierarchyCursor = null;
				ExpressionCursor<string> tileNonCategoricalRowvalues = null;
				// X label cursors are built only when the X value is to be shown in the tile.
				if (ShowXLabelInTile) {
					if (xCategoricalRowMapper != null && xCategoricalRowMapper.Hierarchy != null) {
						xFormattedHierarchyCursor = new FormattedHierarchyCursor(builder, xAxis, view);
					}
					else if (XAxis.AxisMode == AxisMode.Continuous) {
						IDataColumn xColumn = Axis.GetDataColumn(XAxis.Name, view);
						if (xRowMapper != null) {
							if (xRowMapper is CxxHierarchyContinuousRowMapper) {
								// Hierarchy string used, i.e. X-axis has an expression with the form "Hierarchical(MyHierarchy,&quot;MyHierarchy&quot;).([MyString])"
								tileNonCategoricalRowvalues = builder.CreateFormattedNodePath(xColumn.GetImplementationHierarchy(), string.Empty,
									Dxp.Application.Properties.Resources.LevelDelimiterDisplayString, string.Empty, false);
							}
							else {
								// Column used directly
								tileNonCategoricalRowvalues = builder.CreateFormatted(xColumn);
							}
						}
					}
				}

				int lastTileIndex = -1;

				// Empty tiles are made only when the tile axis has a valid categorical expression
				// with a hierarchy cursor, because they are numbered by category node index.
				bool belongsOnTile = !TileAxis.PlotExpression.IsEmpty && TileAxis.PlotExpression.IsValid && TileAxis.AxisMode == AxisMode.Categorical && tileFormattedHierarchyCursor != null;
				// The set of valid tile category node indices; its capacity bounds the search for
				// trailing empty tiles.
				IndexSet validIndices = belongsOnTile ? tileRowMapper.CategoryNodes : new IndexSet();

				// These defaults matter only for empty tiles, which are created only when
				// belongsOnTile is true.
				ColorInfo textColor = ColorInfo.Black;
				ColorInfo fillInColor = ColorInfo.White;
				ColorInfo defaultBackgroundColor = box.Color;
				ColorInfo defaultTextColor = box.SecondaryColor;

				if (belongsOnTile)
				{
					// By the argument order of CreateEmptyKpiTile, textColor becomes the empty
					// tile's background and fillInColor its text. That text color is picked for
					// readability against the empty tile color.
					textColor = colorEffect.ApplyEffect(EmptyTileColor);
					// don't use Mark nor Box.Color as the basis of the readable color, since they should both be visually different from this fill-in color.
					fillInColor = ColorInfo.GetBestReadabilityColor(textColor, defaultBackgroundColor, defaultTextColor);
				}

				// Empty tiles show EmptyTileText for Y only when the Y axis has a display name.
				bool showYText = !string.IsNullOrEmpty(yDisplayName);

				using (DataRowCursor2 rowCursor = builder.Build()) {
					while (rowCursor.MoveNext()) {
                        using(Timing.BeginBlock("KpiVisualization.ComputeTiles each row")) {
                            IncompleteTileData incompTile = incompleteTiles[rowIndexCursor.CurrentValue];

                            if (belongsOnTile) {
                                // Fills gaps between the previous data tile and this one. For
                                // example, with the previous tile at node 2, this one at 6 and
                                // valid nodes 3 and 5, empty tiles are added for 3 and 5. The
                                // start value of -1 also covers nodes before the first data tile.
                                int previousIndex = lastTileIndex;
                                lastTileIndex = incompTile.LeafNodeIndex.Value;
                                for (int i = previousIndex + 1; i < lastTileIndex; i++) {
                                    if (validIndices[i]) {
                                        HierarchyNodeIndex nodeIndex = new HierarchyNodeIndex(i);
                                        KpiTile emptyTile = CreateEmptyKpiTile(tileRowMapper, i, yDisplayName, xDisplayName, comparativeDisplayName, textColor, fillInColor, tileFormattedHierarchyCursor != null, hasCompartiveCursor, showYText);
                                        tiles.Add(nodeIndex, emptyTile);
                                    }
                                }
                            }

                            // Marked tiles take the marked color effect and others the unmarked
                            // one; this row color becomes the tile background.
                            ColorInfo markedRowColor = incompTile.IsMarked ? MarkedColorEffect.ApplyEffect(colorCursor.CurrentValue) : colorEffect.ApplyEffect(colorCursor.CurrentValue);
                            // Text color is chosen for readability against the row color, picking
                            // between the box's primary and secondary colors.
                            ColorInfo textColor0 = ColorInfo.GetBestReadabilityColor(markedRowColor, defaultBackgroundColor, defaultTextColor);

                            string formattedCompartiveValue = string.Empty;
                            object comparativeObject = null;
                            if (hasCompartiveCursor) {
                                double comparativeValue = comparativeCursor.CurrentValue;
                                comparativeObject = comparativeValue;
                                formattedCompartiveValue = comparativeRowMapper.GetFormattedValue(comparativeValue, comparativeDataFormatter, null);
                            }

                            // NaN means no sort value; Sort puts such tiles after every real
                            // number.
                            double sortValue = Double.NaN;
                            if (sortColumnCursor != null && sortColumnCursor.IsCurrentValueValid) {
                                sortValue = sortColumnCursor.CurrentValue;
                            }

                            if (xFormattedHierarchyCursor != null) {
                                xUniqueFormattedHierarchyString = xFormattedHierarchyCursor.NodePath();
                            }
                            else if (tileNonCategoricalRowvalues != null) {
                                // Here, it is possible to exchange CurrentValue with CurrentKey if the rowvalue has been cached.
                                xUniqueFormattedHierarchyString = tileNonCategoricalRowvalues.CurrentValue;
                            }

                            string tileUniqueFormattedHierarchyString = string.Empty;
                            if (tileFormattedHierarchyCursor != null) {
                                tileUniqueFormattedHierarchyString = tileFormattedHierarchyCursor.NodePath();
                            }

                            // Sparkline points and scale labels are dropped here according to the
                            // settings, so the first pass always collects them.
                            KpiTile tile = new KpiTile(DocumentNodeId, incompTile.LeafNodeIndex.Value, tileUniqueFormattedHierarchyString,
                                    ShowSparkline ? incompTile.LinePoints : null, ShowSparkline ? incompTile.FormattedLinePoints : null, ShowSparklineScale ? incompTile.YMinScale : string.Empty, ShowSparklineScale ? incompTile.YMaxScale : string.Empty,
                                    incompTile.YValue, incompTile.FormattedYValue, yDisplayName, xDisplayName,
                                    xUniqueFormattedHierarchyString, comparativeObject, formattedCompartiveValue, comparativeDisplayName,
                                    incompTile.IsMarked, Actions.SingleClickAction.Enabled, ShowSparklineScale,
                                    markedRowColor, textColor0, sortValue);

                            tiles.Add(incompTile.LeafNodeIndex, tile);
                        }
					}
				}

				if (belongsOnTile) {
					// Adds empty tiles for valid nodes after the last data tile. When there are no
					// data rows, this covers every valid node from 0.
					for (int i = lastTileIndex + 1; i < validIndices.Capacity; i++) {
						if (validIndices[i]) {
							HierarchyNodeIndex nodeIndex = new HierarchyNodeIndex(i);
							KpiTile tile = CreateEmptyKpiTile(tileRowMapper, i, yDisplayName, xDisplayName, comparativeDisplayName, textColor, fillInColor, tileFormattedHierarchyCursor != null, hasCompartiveCursor, showYText);
							tiles.Add(nodeIndex, tile);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a placeholder tile for a category node with no data: it is unmarked, has no
		/// action, no points and a null Y value, and its sort value is double.MinValue. Its label
		/// joins the formatted leaf values with the level delimiter.
		/// </summary>
		private KpiTile CreateEmptyKpiTile(CategoricalRowMapper tileRowMapper, int i, string yDisplayName, string xDisplayName, string comparativeAxisDisplayName,
			ColorInfo filledInBackgroundColor, ColorInfo filledInTextColor, bool hasTile, bool hasComparitive, bool hasY) {
			string tileValue = hasTile ? string.Join(Properties.Resources.LevelDelimiterDisplayString, tileRowMapper.GetFormattedLeafValues(i)) : string.Empty;
			string yValue = hasY ? EmptyTileText : string.Empty;
			string comparativeValue = hasComparitive ? EmptyTileText : string.Empty;

			return new KpiTile(DocumentNodeId, i, tileValue,
				null, null, string.Empty, string.Empty,
				null, yValue, yDisplayName, xDisplayName,
				string.Empty, null, comparativeValue, comparativeAxisDisplayName,
				false, false, ShowSparklineScale,
				filledInBackgroundColor, filledInTextColor, double.MinValue);
		}

		/// <summary>
		/// The relay makes the Values property fire on a composite trigger of plot values, marking
		/// and rendering. The declarer gets the node each time, so it keeps no state of its own.
		/// </summary>
		void InitRuntimeProperties() {
			CreateEventRelay(PropertyNames.Values, new StatelessDependencyDeclarer(node => {
				KpiVisualization visual = (KpiVisualization)node;
					return Trigger.CreateCompositeTrigger(
						visual.PlotDataModel.ValuesTrigger, 
						visual.PlotDataModel.MarkingTrigger, 
						visual.GetRenderTrigger()
						);
				}));
		}

		/// <summary>
		/// With IncludeOrigin set, zero is added to the range: 5..10 becomes 0..10, -3..-1 becomes
		/// -3..0, and -2..4 stays the same.
		/// </summary>
		Range GetRange(Range numericRange) {
			if (IncludeOrigin) {
				return new Range(Math.Min(numericRange.Low, 0.0), Math.Max(numericRange.High, 0.0));
			}
			return numericRange;
		}

		/// <summary>
		/// Display data for one tile. It is read-only after construction except HasAction and
		/// ShowScale, and is sent out through ToJson.
		/// </summary>
		internal class KpiTile {
			public KpiTile(Guid kpiNodeId, int leafNodeIndex, string formattedTileValue, List<PointF> points, List<Pair<string, string>> formattedPoints, string yMinScale, string yMaxScale,
				 object yValue, string formattedYValue, string yDisplayName, string xDisplayName, string formattedXvalue, object comparativeValue, string formattedComparativeValue, string comparativeAxisDisplayName,
				 bool isMarked, bool hasAction, bool showScale, ColorInfo backgroundColor, ColorInfo textColor, double sortValue) {
				FormattedTileValue = formattedTileValue;
				KpiNodeId = kpiNodeId;
				LeafNodeIndex = leafNodeIndex;
				Points = points;
				FormattedPoints = formattedPoints;
				YMinScale = yMinScale;
				YMaxScale = yMaxScale;
				YValue = yValue;
				FormattedYValue = formattedYValue;
				YDisplayName = yDisplayName;
				XDisplayName = xDisplayName;
				FormattedXvalue = formattedXvalue;
				ComparativeValue = comparativeValue;
				FormattedComparativeValue = formattedComparativeValue;
				ComparativeAxisDisplayName = comparativeAxisDisplayName;
				IsMarked = isMarked;
				HasAction = hasAction;
				ShowScale = showScale;
				BackgroundColor = backgroundColor;
				TextColor = textColor;
				SortValue = sortValue;
			}

			public string FormattedTileValue { get; private set; }
			public ColorInfo BackgroundColor { get; private set; }
			public object ComparativeValue { get; private set; }
			public string FormattedComparativeValue { get; private set; }
			public string FormattedXvalue { get; private set; }
			public string FormattedYValue { get; private set; }
			public bool IsMarked { get; private set; }
			public bool HasAction { get; set; }
			public bool ShowScale { get; set; }
			public Guid KpiNodeId { get; private set; }
			public int LeafNodeIndex { get; private set; }
            public string ComparativeAxisDisplayName { get; private set; }
			public List<PointF> Points { get; private set; }
            public List<Pair<string, string>> FormattedPoints { get; private set; }
			public double SortValue { get; private set; }
			public ColorInfo TextColor { get; private set; }
			public string YDisplayName { get; private set; }
            public string XDisplayName { get; private set; }
            public string YMaxScale { get; private set; }
            public string YMinScale { get; private set; }
			public object YValue { get; private set; }

			/// <summary>
			/// Always writes the label, value, color and flag fields. Points, markLastPoint and
			/// scale labels are written only when the tile has points.
			/// </summary>
			internal JsonBundle ToJson() {

				JsonBundle info = new JsonBundle().
					Add("kpiNodeId", KpiNodeId).
					Add("leafNodeIndex", LeafNodeIndex).
					Add("formattedTileValue", FormattedTileValue).
					Add("formattedYValue", FormattedYValue).
					Add("yDisplayName", YDisplayName).
					Add("backgroundColor", BackgroundColor).
					Add("textColor", TextColor).
					Add("formattedComparativeValue", FormattedComparativeValue).
					Add("comparativeAxisDisplayName", ComparativeAxisDisplayName).
					Add("formattedXvalue", FormattedXvalue).
					Add("isMarked", IsMarked).
					Add("hasAction", HasAction).
					Add("showScale", ShowScale);

				if (Points != null) {
					info.Add("points", Points.Select(p => new JsonBundle().Add("x", p.X).Add("y", p.Y)));
				}

				if (Points != null) {
					// The cast needs YValue to be a boxed double. Empty tiles have a null YValue
					// but also null Points, so they never reach this line.
					if (Points.Count > 0 && !double.IsNaN((double)YValue)) {
						info.Add("markLastPoint", true);
					}

					// Scale labels are written only when scales are shown and a sparkline exists,
					// since they describe that sparkline.
					if (ShowScale) {
						info.Add("max", YMaxScale).Add("min", YMinScale);
					}
				}
				return info;
			}

			/// <summary>
			/// Finds the sparkline point nearest a pointer position and returns it with its
			/// formatted X and Y labels. It returns null when there are no points. The first pass
			/// collects the points nearest in X, including near-ties; the second picks the closest
			/// of those by straight-line distance.
			/// </summary>
			internal Pair<PointF, Pair<string, string>> FormattedValuesForNearestPoint(double svgX, double svgY) {
				if (Points == null) {
					return null;
				}

				double closestXOffset = double.MaxValue;
				List<int> closestIndexes = new List<int>();
				for (int counter = 0; counter < Points.Count; counter++) {
					double tempOffset = Math.Abs(svgX - Points[counter].X);
					if (tempOffset < closestXOffset) {
						closestIndexes.Clear();
						closestIndexes.Add(counter);
						closestXOffset = tempOffset;
					}
					else if (Math.Abs(closestXOffset - tempOffset) < 0.1) {
						closestIndexes.Add(counter);
						closestXOffset = tempOffset;
					}
				}

				// Tie break
				int closestIndex = -1;
				double offset = double.MaxValue;
				for (int i = 0; i < closestIndexes.Count; i++) {
					float otherX = Points[closestIndexes[i]].X;
					float otherY = Points[closestIndexes[i]].Y;
					double tempOffset = Math.Sqrt(Math.Pow(svgX - otherX, 2) + Math.Pow(svgY - otherY, 2));
					if (tempOffset < offset) {
						closestIndex = closestIndexes[i];
						offset = tempOffset;
					}
				}

				// FormattedPoints holds the labels for the points in the same order, because both
				// lists come from the same sampler result.
				return closestIndex >= 0 ? new Pair<PointF, Pair<string, string>>(Points[closestIndex], FormattedPoints[closestIndex]) : null;
			}
		}

		/// <summary>
		/// First-pass result for one tile, stored by its representative row until
		/// ComputeOtherValues completes it into a KpiTile.
		/// </summary>
		private class IncompleteTileData {
			public string FormattedYValue { get; set; }
			public bool IsMarked { get; set; }
			public HierarchyNodeIndex LeafNodeIndex { get; set; }
			public List<PointF> LinePoints { get; set; }
			public List<Pair<string, string>> FormattedLinePoints { get; set; }
			public string YMaxScale { get; set; }
			public string YMinScale { get; set; }
			public object YValue { get; set; }
		}

		/// <summary>
		/// Keys of the child nodes used for creation, serialization and deserialization; persisted
		/// data is looked up by these names.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			public static readonly PropertyName Actions = CreatePropertyName("Actions");

			public static readonly PropertyName ColorAxis = CreatePropertyName("ColorAxis");

			public static readonly PropertyName ComparativeAxis = CreatePropertyName("ComparativeAxis");

			public static readonly PropertyName SortColumn = CreatePropertyName("SortColumn");

			public static readonly PropertyName TileAxis = CreatePropertyName("TileAxis");

			public static readonly PropertyName XAxis = CreatePropertyName("XAxis");

			public static readonly PropertyName YAxis = CreatePropertyName("YAxis");
		}
	}
}
