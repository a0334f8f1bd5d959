using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.BigQuery.Tests
{
	/// <summary>
	/// A repeated (array) column is read through a LEFT JOIN UNNEST of its table, also when the
	/// query holds subqueries nested more than one level deep before its FROM clause.
	/// </summary>
	public class BigQueryNestedSubqueryUnnestTests
	{
		[Fact]
		public void OuterTableKeepsItsUnnestAfterTwoLevelsOfSubqueries()
		{
			var mutable = new MutableDataSchema();
			var orders = mutable.AddTable("orders", "orders");
			orders.AddColumn("city", DataValueType.String);
			orders.AddColumn("tags", DataValueType.String).Attributes.Add(BigQueryRepeatedFormatter.RepeatedLevelsAttributeName, "0");
			DataSchema schema = mutable.AsImmutable();
			SqlQuery query = SqlQueryParserProxy.ParseQuery(
				"SELECT (SELECT MAX(c.city) FROM orders AS c WHERE c.city = (SELECT MIN(d.city) FROM orders AS d)) AS m, o.tags FROM orders AS o",
				new BigQueryCapabilities(), schema);

			string sql = BigQueryFormatter.FormatQuery(BigQueryTransformer.Transform(query, schema), schema);

			Assert.Contains("LEFT JOIN UNNEST(`o`.`tags`) AS `flattened_tags_`", sql);
		}
	}
}
