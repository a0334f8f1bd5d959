using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Netezza.Tests
{
	/// <summary>
	/// FormatQuery gives no values beside its text, so the values stand in the text as literals.
	/// </summary>
	public class NetezzaQueryFormatterInlineTests
	{
		[Fact]
		public void FormatQueryWritesConstantsAsLiterals()
		{
			var schema = new MutableDataSchema();
			schema.AddTable("orders", "orders");
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT o.amount FROM orders AS o WHERE o.city = 'it''s'");

			string text = NetezzaQueryFormatter.FormatQuery(query, schema.AsImmutable(), null);

			Assert.Contains("= 'it''s'", text);
			Assert.DoesNotContain("?", text);
		}
	}
}
