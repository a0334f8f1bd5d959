using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Expressions;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A query on a table kept in the database as the data layer sends it to the table's data
	/// source: type checked against the document's tables, then turned into the SQL query.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class ExternalQueryTests
	{
		/// <summary>
		/// Rows whose name is neither A nor empty: a row without a name is left out, so the
		/// condition sent is "Name NOT IN ('A') AND Name IS NOT NULL".
		/// </summary>
		[Fact]
		public void NotInAListWithEmptyLeavesOutRowsWithoutAValue()
		{
			DataDocument.Run(document =>
			{
				DataTableTests.AddTable(document, "T", DataTableTests.TextSource("Name\r\nA\r\nB\r\n\r\n"));
				var query = QueryExpressionParsed.Create("SELECT [T].[Name] FROM [T] WHERE {[T].[Name]} NOT IN ({'A'}, {NULL})");

				SqlQuery sql = ExternalQueryConverter.Convert(
					query.CreateTypecheckedExpression(new QualifiedTypeCheckContext(document.Data), "T").TypecheckedSyntaxTree);

				var and = Assert.IsType<SqlBinaryExpression>(sql.WhereClause.Expression);
				Assert.Equal("AND", and.OperatorName);
				Assert.True(Assert.IsType<SqlInValuesExpression>(and.Left).Negated);
				Assert.IsType<SqlIsNotNullExpression>(and.Right);
			});
		}
	}
}
