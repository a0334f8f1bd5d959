using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The next and previous table arrows of a visualization's legend.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class DataTableChangeHandlerTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\n";

		/// <summary>
		/// With no table shown in the axis controls, the arrows leave the chart's table as it is.
		/// </summary>
		[Fact]
		public void SelectingTheNextTable_WithNoTableInTheAxisControls_KeepsTheTable()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				BarChart bar = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					bar = document.Pages.AddNew("Bars").Visuals.AddNew<BarChart>();
					bar.Data.DataTableReference = table;
					table.IncludeInAxisControls = false;
				});
				var handler = new DataTableChangeHandler(bar);

				handler.SelectTable(true);
				handler.SelectTable(false);

				Assert.Same(table, bar.Data.DataTableReference);
			});
		}
	}
}
