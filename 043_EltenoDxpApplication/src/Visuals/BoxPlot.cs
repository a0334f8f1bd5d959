/*
 * Defines a box plot visualization with one box per category on the X axis, summarising the
 * distribution of the numeric Y expression. The constructors build the axes, color axis,
 * statistics table, comparison circles, reference points, fitting models and details as child
 * document properties. ConfigurePlotData asks for two data views: a row-level view with row ids,
 * and a separate aggregated view whose Y axis is replaced by aggregation-method axes taken from
 * BoxDataConfiguration. Triggers tell the framework when to rebuild these views, and the picking
 * and highlight methods use the laid-out boxes to resolve clicks and draw highlights.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A visualization displaying a number of box plots, one for each level of a categorical column.
	/// Each box plot represents the distribution and quartiles of the data in the linked Y axis.
	/// </summary>
	[Serializable]
	[ToolContext, PersistenceVersion(10, 0), Extension("Box plot"), ApiVersion("2.0")]
	public sealed partial class BoxPlot : TrellisVisualization, IFittingModelHost, IColorRuleVisualization, IColorAxis, IXyAxes
	{
		/// <summary>
		/// The name of the aggregation view of this plot, used when fetching Data Session events
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal const string AggregatedPlotViewName = "BoxPlotAggregatedViewa84c0756-8401-4caf-bf2d-d13bd3d1b3a5";

		private readonly UndoableProperty<float> boxWidth;

		private readonly ColorAxis colorAxis;

		private readonly BoxPlotComparisonCircles comparisonCircles;
		private readonly FittingModelCollection fittingModels;

		private readonly LegendBoxPlotReferencePointsItem legendReferencePoints;
		private readonly UndoableProperty<float> markerSize;
		private readonly ReferenceLines referenceLines;
		private readonly BoxPlotReferencePointCollection referencePoints;

		private readonly UndoableProperty<bool> show95ConfidenceInterval;
		private readonly UndoableProperty<bool> showDistribution;
		private readonly BoxPlotStatisticsTable tableArea;

		private readonly UndoableProperty<bool> useRelativeScale;

		private readonly ScaleAxis xAxis;

		private readonly UndoableProperty<double> xJitter;

		private readonly ScaleAxis yAxis;

		private readonly BoxPlotDetails details;

		private BoxPlot()
		{
			// The order of these calls matters: details must be created before the GetDetails
			// calls below add their items, and the axes must exist before they are wrapped as
			// detail items.
			CreateReadOnlyProperty(PrivatePropertyNames.X, new ScaleAxis("X", AxisConfiguration.CategoricalAxis(), Components.Alignment.Bottom), out xAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Y, new ScaleAxis("Y", AxisConfiguration.NumericOnlyMultipleAxis(false,false,true,false), Components.Alignment.Left), out yAxis);
			CreateProperty(PropertyNames.XJitter, out xJitter, 0.0);
			CreateProperty(PropertyNames.BoxWidth, out boxWidth, 80);
			CreateProperty(PropertyNames.MarkerSize, out markerSize, 10);
			CreateProperty(PropertyNames.ShowDistribution, out showDistribution, false);
			CreateProperty(PropertyNames.Show95PercentConfidenceInterval, out show95ConfidenceInterval, false);
			CreateReadOnlyProperty(PrivatePropertyNames.Color, new ColorAxis("Color"), out colorAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.LegendReferencePoints, new LegendBoxPlotReferencePointsItem(true), out legendReferencePoints);
			CreateReadOnlyProperty(PrivatePropertyNames.TableArea, new BoxPlotStatisticsTable(), out tableArea);
			CreateReadOnlyProperty(PrivatePropertyNames.ComparisonCirclesArea, new BoxPlotComparisonCircles(), out comparisonCircles);
			CreateReadOnlyProperty(PrivatePropertyNames.ReferencePoints, new BoxPlotReferencePointCollection(), out referencePoints);
			CreateProperty(PropertyNames.UseRelativeScale, out useRelativeScale, false);
			CreateReadOnlyProperty(PrivatePropertyNames.Details, new BoxPlotDetails(), out details);
			CreateReadOnlyProperty(PrivatePropertyNames.ReferenceLines, new ReferenceLines(), out referenceLines);
			CreateReadOnlyProperty(PrivatePropertyNames.FittingModels, new FittingModelCollection(), out fittingModels);
			// The categorical X axis places ticks at category boundaries rather than midpoints and
			// shows no vertical gridlines.
			xAxis.Scale.TicksOnMidpoint = false;
			xAxis.Scale.ShowGridlines = false;
            // Registers the X axis, Y axis, statistical measures and color axis as named detail
            // items, so they can be used for marking, tooltips and limiting data.
            GetDetails().Items.AddNamedItem(new AxisDetailItem(xAxis));
            GetDetails().Items.AddNamedItem(new AxisDetailItem(yAxis));
			GetDetails().Items.AddNamedItem(new BoxPlotStatisticalMeasuresDetailItem());
            GetDetails().Items.AddNamedItem(new AxisDetailItem(colorAxis));
			InitLegendItems();
			InitRuntimeProperties();
		}

		/// <summary>
		/// Each field is read back under the same property name it was created with. Unlike the
		/// default constructor, this one adds no detail items and does not call InitLegendItems;
		/// only InitRuntimeProperties runs once every field is restored.
		/// </summary>
		private BoxPlot(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.X, out xAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, out yAxis);
			DeserializeProperty(info, context, PropertyNames.XJitter, out xJitter);
			DeserializeProperty(info, context, PropertyNames.BoxWidth, out boxWidth);
			DeserializeProperty(info, context, PropertyNames.MarkerSize, out markerSize);
			DeserializeProperty(info, context, PropertyNames.ShowDistribution, out showDistribution);
			DeserializeProperty(info, context, PropertyNames.Show95PercentConfidenceInterval, out show95ConfidenceInterval);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, out colorAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TableArea, out tableArea);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ReferencePoints, out referencePoints);
			DeserializeProperty(info, context, PropertyNames.UseRelativeScale, out useRelativeScale);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendReferencePoints, out legendReferencePoints);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ReferenceLines, out referenceLines);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FittingModels, out fittingModels);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ComparisonCirclesArea, out comparisonCircles);

			InitRuntimeProperties();
		}

		/// <summary>
		/// The width of the boxes, range 0-100.
		/// </summary>
		public float BoxWidth
		{
			[ApiVersion("2.0")]
			get { return boxWidth.Value; }
			[ApiVersion("2.0")]
			set
			{
				// Values outside 0 to 100 are rejected before the undoable property changes.
				Robustness.ValidateArgumentRange("BoxWidth", 0, 100, value);
				boxWidth.Value = value;
			}
		}

		/// <summary>
		/// The color axis data.
		/// </summary>
		public ColorAxis ColorAxis
		{
			[ApiVersion("2.0")]
			get { return colorAxis; }
		}

        /// <summary>
        /// Gets the comparison circles data.
        /// </summary>
        public BoxPlotComparisonCircles ComparisonCircles
        {
            [ApiVersion("2.1.0")]
            get { return comparisonCircles; }
        }

        /// <summary>
        /// Gets the details data for the visualization. Details data are properties accessible for marking, tooltips and limiting data.
        /// </summary>
        public BoxPlotDetails Details
        {
            [ApiVersion("2.0")]
            get { return details; }
        }

		/// <summary>
		/// Gets the fitting models collection in this visualization.
		/// </summary>
		public FittingModelCollection FittingModels
		{
			[ApiVersion("2.1.0")]
			get { return fittingModels; }
		}
		
		/// <summary>
		/// The marker size, range 0-100.
		/// </summary>
		public float MarkerSize
		{
			[ApiVersion("2.0")]
			get { return markerSize.Value; }
			[ApiVersion("2.0")]
			set
			{
				Robustness.ValidateArgumentRange("MarkerSize", 0, 100, value);
				markerSize.Value = value;
			}
		}

		/// <summary>
		/// The reference lines for this visualization.
		/// </summary>
		/// <remarks>
		/// Obsolete in 6.0, replaced by FittingModels.
		/// </remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Use FittingModels instead.")]
		public ReferenceLines ReferenceLines
		{
			[ApiVersion("2.0")]
			get { return referenceLines; }
		}

		/// <summary>
		/// The reference points for this visualization.
		/// </summary>
		public BoxPlotReferencePointCollection ReferencePoints
		{
			[ApiVersion("2.0")]
			get { return referencePoints; }
		}

		/// <summary>
		/// If set to True, a 95% confidence interval around the median will be displayed.
		/// </summary>
		public bool Show95PercentConfidenceInterval
		{
			[ApiVersion("2.0")]
			get { return show95ConfidenceInterval.Value; }
			[ApiVersion("2.0")]
			set { show95ConfidenceInterval.Value = value; }
		}

		/// <summary>
		/// If set to True, a distribution curve will be displayed together with the box.
		/// </summary>
		public bool ShowDistribution
		{
			[ApiVersion("2.0")]
			get { return showDistribution.Value; }
			[ApiVersion("2.0")]
			set { showDistribution.Value = value; }
		}

		/// <summary>
		/// The table that contains the statistics data for this visualization
		/// </summary>
		public BoxPlotStatisticsTable Table
		{
			[ApiVersion("2.0")]
			get { return tableArea; }
		}

		/// <summary>
		/// If set to true, all box plot y-values will be converted to percent. Use ResetRanges() after this property is updated to ensure yAxis.Ranges is updated.
		/// </summary>
		public bool UseRelativeScale
		{
			[ApiVersion("2.0")]
			get { return useRelativeScale.Value; }

			[ApiVersion("2.0")]
			set
			{
				// Returns early when the value is unchanged, so the Y ranges are not reset and no
				// transaction is recorded.
				if (UseRelativeScale == value)
				{
					return;
				}
				// The flag, the range reset and the scale model change run in one transaction, so
				// they commit and undo as a single step. For example, setting true stores the
				// flag, clears the Y ranges and switches the Y scale to Percent, while setting
				// false goes back to Automatic.
				Transactions.ExecuteTransaction(delegate
				{
					useRelativeScale.Value = value;
					YAxis.ResetRanges();
					if (useRelativeScale.Value)
					{
						YAxis.Scale.Model = ScaleModel.Percent;
					}
					else
					{
						YAxis.Scale.Model = ScaleModel.Automatic;
					}
				});
			}
		}

		/// <summary>
		/// The horizontal axis data.
		/// </summary>
		public ScaleAxis XAxis
		{
			[ApiVersion("2.0")]
			get { return xAxis; }
		}

		/// <summary>
		/// The amount of horizontal jitter, range 0.0 - 0.5.
		/// </summary>
		public double XJitter
		{
			[ApiVersion("2.0")]
			get { return xJitter.Value; }
			[ApiVersion("2.0")]
			set
			{
				Robustness.ValidateArgumentRange("XJitter", 0, 0.5, value);
				xJitter.Value = value;
			}
		}

		/// <summary>
		/// The vertical axis data.
		/// </summary>
		public ScaleAxis YAxis
		{
			[ApiVersion("2.0")]
			get { return yAxis; }
		}

		/// <exclude/>
		internal static IList<IPublicMethod> AvailableAggregationMethods
		{
			get
			{
				// Queried from the licensed method registry on every access; the result is not
				// cached.
				return Framework.ApplicationModel.AnalysisServices.GetService<LicensedMethodRegistry>().FindBoxPlotNumericAggregationMethods();
			}
		}

		[DoNotUseOutsideAssembly]
		internal ImmutableList<string> BoxDataConfiguration
		{
			// Recomputed on each access. ConfigurePlotData treats the first entry as the
			// aggregation for the wrapped Y axis and each later entry as an extra annotating axis.
			get { return BoxDataConfigurationCompute.Invoke(this); }
		}


		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal LegendBoxPlotReferencePointsItem LegendBoxPlotReferencePointsItem
		{
			get { return legendReferencePoints; }
		}

		internal override bool SupportsMultipleTables
		{
			get { return false; }
		}

		internal override bool CanZoom
		{
			// Zooming is allowed only when ZoomUtilities accepts the X and Y axes together.
			get { return ZoomUtilities.CanZoom(xAxis, yAxis); }
		}

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal DataView2 BoxPlotAggregatedView => PlotDataModel.GetAdditionalView(0);

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal bool IsSorting => !string.IsNullOrEmpty(tableArea.SortMeasure);

		/// <summary>
		/// Single throws unless exactly one additional configuration has the aggregated view name.
		/// ConfigurePlotData adds exactly one builder with that name, so this only holds once a
		/// configuration has been built.
		/// </summary>
		private PlotDataConfiguration AggregatedViewConfiguration => DataConfiguration.AdditionalDataConfigurations.Single(configuration => configuration.ViewName == AggregatedPlotViewName);

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal bool BaseSelectionsOnScatterPlotView => YAxis.PlotExpressionTypeChecked.Expression.AxisExpressions.Any(a => a.IsAggregating);

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();
			// Collects the columns already assigned so that the Y and X searches cannot pick the
			// same column twice.
			var data = Data.DataTableReference;
			var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

			// Columns whose data type is not simple are marked as used up front, which keeps them
			// out of every search below.
			var boxWhiskers = data.Columns.FindAll(column => !column.Properties.DataType.IsSimple);
			foreach (var column in boxWhiskers)
			{
				usedColumns.Add(column);
			}

			// The Y column is chosen by three fallbacks. The first is the category helper's
			// numeric choice, then the first numeric column categorised as Numbers, then any
			// numeric column. For example, a table holding only an integer id column can still end
			// up with that id on Y.
			var numericColumn = ColumnCategories.FindNumericColumn(data, usedColumns, null);

			if (numericColumn == null)
			{
				numericColumn = data.Columns.FindFirst(
					col => col.DataType.IsNumeric && ColumnCategories.GetCategory(col) == ColumnCategory.Numbers, usedColumns);
			}
			if (numericColumn == null)
			{
				numericColumn = data.Columns.FindFirst(col => col.DataType.IsNumeric, usedColumns);
			}

			if (numericColumn != null)
			{
				usedColumns.Add(numericColumn);
				YAxis.PlotExpression = PlotExpressionParsed.ColumnContinuousUnqualified(numericColumn.Name);
			}

			// The X column is searched after the Y column is added to usedColumns, so the X column
			// is never the same column as Y.
			var xColumn = ColumnCategories.FindCategoricalColumn(data, usedColumns, false);

			if (xColumn != null)
			{
				usedColumns.Add(xColumn);
				XAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(xColumn);
			}
			// Default reference lines are added only when no fitting models exist, which keeps the
			// user's own models intact.
			if (FittingModels.Count == 0)
			{
				AddDefaultReferenceLines();
			}
			SetDefaultFormatting(new IFormattingHost[] { YAxis.Scale });
			YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
		}

		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();
			XAxis.ClearDataReferences();
			YAxis.ClearDataReferences();
			ColorAxis.ClearDataReferences();
			Details.ClearDataReferences();
		}

		internal override SfBitmap CreateHighlightImage(Plot2dViewContext viewContext, Plot2dPickInfo pickinfo)
		{
			// An empty view has nothing to highlight, so no bitmap is created.
			if (PlotDataModel.HasEmptyView)
			{
				return null;
			}

			// Only box picks are drawn here; every other picked object falls back to the base
			// highlight.
			var boxPick = pickinfo.PickedObject as BoxAreaPickMarker;
			if (boxPick == null)
			{
				return base.CreateHighlightImage(viewContext, pickinfo);
			}

			var plotBounds = Rectangle.Round(viewContext.PlotLayout.Bounds);

			// The bitmap is sized to the rounded plot bounds. On success the caller owns it and
			// must dispose it. If rendering throws, it is disposed here before the exception is
			// rethrown.
			var bitmap = new SfBitmap(plotBounds.Width, plotBounds.Height);
			try
			{
				using (var graphics = SfGraphics.FromImage(bitmap))
				using (var ctx = Context.GetService<RenderManager>().CreateContext(
					graphics, plotBounds, RenderPurpose.Display))
				{
					boxPick.Element.RenderLocalHighlight(viewContext, ctx, boxPick.Bounds);
				}

				return bitmap;
			}
			catch (Exception)
			{
				bitmap.Dispose();
				throw;
			}
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf); //expressions from axis

			var dataTable = Data.DataTableReference;
			// Without a data table nothing is configured. External tables stop with an error
			// before any view name or aggregated view is set.
			if (dataTable == null)
			{
				return;
			}
			if (dataTable.IsExternal)
			{
				conf.Error = Resources.ConfigurationError_ExternalTable;
				return;
			}

			// The GUID gives the row-level view a new name on every configuration. The aggregated
			// view, by contrast, keeps the fixed name that AggregatedViewConfiguration looks up.
			conf.ViewName = "BoxPlot" + Guid.NewGuid().ToString();
			conf.ColumnNamesNotUsedMessage = Resources.BoxPlotConfigurationError_ColumnNamesNotUsed;
			// Row ids are generated for the row-level view only. The aggregated builder turns them
			// off below.
			conf.GenerateRowIdColumn = true;

			this.FittingModels.ConfigurePlotData(conf);

			// The aggregated view starts from the same axis expressions as the main view. Its Y
			// axis and expression columns are then removed, and it aggregates over the outer level
			// as the box plot outer view.
			var aggregatedConf = new PlotDataConfigurationBuilder();
			conf.AdditionalConfigurationBuilders.Add(aggregatedConf);

			base.ConfigurePlotData(aggregatedConf); //expressions from axis

			aggregatedConf.ViewName = AggregatedPlotViewName;
			aggregatedConf.FillTimeSeriesGaps = false;
			aggregatedConf.RemoveAxis(YAxis);
			aggregatedConf.RemoveExpressionColumns();

			aggregatedConf.GenerateRowIdColumn = false;
			aggregatedConf.AggregateOuter = true;
			aggregatedConf.IsBoxPlotOuterView = true;

			// For example, a configuration of three method names adds one AggregatedYAxisWrapper
			// for the first name and two AnnotatingAggregationMethodAxis entries, each paired with
			// the first name. When the list is null, the aggregated view gets no Y-based axis at
			// all.
			var d = BoxDataConfiguration;
			if (d != null)
			{
				var yAxisWrapper = new AggregatedYAxisWrapper(YAxis, d[0]);
				aggregatedConf.AddAxis(yAxisWrapper);
				foreach (var s in d.Skip(1))
				{
					var annotatingAggregationMethodAxis = new AnnotatingAggregationMethodAxis(d[0],
																							  YAxis, s);
					aggregatedConf.AddAxis(annotatingAggregationMethodAxis);
				}
			}
			
			// Any Y column qualified with a table name other than the primary table sets an error,
			// which matches SupportsMultipleTables returning false. This check runs after the
			// aggregated builder has already been added.
			if (YAxis.PlotExpression.AxisExpressions.Any(
				ae => ae.ColumnNamesQualified.Any(qn => qn.HasTableName && qn.TableName != dataTable.Name)))
			{
				conf.Error = Resources.ConfigurationError_YAxisCanOnlyUseColumnsFromPrimaryTable;
			}
		}

		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);

			// The plot data is rebuilt whenever any axis's data configuration, the coloring's
			// include-color-column flag, the measure trigger, the details or the fitting models
			// change.
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof (Axis),
				Axis.PropertyNames.DataConfiguration));

			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Coloring), Coloring.PropertyNames.IncludeColorColumnInPlotView));

			triggers.Add(GetMeasureTrigger());

			details.ConfigurePlotDataTriggers(triggers);
			this.FittingModels.ConfigurePlotDataTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);

			// Rule definitions come only from the color axis, which is also given the trellis so
			// that its rules can take it into account.
			colorAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);
			colorAxis.ConfigureRuleDefinitions(configurationBuilder, Trellis);
		}

		internal override IList<IDataAxis> GetAxes()
		{
			// Adds X, Y and Color after the base axes, in that order.
			var axes = base.GetAxes();
			axes.Add(XAxis.DataConfiguration);
			axes.Add(YAxis.DataConfiguration);
			axes.Add(ColorAxis.DataConfiguration);
			return axes;
		}

		internal override IZoomable[] GetAxesForZoom()
		{
			return new IZoomable[] { XAxis, YAxis };
		}

		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);
			// Legend items are added in this order: color, reference points, then fitting models.
			items.Add(colorAxis.LegendItem);
			items.Add(legendReferencePoints);
			items.Add(fittingModels.LegendItem);
		}

		internal override Details GetDetails()
		{
			return details;
		}

		/// <summary>
		/// Describes the X, Y and Color dimensions under their fixed names. InitFrom on another
		/// visualization can use these names to map axes across.
		/// </summary>
		internal override DimensionDescriptionCollection GetDimensions()
		{
			var dimensionCollection = new DimensionDescriptionCollection(Title);
			var xDimension = new DimensionDescription("X", XAxis);
			dimensionCollection.AddDimension(xDimension);

			var yDimension = new DimensionDescription("Y", YAxis);
			dimensionCollection.AddDimension(yDimension);

			var colorDimension = new DimensionDescription("Color", ColorAxis);
			dimensionCollection.AddDimension(colorDimension);

			return dimensionCollection;
		}

		internal override IList<IExpressionColumn> GetExpressionColumns()
		{
			var expressionColumns = base.GetExpressionColumns();
			Details.AddExpressionColumns(expressionColumns);
			return expressionColumns;
		}

		internal override void GetSortOrderTrigger(DocumentNode target, IList<Trigger> triggers)
		{
			// Only the X axis has a sort order, and it depends on the statistics table's sort
			// measure and sort mode. Any other target adds no trigger.
			if (target == XAxis)
			{
				var trigger = Trigger.CreatePropertyTrigger(tableArea,
					BoxPlotStatisticsTable.PropertyNames.SortMeasure, BoxPlotStatisticsTable.PropertyNames.SortMode);
				triggers.Add(trigger);
			}
		}

		internal override bool InitFrom(Visualization sourceVisualization)
		{
			// The base result is ignored. Success depends only on the dimensions found and on
			// whether the color expression can be merged into X.
			base.InitFrom(sourceVisualization);
			var dimensions = sourceVisualization.GetDimensions();
			if (dimensions.Count == 0)
			{
				return false;
			}

			// The same list is passed to each dimension lookup and axis initialisation, so all
			// three calls share one collection of categorical dimensions.
			var categoricalDimensions = new List<DimensionDescription>();

			var xDimension = dimensions.GetCategoricalDimension("X", categoricalDimensions);
			// A row number dimension would give one box per row, so it is dropped for X here and
			// for Color below.
			if (xDimension != null && xDimension.IsRowNumber)
			{
				xDimension = null; //don't use RowNumber as box plot value
			}
			InitAxisFromDimension(XAxis, xDimension, false, categoricalDimensions);

			var yDimension = dimensions.GetContinuousDimension("Y", categoricalDimensions);
			InitAxisFromDimension(YAxis, yDimension, true, categoricalDimensions, true);

			var colorDimension = dimensions.GetCategoricalDimension("Color", categoricalDimensions);
			if (colorDimension != null && colorDimension.IsRowNumber)
			{
				colorDimension = null; //don't use RowNumber as box plot value
			}
			InitAxisFromDimension(ColorAxis, colorDimension, false, categoricalDimensions);
			try
			{
				// The color expression is appended to the X expression, so the X categories are
				// extended by the color levels. If the two expressions cannot be combined, the
				// method returns false instead of throwing.
				XAxis.PlotExpression = XAxis.PlotExpression.Add(ColorAxis.PlotExpression);

			}
			catch (ExpressionException)
			{
				return false;
			}

			return true;
		}

		internal override void InitViewContext(Plot2dViewContext viewContext)
		{
			base.InitViewContext(viewContext);
			// The statistics table takes its device mapping from itself and the Y scale. It is
			// then added as a panel area, followed by the comparison circles, and a single-scale
			// page area is added for the Y axis.
			viewContext.PlotLayout.SetPanelDeviceMapperProviders(tableArea, yAxis.Scale);
			viewContext.PlotLayout.AddPanelArea(tableArea);
			viewContext.PlotLayout.AddPanelArea(comparisonCircles);
			viewContext.PlotLayout.AddPageArea(new SingleScalePageArea(yAxis,false));
		}

		internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point)
		{
			var panelLayout = GetPanelLayout(panel);
			var pt = new Plot2dPickInfo(point, 0f);
			// The current pick is cleared first, so it stays null when no visible box is hit.
			viewContext.Items.VisualViewContextPickItems.CurrentPickedItem = null;
			var view = PlotDataModel.View;
			// Boxes are tested in layout order, and only the first one that returns a pick is
			// used.
			foreach (var box in panelLayout.VisibleBoxes)
			{
				var pickedItem = box.Pick(this, viewContext, pt, view, BaseSelectionsOnScatterPlotView);

				if (pickedItem == null) continue;
				SetPickResult(viewContext, pickedItem, pt);
				break;
			}
		}
	}
}
