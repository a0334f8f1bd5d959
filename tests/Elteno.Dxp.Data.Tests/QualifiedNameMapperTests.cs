using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The name mapper of a visual's expression, which follows the columns the expression names.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class QualifiedNameMapperTests
	{
		/// <summary>A column that was missing when the expression was mapped is found once it exists.</summary>
		[Fact]
		public void AColumnAddedAfterItWasMissingIsFound()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource("Name\tCount\r\nA\t1\r\n"));
				var mapper = new QualifiedNameMapper();
				document.Transactions.ExecuteTransaction(() => document.Nodes.Add("Mapper", mapper));
				ColumnExpressionParsed expression = ColumnExpressionParsed.Create("[T].[Twice]", PreprocessorContext.Empty);
				document.Transactions.ExecuteTransaction(() => mapper.Add(expression, new[] { table }, "T"));
				Assert.True(mapper.IsBroken);

				document.Transactions.ExecuteTransaction(() => table.Columns.AddCalculatedColumn("Twice", "[Count] * 2"));
				document.Transactions.ExecuteTransaction(() => mapper.Add(expression, new[] { table }, "T"));

				Assert.False(mapper.IsBroken);
			});
		}
	}
}
