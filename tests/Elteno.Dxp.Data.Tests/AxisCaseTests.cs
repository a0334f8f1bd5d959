using Elteno.Dxp.Data.Expressions;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Expressions written with other letter cases than the names they refer to, as the expression
	/// editors fix them against a data table.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class AxisCaseTests
	{
		/// <summary>
		/// An axis written in lower case gets its capital, as its name has it; an axis written as it
		/// is named keeps its letters.
		/// </summary>
		[Fact]
		public void AnAxisInLowerCaseGetsItsCapital()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource("Name\tCount\r\nA\t1\r\n"));

				ColumnExpressionParsed fixedExpression = ColumnExpressionParsed.Create("Sum([Count]) OVER (AllPrevious([Axis.x]))").FixCaseSensitivity(table);

				Assert.Contains("[Axis.X]", fixedExpression.InputString);
				Assert.Contains("[Axis.DrawingOrder]", ColumnExpressionParsed.Create("Sum([Count]) OVER ([Axis.DrawingOrder])").FixCaseSensitivity(table).InputString);
			});
		}
	}
}
