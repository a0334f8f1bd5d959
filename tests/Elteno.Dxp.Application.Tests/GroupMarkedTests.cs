using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The Group Marked tool groups the marked categories of a visualization's axis into a new
	/// grouped column (<see cref="GroupMarkedModel.TryGroup(int, string)"/>).
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class GroupMarkedTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		[Fact]
		public void TryGroup_OnAGroupedColumn_EditsThatColumn()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				DataMarkingSelection marking = document.Data.Markings.DefaultMarkingReference;
				BarChart bar = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					bar = document.Pages.AddNew("Bars").Visuals.AddNew<BarChart>();
					bar.Data.DataTableReference = table;
					bar.Data.MarkingReference = marking;
					bar.XAxis.Expression = "<[Category]>";
					bar.YAxis.Expression = "Sum([Value])";
				});
				int columnCount = table.Columns.Count;

				// The user marks A and groups it, then marks B and groups it as well.
				document.Transactions.ExecuteTransaction(() => marking.SetSelection(new RowSelection(5, new[] { 0, 2 }), table));
				bar.PlotDataModel.EvaluateViews();
				Assert.True(new GroupMarkedModel(bar).TryGroup(0, "First", out DataColumn grouped));
				document.Transactions.ExecuteTransaction(() => marking.SetSelection(new RowSelection(5, new[] { 1, 4 }), table));
				bar.PlotDataModel.EvaluateViews();
				Assert.True(new GroupMarkedModel(bar).TryGroup(0, "Second", out DataColumn regrouped));

				Assert.Same(grouped, regrouped);
				Assert.Equal(columnCount + 1, table.Columns.Count);
			});
		}
	}
}
