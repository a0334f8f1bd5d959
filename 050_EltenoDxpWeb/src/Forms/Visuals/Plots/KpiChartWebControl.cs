/*
 * Hosts a KPI chart's web view inside a visualization control and builds the chart's right-click
 * menu from it. The constructor creates the view control and subscribes to its right-click event.
 * Each right-click resolves the clicked KPI from a GUID in the event bundle and stores it, and
 * later menu generation reads that stored KPI to decide whether per-KPI entries appear. The sort
 * submenu always holds the none/alphabetical/reverse items. Highest/lowest items are added
 * depending on author mode and whether any KPI has a sort expression. Dispose releases the view
 * control before the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// WebForms <see cref="VisualizationWebControl{VisualType}"/> for the <see cref="KpiChart"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class KpiChartWebControl : VisualizationWebControl<KpiChart>
	{
		/// <summary>
		/// Created in the constructor, added as a fill child in AttachChildren and disposed in
		/// Dispose; its view's Id serves as the plot web view id.
		/// </summary>
		private readonly KpiChartWebViewControl plotControl;
		private readonly KpiChart visualisation;
		/// <summary>
		/// Overwritten on every right-click: the KPI under the pointer, or null when the click had
		/// no usable node id or matched no KPI.
		/// </summary>
		private KpiContent lastRightClickedKpi;

		/// <summary>
		/// Initializes a new instance of the <see cref="KpiChartWebControl"/> class.
		/// </summary>
		/// <param name="kpiChart">The KPI chart.</param>
		public KpiChartWebControl(KpiChart kpiChart)
			: base(kpiChart)
		{
			plotControl = new KpiChartWebViewControl(kpiChart);
			plotControl.View.RightClick += HandleRightClick;
			visualisation = kpiChart;
		}
		
		/// <summary>
		/// Null until a right-click resolves to a KPI, and reset to null by any later click that
		/// doesn't.
		/// </summary>
		internal KpiContent LastRightClickedKpi
		{
			get { return lastRightClickedKpi; }
		}

		private bool NumericSortIsPossible
		{
			// Any returns false on an empty KPI collection, so a chart with no KPIs, or with no
			// KPI having a non-empty parsed sort expression, reports false.
			get { return visualisation != null? visualisation.KpiCollection.Any(kpi => kpi.Visualization.SortColumn.PlotExpressionParsed.IsEmpty == false) : false; }
		}
		
		internal override void AttachChildren()
		{
			base.AttachChildren();
			AddPlotControl(plotControl, DockStyle.Fill);			
		}

        /// <summary>
        /// Creates the properties control.
        /// </summary>
        /// <returns>VisualPropertiesWebControl.</returns>
        protected override VisualPropertiesWebControl<KpiChart> CreatePropertiesControl()
		{
			// The full button also receives this control, so it can refer back to the host
			// control.
			return IsProfessional ? (VisualPropertiesWebControl<KpiChart>)new VisualContentSimplePropertiesButton<KpiChart>(visualisation, GetPlotWebViewId()) : new KpiChartPropertiesButton(VisualContent, GetPlotWebViewId(), this);
		}

        /// <summary>
        /// Generates the context menu item.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>IEnumerable&lt;DropDownMenuItem&gt;.</returns>
        protected override IEnumerable<DropDownMenuItem> GenerateContextMenuItems(System.Drawing.Point point)
		{			
			var webAnalysis = this.GetService<IWebAnalysis>();
			var items = new List<DropDownMenuItem>
			{
				new KpiSortModeDropDownMenuItem(visualisation, KpiSortMode.None, WebControlResources.KpiChartDropDownMenuItem_NoSorting),
				new KpiSortModeDropDownMenuItem(visualisation, KpiSortMode.Alphabetical, WebControlResources.KpiChartDropDownMenuItem_Alphabetical),
				new KpiSortModeDropDownMenuItem(visualisation, KpiSortMode.ReverseAlphabetical, WebControlResources.KpiChartDropDownMenuItem_ReversedAlphabetical)
			};
			// Read once so the same answer drives both the Enabled flag and the tooltip choice
			// below.
			var numericSortI = NumericSortIsPossible;
			// In author mode the highest/lowest items are shown even when unusable, disabled with
			// an explanatory tooltip; otherwise they appear only when numeric sort works, e.g. a
			// viewer on a chart without sort expressions sees just three items.
			if (webAnalysis.IsInAuthorMode || numericSortI)
			{
				var menuS = new KpiSortModeDropDownMenuItem(visualisation, KpiSortMode.HighestFirst, WebControlResources.KpiChartDropDownMenuItem_BestFirst) {Enabled = numericSortI, Tooltip = numericSortI? WebControlResources.KpiChartDropDownMenuItem_BestFirst : WebControlResources.KpiChartDropDownMenuItem_BestWorstExplanationTooltip};
				items.Add(menuS);

				var menuW = new KpiSortModeDropDownMenuItem(visualisation, KpiSortMode.LowestFirst, WebControlResources.KpiChartDropDownMenuItem_WorstFirst) {Enabled = numericSortI, Tooltip = numericSortI? WebControlResources.KpiChartDropDownMenuItem_WorstFirst : WebControlResources.KpiChartDropDownMenuItem_BestWorstExplanationTooltip};
				items.Add(menuW);
			}
			// This method is an iterator, so none of it runs until the menu is enumerated, and
			// lastRightClickedKpi is read at that moment.
			yield return new DropDownMenuItem("KpiSortMode", WebControlResources.KpiChartDropDownMenuItem_SortOrder, items);
			
			if (webAnalysis.IsInAuthorMode)
			{
				yield return new KpiAddDropDownMenuItem(visualisation, WebControlResources.KpiChartDropDownMenuItem_AddKpi);
				// Duplicate and remove need a target, so they appear only when the most recent
				// right-click hit a KPI.
				if (lastRightClickedKpi != null)
				{
					yield return new KpiDuplicateDropDownMenuItem(visualisation, WebControlResources.KpiChartDropDownMenuItem_DuplicateKpi);
					yield return new KpiRemoveDropDownMenuItem(visualisation, WebControlResources.KpiChartDropDownMenuItem_RemoveKpi);
				}
			}
			// Base-class items come after all KPI-specific entries.
			foreach (var menuItem in base.GenerateContextMenuItems(point))
			{
				yield return menuItem;
			}
		}


        /// <summary>
        /// returns the plot web GetPlotWebViewId, which is the unique id for focusing etc.
        /// </summary>
        /// <returns>System.Guid.</returns>
        protected override System.Guid GetPlotWebViewId()
		{
			return this.plotControl.View.Id;
		}


        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control" />  and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				plotControl.Dispose();
			}
			base.Dispose(disposing);
		}

        private void HandleRightClick(object sender, KpiChartWebView.KpiChartRightClickEventArgs args)
		{
			System.Guid kpiNodeId;
			KpiContent item = null;
			// With no kpiNodeId in the bundle, item stays null and the previously stored KPI is
			// cleared.
			if (args.Bundle.TryGetGuid("kpiNodeId", out kpiNodeId))
			{
				// FirstOrDefault yields null when no KPI's document node id matches.
				item = visualisation.KpiCollection.FirstOrDefault(mv => mv.Visualization.DocumentNodeId.Equals(kpiNodeId));
			}
			lastRightClickedKpi = item;
		}
	}
}
