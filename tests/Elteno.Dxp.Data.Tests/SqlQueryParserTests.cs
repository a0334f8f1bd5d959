/*
 * Parses SQL strings through SqlQueryParserProxy.ParseQuery and walks the resulting tree: select
 * columns with alias and set function, FROM table and alias, WHERE, GROUP BY, HAVING and ORDER BY.
 * Malformed statements must fail with the ANTLR RecognitionException, or a subclass of it, not
 * with a partial tree.
 */
using System;
using Antlr.Runtime;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Parses SQL through <see cref="SqlQueryParserProxy"/>, the entry point the data access code uses.
	/// Column names in this grammar are always qualified (table.column).
	/// </summary>
	public class SqlQueryParserTests
	{
		[Fact]
		public void ParseQuery_KeepsEveryClause()
		{
			// The lowercase select is accepted. The AND inside BETWEEN belongs to BETWEEN and not
			// to the top-level AND.
			var query = SqlQueryParserProxy.ParseQuery("select t.a, SUM(t.b) AS s FROM t WHERE t.a > 1 AND t.c BETWEEN 2 AND 3 GROUP BY t.a ORDER BY s DESC");

			var columns = query.SelectClause.Columns;
			Assert.Equal(2, columns.Count);
			var first = Assert.IsType<SqlColumnName>(columns[0].Expression);
			Assert.Equal("t", first.TableName);
			Assert.Equal("a", first.ColumnName);
			var sum = Assert.IsType<SqlSetFunctionCall>(columns[1].Expression);
			// The function name is compared without regard to case, so the test does not depend on
			// the case the parser keeps.
			Assert.Equal("SUM", sum.Name, StringComparer.OrdinalIgnoreCase);
			Assert.Equal("b", Assert.IsType<SqlColumnName>(Assert.Single(sum.Parameters)).ColumnName);
			Assert.Equal("s", columns[1].Alias);

			Assert.Equal("t", Assert.IsType<SqlTableNameReference>(query.FromClause.TableReference).TableName.Name);

			// The top-level AND has the > comparison on its left and the whole BETWEEN on its
			// right.
			var and = Assert.IsType<SqlBinaryExpression>(query.WhereClause.Expression);
			Assert.Equal("AND", and.OperatorName, StringComparer.OrdinalIgnoreCase);
			var greater = Assert.IsType<SqlBinaryExpression>(and.Left);
			Assert.Equal(">", greater.OperatorName);
			Assert.Equal("a", Assert.IsType<SqlColumnName>(greater.Left).ColumnName);
			// Integer literals parse to SqlIntegerValue.
			Assert.Equal(1, Assert.IsType<SqlIntegerValue>(greater.Right).Value);
			var between = Assert.IsType<SqlBetweenExpression>(and.Right);
			Assert.Equal("c", Assert.IsType<SqlColumnName>(between.Expression).ColumnName);
			Assert.Equal(2, Assert.IsType<SqlIntegerValue>(between.LowerBound).Value);
			Assert.Equal(3, Assert.IsType<SqlIntegerValue>(between.UpperBound).Value);

			Assert.Equal("a", Assert.IsType<SqlColumnName>(Assert.Single(query.GroupByClause.Columns).Expression).ColumnName);
			// A clause missing from the text is null in the tree.
			Assert.Null(query.HavingClause);

			var order = Assert.Single(query.OrderByClause.OrderedColumns);
			// ORDER BY refers to the select alias s. The ordered column holds that name as a
			// string.
			Assert.Equal("s", order.Column);
			Assert.Equal(SqlOrderBySpecification.SortOrdering.Descending, order.SortOrder);
		}

		[Fact]
		public void ParseQuery_TableAliasWithoutAs_KeepsTheAliasAndTheWhereClause()
		{
			var query = SqlQueryParserProxy.ParseQuery("SELECT o.a FROM orders o WHERE o.a = 1");

			Assert.Equal("o", Assert.IsType<SqlTableNameReference>(query.FromClause.TableReference).Alias);
			Assert.Equal("=", Assert.IsType<SqlBinaryExpression>(query.WhereClause.Expression).OperatorName);
		}

		[Fact]
		public void ParseQuery_MalformedStatement_Throws()
		{
			// The first statement has no table after FROM, and the second has a BETWEEN without
			// its AND bound.
			Assert.ThrowsAny<RecognitionException>(() => SqlQueryParserProxy.ParseQuery("SELECT t.a FROM WHERE t.a > 1"));
			Assert.ThrowsAny<RecognitionException>(() => SqlQueryParserProxy.ParseQuery("SELECT t.a FROM t WHERE t.a BETWEEN 2"));
		}
	}
}
