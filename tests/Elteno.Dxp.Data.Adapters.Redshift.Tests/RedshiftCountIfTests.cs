/*
 * Parses a filtered, grouped COUNTIF query against an in-memory schema, runs the Redshift
 * transformer and formatter on it, and checks the SQL text that results.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift.Transformers;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Redshift.Tests
{
	/// <summary>
	/// COUNTIF in a filtered, grouped query, as the Redshift adapter sends it.
	/// </summary>
	public sealed class RedshiftCountIfTests
	{
		[Fact]
		public void CountIfCountsTheRowsOfEachGroupThatPassTheFilter()
		{
			// The parser resolves o.city and o.amount against this schema, so the orders table and
			// both columns are declared here with their types.
			var schema = new MutableDataSchema();
			var table = schema.AddTable("orders", "orders");
			table.AddColumn("city", DataValueType.String);
			table.AddColumn("amount", DataValueType.Long);
			DataSchema immutable = schema.AsImmutable();
			var adapter = new RedshiftAdapter("dev", "db.example:5439", SslMode.Disable, null, false, 120, 1800, RedshiftAdapter.DefaultAuthMethod, new CustomConnectionSettings(), null);
			SqlQuery parsed = SqlQueryParserProxy.ParseQuery(
				"SELECT o.city, COUNTIF(o.amount > 5) FROM orders AS o WHERE o.city <> 'Oslo' GROUP BY o.city",
				new RedshiftCapabilities(adapter), immutable);

			SqlQuery query = RedshiftQueryTransformer.Transform(parsed);
			// The nested-table dictionary is taken from the transformed query, so the formatter
			// sees the rewritten tree rather than the parsed one.
			string sql = new RedshiftQueryFormatter(immutable, query.Parameters, RedshiftNestedTablesCollector.GetTableDictionary(query), string.Empty).FormatQuery(query);

			// COUNT skips nulls, so a CASE that gives 1 only where the condition holds counts
			// exactly the rows that pass it.
			Assert.Contains("COUNT(CASE WHEN \"o\".\"amount\" > 5 THEN 1 END) FROM", sql);
			// Equal first and last positions mean SELECT occurs once, so the rewrite wrapped the
			// query in no subquery.
			Assert.Equal(sql.IndexOf("SELECT"), sql.LastIndexOf("SELECT"));
		}
	}
}
