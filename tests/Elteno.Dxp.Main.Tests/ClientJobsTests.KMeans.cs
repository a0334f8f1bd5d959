using Xunit;

namespace Elteno.Dxp.Main.Tests
{
	public partial class ClientJobsTests
	{
		/// <summary>
		/// The line chart split by Category gives each line's points; Line Similarity from its menu
		/// writes each line's Euclidean distance to the marked line A (B: √(40² + 10²)) and its rank;
		/// K-means from its menu, its dialog's OK and nothing more, clusters the lines (the
		/// one-point line C stays out of both) into a column of the table and splits the chart into
		/// a panel for each cluster.
		/// </summary>
		[Fact]
		public void LineSimilarityAndKMeans_ScoreAndClusterTheLinesOfALineChartSplitByCategory()
		{
			Assert.Equal("lines A,A,B,B,C East,West,East,West,East 10,30,50,20,40; similarity 0,41.2310562561766,0,,41.2310562561766 ranks 1,2,1,,2; clusters 2,1,2,,1; panels by <[K-means Clustering]>", run.Result("k-means"));
		}
	}
}
