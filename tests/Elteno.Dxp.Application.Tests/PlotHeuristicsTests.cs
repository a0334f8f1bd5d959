using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The recommendations the visualization suggestions are built from: their drill paths and the
	/// visuals they make, and the ways of spreading the selected columns over the axes.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class PlotHeuristicsTests
	{
		/// <summary>Places with their latitude in Y and their longitude in X, as a map's centre columns are named.</summary>
		private const string Places = "City\tY\tX\r\nStockholm\t59.33\t18.07\r\nOslo\t59.91\t10.75\r\nRome\t41.90\t12.50\r\n";

		[Fact]
		public void EachDistributionKeepsTheBaseCountsAndAddsTheColumnsOnce()
		{
			// One column already on axis 1; two more are spread over axes 0 and 1.
			var distributions = ColumnDistribution.GenerateAllDistributionsWithEvenDistributionsFirst(new[] { 0, 1 }, new[] { 0, 1 }, 2);

			Assert.Equal(new[] { "0,3", "1,2", "2,1" }, distributions.Select(d => string.Join(",", d)).OrderBy(d => d).ToArray());
		}

		[Fact]
		public void Recommend_AfterDrillThrough_GivesEachSiblingItsOwnPath()
		{
			// A builder with a single arrangement is drilled through, and its arrangements are then
			// recommended one by one from the same cursor.
			DrillDown drilledThrough = DrillDown.Create(new[] { 3 }, 0, 10).Shift().DrillThrough(0);

			int[] first = drilledThrough.Recommend(1).CreateDrillDownInfo().DrillDownPath;
			int[] second = drilledThrough.Recommend(2).CreateDrillDownInfo().DrillDownPath;

			Assert.Equal(new[] { 3, 0, 1 }, first);
			Assert.Equal(new[] { 3, 0, 2 }, second);
			Assert.Equal(new[] { 3, 0 }, drilledThrough.DrillToBest(false).CreateDrillDownInfo().DrillDownPath);
		}

		[Fact]
		public void MarkerMapLongLatRecommendation_PutsLongitudeOnXAndLatitudeOnY()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Places)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				var columns = new List<DataColumn> { table.Columns["Y"], table.Columns["X"] };
				var heuristics = new MarkerMapChartLongLatHeuristics(SelectedColumns.Create(ColumnSelection.Create(table, columns), false));
				var recommendations = new List<Recommendation>();
				heuristics.CreateRecommendations(DrillDown.CreateEmpty(0, 10).Recommend(0), recommendations, new RecommendationInput(columns));

				MapChart map = null;
				document.Transactions.ExecuteTransaction(() => map = recommendations.First().CreateVisual(document.Pages.AddNew("Map")).As<MapChart>());

				var markers = (MarkerLayerVisualization)map.Layers.OfType<MapChartDataLayer>().Single().Visualization;
				Assert.Equal("[X]", markers.XAxis.Expression);
				Assert.Equal("[Y]", markers.YAxis.Expression);
			});
		}
	}
}
