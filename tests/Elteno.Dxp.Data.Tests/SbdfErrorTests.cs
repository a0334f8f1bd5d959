using System;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Import;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	[Collection(DataDocument.Collection)]
	public class SbdfErrorTests
	{
		/// <summary>
		/// SBDF data that breaks off inside its table is refused by the engine's import, and no table
		/// is added.
		/// </summary>
		[Fact]
		public void ABrokenSbdfInputIsRefused()
		{
			DataDocument.Run(document =>
			{
				byte[] whole = DataTableTests.SbdfTable(new DateTime(2020, 1, 2)).ToArray();
				var broken = new MemoryStream(whole.Take(whole.Length - 10).ToArray());

				Exception refused = Record.Exception(() => DataTableTests.AddTable(document, "S", new SbdfFileDataSource(broken)));

				Assert.IsAssignableFrom<Elteno.Dxp.Data.Exceptions.ImportException>(refused);
				Assert.Equal(0, document.Data.Tables.Count);
			});
		}
	}
}
