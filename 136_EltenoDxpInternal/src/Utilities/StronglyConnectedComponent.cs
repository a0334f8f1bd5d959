using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// A set of items that all reach each other through their dependencies.
	/// </summary>
	internal sealed class StronglyConnectedComponent<T> : IEnumerable<T>
	{
		private readonly HashSet<T> items;

		internal StronglyConnectedComponent(IEnumerable<T> items, bool isCyclic)
		{
			this.items = new HashSet<T>(items);
			this.IsCyclic = isCyclic;
		}

		/// <summary>
		/// True when the items depend on each other in a circle: more than one item, or one item that
		/// depends on itself.
		/// </summary>
		public bool IsCyclic { get; }

		/// <summary>The number of items.</summary>
		public int Count => this.items.Count;

		/// <summary>True when the item belongs to this component.</summary>
		public bool Contains(T item)
		{
			return item != null && this.items.Contains(item);
		}

		/// <inheritdoc />
		public IEnumerator<T> GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
