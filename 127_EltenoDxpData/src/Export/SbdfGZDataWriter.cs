/*
 * Writes the same SBDF content as SbdfDataWriter, but routes it through a GZip stream at
 * CompressionLevel.Fastest. It passes false to the base constructor, which is the argument the
 * SBDF factory fills from ExportRleSbdf.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Elteno.Dxp.Data.Export
{
	internal class SbdfGzDataWriter : SbdfDataWriter
	{
		public SbdfGzDataWriter()
			: base(false)
		{
		}

		protected override void WriteCore(Stream stream, DataTable dataTable, IEnumerable<int> rowIndexes,
			IEnumerable<string> columnNames)
		{
			// leaveOpen is true, so disposing the GZip stream at the end of the using block
			// finishes the compressed data but leaves the caller's stream open.
			using (var gzipStream = new GZipStream(stream, CompressionLevel.Fastest, true))
			{
				base.WriteCore(gzipStream, dataTable, rowIndexes, columnNames);
				gzipStream.Flush();
				// flush the underlying stream buffer
				stream.Flush();
			}
		}

		protected override void WriteCore(Stream stream, DataRowReader dataRowReader, DataRowReaderColumnCollection columns)
		{
			using (var gzipStream = new GZipStream(stream, CompressionLevel.Fastest, true))
			{
				base.WriteCore(gzipStream, dataRowReader, columns);
				gzipStream.Flush();
				// flush the underlying stream buffer
				stream.Flush();
			}
		}
	}
}
