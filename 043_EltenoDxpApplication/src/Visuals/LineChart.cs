/*
 * Implements a line chart as a document node, plus a short-lived layer that lays out, draws,
 * hit-tests and marks its lines. LineChart holds undoable settings and its X, Y, color and line-by
 * axes, and feeds the plot data pipeline with triggers, feature maps, axes and active ranges. For
 * each layout, render, pick, mark or activate call it creates a new LineChartLayer, which reads
 * the settings back through ILineChart. The layer's EnumerateLines walks the panel rows and yields
 * one reused Line per feature index; drawing, picking, marking and labeling all consume that
 * stream. Line-label rows go into the view's layout handle and drawn labels into a per-panel
 * cache, so label rendering and label picking depend on earlier passes.
 */
using System;
using Shape = Elteno.Dxp.Application.Visuals.Components.Shape;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Aggregation;
using Elteno.Dxp.Application.Visuals.Configuration.BreakLines;
using Elteno.Dxp.Application.Visuals.Configuration.Gridlines;
using Elteno.Dxp.Application.Visuals.Configuration.LineStepByStep;
using Elteno.Dxp.Application.Visuals.Configuration.Transparency;
using Elteno.Dxp.Application.Visuals.Configuration.LineWidth;
using Elteno.Dxp.Application.Visuals.Configuration.ZoomSliders;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals {
	
	/// <summary>
	/// A line chart visualization renders lines, and is useful when representing a continuous stream of data. 
	/// </summary>
	[ApiVersion("2.0")]
	[ToolContext]
	[Serializable]
	[PersistenceVersion(17, 0)]
	public sealed class LineChart : TrellisVisualization, IFittingModelHost, ILineChart, IColorRuleVisualization, IColorAxis, IXyPlot, IXyAxes {
		/// <summary>
		/// Inclusive bounds checked by the LineWidth setter, so a value of 0 or 11 is rejected and
		/// 1 to 10 is accepted. MaxLineWidth is also returned by MinNumberOfBinsWhenTimeBinning.
		/// </summary>
		internal const int MinLineWidth = 1;
		internal const int MaxLineWidth = 10;

		/// <summary>
		/// Settings stored as undoable document properties. The parameterless constructor creates
		/// them with their defaults, and the deserializing constructor restores them under the same
		/// PropertyNames, so a name change affects which stored value is read back.
		/// </summary>
		private readonly UndoableProperty<int> lineWidth;
		private readonly UndoableProperty<bool> showMarkers;
		private readonly UndoableProperty<bool> breakOnEmpty;
		private readonly UndoableProperty<float> markerSize;
		private readonly UndoableProperty<bool> showIndividualScaling;
		private readonly UndoableProperty<bool> steppedLines;
		private readonly UndoableProperty<int> maxNumberOfLabels;
		private readonly UndoableProperty<bool> showLineLabels;
		private readonly UndoableProperty<bool> showMarkerLabels;
		private readonly UndoableProperty<LabelVisibility> labelVisibility;

		/// <summary>
		/// Child nodes created once as read-only properties and never replaced. The layer reaches
		/// them through ILineChart, and GetFeatureAxes uses lineByAxis and colorAxis, after the
		/// trellis axes, to decide which rows form one line.
		/// </summary>
		private readonly ScaleAxis xAxis;
		private readonly ScaleAxis yAxis;
		private readonly ColorAxis colorAxis;
		private readonly GroupByAxis lineByAxis;
		private LineChartDetails details;
		private readonly ReferenceLines referenceLines;
		private readonly FittingModelCollection fittingModels;
		/// <summary>
		/// Legend entry for the Y-axis error bars. The constructor builds it from yAxis.ErrorBars
		/// and stores it back on the error bars as their LegendItemReference, so both sides refer
		/// to the same object.
		/// </summary>
		private readonly LegendErrorBarsItem errorBarsLegendItem;

		/// <summary>
		/// Identifies the properties of a LineChart.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : TrellisVisualization.PropertyNames {
			/// <summary>
			/// The width of the line in the line chart.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName LineWidth = CreatePropertyName("LineWidth");
			/// <summary>
			/// The flag indicating whether to display markers or not.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName ShowMarkers = CreatePropertyName("ShowMarkers");
			/// <summary>
			/// The flag indicating whether to break the line on empty values.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName BreakOnEmpty = CreatePropertyName("BreakOnEmpty");
			/// <summary>
			/// The flag indicating whether to scale each Y-axis value individually.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName ShowIndividualScaling = CreatePropertyName("ShowIndividualScaling");
			/// <summary>
			/// The size of the markers.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName MarkerSize = CreatePropertyName("MarkerSize");
			/// <summary>
			/// The maximum number of labels to display.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName MaxNumberOfLabels = CreatePropertyName("MaxNumberOfLabels");
			/// <summary>
			/// When set to true line labels will be shown.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName ShowLineLabels = CreatePropertyName("ShowLineLabels");
			/// <summary>
			/// When set to true marker labels will be shown.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName ShowMarkerLabels = CreatePropertyName("ShowMarkerLabels");
			/// <summary>
			///  This property controls which labels will be shown.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName LabelVisibility = CreatePropertyName("LabelVisibility");
			/// <summary>
			/// A font property controlling the fonts of line and marker labels.
			/// </summary>
			[ApiVersion("2.0")] public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.OtherLabels);
			/// <summary>
			/// Whether to use step-by-step lines or not.
			/// </summary>
			[ApiVersion("4.0.0")] public static readonly PropertyName SteppedLines = CreatePropertyName("SteppedLines");
			/// <summary>
			/// The flag which specifies whether to use missing time series compensation for aggregated lines or not.
			/// </summary>
			[ApiVersion("3.3.0")] public static readonly PropertyName CompensateForMissingTimeSeriesValues = CreatePropertyName("CompensateForMissingTimeSeriesValues");

			/// <summary>
			/// Initializes a new instance of the <see cref="LineChart.PropertyNames"/> class. 
			/// </summary>
			protected PropertyNames() {
			}
		}
		/// <summary>
		/// Names of the child nodes that are not exposed through the public PropertyNames. The
		/// deserializing constructor looks each child up by these names, and GetObjectData writes
		/// the axes and details under literal keys with the same text.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() {
			}

			public static readonly PropertyName X = CreatePropertyName("X");
			public static readonly PropertyName Y = CreatePropertyName("Y");
			public static readonly PropertyName Color = CreatePropertyName("Color");
			public static readonly PropertyName Line = CreatePropertyName("Line");
			public static readonly PropertyName Details = CreatePropertyName("Details");
			public static readonly PropertyName ReferenceLines = CreatePropertyName("ReferenceLines");
			public static readonly PropertyName FittingModels = CreatePropertyName("FittingModels");
			public static readonly PropertyName ErrorBarsLegendItem = CreatePropertyName("ErrorBarsLegendItem");
		}


		/// <summary>
		/// Creates a chart with these defaults: line width 3, no markers, no break on empty values,
		/// marker size 8, at most 100 labels and LabelVisibility.All. The X axis is a categorical
		/// splitting axis at the bottom. The Y axis sits on the left, accepts numeric and time-span
		/// values on several scales, and carries error bars in a fixed color.
		/// </summary>
		private LineChart() {
			CreateProperty(PropertyNames.LineWidth, out this.lineWidth, 3);
			CreateProperty(PropertyNames.ShowMarkers, out this.showMarkers, false);
			CreateProperty(PropertyNames.BreakOnEmpty, out this.breakOnEmpty, false);
			CreateProperty(PropertyNames.MarkerSize, out this.markerSize, 8f);
			CreateProperty(PropertyNames.ShowIndividualScaling, out this.showIndividualScaling, false);
			CreateProperty(PropertyNames.MaxNumberOfLabels, out this.maxNumberOfLabels, 100);
			CreateProperty(PropertyNames.ShowLineLabels, out this.showLineLabels, false);
			CreateProperty(PropertyNames.ShowMarkerLabels, out this.showMarkerLabels, false);
			CreateProperty(PropertyNames.LabelVisibility, out this.labelVisibility, Visuals.LabelVisibility.All);

			CreateReadOnlyProperty(PrivatePropertyNames.X, new ScaleAxis("X", AxisConfiguration.SplittingAxis(AxisMode.Categorical, true), Components.Alignment.Bottom), out this.xAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Y, new ScaleAxis("Y", AxisConfiguration.NumericAndTimeSpanMultipleAxis(true, true, true, true), Components.Alignment.Left, ErrorBarConfiguration.CreateWithFixedColor), out this.yAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Color, new ColorAxis("Color"), out this.colorAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Line, new GroupByAxis("Line"), out this.lineByAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Details, new LineChartDetails(), out this.details);
			CreateReadOnlyProperty(PrivatePropertyNames.ReferenceLines, new ReferenceLines(), out this.referenceLines);
			CreateReadOnlyProperty(PrivatePropertyNames.FittingModels, new FittingModelCollection(), out this.fittingModels);

			// The legend item is built from yAxis.ErrorBars, so this must follow the creation of
			// the Y axis. The next line links the error bars back to the same item.
			CreateReadOnlyProperty(PrivatePropertyNames.ErrorBarsLegendItem, new LegendErrorBarsItem(true, null, yAxis.ErrorBars), out this.errorBarsLegendItem);
			this.yAxis.ErrorBars.LegendItemReference = this.errorBarsLegendItem;

			// SteppedLines is created after the child nodes. The deserializing constructor reads
			// it only for persisted versions 9.0 and later.
			CreateProperty(PropertyNames.SteppedLines, out this.steppedLines, false);
			
			// Init sets the line-by legend title and relays CompensateForMissingTimeSeriesValues
			// changes to the time-series gap trigger. Both constructors call it, because this
			// setup is not part of the serialized state.
			Init();

			// Set default properties in details
			GetDetails().Items.AddNamedItem(new AxisDetailItem(this.xAxis));
			// Each axis gets a named detail item. CreateMarkerDetails later fetches the line-by
			// and color items by axis name to describe a whole line when no single marker was hit.
			GetDetails().Items.AddNamedItem(new AxisDetailItem(this.yAxis));
			GetDetails().Items.AddNamedItem(new AxisDetailItem(this.lineByAxis));
			GetDetails().Items.AddNamedItem(new AxisDetailItem(this.colorAxis));

			// Legend setup runs last, after every axis and the error bar legend item exist,
			// because GetDefaultLegendItems adds those items.
			InitLegendItems();
		}

		/// <summary>
		/// Sets up the shared X/Y scale area for this view. It then reports a notification-level
		/// plot issue when individual scaling and visible error bars are both on, since
		/// ErrorBarsContext and EnumerateLines drop error bars while individual scaling is on.
		/// </summary>
		internal override void InitViewContext(Plot2dViewContext viewContext) {
			base.InitViewContext(viewContext);
			ScaleAreaBase.InitViewContext(viewContext, this.xAxis, 
				this.yAxis, Trellis);
			if ( ShowIndividualScaling && this.yAxis.ErrorBars.IsVisible ) {
				viewContext.PlotIssues.Report(Properties.Resources.ErrorBarsConfigurationErrorTitleLineChart
					,Properties.Resources.ErrorBarsConfigurationErrorIndividualLine, SeverityRank.Notification);
			}
		}
		
		/// <summary>
		/// Holds the setup that both constructors need but serialization does not restore. The
		/// relay turns changes of the CompensateForMissingTimeSeriesValues property into the
		/// visualization's gap-filling trigger, in every affected view.
		/// </summary>
		void Init() {
			this.lineByAxis.LegendItem.SetTitle(Properties.Resources.DisplayName_Line);
			CreateEventRelay(PropertyNames.CompensateForMissingTimeSeriesValues, Visualization.FillTimeSeriesGapsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		/// <inheritdoc />
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);

			eventManager.AddEventHandler(
				// Turn off the line chart's own individual scaling when the Y-axis uses individual scaling.
				InternalEventExecutionMode.ExecuteInCurrentView,
				(a, b) => {
					// The ShowIndividualScaling setter turns yAxis.IndividualScaling off when it
					// is enabled. This handler covers the opposite direction, so after either mode
					// is switched on the other one ends up off.
					if ( this.yAxis.IndividualScaling ) {
						this.ShowIndividualScaling = false;
					}
				},
				new[] { Trigger.CreatePropertyTrigger( this.yAxis, ScaleAxis.PropertyNames.IndividualScaling ) } );
		}

		/// <summary>
		/// Collects the changes that force the plot data to be rebuilt: any axis data
		/// configuration, any scale-axis feature map definition, and inclusion of the color column.
		/// The details, fitting models, Y error bars and Y multiple-scale settings add their own
		/// triggers.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers) {
			base.ConfigurePlotDataTriggers(triggers);
			triggers.Add( Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration) );
			triggers.Add( Trigger.CreateSubTreeTrigger(this, typeof(ScaleAxis), Axis.PropertyNames.FeatureMapDefinition) );
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Coloring), Coloring.PropertyNames.IncludeColorColumnInPlotView));
			Details.ConfigurePlotDataTriggers(triggers);
			FittingModels.ConfigurePlotDataTriggers(triggers);
			YAxis.ErrorBars.ConfigurePlotDataTriggers(triggers);
			YAxis.ConfigureMultipleScalesPlotDataTriggers(triggers);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf) {
			base.ConfigurePlotData(conf);
			// A new GUID suffix is generated on every call, so each configuration pass gets a
			// distinct view name.
			conf.ViewName = "LineChart" + Guid.NewGuid().ToString();
			conf.ColumnNamesNotUsedMessage = Properties.Resources.LineChartConfigurationError_ColumnNamesNotUsed;
			FittingModels.ConfigurePlotData(conf);
			// The Feature map is defined over the axis names from GetFeatureAxes: the trellis axes
			// first, then line-by, then color. The layer reads line identity from a view column
			// named Feature_Feature.
			conf.AddFeatureMapDefinition(new FeatureMapDefinition("Feature", GetFeatureAxisNames()));
			FeatureMapDefinition yFeatureMap = YAxis.FeatureMapDefinition;
			if (yFeatureMap != null) {
				conf.AddFeatureMapDefinition(yFeatureMap);
			}
			List<IDataAxis> multiAxes = new List<IDataAxis>();
			// With ShowIndividualScaling on, the color and line-by axes are passed as the indexed
			// axes for Y, so each color or line-by value can be scaled on its own. Otherwise the Y
			// axis chooses its own individual-scaling axes from the color axis and the trellis.
			if ( ShowIndividualScaling ) {
				multiAxes.Add(ColorAxis);
				multiAxes.Add(LineByAxis);
			} else {
				YAxis.AddIndividualScalingAxes(multiAxes, ColorAxis, Trellis);
			}
			YAxis.ConfigureIndexedProperties(conf, multiAxes);
		}

		/// <summary>
		/// No category column is generated for the line-by axis. Every other axis follows the base
		/// rule.
		/// </summary>
		internal override bool GenerateCategoryColumn(IDataAxis axis) {
			if ( axis == this.LineByAxis ) {
				return false;
			}
			return base.GenerateCategoryColumn(axis);
		}

		internal override IList<IExpressionColumn> GetExpressionColumns() {
			IList<IExpressionColumn> res = base.GetExpressionColumns();
			Details.AddExpressionColumns(res);
			return res;
		}

		/// <summary>
		/// Adds the data configurations of the line-by, color, X and Y axes to the base list,
		/// followed by whatever axes the Y error bars need.
		/// </summary>
		internal override IList<IDataAxis> GetAxes() {
			IList<IDataAxis> res = base.GetAxes();
			res.Add(this.LineByAxis.DataConfiguration);
			res.Add(this.ColorAxis.DataConfiguration);
			res.Add(this.XAxis.DataConfiguration);
			res.Add(this.YAxis.DataConfiguration);
			YAxis.ErrorBars.AddAxes(res);
			return res;
		}

		/// <summary>
		/// Only X and Y take part in zooming. The color and line-by axes are not zoomable.
		/// </summary>
		internal override IZoomable[] GetAxesForZoom() {
			return new IZoomable[] { XAxis, YAxis };
		}
		
		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers) {
			base.ConfigureRuleDefinitionTriggers(triggers);
			colorAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		/// <summary>
		/// Color rule definitions come from the color axis and are configured with the trellis, so
		/// rules can be evaluated per trellis panel.
		/// </summary>
		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder) {
			base.ConfigureRuleDefinitions(configurationBuilder);
			colorAxis.ConfigureRuleDefinitions(configurationBuilder, Trellis);
		}

		/// <summary>
		/// The legend shows the line-by axis, the color axis, the fitting models and the error
		/// bars, in that order, after the base items.
		/// </summary>
		internal override void GetDefaultLegendItems(IList<LegendItem> items) {
			base.GetDefaultLegendItems(items);
			items.Add(this.lineByAxis.LegendItem);
			items.Add(this.colorAxis.LegendItem);
			items.Add(this.fittingModels.LegendItem);
			items.Add(this.errorBarsLegendItem);
		}

		/// <summary>
		/// Gets or sets the width of the line.
		/// </summary>
		[ApiVersion("2.0")] 
		public int LineWidth {
			get { return this.lineWidth.Value; }
			set {
				// The range check runs before the stored value changes, so an out-of-range value
				// leaves the current width in place. For example, 11 throws and the width stays 3.
				Robustness.ValidateArgumentRange("value", MinLineWidth, MaxLineWidth, value);
				this.lineWidth.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether markers should be visible or not.
		/// </summary>
		[ApiVersion("2.0")]        
		public bool ShowMarkers { 
			get { return this.showMarkers.Value; }
			set { this.showMarkers.Value = value; }
		}
		

		/// <summary>
		///Gets or sets a value indicating whether lines should break on emty values.
		/// </summary>
		[ApiVersion("2.0")]
		public bool BreakOnEmpty {
			get { return this.breakOnEmpty.Value; }
			set { this.breakOnEmpty.Value = value; }
		}
		

		/// <summary>
		/// Gets or sets a value indicating whether the Y-axis values are individually scaled
		/// between 0 and 1. Note that the normalization is done up front individually for 
		/// each column. Only one aggregation scheme can be used at a time.
		/// </summary>
		/// <seealso cref="ScaleAxis.IndividualScaling"/>
		[ApiVersion("2.0")] 
		public bool ShowIndividualScaling { 
			get { return this.showIndividualScaling.Value; }
			set {
				// Assigning the current value returns at once, so no transaction runs and the Y
				// ranges and scale model are left alone.
				if (ShowIndividualScaling == value)
					return;
				// only one aggregation option is allowed, so finish the
				// aggregation when changing the normalization mode.
				Transactions.ExecuteTransaction(() => {
					// Inside one transaction: store the flag, switch Y-axis individual scaling off
					// when enabling, reset the Y ranges, then set the scale model to Percent when
					// on or Automatic when off. The model follows the stored flag, not the
					// argument.
					this.showIndividualScaling.Value = value;
					if ( value ) {
						this.yAxis.IndividualScaling = false;
					}
					this.yAxis.ResetRanges();
					if ( this.showIndividualScaling.Value ) {
						this.yAxis.Scale.Model = ScaleModel.Percent;
					} else {
						this.yAxis.Scale.Model = ScaleModel.Automatic;
					}
				});
			}
		}

		/// <summary>
		/// Gets or sets the size of the markers.
		/// </summary>
		[ApiVersion("2.0")] 
		public float MarkerSize {
			get { return this.markerSize.Value; }
			set {
				// Marker size must lie between 1 and 100. Besides marker drawing it sets the
				// error-bar end-cap length, the panel margins, the label offset and the marker hit
				// boxes.
				Robustness.ValidateArgumentRange("value", 1, 100 ,value);
				this.markerSize.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of labels that should be displayed.
		/// </summary>
		[ApiVersion("2.0")]
		public int MaxNumberOfLabels {
			get { return this.maxNumberOfLabels.Value; }
			set {
				// Only negative values are rejected. Zero produces no labels at all, because every
				// label loop in the layer compares the count with this limit before adding a
				// label.
				Robustness.ValidateArgumentNotNegative("value", value);
				this.maxNumberOfLabels.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the labels for the lines should be visible from the plot.
		/// </summary>
		[ApiVersion("2.0")] 
		public bool ShowLineLabels {
			get { return this.showLineLabels.Value; }
			set { this.showLineLabels.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the values of the selected axis expression should be used as labels for the markers.
		/// </summary>
		[ApiVersion("2.0")]
		public bool ShowMarkerLabels {
			get { return this.showMarkerLabels.Value; }
			set { this.showMarkerLabels.Value = value; }
		}

		/// <summary>
		/// Gets or sets the label visibility of the line labels or the marker labels.
		/// </summary>
		[ApiVersion("2.0")]
		public LabelVisibility LabelVisibility {
			get { return this.labelVisibility.Value; }
			set {
				// Rejects values that are not defined members of LabelVisibility before storing.
				Robustness.ValidateEnum("value", typeof(LabelVisibility), value);
				this.labelVisibility.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the font of the line or marker label.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		[ApiVersion("2.0")] 
		public System.Drawing.Font LabelFont {
			// Converts through LabelFontInternal in both directions, so this property reads and
			// writes the same stored font as LabelFontMetadata.
			get { return this.LabelFontInternal.ConvertToSystemDrawing(); }
			set { this.LabelFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Gets or sets the font of the line or marker label.
		/// </summary>
		[ApiVersion("12.5.0")]
		public FontMetadata LabelFontMetadata {
			// Reads the font info for LabelFont in the trellis panel content containment and
			// converts it to metadata. The setter checks for null and stores the converted
			// FontInfo in LabelFontInfo.
			get => ((DocumentNode)this).GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata();
			set {
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				this.LabelFontInfo = value.ToFontInfo();
			}
		}
			
		SfFont ILineChart.LabelFont {
			get => this.LabelFontInternal;
		}

		internal SfFont LabelFontInternal {
			// The getter rebuilds a cached font from LabelFontMetadata. The setter wraps the font
			// in a new FontInfo, so every font path ends in LabelFontInfo.
			get => this.LabelFontMetadata.ToFontInfo().ToCachedFont();
			set {
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				this.LabelFontInfo = new FontInfo(value);
			}
		}

		internal FontInfo? LabelFontInfo {
			// The nullable font value stored under the LabelFont property name. The getter yields
			// null when the stored value is not a FontInfo.
			get => this.GetNullableProperty((FontPropertyName) PropertyNames.LabelFont) as FontInfo?;
			set => this.SetNullableProperty((FontPropertyName) PropertyNames.LabelFont, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the lines should use be stepped.
		/// </summary>
		[ApiVersion("4.0.0")] 
		public bool SteppedLines {
			get => this.steppedLines.Value;
			set => this.steppedLines.Value = value;
		}

		Data.Visuals.PlotDataConfiguration ILineChart.DataConfiguration => this.DataConfiguration;

		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager) {
			// Line charts take their defaults from the LineChartPreferences entry of the
			// preference manager.
			return preferenceManager.GetPreference<LineChartPreferences>();
		}
		
		/// <summary>
		/// Gets the x-axis.
		/// </summary>
		[ApiVersion("2.0")] 
		public ScaleAxis XAxis {
			get { return this.xAxis; }
		}

		/// <summary>
		/// Gets the y-axis.
		/// </summary>
		[ApiVersion("2.0")] 
		public ScaleAxis YAxis {
			get { return this.yAxis; }
		}

		/// <summary>
		/// Gets the color axis.
		/// </summary>
		[ApiVersion("2.0")] 
		public ColorAxis ColorAxis {
			get { return this.colorAxis; }
		}

		/// <summary>
		/// Gets the axis that specifices how line points should be grouped.
		/// </summary>
		[ApiVersion("2.0")] 
		public GroupByAxis LineByAxis {
			get { return this.lineByAxis; }
		}
		
		/// <summary>
		/// Gets the <see cref="Components.Details" /> instance defining how values should be pick up and displayed in details visualizations.
		/// </summary>
		[ApiVersion("2.0")] 
		public LineChartDetails Details {
			get { return this.details; }
		}

		/// <summary>
		/// Gets the collection of reference lines.
		/// </summary>
		[Obsolete("Use FittingModels instead."), EditorBrowsable(EditorBrowsableState.Never)]
		[ApiVersion("2.0")] 
		public ReferenceLines ReferenceLines {
			get { return this.referenceLines; }
		}

		/// <summary>
		/// Gets the collection of fitting models. 
		/// </summary>
		[ApiVersion("2.1.0")] 
		public FittingModelCollection FittingModels {
			get { return this.fittingModels; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether missing time series values should be compensated for.
		/// </summary>
		[ApiVersion("3.3.0")] 
		public bool CompensateForMissingTimeSeriesValues {
			// Forwards to the inherited FillTimeSeriesGaps. Init relays changes under this
			// property name to the gap-filling trigger, so both names describe one setting.
			get { return FillTimeSeriesGaps; }
			set { FillTimeSeriesGaps = value; }
		}

		[DoNotUseOutsideAssembly]
		internal LegendErrorBarsItem LegendErrorBarsItem {
			get { return this.errorBarsLegendItem; }
		}

		internal override bool SupportsFillTimeSeriesGaps => true;

		/// <summary>
		/// Reuses the MaxLineWidth constant, so the value is 10. AutoConfigureXandYAxes passes it
		/// on when it builds a time-like X expression.
		/// </summary>
		internal override int MinNumberOfBinsWhenTimeBinning => MaxLineWidth;

		internal override IEnumerable<string> EnumerateClassesCore() {
			// The chart's own class name comes before the inherited ones.
			yield return "line-chart";
			foreach (string cssClass in base.EnumerateClassesCore())
				yield return cssClass;
		}

		[DoNotUseOutsideAssembly]
		internal override void AutoConfigureCore() {
			base.AutoConfigureCore();
			DataTable table = this.Data.DataTableReference;
			HashSet<DataColumn> avoidColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			AutoConfigureXandYAxes(this, avoidColumns, this.XAxis, this.YAxis);
			// The default average line is added only when there are no fitting models, so running
			// auto-configuration again does not add a second one.
			if ( this.FittingModels.Count == 0 ) {
				AddDefaultReferenceLines();
			}

			SetDefaultFormatting(this.XAxis.Scale, this.YAxis.Scale);

			// Scale label layout is reset to automatic on both axes after default formatting is
			// applied.
			this.XAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
			this.YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
		}

		/// <summary>
		/// Chooses columns for X and Y from the plot's data table. avoidColumns collects every
		/// column already chosen or unsuitable, so no column is used twice. Other visualizations
		/// may call this too, and they can disallow non-time X columns with acceptsNonTimeOnX.
		/// </summary>
		internal static void AutoConfigureXandYAxes(Visualization plot, HashSet<DataColumn> avoidColumns,
		                                            Axis xAxis, Axis yAxis, bool acceptsNonTimeOnX = true) {
			DataTable table = plot.Data.DataTableReference;

			
			// Columns whose data type is not simple go into the avoid set, so none of the searches
			// below can choose them.
			foreach ( DataColumn column in table.Columns.FindAll(column => !column.Properties.DataType.IsSimple) )  {
				avoidColumns.Add(column);
			}

			// The first numeric column found becomes the aggregated Y column, and the result is
			// passed on unchanged even when the search finds none.
			DataColumn columnForY = ColumnCategories.FindNumericColumn(table, avoidColumns);
			AutoConfigureAggregatingAxis(yAxis, columnForY, table, avoidColumns);

			// X prefers a time column, binned with the plot's minimum bin count. For a line chart
			// that count is 10.
			DataColumn column2 = ColumnCategories.FindTimeColumn(table, avoidColumns);
			if ( column2 != null ) {
				avoidColumns.Add(column2);
				xAxis.PlotExpression = Elteno.Dxp.Application.PlotHeuristics.Recommendation.GenerateTimeLikeExpression(column2,
				                                                                 plot.MinNumberOfBinsWhenTimeBinning);
			} else if ( acceptsNonTimeOnX ) {
				// Without a time column, and only when acceptsNonTimeOnX is true, X falls back to
				// a categorical column and then to a continuous numeric one. If neither is found,
				// the X axis keeps its current expression.
				column2 = ColumnCategories.FindCategoricalColumn(table, avoidColumns, false);
				if ( column2 != null ) {
					avoidColumns.Add(column2);
					xAxis.AxisMode = AxisMode.Categorical;
					xAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(column2);
					PlotHeuristics.ChangeAxisExpressions(xAxis, xAxis.PlotExpression);
				} else {
					column2 = ColumnCategories.FindNumericColumn(table, avoidColumns);
					if ( column2 != null ) {
						avoidColumns.Add(column2);
						xAxis.AxisMode = AxisMode.Continuous;
						xAxis.PlotExpression = PlotExpressionParsed.ColumnContinuousUnqualified(column2.Name);
					}
				}
			}
		}
		

		/// <summary>
		/// Clears the cached data references of the base and of every axis and the details.
		/// </summary>
		internal override void ClearDataReferencesCore() {
			base.ClearDataReferencesCore();
			this.XAxis.ClearDataReferences();
			this.YAxis.ClearDataReferences();
			this.ColorAxis.ClearDataReferences();
			this.LineByAxis.ClearDataReferences();
			this.Details.ClearDataReferences();
		}

		/// <inheritdoc />
		[Protected]
		internal override bool OnConfigurePlot(PlotHeuristics heuristics) {
			// Tells the plot heuristics that a line is available, then lets the X axis pick its
			// scale label renderer before the base configuration runs.
			heuristics.SetProperty("LineAvailable", true);
			ValueRendererSettingsAdapter.ConfigureScaleLabelRendererFromHeuristics(heuristics, Data, XAxis);
			return base.OnConfigurePlot(heuristics);
		}

		/// <inheritdoc />
		protected override object GetService(Type serviceType) {
			// Routes service requests. Color-axis, coloring-host and rule-host requests go to the
			// color axis, fitting-model-host and color-rule requests to the chart itself, and any
			// other type to the base class.
			if (serviceType == typeof (ColorAxis)) {
				return ColorAxis;
			} else if (serviceType == typeof (IFittingModelHost)) {
				return this;
			} else if (serviceType == typeof (IColorRuleVisualization)) {
				return this;
			} else if ( serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost)) {
				return ColorAxis;
			} else {
				return base.GetService(serviceType);
			}
		}

		internal override Trigger CreateTooltipTrigger() {
			// Tooltips are refreshed when the X-axis scale label renderer settings change, as well
			// as on the base triggers.
			Trigger rendererTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(XAxis);
			return Trigger.CreateCompositeTrigger(new Trigger[] { rendererTrigger, base.CreateTooltipTrigger() });
		}

		internal override IEnumerable<ValueRendererSettings> GetTooltipRendererSettings() {
			// The tooltip renderers of the X-axis scale labels come first, followed by the base
			// renderers.
			return Enumerable.Concat<ValueRendererSettings>(XAxis.ScaleLabels.AllNonDefaultValueRenderers(), base.GetTooltipRendererSettings());
		}

		internal override void Accept(IVisualizationVisitor visitor) {
			visitor.Visit(this);
		}

		internal override Details GetDetails() {
			return this.details;
		}

		internal override void OnApplyColumnNamesLevel(IDataAxis multipleAxis) {
			// Column names go on the color axis when it has no expression. Otherwise, when the
			// chart is not trellised, it switches to panel trellising and puts the names on the
			// panel axis. If it is already trellised and color is in use, nothing changes.
			if (this.ColorAxis.PlotExpression.IsEmpty) {
				ApplyColumnNamesOnAxis(this.ColorAxis);
				return;
			}
			if (!this.Trellis.IsTrellising) {
				this.Trellis.TrellisMode = TrellisMode.Panels;
				ApplyColumnNamesOnAxis(this.Trellis.PanelAxis);
			}
		}

		internal override void HandleMultipleSelectionsCore() {
			// Uses the same placement rule as OnApplyColumnNamesLevel, but applies multiple
			// selections instead of column names.
			if (this.ColorAxis.PlotExpression.IsEmpty) {
				ApplySelectionsOnAxis(this.ColorAxis);
				return;
			}
			if (!this.Trellis.IsTrellising) {
				this.Trellis.TrellisMode = TrellisMode.Panels;
				ApplySelectionsOnAxis(this.Trellis.PanelAxis);
			}
		}

		/// <inheritdoc />
		protected override void GetActiveRangesTrigger(DocumentNode target, IList<Trigger> triggers) {
			base.GetActiveRangesTrigger(target, triggers);
			// Y-axis ranges also depend on ShowIndividualScaling and on the error bar settings.
			// Fitting-model range triggers are added for every target.
			if (ReferenceEquals(target, this.YAxis)) {
				triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.ShowIndividualScaling));
				this.yAxis.ErrorBars.GetActiveRangesTriggers(target, triggers);
			}
			this.FittingModels.GetActiveRangesTriggers(target, triggers);
		}

		internal override bool IsNormalizedAxis(Axis target) {
			// Only the Y axis is reported as normalized, and only while ShowIndividualScaling is
			// on.
			return this.YAxis.Equals(target) && ShowIndividualScaling;
		}

		/// <inheritdoc />
		protected override void GetActiveRanges(Axis target, IList<Range> rangePerFeature, bool usingFeatures, IList<bool> forcePositives) {
			// With individual scaling, each Y feature range is unioned with 0 to 1, because the
			// points are drawn as fractions of their own line's range. For example, a range of 0.2
			// to 0.8 becomes 0 to 1.
			if (this.showIndividualScaling.Value && ReferenceEquals(target, this.YAxis)) {
				for (int i = 0; i < rangePerFeature.Count; i++) {
					rangePerFeature[i] = Range.SafeUnion(new Range(0, 1), rangePerFeature[i]);
				}
			} else {
				// Without individual scaling the base ranges apply, and for Y they are widened by
				// the error bar values.
				base.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
				if (ReferenceEquals(target, this.YAxis)) {
					this.yAxis.ErrorBars.GetActiveRanges(rangePerFeature, forcePositives);
				}
			}
			// Fitting models extend the ranges of every axis in both scaling modes.
			this.FittingModels.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
		}

		internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo) {
			// Each panel operation creates a new LineChartLayer over this chart. The layer keeps
			// nothing except the chart reference, so every call reads the current settings.
			new LineChartLayer(this).OnLayoutPanel(viewContext, ctx, layoutInfo);
		}

		internal override void LogRendering() {
			CorePerformanceCounters.Visualization.IncreaseLineChartRenderCount();
		}

		internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
			new LineChartLayer(this).OnRenderPanel(viewContext, ctx, panel, null);
		}

		internal override void OnRenderPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, bool movedLabels) {
			// When movedLabels is set, this pass draws no labels.
			if (movedLabels) {
				return;
			}
			new LineChartLayer(this).OnRenderPanelLabels(viewContext, ctx, panel, null);
		}

		internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows) {
			new LineChartLayer(this).OnRenderPanelHighlight(viewContext, ctx, panel, highlightedPanelRows, highlightedInnerViewRows, null);
		}

		internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo) {
			new LineChartLayer(this).OnPickPanel(viewContext, ctx, panel, pickInfo, null);
		}

		internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo) {
			new LineChartLayer(this).OnMarkPanel(viewContext, ctx, panel, markInfo, null);
		}

		internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point) {
			new LineChartLayer(this).OnActivatePanel(viewContext, ctx, panel, point, null);
		}

		internal override void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo) {
			new LineChartLayer(this).OnPickNextPanel(viewContext, ctx, panel, pickInfo, null);
		}

		internal override bool CanZoom => ZoomUtilities.CanZoom(this.xAxis, this.yAxis);

		internal override bool HasAlternativeMarking => true;

		/// <summary>
		/// Hardware rendering is preferred once the estimated complexity is above 100.
		/// </summary>
		internal override bool PreferHardwareRendering => EstimateComplexity() > 100;

		internal override ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF rectangle) {
			// X uses the panel's own device mapper, while Y uses a zoom mapper obtained for this
			// axis and panel before the rectangle is turned into a zoom state.
			DeviceMapper yMapper = ZoomUtilities.GetYZoomDeviceMapper(this.yAxis, panel);
			return ZoomUtilities.ZoomRectangle(rectangle, panel.XDeviceMapper, this.xAxis, yMapper, this.yAxis);
		}

		internal override void OnZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, Plot2dViewContext viewContext, Plot2dPanel panel, PointF point, double zoomFactor) {
			ZoomUtilities.ZoomAroundPoint(zoomResult, panel, point, zoomFactor, XAxis, YAxis);
		}

		internal override DimensionDescriptionCollection GetDimensions() {
			// Describes the chart as X, Y, Color and Group dimensions plus a Labels flag. InitFrom
			// reads this from a source chart when converting between visualizations. Labels is
			// true only when visibility is All and marker labels are shown.
			DimensionDescriptionCollection dimensions = new DimensionDescriptionCollection(Title);
			dimensions.AddDimension(new DimensionDescription("X", XAxis));
			dimensions.AddDimension(new DimensionDescription("Y", YAxis));
			dimensions.AddDimension(new DimensionDescription("Color", ColorAxis));
			dimensions.AddDimension(new DimensionDescription("Group", LineByAxis));
			bool showLabels = this.LabelVisibility == LabelVisibility.All && ShowMarkerLabels;
			dimensions.AddFlag(new FlagDescription("Labels", showLabels));
			return dimensions;
		}

		internal override bool InitFrom(Visualization sourceVisualization) {
			base.InitFrom(sourceVisualization);
			DimensionDescriptionCollection dimensions = sourceVisualization.GetDimensions();
			// base.InitFrom has already run when false is returned for a source that describes no
			// dimensions.
			if (dimensions.Count == 0) {
				return false;
			}

			List<DimensionDescription> usedDimensions = new List<DimensionDescription>();
			// A continuous dimension that is actually named Measures puts all measures on Y and
			// the column names on X. Otherwise X takes a categorical X dimension and Y a
			// continuous Y dimension. usedDimensions is passed to every lookup and init call.
			DimensionDescription measures = dimensions.GetContinuousDimension("Measures", usedDimensions);
			if (measures != null && measures.Name == "Measures") {
				InitAxisFromDimension(YAxis, measures, true, usedDimensions);
				XAxis.PlotExpression = PlotExpressionParsed.ColumnNamesCategorical;
			} else {
				DimensionDescription xDimension = dimensions.GetCategoricalDimension("X", usedDimensions);
				InitAxisFromDimension(XAxis, xDimension, false, usedDimensions);
				DimensionDescription yDimension = dimensions.GetContinuousDimension("Y", usedDimensions);
				InitAxisFromDimension(YAxis, yDimension, true, usedDimensions);
			}

			DimensionDescription colorDimension = dimensions.GetDimension("Color", usedDimensions);
			InitAxisFromDimension(ColorAxis, colorDimension, false, usedDimensions);

			DimensionDescription groupDimension = dimensions.GetCategoricalDimension("Group", usedDimensions);
			// A Group dimension that is a row number is not copied to the line-by axis.
			if (groupDimension != null && !groupDimension.IsRowNumber) {
				InitAxisFromDimension(LineByAxis, groupDimension, false, usedDimensions);
			}

			FlagDescription labelsFlag = dimensions.GetFlag("Labels");
			if (labelsFlag != null) {
				// The Labels flag maps to LabelVisibility All or None and drives ShowMarkerLabels
				// the same way. Line labels are not touched.
				this.LabelVisibility = labelsFlag.Flag ? LabelVisibility.All : LabelVisibility.None;
				ShowMarkerLabels = labelsFlag.Flag;
			}

			// Finally tries to copy multiple-scale settings from the source.
			ScaleAxis.TryCopyMultipleScaleSettings(sourceVisualization, this);
			return true;
		}

		internal override bool SupportsFilterRulesCore() {
			return true;
		}

		[DoNotUseOutsideAssembly]
		internal override bool SupportsTransparencyCore() {
			return true;
		}

		[DoNotUseOutsideAssembly]
		internal void AddDefaultReferenceLines() {
			// Adds the default average line for the Y axis to the fitting models.
			this.FittingModels.AddDefaultAverageLine(this.yAxis);
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Writes the settings and children. The deserializing constructor reads them under the
			// same names, and SteppedLines comes last.
			base.GetObjectData(info, context);
			
			SerializeProperty(info, context, this.lineWidth);
			SerializeProperty(info, context, this.showMarkers);
			SerializeProperty(info, context, this.breakOnEmpty);
			SerializeProperty(info, context, this.showIndividualScaling);
			SerializeProperty(info, context, this.markerSize);
			SerializeProperty(info, context, this.maxNumberOfLabels);
			SerializeProperty(info, context, this.showLineLabels);
			SerializeProperty(info, context, this.showMarkerLabels);
			SerializeProperty(info, context, this.labelVisibility);
			SerializeProperty(info, context, (FontPropertyName) PropertyNames.LabelFont);
			// These literal keys have the same text as the PrivatePropertyNames used when reading,
			// so the two must change together.
			info.AddValue("X", this.xAxis, typeof(ScaleAxis));
			info.AddValue("Y", this.yAxis, typeof(ScaleAxis));
			info.AddValue("Color", this.colorAxis, typeof(ColorAxis));
			info.AddValue("Line", this.lineByAxis, typeof(GroupByAxis));
			info.AddValue("Details", this.details, typeof(LineChartDetails));
			info.AddValue("ReferenceLines", this.referenceLines);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.FittingModels, this.fittingModels);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ErrorBarsLegendItem, this.errorBarsLegendItem);
			SerializeProperty(info, context, this.steppedLines);
		}

		/// <summary>
		/// Restores the fields by property name. SteppedLines depends on the persisted version, and
		/// Init runs last to rebuild the setup that was not serialized.
		/// </summary>
		private LineChart(SerializationInfo info, StreamingContext context) : base(info, context) {
			DeserializeProperty(info, context, PropertyNames.LineWidth, out this.lineWidth);
			DeserializeProperty(info, context, PropertyNames.ShowMarkers, out this.showMarkers);
			DeserializeProperty(info, context, PropertyNames.BreakOnEmpty, out this.breakOnEmpty);
			DeserializeProperty(info, context, PropertyNames.ShowIndividualScaling, out this.showIndividualScaling);
			DeserializeProperty(info, context, PropertyNames.MarkerSize, out this.markerSize);
			DeserializeProperty(info, context, PropertyNames.MaxNumberOfLabels, out this.maxNumberOfLabels);
			DeserializeProperty(info, context, PropertyNames.ShowLineLabels, out this.showLineLabels);
			DeserializeProperty(info, context, PropertyNames.ShowMarkerLabels, out this.showMarkerLabels);
			DeserializeProperty(info, context, PropertyNames.LabelVisibility, out this.labelVisibility);
			DeserializeProperty(info, context, (FontPropertyName) PropertyNames.LabelFont);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.X, out this.xAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, out this.yAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, out this.colorAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Line, out this.lineByAxis);
			// The persisted version is read here so the SteppedLines branch below knows whether
			// the stream contains that value.
			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(LineChart));
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out this.details);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ReferenceLines, out this.referenceLines);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FittingModels, out this.fittingModels);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ErrorBarsLegendItem, out this.errorBarsLegendItem);
			// Documents persisted before version 9.0 do not have the property, so it is created
			// with its default, false. An older document therefore loads with straight lines.
			if (persistedVersion.IsLessThan(9, 0)) {
				CreateProperty(PropertyNames.SteppedLines, out this.steppedLines, false);
			} else {
				DeserializeProperty(info, context, PropertyNames.SteppedLines, out this.steppedLines);
			}
			Init();
		}

		/// <inheritdoc />
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems,
													CompatibilityCallbackCollection compatibilityCallbacks) {
			base.ResolveCompatibility(compatibilityItems,
				compatibilityCallbacks);
			// Documents loaded from storage are upgraded so that Y supports multiple scalings and
			// time spans and X supports complex values, matching what the constructor configures.
			this.yAxis.Configuration.SupportsMultipleScalings = true;
			this.yAxis.Configuration.SupportsTimeSpan = true;
			this.xAxis.Configuration.SupportsComplex = true;
		}

		PlotDataModel ILineChart.PlotDataModel => this.PlotDataModel;

		ColorEffect ILineChart.MarkedEffect => this.MarkedColorEffect;

		/// <summary>
		/// Marked and unmarked color effects come from the visualization. The unmarked effect
		/// depends on the container box passed in.
		/// </summary>
		ColorEffect ILineChart.GetUnmarkedEffect(Box box) => this.GetUnmarkedColorEffect(box);

		IDataAxis ILineChart.LineByAxis => this.lineByAxis;

		ColorAxis ILineChart.ColorAxis => this.colorAxis;

		Details ILineChart.Details => this.Details;
		
		bool ILineChart.SteppedLines => this.SteppedLines;

		// IFittingModelHost
		ShapeAxis IFittingModelHost.ShapeAxis => null;

		/// <summary>
		/// Fitting models group their lines by the same feature axes as the chart: the trellis
		/// axes, then line-by, then color.
		/// </summary>
		IEnumerable<string> IFittingModelHost.LineFeatures {
			get { return GetFeatureAxisNames(); }
		}

		/// <summary>
		/// The chart is never transposed, and it provides no shape axis to fitting models.
		/// </summary>
		bool IFittingModelHost.IsTransposed { get { return false; } }


		// IColorRuleVisualization 
		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn { get { return false; } }
		
		/// <summary>
		/// Color rules are evaluated per trellis panel, not per column. They cannot color text, but
		/// they may use several color scales.
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis { get { return true; } }

		bool IColorRuleVisualization.SupportsSetColorOnText { get { return false; } }

		bool IColorRuleVisualization.SupportsMultipleColorScales { get { return true; } }

		/// <summary>
		/// The color axis coloring is the only coloring of this chart.
		/// </summary>
		IEnumerable<Coloring> IColorRuleVisualization.GetColoring() {
			yield return colorAxis.Coloring;
		}

		
		/// <summary>
		/// The base properties come first, followed by gridlines, zoom, transparency, line-by,
		/// break lines, stepped lines and line width.
		/// </summary>
		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties() {
			foreach (IConfigurableProperty basicProperty in base.GetConfigurableProperties()) {
				yield return basicProperty;
			}
			yield return XyPlotGridlinesConfiguration<LineChart>.Create(this);
			yield return XyPlotZoomConfiguration<LineChart>.Create(this);
			yield return VisualizationTransparencyConfiguration.Create(this);
			yield return LineChartLineByConfiguration.Create(this);
			yield return LineChartBreakLinesConfiguration.Create(this);
			yield return LineChartLineStepByStepConfiguration.Create(this);
			yield return new LineWidthConfiguration(this);
		}

		/// <summary>
		/// Returns the axes whose values separate lines. In rows/columns trellis mode these are the
		/// column, row and page axes, otherwise the panel axis; then line-by and color follow. The
		/// order sets the order of names in the Feature map.
		/// </summary>
		internal IEnumerable<Axis> GetFeatureAxes() {
			if (this.Trellis.TrellisMode == TrellisMode.RowsColumns) {
				yield return this.Trellis.ColumnAxis;
				yield return this.Trellis.RowAxis;
				yield return this.Trellis.PageAxis;
			} else {
				yield return this.Trellis.PanelAxis;
			}

			yield return this.LineByAxis;
			yield return this.ColorAxis;
		}

		private IEnumerable<string> GetFeatureAxisNames() {
			foreach (Axis axis in GetFeatureAxes()) {
				yield return axis.Name;
			}
		}

		/// <inheritdoc />
		protected override string GenerateAutoTitleCore() {
			// Chooses one of three resource titles from the shapes of the Y and X expressions.
			var yExp = YAxis.PlotExpression;
			var xExp = XAxis.PlotExpression;

			// A single row-count Y over a single binned X gets the histogram title, for example a
			// count over a binned date column.
			if (yExp.IsSingle && yExp.AxisExpressions[0].IsRowCount && xExp.IsSingle && xExp.AxisExpressions[0].IsBinning) {
				return Properties.Resources.LineChartAutoTitleHistogram;
			}

			// When both expressions are set the X-and-Y title is used. An empty X or Y falls back
			// to the default title.
			if (!yExp.IsEmpty && !xExp.IsEmpty) {
				return Properties.Resources.LineChartAutoTitleXandY;
			}

			return Properties.Resources.LineChartDefaultTitle;
		}

		[DoNotUseOutsideAssembly]
		internal class LineChartLayer : ChartLayer, ILineChart {
			private readonly ILineChart lineChart;

			public LabelVisibility LabelVisibility => this.lineChart.LabelVisibility;

			public SfFont LabelFont => this.lineChart.LabelFont;

			public bool ShowLineLabels => this.lineChart.ShowLineLabels;

			public bool ShowMarkerLabels => this.lineChart.ShowMarkerLabels;

			public float MarkerSize => this.lineChart.MarkerSize;
			
			public int LineWidth => this.lineChart.LineWidth;

			public bool ShowIndividualScaling => this.lineChart.ShowIndividualScaling;

			public bool BreakOnEmpty => this.lineChart.BreakOnEmpty;

			public bool ShowMarkers => this.lineChart.ShowMarkers;

			public ScaleAxis XAxis => this.lineChart.XAxis;

			public ScaleAxis YAxis => this.lineChart.YAxis;

			public PlotDataModel PlotDataModel => this.lineChart.PlotDataModel;

			public ColorAxis ColorAxis => this.lineChart.ColorAxis;

			public IDataAxis LineByAxis => this.lineChart.LineByAxis;

			public int MaxNumberOfLabels => this.lineChart.MaxNumberOfLabels;

			public Details Details => this.lineChart.Details;

			public bool SteppedLines => this.lineChart.SteppedLines;

			public ColorEffect MarkedEffect => this.lineChart.MarkedEffect;

			public ColorEffect GetUnmarkedEffect(Box box) => this.lineChart.GetUnmarkedEffect(box);

			public PlotDataConfiguration DataConfiguration => this.lineChart.DataConfiguration;

			/// <summary>
			/// Gap, in device units, between a marker edge and its label. OnLayoutPanel also adds
			/// it to the margins it reserves.
			/// </summary>
			private const float LabelOffset = 4f;

			public LineChartLayer(ILineChart lineChart) {
				this.lineChart = lineChart;
			}

			
			/// <summary>
			/// Bit flags that tell EnumerateLines which optional cursors to build. RowId adds row
			/// indexes, ErrorBars adds error values, MarkerLabels adds per-point label text and
			/// LineLabelIndex records the point that carries the line label.
			/// </summary>
			[Flags]
			private enum OptionalLineProperties {
				None = 0,
				RowId = 0x1,
				ErrorBars = 0x2,
				MarkerLabels = 0x4,
				LineLabel = 0x8,
				Highlighting = 0x10,
				LineLabelIndex = 0x20,
				All = RowId | ErrorBars | MarkerLabels | LineLabel | Highlighting | LineLabelIndex
			}


			/// <summary>
			/// Hit-tests a single point by turning it into a square around it that is half the line
			/// width plus one unit on each side. With line width 3 the margin is 2.5, so the box is
			/// 5 by 5 units.
			/// </summary>
			private static bool Intersects(int lineWidth, Line line, PointF point, bool checkMarkers, bool steppedLines, bool breakOnEmpty, float markerSize, out int hitMarker) {
				var bounds = new RectangleF(point, new SizeF(0, 0));
				float sizeIncrease = (float)(lineWidth / 2.0 + 1);
				bounds.Inflate(sizeIncrease, sizeIncrease);
				return Intersects(line, bounds, checkMarkers, steppedLines, breakOnEmpty, markerSize, out hitMarker);
			}

			/// <summary>
			/// Rectangle hit test that ignores markers, used for marking when no marker-level
			/// result is needed.
			/// </summary>
			private static bool Intersects(Line line, RectangleF bounds, bool steppedLines, bool breakOnEmpty, float markerSize) {
				int hitMarker = -1;
				return Intersects(line, bounds, false, steppedLines, breakOnEmpty, markerSize, out hitMarker);
			}

			/// <summary>
			/// Walks the points once, remembering the last point that counts as a segment start.
			/// When checkMarkers is set, the first marker square of side markerSize that overlaps
			/// bounds wins and its row index is returned. Otherwise a segment that crosses bounds
			/// returns true with hitMarker left at -1.
			/// </summary>
			private static bool Intersects(Line line, RectangleF bounds, bool checkMarkers, bool steppedLines, bool breakOnEmpty, float markerSize, out int hitMarker) {
				bool previousValid = false;
				PointF previousCoordinates = new PointF();
				hitMarker = -1;
				foreach (LinePoint linePoint in line.Points) {
					//
					// Only perform hit-testing against markers if the whole line is not supposed to be clickable.
					//
					if (checkMarkers) {
						var markerBounds = new RectangleF(linePoint.X - markerSize / 2, linePoint.Y - markerSize / 2, markerSize, markerSize);
		
						if (bounds.IntersectsWith(markerBounds)) {
							hitMarker = linePoint.RowIndex;
							return true;
						}
					}

					// A cheap bounding-box test of the segment runs first, and only overlapping
					// segments reach the exact test. Stepped segments are tested as a horizontal
					// then a vertical piece through the corner from GetCorner.
					if (previousValid && linePoint.Valid
					    && bounds.Left <= Math.Max(previousCoordinates.X, linePoint.X) && bounds.Right >= Math.Min(previousCoordinates.X, linePoint.X)
					    && bounds.Top <= Math.Max(previousCoordinates.Y, linePoint.Y) && bounds.Bottom >= Math.Min(previousCoordinates.Y, linePoint.Y)) {
						if (!steppedLines) {
							if (PolygonCalculations.Intersects(previousCoordinates, linePoint.Point, bounds))
								return true;
						} else {
							PointF corner = GetCorner(previousCoordinates, linePoint.Point);
							if (PolygonCalculations.Intersects(previousCoordinates, corner, bounds) || PolygonCalculations.Intersects(corner, linePoint.Point, bounds))
								return true;
						}
					}
					// An invalid point interrupts the line only with breakOnEmpty. Without it the
					// previous valid point is kept, so the tested segment spans the gap the same
					// way RenderLine draws it.
					if (linePoint.Valid || breakOnEmpty) {
						previousValid = linePoint.Valid;
						previousCoordinates = linePoint.Point;
					}
				}
				return false;
			}

			/// <summary>
			/// Polygon version used for lasso marking. The segment rules match the rectangle
			/// version, but there is no bounding-box prefilter and no marker test.
			/// </summary>
			private static bool Intersects(Line line, IList<PointF> polygon, bool steppedLines, bool breakOnEmpty) {
				bool previousValid = false;
				PointF previousCoordinates = new PointF();

				foreach (LinePoint linePoint in line.Points) {
					if (linePoint.Valid && previousValid) {
						if (!steppedLines) {
							if ( PolygonCalculations.Intersects(previousCoordinates, linePoint.Point, polygon) ) {
								return true;
							}
						} else {
							PointF corner = GetCorner(previousCoordinates, linePoint.Point);
							if ( PolygonCalculations.Intersects(previousCoordinates, corner, polygon) ||
							     PolygonCalculations.Intersects(corner, linePoint.Point, polygon)) {
								return true;
							}
						}
					}

					if (linePoint.Valid || breakOnEmpty) {
						previousValid = linePoint.Valid;
						previousCoordinates = linePoint.Point;
					}
				}
				return false;
			}

			/// <summary>
			/// Draws unmarked lines first. Their markers follow when markers are on or any line is
			/// marked, and then the marked lines and their markers are drawn on top. RenderLines
			/// reports whether any line in the panel is marked, whichever pass it draws.
			/// </summary>
			internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet lineRows = null) {
				using (ctx.UseAntiAlias(ctx.DefaultAntiAlias)) {
					LineContext lineCtx = new LineContext(viewContext, ctx, panel, lineRows);

					bool hasMarkedLines = this.RenderLines(lineCtx, false);
					if (this.ShowMarkers || hasMarkedLines) {
						this.RenderMarkers(lineCtx, false);
					}

					if (hasMarkedLines) {
						this.RenderLines(lineCtx, true);
						this.RenderMarkers(lineCtx, true);
					}
				}
			}

			/// <summary>
			/// Reserves margins for labels and markers before the panel is laid out. With no label
			/// visibility, only the marker half-size is added on each side.
			/// </summary>
			internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo) {
				if (this.LabelVisibility != LabelVisibility.None) {
					using (ctx.UseFont(this.LabelFont)) {
						if (this.ShowLineLabels) {
							// Line labels need room to the right. The width of an eight-character
							// sample plus LabelOffset is used, but an existing larger margin is
							// kept; a sample 48 units wide gives at least 52.
							layoutInfo.Margins.Right = Math.Max(LabelOffset + ctx.MeasureString("abcdefgh", 0f).Width, layoutInfo.Margins.Right);
						}
						if (this.ShowMarkerLabels) {
							// Marker labels can sit above or below a point, so 1.1 font heights
							// plus LabelOffset are reserved at both top and bottom.
							layoutInfo.Margins.Top = Math.Max(LabelOffset + ctx.FontHeight * 1.1f, layoutInfo.Margins.Top);
							layoutInfo.Margins.Bottom = Math.Max(LabelOffset + ctx.FontHeight * 1.1f, layoutInfo.Margins.Bottom);
						}
					}
				}

				// Add a margin big enough so that drawing a marker centered at the 0,0/1,1 point doesn't escape the screen area.
				layoutInfo.Margins.Left += this.MarkerSize / 2;
				layoutInfo.Margins.Right += this.MarkerSize / 2;
				layoutInfo.Margins.Top += this.MarkerSize / 2;
				layoutInfo.Margins.Bottom += this.MarkerSize / 2;
			}

			internal override void OnRenderPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet lineRows = null) {
				// The list is the per-panel cache from GetRenderedLabels and is rebuilt on every
				// call. OnPickPanel later hit-tests these same bounds when no line is hit.
				IList<RenderedLabel> labels = GetRenderedLabels(panel);

				labels.Clear();
				if ((this.ShowLineLabels || this.ShowMarkerLabels)) {
					using (ctx.UseFont(LabelFont)) {
						this.CreateLabels(new LineContext(viewContext, ctx, panel, lineRows), labels);

						List<RenderedLabel> reversedLabels = new List<RenderedLabel>(labels);
						// Labels are drawn in reverse creation order. Line labels, which
						// CreateLabels creates first, are therefore drawn last and appear on top
						// of marker labels.
						reversedLabels.Reverse();
						foreach (RenderedLabel label in reversedLabels) {
							// Bounds are converted to whole units: position truncated, size
							// rounded up, so the glow text is not clipped.
							var labelBounds = new Rectangle((int)label.Bounds.X, (int)label.Bounds.Y, (int)Math.Ceiling(label.Bounds.Width), (int)Math.Ceiling(label.Bounds.Height));

							ctx.DrawStringWithGlow(panel.ViewContext.ContainerBox.Color, panel.ViewContext.ContainerBox.GetBackgroundColorInHierarchy(), label.Label, labelBounds);
						}
					}
				}
			}

			/// <summary>
			/// Draws highlight effects for hovered rows. It returns at once when nothing is
			/// highlighted and enumerates only interactive rows with row indexes.
			/// </summary>
			internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows, IndexSet lineRows = null) {
				if (highlightedPanelRows.Count == 0)
					return;

				foreach (Line line in EnumerateLines(new LineContext(viewContext, ctx, panel, lineRows), OptionalLineProperties.RowId, true, highlightedPanelRows)) {
					// A line is highlighted only when it contains every highlighted row of the
					// panel. With three highlighted rows split over two lines, neither line is
					// highlighted.
					if (line.HighlightCount == highlightedPanelRows.Count) {
						this.RenderHighlightedLine(viewContext, ctx, line);
					}
				}
			}

			internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo, IndexSet lineRows = null) {
				// rows ends up holding the rows of the last line hit in enumeration order. Each
				// new hit clears the earlier one and replaces the marker row, which stays -1 when
				// the hit was on a segment.
				var rows = new IndexSet(this.PlotDataModel.View.GetRowCount(), false);
				int lineWidth = this.LineWidth;
				bool steppedLines = this.SteppedLines;
				bool breakOnEmpty = this.BreakOnEmpty;
				float markerSize = this.MarkerSize;
				int hitMarker = -1;
				foreach (Line line in EnumerateLines(new LineContext(viewContext, ctx, panel, lineRows), OptionalLineProperties.RowId, true)) {
					//
					// We check against materialized outer bounds (instead of for example axis limits) in order to handle indexed scaled 
					// lines correctly (which potentially can be partially outside the clipping rectangle/plot area).
					//
					int newHitMarker;
					if (Intersects(lineWidth, line, pickInfo.Position, true, steppedLines, breakOnEmpty, markerSize, out newHitMarker)) {
						rows.Clear();
						line.Points.GetRowIndexes(rows);
						hitMarker = newHitMarker;
					}
				}

				// After a line hit, details are built for the line or for the hit marker.
				// Otherwise the labels cached by the last label pass are tested, and the first one
				// containing the position is the result.
				if (rows.Count != 0) {
					CreateMarkerDetails(viewContext, pickInfo, rows, hitMarker);
				} else {
					foreach (RenderedLabel label in GetRenderedLabels(panel)) {
						if (label.Bounds.Contains(pickInfo.Position)) {
							pickInfo.SetResult(label);
							return;
						}
					}
				}
			}

			/// <summary>
			/// Marks rows inside a rectangle or lasso. Normal marking marks individual point rows.
			/// Alternative marking takes whole lines and also tries to describe them as
			/// where-clause selections on the base table, within the table's complexity limit.
			/// </summary>
			internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo, IndexSet lineRows = null) {

				DataView2WithHierarchies view = this.PlotDataModel.View;
				int markingRowIndex = 0;

				bool whereClauseSuccceeded = true;
				Selection markingSelection = Selection.CreateEmpty();
				bool wholeLineSelected = false;

				PlotDataConfiguration plotDataConfiguration = this.DataConfiguration;
				// Filter rules disable where-clause marking of whole lines. Their rows are added
				// by index instead.
				bool hasFilteringRules = plotDataConfiguration.RuleDefinitionConfiguration.RuleDefinitions.Any(d => d.IsFilterRule);
				int markingComplexity = markInfo.HasBaseTableSelection ? markInfo.BaseTableSelection.SelectionComplexity : 0;
				
				// When there is no base-table selection but marked items are included, where
				// clauses are skipped from the start.
				bool exceededComplexity = !markInfo.HasBaseTableSelection && markInfo.IncludesMarkedItems;

				// Keep track of the selected rows.
				IndexSet selectedRows = new IndexSet(view.GetRowCount(), false);

				bool steppedLines = this.SteppedLines;
				bool breakOnEmpty = this.BreakOnEmpty;
				float markerSize = this.MarkerSize;

				foreach (Line line in EnumerateLines(new LineContext(viewContext, ctx, panel, lineRows), OptionalLineProperties.RowId, true)) {
					bool lineMarked = false;

					foreach (LinePoint linePoint in line.Points) {
						// A point qualifies when it is valid and inside the bounding box, and for
						// lasso marking also inside the polygon. Alternative marking takes the
						// whole line at the first qualifying point and remembers that point's row.
						if (linePoint.Valid && markInfo.BoundingBox.Contains(linePoint.X, linePoint.Y)) {
							if (markInfo.IsRectangleMarking || PolygonCalculations.Contains(new PointF(linePoint.X, linePoint.Y), markInfo.Bounds)) {
								if (markInfo.AlternativeMarking) {
									lineMarked = true;
									markingRowIndex = linePoint.RowIndex;
									break;
								}
								markInfo.MarkIndex(linePoint.RowIndex);
							}
						}
					}

					//
					// If we didn't mark individual points in the line and AltMarking is enabled, check for intersection with the line.
					//
					if (markInfo.AlternativeMarking && !lineMarked && Intersects(line, markInfo.BoundingBox, steppedLines, breakOnEmpty, markerSize)) {
						// For lasso marking the line must also cross the polygon itself. The
						// line's first point then supplies the row used to build its where clause.
						if (markInfo.IsRectangleMarking || Intersects(line, markInfo.Bounds, steppedLines, breakOnEmpty)) {
							markingRowIndex = line.Points.GetRowIndex(0);
							lineMarked = true;
						}
					}

					// A marked line contributes all of its rows, collected into a new set sized to
					// the view.
					if (lineMarked) {
						IndexSet lineRowIndex = new IndexSet(view.GetRowCount(), false);
						line.Points.GetRowIndexes(lineRowIndex);
						if (hasFilteringRules) {
							// WatsonId[1591132]: Marking is not allowed to extend after a filter is set, filtering is
							// handled otherwise. 
							markInfo.Union(lineRowIndex);
							continue;
						}
						wholeLineSelected = true;

						selectedRows.Or(lineRowIndex);
						if (!exceededComplexity) {
							// Each line adds its where-clause complexity to the running total.
							// Once the total reaches the table's MarkingWhereClauseLimit, or a
							// clause cannot be built, the selection is dropped for the rest of the
							// call. With a limit of 100, lines of 40, 40 and 30 fail at the third.
							Selection lineWhereClause = this.LineWhereClause(markingRowIndex, view, out exceededComplexity, out var lineComplexity);

							markingComplexity += lineComplexity;
							if (exceededComplexity || markingComplexity >= plotDataConfiguration.DataTable.Capabilites.MarkingWhereClauseLimit ||
								lineWhereClause == null) {
								exceededComplexity = true;
								markingSelection = null;
							} else {
								// This stays true only while every line matched so far had all of
								// its rows already marked. It is passed to AddToBaseTableSelection
								// with the selected rows.
								whereClauseSuccceeded = whereClauseSuccceeded && view.IsAllMarked(lineRowIndex);
								markingSelection = markingSelection.Or(lineWhereClause);
							}
						}
					}
				}

				if (wholeLineSelected) {
					// The trellis expression is added for the row of the last marked line. When
					// complexity was exceeded the selection stays null and selectedRows carry the
					// marking.
					markingSelection = exceededComplexity ? null : view.AddTrellisExpression(markingSelection, markingRowIndex, plotDataConfiguration, GetFilteringSelection, out markingComplexity);
					markInfo.AddToBaseTableSelection(markingSelection, whereClauseSuccceeded, selectedRows);
				}
			}

			/// <summary>
			/// Stores the feature index of the last line whose segments pass within the pick box
			/// around point, or -1 when none do. Markers are ignored here. OnPickNextPanel starts
			/// from this value.
			/// </summary>
			internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point, IndexSet lineRows = null) {
				int lineWidth = this.LineWidth;
				int featureIndex = -1;
				bool steppedLines = this.SteppedLines;
				bool breakOnEmpty = this.BreakOnEmpty;
				float markerSize = this.MarkerSize;
				foreach (Line line in EnumerateLines(new LineContext(viewContext, ctx, panel, lineRows), OptionalLineProperties.RowId, true)) {
					//
					// We check against materialized outer bounds (instead of for example axis limits) in order to handle indexed scaled 
					// lines correctly (which potentially can be partially outside the clipping rectangle/plot area).
					//
					int hitMarker;
					if (Intersects(lineWidth, line, point, false, steppedLines, breakOnEmpty, markerSize, out hitMarker)) {
						featureIndex = line.FeatureIndex;
					}
				}
				viewContext.Items.VisualViewContextPickItems.CurrentLineIndex = featureIndex;
			}

			internal override void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo, IndexSet barRows = null) {
				// Moves keyboard picking to the next or previous line by feature index, skipping
				// lines without interactive rows. Without a current line the index starts at -1.
				int? currentFeatureIndex = viewContext.Items.VisualViewContextPickItems.CurrentLineIndex;
				int index = currentFeatureIndex ?? -1;

				DataView2WithHierarchies view = this.PlotDataModel.View;
				int rowCount = view.GetRowCount();


				if (rowCount == 0)
					return;

				IDataColumn featureColumn;
				// Without a Feature_Feature column there is no line identity, so every row of the
				// view is picked.
				if (!view.TryGetColumn("Feature_Feature", out featureColumn)) {
					pickInfo.Result = new PickResult(new IndexSet(rowCount, true));
					return;
				}

				// The largest feature index is where the cycle wraps. For example, features 0 to 3
				// give lastIndex 3.
				int lastIndex = (int)featureColumn.RowValues.GetMaxValue().ValidValue;
				IndexSet found = new IndexSet(rowCount, false);

				bool interactive = true;
				// Every feature index is tried at most once; nothing is picked if none has an interactive row.
				int attempts = 0;
				do {
					// Right or Down moves forward and wraps from lastIndex to 0; the other
					// directions move back and wrap from 0 to lastIndex. With lastIndex 3, Right
					// from 3 gives 0, Left from 0 gives 3, and Right from -1 gives 0.
					if (pickInfo.Direction == PickDirection.Right || pickInfo.Direction == PickDirection.Down) {
						index = index >= lastIndex ? 0 : index + 1;
					} else {
						index = index <= 0 ? lastIndex : index - 1;
					}

					DataRowCursorBuilder whereBuilder = new DataRowCursorBuilder(view);

					whereBuilder.Create<int>(featureColumn);
					whereBuilder.WhereColumnIs<int>(featureColumn, index);

					// A row counts when there is no interactive cursor or the cursor is true for
					// it. Any counted row ends the search, and found collects the row positions
					// from the sort index.
					var rowCursor = VisualizationData.CreateInteractiveCursor(whereBuilder, view, false);
					var sortIndex = whereBuilder.CreateRowIndex();

					found = new IndexSet(rowCount, false);
					using (DataRowCursor2 resultCursor = whereBuilder.Build()) {
						while (resultCursor.MoveNext()) {
							if (rowCursor == null || rowCursor.CurrentValue) {
								interactive = false;
								found.AddIndex(sortIndex.CurrentValue);
							}
						}
					}
				} while (interactive && ++attempts <= lastIndex);

				// If all lastIndex + 1 attempts found no interactive row, the current line and the
				// pick result are left unchanged.
				if (interactive)
					return;

				viewContext.Items.VisualViewContextPickItems.CurrentLineIndex = index;
				pickInfo.Result = new PickResult(found);
			}

			/// <summary>
			/// Returns the label list cached in the panel's custom properties, creating an empty
			/// one on first use. Label rendering fills it and picking reads it, so picking sees the
			/// labels of the last render.
			/// </summary>
			internal static IList<RenderedLabel> GetRenderedLabels(Plot2dPanel panel) {
				const string key = "LineChartRenderedLabels";

				object storedValue;

				if (!panel.CustomProperties.TryGetValue(key, out storedValue)) {
					storedValue = new List<RenderedLabel>();
					panel.CustomProperties[key] = storedValue;
				}
				return (IList<RenderedLabel>)storedValue;
			}

			/// <summary>
			/// Creates line labels first, then marker labels line by line. Both share one running
			/// count that stops at MaxNumberOfLabels.
			/// </summary>
			private void CreateLabels(LineContext lineCtx, IList<RenderedLabel> labels) {
				int maxLabels = this.MaxNumberOfLabels;
				int labelIndex = 0;
				OptionalLineProperties properties = OptionalLineProperties.RowId;
				if (this.ShowMarkerLabels) {
					properties |= OptionalLineProperties.MarkerLabels;
				}
				if (this.ShowLineLabels) {
					properties |= OptionalLineProperties.LineLabelIndex;
					labelIndex = this.GenerateLineLabels(lineCtx, labelIndex, labels, LabelOffset);
				}

				foreach (Line line in EnumerateLines(lineCtx, properties, false)) {
					if (line.Points.HasValidPoints) {
						labelIndex = this.GenerateMarkerLabels(lineCtx, line, labelIndex, labels, LabelOffset);
						if (labelIndex >= maxLabels)
							return;    
					}
				}
			}

			private int GenerateLineLabels(LineContext lineCtx, int numberOfLabels, IList<RenderedLabel> labels, float labelOffset) {
				//
				// This method generates labels with [possible] line key prefixes. We do this by first examining
				// the prefix cursor for all line key elements and build a string containing all of them.
				//
				DataView2WithHierarchies view = this.PlotDataModel.View;
				float fontHeight = lineCtx.RenderContext.FontHeight;
				float offset = labelOffset + this.MarkerSize / 2;
				RectangleF outerBounds = lineCtx.Panel.OuterBounds;
				RectangleF labelBounds = outerBounds;


				DataRowCursorBuilder labelCursorBuilder = new DataRowCursorBuilder(view);

				FormattedHierarchyCursor lineByHierarchyCursor = null;
				if (this.LineByAxis.Column != null) {
					Axis lineByAxis = this.LineByAxis as Axis;
					if ( lineByAxis != null ) {
						lineByHierarchyCursor = new FormattedHierarchyCursor(labelCursorBuilder, lineByAxis, view);
					}
				}
				FormattedHierarchyCursor colorHierarchyCursor = null;
				ExpressionCursor<string> colorBasicExpressionCursor = null;
				if (this.ColorAxis.Column != null) {
					// Color text is added only when the line-by axis has no column or its
					// expression differs from the color expression. This keeps the same value from
					// appearing twice in one label.
					if (this.LineByAxis.Column == null || !this.LineByAxis.PlotExpressionParsed.IsEqualTo(this.ColorAxis.PlotExpression, true, false)) {
						IDataColumn column = this.ColorAxis.Column;

						// Hierarchical color columns are labeled with their node path; other
						// columns with their formatted value.
						if (DataColumn.GetImplementationHierarchy(column) != null) {
							colorHierarchyCursor = new FormattedHierarchyCursor(labelCursorBuilder, this.ColorAxis, view);
						} else {
							colorBasicExpressionCursor = labelCursorBuilder.CreateFormatted( column);
						}
					}
				}

				IDataRowCompatibleCursor<Pair<float, float>> coordinateCursor = Plot2dPanelCursor.CreateCursor(lineCtx.Panel, false, labelCursorBuilder, null, view);

				IndexSet rows;
				// Rows are limited to the line-label rows stored in the layout handle by the last
				// EnumerateLines that ran to completion with LineLabelIndex. Without a handle,
				// every row of the panel gets a label.
				using (var handle = lineCtx.ViewContext.LayoutItemsHandle) 
					rows = handle != null ? IndexSet.And(lineCtx.Panel.GetRowsAsSelection(view), handle.Value.LineLabelIndices) : lineCtx.Panel.GetRowsAsSelection(view);

				labelCursorBuilder.Where(rows);

				bool useIndividualScaling = this.ShowIndividualScaling;
				ExpressionCursor<int> sortIndex = null;
				ExpressionCursor<int> yFeatureCursor = null;
				ExpressionCursor<double> untransformedYCursor = null;
				// With individual scaling, the stored per-line range and the untransformed Y value
				// are needed to place the label at the same fraction the line uses.
				if (useIndividualScaling) {
					sortIndex = labelCursorBuilder.CreateRowIndex();
					IDataColumn feature;
					if ( lineCtx.Panel.YDeviceMappers != null &&
					     view.TryGetColumn("Feature_Y", out feature) ) {
						yFeatureCursor = labelCursorBuilder.Create<int>(feature);
					}
					if (lineCtx.Panel.YRowMapper != null) {
						ExpressionCursorBuilder<double> yValueCursor;

						lineCtx.Panel.YRowMapper.TryCreateTransformedNumericCursor(out yValueCursor);
						untransformedYCursor = labelCursorBuilder.Create(yValueCursor);
					}
				}

				//
				// Render the labels.
				//
				int maxLabels = this.MaxNumberOfLabels;
				using (var handle 
					= lineCtx.ViewContext.LayoutItemsHandle) {
					using (DataRowCursor2 labelCursor = labelCursorBuilder.Build()) {
						// MoveNext runs before the count test, and the count rises once per label,
						// so the method returns the updated total for CreateLabels.
						for (; labelCursor.MoveNext() && numberOfLabels < maxLabels; numberOfLabels++) {
							string labelString = string.Empty;

							if (lineByHierarchyCursor != null) {
								labelString = string.Format("{0} ", lineByHierarchyCursor.NodePath());
							}
							if (colorHierarchyCursor != null) {
								labelString += string.Format("{0}",colorHierarchyCursor.NodePath());
							}

							if (colorBasicExpressionCursor != null) {
								labelString += string.Format("{0}", colorBasicExpressionCursor.CurrentValue);
							}

							labelString = labelString.Trim();

							labelBounds.Width = lineCtx.RenderContext.MeasureString(labelString, 0).Width;
							labelBounds.Height = fontHeight;

							// The label starts offset to the right of its point but is pulled left
							// so it ends inside the panel. With offset 8, point X 300, right edge
							// 400 and width 120, X becomes min(308, 280) = 280.
							labelBounds.X = Math.Min(coordinateCursor.CurrentValue.First + offset, outerBounds.Right - labelBounds.Width);
							float y = coordinateCursor.CurrentValue.Second;
							// Recomputes Y from the line's stored range. For a range of 10 to 30
							// and a value of 25 the fraction is 0.75; a zero-width range gives 0,
							// the bottom of the mapping.
							if (useIndividualScaling && untransformedYCursor != null && handle != null) {
								DeviceMapper featureMapper;
								if ( yFeatureCursor != null &&
								     lineCtx.Panel.YDeviceMappers != null ) {
									featureMapper = lineCtx.Panel.YDeviceMappers[ yFeatureCursor.CurrentValue ];
								} else {
									featureMapper = lineCtx.Panel.YDeviceMapper;
								}
								Range range = handle.Value.LineIndividualPercentageScalingRange[sortIndex.CurrentValue];
								double rangeWidth = range.High - range.Low;
								double percentage = 0;
								if ( rangeWidth > 0 ) {
									percentage = (untransformedYCursor.CurrentValue - range.Low)/rangeWidth;
								}
								y = featureMapper.MapToDevice( percentage );
							}
							// The label is centered on the point vertically, then pushed down if
							// it starts above the panel top, or up by its overflow if it ends
							// below the panel bottom.
							labelBounds.Y = y - fontHeight / 2;
							labelBounds.Width = Math.Min(labelBounds.Right, outerBounds.Right) - labelBounds.Left;
							if ( labelBounds.Y < lineCtx.Panel.OuterBounds.Top ) {
								labelBounds.Y = lineCtx.Panel.OuterBounds.Top;
							}
							if ( labelBounds.Bottom > lineCtx.Panel.OuterBounds.Bottom ) {
								labelBounds.Y = labelBounds.Y - (labelBounds.Bottom - lineCtx.Panel.OuterBounds.Bottom);
							}
							labels.Add(new RenderedLabel(labelBounds, labelString));
						}
					}
				}
				return numberOfLabels;
			}

			/// <summary>
			/// Adds labels for the points of one line. It works only for All or Marked visibility,
			/// skips invalid points, and under Marked skips unmarked points. The count passed in is
			/// continued and returned.
			/// </summary>
			private int GenerateMarkerLabels(LineContext lineCtx, Line line, int numberOfLabels, IList<RenderedLabel> labels, float labelOffset) {
				//
				// This method adds the labels of the markers on the line to the list of labels, and returns the updated label count.
				//
				int maxLabels = this.MaxNumberOfLabels;
				LabelVisibility visibility = this.LabelVisibility;
				RenderContext ctx = lineCtx.RenderContext;
				if (visibility == LabelVisibility.All || visibility == LabelVisibility.Marked ) {
					float fontHeight = ctx.FontHeight;
					float offset = labelOffset + this.MarkerSize / 2;

					if (numberOfLabels < maxLabels) {
						if (!line.Points.HasValidPoints)
							return numberOfLabels;

						int pointCount = line.Points.Count;
						RectangleF outerBounds = lineCtx.Panel.OuterBounds;

						//
						// Add the marker labels.
						//
						if (this.ShowMarkerLabels) {
							Dictionary<int, string> labelByPointIndex = line.MarkerLabels;
							int pointIndex = -1;
							foreach (LinePoint linePoint in line.Points) {
								pointIndex++;
								// Only points with a label text in line.MarkerLabels produce a
								// label. EnumerateLines stored that text under the point's
								// position, and Sort renumbers it.
								if (linePoint.Valid && (linePoint.Marked || visibility != LabelVisibility.Marked)) {
									string label;
									if (labelByPointIndex.TryGetValue(pointIndex, out label)) {
										PointF coordinates = linePoint.Point;

										// Don't show the labels outside of the outer bounds where there will be nothing to click on.
										if (outerBounds.Contains(coordinates)) {
											RectangleF markerLabelBounds = new RectangleF();
											markerLabelBounds.Width = ctx.MeasureString(label, 0f).Width;
											markerLabelBounds.Height = fontHeight;
											markerLabelBounds.X = coordinates.X - markerLabelBounds.Width / 2;

											// A next point is used when one exists at Index + 1,
											// whatever its valid flag.
											bool nextPointValid = linePoint.Index + 1 < pointCount;
											PointF nextPointCoordinates = nextPointValid ? line.Points.GetCoordinates(linePoint.Index + 1) : PointF.Empty;

											// Place the label below or above the point, based on the adjacent points
											if (PlaceLabelOver(linePoint, nextPointValid, nextPointCoordinates, LinePoint.Empty)) {
												    markerLabelBounds.Y = coordinates.Y - fontHeight - offset;
											} else {
												markerLabelBounds.Y = coordinates.Y + offset;
											}

											// Try moving the label so it fits within the line area if it doesn't already.
											RectangleF clampedLabelBounds = outerBounds;
											// A label sticking out on one side is shifted back
											// inside the panel and its width limited to the panel
											// width. A label starting 10 units left of the panel
											// is moved right by 10.
											if (markerLabelBounds.X < clampedLabelBounds.X) {
												float moveBy = clampedLabelBounds.X - markerLabelBounds.X;
												markerLabelBounds.X += moveBy;
												markerLabelBounds.Width = Math.Min(markerLabelBounds.Width, clampedLabelBounds.Width);
											} else if (markerLabelBounds.X + markerLabelBounds.Width > clampedLabelBounds.X + clampedLabelBounds.Width) {
												float moveBy = markerLabelBounds.X + markerLabelBounds.Width - (clampedLabelBounds.X + clampedLabelBounds.Width);
												markerLabelBounds.X -= moveBy;
												markerLabelBounds.Width = Math.Min(markerLabelBounds.Width, clampedLabelBounds.Width);
											}

											markerLabelBounds.Width = Math.Min(markerLabelBounds.Right, outerBounds.Right) - markerLabelBounds.Left;
											labels.Add(new RenderedLabel(markerLabelBounds, label));
											if (++numberOfLabels >= maxLabels)
												break;
										}
									}
								}
							}
						}
					}
				}
				return numberOfLabels;
			}
		
			/// <summary>
			/// Line buffer that EnumerateLines reuses for every line it yields. StartLine and
			/// Points.Clear reset it, so a consumer must be done with one line before the
			/// enumeration moves on.
			/// </summary>
			internal class Line {
				private readonly LinePoints points;
				private Dictionary<int, string> markerLabels;
				private string lineLabel;
				private bool markedLine;
				private int featureIndex;
				private ColorInfo color;
				private ColorInfo markedColor;
				private int highlightCount;

				public Line(int capacity) {
					this.points = new LinePoints(capacity);
					this.markerLabels = new Dictionary<int, string>();
				}

				public bool MarkedLine {
					get { return this.markedLine; }
					set { this.markedLine = value; }
				}

				public ColorInfo LineColor {
					get { return this.color; }
				}

				public ColorInfo LineMarkedColor {
					get { return this.markedColor; }
				}

				public LinePoints Points {
					get { return this.points; }
				}

				public int FeatureIndex {
					get { return this.featureIndex; }
					set { this.featureIndex = value; }
				}

				public int HighlightCount {
					get { return this.highlightCount; }
				}

				public Dictionary<int, string> MarkerLabels {
					get { return this.markerLabels; }
				}

				public string LineLabel {
					get { return this.lineLabel; }
					set { this.lineLabel = value; }
				}

				public void IncrementHighlightCount() {
					this.highlightCount++;
				}

				/// <summary>
				/// Checks that index + offset lies within the points and that the point there is
				/// valid. With 5 points, index 4 and offset 1 give 5, which is out of range and
				/// returns false.
				/// </summary>
				public bool IsOffsetPointValid(int index, int offset) {
					int lineCount = Points.Count;
					int offsetIndex = index + offset;
					if (offsetIndex < 0 || offsetIndex > lineCount - 1) {
						return false;
					}
					return Points.IsValid(offsetIndex);
				}

				/// <summary>
				/// Sorts the points by category index and renumbers the marker-label keys to match.
				/// The dictionary is passed by ref because the sort replaces it.
				/// </summary>
				public void Sort() {
					this.points.Sort(ref this.markerLabels);
				}

				/// <summary>
				/// Resets the buffer for a new feature index and sets its colors. Unlike
				/// Points.Clear it also clears labels, marking and the highlight count.
				/// </summary>
				public void StartLine(int featureIndex, ColorInfo color, ColorInfo markedColor) {
					this.points.Clear();
					this.markerLabels.Clear();
					this.markedLine = false;
					this.highlightCount = 0;
					this.featureIndex = featureIndex;
					this.color = color;
					this.markedColor = markedColor;
				}
			}

			/// <summary>
			/// Data for one point. The LinePoints enumerator refills a single shared instance for
			/// every point, so values change on each step and callers copy what they must keep.
			/// Empty has all indexes -1 and Valid false.
			/// </summary>
			public class LinePoint {
				public static LinePoint Empty = new LinePoint { Index = -1, RowIndex = -1, SortIndex = -1 };

				public PointF Point {
					get { return new PointF(this.X, this.Y); }
				}

				public int Index {
					get;
					set;
				}

				public int RowIndex {
					get;
					set;
				}

				public int SortIndex {
					get;
					set;
				}

				public float X {
					get;
					set;
				}

				public float Y {
					get;
					set;
				}

				public float UntransformedY {
					get;
					set;
				}

				public bool Valid {
					get;
					set;
				}

				public bool Marked {
					get;
					set;
				}

				public bool Highlighted {
					get;
					set;
				}

				public double UpperErrorBar {
					get;
					set;
				}

				public double LowerErrorBar {
					get;
					set;
				}
			}

			/// <summary>
			/// Stores point fields in parallel lists and bit sets indexed by position. Position i
			/// of every list describes the same point, and Count is the length of the X list.
			/// </summary>
			internal class LinePoints : IEnumerable<LinePoint> {
				private ChunkedList<float> x;
				private ChunkedList<float> y;
				private ChunkedList<double> untransformedY;
				private IndexSet valid;
				private bool hasValidPoints;
				private IndexSet marked;
				private IndexSet highlighted;
				private ChunkedList<double> upperErrorBar;
				private ChunkedList<double> lowerErrorBar;
				private ChunkedList<int> rowIndex;
				private ChunkedList<int> sortIndex;
				private bool sorted;

				public LinePoints(int capacity) {
					this.x = new ChunkedList<float>(capacity);
					this.y = new ChunkedList<float>(capacity);
					this.untransformedY = new ChunkedList<double>(capacity);
					this.valid = new IndexSet(capacity, false);
					this.hasValidPoints = false;
					this.marked = new IndexSet(capacity, false);
					this.highlighted = new IndexSet(capacity, false);
					this.upperErrorBar = new ChunkedList<double>(capacity);
					this.lowerErrorBar = new ChunkedList<double>(capacity);
					this.rowIndex = new ChunkedList<int>(capacity);
					this.sortIndex = new ChunkedList<int>(capacity);
				}

				public void Clear() {
					this.x.Clear();
					this.y.Clear();
					this.untransformedY.Clear();
					this.valid.Clear();
					this.hasValidPoints = false;
					this.marked.Clear();
					this.highlighted.Clear();
					this.upperErrorBar.Clear();
					this.lowerErrorBar.Clear();
					this.rowIndex.Clear();
					this.sortIndex.Clear();
					this.sorted = false;
				}

				public int Count {
					get { return this.x.Count; }
				}

				/// <summary>
				/// Valid point whose Y is still a data value. It is stored in untransformedY with
				/// screen Y 0, and ConvertDataValuesToIndividuallyMappedScreenCoordinates fills Y
				/// later. The static type of y decides between this overload and the float one.
				/// </summary>
				public void AddLinePoint(float x, double y, int rowIndex, int sortIndex, double upperErrorBar, double lowerErrorBar, bool marked, bool highlighted) {
					AddLinePoint(true, x, 0, y, rowIndex, sortIndex, upperErrorBar, lowerErrorBar, marked, highlighted);
				}

				/// <summary>
				/// Valid point already in screen coordinates; untransformedY is stored as 0.
				/// </summary>
				public void AddLinePoint(float x, float y, int rowIndex, int sortIndex, double upperErrorBar, double lowerErrorBar, bool marked, bool highlighted) {
					AddLinePoint(true, x, y, 0, rowIndex, sortIndex, upperErrorBar, lowerErrorBar, marked, highlighted);
				}

				/// <summary>
				/// Invalid point, kept so its row, sort index and highlight state take part in
				/// sorting, picking and line breaks, with zero coordinates.
				/// </summary>
				public void AddLinePoint(int rowIndex, int sortIndex, bool highlighted) {
					AddLinePoint(false, 0f, 0f, 0, rowIndex, sortIndex, 0, 0, false, highlighted);
				}


				/// <summary>
				/// Appends one point at index Count. The bit sets are written by index before the
				/// lists grow, and any append clears the sorted flag.
				/// </summary>
				private void AddLinePoint(bool valid, float x, float y, double untransformedY, int rowIndex, int sortIndex, double upperErrorBar, double lowerErrorBar, bool marked, bool highlighted) {
					int index = this.Count;

					this.valid[index] = valid;
					this.hasValidPoints |= valid;
					this.marked[index] = marked;
					this.highlighted[index] = highlighted;
					this.rowIndex.Add(rowIndex);
					this.sortIndex.Add(sortIndex);
					this.x.Add(x);
					this.y.Add(y);
					this.untransformedY.Add(untransformedY);
					this.upperErrorBar.Add(upperErrorBar);
					this.lowerErrorBar.Add(lowerErrorBar);

					this.sorted = false;
				}
				
				/// <summary>
				/// Copies point i into the shared instance. UntransformedY is narrowed from double
				/// to float here.
				/// </summary>
				private void FillFlyweight(LinePoint flyweight, int i) {
					flyweight.Index = i;
					flyweight.X = x[i];
					flyweight.Y = y[i];
					flyweight.UntransformedY = (float) untransformedY[i];
					flyweight.Highlighted = highlighted[i];
					flyweight.Valid = valid[i];
					flyweight.Marked = marked[i];
					flyweight.RowIndex = rowIndex[i];
					flyweight.SortIndex = sortIndex[i];
					flyweight.UpperErrorBar = upperErrorBar[i];
					flyweight.LowerErrorBar = lowerErrorBar[i];
				}

				/// <summary>
				/// Yields one LinePoint reused for every index, and reads the count once at the
				/// start.
				/// </summary>
				public IEnumerator<LinePoint> GetEnumerator() {
					LinePoint flyweight = new LinePoint();

					int count = this.Count;
					for (int i = 0; i < count; i++) {
						this.FillFlyweight(flyweight, i);
						yield return flyweight;
					}
				}

				public bool HasValidPoints {
					get { return this.hasValidPoints; }
				}

				public int GetRowIndex(int pointIndex) {
					return this.rowIndex[pointIndex];
				}

				/// <summary>
				/// Clears the target set first, so it ends up holding exactly this line's rows.
				/// </summary>
				public void GetRowIndexes(IndexSet rowIndexes) {
					rowIndexes.Clear();
					foreach (int rowIndex in this.rowIndex)
						rowIndexes.AddIndex(rowIndex);
				}

				public PointF GetCoordinates(int pointIndex) {
					return new PointF(this.x[pointIndex], this.y[pointIndex]);
				}

				public bool IsValid(int pointIndex) {
					return this.valid[pointIndex];
				}

				public bool IsMarked(int pointIndex) {
					return this.marked[pointIndex];
				}

				/// <summary>
				/// Reorders points by ascending sortIndex. Example: sort indexes [2,0,1] give
				/// reversedIndex [1,2,0], so the new order takes old points 1, 2, 0. A repeated
				/// sort index fails validation. An empty line, or one where all indexes are -1,
				/// returns without setting sorted.
				/// </summary>
				public void Sort(ref Dictionary<int, string> markerLabels) {
					if (this.sorted)
						return;

					int maxIndex = -1;
					for (int i = 0; i < sortIndex.Count; i++) {
						if (this.sortIndex[i] > maxIndex) {
							maxIndex = this.sortIndex[i];
						}
					}
					if (maxIndex < 0) {
						return;
					}

					ChunkedList<int> reversedIndex = new ChunkedList<int>(maxIndex + 1);

					for (int i = 0; i < maxIndex + 1; i++) {
						reversedIndex.Add(-1);
					}
					int j = 0;
					foreach (int i in this.sortIndex) {
						// Each sort index may occur once; a second occurrence would overwrite the
						// slot of an earlier point.
						Robustness.Validate(reversedIndex[i] == -1, "Index reused?");
						reversedIndex[i] = j;
						j++;
					}

					ChunkedList<float> prevX = this.x;
					ChunkedList<float> prevY = this.y;
					ChunkedList<double> prevUntransformedY = this.untransformedY;
					IndexSet prevValid = this.valid;
					IndexSet prevMarked = this.marked;
					IndexSet prevHighlighted = this.highlighted;
					// The old lists and bit sets are kept as sources, then new empty containers
					// are built and refilled in sorted order.
					ChunkedList<double> prevUpperErrorBar = new ChunkedList<double>(this.upperErrorBar);
					ChunkedList<double> prevLowerErrorBar = new ChunkedList<double>(this.lowerErrorBar);
					ChunkedList<int> prevRowIndex = new ChunkedList<int>(this.rowIndex);
					ChunkedList<int> prevSortIndex = new ChunkedList<int>(this.sortIndex);
					Dictionary<int, string> prevMarkerLabels = markerLabels;

					int length = this.Count;

					this.x = new ChunkedList<float>(length);
					this.y = new ChunkedList<float>(length);
					this.untransformedY = new ChunkedList<double>(length);
					this.valid = new IndexSet(prevValid.Capacity, false);
					this.marked = new IndexSet(prevMarked.Capacity, false);
					this.highlighted = new IndexSet(prevHighlighted.Capacity, false);
					this.upperErrorBar = new ChunkedList<double>(length);
					this.lowerErrorBar = new ChunkedList<double>(length);
					this.rowIndex = new ChunkedList<int>(length);
					this.sortIndex = new ChunkedList<int>(length);
					// Replacing the dictionary through ref also replaces the Line's own
					// markerLabels field.
					markerLabels = new Dictionary<int, string>();

					j = 0;
					foreach (int index in reversedIndex) {
						if (index >= 0) {
							this.x.Add(prevX[index]);
							this.y.Add(prevY[index]);
							this.untransformedY.Add(prevUntransformedY[index]);
							this.valid[j] = prevValid[index];
							this.marked[j] = prevMarked[index];
							this.highlighted[j] = prevHighlighted[index];
							string label;
							if (prevMarkerLabels.TryGetValue(index, out label)) {
								markerLabels.Add(j, label);
							}
							j++;
							this.upperErrorBar.Add(prevUpperErrorBar[index]);
							this.lowerErrorBar.Add(prevLowerErrorBar[index]);
							this.rowIndex.Add(prevRowIndex[index]);
							if ( this.sortIndex.Count > 0 ) {
								// Checks that sort indexes strictly increase in the new order.
								Robustness.Validate(prevSortIndex[index] > sortIndex[sortIndex.Count-1],"Sort called with weird data");
							}
							this.sortIndex.Add(prevSortIndex[index]);
						}
					}

					this.sorted = true;
				}

				/// <summary>
				/// Maps each valid point's data Y to its fraction of the given range, then to
				/// device Y. With range 10 to 30 a value of 20 maps to 0.5; with equal low and high
				/// every point maps to 0.
				/// </summary>
				public void ConvertDataValuesToIndividuallyMappedScreenCoordinates(DeviceMapper mapper, Range range) {
					int count = Count;
					for (int i = 0; i < count; i++) {
						if (valid[i]) {
							double percentageRange = range.High - range.Low;
							double percentage = 0;
							if (percentageRange > 0) {
								percentage = (this.untransformedY[i] - range.Low)/percentageRange;
							}
							this.y[i] = mapper.MapToDevice(percentage);
						}
					}
				}

				System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
					return this.GetEnumerator();
				}
			}

			/// <summary>
			/// Snapshot of the error-bar settings, taken once per drawing pass.
			/// </summary>
			internal class ErrorBarsContext {
				private readonly bool drawErrorBars;
				private readonly float endCapSize;
				private readonly bool showEndCaps;
				private readonly ColorInfo fixedColor;
				private readonly bool useMarkerColorForErrorBars;

				public ErrorBarsContext(LineChartLayer layer) {
					drawErrorBars = !layer.ShowIndividualScaling && layer.YAxis.HasErrorBars && layer.YAxis.ErrorBars.IsVisible;
					// End caps reach 0.3 × marker size + 2 to each side of the point. The default
					// size 8 gives 4.4, so caps are 8.8 wide.
					endCapSize = layer.MarkerSize * 0.3f + 2;
					if (drawErrorBars) {
						useMarkerColorForErrorBars = layer.YAxis.ErrorBars.UseMarkerColor;
						fixedColor = ColorInfo.FromColor(layer.YAxis.ErrorBars.FixedColor);
						showEndCaps = layer.YAxis.ErrorBars.ShowEndCaps;
					} else {
						useMarkerColorForErrorBars = false;
						fixedColor = ColorInfo.Black;
						showEndCaps = false;
					}
				}

				public bool UseMarkerColorForErrorBars {
					get { return this.useMarkerColorForErrorBars; }
				}

				public ColorInfo FixedColor {
					get { return this.fixedColor; }
				}

				public bool ShowEndCaps {
					get { return this.showEndCaps; }
				}

				public float EndCapSize {
					get { return this.endCapSize; }
				}

				public bool DrawErrorBars {
					get { return this.drawErrorBars; }
				}
			}

			/// <summary>
			/// Draws the upper and lower whiskers from the point with width 1, plus end caps when
			/// enabled. A NaN value skips that side, and the error values are already device Y
			/// coordinates.
			/// </summary>
			private static void RenderErrorBarLines(LineRenderer lineRenderer, float x, float y, double yErrorUpper, double yErrorLower, ColorInfo drawingColor,
						ErrorBarsContext errorBarsCtx) {
					PointF start;
					PointF end;

					if (!double.IsNaN(yErrorUpper)) {
						start = new PointF(x, (float) yErrorUpper);
						end = new PointF(x, y);
						lineRenderer.AddLine(drawingColor, 1f, start, end);
						if (errorBarsCtx.ShowEndCaps) {
							PointF endCapXStart = new PointF(x - errorBarsCtx.EndCapSize, (float) yErrorUpper);
							PointF endCapXEnd = new PointF(x + errorBarsCtx.EndCapSize, (float) yErrorUpper);
							lineRenderer.AddLine(drawingColor, 1f, endCapXStart, endCapXEnd);
						}
					}
					if (!double.IsNaN(yErrorLower)) {
						start = new PointF(x, y);
						end = new PointF(x, (float) yErrorLower);
						lineRenderer.AddLine(drawingColor, 1f, start, end);
						if (errorBarsCtx.ShowEndCaps) {
							PointF endCapXStart = new PointF(x - errorBarsCtx.EndCapSize, (float) yErrorLower);
							PointF endCapXEnd = new PointF(x + errorBarsCtx.EndCapSize, (float) yErrorLower);
							lineRenderer.AddLine(drawingColor, 1f, endCapXStart, endCapXEnd);
						}
					}
			}

			/// <summary>
			/// Decides whether a marker label goes above the point. With a valid previous point it
			/// compares dx/dy slopes; example: before (0,10), current (1,5), after (2,10) give -0.2
			/// and 0.2, a local extremum, and a negative slopeBefore returns true.
			/// </summary>
			private static bool PlaceLabelOver(LinePoint currentPoint, bool nextPointValid, PointF nextPointCoordinates, LinePoint previousPoint) {
				if (!previousPoint.Valid) {
					if (!nextPointValid) {
						return true;
					}

					return nextPointCoordinates.Y >= currentPoint.Point.Y;
				}

				if (!nextPointValid) {
					return previousPoint.Point.Y >= currentPoint.Point.Y;
				}

				//
				// Determine whether to place the text at the top (over) or bottom of the labeled point.
				// Placing the text based on whether the point is a local minima or maxima
				//
				PointF before = previousPoint.Point;
				PointF current = currentPoint.Point;
				PointF after = nextPointCoordinates;

				float slopeBefore = (current.X - before.X)/(current.Y - before.Y);
				float slopeAfter = (after.X - current.X)/(after.Y - current.Y);

				if (slopeBefore*slopeAfter >= 0) {
					// same direction, we are not in a local minimum or maximum
					return (slopeBefore >= slopeAfter);
				}

				// We are in a local minimum or maximum
				return (slopeBefore < 0);
			}

			/// <summary>
			/// Draws markers for lines whose marked state matches marked, with one circle renderer
			/// for the whole pass.
			/// </summary>
			private void RenderMarkers(LineContext lineCtx, bool marked) {
				float markerSize = this.MarkerSize;
				bool breakOnEmpty = this.BreakOnEmpty;
				bool showMarkers = this.ShowMarkers;
				
				using (var markerRenderer = lineCtx.RenderContext.CreateMarkerRenderer(1000 * 1000, new Shape[] { new CircleShape("Circle") }, new RangeF(markerSize, markerSize))) {
					foreach (Line line in this.EnumerateLines(lineCtx, OptionalLineProperties.RowId, false)) {
						if (line.MarkedLine == marked) {
							RenderMarkersInLine(markerRenderer, line, markerSize, breakOnEmpty, showMarkers);
						}
					}
				}
			}

			/// <summary>
			/// With ShowMarkers, every valid point gets a marker in its marked or unmarked color.
			/// Otherwise only the ends of marked runs get one, in the marked color: for marks [no,
			/// yes, yes, no] markers go on points 1 and 2, and a marked last point also gets one.
			/// </summary>
			private static void RenderMarkersInLine(MarkerRenderer markerRenderer, Line line, float markerSize, bool breakOnEmpty, bool showMarkers) {
				int lineCount = line.Points.Count;
				float previousX = 0, previousY = 0;
				bool wasMarkedLine = false;

				markerRenderer.Color = line.LineMarkedColor;
				markerRenderer.Size = new SizeF(markerSize, markerSize);

				foreach (LinePoint linePoint in line.Points) {
					if (showMarkers) {
						if (linePoint.Valid) {
							markerRenderer.Color = linePoint.Marked ? line.LineMarkedColor : line.LineColor;
							markerRenderer.AddMarker(linePoint.X, linePoint.Y);
						}
					} else if (breakOnEmpty || linePoint.Valid) {
						if (linePoint.Marked && (!wasMarkedLine || linePoint.Index == lineCount - 1)) {
							markerRenderer.AddMarker(linePoint.X, linePoint.Y);
							wasMarkedLine = true;
						} else if (!linePoint.Marked && wasMarkedLine) {
							markerRenderer.AddMarker(previousX, previousY);
							wasMarkedLine = false;
						}
						previousX = linePoint.X;
						previousY = linePoint.Y;
					}
				}
			}

			/// <summary>
			/// Draws the lines whose marked state equals marked, with their error bars. Single
			/// points that form no segment are collected and drawn as circles afterwards. The
			/// result is true if any enumerated line is marked.
			/// </summary>
			private bool RenderLines(LineContext lineCtx, bool marked) {
				bool anyMarkedLines = false;
				ErrorBarsContext errorBarsCtx = new ErrorBarsContext(this);
				List<IEnumerable<LoneMarkerPoint>> loneMarkerPointses = new List<IEnumerable<LoneMarkerPoint>>();

				int lineWidth = this.LineWidth;
				bool showMarkers = this.ShowMarkers;
				bool breakOnEmpty = this.BreakOnEmpty;
				float markerSize = this.MarkerSize;

				using (LineRenderer lineRenderer = lineCtx.RenderContext.CreateLineRenderer(1000 * 1000, 100 * 1000, new RangeF(lineWidth, lineWidth), false)) {
					lineRenderer.SteppedLines = this.SteppedLines;
					OptionalLineProperties properties = OptionalLineProperties.RowId | OptionalLineProperties.ErrorBars;
					// Line label flags are requested only when line labels are shown, so the
					// enumeration records the line-label rows in the layout handle.
					if (this.ShowLineLabels) {
						properties |= OptionalLineProperties.LineLabel | OptionalLineProperties.LineLabelIndex;
					}

					foreach (Line line in this.EnumerateLines(lineCtx, properties, false)) {
						anyMarkedLines |= line.MarkedLine;
						if (line.MarkedLine == marked) {
							var loneMarkerPoints = RenderLine(lineRenderer, line, lineWidth, breakOnEmpty);

							if (errorBarsCtx.DrawErrorBars) {
								RenderLineErrorBars(lineRenderer, line, errorBarsCtx, showMarkers, breakOnEmpty);
							}
							
							loneMarkerPointses.Add(loneMarkerPoints);
						}
					}
				}

				//
				// Lines that don't have any connected points are called lone points and haven't been rendered by the line renderer.
				// Therefore, we need another renderer that handles rendering the lone points separately.
				//

				using (var markerRenderer = lineCtx.RenderContext.CreateMarkerRenderer(1000 * 1000, new Shape[] { new CircleShape("Circle") }, new RangeF(markerSize, markerSize))) {
					RenderLoneMarkers(loneMarkerPointses, markerRenderer, markerSize);
				}

				return anyMarkedLines;
			}

			private static void RenderLineErrorBars(LineRenderer lineRenderer, Line line, ErrorBarsContext errorBarsCtx, bool showMarkers, bool breakOnEmpty) {

				bool previousPointValid = false;
				foreach (LinePoint linePoint in line.Points) {
					if (linePoint.Valid) {
						bool nextPointValid = line.IsOffsetPointValid(linePoint.Index, 1);

						if ((showMarkers || linePoint.Marked) || previousPointValid || nextPointValid) {
							ColorInfo drawingColor = !errorBarsCtx.UseMarkerColorForErrorBars ? errorBarsCtx.FixedColor : linePoint.Marked ? line.LineMarkedColor : line.LineColor;
							RenderErrorBarLines(lineRenderer, linePoint.X, linePoint.Y, linePoint.UpperErrorBar, linePoint.LowerErrorBar, drawingColor,
								errorBarsCtx);
						}
					}

					if (linePoint.Valid || breakOnEmpty) {
						previousPointValid = linePoint.Valid;
					}
				}
			}

			/// <summary>
			/// Feeds points to the renderer and flushes a segment whenever the color must change. A
			/// segment between a marked and an unmarked point is drawn in the unmarked color.
			/// Flushes that produce no segment return the point, which the caller draws as a
			/// circle.
			/// </summary>
			private static IEnumerable<LoneMarkerPoint> RenderLine(LineRenderer lineRenderer, Line line, int lineWidth, bool breakOnEmpty) {
				bool wasValid = false;
				PointF previous = new PointF();
				bool wasMarked = false;
				ColorInfo drawingColor;
				List<LoneMarkerPoint> loneMarkerPoints = new List<LoneMarkerPoint>();

				
				foreach (LinePoint linePoint in line.Points) {
					// Without breakOnEmpty, invalid points are skipped and the renderer keeps
					// building across the gap. With it, the current run is flushed and the next
					// valid point starts a new one.
					if (!linePoint.Valid) {
						if (breakOnEmpty) {
							drawingColor = wasMarked ? line.LineMarkedColor : line.LineColor;

							PointF loneMarkerPoint;
							if (!lineRenderer.TryDrawLine(drawingColor, lineWidth, out loneMarkerPoint)) {
								loneMarkerPoints.Add(new LoneMarkerPoint(loneMarkerPoint, drawingColor));
							}
							wasValid = linePoint.Valid;
							previous = linePoint.Point;
						}
					} else {
						if (!wasValid) {
							wasMarked = linePoint.Marked;
						} else if (linePoint.Marked != wasMarked) {
							if (linePoint.Marked) {
								lineRenderer.AddLinePoint(linePoint.Point);
							}

							//
							// We want to be able to switch the color of an existing line dynamically, so in case
							// the marking changes on a line we draw the deiced line section and start a new.
							//
							drawingColor = wasMarked ? line.LineMarkedColor : line.LineColor;
							PointF loneMarkerPoint;
							if (!lineRenderer.TryDrawLine(drawingColor, lineWidth, out loneMarkerPoint)) {
								loneMarkerPoints.Add(new LoneMarkerPoint(loneMarkerPoint, drawingColor));
							}

							if (!linePoint.Marked) {
								lineRenderer.AddLinePoint(previous);
							}
							wasMarked = linePoint.Marked;
						}

						lineRenderer.AddLinePoint(linePoint.Point);

						wasValid = linePoint.Valid;
						previous = linePoint.Point;
					}
				}

				drawingColor = wasMarked ? line.LineMarkedColor : line.LineColor;
				PointF finalLoneMarkerPoint;
				if (!lineRenderer.TryDrawLine(drawingColor, lineWidth, out finalLoneMarkerPoint)) {
					loneMarkerPoints.Add(new LoneMarkerPoint(finalLoneMarkerPoint, drawingColor));
				}

				return loneMarkerPoints;
			}

			/// <summary>
			/// Finds the next valid point after pointIndex. With breakOnEmpty, the first invalid
			/// point stops the search and returns false; at the end of the line it returns false
			/// with empty coordinates.
			/// </summary>
			private static bool TryGetPointToDrawLineTo(Line line, int pointIndex, bool breakOnEmpty, out PointF coordinates) {
				int count = line.Points.Count;
				for (int i = pointIndex + 1; i < count; i++) {
					coordinates = line.Points.GetCoordinates(i);
					if (line.Points.IsValid(i)) {
						return true;
					}
					if (breakOnEmpty) {
						return false;
					}
				}
				coordinates = PointF.Empty;
				return false;
			}

			/// <summary>
			/// Draws every collected lone point as a marker in its own color, at the current marker
			/// size.
			/// </summary>
			private static void RenderLoneMarkers(IEnumerable<IEnumerable<LoneMarkerPoint>> loneMarkerPointses, MarkerRenderer markerRenderer, float markerSize) {
				foreach (IEnumerable<LoneMarkerPoint> loneMarkerPoints in loneMarkerPointses) {
					foreach (LoneMarkerPoint loneMarkerPoint in loneMarkerPoints) {
						markerRenderer.Color = loneMarkerPoint.Color;
						markerRenderer.Size = new SizeF(markerSize, markerSize);
						markerRenderer.AddMarker(loneMarkerPoint.X, loneMarkerPoint.Y);
					}
				}
			}

			/// <summary>
			/// Adds a highlight ring around every lone point so it matches the highlighted line.
			/// </summary>
			private void RenderLoneMarkersHighlight(Plot2dViewContext viewContext, RenderContext renderContext, IEnumerable<IEnumerable<LoneMarkerPoint>> loneMarkerPointses) {

				foreach (IEnumerable<LoneMarkerPoint> loneMarkerPoints in loneMarkerPointses) {
					foreach (LoneMarkerPoint loneMarkerPoint in loneMarkerPoints) {
						PointF markerCoords = new PointF(loneMarkerPoint.X, loneMarkerPoint.Y);
						RenderHighlightedMarker(viewContext, renderContext, markerCoords, loneMarkerPoint.Color, true, this.MarkerSize);
					}
				}
			}

			/// <summary>
			/// Copy of a lone point's position and color, taken so it stays valid after the
			/// flyweight moves on.
			/// </summary>
			private class LoneMarkerPoint {
				private readonly PointF point;
				private readonly ColorInfo color;

				public LoneMarkerPoint(PointF point, ColorInfo color) {
					this.point = point;
					this.color = color;
				}

				public float X {
					get { return this.point.X; }
				}

				public float Y {
					get { return this.point.Y; }
				}

				public ColorInfo Color {
					get { return this.color; }
				}
			}

			/// <summary>
			/// Builds the polyline of each connected run, inserting step corners for stepped lines,
			/// and draws the halo when a run ends. A run of one point draws nothing.
			/// </summary>
			private void RenderLineHighlight(Plot2dViewContext viewContext, RenderContext ctx, Line line) {
				List<PointF> lines = new List<PointF>();

				bool breakOnEmpty = this.BreakOnEmpty;
				bool steppedLines = this.SteppedLines;
				foreach (LinePoint linePoint in line.Points) {
					if (linePoint.Valid) {
						PointF otherPoint;
						bool otherPointValid = LineChartLayer.TryGetPointToDrawLineTo(line, linePoint.Index, breakOnEmpty, out otherPoint);

						lines.Add(linePoint.Point);
						if (otherPointValid) {
							if (steppedLines) {
								lines.Add(GetCorner(linePoint.Point, otherPoint));
							}
						} else {
							RenderHighlighting(viewContext, ctx, lines.ToArray());
							lines.Clear();
						}
					}
				}
			}

			/// <summary>
			/// A single highlighted point gets a highlighted marker and error bars, but nothing
			/// when that point is invalid. Otherwise the halo is drawn first and the line, lone
			/// points, markers and lone-point rings are redrawn on top.
			/// </summary>
			private void RenderHighlightedLine(Plot2dViewContext viewContext, RenderContext ctx, Line line) {
				ErrorBarsContext errorBarsCtx = new ErrorBarsContext(this);
				float markerSize = this.MarkerSize;
				List<IEnumerable<LoneMarkerPoint>> loneMarkerPointses = new List<IEnumerable<LoneMarkerPoint>>();

				int lineWidth = this.LineWidth;

				if (line.HighlightCount == 1) {
					foreach (LinePoint linePoint in line.Points) {
						if (linePoint.Highlighted) {
							if (!linePoint.Valid) {
								return;
							}

							ColorInfo drawingColor = linePoint.Marked ? line.LineMarkedColor : line.LineColor;

							using (LineRenderer lineRenderer = ctx.CreateLineRenderer(10 * 1000, 10 * 1000, new RangeF(lineWidth, lineWidth), true)) {
								ColorInfo errorBarColor = !errorBarsCtx.UseMarkerColorForErrorBars ? errorBarsCtx.FixedColor : linePoint.Marked ? line.LineMarkedColor : line.LineColor;
								RenderErrorBarLines(lineRenderer, linePoint.X, linePoint.Y, linePoint.UpperErrorBar, linePoint.LowerErrorBar, errorBarColor,
									errorBarsCtx);
							}
							RenderHighlightedMarker(viewContext, ctx, linePoint.Point, drawingColor, true, markerSize);

							return;
						}
					}
				} else {
					bool breakOnEmpty = this.BreakOnEmpty;
					bool showMarkers = this.ShowMarkers;
					using (LineRenderer lineRenderer = ctx.CreateLineRenderer(10 * 1000, 10 * 1000, new RangeF(lineWidth, lineWidth), true)) {
						lineRenderer.SteppedLines = this.SteppedLines;
						RenderLineHighlight(viewContext, ctx, line);
						IEnumerable<LoneMarkerPoint> loneMarkerPoints = RenderLine(lineRenderer, line, lineWidth, breakOnEmpty);
						if (errorBarsCtx.DrawErrorBars) {
							RenderLineErrorBars(lineRenderer, line, errorBarsCtx, showMarkers, breakOnEmpty);
						}
						loneMarkerPointses.Add(loneMarkerPoints);
					}

					//
					// Lines that don't have any connected points are called lone points and haven't been rendered by the line renderer.
					// Therefore, we need another renderer that handles rendering the lone points separately.
					//
					using (MarkerRenderer markerRenderer = ctx.CreateMarkerRenderer(10 * 1000, new Shape[] { new CircleShape("Circle") }, new RangeF(markerSize, markerSize))) {
						RenderLoneMarkers(loneMarkerPointses, markerRenderer, markerSize);
						RenderMarkersInLine(markerRenderer, line, markerSize, breakOnEmpty, showMarkers);
						RenderLoneMarkersHighlight(viewContext, ctx, loneMarkerPointses);
					}
				}
			}

			/// <summary>
			/// Builds the pick result for a hit line. When no marker was hit or markers are hidden,
			/// the whole line is described, preferring a where-clause selection. A marker hit with
			/// markers shown describes only that point's row.
			/// </summary>
			private void CreateMarkerDetails(Plot2dViewContext viewContext, Plot2dPickInfo pickInfo, IndexSet lineRows, int hitIndex) {
				var bounds = new RectangleF(pickInfo.Position, new SizeF(1f, 1f));
				LineMarker marker = null;
				WholeLineMarker wholeLineMarker = null;

				DataView2WithHierarchies view = this.PlotDataModel.View;
				int rowCount = view.GetRowCount();

				DetailsCursor detailsCursor;

				// A marker hit still counts as a whole-line hit when markers are hidden.
				bool iterateOverWholeLine = hitIndex < 0 || !this.ShowMarkers;

				PlotDataConfiguration plotDataConfiguration = this.DataConfiguration;
				bool hasFilteringRules = plotDataConfiguration.RuleDefinitionConfiguration.RuleDefinitions.Any(d => d.IsFilterRule);

				// Despite its name, lineClauseComplexity holds a row index: the hit marker's row,
				// or the line's first row when no marker was hit. It picks the row used for the
				// where clause and for the details.
				int lineClauseComplexity = hitIndex;
				bool exceededComplexity = false;
				if (iterateOverWholeLine) {
					string id = this.PlotDataModel.GetTupleId(lineRows.First, "X", "Y");
					if (hasFilteringRules) {
						marker = new LineMarker(lineRows, bounds, view, id);
					}
					if (lineClauseComplexity == -1) {
						lineClauseComplexity = lineRows.First;
					}
					
					Selection selection = this.LineWhereClause(lineClauseComplexity, view, out exceededComplexity, out var lineComplexity);
					if (!exceededComplexity && selection != null) {
						selection = view.AddTrellisExpression(selection, lineClauseComplexity, plotDataConfiguration, GetFilteringSelection, out lineComplexity);
						bool allMarked = view.IsAllMarked(lineRows);
						wholeLineMarker = new WholeLineMarker(selection, lineRows, view.GetLowLevelId(), bounds, allMarked, id);
					} else {
						marker = new LineMarker(lineRows, bounds, view, id);
					}
					
				} else {
					IndexSet rowIndexes = new IndexSet(rowCount, false);
					rowIndexes.AddIndex(hitIndex);
					string id = this.lineChart.PlotDataModel.GetTupleId(hitIndex);
					marker = new LineMarker(rowIndexes, bounds, view, id);
				}

				DataRowCursorBuilder filterCursorBuilder = new DataRowCursorBuilder(view);
				filterCursorBuilder.WhereRow(lineClauseComplexity);
				// A point hit uses all detail generators. A line hit uses only the line-by and
				// color items, since those values are shared by the whole line.
				if (hitIndex >= 0) {
					detailsCursor = new DetailsCursor(this.Details.GetDetailGenerators(filterCursorBuilder));
					detailsCursor.ViewContext = viewContext;
				} else {
					List<DetailsRetriever> detailGenerators = new List<DetailsRetriever>();
					if (this.LineByAxis != null) {
						DetailItem lineByDetailItem = this.Details.GetDetailItem(this.LineByAxis.Name);
						detailGenerators.AddRange(lineByDetailItem.GetDetailGenerators(filterCursorBuilder));
					}
					if (this.ColorAxis != null) {
						DetailItem colorDetailItem = this.Details.GetDetailItem(this.ColorAxis.Name);
						detailGenerators.AddRange(colorDetailItem.GetDetailGenerators(filterCursorBuilder));
					}
					detailsCursor = new DetailsCursor(detailGenerators);
				}

				// wholeLineMarker is used only when it was created above and there are no filter
				// rules; otherwise the row marker is used.
				if (wholeLineMarker != null && !hasFilteringRules) {
					// Add the selection based details.
					detailsCursor.ForAll(filterCursorBuilder, wholeLineMarker.Details.Add);
					pickInfo.SetResult(wholeLineMarker);
				} else {
					// Add the marking based details.
					detailsCursor.ForAll(filterCursorBuilder, marker.Details.Add);
					pickInfo.SetResult(marker);
				}
			}

			/// <summary>
			/// Rows left after the enclosing visualization's filtering, supplied lazily to
			/// where-clause builders.
			/// </summary>
			private Selection GetFilteringSelection() {
				return this.lineChart.PlotDataModel.Context.GetAncestor<Visualization>().Data.GetFilteredRows();
			}

			/// <summary>
			/// Builds a base-table selection for the line containing rowIndex from its categorical
			/// line-by and color values. The subset filtering is applied on top. The result is null
			/// when the view has no __Subset__ column or when no IN clause could be built.
			/// </summary>
			private Selection LineWhereClause(int rowIndex, DataView2WithHierarchies view, out bool exceedsLimit, out int markingComplexity) {
				var dataConf = this.DataConfiguration;


				var rowView = new DataRowCursorBuilder(view);
				DataTable table = this.PlotDataModel.BaseTable;
				exceedsLimit = false;
				rowView.WhereRow(rowIndex);
				List<AxisExpressionParsed> axisExps = new List<AxisExpressionParsed>();
				List<DataType> dataTypes = new List<DataType>();
				if (this.LineByAxis != null) {
					if (dataConf.HasCategoricalAxis(this.LineByAxis.Name)) {
						PlotDataAxisConfiguration lineByConf = dataConf.GetAxisConfiguration(this.LineByAxis.Name);
						view.GetCursorExpressionAndDataType(table, rowView, dataTypes, axisExps, lineByConf);
					}
				}

				if (this.ColorAxis != null) {
					if (dataConf.HasCategoricalAxis(this.ColorAxis.Name)) {
						PlotDataAxisConfiguration colorByConf = dataConf.GetAxisConfiguration(this.ColorAxis.Name);
						view.GetCursorExpressionAndDataType(table, rowView, dataTypes, axisExps, colorByConf);
					}
				}

				Selection selection = null;
				// When the row cannot be read, the selection starts as the full table.
				if (!rowView.IsValid) {
					selection = Selection.CreateFull();
				} else {
					string tupleIn = DataView2.BuildTuplesIn(rowView, axisExps, dataTypes, table, out markingComplexity);

					Dictionary<string, Selection> selections = new Dictionary<string, Selection>();

					DataView2.AddFilteringSelection(axisExps, this.GetFilteringSelection, selections);

					if (!String.IsNullOrEmpty(tupleIn)) {
						selection = Selection.CreateFromQuery(tupleIn, table, selections, markingComplexity);
					}
				}

				IDataColumn subsetColumn;
				// Without a __Subset__ column no selection is returned and the complexity is 0.
				// This is the only way the method returns null with exceedsLimit false.
				if ( !view.TryGetColumn("__Subset__", out subsetColumn) ) {
					markingComplexity = 0;
					return null;
				}

				var nameCursor = rowView.Create<string>(subsetColumn);
				using (var cursor = rowView.Build()) {
					cursor.MoveNext();
					string subsetName = nameCursor.CurrentValue;
					foreach (var plotDataSelectionConfiguration in dataConf.SelectionConfigurations) {
						if (plotDataSelectionConfiguration.Name.Equals(subsetName)) {
							// Ensure the filtering selection is applied.
							string tmp;
							selection = view.Context.GetAncestor<Visualization>().AddFiltering(selection, plotDataSelectionConfiguration, out tmp);
							break;
						}
					}
				}

				// A null selection counts as exactly the limit, so it is always reported as
				// exceeding. With a limit of 100, a complexity of 99 passes and 100 fails.
				markingComplexity = selection != null
					? selection.SelectionComplexity
					: table.Capabilites.MarkingWhereClauseLimit;
				exceedsLimit = markingComplexity >= table.Capabilites.MarkingWhereClauseLimit;
				return selection;
			}

			/// <summary>
			/// Draws the line three times with round caps: halo, box color, then secondary color,
			/// each thinner. Line width 3 gives pens of 9, 7 and 5. Fewer than two points draw
			/// nothing.
			/// </summary>
			private void RenderHighlighting(Plot2dViewContext viewContext, RenderContext ctx,
			                                       PointF[] points) {
				if (points.Length < 2)
					return;

				Box box = viewContext.ContainerBox;
				using (SfPen penHalo = new SfPen(box.SecondaryColor.ToColor(), (float)(LineWidth + 6))) {
					using (SfPen penRed = new SfPen(box.Color.ToColor(), (float)(LineWidth + 4))) {
						using (SfPen penWhite = new SfPen(box.SecondaryColor.ToColor(), (float)(LineWidth + 2))) {
							penHalo.StartCap = penHalo.EndCap = Elteno.Dxp.Drawing.Enums.SfLineCap.Round;
							penRed.StartCap = penRed.EndCap = Elteno.Dxp.Drawing.Enums.SfLineCap.Round;
							penWhite.StartCap = penWhite.EndCap = Elteno.Dxp.Drawing.Enums.SfLineCap.Round;
							penHalo.MiterLimit = penRed.MiterLimit = penWhite.MiterLimit = 1.1f;
							ctx.DrawLines(penHalo, points);
							ctx.DrawLines(penRed, points);
							ctx.DrawLines(penWhite, points);
						}
					}
				}
			}

			/// <summary>
			/// Fills the marker circle. When highlighted, it adds a ring 3 units outside the
			/// marker, drawn with a 3-wide halo pen and then a thin pen in the box color.
			/// </summary>
			private static void RenderHighlightedMarker(Plot2dViewContext viewContext, RenderContext ctx,
			                                            PointF linePoint, ColorInfo color, bool highlighted, float markerSize) {
				var bounds = new RectangleF(linePoint.X - markerSize / 2, linePoint.Y - markerSize / 2, markerSize, markerSize);
				ctx.FillEllipse(color, bounds);

				if (highlighted) {
					Box box = viewContext.ContainerBox;
					using (SfPen penHalo = new SfPen(box.SecondaryColor.ToColor(), 3))
					using (SfPen penRed = new SfPen(box.Color.ToColor())) {
						RectangleF outline = bounds;
						outline.Inflate(3, 3);
						ctx.DrawEllipse(penHalo, outline);
						ctx.DrawEllipse(penRed, outline);
					}
				}
			}

			/// <summary>
			/// Corner of a step: move horizontally to the end X at the start Y, then vertically.
			/// From (0,10) to (5,20) the corner is (5,10).
			/// </summary>
			private static PointF GetCorner(PointF start, PointF end) {
				return new PointF(end.X, start.Y);
			}

			/// <summary>
			/// Walks the panel's rows, optionally limited to lineRows and to interactive rows, and
			/// groups consecutive rows with the same feature index into one reused Line that is
			/// yielded. Each line's points are mapped and sorted before it is yielded. When the
			/// walk completes, the line-label rows are written to the layout handle.
			/// </summary>
			private IEnumerable<Line> EnumerateLines(LineContext lineCtx, OptionalLineProperties properties, bool onlyInteractive, IndexSet highlighted = null) {
				DataView2WithHierarchies view = this.PlotDataModel.View;
				IndexSet panelRows = lineCtx.Panel.GetRowsAsSelection(view);
				if (lineCtx.LineRows != null)
					panelRows = IndexSet.And(panelRows, lineCtx.LineRows);
				DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view);
				ScaleAxis yAxis = this.YAxis;
				// Error bars are read only when requested, present, visible and not under
				// individual scaling.
				bool includeErrorBars = (properties & OptionalLineProperties.ErrorBars) != 0 && yAxis.HasErrorBars &&
				                        yAxis.ErrorBars.IsVisible && !this.ShowIndividualScaling;

				CategoricalRowMapper xMapper = this.XAxis.RowMapper as CategoricalRowMapper;
				// Points are reordered by category index only when X uses a sorted categorical
				// mapper.
				bool sortPoints = xMapper != null && xMapper.IsSorted;
				bool useLineLabelIndex = (properties & OptionalLineProperties.LineLabelIndex) != 0;
				bool calculateLineLabelIndex = useLineLabelIndex && this.ShowLineLabels;

				bool showMarkers = this.ShowMarkers;
				bool breakOnEmpty = this.BreakOnEmpty;
				bool individualScaling = this.ShowIndividualScaling;
				LabelVisibility labelVisibility = this.LabelVisibility;
				int maxNumberOfLabels = this.MaxNumberOfLabels;

				// The capacity is the panel row count, enough for any single line in the panel.
				Line line = new Line(panelRows.Count);

				double maxY = double.MinValue;
				double minY = double.MaxValue;
				int labelRowIndex = -1;
				int lastVisibleRowIndex = -1;
				IndexSet lineLabelIndex = null;
				Dictionary<int, Range> individualScaleRange = new Dictionary<int, Range>();
				RectangleF clipArea = lineCtx.Panel.OuterBounds;

				IDataRowCompatibleCursor<Pair<float, float>> coordinateCursor = Plot2dPanelCursor.CreateCursor(lineCtx.Panel, false, cursorBuilder, null, view);

				ExpressionCursor<double> yValueCursor = null;
				// Under individual scaling the raw Y values are read so each line can be scaled to
				// its own minimum and maximum.
				if (individualScaling && this.YAxis.RowMapper.TryCreateTransformedNumericCursor(out var exxCursorBuilder)) {
					yValueCursor = cursorBuilder.Create(exxCursorBuilder);
				}

				
				IDataRowCompatibleCursor<ColorInfo> unmarkedColorInfoCursor = this.ColorAxis.CreateColorCursor(lineCtx.Panel.IsTrellising, lineCtx.Panel.TrellisFeatureIndex, cursorBuilder);

				ExpressionCursor<int> featureIndexCursor = null;
				// Without a Feature_Feature column the whole panel becomes one line with feature
				// index 0.
				if (view.TryGetColumn("Feature_Feature", out var featureIndexColumn)) {
					featureIndexCursor = cursorBuilder.Create<int>(featureIndexColumn);
				}

				ExpressionCursor<bool> markingCursor = cursorBuilder.Create<bool>(view.GetColumn(PlotDataModel.MarkingColumnName));
				IDataRowCompatibleCursor<int> categoryIndicesCursor = null;
				if (sortPoints) {
					categoryIndicesCursor = xMapper.CreateCategoryIndicesCursor(cursorBuilder);
				}

				IDataRowCompatibleCursor<float> errorBarUpperCursor = null;
				IDataRowCompatibleCursor<float> errorBarLowerCursor = null;
				if (includeErrorBars) {
					ExpressionCursor<double> upperCursor = this.YAxis.ErrorBars.CreateUpperErrorCursor(cursorBuilder);
					if (upperCursor != null) {
						errorBarUpperCursor = Plot2dPanelCursor.CreateYErrorCursor(lineCtx.Panel, upperCursor, cursorBuilder);
					}
					ExpressionCursor<double> lowerCursor = this.YAxis.ErrorBars.CreateLowerErrorCursor(cursorBuilder);
					if (lowerCursor != null) {
						errorBarLowerCursor = Plot2dPanelCursor.CreateYErrorCursor(lineCtx.Panel, lowerCursor, cursorBuilder);
					}
				}
				
				ExpressionCursor<int> yFeatureCursor = null;
				if ( lineCtx.Panel.YDeviceMappers != null && 
				     view.TryGetColumn("Feature_Y",out var yFeatureColumn)) {
					yFeatureCursor = cursorBuilder.Create<int>(yFeatureColumn);
				}

				int? featureIndex = null;
				// The where clause must be set before any cursor reads values, which happens only
				// after Build.
				cursorBuilder.Where(panelRows);
				if (onlyInteractive) {
					VisualizationData.WhereInteractive(cursorBuilder, view);
				}

				if (useLineLabelIndex) {
					lineLabelIndex = new IndexSet(view.GetRowCount(), false);
				}

				ExpressionCursor<int> rowIndexCursor = null;
				if ((properties & OptionalLineProperties.RowId) != 0) {
					rowIndexCursor = cursorBuilder.CreateRowIndex();
				}

				IDataRowCompatibleCursor<string> markerLabelCursor = null;
				if ((properties & OptionalLineProperties.MarkerLabels) != 0 && !this.YAxis.PlotExpression.IsEmpty) {
					IDataColumn yColumn = this.YAxis.Column;
					// Marker label text is the Y axis value formatted by its own cursor. There is
					// none without a Y expression, without a Y column, or for the column type
					// excluded here.
					if (yColumn != null && (int)yColumn.Properties.ColumnType != 128) {
						markerLabelCursor = this.YAxis.CreateFormattedCursor(cursorBuilder);
					}
				}

				using (DataRowCursor2 cursor = cursorBuilder.Build()) {
					DeviceMapper yMapper = lineCtx.Panel.YDeviceMapper;

					ColorEffect unmarkedEffect = this.GetUnmarkedEffect(lineCtx.Panel.ViewContext.ContainerBox);
					ColorEffect markedEffect = this.MarkedEffect;
					while (cursor.MoveNext()) {
						// Each Y feature may have its own device mapper when the panel has several
						// Y scales.
						if (yFeatureCursor != null && lineCtx.Panel.YDeviceMappers != null) {
							yMapper = lineCtx.Panel.YDeviceMappers[yFeatureCursor.CurrentValue];
						}

						ColorInfo color = unmarkedColorInfoCursor.CurrentValue;

						// A change of feature index ends the current line. It is mapped, sorted,
						// its label row is recorded, and then it is yielded before the buffer is
						// reset for the new feature.
						if (featureIndexCursor != null && featureIndex != featureIndexCursor.CurrentValue) {
							if (featureIndex.HasValue) {
								Range yRange = new Range(minY, maxY);

								// The range is taken before min and max are reset, so the line
								// keeps its own extent, for example 10 to 30.
								if ( individualScaling && yMapper != null) {
									line.Points.ConvertDataValuesToIndividuallyMappedScreenCoordinates(yMapper, yRange);
									minY = double.MaxValue;
									maxY = double.MinValue;
								}
								if (sortPoints) {
									line.Sort();
								}

								if (useLineLabelIndex) {
									labelRowIndex = GetLastVisiblePoint(line, clipArea, showMarkers, breakOnEmpty);
								}

								// A row carries the line label only when visibility allows it:
								// All, or Marked with a marked line. The same row is recorded only
								// once, together with the line's scaling range for
								// GenerateLineLabels.
								if (labelRowIndex != -1 && calculateLineLabelIndex && (labelVisibility == LabelVisibility.All || (labelVisibility == LabelVisibility.Marked && line.MarkedLine)) && !lineLabelIndex[labelRowIndex]) {
									lineLabelIndex.AddIndex(labelRowIndex);
									individualScaleRange.Add(labelRowIndex, yRange);
								}

								// The same Line instance is yielded every time; the caller must
								// finish with it before the next iteration resets it.
								yield return line;

								line.Points.Clear();
							}

							featureIndex = featureIndexCursor.CurrentValue;
							if ( unmarkedColorInfoCursor != null ) {
								// Start the new line
								line.StartLine(featureIndex.Value, unmarkedEffect.ApplyEffect(color), markedEffect.ApplyEffect(color));
							}
						}

						if (featureIndexCursor == null && !featureIndex.HasValue) {
							featureIndex = 0;
							if (unmarkedColorInfoCursor != null) {
								line.StartLine(featureIndex.Value, unmarkedEffect.ApplyEffect(color), markedEffect.ApplyEffect(color));
							}
						}

						//
						// Handle the marking.
						//
						int sortIndex = categoryIndicesCursor?.CurrentValue ?? -1;

						// Validity comes from the coordinate cursor. An invalid row still becomes
						// a point, so breaks and row indexes are kept.
						bool valid = coordinateCursor.IsCurrentValueValid;
						bool pointHighlighted = false;
						if (rowIndexCursor != null && highlighted != null) {
							pointHighlighted = highlighted[rowIndexCursor.CurrentValue];

							if (pointHighlighted) {
								line.IncrementHighlightCount();
							}
						}

						var rowIndex = rowIndexCursor?.CurrentValue ?? -1;

						//
						// Handle the y.
						//
						if (valid) {
							float upper = float.NaN;
							float lower = float.NaN;
							if (includeErrorBars) {
								if (errorBarUpperCursor != null && errorBarUpperCursor.IsCurrentValueValid) {
									upper = errorBarUpperCursor.CurrentValue;
								}
								if (errorBarLowerCursor != null && errorBarLowerCursor.IsCurrentValueValid) {
									lower = errorBarLowerCursor.CurrentValue;
								}
							}

							float drawingX = coordinateCursor.CurrentValue.First;

							if (individualScaling && yValueCursor != null) {
								//
								// Add a point in data coordinates. We recalculate the screen coordinates
								// down below.
								//
								double yCoordinate = yValueCursor.CurrentValue;
								// yCoordinate is a double, so the data-value overload is used.
								// Screen Y is filled in later from this line's minimum and
								// maximum, which are tracked here.
								line.Points.AddLinePoint(drawingX, yCoordinate, rowIndex, sortIndex, upper, lower, markingCursor.CurrentValue, pointHighlighted);
								maxY = Math.Max(maxY, yCoordinate);
								minY = Math.Min(minY, yCoordinate);
							} else {
								float drawingY = coordinateCursor.CurrentValue.Second;
								line.Points.AddLinePoint(drawingX, drawingY, rowIndex, sortIndex, upper, lower, markingCursor.CurrentValue, pointHighlighted);
							}


							if (markerLabelCursor != null && (labelVisibility == LabelVisibility.All || (labelVisibility == LabelVisibility.Marked && markingCursor.CurrentValue))) {
								// Once a line holds MaxNumberOfLabels marker labels, the label
								// cursor is dropped. From then on no point in this enumeration, on
								// this line or any later one, gets marker text.
								if (line.MarkerLabels.Count < maxNumberOfLabels) {
									line.MarkerLabels.Add(line.Points.Count - 1, markerLabelCursor.CurrentValue);
								} else {
									markerLabelCursor = null;
								}
							}

							if (markingCursor.CurrentValue) {
								line.MarkedLine = true;
							}

							if (useLineLabelIndex) {
								// If this point is within the line area on X then set this as a valid label index.
								if (clipArea.Right > drawingX && clipArea.Left < drawingX) {
									if ( lastVisibleRowIndex != -1 || showMarkers || markingCursor.CurrentValue ) {
										labelRowIndex = rowIndex;
									}
									lastVisibleRowIndex = rowIndex;
								} else if (lastVisibleRowIndex != -1) {
									labelRowIndex = lastVisibleRowIndex;
								}
							}
						} else {
							// Under breakOnEmpty an invalid point resets the visible-row tracking,
							// because the line is broken there.
							line.Points.AddLinePoint(rowIndex, sortIndex, pointHighlighted);
							
							if (breakOnEmpty) {
								lastVisibleRowIndex = -1;
							}
						}
					}

					// The last line is finished the same way as the others: scaled, sorted, given
					// its label row, and yielded. With no rows at all, one empty line is still
					// yielded.
					if ( individualScaling && yMapper != null ) {
						line.Points.ConvertDataValuesToIndividuallyMappedScreenCoordinates(yMapper, new Range(minY,maxY));
					}

					if ( sortPoints ) {
						line.Sort();
					}

					if (useLineLabelIndex) {
						labelRowIndex = GetLastVisiblePoint(line, clipArea, showMarkers, breakOnEmpty);
					} 

					if (labelRowIndex != -1 && calculateLineLabelIndex && (labelVisibility == LabelVisibility.All || (labelVisibility == LabelVisibility.Marked && line.MarkedLine)) && !lineLabelIndex[labelRowIndex]) {
						lineLabelIndex.AddIndex(labelRowIndex);
						individualScaleRange.Add(labelRowIndex, new Range(minY,maxY));
					}
					yield return line;
				}

				// This code runs only after the caller has enumerated past the last line. A caller
				// that stops early leaves the earlier line-label rows in the handle.
				using (var handle = lineCtx.ViewContext.LayoutItemsHandle) {
					if (handle != null && useLineLabelIndex) {
						handle.Value.LineLabelIndices = lineLabelIndex;
						handle.Value.LineIndividualPercentageScalingRange = individualScaleRange;
					}
				}
			}

			/// <summary>
			/// Scans backwards for the label point: the last valid point inside bounds that has a
			/// marker, is marked, or has a valid earlier neighbour. For points A, B, a gap, D, with
			/// no markers and breakOnEmpty, D is isolated and B's row is returned. It returns -1
			/// when nothing qualifies.
			/// </summary>
			private static int GetLastVisiblePoint(Line line, RectangleF outerBounds, bool showMarkers, bool breakOnEmpty) {
				int selectedIndex = -1;
				bool foundValidPoint = false;
				for (int i = line.Points.Count - 1; i >= 0; i--) {
					int rowIndex = line.Points.GetRowIndex(i);

					if (line.Points.IsValid(i)) {
						if (foundValidPoint) {
							return selectedIndex;
						}
						if (outerBounds.Contains(line.Points.GetCoordinates(i))) {
							selectedIndex = rowIndex;
							foundValidPoint = true;
							if (showMarkers || line.Points.IsMarked(i)) {
								return selectedIndex;
							}
						}
					} else if (breakOnEmpty) {
						foundValidPoint = false;
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// Bundles the view context, render context, panel and optional row filter passed into one
		/// layer call.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class LineContext {
			private readonly RenderContext ctx;
			private readonly Plot2dPanel panel;
			private readonly Plot2dViewContext viewContext;
			private readonly IndexSet lineRows;

			public LineContext(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet lineRows) {
				this.viewContext = viewContext;
				this.ctx = ctx;
				this.panel = panel;
				this.lineRows = lineRows;
			}

			public RenderContext RenderContext {
				get { return this.ctx; }
			}

			public Plot2dPanel Panel {
				get { return this.panel; }
			}

			public Plot2dViewContext ViewContext {
				get { return this.viewContext; }
			}

			public IndexSet LineRows {
				get { return this.lineRows; }
			}
		}

		/// <summary>
		/// Pick result that marks an explicit set of view rows. The markable table is the view the
		/// rows belong to.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class LineMarker : IPlotDetails, IVisualizationTableSelectionProvider {
			private readonly IndexSet rows;
			private readonly RectangleF bounds;
			private readonly DataView2 markableTable;
			private readonly string id;
			private List<IPlotDetail> details;

			public LineMarker(IndexSet rows, RectangleF bounds, DataView2 markableTable, string id) {
				this.rows = rows;
				this.bounds = bounds;
				this.markableTable = markableTable;
				this.id = id;
			}

			public RectangleF Bounds {
				get { return this.bounds; }
			}

			/// <summary>
			/// The detail list is created on first access and then filled by CreateMarkerDetails.
			/// </summary>
			public IList<IPlotDetail> Details {
				get {
					if (this.details == null) {
						this.details = new List<IPlotDetail>();
					}
					return this.details;
				}
			}

			public string Id {
				get { return this.id; }
			}

			public IMarkableTable MarkableTable {
				get { return this.markableTable; }
			}

			public IndexSet Rows {
				get { return this.rows; }
			}
		}

		/// <summary>
		/// Pick result that marks a whole line through a base-table selection and also keeps the
		/// view rows it came from.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class WholeLineMarker : IPlotDetails, IBaseTableSelectionProvider {
			private readonly Selection selection;
			private readonly RectangleF bounds;
			private readonly bool allItemsInSelectionAreMarked;
			private readonly string id;
			private List<IPlotDetail> details;
			private readonly Selection highlightSelection;
			private readonly IndexSet rows;

			public WholeLineMarker(Selection selection, IndexSet rows, Elteno.Dxp.Data.Cxx.CxxTableId tableId, RectangleF bounds, bool allItemsInSelectionAreMarked, string id) {
				this.selection = selection;
				this.rows = rows;
				// The highlighting selection combines the where clause with the line's row set for
				// the given table.
				this.highlightSelection = Selection.CreateWithIndexSet(selection, rows, tableId, null);
				this.bounds = bounds;
				this.allItemsInSelectionAreMarked = allItemsInSelectionAreMarked;
				this.id = id;
			}

			public RectangleF Bounds {
				get { return this.bounds; }
			}

			public IList<IPlotDetail> Details {
				get {
					if (this.details == null) {
						this.details = new List<IPlotDetail>();
					}
					return this.details;
				}
			}

			public string Id {
				get { return this.id; }
			}


			public Selection MarkingSelection {
				get { return this.selection; }
			}

			public IndexSet MarkingIndexSet {
				get { return this.rows; }
			}


			public Selection HighlightingSelection {
				get { return highlightSelection; }
			}

			public bool AllItemsInSelectionAreMarked {
				get { return this.allItemsInSelectionAreMarked; }
			}
		}
	}
}
