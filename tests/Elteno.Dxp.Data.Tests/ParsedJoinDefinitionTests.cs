using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Joins of parsed queries, as the expression code builds and compares them.
	/// </summary>
	public class ParsedJoinDefinitionTests
	{
		/// <summary>
		/// Two joins built separately from the same tables and condition are equal and hash alike;
		/// a join onto another table is not equal.
		/// </summary>
		[Fact]
		public void JoinsBuiltSeparatelyFromTheSamePartsAreEqual()
		{
			ParsedJoinDefinition first = Join("Orders", "Customers");
			ParsedJoinDefinition second = Join("Orders", "Customers");

			Assert.True(first.Equals(second));
			Assert.Equal(first.GetHashCode(), second.GetHashCode());
			Assert.False(first.Equals(Join("Orders", "Regions")));
		}

		private static ParsedJoinDefinition Join(string table, string otherTable)
		{
			ParsedSelectItem condition = ParsedSelectItem.Equal(
				ParsedSelectItem.Column(new QualifiedName("Id", table)),
				ParsedSelectItem.Column(new QualifiedName("Id", otherTable)));
			return new ParsedViewObject(table).LeftSingleMatchJoin(otherTable, condition);
		}
	}
}
