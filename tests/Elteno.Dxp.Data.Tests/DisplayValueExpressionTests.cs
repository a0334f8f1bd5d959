using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A column's display value expression, as Column Properties sets it: it takes row methods only.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class DisplayValueExpressionTests
	{
		private const string Sales = "Category\tSales\r\nApples\t10\r\nBeans\t20\r\nAvocados\t30\r\n";

		/// <summary>Binning by substring takes each row's own value, so it may label a column.</summary>
		[Fact]
		public void ABinBySubstringExpressionLabelsAColumn()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				DisplayValueSettings settings = table.Columns["Category"].DisplayValueSettings;

				document.Transactions.ExecuteTransaction(() => settings.Expression = "BinBySubstring([Category], 1)");

				Assert.Equal("BinBySubstring([Category], 1)", settings.Expression);
			});
		}
	}
}
