/*
 * Checks that a HybridStream, created with 100 as its first argument, places a byte written after
 * a seek beyond its length at that position and fills the gap with zeros, both for a seek to 20
 * and for a seek to 150 followed by a write back at 50.
 */
using Elteno.Dxp.Internal.Utilities;
using Xunit;

namespace Elteno.Dxp.Internal.Tests
{
	public class HybridStreamTests
	{
		[Fact]
		public void WriteAfterSeekPastTheEndLandsAtThePosition()
		{
			using (var stream = new HybridStream(100, "hst"))
			{
				stream.Write(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 0, 10);
				stream.Position = 5;
				stream.Position = 20;
				stream.WriteByte(42);

				var bytes = stream.GetBuffer();
				// Length 21 is position 20 plus the one byte written there, and bytes 10 to 19
				// were never written, so they read as zero.
				Assert.Equal(21, bytes.Length);
				Assert.Equal(6, bytes[5]);
				Assert.Equal(0, bytes[10]);
				Assert.Equal(42, bytes[20]);
			}
		}

		[Fact]
		public void WritesAfterSeekPastTheMemoryLimitLandAtTheirPositions()
		{
			using (var stream = new HybridStream(100, "hst"))
			{
				stream.Write(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 0, 10);
				stream.Position = 150;
				stream.WriteByte(42);
				stream.Position = 50;
				stream.WriteByte(7);

				var bytes = stream.GetBuffer();
				Assert.Equal(151, bytes.Length);
				Assert.Equal(10, bytes[9]);
				Assert.Equal(0, bytes[10]);
				Assert.Equal(7, bytes[50]);
				Assert.Equal(42, bytes[150]);
			}
		}
	}
}
