/*
 * Draws a pie chart by setting up one owned ScatterLayer to show pie markers on two categorical
 * axes with hidden scales. Data setup, layout, rendering, picking and marking are passed on to
 * that layer. The sector size, color and size axes and the details are all reached through the
 * layer or its pie marker. Both constructors create or restore the layer before calling Init,
 * which relays the layer's marker size as this chart's MarkerSize. Tooltips for marked sectors
 * come from an off-screen layout and render pass, then a walk over the marked inner-view rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Configuration.PieSize;
using Elteno.Dxp.Application.Visuals.Configuration.SectorSizeBy;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A pie chart visualization.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[Elteno.Dxp.Application.Tools.ToolContext]
	[PersistenceVersion(2, 0)]
	public sealed class PieChart : TrellisVisualization, IColorRuleVisualization, IColorAxis
	{
		/// <summary>
		/// The only field declared here. It is created as a read-only property in the default
		/// constructor or restored in the deserialization constructor, and every public axis and
		/// attribute property reads through it.
		/// </summary>
		private readonly ScatterLayer scatterLayer;

		/// <summary>
		/// The layer must exist before Init runs, because Init hooks its MarkerSize property; the
		/// pie defaults below are set only here, not on deserialization.
		/// </summary>
		PieChart() : base()
		{
			// readonly properties

			CreateReadOnlyProperty<ScatterLayer>(PrivatePropertyNames.ScatterLayer, new ScatterLayer(), out scatterLayer);

			// END readonly properties

			Init();

			// The defaults turn the scatter layer into a pie layout: both axes categorical with
			// hidden scales, the chart marker class with the pie marker switched on, and a marker
			// size of 90.
			this.scatterLayer.MarkerSize = 90;
			this.scatterLayer.XAxis.AxisMode = AxisMode.Categorical;
			this.scatterLayer.YAxis.AxisMode = AxisMode.Categorical;
			this.scatterLayer.XAxis.Scale.Visible = false;
			this.scatterLayer.YAxis.Scale.Visible = false;
			this.scatterLayer.MarkerClass = MarkerClass.Chart;
			this.scatterLayer.PieMarker.Enabled = true;
			// Only the legend item's visibility is turned off; GetDefaultLegendItems still adds it
			// to the list.
			this.SizeAxis.LegendItem.Visible = false;

			InitLegendItems();
		}

		/// <summary>
		/// The layer is set up after the base, on the same view context.
		/// </summary>
		internal override void InitViewContext(Plot2dViewContext viewContext)
		{
			base.InitViewContext(viewContext);
			this.ScatterLayer.InitViewContext(viewContext);
		}

		/// <summary>
		/// Both constructors call this. Changes to the layer's MarkerSize are raised as this
		/// chart's MarkerSize property, without passing view events on.
		/// </summary>
		void Init()
		{
			this.scatterLayer.Init();
			this.CreateEventRelay(PropertyNames.MarkerSize, MarkerSizeTrigger, EventRelayMode.DoNotPropagateViewEvents);
		}

		/// <summary>
		/// Shared by every instance; it casts the node to PieChart, so it only fits nodes of this
		/// class.
		/// </summary>
		static readonly StatelessDependencyDeclarer MarkerSizeTrigger = node => Trigger.CreatePropertyTrigger(((PieChart)node).ScatterLayer, ScatterLayer.PropertyNames.MarkerSize);

		/// <summary>
		/// Triggers from the base, the pie details and the layer are all collected, so a change in
		/// any of them causes the plot data to be rebuilt.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);

			this.Details.ConfigurePlotDataTriggers(triggers);
			this.ScatterLayer.ConfigurePlotDataTriggers(triggers);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);

			// A new GUID is appended on every call, so no two configurations share a view name.
			conf.ViewName = "PieChart" + Guid.NewGuid();
			conf.ColumnNamesNotUsedMessage = Resources.PieChartConfigurationError_ColumnNamesNotUsed;

			this.ScatterLayer.ConfigurePlotData(this, conf, false);
			// Set after the layer has configured, so the layer's call cannot leave the row id
			// column switched on.
			conf.GenerateRowIdColumn = false;
		}

		/// <summary>
		/// The base list is extended in place with the layer's columns and then returned.
		/// </summary>
		internal override IList<IExpressionColumn> GetExpressionColumns()
		{
			var list = base.GetExpressionColumns();
			this.ScatterLayer.AddExpressionColumns(list);
			return list;
		}

		internal override IList<IDataAxis> GetAxes()
		{
			var axes = base.GetAxes();
			this.ScatterLayer.AddAxes(axes, false);
			return axes;
		}

		/// <summary>
		/// An empty array, so no axis of the pie chart takes part in zooming.
		/// </summary>
		internal override IZoomable[] GetAxesForZoom()
		{
			return new IZoomable[0];
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);
			this.ColorAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);
			// Color rule definitions are built against this chart's trellis.
			this.ColorAxis.ConfigureRuleDefinitions(configurationBuilder, Trellis);
		}

		/// <summary>
		/// Legend order is the base items, then color, size and sector size.
		/// </summary>
		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);

			items.Add(ColorAxis.LegendItem);
			items.Add(SizeAxis.LegendItem);
			items.Add(SectorSizeAxis.LegendItem);
		}

		internal ScatterLayer ScatterLayer
		{
			get { return this.scatterLayer; }
		}

		///<summary>Gets the <seealso cref="Elteno.Dxp.Application.Visuals.SectorSizeAxis"/> instance that specifies the data axis for pie size and sector size
		///(that is, y-axis).</summary>
		///<value>A SectorSizeAxis instance. Can not be null.</value>
		[ApiVersion("2.0")]
		public SectorSizeAxis SectorSizeAxis
		{
			// This axis belongs to the layer's pie marker, not to the layer itself.
			get { return this.scatterLayer.PieMarker.SectorSizeAxis; }
		}

		/// <summary>
		/// <para>Gets the <see cref="Elteno.Dxp.Application.Visuals.ColorAxis"/> that specifies the data points used for coloring pie slices. </para>
		/// </summary>
		[ApiVersion("2.0")]
		public ColorAxis ColorAxis
		{
			get { return this.scatterLayer.ColorAxis; }
		}

		///<summary>Gets a <seealso cref="Elteno.Dxp.Application.Visuals.PieChartVisualAttributes"/> instance.</summary>
		///<value>The visual attributes for the pie chart.</value>
		[ApiVersion("2.0")]
		public PieChartVisualAttributes VisualAttributes
		{
			get { return this.scatterLayer.PieMarker.VisualAttributes; }
		}

		/// <summary>
		/// Returns the same object as the Details property.
		/// </summary>
		internal override Details GetDetails()
		{
			return ScatterLayer.PieMarker.Details;
		}

		///<summary>Gets the <seealso cref="Elteno.Dxp.Application.Visuals.PieDetails"/> for the pie chart.</summary>
		///<value>The pie details.</value>
		[ApiVersion("2.0")]
		public PieDetails Details
		{
			get { return this.ScatterLayer.PieMarker.Details; }
		}

		///<summary>Gets or sets the size of the pies in the pie chart.</summary>
		///<value>The size of the pies ranging from 0 to 100.</value>
		[ApiVersion("2.0")]
		public float MarkerSize
		{
			// Both directions go to the layer; a set fires the relay hooked up in Init.
			get { return ScatterLayer.MarkerSize; }
			set { ScatterLayer.MarkerSize = value; }
		}

		///<summary>Gets the <seealso cref="Elteno.Dxp.Application.Visuals.SizeAxis"/> that may be used to vary the visual size of the pies in the pie chart based
		///on another value.</summary>
		///<value>The pie chart's size axis.</value>
		[ApiVersion("2.0")]
		public SizeAxis SizeAxis
		{
			get { return ScatterLayer.SizeAxis; }
		}

		/// <summary>
		/// The abstract properties names of this class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : TrellisVisualization.PropertyNames
		{
			/// <summary>
			/// Returns the name of the MarkerSize property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName MarkerSize = CreatePropertyName("MarkerSize");

			/// <summary>
			/// For internal use only.
			/// </summary>
			protected PropertyNames() : base () { }
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The same name keys the layer as a read-only property and in serialized data.
			/// </summary>
			public static readonly PropertyName ScatterLayer = DocumentNode.PropertyNames.CreatePropertyName("ScatterLayer");
		}

		/// <summary>
		/// "pie-chart" is yielded before every class from the base.
		/// </summary>
		internal override IEnumerable<string> EnumerateClassesCore()
		{
			yield return "pie-chart";
			foreach (var t in base.EnumerateClassesCore())
				yield return t;
		}

		/// <summary>
		/// Returns early when there is no data table. The sector size axis takes the first numeric
		/// column, or else the first unused categorical column. The color axis then takes an unused
		/// categorical column. If none is found, it searches again with an empty set, so an already
		/// used column may be picked.
		/// </summary>
		internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();

			DataTable table = this.Data.DataTableReference;
			if (table == null)
				return;

			// Columns are compared by identity, not by value.
			var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			DataColumn column = ColumnCategories.FindNumericColumn(table, usedColumns, null);
			if (column == null)
				column = ColumnCategories.FindCategoricalColumn(table, usedColumns, false);
			AutoConfigureAggregatingAxis(this.ScatterLayer.PieMarker.SectorSizeAxis, column, table, usedColumns);

			column = ColumnCategories.FindCategoricalColumn(table, usedColumns, false);
			if (column == null)
				column = ColumnCategories.FindCategoricalColumn(table, new HashSet<DataColumn>(), false);

			if (column != null)
			{
				this.ScatterLayer.PieMarker.ColorAxis.AxisMode = AxisMode.Categorical;
				this.ScatterLayer.PieMarker.ColorAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(column);
				usedColumns.Add(column);
			}
		}

		/// <summary>
		/// Every data-bound part of the chart is cleared after the base: sector size, size and
		/// color axes, and the details.
		/// </summary>
		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();
			SectorSizeAxis.ClearDataReferences();
			SizeAxis.ClearDataReferences();
			ColorAxis.ClearDataReferences();
			Details.ClearDataReferences();
		}

		/// <summary>
		/// Generates the dynamic title of the pie chart. A more specific title is used
		/// when both the color axis and the sector size axis have expressions.
		/// </summary>
		/// <returns>The dynamic title of the PieChart visualization.</returns>
		protected override string GenerateAutoTitleCore()
		{
			// Both expressions must be non-empty for the dynamic title; an empty one on either
			// axis gives the plain default title.
			if (ColorAxis.PlotExpression.IsEmpty == false &&
				SectorSizeAxis.PlotExpression.IsEmpty == false)
			{
				return Resources.PieChartDefaultDynamicTitle;
			}

			return Resources.PieChartDefaultTitle;
		}

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Binary columns are aggregated with "MostCommon"; a null data type and every other type
		/// go to the base.
		/// </summary>
		internal override string GetDefaultAggregationMethodCore(DataType dataType, bool preferFirstToCount, IDataAxis axis)
		{
			if (dataType != null && (dataType == DataType.Binary))
			{
				return "MostCommon";
			}

			return base.GetDefaultAggregationMethodCore(dataType, preferFirstToCount, axis);
		}

		internal override bool DrawPlotBorder
		{
			get { return false; }
		}

		/// <summary>
		/// Configuring the shape axis while pies are shown switches the layer to simple markers;
		/// any other axis leaves the marker class as it is.
		/// </summary>
		internal override bool OnConfigureAxis(IDataAxis axis, PlotHeuristics heuristics)
		{
			if (axis == this.scatterLayer.ShapeAxis)
			{
				if (this.scatterLayer.MarkerClass == MarkerClass.Chart)
				{
					this.scatterLayer.MarkerClass = MarkerClass.Simple;
				}
			}

			return base.OnConfigureAxis(axis, heuristics);
		}

		internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
		{
			// The panel size is kept, but this chart's PlotMargin replaces the margin from the
			// incoming layout info. The base is not called.
			this.ScatterLayer.OnLayoutPanel(viewContext, ctx, new Plot2dPanelLayoutInfo(layoutInfo.PanelSize, PlotMargin));
		}

		internal override void LogRendering()
		{
			CorePerformanceCounters.Visualization.IncreasePieChartRenderCount();
		}

		/// <summary>
		/// This and the highlight, pick, activate, pick-next and mark handlers below call only the
		/// layer, never the base.
		/// </summary>
		internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			this.scatterLayer.OnRenderPanel(viewContext, ctx, panel);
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

		internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx,
			Plot2dPanel panel, Plot2dMarkInfo markInfo)
		{
			this.scatterLayer.OnMarkPanel(viewContext, ctx, panel, markInfo);
		}

		internal override DetailsRetriever GetPlotDetailOverride(DetailItem detailItem, DataRowCursorBuilder cursorBuilder)
		{
			// The cursor builder is ignored; the layer decides the override from the detail item
			// alone.
			return this.ScatterLayer.GetPlotDetailOverride(detailItem);
		}

		internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
		{
			// With no inner view there are no pie sectors, so the base tooltips are used.
			if (this.PlotDataModel.InnerView == null)
			{
				base.GeneratePlotDetailsCore(toolTips);
				return;
			}

			GetToolTipsForPies(toolTips, this);
		}

		/// <summary>
		/// Tooltips are built in two passes. The first lays out and renders off-screen, then
		/// records each marked sector of every pie. The second walks only those rows and evaluates
		/// details into their lists. New lists are appended, so existing entries keep their
		/// indexes. The layer is fetched as a service from the plot's context.
		/// </summary>
		internal static void GetToolTipsForPies(IList<IList<IPlotDetail>> toolTips, TrellisVisualization plot)
		{
			DataView2WithHierarchies outerView = plot.PlotDataModel.View;
			DataView2WithHierarchies innerView = plot.PlotDataModel.InnerView;

			StyleSheet visState = plot.Context.GetService<StyleManager>().StyleSheet;

			// The style is locked before the view context is built from it.
			Box chartStyle = Box.CreatePath(ContainmentModel.VisualContent, visState);
			chartStyle.Lock();
			using (var viewContext = (Plot2dViewContext)plot.CreatePlot2dViewContext(chartStyle))
			{
				// A 1x1 bitmap only provides a graphics surface for layout; nothing drawn on it is
				// shown.
				using (var bitmap = new SfBitmap(1, 1))
				{
					using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
					{
						using (var ctx = new RenderContext(graphics, false, new RectangleF(0, 0, bitmap.Width, bitmap.Height), FontGlobals.DefaultFont, RenderPurpose.Export))
						{
							// We have to layout on the correct border, but we can skip this rendering pass.
							plot.Layout(viewContext, ctx, ctx.Bounds, plot.Trellis.ActivePageIndexRuntime, true);
							plot.Render(viewContext, ctx);

							// Sized to every inner-view row with all bits off; the set bits limit
							// the second pass to marked sectors.
							var markedExpression = new IndexSet(innerView.GetRowCount(), false);
							var rowToToolTip = new Dictionary<int, int>();
							var sectors = new Dictionary<int, PieChartSectorInformation>();
							var scatterLayer = plot.Context.GetService<ScatterLayer>();

							foreach (Plot2dPanel panel in viewContext.PlotLayout.Panels)
							{
								foreach (int outerRow in panel.GetRowsAsSelection(outerView))
								{
									// A null result means this outer row has no pie, so it is
									// skipped.
									IndexSet innerRows = scatterLayer.FindPieRows(viewContext, outerRow);

									if (innerRows != null)
									{
										PieChartVisualAttributes attributes = scatterLayer.PieMarker.VisualAttributes;
										PieChartDataAttributes dataAttributes = scatterLayer.PieMarker.CreatePieChartDataAttributes(null, 0, 0, 10, panel);
										// The panel's rows are narrowed to this pie's inner rows
										// before the layout is computed.
										dataAttributes.Panel.Rows = innerRows;
										PieChartLayout layout = PieChartRenderer.GetPieChartLayout(panel, viewContext, dataAttributes, attributes);

										foreach (int innerRow in innerRows)
										{
											// Sectors are indexed from the pie's first row: inner
											// rows 12, 13 and 14 map to layout entries 0, 1 and 2.
											int index = innerRow - innerRows.First;
											PieChartSectorInformation sector = layout[index];
											if (sector.IsMarked)
											{
												markedExpression[innerRow] = true;
												// Dictionary.Add throws on a repeated key, so an
												// inner row may belong to only one pie.
												sectors.Add(innerRow, sector);
												// The stored index is the list count before the add;
												// if toolTips already held 2 entries, the first
												// marked row maps to 2.
												rowToToolTip.Add(innerRow, toolTips.Count);
												toolTips.Add(new List<IPlotDetail>());
											}
										}

										// Cancellation is checked and progress reported once per
										// pie.
										ProgressService.CurrentProgress.CheckCancel();
										ProgressService.CurrentProgress.TryReportProgress();
									}
								}
							}

							// Generate a tool-tip for each sector, which is marked.
							var cursorBuilder = new DataRowCursorBuilder(innerView);
							// The cursor visits only the rows recorded above, and the
							// "__Marking__" column is read again for each one.
							cursorBuilder.Where(markedExpression);
							IDataColumn markingColumn = innerView.GetColumn("__Marking__");
							ExpressionCursor<bool> markingCursor = cursorBuilder.Create<bool>(markingColumn);
							var detailEvaluator = new DetailsCursor(plot.GetDetails().GetDetailGenerators(cursorBuilder));
							detailEvaluator.ViewContext = viewContext;
							ExpressionCursor<int> rowIndexCursor = cursorBuilder.CreateRowIndex();
							using (DataRowCursor2 rowEnum = cursorBuilder.Build())
							{
								while (rowEnum.MoveNext())
								{
									if (markingCursor.CurrentValue)
									{
										int index = rowIndexCursor.CurrentValue;

										// The row's sector is set on the evaluator before
										// ForCurrent, so its details are evaluated against that
										// sector.
										PieChartSectorInformation sectorInformation = sectors[index];
										detailEvaluator.PieChartSectorInformation = sectorInformation;

										int indexOfToolTipDetail = rowToToolTip[index];
										IList<IPlotDetail> toolTipDetails = toolTips[indexOfToolTipDetail];
										// Each generated detail is appended to the list reserved
										// for this sector in the first pass.
										detailEvaluator.ForCurrent(toolTipDetails.Add);

										ProgressService.CurrentProgress.CheckCancel();
										ProgressService.CurrentProgress.TryReportProgress();
									}
								}
							}
						}
					}
				}
			}
		}

		/// <inheritdoc/>
		protected override object GetService(Type serviceType)
		{
			// Color rule requests resolve to this chart, coloring and rule host requests to the
			// color axis, and ScatterLayer requests to the owned layer. Every other service type
			// goes to the base.
			if (serviceType == typeof(IColorRuleVisualization))
				return this;
			else if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
				return ColorAxis;
			else if (serviceType == typeof(ScatterLayer))
				return scatterLayer;
			else
				return base.GetService(serviceType);
		}

		/// <summary>
		/// Describes the chart as Y (sector size), Color and Size dimensions, plus a Labels flag
		/// that is true only when label visibility is All.
		/// </summary>
		internal override DimensionDescriptionCollection GetDimensions()
		{
			var dimensions = new DimensionDescriptionCollection(this.Title);

			var y = new DimensionDescription("Y", this.SectorSizeAxis);
			dimensions.AddDimension(y);

			var color = new DimensionDescription("Color", this.ColorAxis);
			dimensions.AddDimension(color);

			var size = new DimensionDescription("Size", this.SizeAxis);
			dimensions.AddDimension(size);

			dimensions.AddFlag(new FlagDescription("Labels", (this.ScatterLayer.LabelVisibility == LabelVisibility.All ? true : false)));

			return dimensions;
		}

		/// <summary>
		/// The base result is ignored; false is returned only when the source has no dimensions. A
		/// "Color" dimension is preferred for the color axis, then "Group"; otherwise the color
		/// lookup result is passed on whatever its name or nullness. The Y dimension then feeds the
		/// sector size axis.
		/// </summary>
		internal override bool InitFrom(Visualization sourceVisualization)
		{
			base.InitFrom(sourceVisualization);

			var dimensionInfos = sourceVisualization.GetDimensions();
			if (dimensionInfos.Count == 0)
				return false;

			var handledDimensions = new List<DimensionDescription>();

			DimensionDescription color = dimensionInfos.GetCategoricalDimension("Color", handledDimensions);
			DimensionDescription group = dimensionInfos.GetCategoricalDimension("Group", handledDimensions);

			// A lookup result counts only when its Name matches the requested dimension.
			if (color != null && color.Name == "Color")
				InitAxisFromDimension(ColorAxis, color, false, handledDimensions);
			else if (group != null && group.Name == "Group")
				InitAxisFromDimension(ColorAxis, group, false, handledDimensions);
			else
				InitAxisFromDimension(ColorAxis, color, false, handledDimensions);

			// True only when the color axis holds exactly one expression and that expression is on
			// the column-names level.
			var containsColumnNamesLevel = (ColorAxis.PlotExpression.IsSingle && ColorAxis.PlotExpression.AxisExpressions[0].IsColumnNamesLevel);

			DimensionDescription value = dimensionInfos.GetContinuousDimension("Y", handledDimensions);
			InitAxisFromDimension(SectorSizeAxis, value, true, handledDimensions, !containsColumnNamesLevel);

			return true;
		}

		/// <summary>
		/// An empty color axis takes the column names. Otherwise an untrellised chart is switched
		/// to panels, and the names go on the panel axis; an already trellised chart is left
		/// unchanged.
		/// </summary>
		internal override void OnApplyColumnNamesLevel(IDataAxis multipleAxis)
		{
			if (ColorAxis.PlotExpression.IsEmpty)
			{
				ApplyColumnNamesOnAxis(this.ColorAxis);
			}
			else
			{
				if (Trellis.IsTrellising == false)
				{
					Trellis.TrellisMode = TrellisMode.Panels;

					// Place the column names axis on the panel axis
					ApplyColumnNamesOnAxis(Trellis.PanelAxis);
				}
			}
		}

		/// <summary>
		/// Multiple selections go on the panel axis, but only if the chart is not yet trellised;
		/// otherwise nothing changes.
		/// </summary>
		internal override void HandleMultipleSelectionsCore()
		{
			if (Trellis.IsTrellising == false)
			{
				// Change to panels stored view.
				Trellis.TrellisMode = TrellisMode.Panels;
				// Set SelectionOnAxis column to be panel axis.
				ApplySelectionsOnAxis(Trellis.PanelAxis);
			}
		}

		internal override bool SupportsFilterRulesCore()
		{
			return true;
		}

		/// <summary>
		/// Only the layer is restored before Init; the defaults from the other constructor are not
		/// applied, and the values come from the stream.
		/// </summary>
		PieChart(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeReadOnlyProperty<ScatterLayer>(info, context, PrivatePropertyNames.ScatterLayer, out scatterLayer);

			Init();
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Written under the same name that the deserialization constructor reads.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ScatterLayer, scatterLayer);
		}

		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<PieChartPreferences>();
		}

		/// <summary>
		/// Color rules are evaluated per trellis panel rather than per column; text coloring is not
		/// supported, but multiple color scales are.
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
		{
			get { return false; }
		}

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
		{
			get { return true; }
		}

		/// <summary>
		/// Yields the color axis coloring as the only coloring.
		/// </summary>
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

		/// <summary>
		/// The sector-size and pie-size configurations follow every configurable property of the
		/// base.
		/// </summary>
		internal override IEnumerable<Configuration.IConfigurableProperty> GetConfigurableProperties()
		{
			foreach (var p in base.GetConfigurableProperties())
				yield return p;
			yield return SectorSizeByConfiguration.Create(this);
			yield return PieSizeConfiguration.Create(this);
		}
	}
}
