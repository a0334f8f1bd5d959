using System;
using System.IO;
using System.Linq;
using Elteno.Dxp.Application.Filters;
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
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				FilteringScheme scheme = document.FilteringSchemes.DefaultFilteringSchemeReference;
				Filter filter = null;
				document.Transactions.ExecuteTransaction(() => filter = scheme[table].AddNewFilter(FilterTypeIdentifiers.RangeFilter, table.Columns["Value"]));
				Console.WriteLine("FILTER " + filter?.TypeId.Name);
				RangeFilter range = filter.As<RangeFilter>();
				Console.WriteLine("RANGE " + range?.ValueRange);
				document.Transactions.ExecuteTransaction(() => range.ValueRange = new ValueRange(2, 4));
				log4net.Config.BasicConfigurator.Configure();
				var sel = scheme.FilteringSelectionReference.GetSelection(table);
				Console.WriteLine("ROWS " + string.Join(",", sel.AsIndexSet().ToArray()));
			});
		}
	}
}
