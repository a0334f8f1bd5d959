using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Constants written in an expression, as the expression parser reads them.
	/// </summary>
	public class ExpressionLiteralTests
	{
		/// <summary>
		/// An integer constant holds at most 7FFFFFFF: a hexadecimal literal above it is refused as too
		/// large, not read as a negative number.
		/// </summary>
		[Fact]
		public void AHexLiteralAbove7FFFFFFFIsRefusedAsTooLarge()
		{
			ColumnExpressionParsed expression = ColumnExpressionParsed.Create("0x80000000", PreprocessorContext.Empty);

			Assert.False(expression.IsValid);
			Assert.Contains("too large", expression.ErrorMessage);
		}
	}
}
