using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Orders items by their position in a given list: an item earlier in the list compares as
	/// smaller. Items that are not in the list come after all listed ones, in their default order.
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
			int positionX = GetPosition(x);
			int positionY = GetPosition(y);
			if (positionX == int.MaxValue && positionY == int.MaxValue)
			{
				return Comparer<T>.Default.Compare(x, y);
			}

			return positionX.CompareTo(positionY);
		}

		private int GetPosition(T item)
		{
			int position;
			if (item == null || !this.positions.TryGetValue(item, out position))
			{
				return int.MaxValue;
			}

			return position;
		}
	}
}
