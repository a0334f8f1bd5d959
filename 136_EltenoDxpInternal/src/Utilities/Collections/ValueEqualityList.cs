using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// A list that equals another list holding equal items in the same order, so it can be used as
	/// a key of a dictionary or a hash set.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	public class ValueEqualityList<T> : List<T>
	{
		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (!(obj is ValueEqualityList<T> other) || other.Count != this.Count)
			{
				return false;
			}

			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < this.Count; i++)
			{
				if (!comparer.Equals(this[i], other[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			int hash = 17;
			foreach (T item in this)
			{
				hash = (hash * 31) + (item == null ? 0 : comparer.GetHashCode(item));
			}

			return hash;
		}
	}
}
