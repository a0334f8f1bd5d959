/*
 * Builds chart heuristics for the columns an input has chosen, narrows them to those that fit the
 * selection, orders them best-first, and lets one or more of them add recommendations to a shared
 * list. The public overloads chain together: the first allocates the list, the second collects the
 * input's valid columns into a ColumnSelection, and the third gets the sorted heuristics and
 * branches on the drill-down state. GetSortedHeuristics applies its filters in sequence, each
 * working on the previous result, then sorts by descending rank. Cancellation is checked once
 * after sorting and again after each heuristic in the listing loop.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class PlotHeuristics
    {
        /// <summary>
        /// Convenience overload that creates an empty list, fills it through the overload below and
        /// returns it.
        /// </summary>
        internal static List<Recommendation> CreateRecommendations(DataTable dataTable, IRecommendationInput input, DrillDown drillDown, bool allowGeocoding)
        {
            List<Recommendation> recommendations = new List<Recommendation>();
            CreateRecommendations(dataTable, input, drillDown, recommendations, allowGeocoding);
            return recommendations;
        }

        internal static void CreateRecommendations(DataTable dataTable, IRecommendationInput input, DrillDown drillDown, List<Recommendation> recommendations, bool allowGeocoding)
        {
            // Only nodes that report IsValid are kept, so invalid column references from the input
            // never reach ColumnSelection.
            List<DataColumn> usedColumns = input
                .GetColumns()
                .Select((h) => h.Node)
                .Where((n) => n.IsValid)
                .ToList();

            CreateRecommendations(ColumnSelection.Create(dataTable, usedColumns), drillDown, recommendations, allowGeocoding, input);
        }

        internal static void CreateRecommendations(ColumnSelection columnSelection, DrillDown drillDown, List<Recommendation> recommendations, bool allowGeocoding, IRecommendationInput input)
        {
            // The list comes back already filtered and ordered by descending rank, so index 0 is
            // always the highest-ranked heuristic that survived.
            List<BasePlotHeuristics> heuristics = GetSortedHeuristics(SelectedColumns.Create(columnSelection, allowGeocoding));
            ProgressService.CurrentProgress.CheckCancel();
            if (drillDown.IsDrillToBest)
            {
                if (heuristics.Count > 0)
                {
                    // The flag tells DrillToBest whether other heuristics exist. For example, with
                    // three heuristics it is true, and with one it is false.
                    heuristics[0].CreateRecommendations(drillDown.DrillToBest(heuristics.Count > 1), recommendations, input);
                }
            }
            else if (drillDown.IsDrillingFurther)
            {
                // DrillIndex is used directly as a position in this freshly sorted list, so it
                // only selects the intended heuristic if the same selection yields the same
                // filtered order as when the index was produced.
                heuristics[drillDown.DrillIndex].CreateRecommendations(drillDown.Shift(), recommendations, input);
            }
            else if (heuristics.Count == 1)
            {
                // With exactly one heuristic, the code drills through at index 0 instead of
                // listing it as a single choice.
                heuristics[0].CreateRecommendations(drillDown.DrillThrough(0), recommendations, input);
            }
            else
            {
                // Each heuristic's position in the sorted list is its index for IsInRange and
                // Recommend, so out-of-range heuristics are skipped but still count.
                for (int i = 0; i < heuristics.Count; i++)
                {
                    if (drillDown.IsInRange(i))
                    {
                        heuristics[i].CreateRecommendations(drillDown.Recommend(i), recommendations, input);
                        ProgressService.CurrentProgress.CheckCancel();
                    }
                }
            }
        }

        internal static List<BasePlotHeuristics> GetSortedHeuristics(SelectedColumns selectedColumns)
        {
            // Insertion order matters: OrderBy is a stable sort, so heuristics with equal rank
            // keep the order in which they are added here.
            List<BasePlotHeuristics> heuristics = new List<BasePlotHeuristics>();

            // Add all one and two variable charts and build up the rank/recommendation list.
            heuristics.Add(new BarChartHeuristics(selectedColumns));
            // The scatter plot is added twice, with false here and true later, so the two variants
            // are filtered and ranked independently.
            heuristics.Add(new ScatterPlotHeuristics(selectedColumns, false));
            heuristics.Add(new DensityScatterPlotHeuristics(selectedColumns));
            heuristics.Add(new TreemapHeuristics(selectedColumns));
            heuristics.Add(new LineChartHeuristics(selectedColumns));
            heuristics.Add(new CombinationChartHeuristics(selectedColumns));
            heuristics.Add(new MarkerMapChartGeocodeHeuristics(selectedColumns));
            heuristics.Add(new MarkerMapChartLongLatHeuristics(selectedColumns));
            heuristics.Add(new FeatureMapChartHeuristics(selectedColumns));
            heuristics.Add(new PieChartHeuristics(selectedColumns));
            heuristics.Add(new ScatterPlotHeuristics(selectedColumns, true));

            // Add histogram charts.
            heuristics.Add(new LineChartHistogramHeuristics(selectedColumns, false));
            heuristics.Add(new LineChartHistogramHeuristics(selectedColumns, true));
            heuristics.Add(new BarChartHistogramHeuristics(selectedColumns, false));
            heuristics.Add(new BarChartHistogramHeuristics(selectedColumns, true));

            // Add cross table.
            heuristics.Add(new CrossTableHeuristics(selectedColumns));

            // Add Waterfall chart
            heuristics.Add(new WaterfallChartContinuousColorHeuristics(selectedColumns));

            // Add multi-variable charts.
            heuristics.Add(new ParallelCoordinatePlotHeuristics(selectedColumns, false));
            heuristics.Add(new ParallelCoordinatePlotHeuristics(selectedColumns, true));
            heuristics.Add(new TablePlotHeuristics(selectedColumns));

            heuristics.Add(new UniqueCountBarChartHeuristics(selectedColumns));

            // Every later filter works on the output of the previous one, so a heuristic must pass
            // all applicable checks to remain.
            heuristics = heuristics.Where(h => h.CanHandleSelection(selectedColumns)).ToList();

            // A single text column in the selection is enough to restrict the list to heuristics
            // that accept text columns.
            if (selectedColumns.TextColumns.Any())
            {
                heuristics = heuristics.Where(h => h.CanHandleTextColumns()).ToList();
            }

            if (selectedColumns.HasValidLongLatColumns)
            {
                ColumnCategory longitudeCategory = ColumnCategories.GetCategory(selectedColumns.LongitudeColumn);
                ColumnCategory latitudeCategory = ColumnCategories.GetCategory(selectedColumns.LatitudeColumn);
                // The long/lat filter applies only when both the longitude and latitude columns
                // are categorised as Location. If only one is, no filtering happens.
                if (longitudeCategory.Equals(ColumnCategory.Location) && latitudeCategory.Equals(ColumnCategory.Location))
                {
                    heuristics = heuristics.Where(h => h.CanHandleLongLat()).ToList();
                }
            }

            // Binary columns are classified by category. Image blobs require CanHandleImages,
            // location blobs require CanHandleGeometryBlobs, and both filters apply if both kinds
            // are present.
            List<DataColumn> binaryColumns = selectedColumns.CategoricalColumns.Where(column => column.DataType.Equals(DataType.Binary)).ToList();
            if (binaryColumns.Any())
            {
                List<ColumnCategory> categories = binaryColumns.Select(ColumnCategories.GetCategory).ToList();
                if (categories.Any((c) => c.Equals(ColumnCategory.Images)))
                {
                    heuristics = heuristics.Where(h => h.CanHandleImages()).ToList();
                }
                if (categories.Any((c) => c.Equals(ColumnCategory.Location)))
                {
                    heuristics = heuristics.Where(h => h.CanHandleGeometryBlobs()).ToList();
                }
                // Any binary column that is neither Images nor Location empties the list entirely.
                // For example, one image column plus one other binary column leaves no heuristics.
                if (categories.Any((c) => !c.Equals(ColumnCategory.Images) && !c.Equals(ColumnCategory.Location)))
                {
                    heuristics.Clear();
                }
            }

            // Remove ignored recommendations
            heuristics = heuristics.Where(h => h.RecommendationRank != BasePlotHeuristics.Rank.None).ToList();

            // If a large grouping can be created, filter out all heuristics which do not support it
            if (selectedColumns.CanCreateLargeGrouping)
            {
                heuristics = heuristics.Where(h => h.CanHandleLargeGrouping()).ToList();
            }

            // Sorting happens after all filtering, so only the surviving heuristics are compared.
            heuristics = new List<BasePlotHeuristics>(heuristics.OrderBy(h => h, new HeuristicsComparer()));

            return heuristics;
        }

        /// <summary>
        /// Compares by rank with higher values first and treats a null heuristic as Rank.None.
        /// </summary>
        private class HeuristicsComparer : IComparer<BasePlotHeuristics>
        {
            public int Compare(BasePlotHeuristics h1, BasePlotHeuristics h2)
            {
                BasePlotHeuristics.Rank rank1 = h1?.RecommendationRank ?? BasePlotHeuristics.Rank.None;
                BasePlotHeuristics.Rank rank2 = h2?.RecommendationRank ?? BasePlotHeuristics.Rank.None;
                // Subtracting in reverse order gives a descending sort. For example, rank1 = 3 and
                // rank2 = 1 returns -2, which places h1 before h2.
                return (int)rank2 - (int)rank1;
            }
        }
    }
}
