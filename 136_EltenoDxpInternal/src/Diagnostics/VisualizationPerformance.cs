/*
 * Keeps one counter producer per tracked event in the rendering and canvas layers, and exposes
 * methods that step those counters. GetCounterCreationData lists every counter name and kind for
 * registration. CreateCounters later opens a producer for each name and stores it in the matching
 * field, so the names used in both places must agree. Until CreateCounters runs the fields are
 * null, so each Increase, Decrease and Update method checks its field first and does nothing when
 * it is unset. Most whole-visualization methods also step a shared total and a per-second rate,
 * while the GDI and user-object counters are only assigned, on demand, from GuiResourceMeter.
 */
using System;
using System.Security.Permissions;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Class for handling visualization performance diagnostics.
	/// </summary>
	internal class VisualizationPerformance : PerformanceObject {
		// Table plots.

		private PerformanceCounterValueProducer plotDataModelBuildCount;
		/// <summary>
		/// Stepped by IncreasePlotDataConfigurationBuildCount. Like plotDataModelBuildCount and
		/// valueRenderingCount, it never adds to the visualization total or rate.
		/// </summary>
		private PerformanceCounterValueProducer plotDataConfigurationBuildCount;
		/// <summary>
		/// Stepped only by IncreaseValueRenderingCount, with no effect on other counters.
		/// </summary>
		private PerformanceCounterValueProducer valueRenderingCount;

		// Map charts.

		private PerformanceCounterValueProducer oldMapChartRenderCount;

		// Cross tables

		private PerformanceCounterValueProducer crossTableCellMapCount;

		// Summary tables

		private PerformanceCounterValueProducer summaryTableCellMapCount;

		// UI objects.
		private PerformanceCounterValueProducer userObjectWindowHandleCount;
		/// <summary>
		/// Assigned rather than stepped: UpdateGdiCounters writes the current process reading into
		/// RawValue, so the counter holds the snapshot from the last call until the next one.
		/// </summary>
		private PerformanceCounterValueProducer gdiObjectCount;

		#region Performance counter names

		// Visualizations.

		private const string UserObjectWindowHandleCount = "# user object window handles"; // Note that this counter is not updated automatically.
		/// <summary>
		/// This identifier matches the property GuiResourceMeter.GdiObjectCount. Inside this class
		/// the bare name resolves to this string, so code that wants the meter reading must qualify
		/// it with the class name.
		/// </summary>
		private const string GdiObjectCount = "# GDI objects"; // Note that this counter is not updated automatically.

		/// <summary>
		/// Shared total across kinds. The chart, cell-map and cell-compute methods in the Plot
		/// Window region step it alongside their own counter. The map layer, plot data, value
		/// rendering and graphical table methods do not.
		/// </summary>
		private const string VisualizationRenderCount = "# visualization renderings";
		private PerformanceCounterValueProducer visualizationRenderCount;
		/// <summary>
		/// Registered as RatePerSecond under the literal "# visualization renderings/sec" and
		/// stepped on the same calls as visualizationRenderCount, so both see the same events. Any
		/// per-second reading comes from the counter type, since this class does no timing.
		/// </summary>
		private PerformanceCounterValueProducer visualizationRenderCountPerSecond;

		private const string BarChartRenderCount = "# bar chart renderings";
		private PerformanceCounterValueProducer barChartRenderCount;

		private const string WaterfallChartRenderCount = "# waterfall chart renderings";
		private PerformanceCounterValueProducer waterfallChartRenderCount;

		private const string BoxPlotRenderCount = "# box plot renderings";
		private PerformanceCounterValueProducer boxPlotRenderCount;

		private const string CombinationChartRenderCount = "# combination chart renderings";
		private PerformanceCounterValueProducer combinationChartRenderCount;

		private const string HeatMapRenderCount = "# heat map renderings";
		private PerformanceCounterValueProducer heatMapRenderCount;

		private const string LineChartRenderCount = "# line chart renderings";
		private PerformanceCounterValueProducer lineChartRenderCount;

		/// <summary>
		/// This constant names the counter held in oldMapChartRenderCount. The field declared just
		/// below, mapChartRenderCount, is opened from the literal "# map chart rendering" instead.
		/// </summary>
		private const string OldMapChartRenderCount = "# old map chart renderings";
		private PerformanceCounterValueProducer mapChartRenderCount;

		/// <summary>
		/// Stepping a map layer counter, marker or feature, never changes the visualization total
		/// or rate; only the whole map chart methods do.
		/// </summary>
		private const string MapChartMarkerLayerRenderCount = "# map chart marker layer rendering";
		private PerformanceCounterValueProducer mapChartMarkerLayerRenderCount;

		private const string MapChartFeatureLayerRenderCount = "# map chart feature layer rendering";
		private PerformanceCounterValueProducer mapChartFeatureLayerRenderCount;

		private const string PcpRenderCount = "# PCP renderings";
		private PerformanceCounterValueProducer pcpRenderCount;

		private const string PieChartRenderCount = "# pie chart renderings";
		private PerformanceCounterValueProducer pieChartRenderCount;

		private const string ScatterPlotRenderCount = "# Scatter plot renderings";
		private PerformanceCounterValueProducer scatterPlotRenderCount;

		private const string ScatterPlot3DRenderCount = "# 3D scatter plot renderings";
		private PerformanceCounterValueProducer scatterPlot3DRenderCount;

		private const string TreeMapRenderCount = "# Tree map renderings";
		private PerformanceCounterValueProducer treeMapRenderCount;

		private const string KpiChartRenderCount = "# kpi chart renderings";
		private PerformanceCounterValueProducer kpiChartRenderCount;

		/// <summary>
		/// No field is declared beside this constant; its producer is crossTableCellMapCount,
		/// declared near the top of the class.
		/// </summary>
		private const string CrossTableCellMapCreation = "# cross table cell map creations";

		private const string GraphicalTableRenderCount = "# graphical table column renderings";
		private PerformanceCounterValueProducer graphicalTableRenderCount;

		private const string TablePlotCellMapCreation = "# table plot cell map creations";
		private PerformanceCounterValueProducer tablePlotCellMapCount;

		/// <summary>
		/// The producer for this name is summaryTableCellMapCount, declared near the top of the
		/// class.
		/// </summary>
		private const string SummaryTablePlotCellMapCreation = "# summary table plot cell map creations";

		/// <summary>
		/// The four compute-cells counters (bullet graph, sparkline, icon, calculated value) are
		/// each stepped by a Render method that also adds one to the visualization total and rate.
		/// </summary>
		private const string BulletGraphComputeCellsCount = "# bullet graph compute cells called";
		private PerformanceCounterValueProducer bulletGraphCount;

		private const string SparklineComputeCellsCount = "# sparkline compute cells called";
		private PerformanceCounterValueProducer sparklineCount;

		private const string IconVisualizationComputeCellsCount = "# icon visualization compute cells called";
		private PerformanceCounterValueProducer iconVisualizationCount;

		private const string CalculatedValueComputeCellsCount = "# calculated value compute cells called";
		private PerformanceCounterValueProducer calculatedValueCount;

		private const string PlotDataModelBuildCount = "# plot data model builds";
		private const string PlotDataConfigurationBuildCount = "# plot data configuration builds";
		private const string ValueRenderingCount = "# value renderings";

		// Canvas curves.
		private const string WebServerResponseQueueLength = "WebServer response queue length";
		/// <summary>
		/// The three description strings are passed as help text through the three-argument
		/// EltenoCounterCreationData overload. Every other counter here is registered without a
		/// description.
		/// </summary>
		private const string WebServerResponseQueueLengthDesc = "The number responses to Http requests that are waiting to execute on a response thread.";
		private const string WebServerExecutingResponsesCount = "# WebServer executing responses";
		private const string WebServerExecutingResponsesCountDesc = "The number responses to Http requests that are currently executing on a response thread.";
		private const string PlotCanvasMachineBusyCount = "# WebView Machines busy";
		private const string PlotCanvasMachineBusyCountDesc = "The number Machines used by WebViews (typically CanvasWebViews) that are currently busy.";
		/// <summary>
		/// Unlike the three counters above it, this one has no description string.
		/// </summary>
		private const string PlotCanvasRenderingsBusyCount = "# PlotCanvas renderings busy";

		// Canvas web view
		private const string CanvasWebViewPushRenderResult = "# WebSocket messages sent by the canvas web view push render result";
		/// <summary>
		/// Rate counterpart of the literal "# canvas web view renderings that were aborted", which
		/// has no constant. IncCanvasWebViewAbortedRenderings steps both.
		/// </summary>
		private const string CanvasWebViewAbortedRenderingsPerSecond = "# canvas web view renderings that were aborted/sec";

		/// <summary>
		/// This counter, webServerExecutingResponsesCount, plotCanvasMachineBusyCount and
		/// plotCanvasRenderingsBusyCount each have an Increase and a Decrease method, so they hold
		/// a current level. The push-result and aborted counters only go up.
		/// </summary>
		private PerformanceCounterValueProducer webServerResponseQueueLength;
		private PerformanceCounterValueProducer webServerExecutingResponsesCount;
		private PerformanceCounterValueProducer plotCanvasMachineBusyCount;
		private PerformanceCounterValueProducer canvasWebViewPushRenderResultCount;
		private PerformanceCounterValueProducer plotCanvasRenderingsBusyCount;
		private PerformanceCounterValueProducer canvasWebViewAbortedRenderingsCount;
		private PerformanceCounterValueProducer canvasWebViewAbortedRenderingsCountPerSecond;


		private const EltenoPerformanceCounterType Count = EltenoPerformanceCounterType.Count;
		private const EltenoPerformanceCounterType Rate = EltenoPerformanceCounterType.RatePerSecond;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="categoryName">The category name.</param>
		[DoNotUseOutsideAssembly]
		internal VisualizationPerformance(string categoryName)
			: base(categoryName, GetCounterCreationData(AvailabilityLevel.All)) {
		}

		/// <summary>
		/// Get the counter creation data.
		/// </summary>
		/// <param name="availability"> The availability level.</param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability) {
			// Starts empty; when availability is below Minimal nothing is added and this empty
			// collection is returned.
			CounterCreationDataCollectionWrapper result = new CounterCreationDataCollectionWrapper();
			// Every counter sits behind this single check, so any level at or above Minimal
			// registers the full list and there is no partial set.
			if (availability >= AvailabilityLevel.Minimal) {
				// User-object and GDI counts are registered as Count, but they are only ever
				// assigned through RawValue in UpdateGdiCounters, never incremented.
				result.Add(new EltenoCounterCreationData(UserObjectWindowHandleCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(GdiObjectCount, EltenoPerformanceCounterType.Count));

				// Visualizations.
				result.Add(new EltenoCounterCreationData(VisualizationRenderCount, EltenoPerformanceCounterType.Count));
				// This name has no constant. CreateCounters opens it with the same literal, so the
				// two strings must stay identical or the producer will name a counter that was not
				// registered here.
				result.Add(new EltenoCounterCreationData("# visualization renderings/sec", EltenoPerformanceCounterType.RatePerSecond));
				result.Add(new EltenoCounterCreationData(BarChartRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(WaterfallChartRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(BoxPlotRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(CombinationChartRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(HeatMapRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(LineChartRenderCount, EltenoPerformanceCounterType.Count));
				// Both the old map chart counter and the "# map chart rendering" counter are
				// registered. They are fed by separate methods, and each of those methods also
				// adds to the total.
				result.Add(new EltenoCounterCreationData(OldMapChartRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData("# map chart rendering", EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(MapChartMarkerLayerRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(MapChartFeatureLayerRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(PcpRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(PieChartRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(ScatterPlotRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(ScatterPlot3DRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(TreeMapRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(KpiChartRenderCount, EltenoPerformanceCounterType.Count));

				// The order here differs from CreateCounters; the two lists are tied together only
				// by the name strings, not by position.
				result.Add(new EltenoCounterCreationData(PlotDataModelBuildCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(CrossTableCellMapCreation, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(GraphicalTableRenderCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(TablePlotCellMapCreation, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(SummaryTablePlotCellMapCreation, EltenoPerformanceCounterType.Count));

				result.Add(new EltenoCounterCreationData(BulletGraphComputeCellsCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(CalculatedValueComputeCellsCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(SparklineComputeCellsCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(IconVisualizationComputeCellsCount, EltenoPerformanceCounterType.Count));

				result.Add(new EltenoCounterCreationData(PlotDataConfigurationBuildCount, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(ValueRenderingCount, EltenoPerformanceCounterType.Count));

				// Canvas curves.
				result.Add(new EltenoCounterCreationData(WebServerResponseQueueLength, WebServerResponseQueueLengthDesc, EltenoPerformanceCounterType.Count));
				// The three-argument overload carries the description constant as well as the name
				// and type.
				result.Add(new EltenoCounterCreationData(WebServerExecutingResponsesCount, WebServerExecutingResponsesCountDesc, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(PlotCanvasMachineBusyCount, PlotCanvasMachineBusyCountDesc, EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(PlotCanvasRenderingsBusyCount, EltenoPerformanceCounterType.Count));

				// Canvas web view
				result.Add(new EltenoCounterCreationData(CanvasWebViewPushRenderResult, EltenoPerformanceCounterType.Count));
				// Literal name with no constant; CreateCounters repeats the same string when
				// opening canvasWebViewAbortedRenderingsCount.
				result.Add(new EltenoCounterCreationData("# canvas web view renderings that were aborted", EltenoPerformanceCounterType.Count));
				result.Add(new EltenoCounterCreationData(CanvasWebViewAbortedRenderingsPerSecond, EltenoPerformanceCounterType.RatePerSecond));
			}
			// The caller owns the returned collection. The constructor passes the result for
			// AvailabilityLevel.All straight to the base class.
			return result;
		}

		/// <summary>
		/// Create the counters.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void CreateCounters() {
			// The category should exist is the user has administrator security permissions, or if a previous user
			// with administrator security permissions have created them.
			this.userObjectWindowHandleCount = CreatePerformanceCounter(UserObjectWindowHandleCount);
			// This must remain the first counter opened. It is created without the existence flag,
			// and its answer is copied into CategoryExists, which every later call here receives.
			this.CategoryExists = this.userObjectWindowHandleCount.CategoryExists;

			// Each remaining producer is opened with the flag found by the first probe, rather
			// than each one being left to work it out again.
			this.gdiObjectCount = CreatePerformanceCounter(GdiObjectCount, CategoryExists);

			// Visualizations.
			this.visualizationRenderCount = CreatePerformanceCounter(VisualizationRenderCount, CategoryExists);
			// Same literal as registered in GetCounterCreationData; the per-second producer is
			// stepped together with visualizationRenderCount.
			this.visualizationRenderCountPerSecond = CreatePerformanceCounter("# visualization renderings/sec", CategoryExists);

			this.barChartRenderCount = CreatePerformanceCounter(BarChartRenderCount, CategoryExists);
			this.waterfallChartRenderCount = CreatePerformanceCounter(WaterfallChartRenderCount, CategoryExists);
			this.boxPlotRenderCount = CreatePerformanceCounter(BoxPlotRenderCount, CategoryExists);
			this.combinationChartRenderCount = CreatePerformanceCounter(CombinationChartRenderCount, CategoryExists);
			this.heatMapRenderCount = CreatePerformanceCounter(HeatMapRenderCount, CategoryExists);
			this.lineChartRenderCount = CreatePerformanceCounter(LineChartRenderCount, CategoryExists);
			this.pcpRenderCount = CreatePerformanceCounter(PcpRenderCount, CategoryExists);
			this.pieChartRenderCount = CreatePerformanceCounter(PieChartRenderCount, CategoryExists);
			this.scatterPlotRenderCount = CreatePerformanceCounter(ScatterPlotRenderCount, CategoryExists);
			this.scatterPlot3DRenderCount = CreatePerformanceCounter(ScatterPlot3DRenderCount, CategoryExists);
			this.treeMapRenderCount = CreatePerformanceCounter(TreeMapRenderCount, CategoryExists);
			this.kpiChartRenderCount = CreatePerformanceCounter(KpiChartRenderCount, CategoryExists);
			this.crossTableCellMapCount = CreatePerformanceCounter(CrossTableCellMapCreation, CategoryExists);
			this.tablePlotCellMapCount = CreatePerformanceCounter(TablePlotCellMapCreation, CategoryExists);
			this.summaryTableCellMapCount = CreatePerformanceCounter(SummaryTablePlotCellMapCreation, CategoryExists);
			this.sparklineCount = CreatePerformanceCounter(SparklineComputeCellsCount, CategoryExists);
			this.bulletGraphCount = CreatePerformanceCounter(BulletGraphComputeCellsCount, CategoryExists);
			this.calculatedValueCount = CreatePerformanceCounter(CalculatedValueComputeCellsCount, CategoryExists);
			this.iconVisualizationCount = CreatePerformanceCounter(IconVisualizationComputeCellsCount, CategoryExists);
			this.graphicalTableRenderCount = CreatePerformanceCounter(GraphicalTableRenderCount, CategoryExists);
			// oldMapChartRenderCount is opened from the OldMapChartRenderCount constant, while
			// mapChartRenderCount on the next line uses the literal "# map chart rendering".
			this.oldMapChartRenderCount = CreatePerformanceCounter(OldMapChartRenderCount, CategoryExists);
			this.mapChartRenderCount = CreatePerformanceCounter("# map chart rendering", CategoryExists);
			this.mapChartMarkerLayerRenderCount = CreatePerformanceCounter(MapChartMarkerLayerRenderCount, CategoryExists);
			this.mapChartFeatureLayerRenderCount = CreatePerformanceCounter(MapChartFeatureLayerRenderCount, CategoryExists);

			// Table plots.
			this.plotDataModelBuildCount = CreatePerformanceCounter(PlotDataModelBuildCount, CategoryExists);

			// The configuration and value rendering producers are opened here alongside
			// plotDataModelBuildCount, and none of the three feeds the visualization total.
			this.plotDataConfigurationBuildCount = CreatePerformanceCounter(PlotDataConfigurationBuildCount, CategoryExists);
			this.valueRenderingCount = CreatePerformanceCounter(ValueRenderingCount, CategoryExists);

			// Canvas curves.
			this.webServerResponseQueueLength = CreatePerformanceCounter(WebServerResponseQueueLength, CategoryExists);
			// Level-style canvas counters. Their values only stay meaningful if callers match each
			// Increase with a Decrease.
			this.webServerExecutingResponsesCount = CreatePerformanceCounter(WebServerExecutingResponsesCount, CategoryExists);
			this.plotCanvasMachineBusyCount = CreatePerformanceCounter(PlotCanvasMachineBusyCount, CategoryExists);
			this.canvasWebViewPushRenderResultCount = CreatePerformanceCounter(CanvasWebViewPushRenderResult, CategoryExists);
			this.plotCanvasRenderingsBusyCount = CreatePerformanceCounter(PlotCanvasRenderingsBusyCount, CategoryExists);

			// Canvas web view.
			this.canvasWebViewAbortedRenderingsCount = CreatePerformanceCounter("# canvas web view renderings that were aborted", CategoryExists);
			// Rate partner of the aborted total, registered as RatePerSecond.
			this.canvasWebViewAbortedRenderingsCountPerSecond = CreatePerformanceCounter(CanvasWebViewAbortedRenderingsPerSecond, CategoryExists);
		}

		#region Plot Window

		// Table plots.

		public void IncreaseValueRenderingCount() {
			// The null check covers calls made before CreateCounters has assigned the field. Such
			// an increment is dropped, not queued, so early events are lost.
			if (this.valueRenderingCount != null) {
				this.valueRenderingCount.Increment();
			}
		}
		public void IncreasePlotDataConfigurationBuildCount() {
			// Same guard as above; only this one counter changes.
			if (this.plotDataConfigurationBuildCount != null) {
				this.plotDataConfigurationBuildCount.Increment();
			}
		}
		public void IncreasePlotDataModelBuildCount() {
			// Same guard as above; only this one counter changes.
			if (this.plotDataModelBuildCount != null) {
				this.plotDataModelBuildCount.Increment();
			}
		}

		// Map charts.

		public void IncreaseOldMapChartRenderCount() {
			// Old map chart renderings count toward the visualization total and rate, just as the
			// newer map chart does.
			if (this.oldMapChartRenderCount != null) {
				this.oldMapChartRenderCount.Increment();
			}
			// One call raises three counters. For example, after two calls this counter, the total
			// and the rate source have each grown by 2.
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseMapChartRenderCount() {
			// Steps the "# map chart rendering" counter, then the shared total and rate.
			if (this.mapChartRenderCount != null) {
				this.mapChartRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseMapChartMarkerLayerRenderCount() {
			// Only the marker layer counter changes; the total and rate are left alone.
			if (this.mapChartMarkerLayerRenderCount != null) {
				this.mapChartMarkerLayerRenderCount.Increment();
			}
		}

		public void IncreaseMapChartFeatureLayerRenderCount() {
			// Only the feature layer counter changes; the total and rate are left alone.
			if (this.mapChartFeatureLayerRenderCount != null) {
				this.mapChartFeatureLayerRenderCount.Increment();
			}
		}

		// Visualizations.

		public void IncreaseBarChartRenderCount() {
			// Same pattern as the map chart: for example, three calls raise the bar chart count,
			// the total and the rate source by 3 each.
			if (this.barChartRenderCount != null) {
				this.barChartRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseWaterfallChartRenderCount() {
			// Waterfall renderings follow the same three-counter pattern.
			if (this.waterfallChartRenderCount != null) {
				this.waterfallChartRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseBoxPlotRenderCount() {
			// Box plot renderings follow the same three-counter pattern.
			if (this.boxPlotRenderCount != null) {
				this.boxPlotRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		/// <summary>
		/// This is the only place the user-object and GDI counters change. The values are read from
		/// GetGuiResources for the current process, with flag 1 for user objects and 0 for GDI
		/// objects.
		/// </summary>
		public void UpdateGdiCounters() {
			if (this.userObjectWindowHandleCount != null) {
				// Overwrites the previous value instead of adding to it, so calling this twice in
				// a row with no GUI change leaves the same reading.
				this.userObjectWindowHandleCount.RawValue = GuiResourceMeter.UserObjectCount;
			}
			if (this.gdiObjectCount != null) {
				// Qualified with GuiResourceMeter because the bare name GdiObjectCount here means
				// the string constant.
				this.gdiObjectCount.RawValue = GuiResourceMeter.GdiObjectCount;
			}
		}

		public void IncreaseCombinationChartRenderCount() {
			// Combination chart renderings follow the same three-counter pattern.
			if (this.combinationChartRenderCount != null) {
				this.combinationChartRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseHeatMapRenderCount() {
			// Heat map renderings follow the same three-counter pattern.
			if (this.heatMapRenderCount != null) {
				this.heatMapRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseLineChartRenderCount() {
			// Line chart renderings follow the same three-counter pattern.
			if (this.lineChartRenderCount != null) {
				this.lineChartRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreasePcpRenderCount() {
			// The PCP counter is opened from the PcpRenderCount constant; the total and rate
			// follow.
			if (this.pcpRenderCount != null) {
				this.pcpRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreasePieChartRenderCount() {
			// Pie chart renderings follow the same three-counter pattern.
			if (this.pieChartRenderCount != null) {
				this.pieChartRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseScatterPlotRenderCount() {
			// 2D scatter plots have their own counter, separate from the 3D one below; both add to
			// the total.
			if (this.scatterPlotRenderCount != null) {
				this.scatterPlotRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseScatterPlot3DRenderCount() {
			// 3D scatter plot renderings follow the same three-counter pattern.
			if (this.scatterPlot3DRenderCount != null) {
				this.scatterPlot3DRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseTreeMapRenderCount() {
			// Tree map renderings follow the same three-counter pattern.
			if (this.treeMapRenderCount != null) {
				this.treeMapRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseKpiChartRenderCount() {
			// KPI chart renderings follow the same three-counter pattern.
			if (this.kpiChartRenderCount != null) {
				this.kpiChartRenderCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseSummaryTableCellMapCount() {
			// A summary table cell map creation is also counted as one visualization rendering in
			// the total and rate.
			if (this.summaryTableCellMapCount != null) {
				this.summaryTableCellMapCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseTablePlotCellMapCount() {
			// A table plot cell map creation is also counted as one visualization rendering in the
			// total and rate.
			if (this.tablePlotCellMapCount != null) {
				this.tablePlotCellMapCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseCrossTableCellMapCountCount() {
			// A cross table cell map creation is also counted as one visualization rendering in
			// the total and rate.
			if (this.crossTableCellMapCount != null) {
				this.crossTableCellMapCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseBulletGraphRenderCount() {
			// The bullet graph counter is registered under a "compute cells called" name, but each
			// call here also adds one to the visualization total and rate.
			if (this.bulletGraphCount != null) {
				this.bulletGraphCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseSparklineRenderCount() {
			// Sparkline cell computations add to the total and rate in the same way as bullet
			// graphs.
			if (this.sparklineCount != null) {
				this.sparklineCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseCalculatedValueRenderCount() {
			// Calculated value cell computations add to the total and rate in the same way as
			// bullet graphs.
			if (this.calculatedValueCount != null) {
				this.calculatedValueCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		public void IncreaseIconVisualizationRenderCount() {
			// Icon visualization cell computations add to the total and rate in the same way as
			// bullet graphs.
			if (this.iconVisualizationCount != null) {
				this.iconVisualizationCount.Increment();
			}
			if (this.visualizationRenderCount != null) {
				this.visualizationRenderCount.Increment();
			}
			if (this.visualizationRenderCountPerSecond != null) {
				this.visualizationRenderCountPerSecond.Increment();
			}
		}

		#endregion

		#region Canvas curves.

		/// <summary>
		/// Pair each call with DecreaseWebServerResponseQueueLength. For example, three increases
		/// and one decrease leave the counter at 2, read as responses still waiting.
		/// </summary>
		public void IncreaseWebServerResponseQueueLength() {
			if (this.webServerResponseQueueLength != null) {
				this.webServerResponseQueueLength.Increment();
			}
		}

		public void DecreaseWebServerResponseQueueLength() {
			// A decrease whose matching increase was dropped, because the field was still null at
			// that time, pushes the level below the true count. Both calls should therefore happen
			// after CreateCounters.
			if (this.webServerResponseQueueLength != null) {
				this.webServerResponseQueueLength.Decrement();
			}
		}

		public void IncreaseWebServerExecutingResponsesCount() {
			// Counts responses currently running. It is raised here and lowered by
			// DecreaseWebServerExecutingResponsesCount.
			if (this.webServerExecutingResponsesCount != null) {
				this.webServerExecutingResponsesCount.Increment();
			}
		}

		public void DecreaseWebServerExecutingResponsesCount() {
			// Must mirror an earlier increase, or the executing level drifts downward.
			if (this.webServerExecutingResponsesCount != null) {
				this.webServerExecutingResponsesCount.Decrement();
			}
		}

		public void IncreasePlotCanvasMachineBusyCount() {
			// Raised while a machine is busy; the matching decrease below lowers it again.
			if (this.plotCanvasMachineBusyCount != null) {
				this.plotCanvasMachineBusyCount.Increment();
			}
		}

		public void DecreasePlotCanvasMachineBusyCount() {
			// Must mirror an earlier increase, or the busy-machine level drifts downward.
			if (this.plotCanvasMachineBusyCount != null) {
				this.plotCanvasMachineBusyCount.Decrement();
			}
		}

		public void IncreasePlotRenderingsBusyCount() {
			// Tracks PlotCanvas renderings in progress, using the plotCanvasRenderingsBusyCount
			// producer.
			if (this.plotCanvasRenderingsBusyCount != null) {
				this.plotCanvasRenderingsBusyCount.Increment();
			}
		}

		public void DecreasePlotRenderingsBusyCount() {
			// Must mirror an earlier increase, or the busy-rendering level drifts downward.
			if (this.plotCanvasRenderingsBusyCount != null) {
				this.plotCanvasRenderingsBusyCount.Decrement();
			}
		}

		#endregion

		#region Canvas web view
		public void CanvasWebViewPushRenderResultSent() {
			// Only goes up; this counter has no matching decrease.
			if (this.canvasWebViewPushRenderResultCount != null) {
				this.canvasWebViewPushRenderResultCount.Increment();
			}
		}

		public void IncCanvasWebViewAbortedRenderings() {
			// Raises the aborted total and its rate source on the same call, so both reflect the
			// same events.
			if (this.canvasWebViewAbortedRenderingsCount != null) {
				this.canvasWebViewAbortedRenderingsCount.Increment();
			}
			if (this.canvasWebViewAbortedRenderingsCountPerSecond != null) {
				this.canvasWebViewAbortedRenderingsCountPerSecond.Increment();
			}
		}
		#endregion

		internal void IncreaseGraphicalTableRenderCount() {
			// Graphical table column renderings are counted on their own. Unlike the table and
			// cell-map methods above, this does not add to the visualization total or rate.
			if (this.graphicalTableRenderCount != null) {
				this.graphicalTableRenderCount.Increment();
			}
		}
	}
}
