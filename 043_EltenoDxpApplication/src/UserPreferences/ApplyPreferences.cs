/*
 * Copies user preference values onto a visualization and its parts: fonts, legends, axes, colour
 * axes, tooltips and number formatting. ApplyPlotPreferences(Visualization) is the entry point. It
 * first applies the title, description and legend-size settings to any visualization. It then
 * passes the plot through two type switches, each of which calls at most one private overload for
 * the concrete type. Each overload takes the PreferenceManager from a node's Context and reads a
 * type-specific preferences object, usually together with the shared VisualizationPreferences. It
 * writes the values through SetFont, ApplyColorSchemePreferences and ApplyFormattingPreferences or
 * by direct assignment. Setters that throw ArgumentException are logged through LogException, not
 * rethrown.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;
using ExceptionHelper = Elteno.Dxp.Internal.Utilities.ExceptionHelper;
using Maps = Elteno.Dxp.Application.Visuals.Maps;
using Miniatures = Elteno.Dxp.Application.Visuals.Miniatures;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Static and holds no fields, so nothing is cached between calls. Every overload fetches its
	/// preference objects again from the PreferenceManager of the node it is given. Callers can
	/// therefore apply preferences to any number of visualizations in any order.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal static class ApplyPreferences
	{
		/// <summary>
		/// Public dispatcher and the only public entry point. A plot matching a case in both switch
		/// statements gets both overloads, first-switch one first. A plot matching no case still
		/// gets the title, description and legend settings. Example: a plot of a type listed in
		/// neither switch ends with only ShowDescription, ShowTitle and MaxValuesPerLegendItem
		/// changed.
		/// </summary>
		public static void ApplyPlotPreferences(Visualization plot)
		{
			// An ArgumentException that escapes any step below ends the remaining work for this
			// plot and is only logged. Steps that already ran stay applied. Exceptions of other
			// types pass out to the caller.
			try
			{
				// Runs before the type-specific overloads. A later overload that writes the same
				// property would therefore win.
				ApplyTitleAndDescriptionPreferences(plot);
				// Returns early for map layer visualizations, so the Legend of a layer is never
				// touched here.
				ApplyLegendPreferences(plot);

				// Inside one switch statement only the first matching case runs. Each case hands
				// the typed variable to the overload with that exact parameter type.
				switch (plot)
				{
					case BarChart barChart:
						ApplyPlotPreferences(barChart);
						break;

					case WaterfallChart waterfallChart:
						ApplyPlotPreferences(waterfallChart);
						break;

					case ParallelCoordinatePlot pcp:
						ApplyPlotPreferences(pcp);
						break;

					case ScatterPlot scatterPlot:
						ApplyPlotPreferences(scatterPlot);
						break;

					case ScatterPlot3D scatterPlot3D:
						ApplyPlotPreferences(scatterPlot3D);
						break;

					case Maps.MapChart newMapChart:
						ApplyPlotPreferences(newMapChart);
						break;

#pragma warning disable 612
					// MapChart without the Maps prefix is a separate type from Maps.MapChart. It
					// has its own overload further down, which also sets scatter layer, pie label
					// and colour settings.
					case MapChart oldMapChart:
						ApplyPlotPreferences(oldMapChart);
						break;
#pragma warning restore 612

					case PieChart pieChart:
						ApplyPlotPreferences(pieChart);
						break;

					case TablePlot tablePlot:
						ApplyPlotPreferences(tablePlot);
						break;
				}

				// A separate switch, so it is evaluated even after a case in the first switch has
				// run.
				switch (plot)
				{
					case DetailsOnDemandTablePlot detailsOnDemandTablePlot:
						ApplyPlotPreferences(detailsOnDemandTablePlot);
						break;

					case CrossTablePlot cTablePlot:
						ApplyPlotPreferences(cTablePlot);
						break;

					case LineChart lineChart:
						ApplyPlotPreferences(lineChart);
						break;

					case BoxPlot boxPlot:
						ApplyPlotPreferences(boxPlot);
						break;

					case SummaryTable sumTable:
						ApplyPlotPreferences(sumTable);
						break;

					case Treemap treemap:
						ApplyPlotPreferences(treemap);
						break;

					case HeatMap heatMap:
						ApplyPlotPreferences(heatMap);
						break;

					case CombinationChart combinationChart:
						ApplyPlotPreferences(combinationChart);
						break;

					case Miniatures.GraphicalTable graphicalTable:
						ApplyPlotPreferences(graphicalTable);
						break;

					case Miniatures.SparklineMiniatureVisualization sparkline:
						ApplyPlotPreferences(sparkline);
						break;

					case Miniatures.IconMiniatureVisualization iconPlot:
						ApplyPlotPreferences(iconPlot);
						break;

					case Miniatures.CalculatedValueMiniatureVisualization calculatedValue:
						ApplyPlotPreferences(calculatedValue);
						break;

					case Miniatures.BulletGraphMiniatureVisualization bulletGraphPlot:
						ApplyPlotPreferences(bulletGraphPlot);
						break;

					case Maps.FeatureLayerVisualization featureLayerPlot:
						ApplyPlotPreferences(featureLayerPlot);
						break;

					case Maps.MarkerLayerVisualization markerLayerPlot:
						ApplyPlotPreferences(markerLayerPlot);
						break;

					case KpiChart kpiChart:
						ApplyPlotPreferences(kpiChart);
						break;

					// KpiChart and KpiVisualization are checked in this order. A plot matching
					// both patterns would only reach the KpiChart overload.
					case KpiVisualization kpiVisualization:
						ApplyPlotPreferences(kpiVisualization);
						break;
				}
			}
			catch (ArgumentException e)
			{
				// The exception is swallowed after logging. The caller cannot tell that
				// preferences were only partly applied.
				LogException(e);
			}
		}

		/// <summary>
		/// Logs at Error level with the exception's message and the exception itself, under the
		/// log4net logger for this class. Every catch block in the file calls it.
		/// </summary>
		private static void LogException(ArgumentException e)
		{
			log4net.LogManager.GetLogger(typeof(ApplyPreferences)).Error(e.Message, e);
		}

		/// <summary>
		/// Legend, line and gap settings come from ParallelCoordinatePlotPreferences. Colours,
		/// tooltips, fonts, gridlines and formatting come from VisualizationPreferences.
		/// </summary>
		private static void ApplyPlotPreferences(ParallelCoordinatePlot plot)
		{
			ParallelCoordinatePlotPreferences preferences = plot.Context.GetService<PreferenceManager>().GetPreference<ParallelCoordinatePlotPreferences>();

			plot.Legend.Visible = preferences.LegendVisible;
			// A setter that rejects the stored line width throws ArgumentException. Catching it
			// here lets the lines after it still run instead of leaving the whole plot
			// half-configured.
			try
			{
				plot.LineWidth = preferences.LineWidth;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			plot.BreakOnEmpty = preferences.BreakLinesOnEmptyValues;

			VisualizationPreferences visualizationPreferences = plot.Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();
			// The plot's own ColorAxis receives the fixed colour and any default colour schemes.
			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);

			// Only two TooltipFormat values are mapped. Any other value leaves the details
			// DisplayMode as it already was.
			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			// Trellis headers, legend, left, right and bottom scales, labels and the description
			// each receive their matching font preference. The bottom scale uses the column-scale
			// font property name, not ScaleBase's.
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.RightScale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.LeftScale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.BottomScale, ParallelCoordinatePlotColumnScale.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot, ParallelCoordinatePlot.PropertyNames.LabelFont, visualizationPreferences.OtherLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			// Gridlines are only ever switched off here. When the preference is true, each scale
			// keeps whatever ShowGridlines value it already had.
			if (!visualizationPreferences.GridlinesVisible)
			{
				plot.BottomScale.ShowGridlines = false;
				plot.LeftScale.ShowGridlines = false;
				plot.RightScale.ShowGridlines = false;
			}
			// Only RightScale receives default number and date formatting. LeftScale and
			// BottomScale are not passed to ApplyFormattingPreferences.
			ApplyFormattingPreferences(plot.Context.GetService<PreferenceManager>(), plot.RightScale);
			plot.UseSeparateColorForMarkedItems = preferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Bar layout values come from BarChartPreferences and everything shared from
		/// VisualizationPreferences. The same pattern recurs in the waterfall, line, scatter and
		/// combination chart overloads.
		/// </summary>
		private static void ApplyPlotPreferences(BarChart plot)
		{
			BarChartPreferences barChartPreferences = plot.Context.GetService<PreferenceManager>().GetPreference<BarChartPreferences>();

			plot.Legend.Visible = barChartPreferences.LegendVisible;
			plot.LabelOrientation = barChartPreferences.LabelOrientation;
			plot.Orientation = barChartPreferences.Orientation;
			// BarWidth is the only guarded setter in this overload. An out-of-range width is
			// logged and skipped, and the remaining settings still apply.
			try
			{
				plot.BarWidth = barChartPreferences.BarWidth;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			plot.ReverseSegmentOrder = barChartPreferences.ReverseSegmentOrder;

			VisualizationPreferences visualizationPreferences = plot.Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();
			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);

			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot, BarChart.PropertyNames.LabelFont, visualizationPreferences.OtherLabelFontInfo);
			SetFont(plot.XAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.YAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.XAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.YAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			if (!visualizationPreferences.GridlinesVisible)
			{
				plot.XAxis.Scale.ShowGridlines = false;
				plot.YAxis.Scale.ShowGridlines = false;
			}
			// Unlike gridlines, ManualZoom is written both ways. It is true only when AxesZoom is
			// Manual and false for every other AxesZoom value.
			plot.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			SetFont(plot.FittingModels, FittingModelCollection.PropertyNames.LabelFont, visualizationPreferences.LinesAndCurvesFontInfo);
			// Each axis scale is its own formatting host, so X and Y receive separate formatter
			// objects built from the same preferences.
			ApplyFormattingPreferences(plot.Context.GetService<PreferenceManager>(), plot.XAxis.Scale);
			ApplyFormattingPreferences(plot.Context.GetService<PreferenceManager>(), plot.YAxis.Scale);
			plot.UseSeparateColorForMarkedItems = barChartPreferences.UseSeparateColorForMarkedItems;
		}


		/// <summary>
		/// Same sequence as the bar chart. Before the shared settings it also writes total-bar and
		/// connecting-line settings from WaterfallChartPreferences.
		/// </summary>
		private static void ApplyPlotPreferences(WaterfallChart plot)
		{
			WaterfallChartPreferences waterfallChartPreferences = plot.Context.GetService<PreferenceManager>().GetPreference<WaterfallChartPreferences>();

			plot.Legend.Visible = waterfallChartPreferences.LegendVisible;
			plot.LabelOrientation = waterfallChartPreferences.LabelOrientation;
			plot.Orientation = waterfallChartPreferences.Orientation;
			plot.TotalBarVisibility = waterfallChartPreferences.TotalBarVisibility;
			plot.TotalBarColor = waterfallChartPreferences.TotalBarColor;
			plot.RootLevelTotalBarName = waterfallChartPreferences.RootLevelTotalBarName;
			plot.ShowConnectingLines = waterfallChartPreferences.ShowConnectingLines;
			plot.ConnectingLinesColor = waterfallChartPreferences.ConnectingLinesColor;

			// Only BarWidth is guarded, as in the bar chart. An invalid value is logged and the
			// old width is kept.
			try
			{
				plot.BarWidth = waterfallChartPreferences.BarWidth;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			plot.ReverseBlockOrder = waterfallChartPreferences.ReverseBlockOrder;

			var visualizationPreferences = plot.Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();
			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);

			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot, WaterfallChart.PropertyNames.LabelFont, visualizationPreferences.OtherLabelFontInfo);
			SetFont(plot.XAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.YAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.XAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.YAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			if (!visualizationPreferences.GridlinesVisible)
			{
				plot.XAxis.Scale.ShowGridlines = false;
				plot.YAxis.Scale.ShowGridlines = false;
			}
			plot.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			SetFont(plot.FittingModels, FittingModelCollection.PropertyNames.LabelFont, visualizationPreferences.LinesAndCurvesFontInfo);
			ApplyFormattingPreferences(plot.Context.GetService<PreferenceManager>(), plot.XAxis.Scale);
			ApplyFormattingPreferences(plot.Context.GetService<PreferenceManager>(), plot.YAxis.Scale);
			plot.UseSeparateColorForMarkedItems = waterfallChartPreferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Reads only KpiChartPreferences. No fonts, colour schemes or tooltip modes are applied to
		/// this chart type.
		/// </summary>
		private static void ApplyPlotPreferences(KpiChart plot)
		{
			KpiChartPreferences preferences = plot.Context.GetService<PreferenceManager>().GetPreference<KpiChartPreferences>();
			plot.UseSeparateColorForMarkedItems = preferences.UseSeparateColorForMarkedItems;
			plot.PreferredIntTileWidth = preferences.PreferredTileWidth;
			plot.NewRowPerKpi = preferences.NewRowPerKpi;
			plot.ShowTitlesForKpis = preferences.ShowTitles;
			plot.AdditionalSpacingBetweenKpis = preferences.AdditionalSpacingBetweeenKpis;
		}

		/// <summary>
		/// Sparkline and origin settings are read from the same KpiChartPreferences object that the
		/// KpiChart overload uses. After that, the shared colour scheme is applied to this
		/// visualization's ColorAxis.
		/// </summary>
		private static void ApplyPlotPreferences(KpiVisualization plot)
		{
			PreferenceManager manager = plot.Context.GetService<PreferenceManager>();
			KpiChartPreferences kpiPreferences = manager.GetPreference<KpiChartPreferences>();
			plot.ShowSparkline = kpiPreferences.ShowSparkline;
			plot.ShowSparklineScale = kpiPreferences.ShowSparklineScale;
			plot.IncludeOrigin = kpiPreferences.IncludeOrigin;

			VisualizationPreferences plotPreferences = manager.GetPreference<VisualizationPreferences>();
			ApplyColorSchemePreferences(plot.ColorAxis, plotPreferences);
		}

		/// <summary>
		/// Called for every visualization by the dispatcher. ShowDescription is always written, but
		/// ShowTitle only when the Visual is not null.
		/// </summary>
		private static void ApplyTitleAndDescriptionPreferences(Visualization visualization)
		{
			VisualizationPreferences visualizationPreferences = visualization.Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();
			visualization.ShowDescription = visualizationPreferences.VisualizationDescriptionsVisible;

			if (visualization.Visual != null)
			{
				visualization.Visual.ShowTitle = visualizationPreferences.VisualizationTitlesVisible;
			}
		}

		/// <summary>
		/// The limit on values per legend item comes from VisualizationPreferences. It is the only
		/// legend setting applied to every non-layer visualization.
		/// </summary>
		private static void ApplyLegendPreferences(Visualization visualization)
		{
			// Layer visualizations with no legend should ignore legend settings
			if (visualization is Maps.LayerVisualization)
			{
				return;
			}

			// Runs for every other visualization type, so each of them must expose a Legend.
			VisualizationPreferences visualizationPreferences = visualization.Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();
			visualization.Legend.MaxValuesPerLegendItem = visualizationPreferences.MaxValuesPerLegendItem;
		}

		/// <summary>
		/// Takes the general PropertyName type but requires a FontPropertyName at run time. Passing
		/// any other kind throws the exception built by ExceptionHelper.InvalidOperation. The
		/// dispatcher's catch block only handles ArgumentException, so that exception is not caught
		/// there. The nullable FontInfo is passed on unchanged to SetNullableProperty.
		/// </summary>
		private static void SetFont(
			DocumentNode node,
			PropertyName propertyName,
			FontInfo? value)
		{
			if (!(propertyName is FontPropertyName name))
			{
				throw ExceptionHelper.InvalidOperation("The property name must be a font property name.");
			}
			node.SetNullableProperty(name, value);
		}

		/// <summary>
		/// Pie sector labels are set on the scatter layer's PieMarker attributes, not on the chart
		/// itself.
		/// </summary>
		private static void ApplyPlotPreferences(PieChart plot)
		{
			PieChartPreferences preferences = plot.Context.GetService<PreferenceManager>().GetPreference<PieChartPreferences>();

			plot.Legend.Visible = preferences.LegendVisible;

			var attrs = plot.ScatterLayer.PieMarker.VisualAttributes;
			attrs.LabelValue = preferences.PieSectorValueLabel;
			attrs.LabelCategory = preferences.PieSectorCategoryLabel;
			attrs.LabelPercentage = preferences.PieSectorPercentageLabel;
			// The percentage threshold and the decimal digit count each have their own try block.
			// A rejected threshold therefore does not stop the decimal digits from being applied.
			try
			{
				attrs.LabelPercentageLimit = preferences.PieSectorPercentageThreshold;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			try
			{
				attrs.LabelPercentageDecimalDigits = preferences.PieSectorPercentageDecimals;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}

			VisualizationPreferences visualizationPreferences = plot.Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();

			// Colour preferences go to the PieMarker's ColorAxis. The chart's own ColorAxis is not
			// passed to ApplyColorSchemePreferences here.
			ApplyColorSchemePreferences(plot.ScatterLayer.PieMarker.ColorAxis, visualizationPreferences);

			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);

			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot.ScatterLayer, ScatterLayer.PropertyNames.LabelFont, visualizationPreferences.OtherLabelFontInfo);
			// Manual zoom is set on the scatter layer's axes because the pie chart draws through
			// its ScatterLayer.
			plot.ScatterLayer.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.ScatterLayer.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.UseSeparateColorForMarkedItems = preferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Table settings can come from one of two preference managers, chosen by the node state
		/// check below.
		/// </summary>
		private static void ApplyPlotPreferences(TablePlot plot)
		{
			PreferenceManager manager;

#pragma warning disable 618
			// Apply local default table preferences, if available.
			if (plot.InternalNodeState == InternalNodeState.IsTableDefault && plot.DataManager != null)
			{
				// When the table is flagged as the table default and has a DataManager,
				// preferences come from the DataManager's context rather than the plot's. Both
				// branches end with a manager, so the code below never handles a null manager
				// choice.
				manager = plot.DataManager.Context.GetService<PreferenceManager>();
			}
			else
			{
				// Apply default user table preferences.
				manager = plot.Context.GetService<PreferenceManager>();
			}
#pragma warning restore 618
			// All later reads, including VisualizationPreferences, use the manager chosen above.
			// The fonts therefore follow the same source as the table settings.
			TablePreferences tablePreferences = manager.GetPreference<TablePreferences>();

			// Header height, row height and frozen column count are each guarded separately. One
			// rejected value leaves the other two unaffected.
			try
			{
				plot.HeaderHeight = tablePreferences.HeaderRowHeight;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			try
			{
				plot.RowHeight = tablePreferences.DataRowHeight;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			try
			{
				plot.FrozenCount = tablePreferences.FrozenColumns;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			// The boolean preference picks between only two styles: true gives Solid borders and
			// false gives None.
			plot.CellBorderStyle = tablePreferences.ShowGridlines ? TablePlotBase.BorderStyle.Solid : TablePlotBase.BorderStyle.None;
			SetFont(plot, TablePlotBase.PropertyNames.TableFont, tablePreferences.FontInfo);
			plot.Legend.Visible = tablePreferences.LegendVisible;
			plot.ExportDataEnabled = tablePreferences.ExportTableData;

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			plot.AutoAddNewColumns = tablePreferences.AutoAddNewColumns;
			SetFont(plot, TablePlotBase.PropertyNames.TableHeaderFont, tablePreferences.HeaderFontInfo);
			plot.UseSeparateColorForMarkedItems = tablePreferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Uses the same manager selection as TablePlot, but applies only AutoAddNewColumns.
		/// </summary>
		private static void ApplyPlotPreferences(DetailsOnDemandTablePlot plot)
		{
			PreferenceManager manager;

#pragma warning disable 618
			// Apply local default table preferences, if available.
			if (plot.InternalNodeState == InternalNodeState.IsTableDefault
				&& plot.DataManager != null)
			{
				manager = plot.DataManager.Context.GetService<PreferenceManager>();
			}
			else
			{
				// Apply default user table preferences.
				manager = plot.Context.GetService<PreferenceManager>();
			}
#pragma warning restore 618

			TablePreferences tablePreferences = manager
				.GetPreference<TablePreferences>();

			plot.AutoAddNewColumns = tablePreferences.AutoAddNewColumns;
		}

		/// <summary>
		/// Cross-table layout and fonts come from CrossTablePreferences. Legend, axis title and
		/// description fonts and the colour scheme come from VisualizationPreferences.
		/// </summary>
		private static void ApplyPlotPreferences(CrossTablePlot plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			CrossTablePreferences crossTablePreferences = manager.GetPreference<CrossTablePreferences>();

			plot.ShowGridlines = crossTablePreferences.ShowGridlines;
			plot.ShowColumnGrandTotal = crossTablePreferences.ShowColumnGrandTotals;
			plot.ShowRowGrandTotal = crossTablePreferences.ShowRowGrandTotals;
			SetFont(plot, CrossTablePlot.PropertyNames.TableFont, crossTablePreferences.FontInfo);
			SetFont(plot, CrossTablePlot.PropertyNames.TableHeaderFont, crossTablePreferences.HeaderFontInfo);
			SetFont(plot, CrossTablePlot.PropertyNames.TableTotalsFont, crossTablePreferences.TotalsFontInfo);
			plot.Legend.Visible = crossTablePreferences.LegendVisible;

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.ColumnAxis, Axis.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.RowAxis, Axis.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.MeasureAxis, Axis.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			plot.ColumnSubtotalsLayout = crossTablePreferences.SubtotalsLayout;
			// The colour scheme goes to MeasureAxis, the only colour axis this overload touches.
			ApplyColorSchemePreferences(plot.MeasureAxis, visualizationPreferences);
			plot.ExportDataEnabled = crossTablePreferences.ExportCrossTableData;
			// The plot itself is passed as the formatting host, so default formatting lives on the
			// cross table rather than on an axis scale.
			ApplyFormattingPreferences(manager, plot);
			plot.UseSeparateColorForMarkedItems = crossTablePreferences.UseSeparateColorForMarkedItems;
			// When BlankEmptyCellText is true the text is set to null, whatever EmptyCellText
			// holds. Example: BlankEmptyCellText false and EmptyCellText "-" gives "-"; true gives
			// null.
			plot.EmptyCellText = crossTablePreferences.BlankEmptyCellText ? null : crossTablePreferences.EmptyCellText;
		}

		/// <summary>
		/// Applies table fonts, gridlines, legend and export settings only. It sets no colour
		/// scheme, tooltip mode or number formatting.
		/// </summary>
		private static void ApplyPlotPreferences(SummaryTable plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			SummaryTablePreferences summaryTablePreferences = manager.GetPreference<SummaryTablePreferences>();

			plot.ShowGridlines = summaryTablePreferences.ShowGridlines;
			SetFont(plot, SummaryTable.PropertyNames.TableFont, summaryTablePreferences.FontInfo);
			SetFont(plot, SummaryTable.PropertyNames.TableHeaderFont, summaryTablePreferences.HeaderFontInfo);
			plot.Legend.Visible = summaryTablePreferences.LegendVisible;

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			plot.ExportDataEnabled = summaryTablePreferences.ExportSummaryTableData;
			plot.AutoAddNewColumns = summaryTablePreferences.AutoAddNewColumns;
		}

		/// <summary>
		/// Box plot table, statistics and reference-point settings come from BoxPlotPreferences.
		/// Fonts, gridlines, zoom and formatting come from VisualizationPreferences.
		/// </summary>
		private static void ApplyPlotPreferences(BoxPlot plot)
		{
			PreferenceManager manager = plot.Context.GetService<PreferenceManager>();
			BoxPlotPreferences boxPlotPreferences = manager
				.GetPreference<BoxPlotPreferences>();

			plot.Table.ShowGridlines = boxPlotPreferences.ShowGridlines;
			plot.Legend.Visible = boxPlotPreferences.LegendVisible;
			plot.Show95PercentConfidenceInterval = boxPlotPreferences.Show95ConfidenceInterval;
			plot.Table.FontInfo = boxPlotPreferences.FontInfo;
			plot.MarkerSize = boxPlotPreferences.MarkerSize;
			plot.BoxWidth = boxPlotPreferences.BoxWidth;
			plot.ShowDistribution = boxPlotPreferences.ShowDistribution;
			plot.ComparisonCircles.Visible = boxPlotPreferences.ShowComparisonCircles;
			plot.ComparisonCircles.AlphaLevel = boxPlotPreferences.AlphaLevel;

			// The names stored in preferences are resolved against this list of aggregation
			// methods. A name that does not resolve is treated as absent.
			System.Collections.Generic.IList<Elteno.Dxp.Data.Computations.IPublicMethod> methods = BoxPlot.AvailableAggregationMethods;
			// GetExactMethodName may return null for an unknown name. SortMeasure then falls back
			// to the empty string on the next lines, so it is never left null.
			plot.Table.SortMeasure = BoxPlotPointPreference.GetExactMethodName(methods, boxPlotPreferences.SortMeasure);
			if (plot.Table.SortMeasure == null)
			{
				plot.Table.SortMeasure = string.Empty;
			}
			plot.Table.SortMode = boxPlotPreferences.SortOrder;
			// Measures is cleared and rebuilt, so entries set before this call are dropped. Only
			// resolvable names are added. Example: with three stored names of which one does not
			// resolve, the table ends with two measures.
			plot.Table.Measures.Clear();
			foreach (string name in boxPlotPreferences.Measures)
			{
				var exactName =
					BoxPlotPointPreference.GetExactMethodName(methods, name);
				if (!(exactName is null))
				{
					plot.Table.Measures.Add(exactName);
				}
			}

			// Cleared before the loop further down re-adds the points from preferences, so
			// repeated calls do not pile up duplicates.
			plot.ReferencePoints.InternalClear();

			VisualizationPreferences visualizationPreferences =
				manager.GetPreference<VisualizationPreferences>();

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.FittingModels, FittingModelCollection.PropertyNames.LabelFont, visualizationPreferences.LinesAndCurvesFontInfo);
			SetFont(plot.XAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.YAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.XAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.YAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);

			// Each stored reference point becomes a new BoxPlotReferencePoint only if its method
			// name resolves. Its marker shape is converted through
			// MarkerTypeConvert.ToMarkerShapeType.
			foreach (var pointPreference in boxPlotPreferences.ReferencePoints)
			{
				var exactMethodName = BoxPlotPointPreference.GetExactMethodName(methods, pointPreference.MethodName);
				if (!(exactMethodName is null))
				{
					var marker = new BoxPlotReferencePoint(
						exactMethodName,
						pointPreference.Visible,
						pointPreference.ColorInfo,
						pointPreference.LineStyle,
						MarkerTypeConvert.ToMarkerShapeType(pointPreference.MarkerShape)
					)
					{
						ShowAsLine = pointPreference.ShowAsLine
					};
					plot.ReferencePoints.InternalAdd(marker);
				}
			}

			if (!visualizationPreferences.GridlinesVisible)
			{
				plot.XAxis.Scale.ShowGridlines = false;
				plot.YAxis.Scale.ShowGridlines = false;
			}
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			plot.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;

			// X and Y scales each get their own default formatters from the plot's context
			// manager.
			ApplyFormattingPreferences(plot.Context.GetService<PreferenceManager>(), plot.XAxis.Scale);
			ApplyFormattingPreferences(plot.Context.GetService<PreferenceManager>(), plot.YAxis.Scale);
			plot.UseSeparateColorForMarkedItems = boxPlotPreferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Line width and marker size are guarded separately. If one is rejected, markers, gaps and
		/// the origin setting are still applied.
		/// </summary>
		private static void ApplyPlotPreferences(LineChart plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			LineChartPreferences lineChartPreferences = manager.GetPreference<LineChartPreferences>();

			plot.Legend.Visible = lineChartPreferences.LegendVisible;
			try
			{
				plot.LineWidth = lineChartPreferences.LineWidth;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			try
			{
				plot.MarkerSize = lineChartPreferences.MarkerSize;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			plot.ShowMarkers = lineChartPreferences.ShowMarkers;
			plot.BreakOnEmpty = lineChartPreferences.BreakLinesOnEmptyValues;
			// Only the Y axis gets the include-zero-in-auto-zoom option. The X axis is not changed
			// by it.
			plot.YAxis.IncludeZeroInAutoZoom = lineChartPreferences.IncludeYaxisOrigin;

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();

			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);

			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot, LineChart.PropertyNames.LabelFont, visualizationPreferences.OtherLabelFontInfo);
			SetFont(plot.FittingModels, FittingModelCollection.PropertyNames.LabelFont, visualizationPreferences.LinesAndCurvesFontInfo);
			SetFont(plot.XAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.YAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.XAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.YAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			if (!visualizationPreferences.GridlinesVisible)
			{
				plot.XAxis.Scale.ShowGridlines = false;
				plot.YAxis.Scale.ShowGridlines = false;
			}
			plot.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			ApplyFormattingPreferences(manager, plot.XAxis.Scale);
			ApplyFormattingPreferences(manager, plot.YAxis.Scale);
			plot.UseSeparateColorForMarkedItems = lineChartPreferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Scatter plot settings, including the pie marker labels used when markers are drawn as
		/// pies, come from ScatterPlotPreferences.
		/// </summary>
		private static void ApplyPlotPreferences(ScatterPlot plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			var preferences = manager.GetPreference<ScatterPlotPreferences>();

			plot.Legend.Visible = preferences.LegendVisible;

			// A new MarkerShape is built from the preference value on each call, so the shape axis
			// never shares a shape object with the preferences.
			plot.ScatterLayer.ShapeAxis.DefaultShape = new MarkerShape(preferences.FixedShape);

			var attrs = plot.ScatterLayer.PieMarker.VisualAttributes;
			attrs.LabelValue = preferences.PieSectorValueLabel;
			attrs.LabelCategory = preferences.PieSectorCategoryLabel;
			attrs.LabelPercentage = preferences.PieSectorPercentageLabel;
			try
			{
				attrs.LabelPercentageLimit = preferences.PieSectorPercentageThreshold;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			try
			{
				attrs.LabelPercentageDecimalDigits = preferences.PieSectorPercentageDecimals;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}

			VisualizationPreferences visualizationPreferences = manager
				.GetPreference<VisualizationPreferences>();

			// Three colour axes get the same fixed colour and schemes: the plot's, the scatter
			// layer's and the pie marker's.
			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);
			ApplyColorSchemePreferences(plot.ScatterLayer.ColorAxis, visualizationPreferences);
			ApplyColorSchemePreferences(plot.ScatterLayer.PieMarker.ColorAxis, visualizationPreferences);

			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot.ScatterLayer, ScatterLayer.PropertyNames.LabelFont, visualizationPreferences.OtherLabelFontInfo);
			SetFont(plot.FittingModels, FittingModelCollection.PropertyNames.LabelFont, visualizationPreferences.LinesAndCurvesFontInfo);
			SetFont(plot.XAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.YAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.XAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.YAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			if (!visualizationPreferences.GridlinesVisible)
			{
				plot.XAxis.Scale.ShowGridlines = false;
				plot.YAxis.Scale.ShowGridlines = false;
			}
			plot.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;

			ApplyFormattingPreferences(manager, plot.XAxis.Scale);
			ApplyFormattingPreferences(manager, plot.YAxis.Scale);
			plot.UseSeparateColorForMarkedItems = preferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Handles three axes. X, Y and Z each get title and scale fonts, gridline, zoom and
		/// formatting settings. Details is reached through the Details property instead of
		/// GetDetails().
		/// </summary>
		private static void ApplyPlotPreferences(ScatterPlot3D plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			ScatterPlot3DPreferences scatterPlot3DPreferences = manager.GetPreference<ScatterPlot3DPreferences>();

			plot.Legend.Visible = scatterPlot3DPreferences.LegendVisible;
			plot.ShowNavigationControls = scatterPlot3DPreferences.ShowNavigation;
			// FixedShape is assigned directly, not wrapped in a new MarkerShape as in the 2D
			// scatter overloads.
			plot.ShapeAxis.DefaultShape = scatterPlot3DPreferences.FixedShape;

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();

			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);
			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.Details.DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.Details.DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot, ScatterPlot3D.PropertyNames.LabelFont, visualizationPreferences.OtherLabelFontInfo);
			// Axis titles here use the separate 3D title font preference, not the
			// AxisTitleFontInfo used by the 2D charts.
			SetFont(plot.XAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleScatterPlot3DFontInfo);
			SetFont(plot.YAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleScatterPlot3DFontInfo);
			SetFont(plot.ZAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleScatterPlot3DFontInfo);
			SetFont(plot.XAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.YAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.ZAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			if (!visualizationPreferences.GridlinesVisible)
			{
				plot.XAxis.Scale.ShowGridlines = false;
				plot.YAxis.Scale.ShowGridlines = false;
				plot.ZAxis.Scale.ShowGridlines = false;
			}
			plot.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.ZAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			ApplyFormattingPreferences(manager, plot.XAxis.Scale);
			ApplyFormattingPreferences(manager, plot.YAxis.Scale);
			ApplyFormattingPreferences(manager, plot.ZAxis.Scale);
			plot.UseSeparateColorForMarkedItems = scatterPlot3DPreferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Sets only legend, trellis and description fonts, legend visibility and navigation
		/// controls. Marker, colour and tooltip settings for maps are written by the overloads for
		/// the map layer visualization types.
		/// </summary>
		private static void ApplyPlotPreferences(Maps.MapChart plot)
		{
			PreferenceManager manager = plot.Context.GetService<PreferenceManager>();
			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);

			var preferences = manager.GetPreference<MapChartPreferences>();
			plot.Legend.Visible = preferences.LegendVisible;
			plot.ShowNavigationControls = preferences.ShowNavigation;
		}

		/// <summary>
		/// The other MapChart type keeps its markers on a ScatterLayer. This overload therefore
		/// sets shape, pie labels, colours, fonts and zoom on that layer as well as on the chart.
		/// </summary>
		private static void ApplyPlotPreferences(MapChart plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			MapChartPreferences preferences = manager.GetPreference<MapChartPreferences>();

			plot.Legend.Visible = preferences.LegendVisible;

			plot.ShowNavigationControls = preferences.ShowNavigation;

			plot.ScatterLayer.ShapeAxis.DefaultShape = new MarkerShape(preferences.FixedShape);

			var attrs = plot.ScatterLayer.PieMarker.VisualAttributes;
			attrs.LabelValue = preferences.PieSectorValueLabel;
			attrs.LabelCategory = preferences.PieSectorCategoryLabel;
			attrs.LabelPercentage = preferences.PieSectorPercentageLabel;
			try
			{
				attrs.LabelPercentageLimit = preferences.PieSectorPercentageThreshold;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			try
			{
				attrs.LabelPercentageDecimalDigits = preferences.PieSectorPercentageDecimals;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();

			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);

			ApplyColorSchemePreferences(plot.ScatterLayer.ColorAxis, visualizationPreferences);
			ApplyColorSchemePreferences(plot.ScatterLayer.PieMarker.ColorAxis, visualizationPreferences);

			// Without braces the switch is the body of the if. Both the ColumnNames and
			// PropertyNames writes are skipped when GetDetails() returns null.
			if (plot.GetDetails() != null)
				switch (visualizationPreferences.TooltipFormat)
				{
					case TooltipFormat.ValueNames:
						plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
						break;
					case TooltipFormat.VisualizationProperties:
						plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
						break;
				}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot.ScatterLayer, ScatterLayer.PropertyNames.LabelFont, visualizationPreferences.OtherLabelFontInfo);
			SetFont(plot.ScatterLayer.XAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.ScatterLayer.YAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);

			SetFont(plot.ScatterLayer.XAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.ScatterLayer.YAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);

			plot.ScatterLayer.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.ScatterLayer.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;

			plot.UseSeparateColorForMarkedItems = preferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Marker layer settings are read from MapChartPreferences, the same object the map chart
		/// overloads use.
		/// </summary>
		private static void ApplyPlotPreferences(Maps.MarkerLayerVisualization plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			MapChartPreferences preferences = manager.GetPreference<MapChartPreferences>();

			plot.ShapeAxis.DefaultShape = new MarkerShape(preferences.FixedShape);
			var attrs = plot.PieMarker.VisualAttributes;
			attrs.LabelValue = preferences.PieSectorValueLabel;
			attrs.LabelCategory = preferences.PieSectorCategoryLabel;
			attrs.LabelPercentage = preferences.PieSectorPercentageLabel;
			try
			{
				attrs.LabelPercentageLimit = preferences.PieSectorPercentageThreshold;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			try
			{
				attrs.LabelPercentageDecimalDigits = preferences.PieSectorPercentageDecimals;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);
			ApplyColorSchemePreferences(plot.PieMarker.ColorAxis, visualizationPreferences);

			// The label font comes from the marker-layer specific preference in
			// MapChartPreferences, not from VisualizationPreferences.
			SetFont(plot.ScatterLayer, ScatterLayer.PropertyNames.LabelFont, preferences.MarkerLayersLabelFontInfo);

			// Details is checked for null before the tooltip mode is written, so a layer without
			// details is left alone.
			if (plot.Details != null)
			{
				switch (visualizationPreferences.TooltipFormat)
				{
					case TooltipFormat.ValueNames:
						plot.Details.DisplayMode = DetailsDisplayMode.ColumnNames;
						break;
					case TooltipFormat.VisualizationProperties:
						plot.Details.DisplayMode = DetailsDisplayMode.PropertyNames;
						break;
				}
			}

			plot.UseSeparateColorForMarkedItems = preferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Feature layer colours, simplification threshold and label font are read from
		/// MapChartPreferences.
		/// </summary>
		private static void ApplyPlotPreferences(Maps.FeatureLayerVisualization plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			MapChartPreferences preferences = manager.GetPreference<MapChartPreferences>();

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);
			// Runs after ApplyColorSchemePreferences, which has just set DefaultColor to the
			// shared fixed colour. The feature-layer colour therefore wins. Swapping these two
			// lines would leave the shared colour in place.
			plot.ColorAxis.DefaultColor = preferences.FeatureLayerFixedColor;
			plot.GeometrySimplificationThreshold = preferences.GeometrySimplificationThreshold;

			SetFont(plot, Maps.FeatureLayerVisualization.PropertyNames.LabelFont, preferences.FeatureLayersLabelFontInfo);

			if (plot.Details != null)
			{
				switch (visualizationPreferences.TooltipFormat)
				{
					case TooltipFormat.ValueNames:
						plot.Details.DisplayMode = DetailsDisplayMode.ColumnNames;
						break;
					case TooltipFormat.VisualizationProperties:
						plot.Details.DisplayMode = DetailsDisplayMode.PropertyNames;
						break;
				}
			}

			plot.UseSeparateColorForMarkedItems = preferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Header and label visibility and fonts come from TreemapPreferences. The colour scheme,
		/// tooltip mode and legend, trellis and description fonts come from
		/// VisualizationPreferences.
		/// </summary>
		private static void ApplyPlotPreferences(Treemap plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			TreemapPreferences preferences = manager.GetPreference<TreemapPreferences>();
			plot.Legend.Visible = preferences.LegendVisible;
			plot.ShowHierarchyHeaders = preferences.ShowHierarchyHeaders;
			plot.ShowLabels = preferences.ShowLabels;
			SetFont(plot, Treemap.PropertyNames.HierarchyHeaderFont, preferences.HierarchyHeaderFontInfo);
			SetFont(plot, Treemap.PropertyNames.LabelFont, preferences.LabelFontInfo);

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();

			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);
			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.Details.DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.Details.DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			plot.UseSeparateColorForMarkedItems = preferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// No colour scheme or number formatting is applied. Only legend visibility, tooltip mode,
		/// fonts, gridlines and zoom are set.
		/// </summary>
		private static void ApplyPlotPreferences(HeatMap plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			HeatMapPreferences heatMapPreferences = manager.GetPreference<HeatMapPreferences>();
			plot.Legend.Visible = heatMapPreferences.LegendVisible;

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.Details.DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.Details.DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			if (!visualizationPreferences.GridlinesVisible)
			{
				plot.XAxis.Scale.ShowGridlines = false;
				plot.YAxis.Scale.ShowGridlines = false;
			}
			plot.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			plot.UseSeparateColorForMarkedItems = heatMapPreferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// The combination chart keeps bar settings on Bars and line settings on Lines.
		/// DefaultSeriesType is written to IndexedSeriesType.RootValue.
		/// </summary>
		private static void ApplyPlotPreferences(CombinationChart plot)
		{
			PreferenceManager manager = plot.Context.GetService<PreferenceManager>();
			CombinationChartPreferences combinationChartPreferences = manager.GetPreference<CombinationChartPreferences>();

			plot.Legend.Visible = combinationChartPreferences.LegendVisible;
			plot.IndexedSeriesType.RootValue = combinationChartPreferences.DefaultSeriesType;
			plot.Bars.LabelOrientation = combinationChartPreferences.LabelOrientation;
			// Bar width, line width and marker size each have their own try block, so one rejected
			// value does not block the other two.
			try
			{
				plot.Bars.Width = combinationChartPreferences.BarWidth;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			plot.Bars.ReverseSegmentOrder = combinationChartPreferences.ReverseSegmentOrder;
			try
			{
				plot.Lines.Width = combinationChartPreferences.LineWidth;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			try
			{
				plot.Lines.MarkerSize = combinationChartPreferences.LineMarkerSize;
			}
			catch (ArgumentException e)
			{
				LogException(e);
			}
			plot.Lines.ShowMarkers = combinationChartPreferences.ShowLineMarkers;
			plot.Lines.BreakOnEmpty = combinationChartPreferences.BreakLinesOnEmptyValues;

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			ApplyColorSchemePreferences(plot.ColorAxis, visualizationPreferences);

			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.Trellis, Trellis.PropertyNames.HeaderFont, visualizationPreferences.TrellisLabelFontInfo);
			SetFont(plot, CombinationChart.PropertyNames.LabelFont, visualizationPreferences.OtherLabelFontInfo);
			SetFont(plot.FittingModels, FittingModelCollection.PropertyNames.LabelFont, visualizationPreferences.LinesAndCurvesFontInfo);
			SetFont(plot.XAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.YAxis, ScaleAxisBase.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot.XAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot.YAxis.Scale, ScaleBase.PropertyNames.Font, visualizationPreferences.ScaleLabelFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			if (!visualizationPreferences.GridlinesVisible)
			{
				plot.XAxis.Scale.ShowGridlines = false;
				plot.YAxis.Scale.ShowGridlines = false;
			}
			plot.YAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			plot.XAxis.ManualZoom = visualizationPreferences.AxesZoom == AxesZoom.Manual;
			ApplyFormattingPreferences(manager, plot.XAxis.Scale);
			ApplyFormattingPreferences(manager, plot.YAxis.Scale);
			plot.UseSeparateColorForMarkedItems = combinationChartPreferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Header, row count, row height, border and font settings all come from
		/// GraphicalTablePreferences. Only the legend, row axis title and description fonts use
		/// VisualizationPreferences.
		/// </summary>
		private static void ApplyPlotPreferences(Miniatures.GraphicalTable plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			GraphicalTablePreferences preferences = manager.GetPreference<GraphicalTablePreferences>();
			plot.Legend.Visible = preferences.LegendVisible;
			plot.ShowHeaderRow = preferences.ShowHeaderRow;
			plot.ShowHeaderColumnHeader = preferences.ShowRowHeaderName;
			// ShowTopNRows and TopNRowCount are written independently. The count is stored even
			// when limiting is switched off.
			plot.ShowTopNRows = preferences.ShowOnlyNFirstRows;
			plot.TopNRowCount = preferences.NFirstRows;
			plot.AdditionalValueRowHeight = preferences.ContentRowHeight;
			plot.ShowCellBorders = preferences.ShowCellBorders;
			SetFont(plot, Miniatures.GraphicalTable.PropertyNames.TableFont, preferences.FontInfo);
			SetFont(plot, Miniatures.GraphicalTable.PropertyNames.TableHeaderFont, preferences.HeaderFontInfo);
			SetFont(plot, Miniatures.GraphicalTable.PropertyNames.TableSectionHeaderFont, preferences.SectionHeaderFontInfo);

			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			SetFont(plot.Legend, Legend.PropertyNames.Font, visualizationPreferences.LegendFontInfo);
			SetFont(plot.RowAxis, Axis.PropertyNames.TitleFont, visualizationPreferences.AxisTitleFontInfo);
			SetFont(plot, Visualization.PropertyNames.DescriptionFont, visualizationPreferences.DescriptionFontInfo);
			plot.UseSeparateColorForMarkedItems = preferences.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Sets the tooltip mode, then default formatting on YAxis. Its line colour comes from
		/// GraphicalTablePreferences, not from a sparkline-specific preferences object.
		/// </summary>
		private static void ApplyPlotPreferences(Miniatures.SparklineMiniatureVisualization plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			ApplyFormattingPreferences(manager, plot.YAxis);

			GraphicalTablePreferences preferences = manager.GetPreference<GraphicalTablePreferences>();
			plot.LineColor = preferences.SparklineColor;
		}

		/// <summary>
		/// Formatting goes to the value axis scale. Both bullet colours are read from
		/// GraphicalTablePreferences.
		/// </summary>
		private static void ApplyPlotPreferences(Miniatures.BulletGraphMiniatureVisualization plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			ApplyFormattingPreferences(manager, plot.ValueAxis.Scale);

			GraphicalTablePreferences preferences = manager.GetPreference<GraphicalTablePreferences>();
			plot.ValueColor = preferences.BulletGraphValueColor;
			plot.ComparativeValueColor = preferences.BulletGraphComparativeValueColor;
		}

		/// <summary>
		/// Only the tooltip mode is applied to icon miniatures.
		/// </summary>
		private static void ApplyPlotPreferences(Miniatures.IconMiniatureVisualization plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}
		}

		/// <summary>
		/// Sets the tooltip mode, then passes ValueAxis as the formatting host for default number
		/// and date formatting.
		/// </summary>
		private static void ApplyPlotPreferences(Miniatures.CalculatedValueMiniatureVisualization plot)
		{
			var manager = plot.Context.GetService<PreferenceManager>();
			VisualizationPreferences visualizationPreferences = manager.GetPreference<VisualizationPreferences>();
			switch (visualizationPreferences.TooltipFormat)
			{
				case TooltipFormat.ValueNames:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.ColumnNames;
					break;
				case TooltipFormat.VisualizationProperties:
					plot.GetDetails().DisplayMode = DetailsDisplayMode.PropertyNames;
					break;
			}

			ApplyFormattingPreferences(manager, plot.ValueAxis);
		}

		/// <summary>
		/// Internal, so it can also be called from elsewhere in the assembly. The fixed colour is
		/// first written to the axis and to both current default colourings. When
		/// ColorSchemePreferences say so, those colourings are then replaced by the stored schemes.
		/// A scheme assigned afterwards does not get the fixed colour re-written onto it.
		/// </summary>
		internal static void ApplyColorSchemePreferences(ColorAxis colorAxis, VisualizationPreferences preferences)
		{
			Color color = preferences.FixedColor;
			colorAxis.DefaultColor = color;
			colorAxis.DefaultContinuousColoring.DefaultColor = color;
			colorAxis.DefaultCategoricalColoring.DefaultColor = color;
			// The scheme preferences are read through the colour axis's own Context, not through
			// the visualization passed to the caller.
			var schemes = colorAxis.Context.GetService<PreferenceManager>().GetPreference<ColorSchemePreferences>();
			// When no ColorSchemePreferences object is returned, only the fixed colour steps above
			// take effect.
			if (schemes != null)
			{
				if (schemes.HasDefaultContinuousScheme)
				{
					colorAxis.DefaultContinuousColoring = schemes.DefaultContinuousColorScheme;
				}
				if (schemes.HasDefaultCategoricalScheme)
				{
					colorAxis.DefaultCategoricalColoring = schemes.DefaultCategoricalColorScheme;
				}
			}
		}
		/// <summary>
		/// Returns null for empty preferences, which clears the formatter slot it is assigned to.
		/// Otherwise it asks Visualization.CreatePreferenceAxisFormatter for a formatter of that
		/// data type and casts it to NumberFormatter. Each setting is copied only when the
		/// preference value is not null, so unset values keep the factory formatter's own values.
		/// Example: only DecimalDigits set to 2 gives the factory formatter with DecimalDigits 2
		/// and nothing else changed.
		/// </summary>
		private static NumberFormatter SetNumberFormatter(NumberFormattingPreferences preferences, DataType dataType)
		{
			if (preferences.IsEmpty)
			{
				return null;
			}
			var formatter = (NumberFormatter)Visualization.CreatePreferenceAxisFormatter(dataType);
			if (preferences.CategoryFormat != null)
			{
				formatter.Category = preferences.CategoryFormat.Value;
			}
			if (preferences.CultureInfo != null)
			{
				// Only the culture's Name is stored, so the formatter keeps a culture name string
				// rather than the CultureInfo object.
				formatter.CultureName = preferences.CultureInfo.Name;
			}
			if (preferences.Currency != null)
			{
				formatter.CurrencyCultureName = preferences.Currency.Name;
			}
			if (preferences.DecimalDigits != null)
			{
				formatter.DecimalDigits = (int)preferences.DecimalDigits;
			}
			if (preferences.DecimalDigitsMode != null)
			{
				formatter.DecimalDigitsMode = preferences.DecimalDigitsMode.Value;
			}
			if (preferences.FormatString != null)
			{
				formatter.FormatString = preferences.FormatString;
			}
			if (preferences.GroupSeparatorEnabled != null)
			{
				formatter.GroupSeparatorEnabled = (bool)preferences.GroupSeparatorEnabled;
			}
			if (preferences.NegativePattern != null)
			{
				formatter.NegativePattern = preferences.NegativePattern.Value;
			}
			if (preferences.NumberStyles != null)
			{
				formatter.NumberStyles = preferences.NumberStyles.Value;
			}
			if (preferences.ShortFormattingEnabled != null)
			{
				formatter.ShortFormattingEnabled = (bool)preferences.ShortFormattingEnabled;
			}
			if (preferences.ShortFormattingSymbolScheme != null)
			{
				formatter.ShortFormattingSymbolScheme = preferences.ShortFormattingSymbolScheme;
			}
			return formatter;
		}

		/// <summary>
		/// Fills seven default formatter slots on the host: integer, real, currency, date-time,
		/// long integer, single real and time span. Each slot gets either a formatter built from
		/// its preferences or null when those preferences are empty. Calling it again overwrites
		/// all seven slots, dropping formatters that were assigned before.
		/// </summary>
		private static void ApplyFormattingPreferences(PreferenceManager prefManager, IFormattingHost formattingHost)
		{
			IntegerFormattingPreferences integerPreferences = prefManager.GetPreference<IntegerFormattingPreferences>();
			RealFormattingPreferences realPreferences = prefManager.GetPreference<RealFormattingPreferences>();
			CurrencyFormattingPreferences currencyPreferences = prefManager.GetPreference<CurrencyFormattingPreferences>();
			DateTimeFormattingPreferences dateTimePreferences = prefManager.GetPreference<DateTimeFormattingPreferences>();
			formattingHost.DefaultFormatting.IntegerFormatter = SetNumberFormatter(integerPreferences, DataType.Integer);
			formattingHost.DefaultFormatting.RealFormatter = SetNumberFormatter(realPreferences, DataType.Real);
			formattingHost.DefaultFormatting.CurrencyFormatter = SetNumberFormatter(currencyPreferences, DataType.Currency);
			// The date-time formatter is always created, then discarded when the preferences are
			// empty. Only FormatString is copied from the preferences, unlike the number
			// formatters, which copy many settings.
			var dateTimeFormatter = (DateTimeFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.DateTime);
			if (dateTimePreferences.IsEmpty)
			{
				dateTimeFormatter = null;
			}
			else
			{
				dateTimeFormatter.FormatString = dateTimePreferences.FormatString;
			}
			formattingHost.DefaultFormatting.DateTimeFormatter = dateTimeFormatter;

			LongIntegerFormattingPreferences longIntegerPreferences = prefManager.GetPreference<LongIntegerFormattingPreferences>();
			SingleRealFormattingPreferences singleRealPreferences = prefManager.GetPreference<SingleRealFormattingPreferences>();
			TimeSpanFormattingPreferences timeSpanPreferences = prefManager.GetPreference<TimeSpanFormattingPreferences>();
			formattingHost.DefaultFormatting.LongIntegerFormatter = SetNumberFormatter(longIntegerPreferences, DataType.LongInteger);
			formattingHost.DefaultFormatting.SingleRealFormatter = SetNumberFormatter(singleRealPreferences, DataType.SingleReal);

			var timeSpanFormatter = (TimeSpanFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.TimeSpan);
			if (timeSpanPreferences.IsEmpty)
			{
				timeSpanFormatter = null;
			}
			else
			{
				timeSpanFormatter.FormatString = timeSpanPreferences.FormatString;
			}
			formattingHost.DefaultFormatting.TimeSpanFormatter = timeSpanFormatter;
		}
	}
}
