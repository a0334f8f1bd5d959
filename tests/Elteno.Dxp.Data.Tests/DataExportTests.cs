using System.IO;
using System.Text;
using Elteno.Dxp.Data.Export;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A table's rows exported by the data writers, as the export of a table's data writes them.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class DataExportTests
	{
		/// <summary>An export of no rows (say, of the marked rows when none is marked) is the header alone.</summary>
		[Fact]
		public void AnExportOfNoRowsWritesOnlyTheHeader()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource("Name\tCount\r\nA\t1\r\nB\t2\r\n"));
				var stream = new MemoryStream();

				new SpreadsheetDataWriter(new UTF8Encoding(false), ',').Write(stream, table, new int[0], new[] { "Name", "Count" });

				Assert.Equal("Name,Count", Encoding.UTF8.GetString(stream.ToArray()));
			});
		}
	}
}
