using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.MySql.Tests
{
	/// <summary>
	/// A filter on a boolean column that lists both TRUE and FALSE keeps every row with a value.
	/// </summary>
	public class MySqlBooleanInListTests
	{
		[Fact]
		public void InListOfTrueAndFalseKeepsEveryNonNullRow()
		{
			var mutable = new MutableDataSchema();
			var table = mutable.AddTable("orders", "orders");
			table.AddColumn("paid", DataValueType.Bool);
			DataSchema schema = mutable.AsImmutable();
			SqlQuery query = SqlQueryParserProxy.ParseQuery(
				"SELECT o.paid FROM orders AS o WHERE o.paid IN (TRUE, FALSE)", new MySqlCapabilities(MySqlSystem.MySql), schema);

			string sql = MySqlQueryFormatter.FormatQuery(query, schema);

			Assert.EndsWith("WHERE (`o`.`paid` IS NOT NULL)", sql);
		}
	}
}
