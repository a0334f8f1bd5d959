using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	[Collection(AnalysisHost.Collection)]
	public class DocumentTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		[Fact]
		public void Smoke()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				AppDomain.CurrentDomain.FirstChanceException += (s, e) => Console.WriteLine("FIRST " + e.Exception.GetType().Name + ": " + e.Exception.Message + "\n" + new System.Diagnostics.StackTrace(1, false).ToString().Split(new[] { "\n" }, StringSplitOptions.None).Take(12).Aggregate((a, b) => a + "\n" + b));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				Console.WriteLine("pages " + document.Pages.Count + " visuals " + string.Join(",", document.Pages.SelectMany(p => p.Visuals).Select(v => v.TypeId.Name)));
				BarChart bar = null;
				Page page = null;
				try { document.Transactions.ExecuteTransaction(() => { try { page = document.Pages.AddNew("Bars"); } catch (Exception e) { Console.WriteLine("INNER " + e); throw; } }); }
				catch (Elteno.Dxp.Framework.Commands.RollbackException e) { Console.WriteLine("ORIG " + e.OriginalException); throw; }
				Console.WriteLine("page added");
				document.Transactions.ExecuteTransaction(() => { try { bar = page.Visuals.AddNew<BarChart>(); } catch (Exception e) { Console.WriteLine("INNER " + e); throw; } });
				Console.WriteLine("bar added");
				document.Transactions.ExecuteTransaction(() =>
				{ try {
					bar.Data.DataTableReference = table;
					bar.XAxis.Expression = "<[Category]>";
					bar.YAxis.Expression = "Sum([Value])";
				} catch (Exception e) { Console.WriteLine("INNER " + e); throw; } });
				var view = bar.PlotDataModel.View;
				view.ForceComputation();
				Console.WriteLine("rows " + view.GetRowCount());
				foreach (var n in view.GetColumnNames()) { var c = view.GetColumn(n); Console.WriteLine(n + ": " + string.Join(",", Enumerable.Range(0, c.RowValues.Count).Select(i => c.RowValues.GetValue(i).HasValidValue ? c.RowValues.GetValue(i).ValidValue : "-"))); }
			});
		}
	}
}
