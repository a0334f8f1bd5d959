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
		/// A line chart of Sum(Sales) by Region, a line for each Category, and Line Similarity and
		/// K-means Clustering on it as the chart's menu items run them: each tool through the
		/// client's tool handler, its dialog answered with its OK; any later prompt goes to the
		/// client's own prompt service. Prints the chart's lines, the table's similarity, rank and
		/// cluster columns and the chart's panel axis.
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
					line.Data.MarkingReference = document.Data.Markings.DefaultMarkingReference;
				});
				line.PlotDataModel.EvaluateViews();
				DataView2 view = line.PlotDataModel.View;
				string lines = Values(view.GetColumn("Line_Level0")) + " " + Values(view.GetColumn("X_Level0")) + " " + Values(view.GetColumn("Y"));
				// Line A marked, Line Similarity by Euclidean distance to the marked lines, then K-means.
				document.Transactions.ExecuteTransaction(() => line.Data.MarkingReference.SetSelection(new RowSelection(table.RowCount, new[] { 0, 2 }), table));
				Answer<PromptForm>(dialog =>
				{
					Field<System.Windows.Forms.ComboBox>(All(dialog).OfType<SimilarityDialog>().Single(), "distanceMeasureComboBox").SelectedIndex = 1;
					Field<System.Windows.Forms.Button>(dialog, "okButton").PerformClick();
				});
				application.GetService<IToolHandler>().TryExecute(new LineSimilarityLineChartTool(), line);
				string similarity = Values(table.Columns["Line Similarity"]) + " ranks " + Values(table.Columns["Line Similarity (rank)"]);
				Answer<PromptForm>(dialog =>
				{
					if (All(dialog).OfType<KMeansDialog>().Any())
						Field<System.Windows.Forms.Button>(dialog, "okButton").PerformClick();
					else
						dialog.Close();
				});
				application.GetService<IToolHandler>().TryExecute(new KMeansLineChartTool(), line);
				return "lines " + lines + "; similarity " + similarity + "; clusters " + Values(table.Columns["K-means Clustering"]) + "; panels by " + line.Trellis.PanelAxis.Expression;
			});
		}
	}
}
