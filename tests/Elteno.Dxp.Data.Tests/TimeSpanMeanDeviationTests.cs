using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.AggregationMethods;
using Elteno.Dxp.Data.Computations.Internals;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The mean deviation of a TimeSpan column is computed row by row, as the data engine's session
	/// registers it.
	/// </summary>
	public class TimeSpanMeanDeviationTests
	{
		/// <summary>
		/// The session hands the rows only to an iterative accumulator; any other kind of the method
		/// gets the Count and Avg results alone and gives zero for every group.
		/// </summary>
		[Fact]
		public void TheAccumulatorTakesTheRows()
		{
			IAggregationMethod method = new TimeSpanMeanDeviationAggregation();
			var arguments = new List<DataColumnProperties> { new DataColumnProperties() };

			Assert.IsAssignableFrom<IIterativeGroupAccumulator>(method.CreateGroupAccumulator(arguments));
		}
	}
}
