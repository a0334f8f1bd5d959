using System;

namespace Composite.Data.Common
{
	/// <summary>
	/// Reads and writes multi-byte values at array indices of a ByteBuffer, in big- or
	/// little-endian order. ByteBuffer maps its logical indices to array indices before calling.
	/// </summary>
	internal static class Bits
	{
		private static long getBytes(ByteBuffer bb, int bi, int count, bool bigEndian)
		{
			long value = 0;
			for (int i = 0; i < count; i++)
			{
				int index = bigEndian ? bi + i : bi + count - 1 - i;
				value = (value << 8) | bb._get(index);
			}
			return value;
		}

		private static void putBytes(ByteBuffer bb, int bi, long x, int count, bool bigEndian)
		{
			for (int i = 0; i < count; i++)
			{
				int index = bigEndian ? bi + count - 1 - i : bi + i;
				bb._put(index, (byte) x);
				x >>= 8;
			}
		}

		public static char getChar(ByteBuffer bb, int bi, bool bigEndian)
		{
			return (char) getBytes(bb, bi, 2, bigEndian);
		}

		public static void putChar(ByteBuffer bb, int bi, char x, bool bigEndian)
		{
			putBytes(bb, bi, x, 2, bigEndian);
		}

		public static short getShort(ByteBuffer bb, int bi, bool bigEndian)
		{
			return (short) getBytes(bb, bi, 2, bigEndian);
		}

		public static void putShort(ByteBuffer bb, int bi, short x, bool bigEndian)
		{
			putBytes(bb, bi, x, 2, bigEndian);
		}

		public static int getInt(ByteBuffer bb, int bi, bool bigEndian)
		{
			return (int) getBytes(bb, bi, 4, bigEndian);
		}

		public static void putInt(ByteBuffer bb, int bi, int x, bool bigEndian)
		{
			putBytes(bb, bi, x, 4, bigEndian);
		}

		public static long getLong(ByteBuffer bb, int bi, bool bigEndian)
		{
			return getBytes(bb, bi, 8, bigEndian);
		}

		public static void putLong(ByteBuffer bb, int bi, long x, bool bigEndian)
		{
			putBytes(bb, bi, x, 8, bigEndian);
		}

		public static float getFloat(ByteBuffer bb, int bi, bool bigEndian)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(getInt(bb, bi, bigEndian)), 0);
		}

		public static void putFloat(ByteBuffer bb, int bi, float x, bool bigEndian)
		{
			putInt(bb, bi, BitConverter.ToInt32(BitConverter.GetBytes(x), 0), bigEndian);
		}

		public static double getDouble(ByteBuffer bb, int bi, bool bigEndian)
		{
			return BitConverter.Int64BitsToDouble(getLong(bb, bi, bigEndian));
		}

		public static void putDouble(ByteBuffer bb, int bi, double x, bool bigEndian)
		{
			putLong(bb, bi, BitConverter.DoubleToInt64Bits(x), bigEndian);
		}
	}
}
