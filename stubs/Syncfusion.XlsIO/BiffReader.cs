// A stand-in for Syncfusion.XlsIO.Parser.BiffReader, written from its caller
// (Excel2FileDataSourceFactory): it tells the BIFF version of a binary .xls workbook.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Syncfusion.XlsIO.Parser
{
	/// <summary>Reads the BIFF version of a binary workbook.</summary>
	public static class BiffReader
	{
		/// <summary>
		/// The BIFF version (2 to 8) from the workbook's first BOF record: a compound file's sectors
		/// are searched for a BOF of BIFF5 or BIFF8, a bare stream is read from its start.
		/// Throws <see cref="ExternalException"/> when the stream holds no BOF record.
		/// </summary>
		public static int DetermineBiffVersion(Stream stream)
		{
			var buffer = new MemoryStream();
			stream.Position = 0;
			stream.CopyTo(buffer);
			byte[] bytes = buffer.ToArray();
			if (bytes.Length >= 4)
			{
				// BIFF2, 3 and 4 workbooks are bare record streams: BOF ids 0x0009, 0x0209, 0x0409.
				int id = bytes[0] | (bytes[1] << 8);
				if (id == 0x0009) return 2;
				if (id == 0x0209) return 3;
				if (id == 0x0409) return 4;
			}
			if (BiffSignature.IsCompoundFile(new MemoryStream(bytes)))
			{
				for (int offset = 512; offset + 6 <= bytes.Length; offset += 512)
				{
					if (bytes[offset] == 0x09 && bytes[offset + 1] == 0x08)
					{
						int version = bytes[offset + 4] | (bytes[offset + 5] << 8);
						if (version == 0x0600) return 8;
						if (version == 0x0500) return 5;
					}
				}
			}
			throw new ExternalException("The stream holds no BIFF workbook.");
		}
	}
}

namespace Syncfusion.XlsIO
{
	static class BiffSignature
	{
		static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

		/// <summary>True when the stream starts as an OLE compound file; the position is put back.</summary>
		internal static bool IsCompoundFile(Stream stream)
		{
			long position = stream.Position;
			var head = new byte[8];
			int read = stream.Read(head, 0, 8);
			stream.Position = position;
			if (read < 8) return false;
			for (int i = 0; i < 8; i++)
			{
				if (head[i] != CompoundFileSignature[i]) return false;
			}
			return true;
		}
	}
}
