using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Plots;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The heat map's Dendrograms page, opened from a dendrogram in the visualization.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class HeatMapDendrogramNavigationTests
	{
		/// <summary>
		/// Opened from the row tree (left of the heat map) the page shows the row settings; opened
		/// from the column tree (above it) it shows the column settings.
		/// </summary>
		[Fact]
		public void NavigateToDendrogram_ShowsThatTreesSettings()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Name\tX\tY\r\nA\t1\t2\r\nB\t3\t4\r\n")));
				Document document = application.Document;
				HeatMap heatMap = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					heatMap = document.Pages.AddNew("Heat map").Visuals.AddNew<HeatMap>();
					heatMap.Data.DataTableReference = document.Data.Tables.DefaultTableReference;
				});
				using (var page = new HeatMapDendrogramPropertyPage(heatMap, "114007"))
				{
					var orientation = (ComboBox)typeof(HeatMapDendrogramPropertyPage).GetField("orientationComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

					page.NavigateTo(new PropertyContext(heatMap.RowDendrogramArea));
					Assert.Equal(0, orientation.SelectedIndex);

					page.NavigateTo(new PropertyContext(heatMap.ColumnDendrogramArea));
					Assert.Equal(1, orientation.SelectedIndex);
				}
			});
		}
	}
}
