using Xunit;

namespace Elteno.Dxp.Main.Tests
{
	public partial class ClientJobsTests
	{
		/// <summary>
		/// The line chart split by Category gives each line's points; K-means from its menu, its
		/// dialog's OK and nothing more, clusters the lines (the one-point line C stays out) into a
		/// column of the table and splits the chart into a panel for each cluster.
		/// </summary>
		[Fact]
		public void KMeans_ClustersTheLinesOfALineChartSplitByCategory()
		{
			Assert.Equal("lines A,A,B,B,C East,West,East,West,East 10,30,50,20,40; clusters 2,1,2,,1; panels by <[K-means Clustering]>", run.Result("k-means"));
		}
	}
}
