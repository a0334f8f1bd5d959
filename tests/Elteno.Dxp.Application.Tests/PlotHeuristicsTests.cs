using System.Linq;
using Elteno.Dxp.Application.PlotHeuristics;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The recommendation heuristics try every way of spreading the selected columns over a
	/// visualization's axes.
	/// </summary>
	public class PlotHeuristicsTests
	{
		[Fact]
		public void EachDistributionKeepsTheBaseCountsAndAddsTheColumnsOnce()
		{
			// One column already on axis 1; two more are spread over axes 0 and 1.
			var distributions = ColumnDistribution.GenerateAllDistributionsWithEvenDistributionsFirst(new[] { 0, 1 }, new[] { 0, 1 }, 2);

			Assert.Equal(new[] { "0,3", "1,2", "2,1" }, distributions.Select(d => string.Join(",", d)).OrderBy(d => d).ToArray());
		}
	}
}
