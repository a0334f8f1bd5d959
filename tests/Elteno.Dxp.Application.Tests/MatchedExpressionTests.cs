using Elteno.Dxp.Application.Visuals;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A matched expression without a secondary side (no secondary table, expression or
	/// transform) is compared by <see cref="MatchedExpression.FastStringCompare"/>, as
	/// MatchedExpressionList's equality does.
	/// </summary>
	public class MatchedExpressionTests
	{
		[Fact]
		public void ExpressionsWithoutASecondarySide_AreComparedByTheirMainSide()
		{
			var first = new MatchedExpression("Sales", "[Region]", "[Value]", null, null, null, false);
			var same = new MatchedExpression("Sales", "[Region]", "[Value]", null, null, null, false);
			var other = new MatchedExpression("Sales", "[Country]", "[Value]", null, null, null, false);

			Assert.True(MatchedExpression.FastStringCompare(first, same));
			Assert.False(MatchedExpression.FastStringCompare(first, other));
		}
	}
}
