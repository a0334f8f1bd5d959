using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A visualization moved to another data table of the document, as the data table control
	/// moves it.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class VisualizationTableChangeTests
	{
		private const string Places = "City\tVisits\r\nSt. Louis\t1\r\nSt Louis\t2\r\nDenver\t3\r\n";

		/// <summary>
		/// A refused move to a table that lacks one of the table's columns keeps the limiting
		/// expression the user wrote.
		/// </summary>
		[Fact]
		public void RefusedTableChange_KeepsTheWhereClause()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Places)));
				Document document = application.Document;
				DataTable places = document.Data.Tables.Single();
				DataTable other = null;
				TablePlot plot = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					other = document.Data.Tables.Add("Cities", AnalysisHost.TextSource("City\r\nBoston\r\n"));
					plot = document.Pages.AddNew("Table").Visuals.AddNew<TablePlot>();
					plot.Data.DataTableReference = places;
					plot.TableColumns.Clear();
					plot.TableColumns.Add(places.Columns["City"]);
					plot.TableColumns.Add(places.Columns["Visits"]);
					plot.Data.WhereClauseExpression = "[Visits] > 1";
				});

				bool changed = true;
				document.Transactions.ExecuteTransaction(() => changed = plot.TryChangeDataTable(other));

				Assert.False(changed);
				Assert.Equal("[Visits] > 1", plot.Data.WhereClauseExpression);
			});
		}
	}
}
