using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// <see cref="BooleanExpressionConversions"/>, the rewrite the SQL Server, Oracle, DB2 and ODBC
	/// adapters run on a query so that boolean values travel as 0/1 integers.
	/// </summary>
	public class BooleanExpressionConversionTests
	{
		private static readonly SqlColumnName A = SqlQueryFactory.CreateQualifiedColumnName("t", "a", DataValueType.Int);
		private static readonly SqlColumnName B = SqlQueryFactory.CreateQualifiedColumnName("t", "b", DataValueType.Int);

		private static SqlExpression WhereOf(SqlExpression where)
		{
			var query = SqlQueryFactory.CreateQuery(
				SqlQueryFactory.CreateSelectClause(new List<SqlColumnReference> { SqlQueryFactory.CreateColumnReference(A) }, false, null),
				SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName("t"), null)),
				SqlQueryFactory.CreateWhereClause(where), null, null, null, null);
			return BooleanExpressionConversions.Transform(query).WhereClause.Expression;
		}

		private static SqlExpression GreaterThanOne(SqlColumnName column)
		{
			return SqlQueryFactory.CreateGreaterThanExpression(column, SqlQueryFactory.CreateValue(1L, DataValueType.Int), DataValueType.Bool);
		}

		[Fact]
		public void Transform_ComparisonOfTwoConditions_ComparesTheirIntegerValues()
		{
			var where = WhereOf(SqlQueryFactory.CreateEqualsExpression(GreaterThanOne(A), GreaterThanOne(B), DataValueType.Bool));

			var equals = Assert.IsType<SqlBinaryExpression>(where);
			Assert.Equal("=", equals.OperatorName);
			Assert.Equal(DataValueType.Int, equals.Left.ExpectedType);
			Assert.Equal(DataValueType.Int, equals.Right.ExpectedType);
		}
	}
}
