using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.Tools;
using Elteno.Dxp.Forms.Framework;

namespace Elteno.Dxp.Main.Tests
{
	internal static partial class ClientChild
	{
		/// <summary>
		/// A line chart of Sum(Sales) by Region, a line for each Category, and K-means Clustering on
		/// it as the chart's menu item runs it: the tool through the client's tool handler, its
		/// K-means dialog answered with its OK; any later prompt goes to the client's own prompt
		/// service. Prints the chart's lines, the table's cluster column and the chart's panel axis.
		/// </summary>
		private static void KMeans(AnalysisApplication application)
		{
			Job("k-means", () =>
			{
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				LineChart line = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					line = document.Pages.AddNew("Lines").Visuals.AddNew<LineChart>();
					line.Data.DataTableReference = table;
					line.XAxis.Expression = "<[Region]>";
					line.YAxis.Expression = "Sum([Sales])";
					line.LineByAxis.Expression = "<[Category]>";
				});
				line.PlotDataModel.EvaluateViews();
				DataView2 view = line.PlotDataModel.View;
				string lines = Values(view.GetColumn("Line_Level0")) + " " + Values(view.GetColumn("X_Level0")) + " " + Values(view.GetColumn("Y"));
				Answer<PromptForm>(dialog =>
				{
					if (All(dialog).OfType<KMeansDialog>().Any())
						Field<System.Windows.Forms.Button>(dialog, "okButton").PerformClick();
					else
						dialog.Close();
				});
				application.GetService<IToolHandler>().TryExecute(new KMeansLineChartTool(), line);
				return "lines " + lines + "; clusters " + Values(table.Columns["K-means Clustering"]) + "; panels by " + line.Trellis.PanelAxis.Expression;
			});
		}
	}
}
