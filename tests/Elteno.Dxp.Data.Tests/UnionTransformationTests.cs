using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Transformations;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The rewrite of a UNION CORRESPONDING into a plain UNION, for data sources that lack the
	/// former: each side must still give the rows that it gave before.
	/// </summary>
	public class UnionTransformationTests
	{
		private static string TransformLeftSide(string leftQuery)
		{
			var left = SqlQueryFactory.CreateSelectTableReference(SqlQueryParserProxy.ParseQuery(leftQuery));
			var right = SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName("u"), null);
			var corresponding = SqlQueryFactory.CreateCorrespondingOnSpecification(new List<SqlCorrespondingColumnSpecification>
			{
				SqlQueryFactory.CreateCorrespondingColumnSpecification(SqlQueryFactory.CreateQualifiedColumnName("t", "a"), SqlQueryFactory.CreateQualifiedColumnName("u", "a"), "r")
			});

			var union = UnionTransformation.TryTransforming(SqlQueryFactory.CreateUnion(left, right, false, corresponding));

			return new SqlQueryFormatter().FormatQuery(((SqlSelectTableReference)union.Left).Query);
		}

		[Fact]
		public void ASideThatSelectsDistinctRowsKeepsItsDistinct()
		{
			Assert.Contains("DISTINCT", TransformLeftSide("SELECT DISTINCT t.a, t.b FROM t"));
		}

		[Fact]
		public void ASideThatSelectsItsTopRowsKeepsItsTop()
		{
			Assert.Contains("TOP(2)", TransformLeftSide("SELECT TOP (2) t.a, t.b FROM t ORDER BY b"));
		}
	}
}
