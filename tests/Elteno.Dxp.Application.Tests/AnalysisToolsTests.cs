using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.DALDATRO;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Jobs of the menus and tools on the sales table, each run as its menu item runs it (the tool's
	/// Execute, behind the licence check the menu makes), its dialog answered as a user answers it.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class AnalysisToolsTests
	{
		private const string Sales = "Category\tRegion\tSales\tUnits\r\nA\tEast\t10\t1\r\nB\tWest\t20\t2\r\nA\tWest\t30\t3\r\nC\tEast\t40\t4\r\nB\tEast\t50\t5\r\n";

		private static object[] Values(IDataColumn column)
		{
			DataValueCollection values = column.RowValues;
			return Enumerable.Range(0, values.Count).Select(i => values.GetValue(i).HasValidValue ? values.GetValue(i).ValidValue : null).ToArray();
		}

		/// <summary>
		/// Rows added from another source, its columns matched by name as the add-rows prompt matches
		/// them: the table holds its own rows, then the added ones.
		/// </summary>
		[Fact]
		public void AddRows_AppendsTheAddedRows()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				DataTable table = application.Document.Data.Tables.Single();

				application.Document.Transactions.ExecuteTransaction(() => table.AddRows(AnalysisHost.TextSource("Category\tRegion\tSales\tUnits\r\nD\tNorth\t60\t6\r\nE\tSouth\t70\t7\r\n"),
					new AddRowsSettings(new Dictionary<DataColumnSignature, DataColumnSignature>(), new List<DataColumnSignature>(), true)));

				Assert.Equal(7, table.RowCount);
				Assert.Equal(new object[] { "A", "B", "A", "C", "B", "D", "E" }, Values(table.Columns["Category"]));
				Assert.Equal(new object[] { 10, 20, 30, 40, 50, 60, 70 }, Values(table.Columns["Sales"]));
			});
		}

		/// <summary>
		/// Clustering from Table on Sales and Units: a heat map with a row for each table row (its
		/// base row id) and the row dendrogram over the rows' values (each column divided by its
		/// mean), its leaves and merge heights; the heat map draws its cells in their colors.
		/// </summary>
		[Fact]
		public void ClusteringFromTable_GivesTheHeatMapsRowDendrogramAndCells()
		{
			var prompts = new AnalysisHost.Prompts();
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				prompts.Answer = model =>
				{
					var context = (ClusterFromTableToolContext)model;
					context.Measures = new ImmutableList<ColumnExpressionParsed>(new[] { ColumnExpressionParsed.Create("[Sales]", context), ColumnExpressionParsed.Create("[Units]", context) });
					context.ShowRowDendrogram = true;
					return PromptResult.Ok;
				};

				new ClusterFromTableTool().Execute(document);

				HeatMap heatMap = document.Pages.SelectMany(p => p.Visuals).Select(v => v.InternalContent).OfType<HeatMap>().Single();
				Assert.Equal("<baserowid()>", heatMap.YAxis.Expression);
				Assert.True(heatMap.RowDendrogram.DendrogramData.IsValid, heatMap.RowDendrogram.DendrogramData.InvalidCause);
				Assert.Equal(new[] { "1", "2", "3", "4", "5" }, heatMap.RowDendrogram.LeafIdentifiers.Select(k => k.ToString()).ToArray());
				var hierarchy = heatMap.RowDendrogram.DendrogramData.ValidHierarchy;
				Assert.Equal(new[] { 0.471, 0.471, 0.707, 1.179 }, Enumerable.Range(5, 4).Select(i => System.Math.Round(hierarchy.GetNodeHeight(i), 3)).ToArray());

				// Drawn, each row's cells take their value's color on the gradient from Min (blue)
				// through Average to Max (red): Sales 20 and 40 (Units 2 and 4) lie halfway.
				using (var image = new Bitmap(400, 300))
				{
					using (Graphics graphics = Graphics.FromImage(image))
#pragma warning disable CS0618 // the renderer that page exports draw with
						heatMap.Render(graphics, new Rectangle(0, 0, 400, 300));
#pragma warning restore CS0618
					var colors = new HashSet<int>(Enumerable.Range(0, 400 * 300).Select(i => image.GetPixel(i % 400, i / 400).ToArgb()));
					Assert.Contains(Color.FromArgb(0x79, 0x8E, 0xCF).ToArgb(), colors);
					Assert.Contains(Color.FromArgb(0xD5, 0x94, 0x9B).ToArgb(), colors);
				}
			}, prompts: prompts);
		}

		/// <summary>
		/// Regression Modeling: the modeling dialog's OK makes the model's data function over the
		/// table, which runs on the DALDATRO engine (the stand-in, which has no interpreter); the
		/// function's failure is reported as an error notification with the engine's error.
		/// </summary>
		[Fact]
		public void RegressionModeling_RunsItsDataFunctionToTheEnginesError()
		{
			var prompts = new AnalysisHost.Prompts();
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				prompts.Answer = model =>
				{
					var modeling = (PredictiveModelingToolPromptModel)model;
					modeling.ModelingName = "Sales model";
					modeling.ModelingComment = string.Empty;
					modeling.ModelingMethod = ModelingMethod.LinearRegression;
					modeling.SourceTableName = document.Data.Tables.Single().Name;
					modeling.ResponseColumnName = "Sales";
					modeling.ResponseLevel = string.Empty;
					modeling.WeightsColumnName = string.Empty;
					modeling.ModelingFormula = "`Sales` ~ `Units`";
					return PromptResult.Ok;
				};

				new PredictiveRegressionModelingTool().Execute(document);
				// The function runs in the background and reports back on the application thread.
				((HeadlessApplicationThreadBase)ApplicationThread.ApplicationThreadOfCurrentThread).FlushInvocationsQueue(5000);

				Notification error = application.GetService<NotificationService>().Notifications.Single(n => n.NotificationType == NotificationType.Error);
				Assert.Contains("Sales model", error.Title);
				Assert.Contains(Elteno.Dxp.Data.Properties.Resources.DALDATROEngineError, error.Details);
			}, new IAddIn[] { new DALDATROAddIn() }, prompts: prompts);
		}
	}
}
