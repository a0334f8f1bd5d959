using System;
using System.Linq;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Calculated columns as the program adds them to a data table: the expression is parsed and
	/// type checked by the data layer and computed by the data engine for every row.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class CalculatedColumnTests
	{
		private const string Text = "Name\tCount\tPrice\r\nA\t1\t2.5\r\nB\t2\t3.5\r\nC\t\t4.5\r\n";

		[Fact]
		public void ACalculatedColumnComputesItsExpressionForEveryRow()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource(Text));

				DataColumn total = null;
				document.Transactions.ExecuteTransaction(() => total = table.Columns.AddCalculatedColumn("Total", "[Count] * [Price] + 1"));

				Assert.Equal(DataType.Real, total.DataType);
				// The row without a count has no total.
				Assert.Equal(new object[] { 3.5, 8.0, null }, DataTableTests.Values(table, "Total"));
			});
		}
	
		/// <summary>A conversion of text to a number gives no value where the text is no number.</summary>
		[Fact]
		public void TextConvertsToANumberOrGivesNoValue()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource("Code\r\n7\r\nx\r\n9\r\n"));
				Assert.Equal(DataType.String, table.Columns["Code"].DataType);

				DataColumn number = null;
				document.Transactions.ExecuteTransaction(() => number = table.Columns.AddCalculatedColumn("Number", "Integer([Code])"));

				Assert.Equal(DataType.Integer, number.DataType);
				Assert.Equal(new object[] { 7, null, 9 }, DataTableTests.Values(table, "Number"));
			});
		}

		/// <summary>A calculated column whose expression does not parse is not added.</summary>
		[Fact]
		public void AMalformedExpressionIsRefused()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource(Text));

				Exception refused = Record.Exception(() => document.Transactions.ExecuteTransaction(() => table.Columns.AddCalculatedColumn("Bad", "[Count] *")));

				// The data layer's own exception, and the table is left as it was.
				Assert.IsAssignableFrom<Elteno.Dxp.Data.Exceptions.ExpressionException>(refused);
				Assert.Equal(new[] { "Name", "Count", "Price" }, table.Columns.Select(c => c.Name).ToArray());
			});
		}
	
		/// <summary>
		/// A method of the data layer's own (Lower) is computed by the data layer, called back by the
		/// engine for the rows of the column.
		/// </summary>
		[Fact]
		public void AMethodOfTheDataLayerIsComputedForEveryRow()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource(Text));

				document.Transactions.ExecuteTransaction(() => table.Columns.AddCalculatedColumn("Small", "Lower([Name])"));

				Assert.Equal(new object[] { "a", "b", "c" }, DataTableTests.Values(table, "Small"));
			});
		}
	}
}
