using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Operations;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Columns added to a data table from another table, matched on a key column, as the data layer
	/// works out the columns of the result before it adds them.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class AddColumnsTests
	{
		/// <summary>
		/// An added column whose name the table already has comes under a new name, and the result
		/// holds each name once.
		/// </summary>
		[Fact]
		public void AnAddedColumnWithATakenNameComesUnderANewName()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Key\tValue\r\nA\t1\r\nB\t2\r\n")));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				DataTable added = null;
				document.Transactions.ExecuteTransaction(() =>
					added = document.Data.Tables.Add("Targets", AnalysisHost.TextSource("Key\tValue\r\nA\t10\r\nB\t20\r\n")));
				var map = new Dictionary<DataColumnSignature, DataColumnSignature> { { new DataColumnSignature(table.Columns["Key"]), new DataColumnSignature(added.Columns["Key"]) } };

				AddColumnsImplementation.CalculateResult(new AddColumnsSettings(map, JoinType.LeftOuterJoin, new DataColumnSignature[0]),
					table.Producer.GetViewResult(), added.Producer.GetViewResult(), new PartialDataLoadReport(),
					document.Context.GetService<CxxSession>(), document.Context.GetService<GlobalMethodRegistry>(), document.Data.Properties,
					false, AddColumnsImplementation.CalculationMode.Properties, false, out _, out AddColumnsImplementation.Properties result);

				Assert.Equal(new[] { "Key", "Value", "Value (2)" }, result.ColumnProperties.Select(p => p.Name).ToArray());
			});
		}
	}
}
