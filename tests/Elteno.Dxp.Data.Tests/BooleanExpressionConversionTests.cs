/*
 * Builds small queries with SqlQueryFactory, runs BooleanExpressionConversions.Transform on them,
 * and checks the shape of the rewritten WHERE expression. The first test compares two conditions
 * and expects both sides to arrive as Int. The second puts IS NOT TRUE on a boolean SN and expects
 * its operand to stay a comparison.
 */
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
		/// <summary>
		/// Int columns t.a and t.b. They become boolean only through the comparisons built on them.
		/// </summary>
		private static readonly SqlColumnName A = SqlQueryFactory.CreateQualifiedColumnName("t", "a", DataValueType.Int);
		private static readonly SqlColumnName B = SqlQueryFactory.CreateQualifiedColumnName("t", "b", DataValueType.Int);

		/// <summary>
		/// Wraps the expression as the WHERE of SELECT t.a FROM t, with no GROUP BY, HAVING or
		/// ORDER BY, and returns the transformed WHERE.
		/// </summary>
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
			// Builds t.x > 1 and types it Bool, so that it is a condition the transform has to
			// turn into an integer.
			return SqlQueryFactory.CreateGreaterThanExpression(column, SqlQueryFactory.CreateValue(1L, DataValueType.Int), DataValueType.Bool);
		}

		[Fact]
		public void Transform_ComparisonOfTwoConditions_ComparesTheirIntegerValues()
		{
			var where = WhereOf(SqlQueryFactory.CreateEqualsExpression(GreaterThanOne(A), GreaterThanOne(B), DataValueType.Bool));

			var equals = Assert.IsType<SqlBinaryExpression>(where);
			Assert.Equal("=", equals.OperatorName);
			// Both conditions were rewritten to Int values, so the = compares two 0/1 integers.
			Assert.Equal(DataValueType.Int, equals.Left.ExpectedType);
			Assert.Equal(DataValueType.Int, equals.Right.ExpectedType);
		}

		[Fact]
		public void Transform_IsNotTrueOnAnIntegerCondition_StaysAnIsNotTest()
		{
			// SN of two boolean columns becomes a 0/1 CASE, which the IS NOT TRUE is then put on.
			var p = SqlQueryFactory.CreateQualifiedColumnName("t", "p", DataValueType.Bool);
			var q = SqlQueryFactory.CreateQualifiedColumnName("t", "q", DataValueType.Bool);
			// SN of the Bool columns p and q, itself typed Bool.
			var condition = SqlQueryFactory.CreateSubstituteNull(p, q, DataValueType.Bool);

			var where = WhereOf(SqlQueryFactory.CreateIsNotExpression(condition, SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool), DataValueType.Bool));

			var isNot = Assert.IsType<SqlIsNotExpression>(where);
			// The operand of IS NOT is a > comparison, not the bare integer value, so IS NOT still
			// tests something with a truth value.
			Assert.Equal(">", Assert.IsType<SqlBinaryExpression>(isNot.Left).OperatorName);
		}
	}
}
