using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Visuals;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Categorical axis expressions, as a visual's axis combines them.
	/// </summary>
	public class PlotExpressionTests
	{
		/// <summary>
		/// Columns added to a nested axis are nested too, and its text says so, as its tree does.
		/// </summary>
		[Fact]
		public void ColumnsAddedToANestedAxisJoinWithNest()
		{
			PlotExpressionParsed nested = PlotExpressionParsed.Create("<[A] NEST [B]>", PreprocessorContext.Empty);

			PlotExpressionParsed combined = nested.Add(PlotExpressionParsed.Create("<[C]>", PreprocessorContext.Empty));

			Assert.Equal(PlotExpressionNestingMode.Nest, combined.NestingMode);
			Assert.Equal("<[A] NEST [B] NEST [C]>", combined.InputString);
		}
	}
}
