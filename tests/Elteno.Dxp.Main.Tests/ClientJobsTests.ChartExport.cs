using System.IO;
using System.Text;
using Xunit;

namespace Elteno.Dxp.Main.Tests
{
	public partial class ClientJobsTests
	{
		[Fact]
		public void PdfExport_OfABarChartPage_WritesAPdfPage()
		{
			Assert.EndsWith(" bytes", run.Result("export chart pdf"));
			byte[] pdf = File.ReadAllBytes(Path.Combine(run.Folder, "chart.pdf"));
			string text = Encoding.ASCII.GetString(pdf);
			Assert.StartsWith("%PDF-", text);
			Assert.Contains("/Type /Page", text);
		}
	}
}
