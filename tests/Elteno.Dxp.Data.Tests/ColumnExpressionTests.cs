using Elteno.Dxp.Data.Expressions;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Column expressions as an extension checks them against a data table.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class ColumnExpressionTests
	{
		/// <summary>An expression that does not parse does not validate against a table.</summary>
		[Fact]
		public void AnExpressionThatDoesNotParseDoesNotValidate()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource("Name\tCount\r\nA\t1\r\n"));

				Assert.False(ColumnExpression.Create("[Count] *").Validate(table));
			});
		}
	}
}
