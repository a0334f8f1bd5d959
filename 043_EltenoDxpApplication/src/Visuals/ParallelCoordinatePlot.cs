/*
 * Implements a parallel coordinate plot. Each data row, or aggregated group, becomes a polyline
 * that crosses one vertical position per configured column, drawn inside trellis panels. The
 * constructors create or restore undoable settings and read-only child nodes (columns, color and
 * line-by axes, three scales, details). These are written back in the same order by GetObjectData.
 * Rendering, picking, marking and activation all project rows through a per-panel PanelMappers
 * object cached on the panel, so x comes from column index and y from each column's numeric range.
 * Drawing, hit testing and labeling share the same segment-building rule, controlled by
 * BreakOnEmpty. Auto-configuration and InitFrom choose the columns, color and grouping from a data
 * table or from another visualization's dimensions.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Aggregation;
using Elteno.Dxp.Application.Visuals.Configuration.Gridlines;
using Elteno.Dxp.Application.Visuals.Configuration.Transparency;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// ParallelCoordinatePlot visualization
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[Tools.ToolContext]
	[PersistenceVersion(17, 0)]
	public sealed class ParallelCoordinatePlot : TrellisVisualization, IRowMapperProvider, IColorRuleVisualization, IColorAxis {
		/// <summary>
		/// Abstract class describing the ParallelCoordinatePlot class property names.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : TrellisVisualization.PropertyNames {

			/// <summary>
			/// Protected constructor for class hierarchy support.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// Gets a PropertyName instance representing the LineWidth property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LineWidth = DocumentNode.PropertyNames.CreatePropertyName("LineWidth");

			/// <summary>
			/// Gets a PropertyName instance representing the BreakOnEmpty property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName BreakOnEmpty = DocumentNode.PropertyNames.CreatePropertyName("BreakOnEmpty");

			/// <summary>
			/// Gets a PropertyName instance representing the MaxNumberOfLabels property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName MaxNumberOfLabels = DocumentNode.PropertyNames.CreatePropertyName("MaxNumberOfLabels");

			/// <summary>
			/// Gets a PropertyName instance representing the ShowLineLabels property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowLineLabels = DocumentNode.PropertyNames.CreatePropertyName("ShowLineLabels");

			/// <summary>
			/// Gets a PropertyName instance representing the ShowMarkerLabels property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowMarkerLabels = DocumentNode.PropertyNames.CreatePropertyName("ShowMarkerLabels");

			/// <summary>
			/// Gets a PropertyName instance representing the LabelVisibility property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelVisibility = DocumentNode.PropertyNames.CreatePropertyName("LabelVisibility");

			/// <summary>
			/// Gets a PropertyName instance representing the LabelFont property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.OtherLabels);
		}

		/// <summary>
		/// Names of the child nodes that are stored as read-only properties. They are used both
		/// when creating the nodes and when serializing and deserializing them, so a name must stay
		/// identical in all three places.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames {

			protected PrivatePropertyNames() { }

			public static readonly PropertyName Columns = DocumentNode.PropertyNames.CreatePropertyName("Columns");
			public static readonly PropertyName Color = DocumentNode.PropertyNames.CreatePropertyName("Color");
			public static readonly PropertyName Line = DocumentNode.PropertyNames.CreatePropertyName("Line");
			public static readonly PropertyName LeftScale = DocumentNode.PropertyNames.CreatePropertyName("LeftScale");
			public static readonly PropertyName RightScale = DocumentNode.PropertyNames.CreatePropertyName("RightScale");
			public static readonly PropertyName BottomScale = DocumentNode.PropertyNames.CreatePropertyName("BottomScale");
			public static readonly PropertyName Details = DocumentNode.PropertyNames.CreatePropertyName("Details");
		}

		// Properties
		private readonly UndoableProperty<int> lineWidth;
		private readonly UndoableProperty<bool> breakOnEmpty;
		private readonly UndoableProperty<int> maxNumberOfLabels;
		private readonly UndoableProperty<bool> showLineLabels;
		private readonly UndoableProperty<bool> showMarkerLabels;
		private readonly UndoableProperty<LabelVisibility> labelVisibility;
		/// <summary>
		/// Ordered list of plotted measures; each column's position in this list is its x position,
		/// because GetXDeviceCoordinates maps column index 0..n-1 to device space.
		/// </summary>
		private readonly ParallelCoordinatePlotColumnCollection columns;
		private readonly ColorAxis colorAxis;
		/// <summary>
		/// Grouping axis that decides which rows form one line; when it holds the row-number
		/// expression every source row becomes its own line and IsAggregationEnabled returns false.
		/// </summary>
		private readonly GroupByAxis lineByAxis;
		/// <summary>
		/// The left scale is given a percent model with a unit-range row mapper, while the right
		/// scale follows the numeric range of the active reference column.
		/// </summary>
		private readonly Scale leftScale, rightScale;
		private readonly ParallelCoordinatePlotColumnScale bottomScale;

		// Aggregated data for the details table
		private ParallelCoordinatePlotDetails details;

		// Default constructor.
		private ParallelCoordinatePlot() {
			// create properties
			CreateProperty(PropertyNames.LineWidth, out lineWidth, 1);
			// Defaults: width 1, lines broken at empty values, at most 100 labels, no line or
			// marker labels, and visibility for all rows once labels are switched on.
			CreateProperty(PropertyNames.BreakOnEmpty, out breakOnEmpty, true);
			CreateProperty(PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels, 100);
			CreateProperty(PropertyNames.ShowLineLabels, out showLineLabels, false);
			CreateProperty(PropertyNames.ShowMarkerLabels, out showMarkerLabels, false);
			CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, Application.Visuals.LabelVisibility.All);

			// create read-only properties
			CreateReadOnlyProperty(PrivatePropertyNames.Columns, new ParallelCoordinatePlotColumnCollection(), out columns);
			// Read-only child nodes are created once here and never replaced; the public getters
			// hand out these same instances for the plot's lifetime.
			CreateReadOnlyProperty(PrivatePropertyNames.Color, new ColorAxis("Color"), out colorAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Line, new GroupByAxis("Line"), out lineByAxis);
			// The line-by legend item is made visible here. GetDefaultLegendItems lists it before
			// the color legend item.
			lineByAxis.LegendItem.Visible = true;

			CreateReadOnlyProperty(PrivatePropertyNames.LeftScale, new Scale("Left", Alignment.Left), out leftScale);
			CreateReadOnlyProperty(PrivatePropertyNames.RightScale, new Scale("Right", Alignment.Right), out rightScale);
			CreateReadOnlyProperty(PrivatePropertyNames.BottomScale, new ParallelCoordinatePlotColumnScale("Bottom"), out bottomScale);
			CreateReadOnlyProperty(PrivatePropertyNames.Details, new ParallelCoordinatePlotDetails(), out details);

			// Init only sets the line-by legend title, so it can run before the scale and details
			// adjustments that follow.
			Init();

			// A percent model pairs with the unit range returned for this scale by GetRowMapper,
			// so values 0 to 1 show as 0% to 100%.
			leftScale.Model = ScaleModel.Percent;
			// Registers the color and line-by axes as named detail items, so picked lines list
			// their values in the details produced by OnPickPanel.
			GetDetails().Items.AddNamedItem(new AxisDetailItem(colorAxis));
			GetDetails().Items.AddNamedItem(new AxisDetailItem(lineByAxis));
			InitLegendItems();
		}

		/// <summary>
		/// Restores a persisted plot, reading every property under the same names used by
		/// GetObjectData, then runs Init like the default constructor.
		/// </summary>
		private ParallelCoordinatePlot(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			DeserializeProperty(info, context, PropertyNames.LineWidth, out lineWidth);
			DeserializeProperty(info, context, PropertyNames.BreakOnEmpty, out breakOnEmpty);
			DeserializeProperty(info, context, PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels);
			DeserializeProperty(info, context, PropertyNames.ShowLineLabels, out showLineLabels);
			DeserializeProperty(info, context, PropertyNames.ShowMarkerLabels, out showMarkerLabels);
			DeserializeProperty(info, context, PropertyNames.LabelVisibility, out labelVisibility);
			// The label font is kept only as a nullable document property read through
			// LabelFontInfo, so it is deserialized into the node rather than into a field.
			DeserializeProperty(info, context, (FontPropertyName)PropertyNames.LabelFont); // not stored in a field, deserialize for compatibility.

			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, out columns);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, out colorAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Line, out lineByAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LeftScale, out leftScale);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RightScale, out rightScale);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.BottomScale, out bottomScale);
			// The persisted version tells whether the document predates major version 6, which
			// needs the right-scale compatibility step below.
			PersistenceVersionAttribute pva = GetPersistedVersion(info, context, typeof(ParallelCoordinatePlot));
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
			// The right scale is registered as a compatibility item here and picked up by
			// ResolveCompatibility, which sets its dock to the far side.
			if (pva.MajorVersion < 6) {
				// Older documents may have the right scale undocked; it is docked to the far side
				// when compatibility is resolved.
				AddCompatibilityItem(context, "RightScale", rightScale);
			}

		    Init();
		}

		/// <summary>
		/// Gets or sets the width of the lines plotted.
		/// </summary>
		public int LineWidth {
			[ApiVersion("2.0")]
			get { return lineWidth.Value; }
			[ApiVersion("2.0")]
			set {
				// Accepts only widths from 1 to 10 inclusive; out-of-range values are rejected
				// before the undoable property changes.
				Robustness.ValidateArgumentRange("value", 1, 10, value);
				lineWidth.Value = value;
			}
		}

		/// <summary>
		/// Specifies whether to break lines on empty values or to plot from after to before the empty value allows.
		/// </summary>
		public bool BreakOnEmpty {
			[ApiVersion("2.0")]
			get { return breakOnEmpty.Value; }
			[ApiVersion("2.0")]
			set { breakOnEmpty.Value = value; }
		}

		/// <summary>
		/// Gets the collection of items to observe on the plot.
		/// </summary>
		public ParallelCoordinatePlotColumnCollection Columns {
			[ApiVersion("2.0")]
			get { return columns; }
		}

		/// <summary>
		/// Gets the color axis of the plot.
		/// </summary>
		public ColorAxis ColorAxis {
			[ApiVersion("2.0")]
			get { return colorAxis; }
		}

		/// <summary>
		/// Gets the line by axis of the plot.
		/// </summary>
		public GroupByAxis LineByAxis {
			[ApiVersion("2.0")]
			get { return lineByAxis; }
		}

		/// <summary>
		/// Gets the left scale of the axis.
		/// </summary>
		public Scale LeftScale {
			[ApiVersion("2.0")]
			get { return leftScale; }
		}

		/// <summary>
		/// Gets the right scale of the axis.
		/// </summary>
		public Scale RightScale {
			[ApiVersion("2.0")]
			get { return rightScale; }
		}

		/// <summary>
		/// Gets the scale for the columns of the axis.
		/// </summary>
		public ParallelCoordinatePlotColumnScale BottomScale {
			[ApiVersion("2.0")]
			get { return bottomScale; }
		}

		/// <summary>
		/// Gets or sets maximum number of labels to show.
		/// </summary>
		public int MaxNumberOfLabels {
			[ApiVersion("2.0")]
			get { return maxNumberOfLabels.Value; }
			[ApiVersion("2.0")]
			set {
				// Zero is allowed and means GenerateLabels and GenerateLineLabels stop before
				// emitting any label; negative counts are rejected.
				Robustness.ValidateArgumentNotNegative("value", value);
				maxNumberOfLabels.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to show line labels.
		/// </summary>
		public bool ShowLineLabels {
			[ApiVersion("2.0")]
			get { return showLineLabels.Value; }
			[ApiVersion("2.0")]
			set {
				showLineLabels.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to show marker labels.
		/// </summary>
		public bool ShowMarkerLabels {
			[ApiVersion("2.0")]
			get { return showMarkerLabels.Value; }
			[ApiVersion("2.0")]
			set {
				showMarkerLabels.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets whether labels should be visible for all rows or only for marked rows.
		/// </summary>
		public LabelVisibility LabelVisibility {
			[ApiVersion("2.0")]
			get { return labelVisibility.Value; }
			[ApiVersion("2.0")]
			set {
				// Validation ensures only defined LabelVisibility values reach the property;
				// rendering treats All and Marked as "show", anything else as hidden.
				Robustness.ValidateEnum("value", typeof(LabelVisibility), value);
				labelVisibility.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the font used for line labels on the visualization.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		public Font LabelFont {
			[ApiVersion("2.0")]
			get { return LabelFontInternal.ConvertToSystemDrawing(); }
			[ApiVersion("2.0")]
			set {
				LabelFontInternal = value.ConvertToSfFont();
			}
		}

		/// <summary>
		/// Gets the metadata which describes the font of labels on the visualization.
		/// </summary>
		public FontMetadata LabelFontMetadata {
			[ApiVersion("12.5.0")]
			get {
				// Reads the font through the trellis panel content containment model, so the
				// result reflects the resolved font for panel content rather than just the raw
				// stored value.
				return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata();
			}

			[ApiVersion("12.5.0")]
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				this.LabelFontInfo = value.ToFontInfo();
			}
		}

		internal SfFont LabelFontInternal {
			get {
				// Derives the drawing font from LabelFontMetadata each time, so the internal and
				// public font views cannot disagree.
				return LabelFontMetadata.ToFontInfo().ToCachedFont();
			}

			set {
				Robustness.ValidateArgumentNotNull("value", value);
				this.LabelFontInfo = new FontInfo(value);
			}
		}

		internal FontInfo? LabelFontInfo {
			// Backed by the LabelFont document property rather than a field; a null value means no
			// font has been set on this node.
			get { return this.GetNullableProperty<FontInfo>((FontPropertyName)PropertyNames.LabelFont); }

			set { this.SetNullableProperty((FontPropertyName)PropertyNames.LabelFont, value); }
		}

		/// <summary>
		/// Gets the details of this visualization.
		/// </summary>
		public ParallelCoordinatePlotDetails Details {
			[ApiVersion("2.0")]
			get { return details; }
		}

		/// <summary>
		/// Whether the visualization supports manual zoom.
		/// </summary>
		internal override bool CanZoom {
			// Manual zoom only makes sense with at least one column; with an empty column list
			// zooming is refused even if ManualZoom is on.
			get { return columns.ManualZoom && columns.Count > 0; }
		}

		/// <summary>
		/// The maximum number of rows that will be plotted as separate lines without aggregation when the visualization is auto-configured.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal int MaxAutoConfigureLinesForUnaggregatedPlot {
			// The row-count threshold comes from a shared heuristics service, so AutoConfigureCore
			// reads the current setting at the time it runs.
			get { return Context.GetService<VisualizationHeuristicsSettings>().ParallellCoordinatePlotAutoAggregationLimit; }
		}

		/// <summary>
		/// Whether the visualization prefers hardware rendering.
		/// </summary>
		internal override bool PreferHardwareRendering {
			// Switches to hardware rendering only when the estimated complexity is above 100.
			get { return EstimateComplexity() > 100; }
		}

		/// <summary>
		/// Supplies the row mapper each scale uses for its ticks and labels. The left scale gets a
		/// fixed 0..1 real mapper, the right scale borrows the reference column's mapper or null
		/// when no reference is set, and the bottom scale gets a discrete mapper over the columns,
		/// limited to the zoom range when manual zoom is on. Any other target yields null.
		/// </summary>
		INumericRowMapper IRowMapperProvider.GetRowMapper(object target) {
			if (target == leftScale) {
				return ContinuousRowMapper.Create(DataType.Real, Elteno.Dxp.Data.Range.UnitRange);
			} else if (target == rightScale) {
				ParallelCoordinatePlotColumn pcc = Columns.ActivePlotColumnReference;
				return pcc == null ? null : pcc.RowMapper;
			} else if (target == bottomScale) {
				return columns.ManualZoom
					? new DiscreteValueRowMapper(columns.ToArray(), columns.ZoomRange)
					: new DiscreteValueRowMapper(columns.ToArray());
			} else {
				return null;
			}
		}

		internal override void HandleMultipleSelectionsCore() {
			// Multiple selections go to coloring when the color axis is free; otherwise, if not
			// already trellised, the plot switches to panel trellising and places them on the
			// panel axis. If already trellising with color in use, nothing changes.
			if (ColorAxis.PlotExpression.IsEmpty) {
				ApplySelectionsOnAxis(ColorAxis);
			} else if (!Trellis.IsTrellising) {
				Trellis.TrellisMode = TrellisMode.Panels;
				ApplySelectionsOnAxis(Trellis.PanelAxis);
			}
		}

		internal override void InitViewContext(Plot2dViewContext viewContext) {
			base.InitViewContext(viewContext);
			// The bottom scale provides the horizontal device mapping for panels, which
			// PanelMappers later reads as panel.XDeviceMapper.
			viewContext.PlotLayout.SetPanelDeviceMapperProviders(bottomScale, (IPlot2dPanelMapperProvider)null);
			viewContext.PlotLayout.AddPageArea(new SingleScalePageArea(leftScale, false));
			viewContext.PlotLayout.AddPageArea(new SingleScalePageArea(rightScale, true));
			viewContext.PlotLayout.AddPageArea(bottomScale);
		}

		/// <summary>
		/// Appends the line-by legend item and then the color legend item after the base items, so
		/// they appear in that order.
		/// </summary>
		internal override void GetDefaultLegendItems(IList<LegendItem> items) {
			base.GetDefaultLegendItems(items);
			items.Add(lineByAxis.LegendItem);
			items.Add(colorAxis.LegendItem);
		}


		/// <summary>
		/// Any change to an axis data configuration, to whether the color column is included in the
		/// plot view, or to the columns' or details' own triggers causes the plot data to be
		/// rebuilt.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers) {
			base.ConfigurePlotDataTriggers(triggers);
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));

			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Coloring),
													 Coloring.PropertyNames.IncludeColorColumnInPlotView));
			Columns.ConfigurePlotDataTriggers(triggers);
			Details.ConfigurePlotDataTriggers(triggers);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf) {
			base.ConfigurePlotData(conf);
			// A fresh GUID is appended on every configuration, so each rebuilt plot data view gets
			// a distinct name.
			conf.ViewName = "ParallelCoordinatePlot" + Guid.NewGuid().ToString();
		}

		internal override bool GenerateCategoryColumn(IDataAxis axis) {
			// No category column is generated for the line-by axis; every other axis falls through
			// to the base behavior.
			if (((IDataAxis)axis) == LineByAxis) {
				return false;
			}
			return base.GenerateCategoryColumn(axis);
		}

		/// <summary>
		/// Collects the base expression columns and then adds those needed by the plot columns and
		/// the details table, returning the same list instance.
		/// </summary>
		internal override IList<IExpressionColumn> GetExpressionColumns() {
			IList<IExpressionColumn> columns = base.GetExpressionColumns();
			Columns.AddExpressionColumns(columns);
			Details.AddExpressionColumns(columns);
			return columns;
		}

		/// <summary>
		/// Registers the line-by and color axes' data configurations so their expressions are part
		/// of the plot data.
		/// </summary>
		internal override IList<IDataAxis> GetAxes() {
			IList<IDataAxis> axes = base.GetAxes();
			axes.Add(lineByAxis.DataConfiguration);
			axes.Add(colorAxis.DataConfiguration);
			return axes;
		}

		internal override IZoomable[] GetAxesForZoom() {
			// Zooming applies only to the column collection, which is also what OnZoomRectangle
			// updates.
			return new IZoomable[] { Columns };
		}

		// configure rule defintions when visualization is attached to the document
		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers) {
			base.ConfigureRuleDefinitionTriggers(triggers);

			ColorAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		// configure rule defintions for the actual calculations
		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder) {
			base.ConfigureRuleDefinitions(configurationBuilder);

			ColorAxis.ConfigureRuleDefinitions(configurationBuilder, Trellis);
		}

		/// <summary>
		/// Replaces the columns from the current data table with up to four picks, then chooses a
		/// color axis. Passes run in priority order: numeric columns, remaining numeric columns,
		/// columns categorized as categories, and finally any remaining column. Every pass stops
		/// adding at four columns. Columns used or excluded go into avoidColumns so later passes
		/// and the color search skip them. Returns early without changes when there is no data
		/// table.
		/// </summary>
		internal override void AutoConfigureCore() {
			base.AutoConfigureCore();

			DataTable table = Data.DataTableReference;

			if (table == null) {
				return;
			}

			// Hierarchy columns are excluded from the start, so they are never plotted as
			// measures.
			columns.Clear();
			HashSet<DataColumn> avoidColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			avoidColumns.AddRange(from c in table.Columns where c.IsHierarchyColumn select c);

			IMethodRegistry methodRegistry = table.Capabilites.MethodRegistry;
			// Aggregation is used when the table cannot provide RowId or BaseRowId methods, or
			// when it has more rows than the heuristic limit; for example with a limit of 1000, a
			// 5000-row table is aggregated.
			bool hasAggregations = !methodRegistry.HasMethod("RowId") || !methodRegistry.HasMethod("BaseRowId") || table.RowCount > MaxAutoConfigureLinesForUnaggregatedPlot;

			// Without aggregation each row becomes its own line by grouping on the row number.
			if (!hasAggregations) {
				LineByAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;
			}

			foreach (DataColumn c in table.Columns) {
				ColumnCategory cat = ColumnCategories.GetCategory(c);
				// Non-simple data types are excluded from every later pass and from the color axis
				// search.
				if (!c.Properties.DataType.IsSimple) {
					avoidColumns.Add(c);
				} else if (columns.Count < 4) {
					if (ColumnCategories.CategoryImpliesNumericData(cat)) {
						if (hasAggregations) {
							// To ensure at least one aggregating column in the PCP      
							columns.Add(new ParallelCoordinatePlotColumn(GetAutoConfigureAggregatingExpression(c, table, null)));
						} else {
							columns.Add(new ParallelCoordinatePlotColumn(PlotExpressionParsed.ColumnContinuousUnqualified(c.Name)));
						}
						avoidColumns.Add(c);
					}
				}
			}

			// Next we are going to add numeric columns
			foreach (DataColumn c in table.Columns.Where(c => !avoidColumns.Contains(c))) {
				// Applies the same numeric test as the first pass to columns not yet used; each
				// added column is also marked as used.
				ColumnCategory cat = ColumnCategories.GetCategory(c);
				if (columns.Count < 4 && ColumnCategories.CategoryImpliesNumericData(cat)) {
					if (hasAggregations) {
						columns.Add(new ParallelCoordinatePlotColumn(GetAutoConfigureAggregatingExpression(c, table, null)));
					} else {
						columns.Add(new ParallelCoordinatePlotColumn(PlotExpressionParsed.ColumnContinuousUnqualified(c.Name)));
					}
					avoidColumns.Add(c);
				}
			}

			// and then numeric and categorical columns
			foreach (DataColumn c in table.Columns.Where(c => !avoidColumns.Contains(c))) {
				// Third priority: columns categorized as categories, plotted through the same
				// aggregate or continuous expression as the numeric picks.
				ColumnCategory cat = ColumnCategories.GetCategory(c);
				if (columns.Count < 4 && cat == ColumnCategory.Categories) {
					if (hasAggregations) {
						columns.Add(new ParallelCoordinatePlotColumn(GetAutoConfigureAggregatingExpression(c, table, null)));
					} else {
						columns.Add(new ParallelCoordinatePlotColumn(PlotExpressionParsed.ColumnContinuousUnqualified(c.Name)));
					}
					avoidColumns.Add(c);
				}
			}

			// and then numeric columns
			foreach (DataColumn c in table.Columns.Where(c => !avoidColumns.Contains(c))) {
				// Final fallback takes any remaining column in table order until four columns are
				// plotted; for example a table with two numeric and three text columns plots both
				// numeric columns and then fills the last two slots from the remaining columns
				// through the category pass or this fallback.
				if (columns.Count < 4) {
					if (hasAggregations) {
						columns.Add(new ParallelCoordinatePlotColumn(GetAutoConfigureAggregatingExpression(c, table, null)));
					} else {
						columns.Add(new ParallelCoordinatePlotColumn(PlotExpressionParsed.ColumnContinuousUnqualified(c.Name)));
					}
					avoidColumns.Add(c);
				}
			}

			// Make the last column the reference column.
			columns.ActivePlotColumnReference = columns.Count > 0 ? columns[columns.Count - 1] : null;

			// Axis and misc
			DataColumn axisColumn = ColumnCategories.FindCategoricalColumn(table, avoidColumns, false);

			// A categorical color column is preferred; if none is found among unused columns, a
			// numeric one is aggregated onto the color axis, and if neither exists the color axis
			// is left as it is.
			if (axisColumn != null) {
				avoidColumns.Add(axisColumn);
				ColorAxis.AxisMode = AxisMode.Categorical;
				ColorAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(axisColumn);
			} else {
				axisColumn = ColumnCategories.FindNumericColumn(table, avoidColumns, null);

				if (axisColumn != null) {
					AutoConfigureAggregatingAxis(ColorAxis, axisColumn, table, avoidColumns);
				}
			}

			// The right scale shows the reference column's values, so it gets default formatting
			// and automatic label layout after the reference column is chosen.
			SetDefaultFormatting(RightScale);

			RightScale.LabelLayout = ScaleLabelLayout.Automatic;
		}

		/// <summary>
		/// Clears the column list and the data references of the color, line-by and details nodes
		/// after the base class clears its own.
		/// </summary>
		internal override void ClearDataReferencesCore() {
			base.ClearDataReferencesCore();

			Columns.Clear();
			ColorAxis.ClearDataReferences();
			LineByAxis.ClearDataReferences();
			Details.ClearDataReferences();
		}

		internal override void Accept(IVisualizationVisitor visitor) {
			visitor.Visit(this);
		}

		/// <summary>
		/// Gets the visualization details.
		/// </summary>
		/// <returns>The visualization details, or null.</returns>
		internal override Details GetDetails() {
			return details;
		}

		/// <summary>
		/// Counts each render of this plot type in the performance counters.
		/// </summary>
		internal override void LogRendering() {
			CorePerformanceCounters.Visualization.IncreasePcpRenderCount();
		}

		/// <summary>
		/// Renders one trellis panel: gridlines from the left scale, then unmarked lines, then
		/// marked lines on top, then optional marker and line labels collected into the view
		/// context and painted last with a background box.
		/// </summary>
		internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
			using (Timing.BeginBlock("ParallelCoordinatePlot.OnRenderPanel")) {
				ctx.AntiAlias = ctx.DefaultAntiAlias;

				// The mappers are cached on the panel and reused by labels, picking and marking,
				// so all of them agree on where each line lies.
				PanelMappers panelMappers = GetMappersForPanel(panel);
				// Resets this plot's rendered-label list; label generation below appends to it and
				// OnPickPanel later searches it.
				viewContext.Items.SetRenderedLabels(this, new List<RenderedLabel>());

				IndexSet panelRows = panel.GetRowsAsSelection(PlotDataModel.View);

				((IPlot2dPanelMapperProvider)leftScale).RenderGridlines(ctx, ((IPlot2dPanelMapperProvider)leftScale).CreateDeviceMapper(ctx, new RangeF(panel.InnerBounds.Bottom, panel.InnerBounds.Top)), new DrawArea(panel.OuterBounds, panel.Margins, null, null), viewContext);

				using (Timing.BeginBlock("RenderLines")) {

					// The renderer is sized for the panel's row count times the column count and
					// uses the fixed LineWidth for every line.
					using (LineRenderer lineRenderer = ctx.CreateLineRenderer(panelRows.Count, panelMappers.ColumnCount,
						new RangeF(LineWidth, LineWidth), false)) {
						// Set by the first pass whenever a marked row is seen, so the second,
						// filtered pass runs only when there is something marked to draw.
						bool anyMarkedLines = false;

						DataRowCursorBuilder rowCursorBuilderForUnmarked = new DataRowCursorBuilder(PlotDataModel.View);
						rowCursorBuilderForUnmarked.Where(panelRows);

						var unmarkedColorCursor = colorAxis.CreateColorCursor(panel.IsTrellising, panel.TrellisFeatureIndex, rowCursorBuilderForUnmarked);

						var numericCursors = panelMappers.CreateNumericCursors(rowCursorBuilderForUnmarked);
						var markedCursor = rowCursorBuilderForUnmarked.Create<bool>(PlotDataModel.View.GetColumn(PlotDataModel.MarkingColumnName));

						// With no columns there are no numeric cursors and nothing is drawn.
						if (numericCursors.Count > 0) {
							using (Timing.BeginBlock("DrawUnmarkedLines")) {
								using (var rowCursor = rowCursorBuilderForUnmarked.Build()) {
									DrawLines(rowCursor, markedCursor, numericCursors, panelMappers, lineRenderer, unmarkedColorCursor, true, ref anyMarkedLines,
											  GetUnmarkedColorEffect(viewContext.ContainerBox));
								}
							}
						}

						// Marked rows are drawn in a second pass after all unmarked rows, so they
						// appear on top.
						if (anyMarkedLines) {
							DataRowCursorBuilder rowCursorBuilderForMarked = new DataRowCursorBuilder(PlotDataModel.View);
							rowCursorBuilderForMarked.Where(panelRows);

							IDataColumn markedColumn = PlotDataModel.View.GetColumn(PlotDataModel.MarkingColumnName);
							ExpressionCursor<bool> markedState = rowCursorBuilderForMarked.Create<bool>(markedColumn);
							// Restricts this pass to marked rows, so DrawLines draws every row it
							// visits without skipping.
							rowCursorBuilderForMarked.WhereColumnIs(markedColumn, true);

							double colorValue = 0;
							// When separate marked coloring is on, every marked line uses the
							// fixed MarkedColor; otherwise it keeps its color-axis color, adjusted
							// by MarkedColorEffect.
							var markedColorCursor = UseSeparateColorForMarkedItems
															? ColorCursors.CreateFixedColorCursor(MarkedColor, rowCursorBuilderForMarked, colorValue)
															: colorAxis.CreateColorCursor(panel.IsTrellising, panel.TrellisFeatureIndex, rowCursorBuilderForMarked);

							var numericCursorsForMarkedRows = panelMappers.CreateNumericCursors(rowCursorBuilderForMarked);

							if (numericCursorsForMarkedRows.Count > 0) {
								using (Timing.BeginBlock("DrawMarkedLines")) {
									using (var rowCursor = rowCursorBuilderForMarked.Build()) {
										DrawLines(rowCursor, markedState, numericCursorsForMarkedRows, panelMappers, lineRenderer, markedColorCursor, false, ref anyMarkedLines,
												  MarkedColorEffect);
									}
								}
							}
						}
					}
				}

				// Labels are generated only when LabelVisibility is All or Marked; GenerateLabels
				// and GenerateLineLabels then narrow to marked rows themselves in the Marked case.
				if (ShowMarkerLabels) {
					if (LabelVisibility == LabelVisibility.All || LabelVisibility == LabelVisibility.Marked) {
						GenerateLabels(ctx, panel, panelRows, viewContext);
					}
				}

				if (ShowLineLabels) {
					if (LabelVisibility == LabelVisibility.All || LabelVisibility == LabelVisibility.Marked) {
						GenerateLineLabels(ctx, panel, panelRows, viewContext);
					}
				}

				using (ctx.UseFont(LabelFontInternal)) {
					foreach (RenderedLabel rl in viewContext.Items.GetRenderedLabels(this)) {
						// Each label gets a filled rectangle in the container's background color
						// first, so text stays readable over the lines beneath it.
						ctx.FillRectangle(panel.ViewContext.ContainerBox.GetBackgroundColorInHierarchy(), rl.Bounds);
						ctx.DrawString(panel.ViewContext.ContainerBox.Color, rl.Label, rl.Bounds);
					}
				}
			}
		}

		internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows) {
			// Highlighting is drawn only when exactly one panel row is highlighted; zero or
			// several rows draw nothing.
			if (highlightedPanelRows.Count != 1)
				return;

			ctx.AntiAlias = true;

			var panelMappers = GetMappersForPanel(panel);

			DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(PlotDataModel.View);
			var unmarkedColorCursor = colorAxis.CreateColorCursor(panel.IsTrellising, panel.TrellisFeatureIndex, rowCursorBuilder);
			var numericCursors = panelMappers.CreateNumericCursors(rowCursorBuilder);
			var markedCursor = rowCursorBuilder.Create<bool>(PlotDataModel.View.GetColumn(PlotDataModel.MarkingColumnName));

			// The row filter is applied after the cursors are created from the same builder, and
			// all cursors advance together with the built row cursor.
			rowCursorBuilder.Where(highlightedPanelRows);
			using (DataRowCursor2 rowCursor = rowCursorBuilder.Build()) {
				ColorEffect markedEffect = MarkedColorEffect;
				ColorEffect unmarkedEffect = GetUnmarkedColorEffect(viewContext.ContainerBox);

				while (rowCursor.MoveNext()) {
					var color = unmarkedColorCursor.CurrentValue.ToColor();
					DrawHighlight(viewContext, ctx, numericCursors, panelMappers, markedCursor.CurrentValue ? markedEffect.ApplyEffect(color) : unmarkedEffect.ApplyEffect(color));
				}
			}
		}

		/// <summary>
		/// Reserves right margin for line labels: the width of the sample text "50000.00" in the
		/// label font, capped at 20% of the panel width; for a 500-pixel panel the margin is at
		/// most 100.
		/// </summary>
		internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo) {
			if (ShowLineLabels) {
				using (ctx.UseFont(LabelFontInternal)) {
					layoutInfo.Margins.Right = Math.Min(ctx.MeasureString("50000.00", 0).Width,
						layoutInfo.PanelSize.Width * 0.2f);
				}
			}
		}

		/// <summary>
		/// Picks a line under the pointer and builds a marker with detail values for it; when no
		/// line is hit, falls back to the rendered labels.
		/// </summary>
		internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo) {
			DataView2WithHierarchies view = PlotDataModel.View;
			if (view == null)
				return;
			IndexSet panelRows = panel.GetRowsAsSelection(view);
			int pickRowIndex = -1;
			// Every line is tested and a later match overwrites an earlier one, so the last
			// matching row in enumeration order wins.
			foreach (Line line in EnumerateLines(panel, panelRows)) {
				if (line.Contains(pickInfo.Position, pickInfo.Distance)) {
					pickRowIndex = line.RowIndex;
				}
			}

			if (pickRowIndex >= 0) {
				RectangleF item = new RectangleF(pickInfo.Position, new SizeF(1, 1));
				string tupleId = PlotDataModel.GetTupleId(pickRowIndex);
				Marker mark = new Marker(view, pickRowIndex, item, tupleId);

				DataRowCursorBuilder rc = new DataRowCursorBuilder(view);
				rc.WhereRow(pickRowIndex);
				var detailsBuilder = new DetailsCursor(Details.GetDetailGenerators(rc))
				{ ViewContext = viewContext };
				detailsBuilder.ForAll(rc, mark.Details.Add);

				pickInfo.SetResult(mark);
			} else {
				// Labels are searched in reverse order so the most recently added label, which is
				// painted last and sits on top, is picked first.
				foreach (RenderedLabel rl in viewContext.Items.GetRenderedLabels(this).AsEnumerable().Reverse()) {
					if (rl.Bounds.Contains(pickInfo.Position)) {
						pickInfo.SetResult(rl);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Steps keyboard focus through the panel's interactive rows and highlights the row
		/// reached. With no current row, or one beyond the set's capacity, it starts at the first
		/// row. Left or Down moves forward and wraps to the first row; any other direction moves
		/// backward and wraps to the last. The index is stored in the view context so the next call
		/// continues from it.
		/// </summary>
		internal override void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo) {
			int? currentRowIndex = viewContext.Items.VisualViewContextPickItems.CurrentLineIndex;
			int pickRowIndex = currentRowIndex == null ? -1 : currentRowIndex.Value;
			var panelRows = panel.GetRowsAsSelection(this.PlotDataModel.View);
			panelRows = this.PlotDataModel.View.GetInteractiveRows(panelRows);

			if (pickRowIndex == -1 || pickRowIndex > panelRows.Capacity) {
				pickRowIndex = panelRows.GetNextIndex(-1);
				viewContext.Items.VisualViewContextPickItems.CurrentLineIndex = pickRowIndex;
			} else if (pickInfo.Direction == PickDirection.Left || pickInfo.Direction == PickDirection.Down) {
				pickRowIndex = panelRows.GetNextIndex(pickRowIndex);
				viewContext.Items.VisualViewContextPickItems.CurrentLineIndex = pickRowIndex;

				if (pickRowIndex == -1) {
					pickRowIndex = panelRows.GetNextIndex(-1);
					viewContext.Items.VisualViewContextPickItems.CurrentLineIndex = pickRowIndex;
				}
			} else {
				pickRowIndex = panelRows.GetPreviousIndex(pickRowIndex);
				viewContext.Items.VisualViewContextPickItems.CurrentLineIndex = pickRowIndex;

				if (pickRowIndex == -1) {
					pickRowIndex = panelRows.GetPreviousIndex(panelRows.Capacity);
					viewContext.Items.VisualViewContextPickItems.CurrentLineIndex = pickRowIndex;
				}
			}

			if (pickRowIndex != -1) {
				// The result highlights a single row in a set sized to the whole view's row count.
				IndexSet highlightRows = new IndexSet(PlotDataModel.View.GetRowCount(), false);
				highlightRows.AddIndex(pickRowIndex);
				pickInfo.Result = new PickResult(highlightRows);
			}
		}


		/// <summary>
		/// Columns sit at integer positions on the x mapper, so column i is drawn at
		/// MapToDevice(i); for example three columns map positions 0, 1 and 2.
		/// </summary>
		static float[] GetXDeviceCoordinates(PanelMappers panelMappers) {
			int colCount = panelMappers.ColumnCount;
			float[] xDeviceCoordinates = new float[colCount];
			for (int col = 0; col < colCount; col++) {
				xDeviceCoordinates[col] = panelMappers.XDeviceMapper.MapToDevice(col);
			}
			return xDeviceCoordinates;
		}

		/// <summary>
		/// Lazily yields one hit-testing Line per interactive row among the given rows, built with
		/// the same geometry as drawing. Because it is an iterator, the row cursor is disposed when
		/// enumeration ends or the caller leaves a foreach early.
		/// </summary>
		private IEnumerable<Line> EnumerateLines(Plot2dPanel panel, IndexSet rows) {
			var view = PlotDataModel.View;
			if (view == null) {
				yield break;
			}
			var panelMappers = GetMappersForPanel(panel);

			DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(PlotDataModel.View);
			List<ExpressionCursor<double>> numericCursors = new List<ExpressionCursor<double>>();
			foreach (ContinuousRowMapper mapper in panelMappers.RowMappers) {
				ExpressionCursorBuilder<double> builder;
				mapper.TryCreateTransformedNumericCursor(out builder);
				numericCursors.Add(rowCursorBuilder.Create(builder));
			}

			rowCursorBuilder.Where(rows);
			// Only rows that are interactive in the view are enumerated, so non-interactive rows
			// cannot be picked, marked or activated.
			VisualizationData.WhereInteractive(rowCursorBuilder, PlotDataModel.View);
			int lineWidth = this.lineWidth.Value;
			bool breakOnEmpty = BreakOnEmpty;
			// The row index cursor gives each yielded Line the view row it came from, which
			// callers use to mark or pick that row.
			var rowIndexCursor = rowCursorBuilder.CreateRowIndex();
			using (var rowCursor = rowCursorBuilder.Build()) {
				float[] xDeviceCoordinates = GetXDeviceCoordinates(panelMappers);
				while (rowCursor.MoveNext()) {
					yield return
						CreateLine(lineWidth, breakOnEmpty, xDeviceCoordinates, panelMappers.YDeviceMappers, numericCursors,
							rowIndexCursor.CurrentValue);
				}
			}
		}

		/// <summary>
		/// Records the first line within 5 device units of the point, plus half the line width, as
		/// the current line for keyboard picking; -1 is stored when no line is close enough.
		/// </summary>
		internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point) {
			IndexSet rows = panel.GetRowsAsSelection(PlotDataModel.View);
			foreach (Line line in EnumerateLines(panel, rows)) {
				if (line.Contains(point, 5)) {
					viewContext.Items.VisualViewContextPickItems.CurrentLineIndex = line.RowIndex;
					return;
				}
			}

			viewContext.Items.VisualViewContextPickItems.CurrentLineIndex = -1;
		}

		internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo) {
			IndexSet rows = panel.GetRowsAsSelection(PlotDataModel.View);
			foreach (Line line in EnumerateLines(panel, rows)) {
				if (line.Intersects(markInfo.BoundingBox)) {
					// The bounding box is tested first; rectangle marking accepts that result,
					// while other marking shapes must also intersect the exact bounds point list.
					if (markInfo.IsRectangleMarking || line.Intersects(markInfo.Bounds)) {
						markInfo.MarkIndex(line.RowIndex);
					}
				}
			}
		}

		internal override ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF rectangle) {
			// Only the x direction zooms; the rectangle is turned into a range over the column
			// collection using the panel's x mapper.
			return ZoomUtilities.ZoomRectangle(rectangle, panel.XDeviceMapper, columns, null, null);
		}

		/// <summary>
		/// Get the dimensions for the visualization.
		/// </summary>
		/// <returns>The dimensions of the visulization.</returns>
		internal override DimensionDescriptionCollection GetDimensions() {
			// Describes the plot as Color, Group and either a single Y dimension or a Measures
			// dimension listing every column expression joined by ", ", plus a Labels flag;
			// InitFrom reads the same shape back.
			DimensionDescriptionCollection ret = new DimensionDescriptionCollection(Title);

			DimensionDescription axisDimension = new DimensionDescription("Color", ColorAxis);
			ret.AddDimension(axisDimension);

			DimensionDescription categoryDimension = new DimensionDescription("Group",
																			  LineByAxis);
			ret.AddDimension(categoryDimension);

			// One column gives a Y dimension with that column's expression; zero or several
			// columns give a Measures dimension, whose value text is empty when there are no
			// columns.
			if (Columns.Count == 1) {
				ParallelCoordinatePlotColumn column = Columns[0];
				DimensionDescription category2Dimension = new DimensionDescription("Y",
																				   column.Expression,
																				   false,
																				   column);
				ret.AddDimension(category2Dimension);
			} else {
				List<string> values = new List<string>();
				foreach (ParallelCoordinatePlotColumn column in Columns) {
					values.Add(column.Expression);
				}
				var valueString = string.Join(", ", values.ToArray());
				DimensionDescription category2Dimension = new DimensionDescription("Measures",
																				   valueString, false, Columns);
				ret.AddDimension(category2Dimension);
			}


			// The Labels flag is true only when visibility is All and marker labels are on;
			// marked-only labels or line labels alone report false.
			ret.AddFlag(new FlagDescription("Labels", LabelVisibility == LabelVisibility.All && ShowMarkerLabels));

			return ret;
		}

		/// <summary>
		/// Rebuilds this plot from another visualization's dimensions and returns false when no
		/// usable configuration results. Color and Group dimensions go to the color and line-by
		/// axes. Columns come from the remaining unnamed dimensions, taking at most ten column
		/// names across all of them. At least two plot columns must be created; fewer returns
		/// false.
		/// </summary>
		internal override bool InitFrom(Visualization sourceVisualization) {
			base.InitFrom(sourceVisualization);

			DimensionDescriptionCollection dimensions = sourceVisualization.GetDimensions();
			if (dimensions.Count == 0)
				return false;

			var usedDimensions = new List<DimensionDescription>();

			// color on axis or first dimension
			DimensionDescription dimension = dimensions.GetDimension("Color", usedDimensions);
			InitAxisFromDimension(ColorAxis, dimension, false, usedDimensions);

			// Category axis
			DimensionDescription categoryDimension = dimensions.GetCategoricalDimension("Group", usedDimensions);
			InitAxisFromDimension(LineByAxis, categoryDimension, false, usedDimensions);

			// Pick columns
			List<QualifiedName> columnNames = new List<QualifiedName>();
			// Unnamed dimensions are fetched one at a time, adding each to usedDimensions so the
			// next call returns a different one.
			DimensionDescription umeasureDimension = dimensions.GetDimension(string.Empty, usedDimensions);
			const int columnLimit = 10;
			int count = columnLimit;

			// The limit counts column names across all dimensions; for example three dimensions
			// naming 4, 4 and 4 columns contribute 4, 4 and then 2, after which the loop ends.
			while (umeasureDimension != null && count > 0) {
				var expression = PlotExpressionParsed.Create(umeasureDimension.Expression, this);
				if (expression.IsValid) {
					foreach (QualifiedName qynames in expression.ColumnNamesQualified) {
						columnNames.Add(qynames);
						if (--count == 0)
							break;
					}
				}
				usedDimensions.Add(umeasureDimension);
				umeasureDimension = dimensions.GetDimension(string.Empty, usedDimensions);
			}

			// When aggregation is enabled each column is wrapped in the first aggregation method
			// its table offers for its data type; columns whose table, column or method cannot be
			// found are skipped.
			bool hasAggregations = IsAggregationEnabled();
			DataTable baseTable = Data.DataTableReference;
			DataManager dataManager = Columns.Context.GetService<DataManager>();

			foreach (var columnName in columnNames) {
				PlotExpressionParsed columnExpression = PlotExpressionParsed.ColumnContinuous(columnName);

				if (hasAggregations) {
					DataTable dataTable = baseTable;
					if (!string.IsNullOrEmpty(columnName.TableName)) {
						if (!dataManager.Tables.TryGetValue(columnName.TableName, out dataTable)) {
							continue;
						}
					}

					DataColumn column = null;
					if (!dataTable.Columns.TryGetValue(columnName.Name, out column)) {
						continue;
					}

					IPublicMethod method = dataTable.Capabilites.MethodRegistry.FindAggregationMethods(column.DataType).FirstOrDefault();
					if (method == null) {
						continue;
					}
					columnExpression = PlotExpressionParsed.SingleColumnMethodContinuous(method.Name, columnName);
				}

				ParallelCoordinatePlotColumn col = new ParallelCoordinatePlotColumn(columnExpression);

				Columns.Add(col);
			}

			// With fewer than two columns the result is treated as unusable; any columns already
			// added stay in the collection.
			if (Columns.Count < 2) {
				return false;
			}

			// The source's Labels flag turns both all-row label visibility and marker labels on or
			// off together.
			FlagDescription labelFlag = dimensions.GetFlag("Labels");
			if (labelFlag != null) {
				LabelVisibility = labelFlag.Flag ? LabelVisibility.All : LabelVisibility.None;
				ShowMarkerLabels = labelFlag.Flag;
			}
			return true;
		}

		internal override bool SupportsFilterRulesCore() {
			return true;
		}

		protected override string GenerateAutoTitleCore() {
			// Picks the title resource by which axes hold a non-empty expression whose first part
			// is not the row number: both, color only, line-by only, or neither.
			if (!ColorAxis.PlotExpression.IsEmpty && !LineByAxis.PlotExpression.IsEmpty && !LineByAxis.PlotExpression.AxisExpressions[0].IsRowNumber && !ColorAxis.PlotExpression.AxisExpressions[0].IsRowNumber) {
				return Elteno.Dxp.Application.Properties.Resources.ParallelCoordinatePlotAutoTitleColorAndLine;
			} else if (!ColorAxis.PlotExpression.IsEmpty && !ColorAxis.PlotExpression.AxisExpressions[0].IsRowNumber) {
				return Elteno.Dxp.Application.Properties.Resources.ParallelCoordinatePlotAutoTitleColor;
			} else if (!LineByAxis.PlotExpression.IsEmpty && !LineByAxis.PlotExpression.AxisExpressions[0].IsRowNumber) {
				return Elteno.Dxp.Application.Properties.Resources.ParallelCoordinatePlotAutoTitleLine;
			} else {
				return Elteno.Dxp.Application.Properties.Resources.ParallelCoordinatePlotDefaultTitle;
			}
		}

		/// <summary>
		/// Completes the step registered by the deserialization constructor: a right scale stored
		/// as a compatibility item is docked to the far side.
		/// </summary>
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks) {
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			Scale rs = compatibilityItems.Get(this, "RightScale") as Scale;
			if (rs != null) {
				rs.Dock = ScaleDock.Far;
			}
		}

		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager) {
			return preferenceManager.GetPreference<ParallelCoordinatePlotPreferences>();
		}

		internal override IEnumerable<string> EnumerateClassesCore() {
			yield return "parallel-coordinate-plot";
			foreach (string cls in base.EnumerateClassesCore())
				yield return cls;
		}

		/// <summary>
		/// Whether the visualization can use the data aggregation features.
		/// </summary>
		protected internal override bool IsAggregationEnabled() {
			// A line-by expression containing the row number means one line per row, which rules
			// out aggregation.
			return !LineByAxis.PlotExpression.ContainsRowNumber();
		}

		[DoNotUseOutsideAssembly]
		internal override bool SupportsTransparencyCore() {
			return true;
		}
		/// <summary>
		/// Writes every property under the names the deserialization constructor reads, including
		/// the label font document property.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			SerializeProperty(info, context, lineWidth);
			SerializeProperty(info, context, breakOnEmpty);
			SerializeProperty(info, context, maxNumberOfLabels);
			SerializeProperty(info, context, showLineLabels);
			SerializeProperty(info, context, showMarkerLabels);
			SerializeProperty(info, context, labelVisibility);
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.LabelFont);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, columns);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, colorAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Line, lineByAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LeftScale, leftScale);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RightScale, rightScale);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.BottomScale, bottomScale);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, details);
		}

		/// <summary>
		/// Routes service requests: row mappers and color rules to this plot, the column scale to
		/// the bottom scale, and coloring or rule hosts to the color axis; anything else goes to
		/// the base class.
		/// </summary>
		protected override object GetService(Type serviceType) {
			if (serviceType == typeof(IRowMapperProvider)) {
				return this;
			}
			if (serviceType == typeof(ParallelCoordinatePlotColumnScale)) {
				return bottomScale;
			}
			if (serviceType == typeof(IColorRuleVisualization)) {
				return this;
			} else if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost)) {
				return ColorAxis;
			}
			return base.GetService(serviceType);
		}

		/// <summary>
		/// Coloring rules apply per trellis panel and support several color scales, but not per
		/// column and not to label text.
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn {
			get { return false; }
		}

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis {
			get { return true; }
		}

		bool IColorRuleVisualization.SupportsSetColorOnText {
			get { return false; }
		}

		bool IColorRuleVisualization.SupportsMultipleColorScales {
			get { return true; }
		}

		/// <summary>
		/// The color axis holds the only coloring this plot exposes.
		/// </summary>
		IEnumerable<Coloring> IColorRuleVisualization.GetColoring() {
			yield return colorAxis.Coloring;
		}

		/// <summary>
		/// Adds gridlines, transparency and line-by configuration entries after those of the base
		/// class.
		/// </summary>
		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties() {
			foreach (IConfigurableProperty cp in base.GetConfigurableProperties()) {
				yield return cp;
			}
			yield return PcpGridlinesConfiguration.Create(this);
			yield return VisualizationTransparencyConfiguration.Create(this);
			yield return ParallelCoordinatePlotLineByConfiguration.Create(this);
		}

		/// <summary>
		/// Sets the line-by legend title from resources; both constructors call it.
		/// </summary>
		private void Init() {
			lineByAxis.LegendItem.SetTitle(Elteno.Dxp.Application.Properties.Resources.DisplayName_Line);
		}

		/// <summary>
		/// Creates the panel's mappers on first use and stores them in the panel's CustomData, so
		/// later calls for the same panel reuse them.
		/// </summary>
		private PanelMappers GetMappersForPanel(Plot2dPanel panel) {
			if (panel.CustomData == null) {
				panel.CustomData = new PanelMappers(this, panel);
			}
			return (PanelMappers)panel.CustomData;
		}

		/// <summary>
		/// Adds one label per plotted value, formatted from the column's data, placed near its
		/// point and adjusted to stay clear of its own line. Emission stops for the whole panel as
		/// soon as MaxNumberOfLabels labels exist.
		/// </summary>
		private void GenerateLabels(RenderContext ctx, Plot2dPanel panel, IndexSet rows, Plot2dViewContext viewContext) {
			using (ctx.UseFont(LabelFontInternal)) {
				PanelMappers panelMappers = GetMappersForPanel(panel);

				DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(this.PlotDataModel.View);
				List<ExpressionCursor<double>> numericCursors = new List<ExpressionCursor<double>>();
				List<ExpressionCursor<string>> textExpressionCursors = new List<ExpressionCursor<string>>();

				foreach (ContinuousRowMapper mapper in panelMappers.RowMappers) {
					ExpressionCursorBuilder<double> expressionCursorBuilder;
					mapper.TryCreateTransformedNumericCursor(out expressionCursorBuilder);
					numericCursors.Add(cursorBuilder.Create(expressionCursorBuilder));
					ExpressionCursor<string> labelCursor = cursorBuilder.CreateFormatted(mapper.DataColumn);
					textExpressionCursors.Add(labelCursor);
				}

				// The row filter is applied after all cursors are created, and every cursor
				// follows the built row cursor.
				cursorBuilder.Where(rows);

				// With marked-only visibility, only marked rows receive value labels.
				if (LabelVisibility == Application.Visuals.LabelVisibility.Marked) {
					cursorBuilder.WhereColumnIs(PlotDataModel.View.GetColumn(PlotDataModel.MarkingColumnName),
												true);
				}

				ExpressionCursor<int> rowIndexCursor = cursorBuilder.CreateRowIndex();
				using (DataRowCursor2 rowCursor = cursorBuilder.Build()) {
					float[] xDeviceCoordinates = GetXDeviceCoordinates(panelMappers);
					int lineWidth = this.LineWidth;
					float padding = lineWidth;
					var breakOnEmpty = BreakOnEmpty;
					int emitCount = 0;
					var itemCollection = viewContext.Items.GetRenderedLabels(this);

					while (rowCursor.MoveNext()) {
						int colCount = panelMappers.ColumnCount;

						Line line = CreateLine(lineWidth, breakOnEmpty, xDeviceCoordinates, panelMappers.YDeviceMappers,
											   numericCursors, rowIndexCursor.CurrentValue);

						for (int col = 0; col < colCount; col++) {
							// The cap is checked before each value, so with a limit of 100 the
							// method returns after the hundredth label even in the middle of a
							// row.
							if (emitCount >= MaxNumberOfLabels)
								return;

							// Empty values get no label, matching the gap left in the drawn line.
							if (!numericCursors[col].IsCurrentValueValid) {
								continue;
							}

							double v = numericCursors[col].CurrentValue;
							float x = xDeviceCoordinates[col];
							float y = panelMappers.YDeviceMappers[col].MapToDevice(v);
							string label = textExpressionCursors[col].CurrentValue;
							SizeF textSize = ctx.MeasureString(label);

							RectangleF bounds = new RectangleF(new PointF(x, y), textSize);
							// The first column's label starts at its x, middle columns are
							// centered, and the last is right-aligned; for a 40-wide label at x =
							// 300 on a middle column, the left edge is 280.
							if (col == 0) {
								bounds.X = x;
							} else if (col > 0 && col < colCount - 1) {
								bounds.X = x - textSize.Width / 2;
							} else {
								bounds.X = x - textSize.Width;
							}
							// The label sits above the point by its height plus the line width,
							// but never above the device range's High end, which the mapper takes
							// from the inner bounds' top.
							bounds.Y = Math.Max(y - textSize.Height - LineWidth, panelMappers.YDeviceMappers[col].DeviceRange.High);
							// If there is room below and the label covers its own line, it moves
							// below the point by the padding, which equals the line width.
							if (y + bounds.Height < panel.InnerBounds.Bottom) {
								if (line.Intersects(bounds)) {
									bounds.Y = y + padding;
								}
							}

							// The width is trimmed so the label ends at the panel's outer right
							// edge at most.
							bounds.Width = Math.Min(bounds.Right, panel.OuterBounds.Right) - bounds.Left;

							itemCollection.Add(new RenderedLabel(bounds, label));
							emitCount++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes one label per row in the right margin, joining the formatted color value and
		/// line-by value with the resource separator. Hierarchical axis columns contribute their
		/// node path. Each label is centered vertically on the row's value in the last column.
		/// Nothing is emitted without a color or line-by column, or without columns.
		/// </summary>
		private void GenerateLineLabels(RenderContext ctx, Plot2dPanel panel, IndexSet rows, Plot2dViewContext viewContext) {
			if (colorAxis.Column == null && lineByAxis.Column == null) {
				return;
			}

			if (Columns.Count == 0) {
				return;
			}

			using (ctx.UseFont(LabelFontInternal)) {
				// The label area is the strip between the inner and outer right edges, the margin
				// reserved by OnLayoutPanel.
				RectangleF labelArea = new RectangleF(panel.InnerBounds.Right, panel.OuterBounds.Top,
													  panel.OuterBounds.Right - panel.InnerBounds.Right,
													  panel.OuterBounds.Height);

				DataRowCursorBuilder rowCursorBuilder = new DataRowCursorBuilder(PlotDataModel.View);
				FormattedHierarchyCursor colorCursorHierarchy = null;
				ExpressionCursor<string> colorCursorTextual = null;
				// A hierarchical column is formatted through a hierarchy cursor; a plain column
				// uses a formatted text cursor.
				if (colorAxis.Column != null) {
					if (DataColumn.GetImplementationHierarchy(colorAxis.Column) != null) {
						colorCursorHierarchy = new FormattedHierarchyCursor(rowCursorBuilder, ColorAxis, PlotDataModel.View);
					} else {
						colorCursorTextual = rowCursorBuilder.CreateFormatted(colorAxis.Column);
					}
				}

				FormattedHierarchyCursor categoryCursorHierarchy = null;
				ExpressionCursor<string> categoryCursorTextual = null;
				if (lineByAxis.Column != null) {
					if (DataColumn.GetImplementationHierarchy(lineByAxis.Column) != null) {
						categoryCursorHierarchy = new FormattedHierarchyCursor(rowCursorBuilder, LineByAxis, PlotDataModel.View);
					} else {
						categoryCursorTextual = rowCursorBuilder.CreateFormatted(lineByAxis.Column);
					}
				}

				ExpressionCursorBuilder<double> rowMapperCursorBuilder;
				PanelMappers mappers = GetMappersForPanel(panel);
				if (mappers.ColumnCount == 0) {
					return;
				}
				// The last column positions the labels; if its row mapper cannot give a
				// transformed numeric cursor, no line labels are produced.
				if (!mappers.RowMappers[mappers.RowMappers.Count - 1].TryCreateTransformedNumericCursor(out rowMapperCursorBuilder)) {
					return;
				}
				ExpressionCursor<double> rowMapperCursor = rowCursorBuilder.Create(rowMapperCursorBuilder);

				rowCursorBuilder.Where(rows);

				if (LabelVisibility == Application.Visuals.LabelVisibility.Marked) {
					rowCursorBuilder.WhereColumnIs(PlotDataModel.View.GetColumn(PlotDataModel.MarkingColumnName), true);
				}

				StringBuilder sb = new StringBuilder();
				// The y mapper of the last column, matching the cursor above, so labels line up
				// with where lines end.
				DeviceMapper rowMapper = mappers.YDeviceMappers[mappers.YDeviceMappers.Count - 1];
				int emitCount = 0;

				using (DataRowCursor2 rowCursor = rowCursorBuilder.Build()) {
					while (rowCursor.MoveNext()) {
						// Emission stops for the panel once MaxNumberOfLabels labels exist; a row
						// without a valid last value is skipped without counting.
						if (emitCount >= MaxNumberOfLabels) {
							return;
						}

						if (!rowMapperCursor.IsCurrentValueValid)
								continue;

						sb.Clear();
						// Parts are added in fixed order, color then line-by, with the separator
						// only between non-empty predecessors; an all-empty result gives no label.
						if (colorCursorHierarchy != null) {
							if (sb.Length > 0) {
								sb.Append(Elteno.Dxp.Application.Properties.Resources.LineLabelsSeparatorString);
							}
							sb.Append(colorCursorHierarchy.NodePath());
						}
						if (colorCursorTextual != null) {
							if (sb.Length > 0) {
								sb.Append(Elteno.Dxp.Application.Properties.Resources.LineLabelsSeparatorString);
							}
							sb.Append(colorCursorTextual.CurrentValue);
						}
						if (categoryCursorHierarchy != null) {
							if (sb.Length > 0) {
								sb.Append(Elteno.Dxp.Application.Properties.Resources.LineLabelsSeparatorString);
							}
							sb.Append(categoryCursorHierarchy.NodePath());
						}
						if (categoryCursorTextual != null) {
							if (sb.Length > 0) {
								sb.Append(Elteno.Dxp.Application.Properties.Resources.LineLabelsSeparatorString);
							}
							sb.Append(categoryCursorTextual.CurrentValue);
						}

						string value = sb.ToString();

						if (value.Length > 0) {
							// The label box spans the full margin width and is centered on y; for
							// y = 120 and text height 14, its top is at 113.
							float y = rowMapper.MapToDevice(rowMapperCursor.CurrentValue);
							SizeF textSize = ctx.MeasureString(value);
							RectangleF bounds = new RectangleF(labelArea.Left, y - textSize.Height * 0.5f,
															   labelArea.Width, textSize.Height);
							viewContext.Items.GetRenderedLabels(this).Add(new RenderedLabel(bounds, value));
							emitCount++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds one polyline per contiguous run of valid values for each row to the shared
		/// renderer. When skipMarkedLines is true, marked rows are counted in anyMarkedLines but
		/// not drawn, which leaves them for the later marked pass. The color effect is applied to
		/// each row's color.
		/// </summary>
		private void DrawLines(DataRowCursor2 rowCursor, ExpressionCursor<bool> markedCursor, IList<ExpressionCursor<double>> numericCursors,
							  PanelMappers panelMappers,
							  LineRenderer lineRenderer, IDataRowCompatibleCursor<ColorInfo> colorCursor, bool skipMarkedLines, ref bool anyMarkedLines, ColorEffect colorEffect) {
			float[] xDeviceCoordinates = GetXDeviceCoordinates(panelMappers);
			int colCount = panelMappers.ColumnCount;
			bool breakOnEmpty = BreakOnEmpty;
			float lineWidth = LineWidth;

			while (rowCursor.MoveNext()) {
				// The flag is OR-ed in and never reset here, so once any visited row is marked it
				// stays true.
				anyMarkedLines |= markedCursor.CurrentValue;

				if (skipMarkedLines && markedCursor.CurrentValue) {
					continue;
				}

				List<PointF> currentSegment = new List<PointF>(colCount);
				ColorInfo color = colorEffect.ApplyEffect(colorCursor.CurrentValue);
				for (int col = 0; col < colCount; col++) {
					// With breakOnEmpty the current run is flushed and a new one starts; without
					// it the empty column is skipped and its neighbors join directly. For values
					// 5, empty, 7, breaking gives two single points and draws nothing, while not
					// breaking draws one segment from 5 to 7.
					if (!numericCursors[col].IsCurrentValueValid) {
						if (breakOnEmpty) {
							if (currentSegment.Count > 1) {
								lineRenderer.AddPolyLine(color, lineWidth, currentSegment);
							}
							currentSegment = new List<PointF>(colCount);
						}
					} else {
						double v = numericCursors[col].CurrentValue;
						currentSegment.Add(new PointF(xDeviceCoordinates[col], panelMappers.YDeviceMappers[col].MapToDevice(v)));
					}
				}
				// Runs with fewer than two points are not drawn, so an isolated value between
				// empties is invisible.
				if (currentSegment.Count > 1) {
					lineRenderer.AddPolyLine(color, lineWidth, currentSegment);
				}
			}
		}

		/// <summary>
		/// Draws one highlighted row as four stacked strokes from widest to narrowest, so the line
		/// gets a contrasting halo in the container's colors. Segments follow the same BreakOnEmpty
		/// rule as DrawLines.
		/// </summary>
		private void DrawHighlight(Plot2dViewContext viewContext, RenderContext ctx, IList<ExpressionCursor<double>> numericCursors,
									  PanelMappers panelMappers,
									  Color lineColor) {
			Box box = viewContext.ContainerBox;

			using (SfPen p = new SfPen(lineColor, LineWidth)) {
				// Stroke widths are LineWidth+6, +4 and +2 before the line color at LineWidth;
				// with width 1 these are 7, 5, 3 and 1.
				using (SfPen backgroundOutside = new SfPen(box.SecondaryColor.ToColor(), LineWidth + 6)) {
					ColorInfo lineBackgroundInside = box.Color;
					using (SfPen pen = new SfPen(lineBackgroundInside.ToColor(), LineWidth + 4)) {
						using (SfPen backgroundInside = new SfPen(box.SecondaryColor.ToColor(), LineWidth + 2)) {
							backgroundOutside.StartCap = backgroundOutside.EndCap = pen.StartCap = pen.EndCap = backgroundInside.StartCap = backgroundInside.EndCap = Elteno.Dxp.Drawing.Enums.SfLineCap.Round;
							backgroundOutside.MiterLimit = pen.MiterLimit = backgroundInside.MiterLimit = 1.1f;
							int colCount = panelMappers.ColumnCount;
							List<PointF> currentSegment = new List<PointF>(colCount);
							bool breakOnEmpty = BreakOnEmpty;
							for (int col = 0; col < colCount; col++) {
								if (!numericCursors[col].IsCurrentValueValid) {
									if (breakOnEmpty) {
										if (currentSegment.Count > 1) {
											var points = new PointF[currentSegment.Count];
											currentSegment.CopyTo(points, 0);
											// Order matters: each narrower stroke is drawn over
											// the wider one before it, leaving visible bands of
											// alternating colors.
											ctx.DrawLines(backgroundOutside, points);
											ctx.DrawLines(pen, points);
											ctx.DrawLines(backgroundInside, points);
											ctx.DrawLines(p, points);
										}
										currentSegment = new List<PointF>(colCount);
									}
								} else {
									double v = numericCursors[col].CurrentValue;
									currentSegment.Add(new PointF(panelMappers.XDeviceMapper.MapToDevice(col), panelMappers.YDeviceMappers[col].MapToDevice(v)));
								}
							}

							if (currentSegment.Count > 1) {
								var points = new PointF[currentSegment.Count];
								currentSegment.CopyTo(points, 0);
								ctx.DrawLines(backgroundOutside, points);
								ctx.DrawLines(pen, points);
								ctx.DrawLines(backgroundInside, points);
								ctx.DrawLines(p, points);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the hit-testing geometry for one row with the same rules as DrawLines. With
		/// breakOnEmpty each empty value starts a new segment; otherwise empty values are skipped.
		/// Single-point segments are kept but are ignored by Contains and Intersects.
		/// </summary>
		private static Line CreateLine(int lineWidth, bool breakOnEmpty, float[] xDeviceCoordinates, IList<DeviceMapper> yDeviceMappers, IList<ExpressionCursor<double>> numericValueCursors, int rowIndex) {
			Line line = new Line(lineWidth, rowIndex);
			int colCount = numericValueCursors.Count;
			IList<PointF> currentSegment = line.AddNewSegment(colCount);
			for (int col = 0; col < colCount; col++) {
				if (numericValueCursors[col].IsCurrentValueValid) {
					currentSegment.Add(new PointF(xDeviceCoordinates[col],
						yDeviceMappers[col].MapToDevice(numericValueCursors[col].CurrentValue)));
				} else if (breakOnEmpty) {
					currentSegment = line.AddNewSegment(colCount);
				}
			}
			return line;
		}

		/// <summary>
		/// Per-panel projection state: one x mapper shared by all columns, plus for each column its
		/// row mapper and a y mapper from that column's numeric range to the panel's inner
		/// bottom-to-top span. The two lists are read-only and have equal length, which is
		/// ColumnCount.
		/// </summary>
		private class PanelMappers {
			public PanelMappers(ParallelCoordinatePlot plot, Plot2dPanel panel) {
				DocumentNodeListBase<ParallelCoordinatePlotColumn> columns = plot.Columns;
				xDeviceMapper = panel.XDeviceMapper;
				List<ContinuousRowMapper> rowMappersLocal = new List<ContinuousRowMapper>(columns.Count);
				List<DeviceMapper> yDeviceMappersLocal = new List<DeviceMapper>(columns.Count);
				foreach (ParallelCoordinatePlotColumn column in columns) {
					ContinuousRowMapper r = column.RowMapper;
					// Empty pcp, no columns.
					if (r == null) {
						// If any column has no row mapper, both lists become empty, so ColumnCount
						// is zero and the panel draws, labels and hits nothing.
						rowMappers = new List<ContinuousRowMapper>(0);
						yDeviceMappers = new List<DeviceMapper>(0);
						return;
					}
					rowMappersLocal.Add(r);
					// The range is built from bottom to top, so low values map near the inner
					// bottom edge and high values near the top.
					yDeviceMappersLocal.Add(new DeviceMapper(r.NumericRange,
						new RangeF(panel.InnerBounds.Bottom, panel.InnerBounds.Top)));
				}
				rowMappers = rowMappersLocal.AsReadOnly();
				yDeviceMappers = yDeviceMappersLocal.AsReadOnly();
			}

			public int ColumnCount {
				get { return rowMappers.Count; }
			}

			public DeviceMapper XDeviceMapper {
				get { return xDeviceMapper; }
			}

			public IList<ContinuousRowMapper> RowMappers {
				get { return rowMappers; }
			}

			public IList<DeviceMapper> YDeviceMappers {
				get { return yDeviceMappers; }
			}

			/// <summary>
			/// Creates one transformed numeric cursor per column on the given builder, in column
			/// order, so index i matches YDeviceMappers[i].
			/// </summary>
			public IList<ExpressionCursor<double>> CreateNumericCursors(DataRowCursorBuilder cursorBuilder) {
				List<ExpressionCursor<double>> cursors = new List<ExpressionCursor<double>>();
				foreach (ContinuousRowMapper mapper in RowMappers) {
					ExpressionCursorBuilder<double> builder;
					mapper.TryCreateTransformedNumericCursor(out builder);
					cursors.Add(cursorBuilder.Create(builder));
				}
				return cursors;
			}



			private readonly DeviceMapper xDeviceMapper;
			private readonly IList<ContinuousRowMapper> rowMappers;
			private readonly IList<DeviceMapper> yDeviceMappers;

		}

		/// <summary>
		/// Device-space geometry of one row, split into point runs, used for hit testing and label
		/// placement; it knows its row index and line width.
		/// </summary>
		private sealed class Line {
			public Line(int lineWidth, int rowIndex) {
				lineSegments = new List<List<PointF>>(1);
				this.lineWidth = lineWidth;
				this.rowIndex = rowIndex;
			}

			public int RowIndex {
				get { return rowIndex; }
			}

			internal List<PointF> AddNewSegment(int capacity) {
				List<PointF> list = new List<PointF>(capacity);
				lineSegments.Add(list);
				return list;
			}

			/// <summary>
			/// True if the position lies within distance plus half the line width of any segment;
			/// with width 3 and distance 5 the tolerance is 6.5.
			/// </summary>
			internal bool Contains(PointF position, float distance) {
				foreach (List<PointF> lineSegment in lineSegments) {
					if (lineSegment.Count > 1) {
						for (int i = 0; i < lineSegment.Count - 1; i++) {
							Segment segment = new Segment(lineSegment[i], lineSegment[i + 1]);
							float d;
							if (segment.Distance(position, out d)) {
								// Only segments for which Distance reports success are compared,
								// so a point for which Distance returns false never counts as a
								// hit on that segment.
								if (d <= distance + lineWidth / 2.0f) {
									return true;
								}
							}
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Tests the segments against a point list, which OnMarkPanel passes for non-rectangle
			/// marking.
			/// </summary>
			internal bool Intersects(IList<PointF> hitBounds) {
				foreach (List<PointF> lineSegment in lineSegments) {
					if (lineSegment.Count > 1) {
						for (int i = 0; i < lineSegment.Count - 1; i++) {
							Segment segment = new Segment(lineSegment[i], lineSegment[i + 1]);
							if (segment.Intersection(hitBounds)) {
								return true;
							}
						}
					}
				}
				return false;
			}

			internal bool Intersects(RectangleF hitBounds) {
				// Widens the rectangle by half the line width using integer division, so width 1
				// adds nothing and width 3 adds 1 on each side.
				hitBounds.Inflate(lineWidth / 2, lineWidth / 2);
				foreach (List<PointF> lineSegment in lineSegments) {
					if (lineSegment.Count > 1) {
						for (int i = 0; i < lineSegment.Count - 1; i++) {
							Segment segment = new Segment(lineSegment[i], lineSegment[i + 1]);
							if (segment.Intersection(hitBounds)) {
								return true;
							}
						}
					}
				}
				return false;
			}

			private readonly int lineWidth;
			private readonly List<List<PointF>> lineSegments;
			private readonly int rowIndex;
		}
	}
}
