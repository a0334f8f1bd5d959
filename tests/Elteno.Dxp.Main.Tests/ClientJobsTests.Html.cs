/*
 * Checks the "export html" job of the shared run. Its result lists the three support files, and
 * the written rows.html links its stylesheet and scripts from the rows_Files folder and holds the
 * table's cells. The stylesheet must define the .allCells rule.
 */
using System.IO;
using Xunit;

namespace Elteno.Dxp.Main.Tests
{
	public partial class ClientJobsTests
	{
		[Fact]
		public void HtmlExport_WritesThePageWithItsStyleAndScripts()
		{
			Assert.Equal("compatibility.js,style.css,TableText.js", run.Result("export html"));
			string page = File.ReadAllText(Path.Combine(run.Folder, "rows.html"));
			Assert.Contains("href=\"rows_Files/style.css\"", page);
			Assert.Contains("<script src=\"rows_Files/compatibility.js\"></script>", page);
			Assert.Contains("<script src=\"rows_Files/TableText.js\"></script>", page);
			// The table's rows, cell by cell.
			Assert.Contains(">West</div>", page);
			Assert.Contains(".allCells", File.ReadAllText(Path.Combine(run.Folder, "rows_Files", "style.css")));
		}
	}
}
