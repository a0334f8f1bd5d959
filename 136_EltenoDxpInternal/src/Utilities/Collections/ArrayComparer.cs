using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// Compares arrays by content: two arrays are equal when they have the same length and equal
	/// elements at each position, so equal keys held in different arrays find each other.
	/// </summary>
	/// <typeparam name="T">The element type.</typeparam>
	internal sealed class ArrayComparer<T> : IEqualityComparer<T[]>
	{
		private readonly IEqualityComparer<T> elementComparer = EqualityComparer<T>.Default;

		/// <summary>
		/// Tells whether the two arrays hold equal elements in the same order.
		/// </summary>
		public bool Equals(T[] x, T[] y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}

			if (x == null || y == null || x.Length != y.Length)
			{
				return false;
			}

			for (int i = 0; i < x.Length; i++)
			{
				if (!elementComparer.Equals(x[i], y[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Combines the hash codes of the elements, so arrays that are equal by content get the
		/// same hash code.
		/// </summary>
		public int GetHashCode(T[] array)
		{
			if (array == null)
			{
				return 0;
			}

			unchecked
			{
				int hash = 17;
				foreach (T element in array)
				{
					hash = hash * 31 + (element == null ? 0 : elementComparer.GetHashCode(element));
				}

				return hash;
			}
		}
	}
}
