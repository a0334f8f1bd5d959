using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.AggregationMethods;
using Elteno.Dxp.Data.Computations.Internals;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The mean deviation of a Real, Decimal or TimeSpan column is computed row by row, as the data
	/// engine's session registers it.
	/// </summary>
	public class MeanDeviationTests
	{
		/// <summary>
		/// The session hands the rows only to an iterative accumulator; any other kind of the method
		/// gets the Count and Avg results alone and gives zero for every group.
		/// </summary>
		[Theory]
		[InlineData(typeof(MeanDeviationAggregation))]
		[InlineData(typeof(DecimalMeanDeviationAggregation))]
		[InlineData(typeof(TimeSpanMeanDeviationAggregation))]
		public void TheAccumulatorTakesTheRows(System.Type methodType)
		{
			var method = (IAggregationMethod) System.Activator.CreateInstance(methodType);
			var arguments = new List<DataColumnProperties> { new DataColumnProperties() };

			Assert.IsAssignableFrom<IIterativeGroupAccumulator>(method.CreateGroupAccumulator(arguments));
		}
	}
}
