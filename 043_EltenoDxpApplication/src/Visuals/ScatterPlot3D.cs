/*
 * Draws a 3D scatter plot in which each row of the plot data view becomes a marker, with its X, Y
 * and Z position, color, size, shape and label each taken from its own axis or column. Axis values
 * are normalized into a cube centered on the origin, spanning [-0.5, 0.5] on each side, and kept
 * inside a margin of half the largest marker size. GetMarkers is the one producer of marker
 * positions, colors and sizes, and rendering, marker labels, highlighting, picking and marking all
 * use it. A panel render sets the viewport, camera, clip planes and light, then draws gridlines
 * and axis lines, then markers, then every billboard label collected along the way. State lives in
 * undoable properties and read-only sub-nodes, which the two constructors create or deserialize
 * under the same property names that GetObjectData writes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Gridlines;
using Elteno.Dxp.Application.Visuals.Configuration.ZoomSliders;
using Elteno.Dxp.Application.Visuals.Configuration.Jittering;
using Elteno.Dxp.Application.Visuals.Configuration.Shape;
using Elteno.Dxp.Application.Visuals.Configuration.MarkerSize;
using Elteno.Dxp.Application.Visuals.Configuration.Aggregation;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Visualization showing markers in an 3d-space. For each marker, the mapping is determined by color, row, and x-position, y-position, z-position and size expressions.
	/// </summary>
	[ApiVersion("2.2.0")]
	[ToolContext()]
	[PersistenceVersion(17, 0)]
	[Serializable]
	public sealed class ScatterPlot3D : TrellisVisualization, IColorRuleVisualization, IColorAxis
	{
		/// <summary>
		/// Fixed gray levels for the 3D scene: gridlines, axis lines, axis title text and tick
		/// label text. Marker labels use the global default text color instead. GridColor is passed
		/// explicitly to the grid renderers, while AxisColor is also used for the short tick stubs
		/// drawn when gridlines are off.
		/// </summary>
		private static readonly ColorInfo GridColor = ColorInfo.Gray(230);
		private static readonly ColorInfo AxisColor = ColorInfo.Gray(204);
		private static readonly ColorInfo AxisLabelColor = ColorInfo.Gray(102);
		private static readonly ColorInfo ScaleLabelColor = ColorInfo.Gray(175);
		private static readonly ColorInfo MarkerLabelColor = GlobalColors.DefaultTextColor;

		/// <summary>
		/// List of propertynames that are exposed by Visualization.
		/// </summary>
		[ApiVersion("2.2.0")]
		public abstract new class PropertyNames : TrellisVisualization.PropertyNames
		{
			/// <summary>
			/// The name of the <see cref="ShowNavigationControls"/> property. Indicates whether navigation controls should be drawn on the visualization or not.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName ShowNavigationControls = CreatePropertyName("ShowNavigationControls");
			
			/// <summary>
			/// The name of the <see cref="XJitter"/> property. Sets the amount of jittering that is performed on the plot. The jittering can be turned off completely by setting the value to zero.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName XJitter = CreatePropertyName("XJitter");
			
			/// <summary>
			/// The name of the <see cref="YJitter"/> property. Sets the amount of jittering that is performed on the plot. The jittering can be turned off completely by setting the value to zero.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName YJitter = CreatePropertyName("YJitter");
			
			/// <summary>
			/// The name of the <see cref="ZJitter"/> property. Sets the amount of jittering that is performed on the plot. The jittering can be turned off completely by setting the value to zero.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName ZJitter = CreatePropertyName("ZJitter");
			
			/// <summary>
			/// The name of the <see cref="LabelVisibility"></see> property. The label visibility determines if marker labels should be shown for no markers, all markers or only for marked markers.
			/// </summary>
			[ApiVersion("2.2.0")]
            public static readonly PropertyName LabelVisibility = CreatePropertyName("LabelVisibility");
			
			/// <summary>
			/// The name of the <see cref="LabelFont"/> property.
			/// </summary>
			[ApiVersion("2.2.0")]
            public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.OtherLabels);

			/// <summary>
			/// The name of the <see cref="MaxNumberOfLabels"/> property.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName MaxNumberOfLabels = CreatePropertyName("MaxNumberOfLabels");

			/// <summary>
			/// The name of the <see cref="MarkerSize"/> property.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName MarkerSize = CreatePropertyName("MarkerSize");
        }

		/// <summary>
		/// Names for the sub-nodes that are serialized but not exposed through the public
		/// PropertyNames class. The serialization constructor and GetObjectData must use the same
		/// name for each node, or a saved document will not restore.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName X = CreatePropertyName("X");
			public static readonly PropertyName Y = CreatePropertyName("Y");
			public static readonly PropertyName Z = CreatePropertyName("Z");
			public static readonly PropertyName Color = CreatePropertyName("Color");
			public static readonly PropertyName Size = CreatePropertyName("Size");
			public static readonly PropertyName Marker = CreatePropertyName("Marker");
			public static readonly PropertyName Shape = CreatePropertyName("Shape");
			public static readonly PropertyName Details = CreatePropertyName("Details");
			public static readonly PropertyName Camera = CreatePropertyName("Camera");
            public static readonly PropertyName LabelColumn = CreatePropertyName("LabelColumn");
		}

		/// <summary>
		/// Sub-nodes created once in the default constructor or restored in the serialization
		/// constructor. Being readonly, they keep the same identity for the life of the
		/// visualization, so legend items and detail items built from them stay attached.
		/// </summary>
		private readonly ScaleAxis3D xAxis;
		private readonly ScaleAxis3D yAxis;
		private readonly ScaleAxis3D zAxis;
		private readonly ColorAxis colorAxis;
		private readonly GroupByAxis markerByAxis;
		private readonly SizeAxis sizeAxis;
		private readonly ShapeAxis3D shapeAxis;
		private readonly ScatterPlot3DDetails details;
		private readonly Camera camera;

		/// <summary>
		/// Undoable scalar settings. Their public setters validate ranges before writing, and the
		/// getters return the current undoable value.
		/// </summary>
		private readonly UndoableProperty<bool> showNavigationControls;
		private readonly UndoableProperty<double> xJitter;
		private readonly UndoableProperty<double> yJitter;
		private readonly UndoableProperty<double> zJitter;
		private readonly UndoableProperty<float> markerSize;
		private readonly UndoableProperty<int> maxNumberOfLabels;
		private readonly UndoableProperty<LabelVisibility> labelVisibility;
		private readonly LabelColumn labelColumn;

		/// <summary>
		/// Row count above which AutoConfigureCore treats the view as aggregating and does not
		/// assign one marker per row. For example, 2,500,000 rows exceeds 2,000,000, so aggregation
		/// is chosen.
		/// </summary>
		private static int maxAutoConfigureUnaggregatedMarkers = 2000000;

		private const float halfAxisRange = 0.5f; // 3D axes' values are currently within range [-0.5;0.5]
		/// <summary>
		/// Converts world units to the larger numeric units used by DeviceMapper ranges and the
		/// size axis, and back. A world size of 0.05 becomes 50, and a size cursor value of 50
		/// becomes 0.05 through inverseMarkerSizeScaleFactor.
		/// </summary>
		private const float markerSizeScaleFactor = 1000f;
		private const float inverseMarkerSizeScaleFactor = 1 / markerSizeScaleFactor;

		/// <summary>
		/// Creates every property node and its default value, then sets up legend titles and legend
		/// items before adding detail items. The detail items refer to the axis properties, so
		/// those must already exist.
		/// </summary>
		private ScatterPlot3D()
		{
			CreateReadOnlyProperty(PrivatePropertyNames.X, new ScaleAxis3D("X", AxisConfiguration.GeneralSingleAxis(), Components.Alignment.Bottom), out xAxis);
			// Each spatial axis scale is limited to six ticks. ChooseTickListWithMostTicks later
			// picks among tick lists produced under this limit.
			XAxis.Scale.MaximumNumberOfTicks = 6;
			CreateReadOnlyProperty(PrivatePropertyNames.Y, new ScaleAxis3D("Y", AxisConfiguration.GeneralSingleAxis(), Components.Alignment.Left), out yAxis);
			YAxis.Scale.MaximumNumberOfTicks = 6;
			CreateReadOnlyProperty(PrivatePropertyNames.Z, new ScaleAxis3D("Z", AxisConfiguration.GeneralSingleAxis(), Components.Alignment.Top), out zAxis);
			ZAxis.Scale.MaximumNumberOfTicks = 6;

			CreateProperty(PropertyNames.XJitter, out xJitter, 0);
			CreateProperty(PropertyNames.YJitter, out yJitter, 0);
			CreateProperty(PropertyNames.ZJitter, out zJitter, 0);
			CreateProperty(PropertyNames.MarkerSize, out markerSize, 5f);
			CreateReadOnlyProperty(PrivatePropertyNames.Color, new ColorAxis("Color"), out colorAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Marker, new GroupByAxis("Marker"), out markerByAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Size, new SizeAxis("Size"), out sizeAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Shape, new ShapeAxis3D("Shape"), out shapeAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Details, new ScatterPlot3DDetails(), out details);
			CreateReadOnlyProperty(PrivatePropertyNames.Camera, new Camera(), out camera);

			CreateProperty(PropertyNames.ShowNavigationControls, out showNavigationControls, true);
			CreateProperty(PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels, 100);
			CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, Elteno.Dxp.Application.Visuals.LabelVisibility.All);
			CreateReadOnlyProperty(PrivatePropertyNames.LabelColumn, new LabelColumn(string.Empty), out labelColumn);

			// InitRuntimeNodes is also called by the serialization constructor, so anything that
			// is not persisted but must exist at run time belongs there.
			this.InitRuntimeNodes();
			this.InitLegendItems();

			// Registers one detail item per data axis so the details view can show each axis's
			// value for a marker.
			this.Details.Items.AddNamedItem(new AxisDetailItem(this.MarkerByAxis));
			this.Details.Items.AddNamedItem(new AxisDetailItem(this.ShapeAxis));
			this.Details.Items.AddNamedItem(new AxisDetailItem(this.ColorAxis));
			this.Details.Items.AddNamedItem(new AxisDetailItem(this.SizeAxis));
			this.Details.Items.AddNamedItem(new AxisDetailItem(this.XAxis));
			this.Details.Items.AddNamedItem(new AxisDetailItem(this.YAxis));
			this.Details.Items.AddNamedItem(new AxisDetailItem(this.ZAxis));
		}

		private void InitRuntimeNodes()
		{
			this.MarkerByAxis.LegendItem.SetTitle(Properties.Resources.DisplayName_Marker);
		}

		internal override void InitViewContext(Plot2dViewContext viewContext)
		{
			base.InitViewContext(viewContext);
		}

		/// <summary>
		/// Adds triggers so that the plot data is rebuilt when the data configuration of any Axis
		/// in this subtree changes, or when a coloring's IncludeColorColumnInPlotView flag changes.
		/// Details adds its own triggers last.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Coloring), Coloring.PropertyNames.IncludeColorColumnInPlotView));
			Details.ConfigurePlotDataTriggers(triggers);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);
			// A fresh GUID is appended on each call, so every configuration pass gets a distinct
			// view name.
			conf.ViewName = "ScatterPlot3d" + Guid.NewGuid();
			conf.ColumnNamesNotUsedMessage = Properties.Resources.LineChartConfigurationError_ColumnNamesNotUsed;
			conf.SupportsStreaming = FeatureToggles.AllowStreamingEverywhere;
		}

		/// <summary>
		/// The marker-by axis does not get a generated category column. Every other axis falls back
		/// to the base decision.
		/// </summary>
		internal override bool GenerateCategoryColumn(IDataAxis axis)
		{
			if (axis == this.MarkerByAxis)
			{
				return false;
			}
			return base.GenerateCategoryColumn(axis);
		}

		/// <summary>
		/// Extends the base list with the label column and the detail columns, so they are computed
		/// in the plot data view and can be read by label and details cursors.
		/// </summary>
		internal override IList<IExpressionColumn> GetExpressionColumns()
		{
			IList<IExpressionColumn> expressionColumns = base.GetExpressionColumns();
			expressionColumns.Add(this.LabelColumn.DataConfiguration);
			this.Details.AddExpressionColumns(expressionColumns);
			return expressionColumns;
		}

		/// <summary>
		/// Adds all seven data axes to the base axes. GetMarkers later reads X, Y, Z, color, size
		/// and shape through cursors built from these configurations.
		/// </summary>
		internal override IList<IDataAxis> GetAxes()
		{
			IList<IDataAxis> axes = base.GetAxes();
			axes.Add(this.XAxis.DataConfiguration);
			axes.Add(this.YAxis.DataConfiguration);
			axes.Add(this.ZAxis.DataConfiguration);
			axes.Add(this.ColorAxis.DataConfiguration);
			axes.Add(this.MarkerByAxis.DataConfiguration);
			axes.Add(this.SizeAxis.DataConfiguration);
			axes.Add(this.ShapeAxis.DataConfiguration);
			return axes;
		}

		/// <summary>
		/// Only the three spatial axes take part in zooming. Color, size, shape and marker-by are
		/// left out.
		/// </summary>
		internal override IZoomable[] GetAxesForZoom()
		{
			return new IZoomable[] { this.XAxis, this.YAxis, this.ZAxis };
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);
			this.colorAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);
			this.colorAxis.ConfigureRuleDefinitions(configurationBuilder, this.Trellis);
		}

		/// <summary>
		/// Legend items are appended after the base items in this fixed order: marker-by, color,
		/// shape, size.
		/// </summary>
		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);
			items.Add(this.MarkerByAxis.LegendItem);
			items.Add(this.ColorAxis.LegendItem);
			items.Add(this.ShapeAxis.LegendItem);
			items.Add(this.SizeAxis.LegendItem);
		}

		/// <summary>
		/// Gets or sets the size of the markers.
		/// </summary>
		[ApiVersion("2.2.0")]
		public float MarkerSize
		{
			get { return this.markerSize.Value; }
			set
			{
				// Accepts 0 to 100 inclusive. GetMarkers divides the value by 100 for the
				// world-space diameter, so 5 gives 0.05, and a value of 0 also makes the marker
				// renderer receive an empty shape list.
				Robustness.ValidateArgumentRange("value", 0, 100, value);
				this.markerSize.Value = value;
			}
		}
			
		/// <summary>
		/// Gets the x-axis.
		/// </summary>
		[ApiVersion("2.2.0")]
		public ScaleAxis3D XAxis { get { return this.xAxis; } }
		/// <summary>
		/// Gets or sets the amount of jitter.
		/// </summary>
		[ApiVersion("2.2.0")]
		public double XJitter
		{
			get { return xJitter.Value; }
			set
			{
				// Jitter is limited to 0 to 0.5, which is half the width of the normalized [0, 1]
				// axis range.
				Robustness.ValidateArgumentRange("value", 0, .5, value);
				this.xJitter.Value = value;
			}
		}
		
		/// <summary>
		/// Gets the y-axis.
		/// </summary>
		[ApiVersion("2.2.0")]
		public ScaleAxis3D YAxis { get { return this.yAxis; } }
		/// <summary>
		/// Gets or sets the amount of jitter.
		/// </summary>
		[ApiVersion("2.2.0")]
		public double YJitter
		{
			get { return yJitter.Value; }
			set
			{
				Robustness.ValidateArgumentRange("value", 0, .5, value);
				this.yJitter.Value = value;
			}
		}

		/// <summary>
		/// Gets the z-axis.
		/// </summary>
		[ApiVersion("2.2.0")]
		public ScaleAxis3D ZAxis { get { return this.zAxis; } }
		/// <summary>
		/// Gets or sets the amount of jitter.
		/// </summary>
		[ApiVersion("2.2.0")]
		public double ZJitter
		{
			get { return zJitter.Value; }
			set
			{
				Robustness.ValidateArgumentRange("value", 0, .5, value);
				this.zJitter.Value = value;
			}
		}
		/// <summary>
		/// Gets the coloring.
		/// </summary>
		[ApiVersion("2.2.0")]
		public ColorAxis ColorAxis { get { return this.colorAxis; } }
		/// <summary>
		/// Gets the details.
		/// </summary>
		[ApiVersion("2.2.0")]
		public ScatterPlot3DDetails Details { get { return this.details; } }
		/// <summary>
		/// Gets the marker by axis.
		/// </summary>
		[ApiVersion("2.2.0")]
		public GroupByAxis MarkerByAxis { get { return this.markerByAxis; } }
		/// <summary>
		/// Gets the size axis.
		/// </summary>
		[ApiVersion("2.2.0")]
		public SizeAxis SizeAxis { get { return this.sizeAxis; } }
		/// <summary>
		/// Gets the shape axis.
		/// </summary>
		[ApiVersion("2.2.0")]
		public ShapeAxis3D ShapeAxis { get { return this.shapeAxis; } }
		/// <summary>
		/// Gets or sets the label visibility.
		/// </summary>
		[ApiVersion("2.2.0")]
		public LabelVisibility LabelVisibility
		{
			get { return this.labelVisibility.Value; }
			set
			{
				// Rejects values that are not defined members of LabelVisibility before storing
				// them.
				Robustness.ValidateEnum("value", typeof(LabelVisibility), value);
				this.labelVisibility.Value = value;
			}
		}
		/// <summary>
		/// Gets or sets the font used to render labels. When assigning a Font object the FontStyle.Strikeout style will not be respected.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		[ApiVersion("2.2.0")]
		public Font LabelFont
		{
			// Converts through LabelFontInternal, so reads and writes both pass through
			// LabelFontMetadata and the font property stored on the node.
			get { return LabelFontInternal.ConvertToSystemDrawing(); }
			set 
			{
				LabelFontInternal = value.ConvertToSfFont();
			}
		}

		/// <summary>
		/// Gets or sets the font, foreground color and style (italic, bold, underline or strikeout) used in the label text block.
		/// </summary>
		[ApiVersion("12.5.0")]
		public FontMetadata LabelFontMetadata
		{
			get
			{
				// Resolves the font for the LabelFont property in the trellis panel content
				// containment model and converts it to metadata. RenderMarkerLabels reads it
				// through LabelFontInternal.
				return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata();
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				this.SetFont(PropertyNames.LabelFont, value.ToFontInfo());
			}
		}

        internal SfFont LabelFontInternal
        {
            // Goes through the metadata and FontInfo to obtain a cached font object. The setter
            // converts the other way and rejects null.
            get { return this.LabelFontMetadata.ToFontInfo().ToCachedFont(); }
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                this.LabelFontMetadata = new FontInfo(value).ToMetadata();
            }
        }

		/// <summary>
		/// Gets the label column.
		/// </summary>
		[ApiVersion("2.2.0")]
		public LabelColumn LabelColumn { get { return this.labelColumn; } }

		/// <summary>
		/// Gets or sets the max number of labels to draw. The limit is at most 200.
		/// </summary>
		[ApiVersion("2.2.0")]
		public int MaxNumberOfLabels
		{
			get { return this.maxNumberOfLabels.Value; }
			set
			{
				// Negative values throw. Larger values are clamped, so 500 is stored as 200.
				// RenderMarkerLabels stops after this many labels.
				Robustness.ValidateArgumentNotNegative("MaxNumberOfLabels", value);
				this.maxNumberOfLabels.Value = Math.Min(200, value);
			}
		}

		/// <summary>
		/// Gets the configuration of the camera to use to view the 3d space.
		/// </summary>
		[ApiVersion("2.2.0")]
		public Camera Camera { get { return this.camera; } }
		/// <summary>
		/// Gets or sets if the 3d navigation controls should be rendered.
		/// </summary>
		[ApiVersion("2.2.0")]
		public bool ShowNavigationControls
		{
			get { return this.showNavigationControls.Value; }
			set { this.showNavigationControls.Value = value; }
		}

		/// <summary>
		/// Gets the max number of unaggregated markers for which marker colors are automatically set by AutoConfigure.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static int MaxAutoConfigureUnaggregatedMarkers
		{
			// Reads the static 2,000,000 limit used by AutoConfigureCore.
			get { return maxAutoConfigureUnaggregatedMarkers; }
		}

		internal override bool PreferHardwareRendering { get { return true; } }

		internal override bool SupportsFilterRulesCore()
		{
			return true;
		}

		/// <summary>
		/// Chooses where to apply multiple selections, in priority order. The color axis is used if
		/// it has no expression. Otherwise the X axis is used if it is continuous and not
		/// parameterized. Otherwise, when no trellising is active, the plot switches to panel
		/// trellising and applies the selections to the panel axis. If trellising is already
		/// active, nothing is applied.
		/// </summary>
		internal override void HandleMultipleSelectionsCore()
		{
			if (this.ColorAxis.PlotExpression.IsEmpty)
			{
				ApplySelectionsOnAxis(this.ColorAxis);
			}
			else if (this.XAxis.AxisMode == AxisMode.Continuous && !this.XAxis.IsParameterized)
			{
				ApplySelectionsOnAxis(this.XAxis);
			}
			else 
			{
				if (!this.Trellis.IsTrellising)
				{
					this.Trellis.TrellisMode = TrellisMode.Panels;
					ApplySelectionsOnAxis(this.Trellis.PanelAxis);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();

			// usedColumns compares by reference, so each DataColumn instance counts once. It is
			// shared across the X, Y, Z and color steps so that later steps prefer columns not
			// already taken.
			DataTable view = this.Data.DataTableReference;
			var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			IMethodRegistry methodRegistry = view.Capabilites.MethodRegistry;

			// Aggregation is assumed when the view cannot provide RowId or BaseRowId, or has more
			// rows than the limit. Without aggregation each row becomes its own marker.
			bool isAggregating = !methodRegistry.HasMethod("RowId") ||
			                     !methodRegistry.HasMethod("BaseRowId") ||
			                     view.RowCount > MaxAutoConfigureUnaggregatedMarkers;

			// The axes are configured in X, Y, Z order. Each call adds its chosen column to
			// usedColumns, so with three numeric columns X, Y and Z get distinct ones.
			AutoConfigureScaleAxis(XAxis, isAggregating, usedColumns);
			AutoConfigureScaleAxis(YAxis, isAggregating, usedColumns);
			AutoConfigureScaleAxis(ZAxis, isAggregating, usedColumns);

			if (!isAggregating)
			{
				// Grouping by row number gives one marker per row. It also makes
				// IsAggregationEnabled return false.
				this.MarkerByAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;
			}

			// Color first tries a categorical column not yet used. A continuous numeric color is
			// tried only when not aggregating. If neither is found, the color axis is left
			// unchanged.
			DataColumn column = ColumnCategories.FindCategoricalColumn(view, usedColumns, false);
			if (column != null)
			{
				usedColumns.Add(column);
				this.ColorAxis.AxisMode = AxisMode.Categorical;
				this.ColorAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(column);
			}
			else if (!isAggregating)
			{
				column = ColumnCategories.FindNumericColumn(view, usedColumns, null);
				if (column != null)
				{
					usedColumns.Add(column);
					this.ColorAxis.AxisMode = AxisMode.Continuous;
					this.ColorAxis.PlotExpression = PlotExpressionParsed.ColumnContinuousUnqualified(column.Name);
				}
			}

			// Default formatting is applied to all three scales after their expressions are set.
			SetDefaultFormatting(this.XAxis.Scale, this.YAxis.Scale, this.ZAxis.Scale);
		}

		/// <summary>
		/// When aggregating, the column choice, which may be null, is handed to the shared
		/// aggregating-axis helper. Otherwise the axis is set only when a column was found, with
		/// its mode and a continuous or categorical expression matching what FindScaleAxisColumn
		/// reported.
		/// </summary>
		private void AutoConfigureScaleAxis(Axis axis, bool isAggregating, HashSet<DataColumn> usedColumns)
		{
			DataTable view = this.Data.DataTableReference;

			AxisMode axisMode;
			DataColumn column = FindScaleAxisColumn(view, usedColumns, out axisMode);

			if (isAggregating)
			{
				Visualization.AutoConfigureAggregatingAxis(axis, column, view, usedColumns);
			}
			else
			{
				if (column != null)
				{
					axis.AxisMode = axisMode;
					axis.PlotExpression = axisMode == AxisMode.Continuous
											  ? PlotExpressionParsed.ColumnContinuousUnqualified(column.Name)
											  : PlotExpressionParsed.ColumnCategoricalUnqualified(column);
					if(!usedColumns.Contains(column))
						usedColumns.Add(column);
				}
			}
		}

		/// <summary>
		/// Search order: an unused numeric column, an unused categorical column, then any numeric
		/// column, then any categorical column. The last two pass an empty set and so ignore
		/// usedColumns. For example, a table with a single numeric column puts that same column on
		/// X, Y and Z. Returns null with mode Continuous when nothing matches.
		/// </summary>
		private static DataColumn FindScaleAxisColumn(DataTable view, HashSet<DataColumn> usedColumns,
		                                              out AxisMode axisMode)
		{
			axisMode = AxisMode.Continuous;
			DataColumn column = ColumnCategories.FindNumericColumn(view, usedColumns, null);
			if (column != null)
			{
				axisMode = AxisMode.Continuous;
			}
			else
			{
				column = ColumnCategories.FindCategoricalColumn(view, usedColumns, false);
				if (column != null)
				{
					axisMode = AxisMode.Categorical;
				}
				else
				{
					column = ColumnCategories.FindNumericColumn(view, new HashSet<DataColumn>(), null);
					if (column != null)
					{
						axisMode = AxisMode.Continuous;
					}
					else
					{
						column = ColumnCategories.FindCategoricalColumn(view, new HashSet<DataColumn>(), false);
						if (column != null)
						{
							axisMode = AxisMode.Categorical;
						}
					}
				}
			}
			return column;
		}

		/// <summary>
		/// Clears the data references of each data axis and of Details, and resets the label
		/// expression to empty, so no column from the current data table is still referenced.
		/// </summary>
		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();
			this.XAxis.ClearDataReferences();
			this.YAxis.ClearDataReferences();
			this.ZAxis.ClearDataReferences();
			this.SizeAxis.ClearDataReferences();
			this.ColorAxis.ClearDataReferences();
			this.MarkerByAxis.ClearDataReferences();
			this.LabelColumn.Expression = "";
			this.Details.ClearDataReferences();
		}

		/// <summary>
		/// The dynamic title resource is used only when X, Y and Z all have expressions. Otherwise
		/// the default title is used.
		/// </summary>
		protected override string GenerateAutoTitleCore()
		{
			if (!this.XAxis.PlotExpression.IsEmpty && !this.YAxis.PlotExpression.IsEmpty && !this.ZAxis.PlotExpression.IsEmpty)
			{
				return Properties.Resources.ScatterPlot3dDefaultDynamicTitle;
			}
			return Properties.Resources.ScatterPlot3dDefaultTitle;
		}

		internal override bool DrawPlotBorder { get { return false; } }

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			yield return "scatter-plot-3d";
			foreach (var cls in base.EnumerateClassesCore())
				yield return cls;
		}

		/// <summary>
		/// Answers service requests for ColorAxis, IColoringHost and IRuleHost with the color axis,
		/// and IColorRuleVisualization with this object. For Shape3D it returns the shape axis
		/// default shape when no shape expression is set, and a new cube shape otherwise. Other
		/// types go to the base.
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(ColorAxis))
			{
				return this.ColorAxis;
			}
			else if (serviceType == typeof(Shape3D))
			{
				if (this.shapeAxis.PlotExpression.IsEmpty)
				{
					return this.shapeAxis.DefaultShape;
				}
				return new Shape3D(Shape3DType.Cube);
			}
			else if (serviceType == typeof(IColorRuleVisualization))
			{
				return this;
			}
			else if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
			{
				return this.ColorAxis;
			}
			return base.GetService(serviceType);
		}

		private bool IsMarkerSizeByOn()
		{
			return this.sizeAxis.Enabled;
		}

		/// <summary>
		/// Passes the scaled size range, in units multiplied by 1000, to the size axis for this
		/// view context. Sizes later read from the size cursor are scaled back by 0.001 in
		/// GetMarkers.
		/// </summary>
		private static void UpdateMarkerSize(Plot2dViewContext viewContext, RangeF sizeRange)
		{
			SizeAxis.SetMarkerSizeRange3D(viewContext, sizeRange);
		}

		internal override Details GetDetails()
		{
			return this.details;
		}

		/// <returns>true if aggregation is enabled</returns>
		protected internal override bool IsAggregationEnabled()
		{
			return !this.MarkerByAxis.PlotExpression.ContainsRowNumber();
		}

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// If the 3D render context has errors, only the first one is reported and layout stops
		/// there. OnRenderPanel then also returns early.
		/// </summary>
		internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
		{
			RenderContext3D rc = ctx.RenderContext3D;

			if (rc.HasErrors)
			{
				viewContext.PlotIssues.ReportLayoutErrror(rc.Errors[0]);
				return;
			}

			// With the default MarkerSize of 5 this gives the range 10 to 50, or 12.5 to 50 when
			// the size axis uses an interval scale. It is sent to the size axis only when size-by
			// is enabled.
			RangeF markerSizeRange = CalculateScaledSizeRange();

			// Since we don't render any axes we can use whatever space we desire
			layoutInfo.Margins.Left = 1;
			layoutInfo.Margins.Right = 1;
			layoutInfo.Margins.Top = 1;
			layoutInfo.Margins.Bottom = 1;

			if (IsMarkerSizeByOn())
			{
				UpdateMarkerSize(viewContext, markerSizeRange);
			}
		}

		/// <summary>
		/// Places the light by rotating the camera position by -π/4 around an axis halfway between
		/// camera up and camera right, then aims the light from there at the origin. The returned
		/// direction is normalized.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static Vector3D CalculateLightDirection(Point3D cameraPosition, Vector3D cameraUpDirection)
		{
			// 1. Calculate rotation axis for light
			var cameraToOrigin = Point3D.Origin - cameraPosition;
			// The double cross product removes any part of the given up vector that lies along the
			// view direction, leaving an up vector perpendicular to the line from the camera to
			// the origin. Right is then perpendicular to both.
			cameraUpDirection = Vector3D.Cross(cameraToOrigin, Vector3D.Cross(cameraUpDirection, cameraToOrigin));
			var cameraRightDirection = Vector3D.Cross(cameraToOrigin, cameraUpDirection);

			// 2. Calculate light rotation
			cameraUpDirection.Normalize();
			cameraRightDirection.Normalize();
			var lightRotation = Matrix3D.CreateRotationAroundAxis(cameraUpDirection + cameraRightDirection, -Math.PI / 4);

			// 3. Calculate light position
			Point3D lightPosition = lightRotation.Transform(cameraPosition);

			// 4. Calculate light direction
			var lightDirection = Point3D.Origin - lightPosition;
			lightDirection.Normalize();

			return lightDirection;
		}

		internal override void LogRendering()
		{
			CorePerformanceCounters.Visualization.IncreaseScatterPlot3DRenderCount();
		}

		/// <summary>
		/// The order matters. The viewport, camera and light are set first. Grid and axes then draw
		/// lines and collect labels, markers are drawn, marker labels are collected, and all
		/// billboard labels are rendered together at the end.
		/// </summary>
		internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			RenderContext3D rc = ctx.RenderContext3D;

			if (rc.HasErrors)
			{
				return;
			}

			rc.SetViewport(panel.InnerBounds.X, panel.InnerBounds.Y, panel.InnerBounds.Width, panel.InnerBounds.Height);

			var camera = this.Camera;

			var position = camera.Position.AsPoint3D();
			var direction = camera.Direction.AsVector3D();
			var up = camera.UpDirection.AsVector3D();
			float nearPlane;
			float farPlane;
			// Clip planes are derived from the camera distance to the origin, so they follow
			// camera movement.
			CalculateClipPlanes(out nearPlane, out farPlane);
			rc.SetCamera(position, direction, up, (float)camera.FieldOfView, nearPlane, farPlane);

			var lightDirection = CalculateLightDirection(position, up);
			rc.SetDirectionalLight(lightDirection);

			var labels = new BillboardLabels();

			RenderGrid(ctx, panel, labels);
			RenderAxes(ctx, panel, labels);

			using (Timing.BeginBlock("ScatterPlot3D.RenderMarkers"))
			using (MarkerRenderer3D markerRenderer = rc.CreateMarkerRenderer())
			{
				// Only the rows belonging to this panel are drawn. GetMarkers skips rows that have
				// an invalid X, Y or Z.
				var markedRows = panel.GetRowsAsSelection(this.PlotDataModel.View);
				foreach (var marker in GetMarkers(viewContext, panel, markedRows, markerRenderer, false))
				{
					// GetMarkers yields the same marker object each time, so its values are handed
					// to the renderer immediately instead of keeping the object.
					markerRenderer.AddMarker(marker.Position, marker.Color, marker.Size, marker.ShapeIndex);
				}
			}

			RenderMarkerLabels(viewContext, panel, labels);
			RenderLabels(ctx, panel, labels);
		}

		/// <summary>
		/// Draws grid and tick labels only for axes that show gridlines or labels. Continuous and
		/// categorical mappers have separate grid routines, and axes with any other mapper type are
		/// skipped.
		/// </summary>
		private void RenderGrid(RenderContext renderContext, Plot2dPanel panel, BillboardLabels labels)
		{
			using (LineRenderer3D lineRenderer = renderContext.RenderContext3D.CreateLineRenderer())
			{
				foreach (var kvp in CreateAxisDefinitions())
				{
					var axis = kvp.Key;
					if (axis.Scale.ShowGridlines || axis.Scale.ShowLabels)
					{
						var axisLine = kvp.Value;

						var rowMapper = axis.RowMapper;
						if (rowMapper is ContinuousRowMapper)
						{
							RenderContinuousGrid(panel, labels, lineRenderer, GridColor, axis, axisLine);
						}
						else if (rowMapper is CategoryMapper)
						{
							RenderCategoricalGrid(renderContext, panel, labels, lineRenderer, GridColor, axis, axisLine);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each axis line starts at the shared back corner and is extended 0.1 world units past its
		/// end. For X this ends at (0.6, -0.5, -0.5). The title label is placed beyond that
		/// extended end.
		/// </summary>
		private void RenderAxes(RenderContext renderContext, Plot2dPanel panel, BillboardLabels labels)
		{
			var view = this.Data.DataTableReference;
			using (LineRenderer3D lineRenderer = renderContext.RenderContext3D.CreateLineRenderer())
			{
				var deviceMapper = CreatePanelDeviceMapper(panel);
				foreach (var kvp in CreateAxisDefinitions())
				{
					var axis = kvp.Key;
					var axisLine = kvp.Value;
					var lineDir = axisLine.End - axisLine.Start;
					lineDir.Normalize();
					var labelAxisDefinition = new Line3D(axisLine.Start, axisLine.End + lineDir * 0.1f);

					string axisText = axis.PlotExpression.GetDisplayString(view);
					lineRenderer.AddLine(labelAxisDefinition, AxisColor);
					var box = new Box(ContainmentModel.AxisTitle, panel.ViewContext.ContainerBox);
					SfFont axisFont = axis.GetTitleFont(box);
					LabelLine(labelAxisDefinition, axisText, axisFont, deviceMapper, labels, AxisLabelColor);
				}
			}
		}

		private void RenderLabels(RenderContext renderContext, Plot2dPanel panel, BillboardLabels billboardLabels)
		{
			using(LabelRenderer3D labelRenderer = renderContext.RenderContext3D.CreateLabelRenderer())
			{
				// The transform comes from the same camera and clip planes used by
				// CreatePanelDeviceMapper, so the labels are projected with the same math that
				// placed them.
				Matrix3D transform = CreatePanelTransform(panel);
				billboardLabels.RenderLabels(labelRenderer, panel.InnerBounds, transform);
			}
		}

		/// <summary>
		/// No label column means no labels. LabelVisibility.None leaves rowsToRender null and draws
		/// nothing. Marked keeps only the panel rows that are also marked. All uses every row of
		/// the panel.
		/// </summary>
		private void RenderMarkerLabels(Plot2dViewContext viewContext, Plot2dPanel panel, BillboardLabels billboardLabels)
		{
			if (this.LabelColumn.Column == null)
				return;

			IndexSet rowsToRender = null; // Default to null, meaning no labels
			IndexSet innerRows = panel.GetRowsAsSelection(this.PlotDataModel.View);
			switch (this.LabelVisibility)
			{
				case LabelVisibility.Marked:
					rowsToRender = IndexSet.And(innerRows, GetMarkedRows_DoNotUseForNewCode());
					break;
				case LabelVisibility.All:
					rowsToRender = innerRows;
					break;
			}

			if (rowsToRender != null)
			{
				int rowsLeftToRender = this.MaxNumberOfLabels;
				int rowsRendered = 0;
				DeviceMapper3D deviceMapper = CreatePanelDeviceMapper(panel);
				Vector3D _, up, right;
				this.Camera.GetCoordinateSystem(out _, out up, out right);
				foreach (ScatterPlot3DMarker marker in GetMarkers(viewContext, panel, rowsToRender, null, true))
				{
					// The counter is increased before the check. With the default of 100, the
					// 101st marker ends the loop, and a limit of 0 renders no labels.
					if (++rowsRendered > rowsLeftToRender)
					{
						return;
					}

					// Create label line
					string labelText = marker.Label;

					// The label line runs from the marker center by half the marker size along the
					// normalized sum of camera up and right, so each label is anchored diagonally
					// up and to the right of its marker on screen.
					var nAxis = up + right;
					nAxis.Normalize();
					var offset = marker.Size * 0.5f * nAxis;
					var labelStart = marker.Position + offset;
					var labelAxisDefinition = new Line3D(marker.Position, labelStart);

					LabelLine(labelAxisDefinition, labelText, this.LabelFontInternal, deviceMapper, billboardLabels, MarkerLabelColor, LabelStyle3D.RoundRect);
				}
			}
		}

		/// <summary>
		/// All three axes start at the corner (-0.5, -0.5, -0.5) and each runs along its own
		/// direction to +0.5. GetAxisLines relies on this to tell which axis a line belongs to. A
		/// new dictionary is built on every call.
		/// </summary>
		private Dictionary<ScaleAxis3D, Line3D> CreateAxisDefinitions()
		{
			float mappableAxisStart = -halfAxisRange;
			float mappableAxisEnd = halfAxisRange;
			return new Dictionary<ScaleAxis3D, Line3D>
			{
				{this.XAxis, new Line3D(new Point3D(mappableAxisStart, -halfAxisRange, -halfAxisRange), new Point3D(mappableAxisEnd,-halfAxisRange,  -halfAxisRange))},
				{this.YAxis, new Line3D(new Point3D(mappableAxisStart, -halfAxisRange, -halfAxisRange), new Point3D(-halfAxisRange, mappableAxisEnd, -halfAxisRange))},
				{this.ZAxis, new Line3D(new Point3D(mappableAxisStart, -halfAxisRange, -halfAxisRange), new Point3D(-halfAxisRange, -halfAxisRange, mappableAxisEnd))},
			};
		}

		/// <summary>
		/// Ticks are mapped into the device range ±(0.5 - margin) × 1000 and divided back by 1000.
		/// With the default margin of 0.025 that is ±475, or ±0.475 in world units. This matches
		/// the [-0.475, 0.475] span that CreateNormalizedNumericCursor and GetMarkers give markers,
		/// so gridlines line up with marker positions.
		/// </summary>
		private void RenderContinuousGrid(Plot2dPanel panel, BillboardLabels labels, LineRenderer3D lineRenderer, ColorInfo gridColor, ScaleAxis3D axis, Line3D axisLine)
		{
			ContinuousTickList tickList = ChooseTickListWithMostTicks(axis);
			if (tickList != null)
			{
				float margin = (halfAxisRange - CalculateMargin()) * markerSizeScaleFactor;
				// A reversed axis swaps the range ends, so high data values map toward the axis
				// start.
				var range = axis.Reversed ? new RangeF(+margin, -margin) : new RangeF(-margin, margin);
				DeviceMapper mapper = new DeviceMapper(axis.RowMapper.NumericRange, range);
				INumericValueFormatter numericRowMapper = axis.RowMapper as INumericValueFormatter;
				DeviceMapper3D deviceMapper = CreatePanelDeviceMapper(panel);
				foreach (ContinuousTickList.Tick tick in tickList.Ticks)
				{
					float tickMappedPos = mapper.MapToRawDevice(tick.Value);
					// Ticks that map outside the margin-reduced range are dropped.
					if (range.Contains(tickMappedPos))
					{
						tickMappedPos = tickMappedPos / markerSizeScaleFactor;

						string tickLabel = string.Empty;
						if (axis.Scale.ShowLabels)
						{
							// A tick's own label is used when present. Otherwise its display value
							// is formatted with the scale's formatter for the axis data type.
							if (!String.IsNullOrEmpty(tick.Label))
							{
								tickLabel = tick.Label;
							}
							else
							{
								IDataFormatter formatter = axis.Scale.Formatting.GetFormatter(axis.DataType);
								tickLabel = numericRowMapper.GetFormattedValue(tick.DisplayValue, formatter, axis.Scale.DefaultFormatting);
							}
						}

						// With gridlines on, each tick gets two lines on the back walls and a
						// label at the end of each. With only labels on, a short stub is chosen by
						// GetAxisTick and labeled instead.
						if (axis.Scale.ShowGridlines)
						{
							Line3D tickLine1, tickLine2;
							GetAxisLines(tickMappedPos, axisLine, out tickLine1, out tickLine2);

							lineRenderer.AddLine(tickLine1, gridColor);
							lineRenderer.AddLine(tickLine2, gridColor);

							if (axis.Scale.ShowLabels)
							{
								LabelLine(tickLine1, tickLabel, axis.Scale.FontInternal, deviceMapper, labels, ScaleLabelColor);
								LabelLine(tickLine2, tickLabel, axis.Scale.FontInternal, deviceMapper, labels, ScaleLabelColor);
							}
						}
						else if (axis.Scale.ShowLabels)
						{
							Line3D tickLine = GetAxisTick(tickMappedPos, axisLine, deviceMapper);
							lineRenderer.AddLine(tickLine, AxisColor);
							LabelLine(tickLine, tickLabel, axis.Scale.FontInternal, deviceMapper, labels, ScaleLabelColor);
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same margin-reduced ±(0.5 - margin) × 1000 range as the continuous grid. Each
		/// leaf category's device range midpoint, divided by 1000, gives its world position.
		/// Nothing is drawn when the category mapper is empty or its active range is not valid.
		/// </summary>
		private void RenderCategoricalGrid(RenderContext renderContext, Plot2dPanel panel, BillboardLabels labels, LineRenderer3D lineRenderer, ColorInfo gridColor, ScaleAxis3D axis, Line3D axisLine)
		{
			float offset = CalculateMargin();
			float margin = (halfAxisRange - offset) * markerSizeScaleFactor;
			var categoricalRange = axis.Reversed ? new RangeF(margin, -margin) : new RangeF(-margin, margin);

			var mapper = new DeviceMapper(axis.Categorical.RowMapper.NumericRange, categoricalRange);
			var nodeMapper = new CategoricalRangeDeviceMapper(axis.Categorical.RowMapper, mapper);

			if (!nodeMapper.CategoricalRowMapper.IsEmpty)
			{
				var activeCategories = nodeMapper.CategoricalRowMapper.ActiveCategoryRange;

				if (activeCategories.IsValidRange)
				{
					DeviceMapper3D deviceMapper = CreatePanelDeviceMapper(panel);
					var leafNodes = HierarchicalScale.GetLeafNodes(renderContext, nodeMapper, axis.Scale);
					IList<string> valueStrings = null;

					if (axis.Scale.ShowLabels)
					{
						// Ordered categories that we've detected.
						IList<int> detectedCategories = new ChunkedList<int>(leafNodes.Count);
						foreach (HierarchicalScale.RenderableNode node in leafNodes)
						{
							detectedCategories.Add(node.Node);
						}

						CxxDataHierarchy hierarchy = nodeMapper.CategoricalRowMapper.Hierarchy;

						valueStrings = hierarchy.GetFormattedNodeValues(detectedCategories);
					}

					int renderableNodeNo = 0;
					// Render ticks
					foreach (HierarchicalScale.RenderableNode node in leafNodes)
					{
						float tickMappedPos = nodeMapper.MapNodeToDeviceRange(node.Node).Midpoint / markerSizeScaleFactor;

						string tickLabel = valueStrings != null ? valueStrings[renderableNodeNo] : string.Empty;
						++renderableNodeNo;

						if (axis.Scale.ShowGridlines)
						{
							Line3D tickLine1, tickLine2;
							GetAxisLines(tickMappedPos, axisLine, out tickLine1, out tickLine2);

							lineRenderer.AddLine(tickLine1, gridColor);
							lineRenderer.AddLine(tickLine2, gridColor);

							if (axis.Scale.ShowLabels)
							{
								LabelLine(tickLine1, tickLabel, axis.Scale.FontInternal, deviceMapper, labels, ScaleLabelColor);
								LabelLine(tickLine2, tickLabel, axis.Scale.FontInternal, deviceMapper, labels, ScaleLabelColor);
							}
						}
						else if (axis.Scale.ShowLabels)
						{
							Line3D tickLine = GetAxisTick(tickMappedPos, axisLine, deviceMapper);
							lineRenderer.AddLine(tickLine, AxisColor);
							LabelLine(tickLine, tickLabel, axis.Scale.FontInternal, deviceMapper, labels, ScaleLabelColor);
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds which axis the line runs along by checking which coordinate differs between its
		/// ends: X first, then Y, otherwise Z. It returns two lines that share the back corner at
		/// the given position and run along the other two directions. For the X axis at position
		/// 0.1, the lines go to (0.1, 0.5, -0.5) and (0.1, -0.5, 0.5).
		/// </summary>
		private static void GetAxisLines(float position, Line3D axis, out Line3D line1, out Line3D line2)
		{
			Point3D line1Start;
			Point3D line1End;
			Point3D line2End;
			if (axis.Start.X != axis.End.X)
			{
				line1Start = new Point3D(position, -halfAxisRange, -halfAxisRange);
				line1End = new Point3D(position, +halfAxisRange, -halfAxisRange);
				line2End = new Point3D(position, -halfAxisRange, +halfAxisRange);
			}
			else if (axis.Start.Y != axis.End.Y)
			{
				line1Start = new Point3D(-halfAxisRange, position, -halfAxisRange);
				line1End = new Point3D(+halfAxisRange, position, -halfAxisRange);
				line2End = new Point3D(-halfAxisRange, position, +halfAxisRange);
			}
			else
			{
				line1Start = new Point3D(-halfAxisRange, -halfAxisRange, position);
				line1End = new Point3D(+halfAxisRange, -halfAxisRange, position);
				line2End = new Point3D(-halfAxisRange, +halfAxisRange, position);
			}
			line1 = new Line3D(line1Start, line1End);
			line2 = new Line3D(line1Start, line2End);
		}

		private static Line3D GetAxisTick(float position, Line3D axis, DeviceMapper3D deviceMapper)
		{
			Line3D pairLine1;
			Line3D pairLine2;
			GetAxisLines(position, axis, out pairLine1, out pairLine2);
			// Each gridline is cut to a stub that starts at its start and extends 0.02 × Direction
			// backwards, away from the cube.
			pairLine1.End = pairLine1.Start - (.02f * pairLine1.Direction);
			pairLine2.End = pairLine2.Start - (.02f * pairLine2.Direction);

			// We have two lines, and we want to choose the one that appeared longest on screen
			PointF pointPair1Start = deviceMapper.ProjectToDevice(pairLine1.Start);
			PointF pointPair1End = deviceMapper.ProjectToDevice(pairLine1.End);
			PointF pointPair2End = deviceMapper.ProjectToDevice(pairLine2.End);

			Vector3D line1Screen = new Vector3D(pointPair1End.X - pointPair1Start.X, pointPair1End.Y - pointPair1Start.Y, 0);
			Vector3D line2Screen = new Vector3D(pointPair2End.X - pointPair1Start.X, pointPair2End.Y - pointPair1Start.Y, 0);

			// Both stubs share a start point. The one whose projected screen length is greater is
			// kept, so the tick is the one most visible from the current camera.
			return line1Screen.Length > line2Screen.Length ? pairLine1 : pairLine2;
		}

		private void LabelLine(Line3D line, string label, SfFont font, DeviceMapper3D deviceMapper, BillboardLabels labels, ColorInfo color)
		{
			LabelLine(line, label, font, deviceMapper, labels, color, LabelStyle3D.None);
		}

		/// <summary>
		/// Labels are dropped when the line end falls outside the normalized depth range [-1, 1],
		/// meaning it lies outside the clip planes.
		/// </summary>
		private void LabelLine(Line3D line, string label, SfFont font, DeviceMapper3D deviceMapper, BillboardLabels labels, ColorInfo color, LabelStyle3D style)
		{
			Point3D lineStartNormalized = deviceMapper.ProjectToNormalizedDevice(line.Start);
			Point3D lineEndNormalized = deviceMapper.ProjectToNormalizedDevice(line.End);

			if (lineEndNormalized.Z > 1 || lineEndNormalized.Z < -1)
				return;

			var label3D = new BillboardLabels.Label3D(label, font, color, style);
			var lineStartScreen = deviceMapper.Viewport.NormalizedDeviceToDevice3D(lineStartNormalized);
			var lineEndScreen = deviceMapper.Viewport.NormalizedDeviceToDevice3D(lineEndNormalized);
			var screenLineDirection = lineEndScreen - lineStartScreen;
			// Depth is removed so only the on-screen direction counts. If the line projects
			// shorter than 1 pixel, the up-left diagonal (-1, -1) is used so normalization has a
			// usable vector.
			screenLineDirection.Z = 0;
			if (screenLineDirection.Length < 1)
			{
				screenLineDirection = new Vector3D(-1, -1, 0.0f);
			}
			const float labelOffsetFromLineEnd = 3;
			screenLineDirection.Normalize();
			// The anchor is placed 3 pixels past the line end along its screen direction. The
			// signs of that direction tell AdjustLabel which side of the anchor the text should
			// extend to.
			Point3D labelAnchor = lineEndScreen + (screenLineDirection*labelOffsetFromLineEnd);
			deviceMapper.PointIn2DPlane = line.End;
			label3D.AdjustLabel(Camera, deviceMapper, labelAnchor, screenLineDirection.X < 0, screenLineDirection.Y < 0);
			labels.AddLabel(label3D);
		}

		/// <summary>
		/// Returns the first list with the largest tick count, since ties keep the earlier list.
		/// Returns null when there are no lists, and RenderContinuousGrid then draws nothing.
		/// </summary>
		private static ContinuousTickList ChooseTickListWithMostTicks(ScaleAxis3D axis)
		{
			IList<ContinuousTickList> tickLists = ContinuousTickModel.GetTickLists(axis.Scale, axis.RowMapper);
			ContinuousTickList selectedTickList = null;
			foreach (ContinuousTickList tickList in tickLists)
			{
				if (selectedTickList == null) {
					selectedTickList = tickList;
				} else if (tickList.Ticks.Count > selectedTickList.Ticks.Count) {
					selectedTickList = tickList;
				}
			}
			return selectedTickList;
		}

		internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows)
		{
			// Only a single highlighted row is decorated. A count of 0 returns, and larger counts
			// match no case and draw nothing.
			switch (highlightedPanelRows.Count)
			{
				case 0:
					return;
				case 1:
					{
						var deviceMapper = CreatePanelDeviceMapper(panel);
						foreach (var marker in GetMarkers(viewContext, panel, highlightedPanelRows, null, false))
						{
							Point3D normalizedPosition;
							if (deviceMapper.TryProjectToNormalizedDevice(marker.Position, out normalizedPosition))
							{
								Vector3D _;
								Vector3D right;
								Vector3D up;
								this.Camera.GetCoordinateSystem(out _, out up, out right);

								var markerPos = deviceMapper.ProjectToDevice(marker.Position);
								// The on-screen radius is estimated by projecting a point 1.4 ×
								// half the marker size above the center along camera up and taking
								// the Y difference. It is raised to at least 5 pixels. The ellipse
								// is filled with the container background color.
								var markerRadiusScreenMaxDelta = 1.4f * up;
								var markerRadiusPos = marker.Position + (markerRadiusScreenMaxDelta * marker.Size * 0.5f);
								var markerRadiusScreen = deviceMapper.ProjectToDevice(markerRadiusPos);

								float radius = markerPos.Y - markerRadiusScreen.Y;
								radius = Math.Max(radius, 5);

								ColorInfo backgroundColor = viewContext.ContainerBox.Color;
								ctx.DrawEllipse(backgroundColor, new RectangleF(markerPos.X - radius, markerPos.Y - radius, 2 * radius, 2 * radius));
							}
						}
						break;
					}
			}
		}

		/// <summary>
		/// Builds projection × look-at, with the camera looking at the origin and the aspect ratio
		/// set to width divided by height. Label projection, picking, marking and
		/// CreatePanelDeviceMapper all use this matrix.
		/// </summary>
		private Matrix3D CreatePanelTransform(Plot2dPanel panel)
		{
			float aspectRatio = panel.InnerBounds.Width / panel.InnerBounds.Height;
			Matrix3D cameraTransform = Matrix3D.CreateLookAt(this.camera.Position.AsPoint3D(), Point3D.Origin, this.camera.UpDirection.AsVector3D());
			float nearClipPlane;
			float farClipPlane;
			CalculateClipPlanes(out nearClipPlane, out farClipPlane);
			Matrix3D projection = Matrix3D.CreatePerspectiveOpenGL(this.camera.FieldOfView, aspectRatio, nearClipPlane, farClipPlane);
			return projection*cameraTransform;
		}

		private DeviceMapper3D CreatePanelDeviceMapper(Plot2dPanel panel)
		{
			Matrix3D transform = CreatePanelTransform(panel);
			return new DeviceMapper3D(transform, new Viewport(panel.InnerBounds));
		}

		/// <summary>
		/// Uses a ±2 window around the camera distance to the origin, and the near plane never goes
		/// below 0.1. At a distance of 3 this gives near 1 and far 5. The cube's corners are about
		/// 0.87 from the origin, so the whole cube fits inside the window.
		/// </summary>
		private void CalculateClipPlanes(out float near, out float far)
		{
			Vector3D toOriginVec = Point3D.Origin - this.Camera.Position.AsPoint3D();
			float distance = toOriginVec.Length;
			near = Math.Max(0.1f, distance - 2);
			far = distance + 2;
		}

		internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
		{
			int rowIndex = Pick(viewContext, panel, pickInfo.Position);
			if (rowIndex >= 0)
			{
				// The marker's display bounds are a 20 by 20 rectangle centered on the mouse
				// position.
				RectangleF markDisplayBounds = new RectangleF(pickInfo.Position, new Size(20, 20));
				markDisplayBounds.Offset(-10f, -10f);
				string tupleId = this.PlotDataModel.GetTupleId(rowIndex);
				Marker marker = new Marker(this.PlotDataModel.View, rowIndex, markDisplayBounds, tupleId);
				DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(this.PlotDataModel.View);
				cursorBuilder.WhereRow(rowIndex);
				// Details for the picked row are gathered by a cursor restricted to that single
				// row and added to the marker.
				new DetailsCursor(this, cursorBuilder) { ViewContext = viewContext }.ForAll(cursorBuilder, marker.Details.Add);
				pickInfo.SetResult(marker);
			}
		}

		/// <summary>
		/// Casts a ray from the camera through the mouse point unprojected at depth 1.0 and tests
		/// it against a sphere of half the marker size around each marker. Among the hits, the one
		/// with the smallest projected depth inside [-1, 1] wins, which is the nearest marker
		/// within the clip range. Returns -1 when nothing is hit.
		/// </summary>
		private int Pick(Plot2dViewContext viewContext, Plot2dPanel panel, PointF mousePosition2D)
		{
			int result = -1;
			Point3D mousePosition = this.Camera.Unproject(mousePosition2D, 1.0f, panel.InnerBounds);
			RayIntersection3D intersection = new RayIntersection3D(this.Camera.Position.AsPoint3D(), mousePosition);
			var markedRows = panel.GetRowsAsSelection(this.PlotDataModel.View);
			float pickedDepth = float.MaxValue;
			Matrix3D transform = CreatePanelTransform(panel);
			foreach (var marker in GetMarkers(viewContext, panel, markedRows, null, false))
			{
				if (intersection.RaySphereIntersect(marker.Position, marker.Size * 0.5f))
				{
					Point3D projected = transform.Project(marker.Position);
					float mouseDepth = projected.Z;
					if (mouseDepth < pickedDepth && mouseDepth>=-1 && mouseDepth<=1)
					{
						pickedDepth = mouseDepth;
						result = marker.RowIndex;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Markers whose projection fails are skipped. The rest are first tested against the
		/// bounding box, and then against the polygon unless the marking is rectangular.
		/// </summary>
		internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo)
		{
			var transform = CreatePanelTransform(panel);

			var markedRows = panel.GetRowsAsSelection(this.PlotDataModel.View);
			foreach (var marker in GetMarkers(viewContext, panel, markedRows, null, false))
			{
				Point3D projectedMarker;
				if (transform.TryProject(marker.Position, out projectedMarker))
				{
					PointF devicePoint = Viewport.NormalizedDeviceToDevice(projectedMarker, panel.InnerBounds);
					if (markInfo.BoundingBox.Contains(devicePoint.X, devicePoint.Y))
					{
						if (markInfo.IsRectangleMarking || PolygonCalculations.Contains(devicePoint, markInfo.Bounds))
						{
							markInfo.MarkIndex(marker.RowIndex);
						}
					}
				}
			}
		}

		/// <summary>
		/// The dimensions are named X, Y, Color, Group, Size and Shape, and Z is registered with an
		/// empty name. InitFrom looks up Z by that same empty name. The Labels flag is set only
		/// when visibility is All and the label column is valid.
		/// </summary>
		internal override DimensionDescriptionCollection GetDimensions()
		{
			DimensionDescriptionCollection dimensionInformation = new DimensionDescriptionCollection(this.Title);
			var xAxisDescriptor = new DimensionDescription("X", this.XAxis);
			dimensionInformation.AddDimension(xAxisDescriptor);
			var yAxisDescriptor = new DimensionDescription("Y", this.YAxis);
			dimensionInformation.AddDimension(yAxisDescriptor);
			var coloringDescriptor = new DimensionDescription("Color", this.ColorAxis);
			dimensionInformation.AddDimension(coloringDescriptor);
			var markByDescriptor = new DimensionDescription("Group", this.MarkerByAxis);
			dimensionInformation.AddDimension(markByDescriptor);
			var sizeAxisDescriptor = new DimensionDescription("Size", this.SizeAxis);
			dimensionInformation.AddDimension(sizeAxisDescriptor);
			var shapeAxisDescriptor = new DimensionDescription("Shape", this.ShapeAxis);
			dimensionInformation.AddDimension(shapeAxisDescriptor);
			var zAxisDescriptor = new DimensionDescription(string.Empty, this.ZAxis);
			dimensionInformation.AddDimension(zAxisDescriptor);

			bool isLabelVisible = this.LabelVisibility == LabelVisibility.All && this.LabelColumn.IsValid;
			var labelFlag = new FlagDescription("Labels", isLabelVisible, this.LabelColumn.Expression);
			dimensionInformation.AddFlag(labelFlag);

			return dimensionInformation;
		}

		/// <summary>
		/// Returns false when the source exposes no dimensions. The same mappedDimensions list is
		/// passed through every lookup and axis initialization, in the order X, Y, Color, Group,
		/// Size, Shape, Z.
		/// </summary>
		internal override bool InitFrom(Visualization sourceVisualization)
		{
			base.InitFrom(sourceVisualization);

			DimensionDescriptionCollection dimensions = sourceVisualization.GetDimensions();
			if (dimensions.Count == 0)
			{
				return false; // We failed to init something
			}

			var mappedDimensions = new List<DimensionDescription>();

			DimensionDescription xAxisDescription = dimensions.GetDimension("X", mappedDimensions);
			InitAxisFromDimension(this.XAxis, xAxisDescription, true, mappedDimensions);
			DimensionDescription yAxisDescription = dimensions.GetDimension("Y", mappedDimensions);
			InitAxisFromDimension(this.YAxis, yAxisDescription, true, mappedDimensions, true);
			DimensionDescription coloringDescription = dimensions.GetDimension("Color", mappedDimensions);
			InitAxisFromDimension(this.ColorAxis, coloringDescription, false, mappedDimensions);
			DimensionDescription markByDescription = dimensions.GetCategoricalDimension("Group", mappedDimensions);
			InitAxisFromDimension(this.MarkerByAxis, markByDescription, false, mappedDimensions);
			DimensionDescription sizeAxisDescription = dimensions.GetContinuousDimension("Size", mappedDimensions);
			InitAxisFromDimension(this.SizeAxis, sizeAxisDescription, true, mappedDimensions);
			DimensionDescription shapeAxisDescription = dimensions.GetCategoricalDimension("Shape", mappedDimensions);
			InitAxisFromDimension(this.ShapeAxis, shapeAxisDescription, false, mappedDimensions);
			DimensionDescription zAxisDescription = dimensions.GetDimension(string.Empty, mappedDimensions);
			if (zAxisDescription == null)
			{
				// A source without an empty-named dimension gives the Z axis a copy of the X
				// expression.
				this.ZAxis.Expression = this.XAxis.Expression;
			}
			else
			{
				InitAxisFromDimension(this.ZAxis, zAxisDescription, true, mappedDimensions);
			}

			FlagDescription labelFlag = dimensions.GetFlag("Labels");
			if (labelFlag != null)
			{
				// A source Labels flag sets visibility to All or None and copies the label
				// expression.
				this.LabelVisibility = labelFlag.Flag ? LabelVisibility.All : LabelVisibility.None;
				this.LabelColumn.Expression = labelFlag.Expression;
			}

			return true;
		}

		private RangeF CalculateScaledSizeRange()
		{
			var worldSizeRange = this.CalculateSizeRange();
			return new RangeF(worldSizeRange.Low * markerSizeScaleFactor, worldSizeRange.High * markerSizeScaleFactor);
		}

		/// <summary>
		/// Returns world-space diameters. The maximum is MarkerSize / 100, but at least 0.01. The
		/// minimum is 0.01, or a quarter of the maximum for an interval scale. With MarkerSize 5,
		/// max is 0.05 and min is 0.01, or 0.0125 with an interval scale. With MarkerSize 0, both
		/// are 0.01.
		/// </summary>
		private RangeF CalculateSizeRange()
		{
			// Size can range from [0, 1]. Most reasonable person doesn't want to render markers with 100% size of the world.
			const float maxBallSizeMagicRatio = 1f;
			const float minimumSize = 1e-2f;

			float maxSize = Math.Max(this.MarkerSize * maxBallSizeMagicRatio / 100, minimumSize);
			float minSize = minimumSize;
			if (this.SizeAxis.ScaleType == ContinuousScaleType.IntervalScale)
			{
				minSize = Math.Max(maxSize / 4, minimumSize);
			}

			return new RangeF(minSize, maxSize);
		}

		/// <summary>
		/// Returns the correct margin for the scale in world units.
		/// </summary>
		/// <returns>Margin in world units.</returns>
		[DoNotUseOutsideAssembly]
		internal float CalculateMargin()
		{
			return CalculateSizeRange().High / 2;
		}

		/// <summary>
		/// A lazy iterator that builds all cursors, restricts the builder to the given rows, and
		/// then yields markers. It reuses a single marker object, which is overwritten on every
		/// iteration, so callers must read or copy its values before advancing. Rows with any
		/// invalid X, Y or Z are skipped.
		/// </summary>
		IEnumerable<ScatterPlot3DMarker> GetMarkers(Plot2dViewContext viewContext, Plot2dPanel panel, IndexSet rows, MarkerRenderer3D renderer, bool includeLabels)
		{
			DataView2WithHierarchies view = this.PlotDataModel.View;
			DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view);

			ExpressionCursor<int> rowIndexCursor = cursorBuilder.CreateRowIndex();
			IDataRowCompatibleCursor<float> xCursor = CreateNormalizedNumericCursor(this.XAxis, cursorBuilder);
			IDataRowCompatibleCursor<float> yCursor = CreateNormalizedNumericCursor(this.YAxis, cursorBuilder);
			IDataRowCompatibleCursor<float> zCursor = CreateNormalizedNumericCursor(this.ZAxis, cursorBuilder);
			JitterTable xJitterTable = CreateJitterTable(this.XJitter, JitterDirection.X, -0.5f, 0.5f);
			JitterTable yJitterTable = CreateJitterTable(this.YJitter, JitterDirection.Y, -0.5f, 0.5f);
			JitterTable zJitterTable = CreateJitterTable(this.ZJitter, JitterDirection.Z, -0.5f, 0.5f);
			List<IDataRowCompatibleCursor> jitterCursors = null;
			// Grouping-dimension cursors are created only when some jitter table exists. They feed
			// the per-row hash that selects the jitter.
			if (xJitterTable != null || yJitterTable != null || zJitterTable != null)
			{
				jitterCursors = new List<IDataRowCompatibleCursor>();
				foreach (IDataColumn col in EnumerateGroupingDimensions())
				{
					jitterCursors.Add(cursorBuilder.Create(col));
				}
			}
			IDataRowCompatibleCursor<ColorInfo> colorCursor = colorAxis.CreateColorCursor(panel.IsTrellising, panel.TrellisFeatureIndex, cursorBuilder);
			ExpressionCursor<float> sizeCursor = null;
			if (IsMarkerSizeByOn())
			{
				var sizeMapper = this.sizeAxis.CreateSizeMapper(viewContext);
				sizeCursor = sizeMapper.CreateCursor(cursorBuilder);
			}
			ExpressionCursor<string> labelCursor = null;
			IDataColumn labelColumn = this.LabelColumn.Column;
			if (includeLabels && labelColumn != null)
			{
				labelCursor = cursorBuilder.CreateFormatted(labelColumn);
			}
			Point3D cameraPosition = this.Camera.Position.AsPoint3D();
			// Twice the world length that 1.5 pixels span at unit distance. Multiplied by each
			// marker's camera distance below, this keeps far markers from shrinking below about 3
			// pixels.
			float minSizeAtUnitDistance = 2 * CalculateMinRadiusAtUnitDistance(panel);
			float markerSize = this.MarkerSize / 100.0f;
			ShapeMapper3D shapeMapper = this.shapeAxis.CreateShapeMapper();
			IDataRowCompatibleCursor<int> shapeIndexCursor = shapeMapper != null ? shapeMapper.CreateShapeIndexCursor(cursorBuilder) : null;
			// The renderer is given the shape list before any marker is added. MarkerSize 0 gives
			// an empty list. Otherwise it gets the shape mapper's unique shapes, or just the
			// default shape when no shape mapping exists.
			if (renderer != null)
			{
				if (this.MarkerSize == 0)
				{
					renderer.SetShapes(new List<Shape3D>());
				}
				else
				{
					var shapes = new List<Shape3D>();
					if (shapeMapper != null)
					{
						shapes.AddRange(shapeMapper.UniqueShapes);
					}
					else
					{
						shapes.Add(this.ShapeAxis.DefaultShape);
					}
					renderer.SetShapes(shapes);
				}
			}
			ScatterPlot3DMarker marker = new ScatterPlot3DMarker();
			marker.Size = CalculateSizeRange().High;
			marker.Color = ColorInfo.FromColor(this.colorAxis.DefaultColor);
			// The reserved marking column is read for each row to choose between the marked and
			// unmarked color effects.
			IDataColumn rowMarkingColumn = view.GetColumn("__Marking__");
			ExpressionCursor<bool> markedCursor = cursorBuilder.Create<bool>(rowMarkingColumn);
			// The row restriction is applied after the cursors are created and before Build starts
			// iterating.
			cursorBuilder.Where(rows);
			ColorEffect unmarkedColorEffect = GetUnmarkedColorEffect(viewContext.ContainerBox);
			ColorEffect markedColorEffect = this.MarkedColorEffect;
			foreach (CursorRow row in cursorBuilder.Build())
			{
				if (xCursor.IsCurrentValueValid && yCursor.IsCurrentValueValid && zCursor.IsCurrentValueValid)
				{
					float x = xCursor.CurrentValue;
					float y = yCursor.CurrentValue;
					float z = zCursor.CurrentValue;
					if (xJitterTable != null || yJitterTable != null || zJitterTable != null)
					{
						// Combines the grouping values into a hash by multiply-by-37 and add, with
						// null counting as 0, in unchecked int arithmetic. Rows with equal
						// grouping values get equal hashes and so the same jitter input.
						int hash = 0;
						foreach (IDataRowCompatibleCursor jitterCursor in jitterCursors)
						{
							object jitterValue = jitterCursor.CurrentValueAsObject;
							hash = (hash*37) + (jitterValue == null ? 0 : jitterValue.GetHashCode());
						}
						if (xJitterTable != null)
						{
							x = xJitterTable.Jitter(hash, x, false);
						}
						if (yJitterTable != null)
						{
							y = yJitterTable.Jitter(hash, y, false);
						}
						if (zJitterTable != null)
						{
							z = zJitterTable.Jitter(hash, z, false);
						}
					}
					// Normalized values lie in [margin, 1 - margin]. Subtracting 0.5 centers them
					// on the origin, so 0.025 becomes -0.475.
					marker.Position = new Point3D(x - halfAxisRange, y - halfAxisRange, z - halfAxisRange);
					marker.Color = markedCursor.CurrentValue ? markedColorEffect.ApplyEffect(colorCursor.CurrentValue) : unmarkedColorEffect.ApplyEffect(colorCursor.CurrentValue);
					float markerSize2 = markerSize;
					if (sizeCursor != null)
					{
						// Size cursor values are in the ×1000 units set by UpdateMarkerSize, so 50
						// becomes 0.05. An invalid size gives 0, which the distance-based minimum
						// below then raises.
						if (sizeCursor.IsCurrentValueValid)
						{
							markerSize2 = sizeCursor.CurrentValue * inverseMarkerSizeScaleFactor;
						}
						else
						{
							markerSize2 = 0;
						}
					}
					float distanceBetweenCameraAndPosition = (marker.Position - cameraPosition).Length;
					float minSizeAtDistance = minSizeAtUnitDistance * distanceBetweenCameraAndPosition;
					if (minSizeAtDistance > markerSize2)
					{
						markerSize2 = minSizeAtDistance;
					}
					marker.Size = markerSize2;
					if (shapeIndexCursor != null)
					{
						marker.ShapeIndex = shapeIndexCursor.CurrentValue;
					}
					if (labelCursor != null)
					{
						marker.Label = labelCursor.CurrentValue;
					}
					marker.RowIndex = rowIndexCursor.CurrentValue;
					yield return marker;
				}
			}
		}

		/// <summary>
		/// Unprojects the panel center and a point 1.5 pixels below it onto a plane one unit in
		/// front of the camera. The distance between the two results is the world length of 1.5
		/// pixels at unit distance.
		/// </summary>
		private float CalculateMinRadiusAtUnitDistance(Plot2dPanel panel)
		{
			const float desiredPixelSize = 1.5f;

			PointF pickPressPoint = new PointF(panel.InnerBounds.Left + (panel.InnerBounds.Width / 2), panel.InnerBounds.Top + (panel.InnerBounds.Height / 2));
			PointF pointAtSize = new PointF(pickPressPoint.X, pickPressPoint.Y + desiredPixelSize);

			Vector3D direction;
			Vector3D up;
			Vector3D right;
			this.Camera.GetCoordinateSystem(out direction, out up, out right);
			DeviceMapper3D panelDeviceMapper = CreatePanelDeviceMapper(panel);
			panelDeviceMapper.PointIn2DPlane = this.Camera.Position.AsPoint3D() + direction;
			Point3D intersectionPoint2D = panelDeviceMapper.Unproject(pickPressPoint);
			Point3D intersectionPointAtSize = panelDeviceMapper.Unproject(pointAtSize);

			float minSizeAtCenter = (intersectionPointAtSize - intersectionPoint2D).Length;
			return minSizeAtCenter;
		}

		/// <summary>
		/// Maps axis values in the mapper's numeric range to [margin, 1 - margin], or the reverse
		/// for a reversed axis. For the range 0 to 10 with margin 0.025, the value 5 gives 0.025 +
		/// 0.5 × 0.95 = 0.5. Values outside the range, NaNs and invalid source values are marked
		/// invalid. A range of zero width places every value at 0.5, the cube center. If no
		/// transformed cursor can be made, an always-invalid cursor is returned and every marker is
		/// skipped.
		/// </summary>
		private IDataRowCompatibleCursor<float> CreateNormalizedNumericCursor(ScaleAxis3D axis, DataRowCursorBuilder cursorBuilder)
		{
			INumericRowMapper mapper = axis.RowMapper;
			ExpressionCursorBuilder<double> numericCursorBuilder;
			if (mapper.TryCreateTransformedNumericCursor(out numericCursorBuilder))
			{
				ExpressionCursor<double> numericCursor = cursorBuilder.Create(numericCursorBuilder);
				Range numericRange = mapper.NumericRange;
				bool reversed = axis.Reversed;
				float margin = CalculateMargin();
				var getter = new BlockGetter<float>((float[] values, bool[] valids, int count) =>
					{
						bool[] cursorValids;
						double[] cursorValues = numericCursor.GetCurrentBlock(out cursorValids);
						for (int i = 0; i < count; ++i)
						{
							bool valid = false;
							if (cursorValids[i])
							{
								double cursorValue = cursorValues[i];
								if ((cursorValue >= numericRange.Low) && (cursorValue <= numericRange.High)) // This also filters out NaNs.
								{
									if (numericRange.Width == 0.0)
									{
										values[i] = halfAxisRange;
									}
									else
									{
										if (reversed)
										{
											values[i] = margin + (float)((numericRange.High - cursorValue) / numericRange.Width) * (1 - (2*margin));
										}
										else
										{
											values[i] = margin + (float)((cursorValue - numericRange.Low) / numericRange.Width) * (1 - (2*margin));
										}
									}
									valid = true;
								}
							}
							valids[i] = valid;
						}
					});
				return cursorBuilder.Create(getter);
			}
			else
			{
				return cursorBuilder.CreateInvalid<float>(DataType.SingleReal);
			}
		}

		/// <summary>
		/// The factor is first floored at 0.04 × 1e-2 = 0.0004. The resulting table is clamped to
		/// the given limits, which GetMarkers passes as -0.5 and 0.5.
		/// </summary>
		private static JitterTable CreateJitterTable(double jitterFactor, JitterDirection direction, float lowerLimit, float upperLimit)
		{
			jitterFactor = Math.Max(.04 * 1e-2, jitterFactor); // Small jitter makes no sense in 3D so we mimic viz-server behaviour.
			if (jitterFactor <= 0.0)
			{
				return null; // No need for a jitter table if we're not jittering.
			}
			return new JitterTable((float)jitterFactor, direction) { LowerLimit = lowerLimit, UpperLimit = upperLimit };
		}

		/// <summary>
		/// Restores each node and property under the names GetObjectData writes. The label font is
		/// read through its font property name rather than into a field. InitRuntimeNodes runs last
		/// because it needs the restored marker-by axis.
		/// </summary>
		private ScatterPlot3D(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.X, out xAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, out yAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Z, out zAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, out colorAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Marker, out markerByAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Size, out sizeAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Shape, out shapeAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Camera, out camera);
			DeserializeProperty(info, context, PropertyNames.ShowNavigationControls, out showNavigationControls);
			DeserializeProperty(info, context, PropertyNames.XJitter, out xJitter);
			DeserializeProperty(info, context, PropertyNames.YJitter, out yJitter);
			DeserializeProperty(info, context, PropertyNames.ZJitter, out zJitter);
			DeserializeProperty(info, context, PropertyNames.MarkerSize, out markerSize);
			DeserializeProperty(info, context, PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels);
			DeserializeProperty(info, context, PropertyNames.LabelVisibility, out labelVisibility);
			DeserializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LabelFont);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LabelColumn, out labelColumn);
			this.InitRuntimeNodes();
		}

		/// <summary>
		/// Writes the same set of names the serialization constructor reads. Adding a persisted
		/// property requires a matching entry in both places.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.X, xAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, yAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Z, zAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, colorAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Marker, markerByAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Size, sizeAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Shape, shapeAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, details);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Camera, camera);
			SerializeProperty(info, context, showNavigationControls);
			SerializeProperty(info, context, xJitter);
			SerializeProperty(info, context, yJitter);
			SerializeProperty(info, context, zJitter);
			SerializeProperty(info, context, markerSize);
			SerializeProperty(info, context, maxNumberOfLabels);
			SerializeProperty(info, context, labelVisibility);
			SerializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LabelFont);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LabelColumn, labelColumn);
		}

		/// <summary>
		/// A mutable carrier for one marker's values. GetMarkers reuses a single instance for all
		/// rows.
		/// </summary>
		private class ScatterPlot3DMarker
		{
			public Point3D Position { get; set; }
			public ColorInfo Color { get; set; }
			public int RowIndex { get; set; }
			public float Size { get; set; }
			public int ShapeIndex { get; set; }
			public string Label { get; set; }
		}

		#region IColorRuleVisualization Members

		/// <summary>
		/// Color rules are evaluated per trellis panel but not per column. Color on text is not
		/// supported, and multiple color scales are.
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn { get { return false; } }

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis { get { return true; } }

		IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			yield return ColorAxis.Coloring;
		}

		bool IColorRuleVisualization.SupportsSetColorOnText { get { return false; } }
		bool IColorRuleVisualization.SupportsMultipleColorScales { get { return true; } }

		#endregion

		/// <summary>
		/// The base configurable properties come first, followed by the scatter-specific gridlines,
		/// zoom, jittering, marker-by, marker size and shape configurations.
		/// </summary>
		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			foreach (var prop in base.GetConfigurableProperties())
			{
				yield return prop;
			}

			yield return ScatterPlot3DGridlinesConfiguration.Create(this);
			yield return ScatterPlot3dZoomConfiguration.Create(this);
			yield return new ScatterPlot3DJitteringConfig(this);
			yield return ScatterPlot3DMarkerByConfiguration.Create(this);
			yield return new ScatterPlot3DMarkerSizeConfig(this);
			yield return ScatterPlot3DShapeConfiguration.Create(this);
		}

		/// <summary>
		/// Preferences come from the scatter plot 3D preference type in the given manager.
		/// </summary>
		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<ScatterPlot3DPreferences>();
		}
	}
}
