/*
 * Menu items that add, duplicate or remove entries in a KPI chart's collection relative to its
 * active KPI, plus one item that sets the chart's sort mode. Each finds the active entry by
 * matching its Visualization to ActiveKpi. Each returns true from OnClicked, so the menu control
 * never raises its own click event for them.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class KpiAddDropDownMenuItem : DropDownMenuItem
    {
        private readonly KpiChart kpiChart;

        public KpiAddDropDownMenuItem(KpiChart kpiChart, string text)
            : base("AddKpiVisualization", text, null)
        {
            this.kpiChart = kpiChart;
        }

        public override bool Enabled
        {
            // Always enabled, even when the collection is empty.
            get { return true; }
        }

        public override bool OnClicked()
        {
            // Without an active KPI the new one is appended; otherwise it goes right after the
            // active one. Example: with three KPIs and the active one at index 1 the insert is at
            // 2; with none active it is at 3.
            int position = kpiChart.KpiCollection.Count;

            KpiContent activeKpiContent = kpiChart.KpiCollection.FirstOrDefault(kpi => kpi.Visualization.Equals(kpiChart.ActiveKpi));
            if (activeKpiContent != null)
            {
                position = kpiChart.KpiCollection.IndexOf(activeKpiContent) + 1;
            }

            //Add KPI
            kpiChart.KpiCollection.InsertNew(position);

            return true;
        }
    }

    [DoNotUseOutsideAssembly]
    internal class KpiDuplicateDropDownMenuItem : DropDownMenuItem
    {
        private readonly KpiChart kpiChart;

        public KpiDuplicateDropDownMenuItem(KpiChart kpiChart, string text)
            : base("DuplicateKpiVisualization", text, null)
        {
            this.kpiChart = kpiChart;
        }

        public override bool Enabled
        {
            // Enabled only while a KPI is active.
            get { return kpiChart.ActiveKpi != null; }
        }

        public override bool OnClicked()
        {
            KpiContent activeKpiContent = kpiChart.KpiCollection.FirstOrDefault(kpi => kpi.Visualization.Equals(kpiChart.ActiveKpi));

            // ActiveKpi may be set without matching any entry; the click is then consumed without
            // changing anything.
            if (activeKpiContent == null)
            {
                return true;
            }

            //Duplicate KPI
            kpiChart.KpiCollection.AddDuplicate(activeKpiContent);

            return true;
        }
    }

    [DoNotUseOutsideAssembly]
    internal class KpiRemoveDropDownMenuItem : DropDownMenuItem
    {
        private readonly KpiChart kpiChart;

        public KpiRemoveDropDownMenuItem(KpiChart kpiChart, string text)
            : base("DuplicateKpiVisualization", text, null)
        {
            this.kpiChart = kpiChart;
        }

        public override bool Enabled
        {
            get { return kpiChart.ActiveKpi != null; }
        }

        public override bool OnClicked()
        {
            KpiContent activeKpiContent = kpiChart.KpiCollection.FirstOrDefault(kpi => kpi.Visualization.Equals(kpiChart.ActiveKpi));

            if (activeKpiContent == null)
            {
                return true;
            }

            int removeIndex = kpiChart.KpiCollection.IndexOf(activeKpiContent);
            if (removeIndex < 0)
            {
                return true;
            }

            kpiChart.KpiCollection.RemoveAt(removeIndex);

            return true;
        }
    }

    [DoNotUseOutsideAssembly]
    internal class KpiSortModeDropDownMenuItem : DropDownMenuItem
    {
        private readonly KpiChart kpiChart;
        private readonly KpiSortMode sortMode;

        public KpiSortModeDropDownMenuItem(KpiChart kpiChart, KpiSortMode sortMode, string text)
            : base(sortMode.ToString(), text, null)
        {
            this.kpiChart = kpiChart;
            this.sortMode = sortMode;
            // Checked is fixed when the item is built and accepts a null chart, so the mark
            // reflects the sort mode at construction. Clicking changes the chart, not this flag.
            Checked = this.kpiChart != null && this.kpiChart.SortMode == this.sortMode;
        }

        public override bool OnClicked()
        {
            kpiChart.SortMode = sortMode;
            return true;
        }
    }
}
