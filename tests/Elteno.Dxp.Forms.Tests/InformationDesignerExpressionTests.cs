using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The column aliases (%1, %2, ...) of the Information Designer's expressions, with ten input
	/// columns, so that %1 is the start of %10.
	/// </summary>
	public class InformationDesignerExpressionTests
	{
		private static readonly string[] TenNames = { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j" };

		[Fact]
		public void NamedExpression_TenthAliasGetsTheTenthName()
		{
			Assert.Equal("a + j", ExpressionUtilities.ConvertToNamedExpression("%1 + %10", TenNames));
		}

		[Fact]
		public void ValidateExpression_TenthAliasIsNoUseOfTheFirst()
		{
			string error;
			Assert.False(ExpressionUtilities.ValidateExpression("%2 + %3 + %4 + %5 + %6 + %7 + %8 + %9 + %10", 10, true, out error));
			Assert.Contains("%1", error);
			Assert.True(ExpressionUtilities.ValidateExpression("%1 + %2 + %3 + %4 + %5 + %6 + %7 + %8 + %9 + %10", 10, true, out error));
		}
	}
}
