using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Splits a set of items into the groups that are linked by dependencies (in either
	/// direction). The dependencies of every item are read once, in the constructor; items that
	/// are reached only as dependencies join the graph too.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	internal sealed class ConnectedComponents<T> : IEnumerable<ConnectedComponent<T>>
	{
		private readonly List<ConnectedComponent<T>> components = new List<ConnectedComponent<T>>();

		/// <summary>
		/// Builds the connected components of the given items and what they depend on.
		/// </summary>
		/// <param name="items">The items to start from.</param>
		/// <param name="getDependencies">Gives the items an item depends on directly.</param>
		public ConnectedComponents(IEnumerable<T> items, TopologicalSort.DependencyGetter<T> getDependencies)
		{
			var order = new List<T>();
			var dependencies = new Dictionary<T, List<T>>();
			var neighbours = new Dictionary<T, List<T>>();
			var pending = new Queue<T>(items);
			while (pending.Count > 0)
			{
				T item = pending.Dequeue();
				if (item == null || dependencies.ContainsKey(item))
				{
					continue;
				}

				order.Add(item);
				var direct = new List<T>();
				foreach (T dependency in getDependencies(item) ?? new T[0])
				{
					if (dependency == null)
					{
						continue;
					}

					direct.Add(dependency);
					Link(neighbours, item, dependency);
					Link(neighbours, dependency, item);
					pending.Enqueue(dependency);
				}

				dependencies[item] = direct;
			}

			var assigned = new HashSet<T>();
			foreach (T start in order)
			{
				if (!assigned.Add(start))
				{
					continue;
				}

				var members = new List<T>();
				var walk = new Queue<T>();
				walk.Enqueue(start);
				while (walk.Count > 0)
				{
					T item = walk.Dequeue();
					members.Add(item);
					if (neighbours.TryGetValue(item, out List<T> linked))
					{
						foreach (T other in linked)
						{
							if (assigned.Add(other))
							{
								walk.Enqueue(other);
							}
						}
					}
				}

				// Members keep the order in which the items were first met.
				var memberSet = new HashSet<T>(members);
				var ordered = order.FindAll(memberSet.Contains);
				this.components.Add(new ConnectedComponent<T>(ordered, dependencies));
			}
		}

		/// <inheritdoc />
		public IEnumerator<ConnectedComponent<T>> GetEnumerator() => this.components.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		private static void Link(Dictionary<T, List<T>> neighbours, T from, T to)
		{
			if (!neighbours.TryGetValue(from, out List<T> list))
			{
				list = new List<T>();
				neighbours.Add(from, list);
			}

			list.Add(to);
		}
	}
}
