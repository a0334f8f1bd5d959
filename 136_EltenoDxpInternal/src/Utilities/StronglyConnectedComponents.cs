/*
 * Runs Tarjan's depth-first search from each given item that is not yet indexed, and adds each
 * strongly connected component to the list as soon as its root finishes. This makes the list come
 * out in dependency order, and enumeration just replays it. The index, lowLink, stack and onStack
 * fields hold the search state that the recursive Connect shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// The strongly connected components (Tarjan) of the graph made by the given items and all the
	/// items reachable from them through their dependencies. A component comes after the components
	/// it depends on.
	/// </summary>
	internal sealed class StronglyConnectedComponents<T> : IEnumerable<StronglyConnectedComponent<T>>
	{
		private readonly List<StronglyConnectedComponent<T>> components = new List<StronglyConnectedComponent<T>>();
		private readonly TopologicalSort.DependencyGetter<T> getDependencies;
		private readonly Dictionary<T, int> index = new Dictionary<T, int>();
		private readonly Dictionary<T, int> lowLink = new Dictionary<T, int>();
		private readonly HashSet<T> onStack = new HashSet<T>();
		private readonly Stack<T> stack = new Stack<T>();
		private int nextIndex;

		/// <summary>
		/// Finds the components of the graph reachable from the items.
		/// </summary>
		public StronglyConnectedComponents(IEnumerable<T> items, TopologicalSort.DependencyGetter<T> getDependencies)
		{
			this.getDependencies = getDependencies ?? throw new ArgumentNullException(nameof(getDependencies));
			foreach (T item in items)
			{
				// Null items are skipped, and items already reached from an earlier item are not
				// searched again.
				if (item != null && !this.index.ContainsKey(item))
				{
					this.Connect(item);
				}
			}
		}

		private void Connect(T item)
		{
			this.index[item] = this.nextIndex;
			this.lowLink[item] = this.nextIndex;
			this.nextIndex++;
			this.stack.Push(item);
			this.onStack.Add(item);
			bool selfLoop = false;

			// A null dependency list counts as none.
			foreach (T dependency in this.getDependencies(item) ?? new T[0])
			{
				if (dependency == null)
				{
					continue;
				}

				// A single item that depends on itself is still a cycle, which counting members
				// alone would miss.
				if (EqualityComparer<T>.Default.Equals(dependency, item))
				{
					selfLoop = true;
				}

				if (!this.index.ContainsKey(dependency))
				{
					this.Connect(dependency);
					this.lowLink[item] = Math.Min(this.lowLink[item], this.lowLink[dependency]);
				}
				else if (this.onStack.Contains(dependency))
				{
					// A dependency still on the stack belongs to the unfinished component, so its
					// index lowers this item's lowLink; one already placed in a component is
					// ignored.
					this.lowLink[item] = Math.Min(this.lowLink[item], this.index[dependency]);
				}
			}

			// Equal values mark this item as a root, so it and everything pushed above it form one
			// component. For A and B depending on each other, B gets lowLink 0 from A, and A then
			// pops both.
			if (this.lowLink[item] == this.index[item])
			{
				List<T> members = new List<T>();
				T member;
				do
				{
					member = this.stack.Pop();
					this.onStack.Remove(member);
					members.Add(member);
				}
				while (!EqualityComparer<T>.Default.Equals(member, item));

				this.components.Add(new StronglyConnectedComponent<T>(members, members.Count > 1 || selfLoop));
			}
		}

		/// <inheritdoc />
		public IEnumerator<StronglyConnectedComponent<T>> GetEnumerator()
		{
			return this.components.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
