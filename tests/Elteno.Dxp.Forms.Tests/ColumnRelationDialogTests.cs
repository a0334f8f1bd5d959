using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.Relations;
using Elteno.Dxp.Application;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The column matching dialog with its left side fixed, on a document with two tables.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ColumnRelationDialogTests
	{
		private const string Sales = "Category\tRegion\tSales\r\nA\tEast\t10\r\nB\tWest\t20\r\n";

		/// <summary>
		/// With no right table named, the dialog opens with the one other table as its right table.
		/// </summary>
		[Fact]
		public void EditRightExpression_NoRightTable_SelectsTheOtherTable()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable sales = document.Data.Tables.DefaultTableReference;
				document.Transactions.ExecuteTransaction(() =>
					document.Data.Tables.Add("Regions", AnalysisHost.TextSource("Region\tManager\r\nEast\tAnn\r\nWest\tBo\r\n")));

				using (var dialog = ColumnRelationDialog.CreateEditRightExpression(document.Data, sales.Name, "[Region]", "[Value]", string.Empty))
				{
					var right = (ComboBox)typeof(ColumnRelationDialog).GetField("rightTableComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
					Assert.Equal("Regions", right.SelectedItem.ToString());
				}
			});
		}
	}
}
