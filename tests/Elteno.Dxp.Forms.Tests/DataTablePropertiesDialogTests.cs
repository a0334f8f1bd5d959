using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.DataTableProperties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.Drawing;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Edit > Data Table Properties, as its menu item creates it (FormsMenuItems'
	/// EditDataTableProperties), on a document with one table, behind the licence check.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class DataTablePropertiesDialogTests
	{
		private const string Sales = "Category\tRegion\tSales\r\nA\tEast\t10\r\nB\tWest\t20\r\nA\tWest\t30\r\nC\tEast\t40\r\nB\tEast\t50\r\n";

		/// <summary>
		/// The dialog opens, and its relation colour drop-down lists the 20 table colours with More
		/// Colors... on a row of its own below them.
		/// </summary>
		[Fact]
		public void DataTableProperties_Open_RelationColorDropDownListsTableColors()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				DataManager dataManager = application.Document.Data;
				DataTable dataTable = application.Document.PageManager.ActiveTable ?? dataManager.Tables.DefaultTableReference;
				using (var dialog = new DataTablePropertiesDialog(dataManager, dataTable, true))
				{
					dialog.Show();
					System.Windows.Forms.Application.DoEvents();
					const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
					var comboBox = (ColorComboBox)typeof(DataTablePropertiesDialog).GetField("relationsColorComboBox", Any).GetValue(dialog);
					// The drop-down as the combo box opens it on a key press.
					typeof(ColorComboBox).GetMethod("ShowColorPickerPalette", Any).Invoke(comboBox, null);
					System.Windows.Forms.Application.DoEvents();
					var picker = typeof(ColorComboBox).GetField("colorPicker", Any).GetValue(comboBox);
					var dropDown = (ToolStripDropDown)picker.GetType().BaseType.GetField("dropDown", Any).GetValue(picker);
					Assert.True(dropDown.Visible);
					ToolStripItem[] swatches = dropDown.Items.Cast<ToolStripItem>().Where(i => i.Tag is Color).ToArray();
					Assert.Equal(ColorPalette.TablePaletteColors, swatches.Select(i => (Color)i.Tag));
					ToolStripItem moreColors = dropDown.Items.Cast<ToolStripItem>().Single(i => i.Text == Properties.Resources.ColorComboBoxMoreColors);
					Assert.True(moreColors.Bounds.Top >= swatches.Max(i => i.Bounds.Bottom), moreColors.Bounds + " over " + swatches.Last().Bounds);
					dropDown.Close();
					dialog.Close();
				}
			});
		}
	}
}
