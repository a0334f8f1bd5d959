// Part of the stand-in for Syncfusion.Pdf: zlib streams (RFC 1950) for the PDF FlateDecode filter.
using System.IO;
using System.IO.Compression;

namespace Syncfusion.Pdf.Graphics
{
	internal static class Zlib
	{
		public static byte[] Compress(byte[] data)
		{
			using (var output = new MemoryStream())
			{
				output.WriteByte(0x78);
				output.WriteByte(0x9C);
				using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
				{
					deflate.Write(data, 0, data.Length);
				}
				uint a = 1, b = 0;
				foreach (var value in data)
				{
					a = (a + value) % 65521;
					b = (b + a) % 65521;
				}
				uint adler = (b << 16) | a;
				output.WriteByte((byte)(adler >> 24));
				output.WriteByte((byte)(adler >> 16));
				output.WriteByte((byte)(adler >> 8));
				output.WriteByte((byte)adler);
				return output.ToArray();
			}
		}
	}
}
