using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The column drop-down of the data properties and relation dialogs, on a document with one
	/// table.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ColumnSelectorComboBoxTests
	{
		private const string Sales = "Category\tRegion\tSales\r\nA\tEast\t10\r\nB\tWest\t20\r\n";

		/// <summary>
		/// Taking the column filter away (as the data properties dialog does) while a column is
		/// selected lists every column again and keeps the selected one.
		/// </summary>
		[Fact]
		public void FilterRemoved_WhileColumnSelected_SelectionKept()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				IDataTable table = application.Document.Data.Tables.DefaultTableReference;
				using (var comboBox = new ColumnSelectorComboBox())
				{
					comboBox.DataTable = table;
					comboBox.ColumnIncludePredicate = column => column.Properties.Name == "Region";
					Assert.Equal("Region", comboBox.SelectedColumn.Properties.Name);

					comboBox.ColumnIncludePredicate = null;

					Assert.Equal("Region", comboBox.SelectedColumn.Properties.Name);
				}
			});
		}
	}
}
