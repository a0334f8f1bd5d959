/*
 * Renders the tiles of a KPI chart away from the application thread and hands the result to a
 * callback. Update marks the inherited Machine busy and starts a task that reads the chart
 * snapshot and computes tiles for each KPI. A continuation then releases the snapshot and, on
 * success, wraps the result in a dispose handle for the callback. It always calls Done, so any
 * invalidation that arrived meanwhile is raised again.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using System.Linq;
using System.Threading.Tasks;
using static Elteno.Dxp.Application.Visuals.KpiVisualization;

namespace Elteno.Dxp.Application.WebView
{
    using System;

    internal sealed class KpiTileGenerator : Machine
    {
        /// <summary>
        /// Receives each successful result; the handle passed in is disposed by the using block
        /// right after this call returns.
        /// </summary>
        private Action<DisposeHandle<KpiTileResult>> handleResult;

        /// <summary>
        /// Passes 500 ms to the base class instead of its default 200 as the delay before a delayed
        /// cancellation takes effect on a running job.
        /// </summary>
        public KpiTileGenerator(ApplicationThread applicationThread, Trigger trigger, Action<bool> onInvalidatedCallback, Action<DisposeHandle<KpiTileResult>> handleResult) : base(applicationThread, trigger, onInvalidatedCallback, 500)
        {
            this.handleResult = handleResult;
        }

        public void Update(Snapshot<KpiChart> snapshot, Visuals.Styles.Box box, long token = 0)
        {
            using (Timing.BeginBlock("KpiTileGenerator.Update"))
            {
                UpdateCore(snapshot, box, token);
            }
        }

        private void UpdateCore(Snapshot<KpiChart> snapshot, Visuals.Styles.Box box, long token)
        {
            // Throws if a job is already running or the machine is disposed, so a new Update must
            // wait for the previous one to reach Done.
            BeginExecute();

            // Created cold so the continuation is attached before anything runs; ExecuteTask reads
            // the snapshot under a progress that polls the job's tokens.
            Task<KpiTileResult.KpiResultData> task = new Task<KpiTileResult.KpiResultData>(() => ExecuteTask(snapshot, chart => ComputeKpiTileResult(box, token, chart)));

            // Runs whatever the task's status, so a faulted or cancelled task still disposes the
            // snapshot and ends the job.
            task.ContinueWith(t => ExecuteTask(() =>
                {
                    using (snapshot)
                    {
                        bool r = t.Status == TaskStatus.RanToCompletion;
                        if (r)
                        {
                            var result = t.Result;
                            using (var resultHandle = DisposeHandle<KpiTileResult>.Create(new KpiTileResult(snapshot, result)))
                            {
                                handleResult(resultHandle);
                            }
                        }
                        // Reached on every path; without it the machine would stay busy and the
                        // next BeginExecute would throw.
                        Done();
                        return r;
                    }
                }))
                .ContinueWith(ApplicationThread.ExecutionHandle<bool>());

            task.Start();
        }
        private static KpiTileResult.KpiResultData ComputeKpiTileResult(Visuals.Styles.Box box, long token, KpiChart kpiChart)
        {
            CorePerformanceCounters.Visualization.IncreaseKpiChartRenderCount();
            // Skip rendering if any kpi needs streaming data
            if (kpiChart.KpiCollection.Any(c => c.Visualization.PlotDataModel.IsAwaitingStreamingData()))
            {
                // A chart still waiting for streamed data gets an empty tile map, no plot issues
                // and the waiting flag set; the token is still passed through.
                return new KpiTileResult.KpiResultData(
                    new System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.Dictionary<Elteno.Dxp.Data.Visuals.HierarchyNodeIndex, KpiTile>>(),
                    token,
                    null,
                    kpiChart.NewRowPerKpi,
                    kpiChart.SortMode,
                    true
                    );
            }
            // One entry per KPI keyed by its document node id; ToDictionary throws if two KPIs
            // share an id.
            System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.Dictionary<Elteno.Dxp.Data.Visuals.HierarchyNodeIndex, KpiTile>> tiles = kpiChart.KpiCollection.ToDictionary<KpiContent, Guid, System.Collections.Generic.Dictionary<Elteno.Dxp.Data.Visuals.HierarchyNodeIndex, KpiTile>>(c => c.Visualization.DocumentNodeId, c => c.Visualization.ComputeTiles(box));
            VisualizationIssueCollection plotIssues = new VisualizationIssueCollection();
            // Counts tiles over all KPIs: three KPIs with 40 tiles each give 120, which is over
            // 100 and adds a notification issue, but the tiles are still returned.
            if (tiles.Values.Sum(d => d.Values.Count) > 100)
            {
                plotIssues.Report(kpiChart.Title, Properties.Resources.KpiChartTooManyTilesIssue, SeverityRank.Notification);
            }

            kpiChart.GeneratePlotIssues(plotIssues);

            return new KpiTileResult.KpiResultData(tiles, token, plotIssues, kpiChart.NewRowPerKpi, kpiChart.SortMode, false);
        }
    }
}
