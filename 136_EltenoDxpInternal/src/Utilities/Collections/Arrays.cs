using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// Array sizing helpers.
	/// </summary>
	internal static class Arrays
	{
		/// <summary>
		/// The size, in bytes, from which the runtime puts an array on the large object heap.
		/// </summary>
		internal const int LargeObjectHeapThreshold = 85000;

		/// <summary>
		/// The largest length of a <typeparamref name="T"/>[] that stays off the large object
		/// heap; <paramref name="example"/> only gives the element type (it may be null).
		/// </summary>
		internal static int MaximumLengthNotOnLargeObjectHeap<T>(T example)
		{
			return (LargeObjectHeapThreshold - 3 * IntPtr.Size) / ElementSize(typeof(T));
		}

		/// <summary>
		/// Whether the two arrays hold equal elements (by Equals) in the same order; two null
		/// arrays are equal, a null and a non-null array are not.
		/// </summary>
		internal static bool AllElementsAreEqual<T>(T[] first, T[] second)
		{
			if (ReferenceEquals(first, second))
			{
				return true;
			}
			if (first == null || second == null || first.Length != second.Length)
			{
				return false;
			}
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < first.Length; i++)
			{
				if (!comparer.Equals(first[i], second[i]))
				{
					return false;
				}
			}
			return true;
		}

		private static int ElementSize(Type type)
		{
			if (!type.IsValueType)
			{
				return IntPtr.Size;
			}
			if (type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte))
			{
				return 1;
			}
			if (type == typeof(char))
			{
				return 2;
			}
			if (type.IsEnum)
			{
				return ElementSize(Enum.GetUnderlyingType(type));
			}
			try
			{
				return Math.Max(1, Marshal.SizeOf(type));
			}
			catch (ArgumentException)
			{
				// Not marshalable (e.g. a generic struct): count it as a reference-sized element
				// per field.
				return Math.Max(IntPtr.Size, type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Length * IntPtr.Size);
			}
		}
	}
}
