using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Orders items by their position in a given list: an item earlier in the list compares as
	/// smaller. An item that is not in the list is an error.
	/// </summary>
	internal sealed class OrderedListComparer<T> : IComparer<T>
	{
		private readonly Dictionary<T, int> positions = new Dictionary<T, int>();

		public OrderedListComparer(IEnumerable<T> orderedItems)
		{
			foreach (T item in orderedItems)
			{
				this.positions.Add(item, this.positions.Count);
			}
		}

		public int Compare(T x, T y)
		{
			return GetPosition(x).CompareTo(GetPosition(y));
		}

		private int GetPosition(T item)
		{
			int position;
			if (!this.positions.TryGetValue(item, out position))
			{
				throw new ArgumentException("The item is not in the list of ordered items.", "item");
			}

			return position;
		}
	}
}
