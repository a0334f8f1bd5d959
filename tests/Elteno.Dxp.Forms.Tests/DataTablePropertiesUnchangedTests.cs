using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.DataTableProperties;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Edit > Data Table Properties on a saved (clean) document with one table, behind the licence
	/// check.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class DataTablePropertiesUnchangedTests
	{
		private const string Sales = "Category\tRegion\tSales\r\nA\tEast\t10\r\nB\tWest\t20\r\n";

		/// <summary>Opening the dialog and pressing OK without an edit leaves the document unchanged.</summary>
		[Fact]
		public void DataTableProperties_OkWithoutEdit_LeavesDocumentClean()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				DataManager dataManager = application.Document.Data;
				DataTable dataTable = application.Document.PageManager.ActiveTable ?? dataManager.Tables.DefaultTableReference;
				application.DocumentManager.SetNotDirty();
				using (var dialog = new DataTablePropertiesDialog(dataManager, dataTable, false))
				{
					dialog.Show();
					System.Windows.Forms.Application.DoEvents();
					var applyButton = (Button)typeof(DataTablePropertiesDialog).GetField("applyButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
					Assert.False(applyButton.Enabled);
					dialog.AcceptButton.PerformClick();
					dialog.Close();
				}
				Assert.False(application.DocumentManager.IsDirty);
			});
		}
	}
}
