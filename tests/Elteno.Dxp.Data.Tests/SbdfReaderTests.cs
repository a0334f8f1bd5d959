using System;
using System.IO;
using Elteno.Dxp.Data.Import;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The SBDF row reader on a table that starts inside a longer stream.
	/// </summary>
	public class SbdfReaderTests
	{
		/// <summary>A reader on a table that follows other bytes in its stream reads it again from the start after Reset.</summary>
		[Fact]
		public void ATableAfterOtherBytesIsReadAgainAfterReset()
		{
			var stream = new MemoryStream();
			stream.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);
			DataTableTests.SbdfTable(new DateTime(2020, 1, 2)).CopyTo(stream);
			stream.Position = 5;

			using (var reader = new SbdfDataRowReader(stream, new PartialDataLoadReport(), null))
			{
				while (reader.MoveNext())
				{
				}
				reader.Reset();

				Assert.True(reader.MoveNext());
				Assert.Equal("a", reader.Columns[0].Cursor.CurrentDataValue.ValidValue);
			}
		}
	}
}
