using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Import;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Quoted fields of a text file, read with the settings of the text import dialog.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class TextImportQuoteTests
	{
		/// <summary>
		/// With the quote escape box left empty, a quoted field ends at its closing quote and the
		/// file is read.
		/// </summary>
		[Fact]
		public void QuotedFieldsAreReadWithNoQuoteEscape()
		{
			DataDocument.Run(document =>
			{
				var settings = new TextDataReaderSettings();
				settings.Separator = ",";
				settings.AddColumnNameRows(new[] { 0 });
				settings.QuoteCharEscape = string.Empty;
				byte[] text = Encoding.UTF8.GetBytes("Name,Count\r\n\"A, B\",1\r\n\"C\",2\r\n");

				DataTable table = DataTableTests.AddTable(document, "T", new TextFileDataSource(new MemoryStream(text), settings));

				Assert.Equal(new[] { "Name", "Count" }, table.Columns.Select(c => c.Name).ToArray());
				Assert.Equal(new object[] { "A, B", "C" }, DataTableTests.Values(table, "Name"));
			});
		}
	}
}
