using Elteno.Dxp.Application.Visuals;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// <see cref="LinearRegression"/> fits a straight line and reports its coefficient of
	/// determination.
	/// </summary>
	public class LinearRegressionTests
	{
		[Fact]
		public void Fit_SymmetricPeak_HasNoFit()
		{
			// The y values rise and fall again, so they do not vary with x at all.
			Assert.True(LinearRegression.Fit(new double[] { 0, 1, 2, 3, 4 }, new double[] { 1, 3, 5, 3, 1 }, out double a, out double b, out double r));

			Assert.Equal(0d, b, 10);
			Assert.Equal(2.6, a, 10);
			Assert.Equal(0d, r, 10);
		}
	}
}
