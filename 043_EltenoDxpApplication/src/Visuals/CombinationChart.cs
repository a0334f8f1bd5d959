/*
 * Draws a chart in which each series, taken from the color axis, is shown either as bars or as a
 * line over shared X and Y scale axes. The constructor creates the document properties and the
 * serialization constructor restores them, and GetObjectData writes them back in the same order. A
 * runtime property splits the plot-data rows into bar rows and line rows, using the per-series
 * type setting and a SeriesType column that ConfigurePlotData adds to the plot view. Layout,
 * rendering, labels, highlight, picking and marking each build a new bar layer and line layer and
 * hand them the rows they own. Two nested adapters let those layers read this chart's settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.BarWidth;
using Elteno.Dxp.Application.Visuals.Configuration.BreakLines;
using Elteno.Dxp.Application.Visuals.Configuration.Gridlines;
using Elteno.Dxp.Application.Visuals.Configuration.LineStepByStep;
using Elteno.Dxp.Application.Visuals.Configuration.Transparency;
using Elteno.Dxp.Application.Visuals.Configuration.ZoomSliders;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a combination chart visualization.
	/// </summary>
	[Serializable]
	[ApiVersion("3.1.0")]
	[ToolContext]
	[PersistenceVersion(17, 0)]
	public sealed class CombinationChart : TrellisVisualization, IColorRuleVisualization, IFittingModelHost, IScaleAxisHost, IColorAxis, IXyPlot, IXyAxes
	{
		private readonly ScaleAxis xAxis;
		private readonly ScaleAxis yAxis;
		private readonly ColorAxis colorAxis;

		private readonly CombinationChartDetails details;
		private readonly CombinationChartBarProperties bars;
		private readonly CombinationChartLineProperties lines;
		/// <summary>
		/// Per-category bar/line choice keyed by series category; it is serialized, while
		/// indexedSeriesType wraps it and adds the root value used for categories that have no
		/// entry of their own.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, CombinationChartSeriesType> seriesType;
		private readonly LegendCombinationChartSeriesItem seriesLegendItem;
		private readonly UndoableProperty<LabelVisibility> labelVisibility;
		private readonly UndoableProperty<int> maxNumberOfLabels;
		private readonly FittingModelCollection fittingModels;
		private readonly UndoableProperty<CategoryKey> sortBy;

		/// <summary>
		/// Cached bar/line row split, recomputed by SeriesTypeDataCompute whenever
		/// SeriesTypeDataTrigger fires; it is never serialized and is rebuilt by
		/// InitRuntimeProperties in both constructors.
		/// </summary>
		private readonly RuntimeProperty<SeriesTypeData> seriesTypeData;
		/// <summary>
		/// Not serialized: both constructors rebuild it over the seriesType dictionary, so it must
		/// be created after seriesType has been created or deserialized.
		/// </summary>
		[NonSerialized] private readonly IndexedCombinationChartSeriesType indexedSeriesType;

		/// <summary>
		/// Property names for <see cref="CombinationChart" /> objects.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : TrellisVisualization.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames" /> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Property name for the <see cref="CompensateForMissingTimeSeriesValues" /> property.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName CompensateForMissingTimeSeriesValues = CreatePropertyName("CompensateForMissingTimeSeriesValues");

			/// <summary>
			/// Property name for the <see cref="LabelFont" /> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", 
				FontCategory.OtherLabels);

			/// <summary>
			/// Property name for the <see cref="LabelVisibility" /> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName LabelVisibility = CreatePropertyName("LabelVisibility");

			/// <summary>
			/// Property name for the <see cref="MaxNumberOfLabels" /> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName MaxNumberOfLabels = CreatePropertyName("MaxNumberOfLabels");

			/// <summary>
			/// Property name for the <see cref="SeriesType" /> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName SeriesType = CreatePropertyName("SeriesType");

			/// <summary>
			/// Property name for the <see cref="SortBy" /> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName SortBy = CreatePropertyName("SortBy");
		}

		/// <summary>
		/// Names for properties kept out of the public PropertyNames class; they serve as
		/// serialization keys, and SeriesTypeData is also the name watched by
		/// GetActiveRangesTrigger.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName Bars = CreatePropertyName("Bars");
			public static readonly PropertyName Color = CreatePropertyName("Color");
			public static readonly PropertyName Details = CreatePropertyName("Details");

			public static readonly PropertyName FittingModels = CreatePropertyName("FittingModels");
			public static readonly PropertyName Lines = CreatePropertyName("Lines");
			public static readonly PropertyName SeriesLegendItem = CreatePropertyName("SeriesLegendItem");
			public static readonly PropertyName SeriesTypeData = CreatePropertyName("SeriesTypeData");
			public static readonly PropertyName X = CreatePropertyName("X");
			public static readonly PropertyName Y = CreatePropertyName("Y");
		}

		/// <summary>
		/// Builds a new chart. Each read-only child property is created and registered under its
		/// private name before the axes are configured or added to the details.
		/// </summary>
		internal CombinationChart()
		{
			// The X axis receives the categorical splitting configuration held in yAxisConfig, and
			// the Y axis receives the numeric/time-span multiple-axis configuration held in
			// colorAxisConfig; the color axis builds its own categorical configuration.
			AxisConfiguration xAxisConfig = AxisConfiguration.NumericAndTimeSpanMultipleAxis(supportsTransformations: false, supportsAggregation: false, supportsSplit: true, supportsMultipleScalings: false);
			AxisConfiguration yAxisConfig = AxisConfiguration.SplittingAxis(AxisMode.Categorical, supportsComplex: true);
			AxisConfiguration colorAxisConfig = xAxisConfig;

			this.CreateReadOnlyProperty(CombinationChart.PrivatePropertyNames.X, new ScaleAxis("X", yAxisConfig, Elteno.Dxp.Application.Visuals.Components.Alignment.Bottom), out this.xAxis);
			this.CreateReadOnlyProperty(CombinationChart.PrivatePropertyNames.Y, new ScaleAxis("Y", colorAxisConfig, Elteno.Dxp.Application.Visuals.Components.Alignment.Left), out this.yAxis);
			this.CreateReadOnlyProperty(CombinationChart.PrivatePropertyNames.Color, new ColorAxis("Color", AxisConfiguration.CategoricalAxis()), out this.colorAxis);
			this.CreateReadOnlyProperty(CombinationChart.PrivatePropertyNames.Details, new CombinationChartDetails(), out this.details);
			this.CreateReadOnlyProperty(CombinationChart.PrivatePropertyNames.FittingModels, new FittingModelCollection(), out this.fittingModels);
			this.CreateReadOnlyProperty(CombinationChart.PrivatePropertyNames.Bars, new CombinationChartBarProperties(), out bars);
			this.CreateReadOnlyProperty(CombinationChart.PrivatePropertyNames.Lines, new CombinationChartLineProperties(), out lines);
			this.CreateReadOnlyProperty(CombinationChart.PrivatePropertyNames.SeriesLegendItem, new LegendCombinationChartSeriesItem(visible: true), out seriesLegendItem);
			this.CreateProperty(CombinationChart.PropertyNames.SeriesType, out seriesType);
			// RootValue Bar is what the SeriesType getter returns and what every category without
			// its own entry uses, so a new chart shows all series as bars.
			indexedSeriesType = new IndexedCombinationChartSeriesType(seriesType);
			indexedSeriesType.RootValue = CombinationChartSeriesType.Bar;

			// Defaults are labels hidden, at most 100 labels, and no sorting; an empty SortBy key
			// turns off the custom ordering in SetSortOrder and makes SortedBars false.
			this.CreateProperty(CombinationChart.PropertyNames.LabelVisibility, out labelVisibility, LabelVisibility.None);
			this.CreateProperty(CombinationChart.PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels, 100);
			this.CreateProperty(CombinationChart.PropertyNames.SortBy, out sortBy, CategoryKey.Empty);

			// Categorical X ticks sit between categories without gridlines, and the Y axis
			// includes zero in auto zoom so bars grow from a zero baseline.
			xAxis.Scale.TicksOnMidpoint = false;
			xAxis.Scale.ShowGridlines = false;
			yAxis.IncludeZeroInAutoZoom = true;

			// Registers the three axes as detail items so that the details part can describe the
			// chart's axes.
			GetDetails().Items.AddNamedItem(new AxisDetailItem(xAxis));
			GetDetails().Items.AddNamedItem(new AxisDetailItem(yAxis));
			GetDetails().Items.AddNamedItem(new AxisDetailItem(colorAxis));

			this.InitLegendItems();
			// Must run after SeriesType and the color axis exist, because the runtime property's
			// trigger watches both.
			this.InitRuntimeProperties(out this.seriesTypeData);
		}

		/// <summary>
		/// Restores a chart from persisted data, reading each property under the same name
		/// GetObjectData wrote it with; LabelFont has no field and is read straight into property
		/// storage.
		/// </summary>
		private CombinationChart(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.DeserializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.X, out this.xAxis);
			this.DeserializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Y, out this.yAxis);
			this.DeserializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Color, out this.colorAxis);
			this.DeserializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Details, out this.details);
			this.DeserializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Bars, out this.bars);
			this.DeserializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Lines, out this.lines);
			this.DeserializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.SeriesLegendItem, out this.seriesLegendItem);
			this.DeserializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.FittingModels, out this.fittingModels);
			this.DeserializeProperty(info, context, CombinationChart.PropertyNames.SeriesType, out this.seriesType);
			this.DeserializeProperty(info, context, (FontPropertyName)CombinationChart.PropertyNames.LabelFont);
			this.DeserializeProperty(info, context, CombinationChart.PropertyNames.LabelVisibility, out this.labelVisibility);
			this.DeserializeProperty(info, context, CombinationChart.PropertyNames.MaxNumberOfLabels, out this.maxNumberOfLabels);
			this.DeserializeProperty(info, context, CombinationChart.PropertyNames.SortBy, out this.sortBy);

			// The indexed wrapper is not persisted, so it is rebuilt here over the restored
			// dictionary.
			this.indexedSeriesType = new IndexedCombinationChartSeriesType(seriesType);

			// Documents persisted before version 7.0 get a compatibility item;
			// ResolveCompatibility consumes it to force include-zero on the Y axis.
			if (GetPersistedVersion(info, context, typeof(CombinationChart)).IsLessThan(7, 0))
			{
				this.AddCompatibilityItem(context, "HandleIncludeZeroInAutoZoom", true);
			}

			this.InitRuntimeProperties(out this.seriesTypeData);
		}

		/// <summary>
		/// Gets the x axis.
		/// </summary>
		public ScaleAxis XAxis
		{
			[ApiVersion("3.1.0")]
			get
			{
				return this.xAxis;
			}
		}

		/// <summary>
		/// Gets the y axis.
		/// </summary>
		public ScaleAxis YAxis
		{
			[ApiVersion("3.1.0")]
			get
			{
				return this.yAxis;
			}
		}

		/// <summary>
		/// Gets the color axis.
		/// </summary>
		public ColorAxis ColorAxis
		{
			[ApiVersion("3.1.0")]
			get
			{
				return this.colorAxis;
			}
		}

		/// <summary>
		/// Gets the lines properties.
		/// </summary>
		public CombinationChartLineProperties Lines
		{
			[ApiVersion("3.1.0")]
			get { return this.lines; }
		}

		/// <summary>
		/// Gets the bars properties.
		/// </summary>
		public CombinationChartBarProperties Bars
		{
			[ApiVersion("3.1.0")]
			get { return this.bars; }
		}

		/// <summary>
		/// Gets or sets the series type.
		/// </summary>
		public CombinationChartSeriesType SeriesType
		{
			// The getter returns only the root value. The setter changes that root and leaves
			// per-category entries in IndexedSeriesType as they are, so those series keep their
			// own type.
			[ApiVersion("3.1.0")]
			get { return IndexedSeriesType.RootValue; }
			[ApiVersion("3.1.0")]
			set
			{
				Robustness.ValidateEnum("SeriesType", typeof(CombinationChartSeriesType), value);
				this.IndexedSeriesType.RootValue = value;
			}
		}

		/// <summary>
		/// Gets the combination chart series type indexed by category.
		/// </summary>
		public IndexedCombinationChartSeriesType IndexedSeriesType
		{
			[ApiVersion("3.1.0")]
			get { return this.indexedSeriesType; }
		}

		/// <summary>
		/// Gets the label font.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		public Font LabelFont
		{
			// Round-trips through LabelFontInternal and LabelFontMetadata, so the value read here
			// is the resolved font, not only a locally set one.
			[ApiVersion("3.1.0")]
			get { return LabelFontInternal.ConvertToSystemDrawing(); }
			[ApiVersion("3.1.0")]
			set { LabelFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Gets the font used when rendering the value labels.
		/// </summary>
		public FontMetadata LabelFontMetadata
		{
			// Resolves the font for the trellis panel content containment model, so an unset local
			// font falls back to the inherited one. The setter rejects null and stores the value
			// through LabelFontInfo.
			[ApiVersion("12.5.0")]
			get { return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				LabelFontInfo = value.ToFontInfo();
			}
		}

		#region Internal Properties

		/// <summary>
		/// Internal font object used by both layer adapters; the getter returns a cached font built
		/// from the resolved metadata.
		/// </summary>
		internal SfFont LabelFontInternal
		{
			get { return LabelFontMetadata.ToFontInfo().ToCachedFont(); }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				LabelFontMetadata = new FontInfo(value).ToMetadata();
			}
		}

		internal override bool CanZoom
		{
			get
			{
				// Zooming is allowed according to the X and Y axes only; the color axis does not
				// take part.
				return ZoomUtilities.CanZoom(xAxis, yAxis);
			}
		}

		#endregion


		/// <summary>
		/// Gets the label visibility.
		/// </summary>
		public LabelVisibility LabelVisibility
		{
			[ApiVersion("3.1.0")]
			get { return this.labelVisibility.Value; }
			[ApiVersion("3.1.0")]
			set
			{
				Robustness.ValidateEnum("LabelVisibility", typeof(LabelVisibility), value);
				this.labelVisibility.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets maximum number of labels in bar charts.
		/// </summary>
		/// <remarks>
		/// Valid range is 0 to 200.
		/// </remarks>
		public int MaxNumberOfLabels
		{
			[ApiVersion("3.1.0")]
			get { return this.maxNumberOfLabels.Value; }
			[ApiVersion("3.1.0")]
			set
			{
				// Values outside 0 to 200 are rejected before the stored value changes.
				Robustness.ValidateArgumentRange("MaxNumberOfLabels", 0, 200, value);
				this.maxNumberOfLabels.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the sort order.
		/// </summary>
		public CategoryKey SortBy
		{
			[ApiVersion("3.1.0")]
			get { return this.sortBy.Value; }
			[ApiVersion("3.1.0")]
			set
			{
				// Null is rejected; use CategoryKey.Empty to switch sorting off.
				Robustness.ValidateArgumentNotNull("SortSeries", value);
				this.sortBy.Value = value;
			}
		}

		/// <summary>
		/// Gets the details.
		/// </summary>
		public CombinationChartDetails Details
		{
			[ApiVersion("3.1.0")]
			get
			{
				return this.details;
			}
		}

		/// <summary>
		/// Gets the legend item that represents the series color created by the visibility of this object.
		/// </summary>
		public LegendCombinationChartSeriesItem SeriesLegendItem
		{
			[ApiVersion("3.1.0")]
			get { return this.seriesLegendItem; }
		}

		/// <summary>
		/// Gets the fitting models.
		/// </summary>
		public FittingModelCollection FittingModels
		{
			[ApiVersion("3.1.0")]
			get { return this.fittingModels; }
		}

		#region Internal Properties (2)

		/// <summary>
		/// Get and sets label font
		/// </summary>
		internal FontInfo? LabelFontInfo
		{
			get { return this.GetNullableProperty((FontPropertyName)PropertyNames.LabelFont); }
			set { this.SetNullableProperty((FontPropertyName)PropertyNames.LabelFont, value); }
		}

		/// <summary>
		/// Enables the base class gap filling; CompensateForMissingTimeSeriesValues below is a
		/// public alias for FillTimeSeriesGaps.
		/// </summary>
		internal override bool SupportsFillTimeSeriesGaps
		{
			get { return true; }
		}

		/// <summary>
		/// Gets or sets whether the chart compensates for missing time series values.
		/// </summary>
		public bool CompensateForMissingTimeSeriesValues
		{
			[ApiVersion("3.3.0")]
			get { return this.FillTimeSeriesGaps; }
			[ApiVersion("3.3.0")]
			set { this.FillTimeSeriesGaps = value; }
		}

		/// <summary>
		/// Reading this value gives the current bar/line row split; the runtime property computes
		/// it on demand after its triggers fire.
		/// </summary>
		private SeriesTypeData SeriesData
		{
			get
			{
				return seriesTypeData.Value;
			}
		}

		#endregion

		#region Access (5)

		/// <summary>
		/// When an older document carried the include-zero item, per-series include-zero overrides
		/// are cleared and the axis-wide value is set to true, so every Y series includes zero
		/// again.
		/// </summary>
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			if (compatibilityItems.Get(this, "HandleIncludeZeroInAutoZoom") != null)
			{
				this.YAxis.IndexedIncludeZeroInAutoZoom.Clear();
				this.YAxis.IncludeZeroInAutoZoom = true;
			}

			// Set on each resolution regardless of document version, so a restored X axis accepts
			// complex expressions like a new one built with yAxisConfig.
			xAxis.Configuration.SupportsComplex = true;
		}

		internal override Trigger CreateTooltipTrigger()
		{
			// Tooltips must be rebuilt when the X axis scale-label renderer settings change, in
			// addition to the base class triggers.
			Trigger rendererTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(XAxis);
			return Trigger.CreateCompositeTrigger(rendererTrigger, base.CreateTooltipTrigger());
		}

		internal override System.Collections.Generic.IEnumerable<ValueRendererSettings> GetTooltipRendererSettings()
		{
			// The X axis renderers that differ from the default come first, followed by the base
			// class settings.
			return XAxis.ScaleLabels.AllNonDefaultValueRenderers().Concat(base.GetTooltipRendererSettings());
		}

		#endregion

		#region Visitor (1)

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		#endregion

		#region Filtering (1)

		internal override bool SupportsFilterRulesCore()
		{
			return true;
		}

		#endregion

		#region Transparency (1)

		[Protected, DoNotUseOutsideAssembly]
		internal override bool SupportsTransparencyCore()
		{
			return true;
		}

		#endregion

		#region SeriesColorSupport (2)

		/// <summary>
		/// An empty key stands for the uncolored series and sets the axis default color. Any other
		/// key is written into the first categorical color rule, and that rule is created when the
		/// coloring has none.
		/// </summary>
		internal void SetSeriesColor(CategoryKey seriesKey, Color color)
		{
			if (seriesKey.IsEmpty)
			{
				this.ColorAxis.DefaultColor = color;
			}
			else
			{
				CategoricalColorRule rule = this.colorAxis.Coloring.GetCategoricalColorRule();
				if (rule == null)
				{
					rule = this.colorAxis.Coloring.AddCategoricalColorRule();
				}

				rule[seriesKey] = color;
			}
		}

		/// <summary>
		/// Mirrors SetSeriesColor. When no categorical rule exists, a non-empty key gets the
		/// palette default color, not the axis default color.
		/// </summary>
		internal Color GetSeriesColor(CategoryKey seriesKey)
		{
			if (seriesKey.IsEmpty)
			{
				return this.ColorAxis.DefaultColor;
			}

			CategoricalColorRule rule = this.colorAxis.Coloring.GetCategoricalColorRule();

			return rule != null ? rule[seriesKey] : Framework.Drawing.ColorPalette.DefaultColor;
		}

		#endregion

		#region Fitting Models


		[DoNotUseOutsideAssembly]
		internal void AddDefaultReferenceLines()
		{
			// Adds an average line on the Y axis; AutoConfigureCore calls this only when the chart
			// has no fitting models yet.
			this.FittingModels.AddDefaultAverageLine(this.yAxis);
		}



		#endregion

		#region Sort Order

		internal override void GetSortOrderTrigger(DocumentNode target, System.Collections.Generic.IList<Trigger> triggers)
		{
			// Sorting of the X axis depends on SortBy, so a SortBy change must trigger a new sort;
			// other targets use the base triggers.
			if (this.xAxis.Equals(target))
			{
				triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.SortBy));
			}
			else
			{
				base.GetSortOrderTrigger(target, triggers);
			}
		}

		internal override void SetSortOrder(DocumentNode target, CategoryMapper rowMapper)
		{
			// Custom ordering applies only to the X axis, with a non-empty SortBy key and a Y
			// column; otherwise the base ordering is used.
			if (target == this.XAxis && !this.SortBy.IsEmpty && this.yAxis.Column != null)
			{
				// The Y axis row mapper is cast directly, so this path requires the Y mapper to be
				// a ContinuousRowMapper.
				var barRowMapper = (ContinuousRowMapper) this.yAxis.RawRowMapper;
				var sortOrder = rowMapper;

				CategoryMapper colorMapper = this.ColorAxis.RawRowMapper as CategoryMapper;
				CategoryKey key = this.SortBy;
				IndexSet seedRows = null;
				CxxDataHierarchy hierarchy = colorMapper != null ? colorMapper.Hierarchy : null;
				// When SortBy names a node in the color hierarchy, only that series' rows seed the
				// sort, so X categories are ordered by that one series. When the key is not found
				// (index -1) or there is no hierarchy, all rows take part.
				int nodeIndex = hierarchy != null ? TreemapHierarchyAxis.GetNodeIndex(hierarchy, key) : -1;
				if (nodeIndex != -1)
				{
					seedRows = hierarchy.GetRowsForNode(nodeIndex);
				}
				else
				{
					seedRows = new IndexSet(barRowMapper.DataColumn.RowValues.Count, true);
				}

				// Reorders the X category mapper using the Y values of the seed rows within the
				// plot view.
				RowMapperSorter.SortRowMapper(sortOrder, barRowMapper, seedRows, (DataView2) this.PlotDataModel.View);
			}
			else
			{
				base.SetSortOrder(target, rowMapper);
			}
		}

		#endregion

		#region Internal Methods (9)

		internal override void InitViewContext(Plot2dViewContext viewContext)
		{
			base.InitViewContext(viewContext);

			// Adds the X and Y scale areas to the view context after the base initialization, with
			// trellis information.
			ScaleAreaBase.InitViewContext(viewContext, this.xAxis, this.yAxis, this.Trellis);
		}

		internal override void ConfigurePlotDataTriggers(System.Collections.Generic.IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);
			// Plot data is rebuilt when any axis data configuration, scale-axis feature map
			// definition, series type, bar stacking or segment order, details, fitting models or Y
			// multiple-scale settings change; each property read in ConfigurePlotData needs a
			// trigger here.
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof (Axis), Axis.PropertyNames.DataConfiguration));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof (ScaleAxis), Axis.PropertyNames.FeatureMapDefinition));
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.SeriesType));
			triggers.Add(Trigger.CreatePropertyTrigger(bars, CombinationChartBarProperties.PropertyNames.StackMode, CombinationChartBarProperties.PropertyNames.ReverseSegmentOrder));
			this.Details.ConfigurePlotDataTriggers(triggers);
			this.FittingModels.ConfigurePlotDataTriggers(triggers);
			this.YAxis.ConfigureMultipleScalesPlotDataTriggers(triggers);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);
			// A new GUID makes each configured view name unique.
			conf.ViewName = "CombinationChart" + Guid.NewGuid();
			conf.ColumnNamesNotUsedMessage =
				Properties.Resources.CombinationChartConfigurationError_ColumnNamesNotUsed;

			// Set when any axis has a valid expression containing a column-names level, for
			// example several Y measures shown as series.
			conf.HACK_YAxisSupportsUnderTheHoodSplit = GetAxes().Any(axis =>
				axis.PlotExpressionParsed.IsValid
				&& axis.PlotExpressionParsed.ContainsColumnNamesLevel());

			this.FittingModels.ConfigurePlotData(conf);

			// The "Feature" map groups rows by trellis axes plus the color axis (see
			// GetFeatureAxes); the Y axis may add its own definition.
			conf.AddFeatureMapDefinition(new FeatureMapDefinition("Feature", this.GetFeatureAxes()));
			FeatureMapDefinition fmd = this.YAxis.FeatureMapDefinition;
			if (fmd != null)
			{
				conf.AddFeatureMapDefinition(fmd);
			}

			conf.GenerateStackingColumns = true;
			// When bars stack, the Color axis is listed as an axis to ignore for stacking, and 100
			// percent stacking adds the normalized modifier.
			if (this.bars.StackMode != StackMode.None)
			{
				conf.AxesToIgnoreForStacking = new[] { "Color" };
			}

			if (this.bars.StackMode == StackMode.Stack100Percent)
			{
				conf.StackingModifier = Elteno.Dxp.Data.Visuals.StackingModifier.Normalized;
			}

			// Exposes the per-series type as a numeric indexed property keyed by the color axis,
			// using 0 for Bar and 1 for Line; GetSeriesTypeRows reads the resulting SeriesType
			// column back by name and compares these numbers.
			IIndexedProperty indexedProperty = IndexedProperty<CombinationChartSeriesType>.AsIIndexedProperty(this.seriesType, SeriesTypeToIndexedPropertyValue);
			conf.AddIndexedProperty("SeriesType", new IDataAxis[] { this.ColorAxis }, indexedProperty);

			var individualScalingAxes = new System.Collections.Generic.List<IDataAxis>();
			// Gathers the axes that Y individual scaling splits by, taking color and trellis into
			// account, and configures the Y axis indexed properties with them.
			this.YAxis.AddIndividualScalingAxes(individualScalingAxes, this.ColorAxis, this.Trellis);

			this.yAxis.ConfigureIndexedProperties(conf, individualScalingAxes);

			// Reuses the bar chart sort configuration through an adapter with no series mapper,
			// because the bar/line row split is not known while the plot data is being configured.
			BarChart.ConfigurePlotDataSorting(new CombinationChartBarChartAdapter(this, null), conf, this.GetAxes());
		}

		internal override System.Collections.Generic.IList<IExpressionColumn> GetExpressionColumns()
		{
			System.Collections.Generic.IList<IExpressionColumn> exprColumns = base.GetExpressionColumns();
			this.Details.AddExpressionColumns(exprColumns);
			return exprColumns;
		}

		internal override System.Collections.Generic.IList<IDataAxis> GetAxes()
		{
			var axes = base.GetAxes();
			// Appends Color, X and Y data configurations after the base axes.
			axes.Add(ColorAxis.DataConfiguration);
			axes.Add(XAxis.DataConfiguration);
			axes.Add(YAxis.DataConfiguration);
			return axes;
		}

		internal override IZoomable[] GetAxesForZoom()
		{
			// Only X and Y take part in zooming.
			return new IZoomable[] { XAxis, YAxis };
		}

		internal override System.Collections.Generic.IDictionary<string, string> GetAxisNameMap()
		{
			// The Color axis is shown to users under the Series display name.
			var map = new System.Collections.Generic.Dictionary<string, string>
			{
				{"Color", Properties.Resources.DisplayName_Series}
			};

			var axisNameMap = new AxisNameMap(map);
			return axisNameMap.Map;
		}

		internal override void ConfigureRuleDefinitionTriggers(System.Collections.Generic.IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);
			// Color rules are defined by the color axis and evaluated per trellis panel.
			colorAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);
			colorAxis.ConfigureRuleDefinitions(configurationBuilder, this.Trellis);
		}

		#endregion

		#region Methods (2)

		internal override void GetDefaultLegendItems(System.Collections.Generic.IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);
			// Adds the series legend item and the fitting models legend item after the base items.
			items.Add(this.seriesLegendItem);
			items.Add(this.fittingModels.LegendItem);
		}

		/// <summary>
		/// Let the subclass know that the plot heuristics will be configured.
		/// </summary>
		/// <param name="heuristics">The set of plot heuristics that will be configured.</param>
		/// <returns><c>true</c> if the property values have been modified; otherwise, <c>false</c>.</returns>
		[Protected]
		internal override bool OnConfigurePlot(PlotHeuristics heuristics)
		{
			// Coloring is offered only while bars are unstacked.
			heuristics.SetProperty("ColoringAvailable", this.bars.StackMode == StackMode.None);
			ValueRendererSettingsAdapter.ConfigureScaleLabelRendererFromHeuristics(heuristics, this.Data, this.XAxis);
			return base.OnConfigurePlot(heuristics);
		}

		internal override bool OnConfigureAxis(IDataAxis axis, PlotHeuristics heuristics)
		{
			// Special case: the Y aggregation heuristic, while the color axis is a single
			// column-names expression, so each Y expression is its own series whose category name
			// can change when its aggregation changes.
			if(Equals(axis, this.YAxis) && heuristics.Name == "AxisAggregationMethod" && this.ColorAxis.PlotExpression.IsSingle && this.ColorAxis.PlotExpression.AxisExpressions[0].IsColumnNamesLevel)
			{
				// An index outside the Y expression list skips the special handling and falls
				// through to the plain base call.
				int exprIndex = (int) heuristics.GetProperty("ExpressionIndex");
				if (exprIndex >= 0 && exprIndex < this.YAxis.PlotExpression.AxisExpressions.Count)
				{
					System.Collections.Generic.IList<string> categories = PlotDataModel.GetUnpivotCategories(this.YAxis.PlotExpression);
					// Captures the color and bar/line type of the series before the base call can
					// rename its category.
					string category = categories[exprIndex];
					var key = new CategoryKey(category);
					Color color = GetSeriesColor(key);
					CombinationChartSeriesType chartType = this.IndexedSeriesType[key];
					bool change = base.OnConfigureAxis(axis, heuristics);
					if (change)
					{
						// Reads the category at the same index again. For index 1, if the second
						// category was renamed, the new key gets the old color and type, so the
						// series keeps its look; unchanged values are not rewritten.
						var categories2 = PlotDataModel.GetUnpivotCategories(this.YAxis.PlotExpression);
						var key2 = new CategoryKey(categories2[exprIndex]);
						if (GetSeriesColor(key2) != color)
						{
							this.SetSeriesColor(key2, color);
						}
						if (this.IndexedSeriesType[key2] != chartType)
						{
							this.IndexedSeriesType[key2] = chartType;
						}
					}
					return change;
				}
			}
			return base.OnConfigureAxis(axis, heuristics);
		}

		#endregion

		#region Overrides (9)

		[DoNotUseOutsideAssembly]
		internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();

			// Without a data table there is nothing to choose from, so only the base configuration
			// runs.
			var view = this.Data.DataTableReference;
			if (view == null)
			{
				return;
			}

			// Columns already used, compared by reference, are passed to the column finders and to
			// AutoConfigureAggregatingAxis.
			var col = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

			//Priority 1: First numeric column.
			DataColumn yAxisColumn = ColumnCategories.FindNumericColumn(view, col, null);

			//Priority 2: First categorical column.
			//Note: If no categorical column is found, the second call will include the (rejected) columns from the first attempt
			if (yAxisColumn == null)
			{
				yAxisColumn = ColumnCategories.FindCategoricalColumn(view, col, false);
				if (yAxisColumn == null)
				{
					// The last fallback passes an empty set, so any categorical column in the view
					// can still be picked for Y.
					yAxisColumn = ColumnCategories.FindCategoricalColumn(view, new HashSet<DataColumn>(), false);
				}
			}

			if (yAxisColumn != null)
			{
				AutoConfigureAggregatingAxis(this.yAxis, yAxisColumn, view, col);
			}



			// X takes a categorical column not in the used set, and that column is then added to
			// the set.
			DataColumn xAxisColumn = ColumnCategories.FindCategoricalColumn(view, col, false);

			if (xAxisColumn != null)
			{
				col.Add(xAxisColumn);

				XAxis.AxisMode = AxisMode.Categorical;
				xAxis.PlotExpression = Elteno.Dxp.Data.Expressions.PlotExpressionParsed.ColumnCategoricalUnqualified(xAxisColumn);
			}

			// Reference lines are added only when the chart has no fitting models, so an existing
			// collection is left alone.
			if (this.FittingModels.Count == 0)
			{
				AddDefaultReferenceLines();
			}

			// Both scales get default formatting and automatic label layout after the axes have
			// their expressions.
			this.SetDefaultFormatting(this.XAxis.Scale, this.YAxis.Scale);
			this.XAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
			this.YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
		}

		internal override void ClearDataReferencesCore()
		{
			// Clears references on the base, each axis and the details, so no part keeps pointing
			// at removed data.
			base.ClearDataReferencesCore();
			this.XAxis.ClearDataReferences();
			this.YAxis.ClearDataReferences();
			this.ColorAxis.ClearDataReferences();
			this.Details.ClearDataReferences();
		}

		internal override Details GetDetails()
		{
			return this.Details;
		}

		internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
		{
			// Each layer lays out into its own copy of the layout info, and the final margin on
			// each side is the larger of the two. For example, a bar left margin of 40 and a line
			// left margin of 55 give 55, so neither layer's content is cut off.
			using (Timing.BeginBlock("CombinationChart.OnLayoutPanel"))
			{
				base.OnLayoutPanel(viewContext, ctx, layoutInfo);

				var barLayoutInfo = new Plot2dPanelLayoutInfo(layoutInfo);
				CreateBarChartLayer().OnLayoutPanel(viewContext, ctx, barLayoutInfo);

				var lineLayoutInfo = new Plot2dPanelLayoutInfo(layoutInfo);
				CreateLineChartLayer().OnLayoutPanel(viewContext, ctx, lineLayoutInfo);

				layoutInfo.Margins.Left = Math.Max(barLayoutInfo.Margins.Left, lineLayoutInfo.Margins.Left);
				layoutInfo.Margins.Top = Math.Max(barLayoutInfo.Margins.Top, lineLayoutInfo.Margins.Top);
				layoutInfo.Margins.Right = Math.Max(barLayoutInfo.Margins.Right, lineLayoutInfo.Margins.Right);
				layoutInfo.Margins.Bottom = Math.Max(barLayoutInfo.Margins.Bottom, lineLayoutInfo.Margins.Bottom);
			}
		}

		internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			using (Timing.BeginBlock("CombinationChart.OnRenderPanel"))
			{
				// Bars are drawn first and lines after them, so lines appear on top of the bars.
				IndexSet lineRows = SeriesData.LineRows;
				IndexSet barRows = SeriesData.BarRows;
				CreateBarChartLayer().OnRenderPanel(viewContext, ctx, panel, barRows);
				CreateLineChartLayer().OnRenderPanel(viewContext, ctx, panel, lineRows);
			}
		}

		internal override void LogRendering()
		{
			CorePerformanceCounters.Visualization.IncreaseCombinationChartRenderCount();
		}

		internal override void OnRenderPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, bool movedLabels)
		{
			// When movedLabels is set, this pass draws no labels.
			if (movedLabels)
			{
				return;
			}

			using (Timing.BeginBlock("CombinationChart.OnRenderPanelLabels"))
			{
				IndexSet lineRows = SeriesData.LineRows;
				IndexSet barRows = SeriesData.BarRows;
				CreateBarChartLayer().OnRenderPanelLabels(viewContext, ctx, panel, barRows);
				CreateLineChartLayer().OnRenderPanelLabels(viewContext, ctx, panel, lineRows);
			}
		}

		internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows)
		{
			// Each layer highlights only the highlighted rows among the rows it owns.
			IndexSet lineRows = SeriesData.LineRows;
			IndexSet barRows = SeriesData.BarRows;
			CreateBarChartLayer().OnRenderPanelHighlight(viewContext, ctx, panel, highlightedPanelRows, highlightedInnerViewRows, barRows);
			CreateLineChartLayer().OnRenderPanelHighlight(viewContext, ctx, panel, highlightedPanelRows, highlightedInnerViewRows, lineRows);
		}

		internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
		{
			IndexSet lineRows = SeriesData.LineRows;
			IndexSet barRows = SeriesData.BarRows;

			// Lines are tested first, matching the draw order; a hit on a line stops the search,
			// so bars under it cannot be picked.
			CreateLineChartLayer().OnPickPanel(viewContext, ctx, panel, pickInfo, lineRows);
			if (pickInfo.HasValue)
			{
				return;
			}

			CreateBarChartLayer().OnPickPanel(viewContext, ctx, panel, pickInfo, barRows);
		}

		internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo)
		{
			IndexSet lineRows = SeriesData.LineRows;
			IndexSet barRows = SeriesData.BarRows;
			// Both layers mark, so one marking gesture can select bars and line points together.
			CreateBarChartLayer().OnMarkPanel(viewContext, ctx, panel, markInfo, barRows);
			CreateLineChartLayer().OnMarkPanel(viewContext, ctx, panel, markInfo, lineRows);
		}

		internal override ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF rectangle)
		{
			// The Y device mapper comes from ZoomUtilities for the panel, and the X mapper is the
			// panel's own.
			DeviceMapper yDeviceMapper = ZoomUtilities.GetYZoomDeviceMapper(this.yAxis, panel);
			return ZoomUtilities.ZoomRectangle(rectangle, panel.XDeviceMapper, this.xAxis, yDeviceMapper, this.yAxis);
		}

		internal override void OnApplyColumnNamesLevel(IDataAxis multipleAxis)
		{
			// The column-names level goes to the Color axis if it is empty. Otherwise, when there
			// is no trellis, the chart switches to panel trellising and uses the panel axis; an
			// existing trellis leaves both unchanged.
			if (this.ColorAxis.PlotExpression.IsEmpty)
			{
				ApplyColumnNamesOnAxis(this.ColorAxis);
				return;
			}

			if (!this.Trellis.IsTrellising)
			{
				this.Trellis.TrellisMode = TrellisMode.Panels;
				ApplyColumnNamesOnAxis(this.Trellis.PanelAxis);
			}
		}

		internal override void HandleMultipleSelectionsCore()
		{
			// Same placement rule as OnApplyColumnNamesLevel: Color first, then a new panel
			// trellis, else nothing.
			if (this.ColorAxis.PlotExpression.IsEmpty)
			{
				ApplySelectionsOnAxis(this.ColorAxis);
				return;
			}

			if (!this.Trellis.IsTrellising)
			{
				this.Trellis.TrellisMode = TrellisMode.Panels;
				ApplySelectionsOnAxis(this.Trellis.PanelAxis);
			}
		}

		internal override void OnZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, Plot2dViewContext viewContext, Plot2dPanel panel, PointF point, double zoomFactor)
		{
			ZoomUtilities.ZoomAroundPoint(zoomResult, panel, point, zoomFactor, this.XAxis, this.YAxis);
		}

		internal override DimensionDescriptionCollection GetDimensions()
		{
			// Describes X, Y and Color plus Labels and Stack flags, so other charts can copy this
			// setup; InitFrom reads the same names.
			var dimensions = new DimensionDescriptionCollection(this.Title);

			var xDimension = new DimensionDescription("X", this.XAxis);
			dimensions.AddDimension(xDimension);

			var yDimension = new DimensionDescription("Y", this.YAxis);
			dimensions.AddDimension(yDimension);

			var colorDimension = new DimensionDescription("Color", this.ColorAxis);
			dimensions.AddDimension(colorDimension);

			dimensions.AddFlag(new FlagDescription("Labels", this.LabelVisibility == LabelVisibility.All));
			dimensions.AddFlag(new FlagDescription("Stack", this.Bars.StackMode != StackMode.None));
			return dimensions;
		}

		internal override bool InitFrom(Visualization sourceVisualization)
		{
			// Copies setup from another visualization. It resets the coloring of the source
			// visualization's coloring host when one exists, and returns false when the source
			// describes no dimensions.
			base.InitFrom(sourceVisualization);

			IColoringHost coloringHost = sourceVisualization.Context.GetService<IColoringHost>();
			if (coloringHost != null)
			{
				coloringHost.ResetColoring();
			}

			DimensionDescriptionCollection dimensions = sourceVisualization.GetDimensions();
			if (dimensions.Count == 0)
			{
				return false;
			}

			var usedDimensions = new List<DimensionDescription>();

			DimensionDescription xDimension = dimensions.GetCategoricalDimension("X", usedDimensions);
			InitAxisFromDimension(this.XAxis, xDimension, false, usedDimensions);

			DimensionDescription colorDimension = dimensions.GetCategoricalDimension("Color", usedDimensions);
			// If no Color dimension was taken and the X dimension is named Color, that dimension
			// also fills the color axis, using a fresh used list so it is not rejected as already
			// used.
			if (!InitAxisFromDimension(this.ColorAxis, colorDimension, false, usedDimensions) && xDimension != null && xDimension.Name == "Color")
			{
				InitAxisFromDimension(this.ColorAxis, xDimension, false, new List<DimensionDescription>());
			}

			// Y takes a continuous dimension, which suits an aggregated value axis.
			DimensionDescription yDimension = dimensions.GetContinuousDimension("Y", usedDimensions);
			InitAxisFromDimension(this.YAxis, yDimension, true, usedDimensions);

			FlagDescription stackFlag = dimensions.GetFlag("Stack");
			if (stackFlag != null)
			{
				// A true Stack flag gives plain stacking, never 100 percent stacking.
				this.Bars.StackMode = stackFlag.Flag ? StackMode.Stack : StackMode.None;
			}

			FlagDescription labelsFlag = dimensions.GetFlag("Labels");
			if (labelsFlag != null)
			{
				this.LabelVisibility = labelsFlag.Flag ? LabelVisibility.All : LabelVisibility.None;
			}

			// Copies multiple-scale settings when the source supports them.
			ScaleAxis.TryCopyMultipleScaleSettings(sourceVisualization, this);
			return true;
		}

		internal override void GeneratePlotMessagesCore(System.Collections.Generic.IList<PlotMessage> messages)
		{
			base.GeneratePlotMessagesCore(messages);

			// With dual scales and stacked bars, all bar series must share one dock. For example,
			// a Near bar followed by a Far bar adds one error and stops; line series are not
			// checked.
			if (this.YAxis.IsDualScalesEnabled && this.Bars.StackMode != StackMode.None)
			{
				if (this.YAxis.FeatureMap != null)
				{
					ScaleDock? barDock = null;
					foreach (Feature feature in this.YAxis.FeatureMap.GetFeatures())
					{
						CategoryKey key = CategoryKey.CreateFromFeature(feature);
						if (this.IndexedSeriesType[key] == CombinationChartSeriesType.Bar)
						{
							ScaleDock dock = this.YAxis.Scale.IndexedDock[key];
							if (barDock.HasValue && barDock.Value != dock)
							{
								messages.Add(PlotMessage.Error(Properties.Resources.CombinationChartConfigurationError_DualScalesAndStackedBars));
								return;
							}

							barDock = dock;
						}
					}
				}
			}
			else if (this.YAxis.IndividualScaling && this.YAxis.IndividualScalingMode == IndividualScalingMode.None && this.Bars.StackMode != StackMode.None)
			{
				messages.Add(PlotMessage.Error(Properties.Resources.BarChartConfigurationError_MultipleScalesAndStackedBars));
			}
		}

		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<CombinationChartPreferences>();
		}

		internal override System.Collections.Generic.IEnumerable<string> EnumerateClassesCore()
		{
			// This chart's own class name comes before the base class names.
			yield return "combination-chart";

			foreach (string className in base.EnumerateClassesCore())
			{
				yield return className;
			}
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// When color grouping changes, the old series keys no longer match the categories, so
			// per-series types and the sort key are reset.
			eventManager.AddEventHandler(default(InternalEventExecutionMode), OnColorAxisExpressionChanged, Trigger.CreatePropertyTrigger(this.ColorAxis, Axis.PropertyNames.GroupingEquivalentChanged));
		}

		private void OnColorAxisExpressionChanged(DocumentNode node, PropertyName changedProperty)
		{
			// Clears the per-series entries and sets SortBy back to Empty, which turns off the
			// custom X ordering.
			this.indexedSeriesType.Clear();
			this.sortBy.Value = CategoryKey.Empty;
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes properties in the order the serialization constructor reads them; the series
			// row split and the indexed wrapper are not written, as both constructors rebuild
			// them.
			base.GetObjectData(info, context);
			this.SerializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.X, this.xAxis);
			this.SerializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Y, this.yAxis);
			this.SerializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Color, this.colorAxis);
			this.SerializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Details, this.details);
			this.SerializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Bars, this.bars);
			this.SerializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.Lines, this.lines);
			this.SerializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.SeriesLegendItem, this.seriesLegendItem);
			this.SerializeReadOnlyProperty(info, context, CombinationChart.PrivatePropertyNames.FittingModels, this.fittingModels);
			this.SerializeProperty(info, context, this.seriesType);
			this.SerializeProperty(info, context, (FontPropertyName)CombinationChart.PropertyNames.LabelFont);
			this.SerializeProperty(info, context, this.labelVisibility);
			this.SerializeProperty(info, context, this.maxNumberOfLabels);
			this.SerializeProperty(info, context, this.sortBy);
		}

		protected override object GetService(Type serviceType)
		{
			// Color axis requests, including IDataAxis, IColoringHost and IRuleHost, go to the
			// color axis; the host interfaces this class implements return the chart itself.
			if (serviceType == typeof (ColorAxis))
			{
				return this.ColorAxis;
			}

			if (serviceType == typeof (IDataAxis))
			{
				return this.ColorAxis;
			}

			if (serviceType == typeof (IndexedCombinationChartSeriesType))
			{
				return this.IndexedSeriesType;
			}

			if (serviceType == typeof(IScaleAxisHost))
			{
				return this;
			}

			if (serviceType == typeof(IFittingModelHost))
			{
				return this;
			}

			if (serviceType == typeof(IColorRuleVisualization))
			{
				return this;
			}

			if (serviceType == typeof (IColoringHost) || serviceType == typeof (IRuleHost))
			{
				return this.ColorAxis;
			}

			return base.GetService(serviceType);
		}

		protected override void GetActiveRangesTrigger(DocumentNode target, System.Collections.Generic.IList<Trigger> triggers)
		{
			base.GetActiveRangesTrigger(target, triggers);
			// Active ranges depend on stack mode, series type and its computed row split, and Y
			// include-zero, since stacking and the bar/line split change the value extents.
			Trigger barModeTrigger = Trigger.CreatePropertyTrigger(this.Bars, CombinationChartBarProperties.PropertyNames.StackMode);
			triggers.Add(barModeTrigger);

			Trigger seriesTypeTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.SeriesType, PrivatePropertyNames.SeriesTypeData);
			triggers.Add(seriesTypeTrigger);

			Trigger includeZeroChanged = Trigger.CreatePropertyTrigger(this.YAxis, ScaleAxisBase.PropertyNames.IncludeZeroInAutoZoom);
			triggers.Add(includeZeroChanged);

			//Need to add the fitting models (default line)
			this.FittingModels.GetActiveRangesTriggers(target, triggers);
		}

		protected override void GetActiveRanges(Axis target, System.Collections.Generic.IList<Range> rangePerFeature, bool usingFeatures, System.Collections.Generic.IList<bool> forcePositives)
		{
			// Fitting model values widen the ranges after the base ranges are added.
			base.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);

			//Add fitting model values (default line)
			this.FittingModels.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
		}

		protected override string GenerateAutoTitleCore()
		{
			// Checked in order: a single row count on Y against a single binned X gives the
			// histogram title, a single row count against any single X gives the distribution
			// title, both axes set give the X-and-Y title, and anything else gives the default
			// title.
			if (this.YAxis.PlotExpression.IsSingle && this.YAxis.PlotExpression.AxisExpressions[0].IsRowCount && this.XAxis.PlotExpression.IsSingle &&
				this.XAxis.PlotExpression.AxisExpressions[0].IsBinning)
			{
				return Properties.Resources.CombinationChartAutoTitleHistogram;
			}

			if (this.YAxis.PlotExpression.IsSingle && this.YAxis.PlotExpression.AxisExpressions[0].IsRowCount && this.XAxis.PlotExpression.IsSingle)
			{
				return Properties.Resources.CombinationChartAutoTitleDistribution;
			}

			if (!this.YAxis.PlotExpression.IsEmpty && !this.XAxis.PlotExpression.IsEmpty)
			{
				return Properties.Resources.CombinationChartAutoTitleXandY;
			}

			return Properties.Resources.CombinationChartDefaultTitle;
		}

		#endregion

		private static int SeriesTypeToIndexedPropertyValue(CombinationChartSeriesType type)
		{
			// Maps Bar to 0 and Line to 1; any other value throws. GetSeriesTypeRows compares the
			// view's SeriesType column with these same numbers.
			switch (type)
			{
				case CombinationChartSeriesType.Bar: return 0;
				case CombinationChartSeriesType.Line: return 1;
				default: throw new ArgumentOutOfRangeException("type");
			}
		}

		#region Initialization

		private void InitRuntimeProperties(out RuntimeProperty<SeriesTypeData> seriesTypeData)
		{
			// Shared by both constructors. It creates the row split runtime property and relays
			// FillTimeSeriesGaps changes under the public CompensateForMissingTimeSeriesValues
			// name.
			this.CreateRuntimeProperty(CombinationChart.PrivatePropertyNames.SeriesTypeData, out seriesTypeData, SeriesTypeDataTrigger, SeriesTypeDataCompute);
			this.CreateEventRelay(PropertyNames.CompensateForMissingTimeSeriesValues, FillTimeSeriesGapsTrigger, default(EventRelayMode));
		}

		#endregion

		#region Runtime properties

		private Trigger SeriesTypeDataTrigger(DocumentNode node)
		{
			// The row split is recomputed when the color axis row mapper or the SeriesType
			// property changes.
			Trigger conversionTrigger = Trigger.CreatePropertyTrigger(this.ColorAxis, Axis.PropertyNames.RowMapper);
			Trigger seriesTypeTrigger = Trigger.CreatePropertyTrigger(this, CombinationChart.PropertyNames.SeriesType);
			return Trigger.CreateCompositeTrigger(conversionTrigger, seriesTypeTrigger);
		}

		private SeriesTypeData SeriesTypeDataCompute(DocumentNode node)
		{
			// Empty view: bars, lines and the bar mapper all use one empty index set.
			if (this.PlotDataModel.HasEmptyView)
			{
				var emptyRows = new IndexSet();
				return new SeriesTypeData(new CategoricalRowMapper(null, null, null, PlotExpressionNestingMode.Cross, InternalCategoryMode.ShowAll, emptyRows), emptyRows, emptyRows);
			}

			// Without usable color categories, every row has the root type. For example, 5 rows
			// with root Line give no bar rows and all 5 line rows.
			var colorRowMapper = this.colorAxis.RowMapper as CategoricalRowMapper;
			if (colorRowMapper == null || colorRowMapper.IsEmpty)
			{
				var unityRows = new IndexSet(((DataView2)this.PlotDataModel.View).GetRowCount(), SeriesType == CombinationChartSeriesType.Bar);
				return new SeriesTypeData(new CategoricalRowMapper(null, null, null, PlotExpressionNestingMode.Cross, InternalCategoryMode.ShowAll, unityRows), unityRows, IndexSet.Not(unityRows));
			}

			using (Timing.BeginBlock("CombinationChart.SeriesSubsetsCompute"))
			{
				// Bar rows come from the view's SeriesType column, the bar mapper keeps the color
				// hierarchy but is limited to those rows, and line rows are every other row.
				IndexSet barSeriesRows = GetSeriesTypeRows(CombinationChartSeriesType.Bar);
				var barSeriesRowMapper = new CategoricalRowMapper(colorRowMapper.Hierarchy, colorRowMapper.CategoryIndices, colorRowMapper.LeafIndices, PlotExpressionNestingMode.Cross, InternalCategoryMode.ShowAll, barSeriesRows);
				IndexSet lineSeriesRows = IndexSet.Not(barSeriesRows);
				return new SeriesTypeData(barSeriesRowMapper, barSeriesRows, lineSeriesRows);
			}
		}

		#endregion

		#region Layer Creation

		private BarChartLayer CreateBarChartLayer()
		{
			// A new layer is built on each call, reading the current SeriesData bar mapper.
			return new BarChartLayer(new CombinationChartBarChartAdapter(this, SeriesData.BarSeriesRowMapper));
		}

		private LineChart.LineChartLayer CreateLineChartLayer()
		{
			// The line adapter carries no row mapper; callers pass the line rows with each layer
			// call.
			return new LineChart.LineChartLayer(new CombinationChartLineChartAdapter(this));
		}
		#endregion

		#region Utility methods

		private IndexSet GetSeriesTypeRows(CombinationChartSeriesType seriesType)
		{
			// With a color column, the view's SeriesType column is scanned row by row. Values 0,
			// 1, 0 asked for Bar (0) set rows 0 and 2.
			if (this.colorAxis.Column != null)
			{
				int rawValue = SeriesTypeToIndexedPropertyValue(seriesType);

				var builder = new Elteno.Dxp.Data.Cursors.DataRowCursorBuilder((DataView2)this.PlotDataModel.View);
				IDataColumn typeColumn = ((DataView2) this.PlotDataModel.View).GetColumn("SeriesType");
				var typeCursor = builder.Create<int>(typeColumn);

				var result = new IndexSet(((DataView2)this.PlotDataModel.View).GetRowCount(), false);
				// i counts cursor steps and is used as the row index, so the cursor must visit all
				// view rows in view order.
				int i = 0;
				using (var dataRowCursor = builder.Build())
				{
					while (dataRowCursor.MoveNext())
					{
						if (rawValue == typeCursor.CurrentValue)
						{
							result[i] = true;
						}
						i++;
					}
				}
				return result;
			}
			// Without a color column, all rows match when the requested type equals the root
			// SeriesType and none match otherwise.
			return new IndexSet(((DataView2)this.PlotDataModel.View).GetRowCount(), seriesType == this.SeriesType);
		}

		private System.Collections.Generic.IList<string> GetFeatureAxes()
		{
			var axes = new System.Collections.Generic.List<string>();
			// Row/column trellising contributes its column, row and page axes; any other mode
			// contributes the panel axis. Color is always last, so each line or fitted model
			// follows one series per panel.
			if (this.Trellis.TrellisMode == TrellisMode.RowsColumns)
			{
				axes.Add(this.Trellis.ColumnAxis.Name);
				axes.Add(this.Trellis.RowAxis.Name);
				axes.Add(this.Trellis.PageAxis.Name);
			}
			else
			{
				axes.Add(this.Trellis.PanelAxis.Name);
			}
			axes.Add(this.ColorAxis.Name);
			return axes;
		}

		#endregion

		internal override System.Collections.Generic.IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			foreach (IConfigurableProperty prop in base.GetConfigurableProperties())
			{
				yield return prop;
			}

			// Adds gridline, zoom, transparency, bar width, line break and step line
			// configurations after the base ones.
			yield return XyPlotGridlinesConfiguration<CombinationChart>.Create(this);
			yield return XyPlotZoomConfiguration<CombinationChart>.Create(this);
			yield return VisualizationTransparencyConfiguration.Create(this);
			yield return CombinationChartBarWidthConfiguration.Create(this);
			yield return CombinationChartBreakLinesConfiguration.Create(this);
			yield return CombinationChartLineStepByStepConfiguration.Create(this);
		}

		#region IScaleAxisHost Members

		bool IScaleAxisHost.IsTransposed
		{
			get
			{
				// Categories run along the horizontal X axis and values along Y, so the chart is
				// not transposed.
				return false;
			}
		}

		/// <summary>
		/// Decides whether automatic Y ranges align their origin, and which series are left out of
		/// that. Axes other than Y return false.
		/// </summary>
		bool IScaleAxisHost.GetAlignOriginOfAutomaticRanges(ScaleAxisBase scaleAxisBase, out IndexSet featuresToExclude)
		{
			featuresToExclude = null;

			if (!scaleAxisBase.Name.EqualsOrdinal("Y")) //We only do this for Y, and only of the Y axis is aggregating (have features)
			{
				return false;
			}

			// Without a feature map the Y axis is not aggregating, so no alignment applies.
			FeatureMap featureMap = this.YAxis.FeatureMap;
			if (featureMap == null)
			{
				return false;
			}

			int featureCount = featureMap.FeatureCount;

			// Single scale: returns true, leaving out line series that do not include zero. For
			// features A (bar) and B (line with include-zero off), featuresToExclude becomes {1};
			// it stays null when nothing is excluded.
			if (scaleAxisBase.IndividualScalingMode == IndividualScalingMode.None)
			{
				//We're only concerned with line data, line data that should not include zero will be removed from scaling

				for (int index = 0; index < featureCount; index++)
				{
					CategoryKey key = CategoryKey.Create((object[])featureMap.GetKey(index));

					if (this.IndexedSeriesType[key] == CombinationChartSeriesType.Line &&
						!this.YAxis.IndexedIncludeZeroInAutoZoom[key])
					{
						if (featuresToExclude == null)
						{
							featuresToExclude = new IndexSet(featureCount, false);
						}

						featuresToExclude.AddIndex(index);
					}
				}

				return true;
			}

			// Dual scale: each side must have a bar series or include zero on its own dock. Bars
			// only on Near, with Far include-zero off, gives false.
			if (scaleAxisBase.IndividualScalingMode == IndividualScalingMode.Dual)
			{
				//In dual scaling, only the bar series are supposed to be accounted for
				//We check if there are any bar series, where they are docked and if the axis intends to include zero in the scaling.
				var scaleAxis = (ScaleAxis)scaleAxisBase;
				bool anyNearBarSeries = false;
				bool anyFarBarSeries = false;
				for (int index = 0; index < featureCount; index++)
				{
					var key = CategoryKey.Create((object[])featureMap.GetKey(index));

					CombinationChartSeriesType seriesType = this.IndexedSeriesType[key];

					if (seriesType == CombinationChartSeriesType.Bar)
					{
						ScaleDock dock = scaleAxis.Scale.IndexedDock[key];

						if (dock == ScaleDock.Near)
						{
							anyNearBarSeries = true;
						}
						else
						{
							anyFarBarSeries = true;
						}
					}

				}

				bool includedZero = (anyNearBarSeries || scaleAxis.IndexedIncludeZeroInAutoZoom[new object[] { ScaleDock.Near }]) && (anyFarBarSeries || scaleAxis.IndexedIncludeZeroInAutoZoom[new object[] { ScaleDock.Far }]);

				return includedZero;

			}

			// Any other individual scaling mode aligns with no exclusions.
			return true;
		}

		#endregion

		#region IColorRuleVisualization Members

		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
		{
			// Rules are evaluated per trellis panel, not per column, never color text, and may use
			// several color scales; the only coloring is the color axis coloring.
			get { return false; }
		}

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
		{
			get { return true; }
		}

		bool IColorRuleVisualization.SupportsSetColorOnText
		{
			get { return false; }
		}

		bool IColorRuleVisualization.SupportsMultipleColorScales
		{
			get
			{
				return true;
			}
		}

		System.Collections.Generic.IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			yield return this.colorAxis.Coloring;
		}

		#endregion

		#region IFittingModelHost Members

		bool IFittingModelHost.IsTransposed
		{
			// The fitting model host is not transposed, draws one line per feature from
			// GetFeatureAxes, and has no shape axis.
			get { return false; }
		}

		System.Collections.Generic.IEnumerable<string> IFittingModelHost.LineFeatures
		{
			get { return this.GetFeatureAxes(); }
		}

		ShapeAxis IFittingModelHost.ShapeAxis
		{
			get { return null; }
		}
		#endregion

		/// <summary>
		/// For Internal Use Only
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class CombinationChartLineChartAdapter : ILineChart
		{
			#region Member Variables (1)
			/// <summary>
			/// Forwards line settings to the line layer, which gets its rows per call. The line-by
			/// axis is null, so lines split only by series, and value and line labels are turned
			/// off.
			/// </summary>
			private readonly CombinationChart chart;
			#endregion

			public CombinationChartLineChartAdapter(CombinationChart chart)
			{
				this.chart = chart;
			}

			#region Properties (16)
			public bool BreakOnEmpty
			{
				get { return this.chart.Lines.BreakOnEmpty; }
			}

			public ColorAxis ColorAxis
			{
				get { return this.chart.ColorAxis; }
			}

			public Details Details
			{
				get { return this.chart.Details; }
			}

			public SfFont LabelFont
			{
				get { return this.chart.LabelFontInternal; }
			}

			public LabelVisibility LabelVisibility
			{
				get { return this.chart.LabelVisibility; }
			}

			public IDataAxis LineByAxis
			{
				get { return null; }
			}

			public int LineWidth
			{
				// The line width is cast to int, so any fractional part is dropped.
				get { return (int) this.chart.Lines.Width; }
			}

			public ColorInfo MarkedColor
			{
				get { return this.chart.MarkedColor; }
			}

			public ColorEffect MarkedEffect
			{
				get { return this.chart.MarkedColorEffect; }
			}

			public float MarkerSize
			{
				get { return this.chart.Lines.MarkerSize; }
			}

			public int MaxNumberOfLabels
			{
				get { return this.chart.MaxNumberOfLabels; }
			}

			public PlotDataModel PlotDataModel
			{
				get { return this.chart.PlotDataModel; }
			}

			public bool ShowIndividualScaling
			{
				get { return false; }
			}

			public bool ShowLineLabels
			{
				get { return false; }
			}

			public bool ShowMarkerLabels
			{
				get { return this.chart.Lines.ShowMarkerLabels; }
			}

			public bool ShowMarkers
			{
				get { return this.chart.Lines.ShowMarkers; }
			}

			public bool SteppedLines
			{
				get { return this.chart.Lines.SteppedLines; }
			}

			public ScaleAxis XAxis
			{
				get { return this.chart.XAxis; }
			}

			public ScaleAxis YAxis
			{
				get { return this.chart.YAxis; }
			}

			Elteno.Dxp.Data.Visuals.PlotDataConfiguration ILineChart.DataConfiguration
			{
				get { return this.chart.DataConfiguration; }
			}

			public ColorEffect GetUnmarkedEffect(Styles.Box box)
			{
				return this.chart.GetUnmarkedColorEffect(box);
			}
			#endregion

		}

		/// <summary>
		/// For Internal Use Only
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class CombinationChartBarChartAdapter : IBarChart
		{
			#region Member Variables (2)
			/// <summary>
			/// Forwards bar settings to the bar layer. The series mapper is limited to bar rows
			/// when built by CreateBarChartLayer, and is null for sort configuration.
			/// </summary>
			private readonly CombinationChart chart;
			private readonly CategoricalRowMapper seriesRowMapper;
			#endregion

			public CombinationChartBarChartAdapter(CombinationChart chart, CategoricalRowMapper seriesRowMapper)
			{
				this.chart = chart;
				this.seriesRowMapper = seriesRowMapper;
			}

			#region Properties
			public float BarWidth
			{
				get { return this.chart.Bars.Width; }
			}

			public ColorAxis ColorAxis
			{
				get { return this.chart.ColorAxis; }
			}

			public Details Details
			{
				get { return this.chart.Details; }
			}

			public bool HundredPercentBars
			{
				// Fixed answers: vertical, unstacked adapter flags, one label per bar rather than
				// per segment, and no segment sorting; the real stacking comes from StackMode.
				get { return false; }
			}

			public bool IsHorizontal
			{
				get { return false; }
			}

			public bool IsPotentiallyStacked
			{
				get { return false; }
			}

			public bool OneSegmentPerBar
			{
				get { return false; }
			}

			public bool LabelCompleteBar
			{
				get { return this.chart.Bars.LabelCompleteBar; }
			}

			public SfFont LabelFont
			{
				get { return this.chart.LabelFontInternal; }
			}

			public LabelOrientation LabelOrientation
			{
				get { return this.chart.Bars.LabelOrientation; }
				// Orientation can only be changed through Bars, so setting it here throws.
				set { throw new NotSupportedException(); }
			}

			public int LabelPercentageDecimalDigits
			{
				// Percentage labels use two decimal digits.
				get { return 2; }
			}

			public bool LabelSegments
			{
				get { return false; }
			}

			public LabelVisibility LabelVisibility
			{
				get { return this.chart.LabelVisibility; }
			}

			public ColorEffect MarkedEffect
			{
				get { return this.chart.MarkedColorEffect; }
			}

			public int MaxNumberOfLabels
			{
				get { return this.chart.MaxNumberOfLabels; }
			}

			public PlotDataModel PlotDataModel
			{
				get { return this.chart.PlotDataModel; }
			}

			public LabelInformationType SegmentLabelInformationType
			{
				get { return LabelInformationType.Value; }
			}

			public bool SortSegmentsBySize
			{
				get { return false; }
			}

			public bool ReverseSegmentOrder
			{
				get { return this.chart.Bars.ReverseSegmentOrder; }
			}

			public ICategoricalRowMapper SeriesMapper
			{
				get { return this.seriesRowMapper; }
			}

			public bool SortedBars
			{
				// Bars count as sorted whenever a SortBy key is set.
				get { return !this.chart.SortBy.IsEmpty; }
			}

			public StackMode StackMode
			{
				get { return this.chart.Bars.StackMode; }
			}

			public Trellis Trellis
			{
				get { return this.chart.Trellis; }
			}

			public ScaleAxis XAxis
			{
				get { return this.chart.XAxis; }
			}

			public ScaleAxis YAxis
			{
				get { return this.chart.YAxis; }
			}

			public ColorEffect GetMarkedOutlineEffect(Styles.Box box)
			{
				return this.chart.GetMarkedOutlineColorEffect(box);
			}

			public ColorEffect GetUnmarkedEffect(Styles.Box box)
			{
				return this.chart.GetUnmarkedColorEffect(box);
			}
			#endregion

		}

		/// <summary>
		/// Immutable snapshot of the bar/line row split. Both row sets must be non-null; the bar
		/// mapper is not checked.
		/// </summary>
		[Immutable]
		private class SeriesTypeData
		{
			private readonly IndexSet barRows;
			private readonly CategoricalRowMapper barSeriesRowMapper;
			private readonly IndexSet lineRows;

			public SeriesTypeData(CategoricalRowMapper barSeriesRowMapper, IndexSet barRows, IndexSet lineRows)
			{
				Robustness.ValidateArgumentNotNull("barRows", barRows);
				Robustness.ValidateArgumentNotNull("lineRows", lineRows);
				this.barSeriesRowMapper = barSeriesRowMapper;
				this.barRows = barRows;
				this.lineRows = lineRows;
			}

			public IndexSet BarRows
			{
				get { return this.barRows; }
			}

			public CategoricalRowMapper BarSeriesRowMapper
			{
				get { return this.barSeriesRowMapper; }
			}

			public IndexSet LineRows
			{
				get { return this.lineRows; }
			}
		}
	}
}
