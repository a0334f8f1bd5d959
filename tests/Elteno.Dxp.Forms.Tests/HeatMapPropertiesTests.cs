using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Visuals.Plots;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The heat map's Properties: the placement of an axis's labels (X-axis and Y-axis pages) and
	/// the table a dendrogram is calculated from (Dendrograms page).
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class HeatMapPropertiesTests
	{
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private static HeatMap AddHeatMap(Document document)
		{
			HeatMap heatMap = null;
			document.Transactions.ExecuteTransaction(() =>
			{
				heatMap = document.Pages.AddNew("Heat map").Visuals.AddNew<HeatMap>();
				heatMap.Data.DataTableReference = document.Data.Tables.DefaultTableReference;
			});
			return heatMap;
		}

		/// <summary>
		/// The X axis's labels start at the top: Top is checked; choosing Bottom moves them to the
		/// bottom and Top moves them back. The Y axis offers Left and Right, Left checked.
		/// </summary>
		[Fact]
		public void AxisPlacement_ShowsAndMovesTheLabels()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Name\tX\tY\r\nA\t1\t2\r\nB\t3\t4\r\n")));
				HeatMap heatMap = AddHeatMap(application.Document);
				using (var form = new Form())
				using (var xPage = new HeatMapAxisPropertyPage(heatMap.XAxis, "114005"))
				using (var yPage = new HeatMapAxisPropertyPage(heatMap.YAxis, "114006"))
				{
					form.Controls.Add(xPage);
					form.Show();
					var top = (RadioButton)typeof(HeatMapAxisPropertyPage).GetField("leftOrTopRadioButton", Any).GetValue(xPage);
					var bottom = (RadioButton)typeof(HeatMapAxisPropertyPage).GetField("rightOrBottonRadioButton", Any).GetValue(xPage);
					Assert.Equal(new[] { "Top", "Bottom" }, new[] { top.Text, bottom.Text });
					Assert.True(top.Checked);

					bottom.Checked = true;
					xPage.UpdateControls();
					Assert.Equal(ScaleDock.Near, heatMap.XAxis.Scale.Dock);
					Assert.True(bottom.Checked);

					top.Checked = true;
					xPage.UpdateControls();
					Assert.Equal(ScaleDock.Far, heatMap.XAxis.Scale.Dock);
					Assert.True(top.Checked);

					var left = (RadioButton)typeof(HeatMapAxisPropertyPage).GetField("leftOrTopRadioButton", Any).GetValue(yPage);
					var right = (RadioButton)typeof(HeatMapAxisPropertyPage).GetField("rightOrBottonRadioButton", Any).GetValue(yPage);
					Assert.Equal(new[] { "Left", "Right" }, new[] { left.Text, right.Text });
					Assert.True(left.Checked);
					form.Close();
				}
			});
		}

		/// <summary>
		/// Down in the dendrogram's table tray picks the next table of the analysis, never the heat
		/// map's own table, which its menu and drag-and-drop leave out too.
		/// </summary>
		[Fact]
		public void DendrogramTableTray_DownSkipsTheHeatMapsOwnTable()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Name\tX\tY\r\nA\t1\t2\r\nB\t3\t4\r\n")));
				Document document = application.Document;
				DataTable other = null;
				document.Transactions.ExecuteTransaction(() =>
					other = document.Data.Tables.Add("Other", AnalysisHost.TextSource("Name\tZ\r\nA\t5\r\n")));
				HeatMap heatMap = AddHeatMap(document);
				using (var tray = new DendrogramDataTableTrayControl())
				{
					tray.Init(heatMap.RowDendrogram);
					typeof(DendrogramDataTableTrayControl).GetMethod("ProcessDialogKey", Any).Invoke(tray, new object[] { Keys.Down });
					Assert.Same(other, heatMap.RowDendrogram.DataTableReference);
				}
			});
		}
	}
}
