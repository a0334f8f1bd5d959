using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A table visual on the opened data: the rules a user sets on it and the data table it shows.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class TablePlotTests
	{
		private const string Places = "City\tVisits\r\nSt. Louis\t1\r\nSt Louis\t2\r\nDenver\t3\r\n";

		/// <summary>A table plot of the given columns of <paramref name="table"/> on a new page.</summary>
		private static TablePlot AddTablePlot(Document document, DataTable table, params string[] columns)
		{
			TablePlot plot = null;
			document.Transactions.ExecuteTransaction(() =>
			{
				plot = document.Pages.AddNew("Table").Visuals.AddNew<TablePlot>();
				plot.Data.DataTableReference = table;
				plot.TableColumns.Clear();
				foreach (string column in columns)
				{
					plot.TableColumns.Add(table.Columns[column]);
				}
			});
			return plot;
		}

		/// <summary>
		/// A rule "City is equal to St. Louis" that hides what it matches hides that row only: the
		/// dot is compared as a dot, not as a pattern.
		/// </summary>
		[Fact]
		public void EqualStringRuleHidesTheRowWithThatText()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Places)));
				Document document = application.Document;
				TablePlot plot = AddTablePlot(document, document.Data.Tables.Single(), "City", "Visits");
				Assert.Equal(3, plot.PlotDataModel.View.GetRowCount());

				Assert.True(plot.TryGetFilterRules(out FilterRuleCollection rules));
				document.Transactions.ExecuteTransaction(() =>
					rules.AddStringRule("[City]", StringComparisonOperator.Equal, ConditionValue.CreateLiteral("St. Louis"), true));

				Assert.Equal(2, plot.PlotDataModel.View.GetRowCount());
			});
		}

		/// <summary>
		/// Moving the table to a data table that lacks one of its columns is refused, and the table
		/// keeps every column of the table it shows.
		/// </summary>
		[Fact]
		public void ChangeToATableWithoutAllColumnsKeepsTheOldColumns()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Places)));
				Document document = application.Document;
				DataTable places = document.Data.Tables.Single();
				DataTable other = null;
				document.Transactions.ExecuteTransaction(() =>
					other = document.Data.Tables.Add("Cities", AnalysisHost.TextSource("City\r\nBoston\r\n")));
				TablePlot plot = AddTablePlot(document, places, "City", "Visits");

				bool changed = true;
				document.Transactions.ExecuteTransaction(() => changed = plot.TryChangeDataTable(other));

				Assert.False(changed);
				Assert.Same(places, plot.Data.DataTableReference);
				Assert.Same(places.Columns["City"], plot.TableColumns[0].DataColumn);
				Assert.Same(places.Columns["Visits"], plot.TableColumns[1].DataColumn);
			});
		}
	}
}
