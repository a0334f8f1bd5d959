/*
 * Defines the waterfall chart visualization. It keeps its settings as undoable document properties
 * and exposes X, Y and color axes, details and fitting models as read-only child nodes. Layout,
 * rendering, labels, picking, marking and tooltips go to a new BarChartLayer built from the chart,
 * which reads the settings back through the IBarChart and IWaterfallChart members. Plot data is
 * stacked with the waterfall stacking modifier, and the WaterfallOver flags choose which axes are
 * left out of stacking. Block order follows SortBlocksByValue and ReverseBlockOrder. Total bars
 * come from gaps placed in the categorical row mappers of the X and color axes, at a level worked
 * out from the X axis hierarchy, TotalBarLevel and TotalBarVisibility.
 */
namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.Serialization;
	using ConditionalColoring;
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Application.Tools;
	using Elteno.Dxp.Application.UserPreferences;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Visuals.Configuration;
	using Elteno.Dxp.Application.Visuals.Configuration.BarOrientation;
	using Elteno.Dxp.Application.Visuals.Configuration.BarWidth;
	using Elteno.Dxp.Application.Visuals.Configuration.Gridlines;
	using Elteno.Dxp.Application.Visuals.Configuration.Transparency;
	using Elteno.Dxp.Application.Visuals.Configuration.WaterfallMode;
	using Elteno.Dxp.Application.Visuals.Configuration.ZoomSliders;
	using Elteno.Dxp.Application.Visuals.FittingModels;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Formats.Sbdf;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Data.Cursors;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.Preferences;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// Provides method and properties for a waterfall chart.
	/// </summary>
	[PersistenceVersion(24, 0)]
	[PersistenceCompatibilityTypeAdded(24, 0)]
	[ToolContext]
	[Serializable]
	[ApiVersion("7.6.0")]
	public sealed class WaterfallChart : TrellisVisualization, IFittingModelHost, IColorRuleVisualization, IScaleAxisHost, IWaterfallChart, IBarChart, IColorAxis, IPlotHierarchyGapProvider, IXyPlot, IXyAxes, ITransposable
	{
		/// <summary>
		/// Initial TotalBarColor of a chart made by the parameterless constructor; deserialized
		/// charts take whatever value was stored.
		/// </summary>
		internal static readonly ColorInfo DefaultTotalBarColor = new ColorInfo(114, 207, 209);

		/// <summary>
		/// Identifies a visualization property specific to waterfall charts.
		/// </summary>
		[ApiVersion("7.6.0")]
		public new abstract class PropertyNames : TrellisVisualization.PropertyNames
		{
			/// <summary>
			/// The name of the BarWidth property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName BarWidth = DocumentNode.PropertyNames.CreatePropertyName("BarWidth");

			/// <summary>
			/// The name of the CompensateForMissingTimeSeriesValues property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName CompensateForMissingTimeSeriesValues =
				DocumentNode.PropertyNames.CreatePropertyName("CompensateForMissingTimeSeriesValues");

			/// <summary>
			/// The name of the LabelRunningTotals property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName LabelRunningTotals =
				DocumentNode.PropertyNames.CreatePropertyName("LabelRunningTotals");

			/// <summary>
			/// The name of the LabelFont property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName LabelFont =
				new FontPropertyName("LabelFont", FontCategory.OtherLabels);

			/// <summary>
			/// The name of the LabelOrientation property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName LabelOrientation =
				DocumentNode.PropertyNames.CreatePropertyName("LabelOrientation");

			/// <summary>
			/// The name of the LabelBlocks property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName LabelBlocks =
				DocumentNode.PropertyNames.CreatePropertyName("LabelBlocks");

			/// <summary>
			/// The name of the LabelVisibility property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName LabelVisibility =
				DocumentNode.PropertyNames.CreatePropertyName("LabelVisibility");

			/// <summary>
			/// The name of the MaxNumberOfLabels property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName MaxNumberOfLabels =
				DocumentNode.PropertyNames.CreatePropertyName("MaxNumberOfLabels");

			/// <summary>
			/// The name of the Orientation property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName Orientation =
				DocumentNode.PropertyNames.CreatePropertyName("Orientation");

			/// <summary>
			/// The name of the WaterfallOver property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName WaterfallOver =
				DocumentNode.PropertyNames.CreatePropertyName("WaterfallMode");

			/// <summary>
			/// The name of the ReverseBlockOrder property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName ReverseBlockOrder =
				DocumentNode.PropertyNames.CreatePropertyName("ReverseBlockOrder");

			/// <summary>
			/// The name of the SortBlocksByValue property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName SortBlocksByValue =
				DocumentNode.PropertyNames.CreatePropertyName("SortBlocksByValue");

			/// <summary>
			/// The name of the ShowConnectingLines property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName ShowConnectingLines =
				DocumentNode.PropertyNames.CreatePropertyName("ShowConnectingLines");

			/// <summary>
			/// The name of the ConnectingLinesColor property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName ConnectingLinesColor =
				DocumentNode.PropertyNames.CreateStyledPropertyName("ConnectingLinesColor", ColorInfo.Black);

			/// <summary>
			/// The name of the TotalBarLevel property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName TotalBarLevel =
				DocumentNode.PropertyNames.CreatePropertyName("TotalBarLevel");

			/// <summary>
			/// The name of the TotalBarVisibility property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName TotalBarVisibility =
				DocumentNode.PropertyNames.CreatePropertyName("TotalBarVisibility");

			/// <summary>
			/// The name of the RootLevelTotalBarName property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName RootLevelTotalBarName =
				DocumentNode.PropertyNames.CreatePropertyName("RootLevelTotalBarName");

			/// <summary>
			/// The name of the TotalBarColor property.
			/// </summary>
			[ApiVersion("7.6.0")]
			public static readonly PropertyName TotalBarColor =
				DocumentNode.PropertyNames.CreatePropertyName("TotalBarColor");

			/// <summary>
			/// Typed form of ConnectingLinesColor, used by the nullable getter and setter and by
			/// serialization; if the created name is not a StyledPropertyName&lt;ColorInfo&gt;,
			/// this cast throws InvalidCastException when the class is first initialized.
			/// </summary>
			internal new static readonly StyledPropertyName<ColorInfo> ConnectingLinesColorInfo =
				(StyledPropertyName<ColorInfo>)ConnectingLinesColor;
		}

		/// <summary>
		/// Names of the read-only child nodes and the fitting model collection; being private,
		/// outside code reaches these nodes only through typed properties such as XAxis, Details
		/// and FittingModels.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The strings "X", "Y", "Color" and "Details" are also the keys GetObjectData writes
			/// with info.AddValue, so they must match for the deserializing constructor to find the
			/// nodes again.
			/// </summary>
			public static readonly PropertyName Color =
				DocumentNode.PropertyNames.CreatePropertyName("Color");

			public static readonly PropertyName Details =
				DocumentNode.PropertyNames.CreatePropertyName("Details");

			public static readonly PropertyName FittingModels =
				DocumentNode.PropertyNames.CreatePropertyName("FittingModels");

			public static readonly PropertyName X =
				DocumentNode.PropertyNames.CreatePropertyName("X");

			public static readonly PropertyName Y =
				DocumentNode.PropertyNames.CreatePropertyName("Y");
		}

		#region variables
		/// <summary>
		/// Bar width, kept in the range 0 to 100 by the BarWidth setter; new charts start at 80.
		/// </summary>
		private readonly UndoableProperty<float> barWidth;
		private readonly ColorAxis colorAxis;
		private readonly WaterfallChartDetails details;
		private readonly FittingModelCollection fittingModels;
		private readonly UndoableProperty<bool> labelRunningTotals;
		private readonly UndoableProperty<LabelOrientation> labelOrientation;
		private readonly UndoableProperty<bool> labelBlocks;
		private readonly UndoableProperty<LabelVisibility> labelVisibility;
		/// <summary>
		/// Label limit, kept in the range 0 to 200 by the MaxNumberOfLabels setter; new charts
		/// start at 100.
		/// </summary>
		private readonly UndoableProperty<int> maxNumberOfLabels;
		private readonly UndoableProperty<WaterfallChartOrientation> orientation;
		private readonly UndoableProperty<bool> reverseBlockOrder;
		private readonly UndoableProperty<bool> sortBlocksByValue;
		/// <summary>
		/// Flags that name the axes the waterfall runs across; they drive AxesToIgnoreForStacking,
		/// the statistics view columns, GetLevelNames and the gap level.
		/// </summary>
		private readonly UndoableProperty<WaterfallOver> waterfallOver;
		/// <summary>
		/// Position of total bars on the X axis hierarchy, never negative because of the setter
		/// check; GetLevelForGap maps 0, or any value above the number of level names, to gap level
		/// 0.
		/// </summary>
		private readonly UndoableProperty<int> totalBarLevel;
		private readonly UndoableProperty<bool> totalBarVisibility;
		/// <summary>
		/// Label given to the gaps that SetGaps inserts into the category row mappers, which become
		/// the total bars.
		/// </summary>
		private readonly UndoableProperty<string> rootLevelTotalBarName;
		private readonly UndoableProperty<ColorInfo> totalBarColor;
		private readonly ScaleAxis xAxis;
		private readonly ScaleAxis yAxis;
		private readonly UndoableProperty<bool> showConnectingLines;
		#endregion

		/// <summary>
		/// Builds a chart with default settings. Every property and child node is created here, and
		/// the deserializing constructor reads the same set from stored data.
		/// </summary>
		private WaterfallChart()
		{
			// Default runs the waterfall over both X and Color, so with default settings both axes
			// are left out of stacking and both feed the bar statistics view.
			CreateProperty(PropertyNames.WaterfallOver, out waterfallOver, WaterfallOver.X | WaterfallOver.Color);
			CreateProperty(PropertyNames.TotalBarLevel, out totalBarLevel, 0);
			CreateProperty(PropertyNames.TotalBarVisibility, out totalBarVisibility, true);
			CreateProperty(PropertyNames.RootLevelTotalBarName, out rootLevelTotalBarName, Resources.WaterfallChartRootLevelTotalBarDefaultName);
			CreateProperty(PropertyNames.TotalBarColor, out totalBarColor, DefaultTotalBarColor);
			CreateProperty(PropertyNames.Orientation, out orientation, WaterfallChartOrientation.Vertical);
			CreateProperty(PropertyNames.BarWidth, out barWidth, 80);
			CreateProperty(PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels, 100);
			CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, LabelVisibility.None);
			CreateProperty(PropertyNames.LabelOrientation, out labelOrientation, LabelOrientation.Horizontal);
			CreateProperty(PropertyNames.LabelRunningTotals, out labelRunningTotals, true);
			CreateProperty(PropertyNames.LabelBlocks, out labelBlocks, true);
			CreateProperty(PropertyNames.SortBlocksByValue, out sortBlocksByValue, false);
			CreateProperty(PropertyNames.ReverseBlockOrder, out reverseBlockOrder, false);
			CreateProperty(PropertyNames.ShowConnectingLines, out showConnectingLines, true);

			// X is a categorical axis aligned to the bottom; AutoConfigureCore and InitFrom later
			// set its plot expression.
			CreateReadOnlyProperty(PrivatePropertyNames.X, new ScaleAxis("X", AxisConfiguration.CategoricalAxis(true), Alignment.Bottom), out xAxis);
			// Y is the numeric or time span value axis on the left, with error bars turned off.
			CreateReadOnlyProperty(PrivatePropertyNames.Y, new ScaleAxis("Y", AxisConfiguration.NumericAndTimeSpanMultipleAxis(false, true, false, true), Alignment.Left, Components.ErrorBarConfiguration.None), out yAxis);

			// The color axis is categorical and cannot split, so categories on it come from its
			// expression rather than from splitting the bars.
			var axisConfiguration = AxisConfiguration.GeneralSingleAxis(AxisMode.Categorical);
			axisConfiguration.SupportsSplit = false;
			CreateReadOnlyProperty(PrivatePropertyNames.Color, new ColorAxis("Color", axisConfiguration), out colorAxis);

			CreateReadOnlyProperty(PrivatePropertyNames.Details, new WaterfallChartDetails(), out details);
			CreateReadOnlyProperty(PrivatePropertyNames.FittingModels, new FittingModelCollection(), out fittingModels);

			// Categories sit between ticks rather than on them, and the X axis draws no gridlines
			// by default.
			xAxis.Scale.TicksOnMidpoint = false;
			xAxis.Scale.ShowGridlines = false;

			// Each axis gets a detail item, so tooltips and details show the X, Y and color
			// values.
			details.Items.AddNamedItem(new AxisDetailItem(xAxis));
			details.Items.AddNamedItem(new AxisDetailItem(yAxis));
			details.Items.AddNamedItem(new AxisDetailItem(colorAxis));

			// Only this constructor creates legend items; the deserializing constructor does not
			// call InitLegendItems.
			InitLegendItems();
			// Called from both constructors, because neither path otherwise sets up the relay for
			// CompensateForMissingTimeSeriesValues.
			InitRuntimeProperties();
		}

		/// <summary>
		/// Restores a chart from serialized data. The order of reads differs from GetObjectData,
		/// since each value is looked up by its property name.
		/// </summary>
		private WaterfallChart(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.WaterfallOver, out waterfallOver);
			DeserializeProperty(info, context, PropertyNames.TotalBarLevel, out totalBarLevel);
			DeserializeProperty(info, context, PropertyNames.TotalBarVisibility, out totalBarVisibility);
			DeserializeProperty(info, context, PropertyNames.RootLevelTotalBarName, out rootLevelTotalBarName);
			DeserializeProperty(info, context, PropertyNames.TotalBarColor, out totalBarColor);
			DeserializeProperty(info, context, PropertyNames.BarWidth, out barWidth);
			DeserializeProperty(info, context, PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels);
			DeserializeProperty(info, context, PropertyNames.LabelVisibility, out labelVisibility);
			// The label font has no backing field; it is read straight into the document property
			// named LabelFont, which LabelFontMetadata later reads through GetFontInfo.
			DeserializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LabelFont);
			DeserializeProperty(info, context, PropertyNames.LabelRunningTotals, out labelRunningTotals);
			DeserializeProperty(info, context, PropertyNames.LabelBlocks, out labelBlocks);
			DeserializeProperty(info, context, PropertyNames.LabelOrientation, out labelOrientation);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.X, out xAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Y, out yAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, out colorAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FittingModels, out fittingModels);
			DeserializeProperty(info, context, PropertyNames.Orientation, out orientation);
			DeserializeProperty(info, context, PropertyNames.SortBlocksByValue, out sortBlocksByValue);
			DeserializeProperty(info, context, PropertyNames.ReverseBlockOrder, out reverseBlockOrder);
			DeserializeProperty(info, context, PropertyNames.ShowConnectingLines, out showConnectingLines);
			// The connecting line color also has no field and is stored through its styled
			// property name.
			DeserializeProperty(info, context, PropertyNames.ConnectingLinesColorInfo);

			InitRuntimeProperties();
		}

		#region API
		#region settings

		/// <summary>
		/// Gets/sets BarWidth.
		/// </summary>
		[ApiVersion("7.6.0")]
		public float BarWidth
		{
			get
			{
				return barWidth.Value;
			}
			set
			{
				// A value outside 0 to 100 fails the range check before the stored width changes.
				Robustness.ValidateArgumentRange(nameof(value), 0, 100, value);
				barWidth.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets at which level the total bars should appear on the X axis.
		/// </summary>
		[ApiVersion("7.6.0")]
		public int TotalBarLevel
		{
			get { return totalBarLevel.Value; }
			set
			{
				// Zero is accepted and means no particular level; only negative values are
				// refused, and the stored value then stays as it was.
				if (value < 0)
				{
					throw ExceptionHelper.NotSupported("Total bar level needs to be zero or larger.");
				}

				totalBarLevel.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the total bar at the root level.
		/// </summary>
		[ApiVersion("7.6.0")]
		public string RootLevelTotalBarName
		{
			get { return rootLevelTotalBarName.Value; }
			set { rootLevelTotalBarName.Value = value; }
		}

		/// <summary>
		/// Gets or sets the color of total bars.
		/// </summary>
		[ApiVersion("7.6.0")]
		public ColorInfo TotalBarColor
		{
			get { return totalBarColor.Value; }
			set { totalBarColor.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether total bars should be visible.
		/// </summary>
		[ApiVersion("7.6.0")]
		public bool TotalBarVisibility
		{
			get { return totalBarVisibility.Value; }
			set { totalBarVisibility.Value = value; }
		}

		/// <summary>
		/// Gets or sets the maximum number of labels that will be shown in the panel.
		/// The number of displayed labels is also limited by the size of the panel.
		/// To show as many labels as possible, set the value to 200; this is the maximum.
		/// Setting MaxNumberOfLabels = 200 is equivalent to having no limitations,
		/// which is not recommended due to performance reasons.
		/// </summary>
		[ApiVersion("7.6.0")]
		public int MaxNumberOfLabels
		{
			get { return maxNumberOfLabels.Value; }
			set
			{
				// The range check rejects values below 0 or above 200 before anything is stored.
				Robustness.ValidateArgumentRange(nameof(value), 0, 200, value);
				maxNumberOfLabels.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the visibility of the labels in the panel.
		/// </summary>
		[ApiVersion("7.6.0")]
		public LabelVisibility LabelVisibility
		{
			get { return labelVisibility.Value; }
			set
			{
				// ValidateEnum rejects values that are not defined members of LabelVisibility.
				Robustness.ValidateEnum(nameof(value), typeof(LabelVisibility), value);
				labelVisibility.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the orientation for all the labels of the bar chart and the waterfall chart.
		/// </summary>
		[ApiVersion("7.6.0")]
		public LabelOrientation LabelOrientation
		{
			get { return labelOrientation.Value; }
			set
			{
				Robustness.ValidateEnum(nameof(value), typeof(LabelOrientation), value);
				labelOrientation.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to display running totals.
		/// The default is <see langword="true"/>.
		/// </summary>
		[ApiVersion("7.6.0")]
		public bool LabelRunningTotals
		{
			get { return labelRunningTotals.Value; }
			set { labelRunningTotals.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether to display the blocks.
		/// The default is <see langword="true"/>.
		/// </summary>
		[ApiVersion("7.6.0")]
		public bool LabelBlocks
		{
			get { return labelBlocks.Value; }
			set { labelBlocks.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether to sort the blocks by the value on the Y axis.
		/// </summary>
		[ApiVersion("7.6.0")]
		public bool SortBlocksByValue
		{
			get { return sortBlocksByValue.Value; }
			set { sortBlocksByValue.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the order of the blocks should be reversed.
		/// </summary>
		[ApiVersion("7.6.0")]
		public bool ReverseBlockOrder
		{
			get { return reverseBlockOrder.Value; }
			set { reverseBlockOrder.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether to display lines connecting the end of one block with the beginning of the next one.
		/// </summary>
		[ApiVersion("7.6.0")]
		public bool ShowConnectingLines
		{
			get { return showConnectingLines.Value; }
			set { showConnectingLines.Value = value; }
		}

		/// <summary>
		/// Gets or sets the color of the connecting lines.
		/// </summary>
		[ApiVersion("7.6.0")]
		public ColorInfo? ConnectingLinesColor
		{
			// Reads the styled property directly instead of through an UndoableProperty field,
			// which is what lets the value be null.
			get { return GetNullableProperty<ColorInfo>(PropertyNames.ConnectingLinesColorInfo); }
			set { SetNullableProperty(PropertyNames.ConnectingLinesColorInfo, value); }
		}
		#endregion

		#region axes
		/// <summary>The X axis.</summary>
		[ApiVersion("7.6.0")]
		public ScaleAxis XAxis
		{
			get { return xAxis; }
		}

		/// <summary>The Y axis.</summary>
		[ApiVersion("7.6.0")]
		public ScaleAxis YAxis
		{
			get { return yAxis; }
		}

		/// <summary>
		/// Gets the color axis, which controls the IDataAxis and coloring of the bars.
		/// </summary>
		/// <value>The color axis.</value>
		[ApiVersion("7.6.0")]
		public ColorAxis ColorAxis
		{
			get { return colorAxis; }
		}
		#endregion

		#region details
		/// <summary>
		/// Gets the container for detail items shown for a <see cref="WaterfallChart"/>.
		/// </summary>
		[ApiVersion("7.6.0")]
		public WaterfallChartDetails Details
		{
			get { return details; }
		}
		#endregion

		#region fitting models
		/// <summary>
		/// Gets the collection of fitting models in this visualization.
		/// </summary>
		/// <value>The collection of fitting models in this visualization.</value>
		[ApiVersion("7.6.0")]
		public FittingModelCollection FittingModels
		{
			get { return fittingModels; }
		}
		#endregion

		#region orientation
		/// <summary>
		/// Gets/sets the Orientation.
		/// </summary>
		[ApiVersion("7.6.0")]
		public WaterfallChartOrientation Orientation
		{
			get { return orientation.Value; }
			set { orientation.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the missing values in the Y axis should be set to zero before being plotted or ignored. The default value is false.
		/// </summary>
		[ApiVersion("7.6.0")]
		public bool CompensateForMissingTimeSeriesValues
		{
			// Alias of the base FillTimeSeriesGaps setting; InitRuntimeProperties relays that
			// setting's trigger, so changes are also reported under this property's name.
			get { return FillTimeSeriesGaps; }
			set { FillTimeSeriesGaps = value; }
		}

		/// <summary>
		/// This API will not work on Linux. Please use LabelFontMetadata instead.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		[ApiVersion("7.6.0")]
		public Font LabelFont
		{
			// Converts between System.Drawing.Font and SfFont through LabelFontInternal, so this
			// property and LabelFontMetadata read and write the same stored font.
			get { return LabelFontInternal.ConvertToSystemDrawing(); }
			set { LabelFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Gets or sets the settings of the font used for the bar labels.
		/// </summary>
		[ApiVersion("12.5.0")]
		public FontMetadata LabelFontMetadata
		{
			// Font info is looked up with the trellis panel content containment model and then
			// turned into metadata.
			get { return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata(); }
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				this.SetFont(PropertyNames.LabelFont, value.ToFontInfo());
			}
		}

		SfFont IBarChart.LabelFont =>
			LabelFontInternal;

		internal SfFont LabelFontInternal
		{
			get
			{
				// Round-trips through LabelFontMetadata, so the SfFont seen by IBarChart always
				// reflects the one stored LabelFont property.
				return LabelFontMetadata.ToFontInfo().ToCachedFont();
			}
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				// Writes through the public metadata setter, which repeats the null check and
				// stores the font with SetFont.
				LabelFontMetadata = new FontInfo(value).ToMetadata();
			}
		}

		/// <summary>
		/// Gets/sets WaterfallOver.
		/// </summary>
		[ApiVersion("7.6.0")]
		public WaterfallOver WaterfallOver
		{
			get { return waterfallOver.Value; }
			set { waterfallOver.Value = value; }
		}
		#endregion

		#region ITransposable
		bool ITransposable.IsTransposed =>
			IsTransposed;

		/// <summary>
		/// Hides the base IsTransposed; any orientation other than Vertical counts as transposed.
		/// The ITransposable, IFittingModelHost and IScaleAxisHost views and OnZoomRectangle all
		/// read this value.
		/// </summary>
		internal new bool IsTransposed =>
			orientation.Value != WaterfallChartOrientation.Vertical;
		#endregion
		#endregion

		#region internal

		/// <summary>
		/// Zooming is offered only when ZoomUtilities reports that the X and Y axes allow it.
		/// </summary>
		internal override bool CanZoom =>
			ZoomUtilities.CanZoom(xAxis, yAxis);

		internal override bool SupportsFillTimeSeriesGaps =>
			true;

		internal override bool OnlySupportsMultipleScalesOnTrellis =>
			true;

		#region plot data configuration

		/// <summary>
		/// Describes the data view the chart plots: stacked with the waterfall modifier, with
		/// optional statistics columns for fitting models and sorting that follows the block
		/// settings.
		/// </summary>
		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);

			// Each call makes a new view name, for example "WaterfallChart" followed by a new
			// GUID, so the name differs on every rebuild.
			conf.ViewName = GetType().Name + Guid.NewGuid();
			conf.ColumnNamesNotUsedMessage = Resources.BarChartConfigurationError_ColumnNamesNotUsed;

			bool needsStatisticsView;
			// Fitting models add their own configuration and report whether a bar statistics view
			// is needed.
			FittingModels.ConfigurePlotData(conf, out needsStatisticsView);

			var featureMapDefinition = YAxis.FeatureMapDefinition;
			if (featureMapDefinition != null)
			{
				conf.AddFeatureMapDefinition(featureMapDefinition);
			}

			if (needsStatisticsView)
			{
				var aggregatingColumns = new List<string>();
				// With the default X | Color flags the aggregating columns are ["X", "Color"];
				// with only Color set the array is ["Color"]; with neither flag it is empty.
				if ((WaterfallOver & WaterfallOver.X) != 0)
				{
					aggregatingColumns.Add("X");
				}

				if ((WaterfallOver & WaterfallOver.Color) != 0)
				{
					aggregatingColumns.Add("Color");
				}

				conf.AggregatingColumnsForBarStatisticsView = aggregatingColumns.ToArray();
			}

			// Stacking columns are generated, and each axis named by a WaterfallOver flag is
			// ignored for stacking, so running totals continue across those axes.
			conf.GenerateStackingColumns = true;
			conf.AxesToIgnoreForStacking = AxesToIgnoreForStacking();
			conf.StackingModifier = StackingModifier.Waterfall;
			var axes = new List<IDataAxis>();
			// Y axis individual scaling can split by color or trellis, and the axes it produces
			// set up the indexed properties.
			YAxis.AddIndividualScalingAxes(axes, ColorAxis, Trellis);
			YAxis.ConfigureIndexedProperties(conf, axes);
			// Sorting comes last and uses GetAxes, which lists the trellis axes from the base and
			// then X, Y and Color.
			ConfigurePlotDataSorting(conf, GetAxes());
		}

		/// <summary>
		/// Lists the changes that make the plot data be rebuilt. The total bar settings are missing
		/// here because the gaps trigger covers them.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), new[] { Axis.PropertyNames.DataConfiguration }));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(ScaleAxis), new[] { Axis.PropertyNames.FeatureMapDefinition }));
			// These three properties are read by ConfigurePlotDataSorting, AxesToIgnoreForStacking
			// and the statistics view setup, so a change to any of them rebuilds the data.
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.SortBlocksByValue, PropertyNames.ReverseBlockOrder, PropertyNames.WaterfallOver));
			// Whether the color column is included in the plot view changes the columns of the
			// view, so it is watched on the color axis coloring.
			triggers.Add(Trigger.CreateSubTreeTrigger(colorAxis, typeof(Coloring), ConditionalColoring.Coloring.PropertyNames.IncludeColorColumnInPlotView));

			Details.ConfigurePlotDataTriggers(triggers);
			FittingModels.ConfigurePlotDataTriggers(triggers);

			YAxis.ConfigureMultipleScalesPlotDataTriggers(triggers);
		}
		#endregion

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);

			// Color rules are defined on the color axis and can be evaluated per trellis, matching
			// SupportsRuleEvaluationPerTrellis.
			colorAxis.ConfigureRuleDefinitions(configurationBuilder, Trellis);
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);

			colorAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		/// <summary>
		/// Tooltip details are produced by a new bar chart layer that reads this chart through
		/// IBarChart.
		/// </summary>
		internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips) =>
			BarChartLayer.GeneratePlotDetails(toolTips, this, CreateBarChartLayer());

		internal override IList<IDataAxis> GetAxes()
		{
			// Appends the X, Y and color data configurations after the base axes; this order is
			// the one ConfigurePlotDataSorting walks.
			var dataAxes = base.GetAxes();
			dataAxes.Add(XAxis.DataConfiguration);
			dataAxes.Add(YAxis.DataConfiguration);
			dataAxes.Add(ColorAxis.DataConfiguration);
			return dataAxes;
		}

		/// <summary>
		/// Gives X and Y the bar chart display names; Color has no entry in the map.
		/// </summary>
		internal override IDictionary<string, string> GetAxisNameMap() =>
			new AxisNameMap(new Dictionary<string, string>
			{
				{ "X", Resources.DisplayName_X_BarChart },
				{ "Y", Resources.DisplayName_Y_BarChart }
			}).Map;

		/// <summary>
		/// Only X and Y are zoomable; the color axis has no zoom slider.
		/// </summary>
		internal override IZoomable[] GetAxesForZoom() =>
			new IZoomable[] { XAxis, YAxis };

		internal override IList<IExpressionColumn> GetExpressionColumns()
		{
			var expressionColumns = base.GetExpressionColumns();
			// Detail items may bring expression columns of their own, which are added to the base
			// list.
			Details.AddExpressionColumns(expressionColumns);
			return expressionColumns;
		}

		internal override void InitViewContext(Plot2dViewContext viewContext)
		{
			base.InitViewContext(viewContext);
			// Scale area state for the X and Y axes and the trellis is set up after the base
			// context.
			ScaleAreaBase.InitViewContext(viewContext, xAxis, yAxis, Trellis);
		}

		internal override Details GetDetails() =>
			details;

		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			// Legend order is the base items, then the color axis item, then the fitting model
			// item.
			base.GetDefaultLegendItems(items);
			items.Add(colorAxis.LegendItem);
			items.Add(fittingModels.LegendItem);
		}

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			// The chart's own class name comes before the inherited ones; the sequence is produced
			// lazily as it is enumerated.
			yield return "waterfall-chart";

			foreach (var name in base.EnumerateClassesCore())
			{
				yield return name;
			}
		}

		[DoNotUseOutsideAssembly]
		internal override void AutoConfigureCore()
		{
			// Picks initial axes from the data table. Without a table the chart keeps only what
			// the base configured.
			base.AutoConfigureCore();

			var dataTable = Data.DataTableReference;
			if (dataTable == null)
			{
				return;
			}

			var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

			YAxis.AxisMode = AxisMode.Continuous;
			// Horizontal charts reverse the X axis, which GetDimensions later reports through its
			// transpose action.
			XAxis.Reversed = (Orientation == WaterfallChartOrientation.Horizontal);

			// Y aggregates the first numeric column found; if there is none, it falls back to a
			// continuous row count when the table supports that expression, and otherwise keeps
			// its current expression.
			var numericColumn = ColumnCategories.FindNumericColumn(dataTable, usedColumns);
			if (numericColumn != null)
			{
				YAxis.PlotExpression = GetAutoConfigureAggregatingExpression(numericColumn, Data.DataTableReference, ColorAxis);
			}
			else if (dataTable.Capabilites.SupportsExpression(PlotExpressionParsed.RowCountContinuous))
			{
				YAxis.PlotExpression = PlotExpressionParsed.RowCountContinuous;
			}

			var categoryColumn = ColumnCategories.FindCategoricalColumn(dataTable, usedColumns);
			if (categoryColumn != null)
			{
				// The chosen category column is recorded in usedColumns before X is set to show
				// it.
				usedColumns.Add(categoryColumn);

				XAxis.AxisMode = AxisMode.Categorical;
				XAxis.PlotExpression =  PlotExpressionParsed.ColumnCategoricalUnqualified(categoryColumn);
			}

			// Color refers back to the continuous Y value and uses the PositiveAndNegative scheme,
			// so block colors follow the Y values rather than a separate column.
			colorAxis.PlotExpression = PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression("Y");
			colorAxis.Coloring.Clear();
			colorAxis.Coloring.SetColoring(
				ColorSchemeDefinition.PositiveAndNegative.ColorScheme,
				true);

			SetDefaultFormatting(XAxis.Scale, YAxis.Scale);

			XAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
			YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
		}

		internal override void ClearDataReferencesCore()
		{
			// Clears references on the base, then on each axis and on details, so no child keeps
			// pointing at the old data.
			base.ClearDataReferencesCore();
			XAxis.ClearDataReferences();
			YAxis.ClearDataReferences();
			ColorAxis.ClearDataReferences();
			Details.ClearDataReferences();
		}

		[DoNotUseOutsideAssembly]
		internal bool OneSegmentPerBar(PlotDataConfiguration configuration)
		{
			// An invalid configuration never counts as one segment per bar.
			if (!configuration.IsValid)
			{
				return false;
			}

			// True when the color axis splits the bars and every color expression is also on a
			// categorical axis. GetLevelNames then treats color as adding no extra level.
			return BarChartLayer.ColorAxisIsSplitting(ColorAxis)
				&& BarChartLayer.AllColorExpressionsFoundOnCategoricalAxes(configuration, ColorAxis);
		}

		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager) =>
			preferenceManager.GetPreference<WaterfallChartPreferences>();

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Decides which axis takes the column names level, in order: an empty color axis, then a
		/// categorical X axis that is not parameterized, then the trellis panel axis if no trellis
		/// is active. If none applies, nothing changes.
		/// </summary>
		internal override void OnApplyColumnNamesLevel(IDataAxis multipleAxis)
		{
			if (ColorAxis.PlotExpression.IsEmpty)
			{
				ApplyColumnNamesOnAxis(ColorAxis);
			}
			else if (XAxis.AxisMode == AxisMode.Categorical && !XAxis.IsParameterized)
			{
				ApplyColumnNamesOnAxis(XAxis);
			}
			else if (!Trellis.IsTrellising)
			{
				// Trellising is switched on in Panels mode first, so the panel axis can hold the
				// column names.
				Trellis.TrellisMode = TrellisMode.Panels;

				ApplyColumnNamesOnAxis(Trellis.PanelAxis);
			}
		}

		/// <summary>
		/// Uses the same order of axes as OnApplyColumnNamesLevel, but applies multiple selections
		/// instead of column names.
		/// </summary>
		internal override void HandleMultipleSelectionsCore()
		{
			if (ColorAxis.PlotExpression.IsEmpty)
			{
				ApplySelectionsOnAxis(ColorAxis);
			}
			else if (XAxis.AxisMode == AxisMode.Categorical && !XAxis.IsParameterized)
			{
				ApplySelectionsOnAxis(XAxis);
			}
			else if (!Trellis.IsTrellising)
			{
				Trellis.TrellisMode = TrellisMode.Panels;

				ApplySelectionsOnAxis(Trellis.PanelAxis);
			}
		}

		/// <summary>
		/// Each render and interaction call below makes its own BarChartLayer, so no layer state is
		/// kept between calls; the layer reads the current settings through IBarChart.
		/// </summary>
		internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo) =>
			CreateBarChartLayer().OnLayoutPanel(viewContext, ctx, layoutInfo);

		internal override void OnRenderPanel(Plot2dViewContext viewContext,
			RenderContext ctx, Plot2dPanel panel) =>
			CreateBarChartLayer().OnRenderPanel(viewContext, ctx, panel);

		internal override void LogRendering()
		{
			CorePerformanceCounters.Visualization.IncreaseWaterfallChartRenderCount();
		}

		internal override void OnRenderPanelLabels(Plot2dViewContext viewContext,
			RenderContext ctx, Plot2dPanel panel, bool movedLabels)
		{
			// When labels were moved, label drawing for this panel is skipped completely.
			if (movedLabels)
			{
				return;
			}

			CreateBarChartLayer().OnRenderPanelLabels(viewContext, ctx, panel);
		}

		internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext,
			RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows,
			IndexSet highlightedInnerViewRows) =>
			CreateBarChartLayer().OnRenderPanelHighlight(viewContext, ctx, panel, highlightedPanelRows, highlightedInnerViewRows);

		internal override void OnPickPanel(Plot2dViewContext viewContext,
			RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo) =>
			CreateBarChartLayer().OnPickPanel(viewContext, ctx, panel, pickInfo);

		internal override void OnActivatePanel(Plot2dViewContext viewContext,
			RenderContext ctx, Plot2dPanel panel, PointF point) =>
			CreateBarChartLayer().OnActivatePanel(viewContext, ctx, panel, point);


		internal override void OnPickNextPanel(Plot2dViewContext viewContext,
			RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo) =>
			CreateBarChartLayer().OnPickNextPanel(viewContext, ctx, panel, pickInfo);

		internal override void OnMarkPanel(Plot2dViewContext viewContext,
			RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo) =>
			CreateBarChartLayer().OnMarkPanel(viewContext, ctx, panel, markInfo);

		internal override DetailsRetriever GetPlotDetailOverride(DetailItem detailItem, DataRowCursorBuilder cursorBuilder) =>
			CreateBarChartLayer().GetPlotDetailOverride(detailItem);

		internal override ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF rectangle)
		{
			// A transposed chart draws X vertically, so the rectangle's axes are swapped before
			// mapping: (X 10, Y 20, W 30, H 40) becomes (X 20, Y 10, W 40, H 30), which lines up
			// with the X and Y device mappers.
			if (IsTransposed)
			{
				rectangle = new RectangleF(rectangle.Y, rectangle.X, rectangle.Height, rectangle.Width);
			}

			return ZoomUtilities.ZoomRectangle(rectangle, panel.XDeviceMapper, xAxis, panel.YDeviceMapper, yAxis);
		}

		internal override void OnZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult,
			RenderContext ctx, Plot2dViewContext viewContext, Plot2dPanel panel, PointF point, double zoomFactor)
		{
			// Unlike the rectangle zoom, no swap is done here; the point and both axes go to
			// ZoomUtilities as they are.
			ZoomUtilities.ZoomAroundPoint(zoomResult, panel, point, zoomFactor, XAxis, YAxis);
		}

		internal override void GeneratePlotMessagesCore(IList<PlotMessage> messages)
		{
			base.GeneratePlotMessagesCore(messages);

			// Multiple Y scales split by color or shown as dual scales each produce their own
			// error message; the mode holds one value, so at most one of the two is added.
			if (YAxis.IndividualScaling && YAxis.IndividualScalingMode == IndividualScalingMode.Color)
			{
				messages.Add(PlotMessage.Error(Resources.PlotErrorWaterfallChartCannotHandleMultipleScalesOnColor));
			}

			if (YAxis.IndividualScaling && YAxis.IndividualScalingMode == IndividualScalingMode.Dual)
			{
				messages.Add(PlotMessage.Error(Resources.PlotErrorWaterfallChartCannotHandleDualsScales));
			}
		}

		[Protected]
		internal override bool OnConfigurePlot(PlotHeuristics heuristics)
		{
			// The X axis scale label renderer is set from the heuristics before the base handles
			// the rest.
			ValueRendererSettingsAdapter.ConfigureScaleLabelRendererFromHeuristics(heuristics, Data, XAxis);
			return base.OnConfigurePlot(heuristics);
		}

		/// <summary>
		/// Describes the chart as X, Y and Color dimensions plus Labels and Stack flags, for moving
		/// its configuration to another visualization.
		/// </summary>
		internal override DimensionDescriptionCollection GetDimensions()
		{
			var info = new DimensionDescriptionCollection(Title);

			Action<Axis> transpose = null;
			// The transpose action is given only for a horizontal chart with a reversed X axis,
			// the state AutoConfigureCore sets up. It toggles Reversed on any ScaleAxis it
			// receives and ignores other axis types.
			if (Orientation == WaterfallChartOrientation.Horizontal && XAxis.Reversed)
			{
				transpose = axis =>
				{
					var scaleAxis = axis as ScaleAxis;
					if (scaleAxis != null)
					{
						scaleAxis.Reversed = !scaleAxis.Reversed;
					}
				};
			}

			var xDim = new DimensionDescription("X", XAxis, transpose);
			info.AddDimension(xDim);

			var yDim = new DimensionDescription("Y", YAxis);
			info.AddDimension(yDim);

			var colorDim = new DimensionDescription("Color", ColorAxis);
			info.AddDimension(colorDim);

			// Labels counts as on only when every label is visible; LabelVisibility values other
			// than All report false.
			info.AddFlag(new FlagDescription("Labels", LabelVisibility == LabelVisibility.All));
			// A waterfall is always reported as not stacked.
			info.AddFlag(new FlagDescription("Stack", false));

			return info;
		}

		internal override bool InitFrom(Visualization sourceVisualization)
		{
			// Takes over another visualization's configuration through its dimensions. The base
			// result is ignored, and the method returns false only when the source has no
			// dimensions.
			base.InitFrom(sourceVisualization);

			var dimensions = sourceVisualization.GetDimensions();
			if (dimensions.Count == 0)
			{
				return false;
			}

			var xAxisColumns = new List<DimensionDescription>();

			var xCategoriesDimension = default(DimensionDescription);
			// A continuous dimension named "Measures" puts the measures on Y and column names on
			// X; otherwise X and Y come from the source's X and Y dimensions.
			var columns = dimensions.GetContinuousDimension("Measures", xAxisColumns);
			if (columns != null && columns.Name == "Measures")
			{
				InitAxisFromDimension(YAxis, columns, true, xAxisColumns);
				XAxis.PlotExpression = PlotExpressionParsed.ColumnNamesCategorical;
			}
			else
			{
				xCategoriesDimension = dimensions.GetCategoricalDimension("X", xAxisColumns);
				InitAxisFromDimension(XAxis, xCategoriesDimension, false, xAxisColumns);

				var yAxisDimension = dimensions.GetContinuousDimension("Y", xAxisColumns);
				InitAxisFromDimension(YAxis, yAxisDimension, true, xAxisColumns);
			}

			var colorDimension = dimensions.GetDimension("Color", xAxisColumns);
			// hasBeenInit tells whether the source's color dimension was applied, and it picks one
			// of the three color cases below.
			var hasBeenInit = InitAxisFromDimension(ColorAxis, colorDimension, false, xAxisColumns);

			if (!hasBeenInit && !XAxis.PlotExpression.IsEmpty)
			{
				// No color came over but X is set, so color falls back to the Y value with the
				// PositiveAndNegative scheme, as in AutoConfigureCore.
				ColorAxis.PlotExpression = PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression("Y");
				ColorAxis.Coloring.Clear();
				ColorAxis.Coloring.SetColoring(ColorSchemeDefinition.PositiveAndNegative.ColorScheme, true);
			}
			else if (hasBeenInit && ColorAxis.PlotExpression.IsContinuous &&
			              ColorAxis.Coloring.Count == 1 && !XAxis.PlotExpression.IsEmpty)
			{
				// A continuous color with exactly one coloring is replaced by the
				// PositiveAndNegative scheme, while the color expression stays the same.
				ColorAxis.Coloring.Clear();
				ColorAxis.Coloring.SetColoring(ColorSchemeDefinition.PositiveAndNegative.ColorScheme, true);
			}
			else if (!hasBeenInit && xCategoriesDimension != null && xCategoriesDimension.Name == "Color")
			{
				// If the categorical dimension found for X was named "Color", it is also used for
				// the color axis, with its own empty column list.
				InitAxisFromDimension(ColorAxis, xCategoriesDimension, false, new List<DimensionDescription>());
			}

			var labelsFlag = dimensions.GetFlag("Labels");
			if (labelsFlag != null)
			{
				// Only present flags change the label setting: true gives All, false gives None.
				LabelVisibility = labelsFlag.Flag ? LabelVisibility.All : LabelVisibility.None;
			}

			// Multiple scale settings on the source are copied where the types allow it.
			ScaleAxis.TryCopyMultipleScaleSettings(sourceVisualization, this);

			return true;
		}

		internal void ChangeOrientationAndPerformHeuristics(WaterfallChartOrientation newOrientation)
		{
			// Setting the current orientation again does nothing, so labels are left as they are.
			if (Orientation == newOrientation)
			{
				return;
			}

			// Orientation and the label reset happen in one transaction, so they never apply one
			// without the other.
			Transactions.ExecuteTransaction(delegate
			{
				Orientation = newOrientation;

				BarChartLayer.ResetLabelsAfterOrientationChange(this);
			});
		}

		[DoNotUseOutsideAssembly]
		internal override bool SupportsTransparencyCore() =>
			true;

		internal override bool SupportsFilterRulesCore() =>
			true;

		/// <summary>
		/// Lists the display names of the X axis levels, each paired with the total bar level it
		/// belongs to. The out parameter gets the highest level counter reached.
		/// </summary>
		internal IList<KeyValuePair<string, int>> GetLevelNames(out int level)
		{
			var axisExpressions = XAxis.PlotExpression.AxisExpressions;
			var table = Data.DataTableReference;

			var names = new List<KeyValuePair<string, int>>();
			// level is a running counter of the last level assigned; it is also returned as the
			// count used by GetLevelForGap.
			level = 0;

			if (table == null)
			{
				// Without a data table, both the list and level stay empty.
				return names;
			}

			foreach (var expression in axisExpressions)
			{
				var axisExpression = expression;
				if (expression.IsSimplePrunedHierarchyLevel)
				{
					var hierarchyName = expression.DataTableAndAxisHierarchyNames.First().Name;
					if (table.Columns.Contains(hierarchyName))
					{
						var hierarchy = DataColumn.GetMetadataHierarchy(table.Columns[hierarchyName]);
						if (hierarchy != null)
						{
							for (var i = 0; i < hierarchy.LevelCount; i++)
							{
								String levelName = hierarchy.GetLevelDisplayName(i);

								// Levels up to PruneLevel each start a new level, and deeper ones
								// share the last: 3 levels with PruneLevel 1 give (L0, 1), (L1,
								// 2), (L2, 2).
								names.Add(new KeyValuePair<string, int>(levelName, i <= expression.PruneLevel ? ++level : level));
							}
						}
					}
				}
				else if (axisExpression.IsBinByDateTime)
				{
					var parameters = axisExpression.BinByDateTimeParameters;
					if (parameters == null)
					{
						// A date-time binning expression must carry its parameters; without them
						// the method throws.
						throw new InvalidOperationException("expression.BinByDateTimeParameters was null.");
					}

					var counter = 0;
					foreach (var timeHierarchyLevel in parameters.Levels.Levels)
					{
						String levelName = timeHierarchyLevel.ToString();

						// The post-increment counter compares each time level's index to
						// PruneLevel, as the hierarchy loop above does with i.
						names.Add(new KeyValuePair<string, int>(levelName, counter++ <= parameters.PruneLevel? ++level : level));
					}
				}
				else
				{
					var name = expression.GetDisplayName(table);

					// Any other expression is a plain level that always takes the next counter
					// value.
					names.Add(new KeyValuePair<string, int>(name, ++level));
				}


			}

			if (!WaterfallOver.HasFlag(WaterfallOver.X))
			{
				// Without the X flag the list is emptied, but level keeps its count, which
				// GetLevelForGap then returns.
				names = new List<KeyValuePair<string, int>>();
			}
			else if (!WaterfallOver.HasFlag(WaterfallOver.Color) || ColorAxis.AxisMode != AxisMode.Categorical ||
				ColorAxis.PlotExpression.IsEmpty || OneSegmentPerBar(DataConfiguration))
			{
				// When color adds no level of its own, the last X level is dropped. Example: (L0,
				// 1), (L1, 2), (L2, 2) loses L2, then L1 moves down to 1, giving (L0, 1), (L1, 1),
				// while level stays 2.
				if (names.Count > 0)
				{
					int i = names.Count - 1;
					KeyValuePair<string, int> lastX = names[i];
					names.RemoveAt(i);
					int lastLevel = lastX.Value;

					// Move down all values that have the same level as the last level
					// from the x-axis.
					if (lastLevel > 0)
					{
						while (--i >= 0 && names[i].Value == lastLevel)
						{
							names[i] = new KeyValuePair<string,int>(names[i].Key, lastLevel - 1);
						}
					}
				}
			}
			return names;
		}
		#endregion

		#region private

		/// <summary>
		/// Returns this chart for the gap, fitting model, scale axis and color rule interfaces, and
		/// the color axis for ColorAxis, IColoringHost and IRuleHost; every other type goes to the
		/// base.
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(IPlotHierarchyGapProvider))
			{
				return this;
			}
			if (serviceType == typeof(IFittingModelHost))
			{
				return this;
			}
			if (serviceType == typeof(ColorAxis))
			{
				return this.ColorAxis;
			}
			if (serviceType == typeof(IScaleAxisHost))
			{
				return this;
			}
			if (serviceType == typeof(IColorRuleVisualization))
			{
				return this;
			}
			if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
			{
				return ColorAxis;
			}

			return base.GetService(serviceType);
		}

		/// <summary>
		/// A new layer per call; the layer holds only a reference to this chart.
		/// </summary>
		private BarChartLayer CreateBarChartLayer() =>
			new BarChartLayer(this);

		protected override string GenerateAutoTitleCore()
		{
			// The title names X and Y only when both axes have expressions; otherwise the default
			// title is used.
			if (!YAxis.PlotExpression.IsEmpty &&
				!XAxis.PlotExpression.IsEmpty)
			{
				return Resources.WaterfallChartAutoTitleXandY;
			}
			return Resources.WaterfallChartDefaultTitle;
		}

		protected override void GetActiveRangesTrigger(DocumentNode target, IList<Trigger> triggers)
		{
			base.GetActiveRangesTrigger(target, triggers);
			// The Y axis active range also depends on its Reversed and Range properties, so
			// changes to those are watched.
			if (target == YAxis)
			{
				triggers.Add(Trigger.CreatePropertyTrigger(YAxis, ScaleAxis.PropertyNames.Reversed, ScaleAxis.PropertyNames.Range));
			}

			// Fitting models add their own range triggers for any target.
			FittingModels.GetActiveRangesTriggers(target, triggers);
		}

		protected override void GetActiveRanges(Axis target, IList<Data.Range> rangePerFeature,
			bool usingFeatures, IList<bool> forcePositives)
		{
			// Axes other than Y use the base ranges widened by the fitting models.
			if (target != YAxis)
			{
				base.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
				FittingModels.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
				return;
			}

			// Y ranges come from the continuous scale table, since stacked running totals can
			// reach beyond single values; with no table, no ranges are added, not even those of
			// the fitting models.
			var dataView = PlotDataModel.GetContinuousScaleTable(YAxis);
			if (dataView == null)
			{
				return;
			}

			// The bar layer works out Y ranges for each feature from the stacked data view.
			BarChartLayer.CalculateActiveRanges(dataView, rangePerFeature, yAxis);

			FittingModels.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Writes every setting through its property helper, including the font and the
			// connecting line color, which have no fields.
			SerializeProperty(info, context, orientation);
			SerializeProperty(info, context, barWidth);
			SerializeProperty(info, context, maxNumberOfLabels);
			SerializeProperty(info, context, labelVisibility);
			SerializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LabelFont);
			SerializeProperty(info, context, labelOrientation);
			SerializeProperty(info, context, labelRunningTotals);
			SerializeProperty(info, context, labelBlocks);
			SerializeProperty(info, context, waterfallOver);
			SerializeProperty(info, context, totalBarLevel);
			SerializeProperty(info, context, totalBarVisibility);
			SerializeProperty(info, context, totalBarColor);
			SerializeProperty(info, context, rootLevelTotalBarName);
			SerializeProperty(info, context, sortBlocksByValue);
			SerializeProperty(info, context, reverseBlockOrder);
			SerializeProperty(info, context, showConnectingLines);
			SerializeProperty(info, context, PropertyNames.ConnectingLinesColorInfo);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.FittingModels, fittingModels);
			// Axes and details are written under the same keys that PrivatePropertyNames uses, so
			// the deserializing constructor finds them by those names.
			info.AddValue("X", xAxis, typeof(ScaleAxis));
			info.AddValue("Y", yAxis, typeof(ScaleAxis));
			info.AddValue("Color", colorAxis, typeof(ColorAxis));
			info.AddValue("Details", details, typeof(WaterfallChartDetails));
		}

		/// <summary>
		/// Adds sort orders to the plot data. Sorting by value needs a categorical, valid,
		/// non-empty color expression and SortBlocksByValue; otherwise categories are sorted by
		/// name.
		/// </summary>
		private void ConfigurePlotDataSorting(PlotDataConfigurationBuilder conf, IList<IDataAxis> axes)
		{
			if (ColorAxis.AxisMode == AxisMode.Categorical && ColorAxis.PlotExpression.IsValid
				&& !ColorAxis.PlotExpression.IsEmpty && SortBlocksByValue)
			{
				// Each axis other than Color and Y is sorted ascending first, so blocks are
				// ordered by value only within each bar and trellis category.
				foreach (var axis in axes.Where(a => a.Name != ColorAxis.Name && a.Name != YAxis.Name))
				{
					conf.AddSorting(axis, SortOrder.Ascending);
				}

				// Largest values come first by default (descending); ReverseBlockOrder turns this
				// to ascending, and the color axis follows the same direction.
				conf.AddSorting(YAxis, ReverseBlockOrder ? SortOrder.Ascending : SortOrder.Descending);

				foreach (var axis in axes.Where(a => a.Name == ColorAxis.Name))
				{
					conf.AddSorting(axis, ReverseBlockOrder ? SortOrder.Ascending : SortOrder.Descending);
				}
			}
			else
			{
				// Without value sorting, each categorical axis is ascending, except that the color
				// axis is descending when ReverseBlockOrder is set.
				foreach (var axis in axes.Where(a => a.AxisMode == AxisMode.Categorical))
				{
					conf.AddSorting(axis, ReverseBlockOrder && axis.Name == ColorAxis.Name ? SortOrder.Descending : SortOrder.Ascending);
				}
			}
		}

		private ImmutableSet<string> AxesToIgnoreForStacking()
		{
			// The two arrays are paired by position, so a flag and its axis name must stay at the
			// same index; the default X | Color gives the X and color axis names.
			var flags = new[] { WaterfallOver.X, WaterfallOver.Color, WaterfallOver.Columns, WaterfallOver.Pages, WaterfallOver.Rows, WaterfallOver.Panels };
			var axisNames = new[] { XAxis.Name, ColorAxis.Name, Trellis.ColumnAxis.Name, Trellis.PageAxis.Name, Trellis.RowAxis.Name, Trellis.PanelAxis.Name };

			return new ImmutableSet<string>(flags.Zip(axisNames, (flag, axisName) => new { Flag = flag, Name = axisName })
											 .Where(item => WaterfallOver.HasFlag(item.Flag)).Select(item => item.Name));
		}

		/// <summary>
		/// Gives the category level where totals are inserted: -1 when totals are hidden, otherwise
		/// a level that SetGaps uses as a gap index plus one.
		/// </summary>
		private int GetLevelForGap()
		{
			if (!TotalBarVisibility)
			{
				return -1;
			}

			var level = 0;
			var levelNames = GetLevelNames(out level);

			if (!WaterfallOver.HasFlag(Visuals.WaterfallOver.X))
			{
				// GetLevelNames empties the list when the X flag is missing, so this returns the
				// level counter, for example 3 for three plain X columns.
				return levelNames.Count != 0 ? levelNames.Max(k => k.Value) : level;
			}

			// A TotalBarLevel from 1 to the number of names picks that entry's level, for example
			// 2 with (L0, 1), (L1, 1) gives 1; 0 or a larger value gives 0.
			if (TotalBarLevel <= levelNames.Count && TotalBarLevel != 0)
			{
				return levelNames[TotalBarLevel - 1].Value;
			}

			return 0;
		}

		private void InitRuntimeProperties()
		{
			// Raises a change for CompensateForMissingTimeSeriesValues whenever the base fill-gaps
			// trigger fires.
			CreateEventRelay(PropertyNames.CompensateForMissingTimeSeriesValues, FillTimeSeriesGapsTrigger);
		}

		/// <summary>
		/// Orientation is the only property that changes IsTransposed.
		/// </summary>
		Trigger ITransposable.GetOrientationTrigger() => 
			Trigger.CreatePropertyTrigger(this, PropertyNames.Orientation);
		#endregion

		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			// Base options come first, then gridlines, zoom, transparency, orientation, bar width
			// and waterfall mode.
			foreach (var configurableProperty in base.GetConfigurableProperties())
				yield return configurableProperty;

			yield return XyPlotGridlinesConfiguration<WaterfallChart>.Create(this);
			yield return XyPlotZoomConfiguration<WaterfallChart>.Create(this);
			yield return VisualizationTransparencyConfiguration.Create(this);
			yield return WaterfallChartOrientationConfiguration.Create(this);
			yield return WaterfallChartBarWidthConfiguration.Create(this);
			yield return WaterfallModeConfiguration.Create(this);
		}

		#region IBarChart implementation
		ColorAxis IBarChart.ColorAxis => ColorAxis;

		Details IBarChart.Details => Details;

		bool IBarChart.HundredPercentBars => false;

		/// <summary>
		/// A waterfall has no stack mode to report, so reading this member always throws.
		/// </summary>
		StackMode IBarChart.StackMode =>
			throw ExceptionHelper.NotSupported("Waterfall chart do not have specific stack modes.");

		WaterfallOver IWaterfallChart.WaterfallOver => WaterfallOver;

		/// <summary>
		/// Passes the visualization's transparency through under the interface member's own
		/// spelling.
		/// </summary>
		double IWaterfallChart.Transparancy => Transparency;

		ColorInfo IWaterfallChart.TotalBarColor => TotalBarColor;

		/// <summary>
		/// Complete bar labels map to the running totals setting, and segment labels map to the
		/// block setting.
		/// </summary>
		bool IBarChart.LabelCompleteBar => LabelRunningTotals;

		bool IBarChart.LabelSegments => LabelBlocks;

		bool IBarChart.IsHorizontal => Orientation == WaterfallChartOrientation.Horizontal;

		/// <summary>
		/// Always treated as possibly stacked, since every block is a stacked segment of the
		/// running total.
		/// </summary>
		bool IBarChart.IsPotentiallyStacked => true;

		bool IBarChart.OneSegmentPerBar => OneSegmentPerBar(DataConfiguration);

		/// <summary>
		/// Percentage labels always use 2 decimal digits.
		/// </summary>
		int IBarChart.LabelPercentageDecimalDigits => 2;

		ColorEffect IBarChart.MarkedEffect => MarkedColorEffect;

		PlotDataModel IBarChart.PlotDataModel => PlotDataModel;

		LabelInformationType IBarChart.SegmentLabelInformationType => LabelInformationType.Value;

		/// <summary>
		/// The series mapper is null when the color row mapper is not a CategoryMapper.
		/// </summary>
		ICategoricalRowMapper IBarChart.SeriesMapper => ColorAxis.RowMapper as CategoryMapper;

		/// <summary>
		/// Bars keep their category order; only segments are sorted, through SortSegmentsBySize and
		/// ReverseSegmentOrder.
		/// </summary>
		bool IBarChart.SortedBars => false;

		bool IBarChart.ReverseSegmentOrder => ReverseBlockOrder;

		bool IBarChart.SortSegmentsBySize => SortBlocksByValue;

		ColorEffect IBarChart.GetMarkedOutlineEffect(Box box) =>
			GetMarkedOutlineColorEffect(box);

		ColorEffect IBarChart.GetUnmarkedEffect(Box box) =>
			GetUnmarkedColorEffect(box);
		#endregion

		#region IColorRuleVisualization

		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn =>
			false;

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis =>
			true;

		bool IColorRuleVisualization.SupportsSetColorOnText =>
			false;

		bool IColorRuleVisualization.SupportsMultipleColorScales =>
			true;

		/// <summary>
		/// One coloring only, the one on the color axis.
		/// </summary>
		IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			yield return colorAxis.Coloring;
		}
		#endregion

		#region IFittingModelHost
		bool IFittingModelHost.IsTransposed =>
			IsTransposed;

		/// <summary>
		/// No line features and no shape axis are given to fitting models.
		/// </summary>
		IEnumerable<string> IFittingModelHost.LineFeatures =>
			null;

		ShapeAxis IFittingModelHost.ShapeAxis =>
			null;
		#endregion

		#region IScaleAxisHost
		bool IScaleAxisHost.IsTransposed =>
			IsTransposed;

		/// <summary>
		/// Only the Y axis aligns the origin of automatic ranges, and no features are excluded from
		/// it.
		/// </summary>
		bool IScaleAxisHost.GetAlignOriginOfAutomaticRanges(ScaleAxisBase scaleAxisBase, out IndexSet featuresToExclude)
		{
			featuresToExclude = null;
			return YAxis.Equals(scaleAxisBase);
		}
		#endregion

		#region IPlotHierarchyGapProvider
		/// <summary>
		/// The bar layer decides whether bar width applies to the current settings.
		/// </summary>
		internal bool SupportsBarWidthWithCurrentSettings =>
			BarChartLayer.SupportsBarWidthWithCurrentSettings(this);

		/// <summary>
		/// Gaps depend on the total bar settings and WaterfallOver, but only for the X and color
		/// axes; any other target never triggers.
		/// </summary>
		Trigger IPlotHierarchyGapProvider.GetGapsTrigger(DocumentNode target)
		{
			if (target != XAxis && target != ColorAxis)
			{
				return Trigger.NeverTrigger;
			}

			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.TotalBarLevel, PropertyNames.TotalBarColor, PropertyNames.RootLevelTotalBarName, PropertyNames.TotalBarVisibility),
				Trigger.CreatePropertyTrigger(this, PropertyNames.WaterfallOver));
		}

		void IPlotHierarchyGapProvider.SetGaps(DocumentNode target, CategoryMapper rowMapper)
		{
			if (target == XAxis)
			{
				var xRowMapper = rowMapper as CategoricalRowMapper;
				if (xRowMapper == null)
				{
					return;
				}

				// Levels not below the X mapper's level count are skipped; otherwise gaps go at
				// level - 1, so level 0 gives index -1 (a single root total) and level 2 gives
				// index 1.
				var level = GetLevelForGap();
				if (level == -1 || level >= ((CategoryMapper) xRowMapper).LevelCount)
				{
					return;
				}

				xRowMapper.SetGaps(level - 1, RootLevelTotalBarName);
			}
			else if (target == ColorAxis)
			{
				var colorRowMapper = rowMapper as CategoricalRowMapper;
				if (colorRowMapper == null)
				{
					return;
				}

				// Hidden totals (-1) add no color gaps.
				var level = GetLevelForGap();
				if (level == -1)
				{
					return;
				}

				// Only place one gap at the top if the X axis has the same number
				// of levels as the visible levels.
				if (XAxis.RawRowMapper is CategoricalRowMapper
					&& ((CategoryMapper) XAxis.RawRowMapper).LevelCount != level)
				{
					// Skipped when the categorical X axis has a different level count, so the
					// color axis adds no top total.
					return;
				}

				if (rowMapper.LevelCount > 0)
				{
					// A single gap at index -1 adds one root total to the color categories,
					// labeled with RootLevelTotalBarName.
					colorRowMapper.SetGaps(-1, RootLevelTotalBarName);
				}
			}
		}
		#endregion
	}
}
