/*
 * Static helpers: a logical right shift for ints, a byte-to-sbyte array copy, an array wipe and a
 * Windows check computed once.
 */
using System;
using System.Runtime.CompilerServices;

namespace Composite.Data.Common
{
	internal static class SupportClass
	{

		/// <summary>
		/// Shifts in zeros like an unsigned shift. For a negative number, adding 2 &lt;&lt; ~bits
		/// clears the sign-filled top bits: -16 with bits 2 gives -4 + 0x40000000 = 0x3FFFFFFC.
		/// </summary>
		public static int URShift(int number, int bits)
		{
			if (number >= 0)
				return number >> bits;
			else
				return ((number >> bits) + (2 << ~bits));
		}

		/// <summary>
		/// Keeps each byte's bit pattern, so 200 becomes -56; null input gives null.
		/// </summary>
		public static sbyte[] ToSByteArray(byte[] byteArray)
		{
			sbyte[] sbyteArray = null;
			if (byteArray != null)
			{
				sbyteArray = new sbyte[byteArray.Length];
				for (int index = 0; index < byteArray.Length; index++)
					sbyteArray[index] = (sbyte)byteArray[index];
			}
			return sbyteArray;
		}

		/// <summary>
		/// Zeros every element in place; a null array is ignored.
		/// </summary>
		public static Action<Array> WipeArray = (array) => {
			if (array != null)
				Array.Clear(array, 0, array.Length);
		};

		public static Boolean IsWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);

	}
}
