using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Orders items so that each comes after the items it depends on, and finds circular dependencies.
	/// </summary>
	internal static class TopologicalSort
	{
		/// <summary>
		/// Returns the items that the given item depends on directly.
		/// </summary>
		public delegate IEnumerable<T> DependencyGetter<T>(T item);

		/// <summary>
		/// Orders the items so that every item comes after the items it depends on, directly or
		/// through items outside the list. Items keep their given order where the dependencies allow.
		/// </summary>
		/// <returns>False when the dependencies are circular; <paramref name="sorted"/> is then null.</returns>
		public static bool SortTopologically<T>(IEnumerable<T> items, DependencyGetter<T> getDependencies, out List<T> sorted)
		{
			List<T> input = new List<T>(items);
			HashSet<T> wanted = new HashSet<T>(input);
			List<T> order = new List<T>();
			if (!Visit(input, getDependencies, order))
			{
				sorted = null;
				return false;
			}

			sorted = new List<T>();
			HashSet<T> added = new HashSet<T>();
			foreach (T item in order)
			{
				if (wanted.Contains(item) && added.Add(item))
				{
					sorted.Add(item);
				}
			}

			return true;
		}

		/// <summary>
		/// Gives the items that do not depend on <paramref name="item"/>, directly or through other
		/// items, in dependency order; these can feed <paramref name="item"/> without making a
		/// cycle.
		/// </summary>
		/// <returns>False when the dependencies are circular; <paramref name="nonDependents"/> is then null.</returns>
		public static bool GetNonDependents<T>(T item, IEnumerable<T> items, DependencyGetter<T> getDependencies, ref List<T> nonDependents)
		{
			List<T> sorted;
			if (!SortTopologically(items, getDependencies, out sorted))
			{
				nonDependents = null;
				return false;
			}

			nonDependents = new List<T>();
			foreach (T candidate in sorted)
			{
				if (!DependsOn(candidate, item, getDependencies))
				{
					nonDependents.Add(candidate);
				}
			}

			return true;
		}

		/// <summary>
		/// True when <paramref name="start"/> reaches <paramref name="target"/> by following its
		/// dependencies.
		/// </summary>
		private static bool DependsOn<T>(T start, T target, DependencyGetter<T> getDependencies)
		{
			var comparer = EqualityComparer<T>.Default;
			var seen = new HashSet<T>();
			var pending = new Stack<T>();
			pending.Push(start);
			while (pending.Count > 0)
			{
				IEnumerable<T> dependencies = getDependencies(pending.Pop());
				if (dependencies == null)
				{
					continue;
				}

				foreach (T dependency in dependencies)
				{
					if (dependency == null)
					{
						continue;
					}

					if (comparer.Equals(dependency, target))
					{
						return true;
					}

					if (seen.Add(dependency))
					{
						pending.Push(dependency);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// True when an item, following its dependencies, leads back to itself.
		/// </summary>
		public static bool CircularReferenceExists<T>(IEnumerable<T> items, DependencyGetter<T> getDependencies)
		{
			return !Visit(new List<T>(items), getDependencies, new List<T>());
		}

		/// <summary>
		/// Depth-first walk that appends each reachable item after its dependencies. Returns false
		/// when it meets an item that is still on the walk's path (a cycle).
		/// </summary>
		private static bool Visit<T>(List<T> roots, DependencyGetter<T> getDependencies, List<T> order)
		{
			HashSet<T> done = new HashSet<T>();
			HashSet<T> onPath = new HashSet<T>();
			Stack<KeyValuePair<T, IEnumerator<T>>> stack = new Stack<KeyValuePair<T, IEnumerator<T>>>();
			foreach (T root in roots)
			{
				if (root == null || done.Contains(root))
				{
					continue;
				}

				onPath.Add(root);
				stack.Push(new KeyValuePair<T, IEnumerator<T>>(root, Dependencies(root, getDependencies)));
				while (stack.Count > 0)
				{
					KeyValuePair<T, IEnumerator<T>> top = stack.Peek();
					if (top.Value.MoveNext())
					{
						T dependency = top.Value.Current;
						if (dependency == null || done.Contains(dependency))
						{
							continue;
						}

						if (onPath.Contains(dependency))
						{
							return false;
						}

						onPath.Add(dependency);
						stack.Push(new KeyValuePair<T, IEnumerator<T>>(dependency, Dependencies(dependency, getDependencies)));
					}
					else
					{
						stack.Pop();
						onPath.Remove(top.Key);
						done.Add(top.Key);
						order.Add(top.Key);
					}
				}
			}

			return true;
		}

		private static IEnumerator<T> Dependencies<T>(T item, DependencyGetter<T> getDependencies)
		{
			IEnumerable<T> dependencies = getDependencies(item);
			return (dependencies ?? new T[0]).GetEnumerator();
		}
	}
}
