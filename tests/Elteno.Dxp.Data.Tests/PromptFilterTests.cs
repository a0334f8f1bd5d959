using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling.Prompting;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The filter that the answers to a connection's prompts give a table's query, as the
	/// connection builds it when it loads the table.
	/// </summary>
	public class PromptFilterTests
	{
		private static PromptDefinition Prompt(string column, DataValueType valueType, params object[] chosen)
		{
			var values = new PromptValue[chosen.Length];
			for (int i = 0; i < chosen.Length; i++)
				values[i] = new PromptValue(chosen[i], new string[0], chosen[i].ToString(), chosen[i].ToString());
			// A prompt for several values of which none need be chosen.
			return new PromptDefinition(column, column, "Sales", valueType, PromptDefinition.WhereParameterType,
				new[] { PromptType.Multiple }, PromptType.Multiple, 0, null, string.Empty,
				0, 0, true, false, false, values, new string[0]);
		}

		/// <summary>
		/// The user chooses East for Region and no year: the rows are filtered on Region alone.
		/// </summary>
		[Fact]
		public void APromptWithNothingChosenAddsNoCondition()
		{
			var schema = new MutableDataTableSchema("Sales", "Sales");
			schema.AddColumn("Region", DataValueType.String);
			schema.AddColumn("Year", DataValueType.Int);
			schema.PromptDefinitions.Add(Prompt("Region", DataValueType.String, "East").AsMutable());
			schema.PromptDefinitions.Add(Prompt("Year", DataValueType.Int).AsMutable());
			DataTableSchema table = schema.AsImmutable();

			SqlExpression filter = new PromptExpressionBuilder(table.PromptDefinitions, table).Build();

			var equals = Assert.IsType<SqlBinaryExpression>(filter);
			Assert.Equal("=", equals.OperatorName);
			Assert.Equal("Region", Assert.IsType<SqlColumnName>(equals.Left).ColumnName);
		}
	}
}
