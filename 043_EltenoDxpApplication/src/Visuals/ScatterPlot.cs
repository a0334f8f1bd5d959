using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A scatter plot: one marker per row (or per group of the marker-by axis) placed by its X and
	/// Y values, with color, size, shape, rotation and labels set by further axes, and optional
	/// fitting models (curves) and reference lines.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[Elteno.Dxp.Application.Tools.ToolContext]
	[PersistenceVersion(2, 0)]
	public sealed class ScatterPlot : TrellisVisualization, IHasScatterLayer, IFittingModelHost, IColorRuleVisualization, IColorAxis
	{
		/// <summary>
		/// The markers, axes and labels of the plot; layout, rendering, picking and marking are
		/// forwarded to this layer.
		/// </summary>
		private readonly ScatterLayer scatterLayer;

		private readonly ScatterPlotDetails details;

		private readonly FittingModelCollection fittingModels;

		ScatterPlot() : base()
		{
			CreateReadOnlyProperty(PrivatePropertyNames.ScatterLayer, new ScatterLayer(), out scatterLayer);
			CreateReadOnlyProperty(PrivatePropertyNames.Details, new ScatterPlotDetails(), out details);
			CreateReadOnlyProperty(PrivatePropertyNames.FittingModels, new FittingModelCollection(), out fittingModels);

			Init();

			// Continuous X and Y axes place each marker by its values.
			this.scatterLayer.XAxis.AxisMode = AxisMode.Continuous;
			this.scatterLayer.YAxis.AxisMode = AxisMode.Continuous;
			this.scatterLayer.AddDetails(this);

			InitLegendItems();
		}

		/// <summary>
		/// Deserialization restores the layer, details and fitting models in place of creating
		/// them, then runs the same Init as the normal constructor.
		/// </summary>
		ScatterPlot(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ScatterLayer, out scatterLayer);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FittingModels, out fittingModels);

			Init();
		}

		/// <summary>
		/// Shared by both constructors, so the event relays are also set up after deserialization.
		/// The relays raise changes of the layer's properties as this plot's properties of the same
		/// name, which only forward to the layer.
		/// </summary>
		void Init()
		{
			this.scatterLayer.Init();
			this.CreateEventRelay(PropertyNames.MarkerClass, MarkerClassTrigger, EventRelayMode.DoNotPropagateViewEvents);
			this.CreateEventRelay(PropertyNames.MarkerSize, MarkerSizeTrigger, EventRelayMode.DoNotPropagateViewEvents);
			this.CreateEventRelay(PropertyNames.XJitter, XJitterTrigger, EventRelayMode.DoNotPropagateViewEvents);
			this.CreateEventRelay(PropertyNames.YJitter, YJitterTrigger, EventRelayMode.DoNotPropagateViewEvents);
		}

		static readonly StatelessDependencyDeclarer MarkerClassTrigger = node => Trigger.CreatePropertyTrigger(((ScatterPlot)node).ScatterLayer, ScatterLayer.PropertyNames.MarkerClass);

		static readonly StatelessDependencyDeclarer MarkerSizeTrigger = node => Trigger.CreatePropertyTrigger(((ScatterPlot)node).ScatterLayer, ScatterLayer.PropertyNames.MarkerSize);

		static readonly StatelessDependencyDeclarer XJitterTrigger = node => Trigger.CreatePropertyTrigger(((ScatterPlot)node).ScatterLayer, ScatterLayer.PropertyNames.XJitter);

		static readonly StatelessDependencyDeclarer YJitterTrigger = node => Trigger.CreatePropertyTrigger(((ScatterPlot)node).ScatterLayer, ScatterLayer.PropertyNames.YJitter);

		/// <summary>
		/// The names of the properties of this class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : TrellisVisualization.PropertyNames
		{
			/// <summary>
			/// The name of the <see cref="MarkerClass"/> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName MarkerClass = CreatePropertyName("MarkerClass");

			/// <summary>
			/// The name of the <see cref="MarkerSize"/> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName MarkerSize = CreatePropertyName("MarkerSize");

			/// <summary>
			/// The name of the <see cref="XJitter"/> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName XJitter = CreatePropertyName("XJitter");

			/// <summary>
			/// The name of the <see cref="YJitter"/> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName YJitter = CreatePropertyName("YJitter");

			/// <summary>
			/// For internal use only.
			/// </summary>
			protected PropertyNames() : base() { }
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName ScatterLayer = CreatePropertyName("ScatterLayer");
			public static readonly PropertyName Details = CreatePropertyName("Details");
			public static readonly PropertyName FittingModels = CreatePropertyName("FittingModels");
		}

		/// <summary>
		/// Gets the layer that draws the markers.
		/// </summary>
		internal ScatterLayer ScatterLayer
		{
			get { return this.scatterLayer; }
		}

		ScatterLayer IHasScatterLayer.ScatterLayer
		{
			get { return this.scatterLayer; }
		}

		/// <summary>
		/// Gets the X axis.
		/// </summary>
		[ApiVersion("2.0")]
		public ScaleAxis XAxis
		{
			get { return this.scatterLayer.XAxis; }
		}

		/// <summary>
		/// Gets the Y axis.
		/// </summary>
		[ApiVersion("2.0")]
		public ScaleAxis YAxis
		{
			get { return this.scatterLayer.YAxis; }
		}

		/// <summary>
		/// Gets the axis that colors the markers.
		/// </summary>
		[ApiVersion("2.0")]
		public ColorAxis ColorAxis
		{
			get { return this.scatterLayer.ColorAxis; }
		}

		/// <summary>
		/// Gets the axis that sizes the markers.
		/// </summary>
		[ApiVersion("2.0")]
		public SizeAxis SizeAxis
		{
			get { return this.scatterLayer.SizeAxis; }
		}

		/// <summary>
		/// Gets the axis that gives the markers their shapes.
		/// </summary>
		[ApiVersion("2.0")]
		public ShapeAxis ShapeAxis
		{
			get { return this.scatterLayer.ShapeAxis; }
		}

		/// <summary>
		/// Gets the axis whose groups each become one marker.
		/// </summary>
		[ApiVersion("2.0")]
		public GroupByAxis MarkerByAxis
		{
			get { return this.scatterLayer.MarkerByAxis; }
		}

		/// <summary>
		/// Gets the axis that rotates the markers.
		/// </summary>
		internal MarkerRotationAxis RotationAxis
		{
			get { return this.scatterLayer.MarkerRotationAxis; }
		}

		/// <summary>
		/// Gets the axis that orders the drawing of the markers.
		/// </summary>
		[ApiVersion("2.0")]
		public OrderByAxis DrawingOrderAxis
		{
			get { return this.scatterLayer.DrawingOrderAxis; }
		}

		/// <summary>
		/// Gets the pie marker settings, used when the markers are drawn as pies.
		/// </summary>
		[ApiVersion("2.0")]
		public PieMarker PieMarker
		{
			get { return this.scatterLayer.PieMarker; }
		}

		/// <summary>
		/// Gets the line connection drawn between the markers.
		/// </summary>
		[ApiVersion("2.0")]
		public LineConnection LineConnection
		{
			get { return this.scatterLayer.LineConnection; }
		}

		/// <summary>
		/// Gets or sets which markers get labels.
		/// </summary>
		[ApiVersion("2.0")]
		public LabelVisibility LabelVisibility
		{
			get { return this.scatterLayer.LabelVisibility; }
			set { this.scatterLayer.LabelVisibility = value; }
		}

		/// <summary>
		/// Gets or sets whether the markers are simple shapes, tiles or charts.
		/// </summary>
		[ApiVersion("2.0")]
		public MarkerClass MarkerClass
		{
			get { return this.scatterLayer.MarkerClass; }
			set { this.scatterLayer.MarkerClass = value; }
		}

		/// <summary>
		/// Gets or sets the size of the markers.
		/// </summary>
		[ApiVersion("2.0")]
		public float MarkerSize
		{
			get { return this.scatterLayer.MarkerSize; }
			set { this.scatterLayer.MarkerSize = value; }
		}

		/// <summary>
		/// Gets or sets the horizontal jitter (0 to 0.5).
		/// </summary>
		[ApiVersion("2.0")]
		public double XJitter
		{
			get { return this.scatterLayer.XJitter; }
			set { this.scatterLayer.XJitter = value; }
		}

		/// <summary>
		/// Gets or sets the vertical jitter (0 to 0.5).
		/// </summary>
		[ApiVersion("2.0")]
		public double YJitter
		{
			get { return this.scatterLayer.YJitter; }
			set { this.scatterLayer.YJitter = value; }
		}

		/// <summary>
		/// Gets the fitting models (curves and lines) drawn in the plot.
		/// </summary>
		[ApiVersion("2.0")]
		public FittingModelCollection FittingModels
		{
			get { return this.fittingModels; }
		}

		/// <summary>
		/// Gets the details shown for the markers.
		/// </summary>
		[ApiVersion("2.0")]
		public ScatterPlotDetails Details
		{
			get { return this.details; }
		}

		internal override Details GetDetails()
		{
			return this.details;
		}

		/// <summary>
		/// Adds the default reference lines of the plot: an average line for the Y axis.
		/// </summary>
		internal void AddDefaultReferenceLines()
		{
			this.fittingModels.AddDefaultAverageLine(this.YAxis);
		}

		internal override void InitViewContext(Plot2dViewContext viewContext)
		{
			base.InitViewContext(viewContext);
			this.scatterLayer.InitViewContext(viewContext);
		}

		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);
			this.details.ConfigurePlotDataTriggers(triggers);
			this.scatterLayer.ConfigurePlotDataTriggers(triggers);
			this.fittingModels.ConfigurePlotDataTriggers(triggers);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);

			// A new GUID on every call keeps view names unique.
			conf.ViewName = "ScatterPlot" + Guid.NewGuid();
			conf.ColumnNamesNotUsedMessage = Resources.ScatterPlotConfigurationError_ColumnNamesNotUsed;

			this.scatterLayer.ConfigurePlotData(this, conf, true);
			this.fittingModels.ConfigurePlotData(conf);
		}

		internal override IList<IExpressionColumn> GetExpressionColumns()
		{
			var list = base.GetExpressionColumns();
			this.scatterLayer.AddExpressionColumns(list);
			return list;
		}

		internal override IList<IDataAxis> GetAxes()
		{
			var axes = base.GetAxes();
			this.scatterLayer.AddAxes(axes, true);
			return axes;
		}

		/// <summary>
		/// The X and Y axes take part in zooming.
		/// </summary>
		internal override IZoomable[] GetAxesForZoom()
		{
			return new IZoomable[] { XAxis, YAxis };
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);
			this.scatterLayer.ConfigureDerivedPlotDataTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);
			this.scatterLayer.ConfigureDerivedPlotData(configurationBuilder, Trellis);
		}

		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);

			items.Add(ColorAxis.LegendItem);
			items.Add(SizeAxis.LegendItem);
			items.Add(ShapeAxis.LegendItem);
			items.Add(this.fittingModels.LegendItem);
		}

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			yield return Styles.Classes.ScatterPlot;
			foreach (var t in base.EnumerateClassesCore())
				yield return t;
		}

		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();
			this.scatterLayer.ClearDataReferences();
			this.details.ClearDataReferences();
		}

		/// <summary>
		/// A plot with both an X and a Y expression gets the more specific title.
		/// </summary>
		protected override string GenerateAutoTitleCore()
		{
			if (!XAxis.PlotExpression.IsEmpty && !YAxis.PlotExpression.IsEmpty)
			{
				return Resources.ScatterPlotDefaultDynamicTitle;
			}

			return Resources.ScatterPlotDefaultTitle;
		}

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc />
		protected override void GetActiveRangesTrigger(DocumentNode target, IList<Trigger> triggers)
		{
			base.GetActiveRangesTrigger(target, triggers);
			this.fittingModels.GetActiveRangesTriggers(target, triggers);
		}

		/// <inheritdoc />
		protected override void GetActiveRanges(Axis target, IList<Range> rangePerFeature, bool usingFeatures, IList<bool> forcePositives)
		{
			// Fitting models extend the ranges of the axes they are drawn against.
			base.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
			this.fittingModels.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
		}

		internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
		{
			this.scatterLayer.OnLayoutPanel(viewContext, ctx, layoutInfo);
		}

		internal override void OnLayoutPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			this.scatterLayer.OnLayoutPanelLabels(viewContext, ctx, panel);
		}

		internal override void LogRendering()
		{
			CorePerformanceCounters.Visualization.IncreaseScatterPlotRenderCount();
		}

		internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			this.scatterLayer.OnRenderPanel(viewContext, ctx, panel);
		}

		internal override void OnRenderPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, bool movedLabels)
		{
			this.scatterLayer.OnRenderPanelLabels(ctx, panel, movedLabels);
		}

		internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows)
		{
			this.scatterLayer.OnRenderPanelHighlight(viewContext, ctx, panel, highlightedPanelRows, highlightedInnerViewRows);
		}

		internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
		{
			this.scatterLayer.OnPickPanel(viewContext, ctx, panel, pickInfo);
		}

		internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point)
		{
			this.scatterLayer.OnActivatePanel(viewContext, ctx, panel, point);
		}

		internal override void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo)
		{
			this.scatterLayer.OnPickNextPanel(viewContext, ctx, panel, pickInfo);
		}

		internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo)
		{
			this.scatterLayer.OnMarkPanel(viewContext, ctx, panel, markInfo);
		}

		internal override void OnZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, Plot2dViewContext viewContext, Plot2dPanel panel, PointF point, double zoomFactor)
		{
			this.scatterLayer.OnZoomAroundPoint(zoomResult, panel, point, zoomFactor);
		}

		internal override DetailsRetriever GetPlotDetailOverride(DetailItem detailItem, DataRowCursorBuilder cursorBuilder)
		{
			return this.scatterLayer.GetPlotDetailOverride(detailItem);
		}

		/// <inheritdoc/>
		protected override object GetService(Type serviceType)
		{
			// Coloring and rule services are answered by the color axis, and ScatterLayer by the
			// layer, so code below the plot can find them through the context.
			if (serviceType == typeof(IColorRuleVisualization))
				return this;
			else if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
				return ColorAxis;
			else if (serviceType == typeof(ScatterLayer))
				return scatterLayer;
			else if (serviceType == typeof(IFittingModelHost))
				return this;
			else
				return base.GetService(serviceType);
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ScatterLayer, scatterLayer);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, details);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.FittingModels, fittingModels);
		}

		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<ScatterPlotPreferences>();
		}

		// IFittingModelHost
		ShapeAxis IFittingModelHost.ShapeAxis => this.ShapeAxis;

		IEnumerable<string> IFittingModelHost.LineFeatures
		{
			get { yield break; }
		}

		bool IFittingModelHost.IsTransposed
		{
			get { return false; }
		}

		// IColorRuleVisualization
		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
		{
			get { return false; }
		}

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
		{
			get { return true; }
		}

		IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			yield return this.ColorAxis.Coloring;
		}

		bool IColorRuleVisualization.SupportsSetColorOnText
		{
			get { return false; }
		}

		bool IColorRuleVisualization.SupportsMultipleColorScales
		{
			get { return true; }
		}
	}
}
