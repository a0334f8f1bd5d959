/*
 * Checks that the "export png" job reports a byte count and writes bars.png at 320 by 200 pixels,
 * and that the client ended without being killed.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace Elteno.Dxp.Main.Tests
{
	public partial class ClientJobsTests
	{
		[Fact]
		public void PngExport_WritesAnImageOfTheAskedSize_AndTheClientThenEndsByItself()
		{
			Assert.EndsWith(" bytes", run.Result("export png"));
			using (var image = Image.FromFile(Path.Combine(run.Folder, "bars.png")))
				Assert.Equal(new Size(320, 200), image.Size);
			Assert.False(run.Killed, "the client did not end by itself after its main window closed");
		}
	}
}
