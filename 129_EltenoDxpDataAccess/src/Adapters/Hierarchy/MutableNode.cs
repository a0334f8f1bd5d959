using System;
using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters.Hierarchy
{
	/// <summary>
	/// Generic implementation of a mutable node.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	[DataAccessApi]
	[ImmutableObject(false)]
	public abstract class MutableNode<T> : IHierarchyTreeNode<T> where T : MutableNode<T>
	{
		#region private
		private readonly HierarchyChildrenList children;
		private T parent;

		private class HierarchyChildrenList : IList<T>
		{
			private readonly List<T> childList;
			private readonly MutableNode<T> node;

			public HierarchyChildrenList(MutableNode<T> theNode)
			{
				node = theNode;
				childList = new List<T>();
			}


			public int Count => childList.Count;

			public bool IsReadOnly => false;

			public T this[int index]
			{
				get => childList[index];
				set
				{
					// Setting a child also sets its parent. The replaced child keeps its old
					// parent reference.
					value.parent = node.Content;
					childList[index] = value;
				}
			}

			public IEnumerator<T> GetEnumerator()
			{
				return childList.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public void Add(T item)
			{
				item.parent = node.Content;
				childList.Add(item);
			}

			public void Clear()
			{
				foreach (var item in childList)
				{
					item.parent = null;
				}
				childList.Clear();
			}

			public bool Contains(T item)
			{
				return childList.Contains(item);
			}

			public void Sort(Comparison<T> comparison)
			{
				childList.Sort(comparison);
			}

			public void CopyTo(T[] array, int arrayIndex)
			{
				childList.CopyTo(array, arrayIndex);
			}

			public bool Remove(T item)
			{
				// Unlike RemoveAt and Clear, Remove leaves the removed item's parent set.
				return childList.Remove(item);
			}

			public int IndexOf(T item)
			{
				return childList.IndexOf(item);
			}

			public void Insert(int index, T item)
			{
				item.parent = node.Content;
				childList.Insert(index, item);
			}

			public void RemoveAt(int index)
			{
				childList[index].parent = null;
				childList.RemoveAt(index);
			}
		}
		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		protected MutableNode()
		{
			children = new HierarchyChildrenList(this);
		}

		/// <summary>
		/// Children, or empty sequence.
		/// </summary>
		public IEnumerable<T> ChildrenEnumerable => children;

		/// <summary>
		/// Children, or empty collection.
		/// </summary>
		public IList<T> Children => children;

		/// <summary>
		/// Parent, or null if root.
		/// </summary>
		public T Parent
		{
			get => parent;
			// The setter does not update any children list, so it can disagree with the parent's
			// Children.
			set => parent = value;
		}

		///<summary>
		/// Returns the logical depth in the tree.
		/// Root has standard value 0.
		///</summary>
		public int Level
		{
			get
			{
				var count = 0;
				var tmp = Parent;
				while (tmp != null)
				{
					count++;
					tmp = tmp.Parent;
				}

				return count;
			}
		}

		/// <summary>
		/// Display text. Abstract.
		/// </summary>
		public abstract string Text { get; set; }

		/// <summary>
		/// Content
		/// </summary>
		public abstract T Content { get; }

		/// <summary>
		/// Indicates if the node is marked.
		/// </summary>
		public bool IsMarked { get; set; }

		/// <summary>
		/// Indicates if the node should always be expanded, no matter what the search term is.
		/// </summary>
		public bool IsAlwaysExpanded { get; set; }

		/// <summary>
		/// Sorts the children of this node using the provided comparison function.
		/// </summary>
		/// <param name="comparison"></param>
		public void SortChildren(Comparison<T> comparison)
		{
			// The contract is that this is the direct children.
			children.Sort(comparison);
		}
	}
}
