using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoTiff;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// An image layer places a GeoTIFF by the extent that <see cref="GeoTiffParser"/> reads from
	/// the TIFF tags.
	/// </summary>
	public class GeoTiffParserTests
	{
		[Fact]
		public void GetExtent_ReadsLittleAndBigEndianFilesAlike()
		{
			// The CRS code is looked up in the projection list, a module resource.
			AnalysisHost.Run(application =>
			{
				foreach (bool bigEndian in new[] { false, true })
				{
					using (var stream = new MemoryStream(SmallGeoTiff(bigEndian)))
					{
						GeoTiffExtentData extent = new GeoTiffParser(stream).GetExtent();

						Assert.NotNull(extent);
						Assert.Equal("EPSG:4326", extent.CrsCode);
						Assert.Equal(10d, extent.West);
						Assert.Equal(60d, extent.East);
						Assert.Equal(60d, extent.North);
						Assert.Equal(47.5d, extent.South);
					}
				}
			});
		}

		/// <summary>
		/// A 100 x 50 image, 0.5 by 0.25 degrees a pixel, its top-left corner at (10, 60), in
		/// EPSG:4326; "II" (Intel) or "MM" (Motorola) byte order.
		/// </summary>
		private static byte[] SmallGeoTiff(bool bigEndian)
		{
			var bytes = new List<byte>();
			Action<byte[]> put = b =>
			{
				if (bigEndian)
				{
					Array.Reverse(b);
				}
				bytes.AddRange(b);
			};
			Action<int> u16 = v => put(BitConverter.GetBytes((ushort)v));
			Action<long> u32 = v => put(BitConverter.GetBytes((uint)v));
			Action<double> f64 = v => put(BitConverter.GetBytes(v));

			bytes.AddRange(bigEndian ? new[] { (byte)'M', (byte)'M' } : new[] { (byte)'I', (byte)'I' });
			u16(42);
			u32(8);

			// Five directory entries at 8; their data follows at 8 + 2 + 5 * 12 + 4 = 74.
			u16(5);
			// A single SHORT sits at the start of the 4-byte value field.
			u16(256); u16(3); u32(1); u16(100); u16(0);
			u16(257); u16(3); u32(1); u16(50); u16(0);
			u16(33550); u16(12); u32(3); u32(74);
			u16(33922); u16(12); u32(6); u32(98);
			u16(34735); u16(3); u32(12); u32(146);
			u32(0);

			foreach (double scale in new[] { 0.5, 0.25, 0 })
			{
				f64(scale);
			}
			foreach (double tie in new double[] { 0, 0, 0, 10, 60, 0 })
			{
				f64(tie);
			}
			// Key directory header, then GTModelTypeGeoKey = 2 (geographic) and
			// GeographicTypeGeoKey = 4326.
			foreach (int key in new[] { 1, 1, 0, 2, 1024, 0, 1, 2, 2048, 0, 1, 4326 })
			{
				u16(key);
			}

			return bytes.ToArray();
		}
	}
}
