using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// One group of items linked by dependencies, as found by <see cref="ConnectedComponents{T}"/>.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	internal sealed class ConnectedComponent<T>
	{
		private readonly List<T> items;

		private readonly Dictionary<T, List<T>> dependencies;

		internal ConnectedComponent(List<T> items, Dictionary<T, List<T>> dependencies)
		{
			this.items = items;
			this.dependencies = dependencies;
		}

		/// <summary>
		/// Gets the items of the group.
		/// </summary>
		public IList<T> Items => this.items;

		/// <summary>
		/// Gets a new queue of the items, each after the items it depends on. When the
		/// dependencies are circular the items come in the order they were first met.
		/// </summary>
		public Queue<T> GetTopologicalSortedQueue()
		{
			TopologicalSort.DependencyGetter<T> getter = item => this.dependencies.TryGetValue(item, out List<T> direct) ? direct : null;
			return TopologicalSort.SortTopologically(this.items, getter, out List<T> sorted)
				? new Queue<T>(sorted)
				: new Queue<T>(this.items);
		}
	}
}
