using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A document node that holds an undoable list of references to document nodes owned elsewhere in
	/// the document. Unlike <see cref="DocumentNodeList{T}"/> the items are not children of this node:
	/// a referenced node that is detached from the document is dropped from the list.
	/// </summary>
	/// <typeparam name="T">The type of the referenced nodes.</typeparam>
	[Serializable]
	[PersistenceVersion(2, 0)]
	public abstract class DocumentNodeCrossReferenceList<T> : DocumentNode, IList<T> where T : DocumentNode
	{
		private readonly UndoableCrossReferenceList<T> items;

		/// <summary>
		/// Creates an empty list.
		/// </summary>
		protected DocumentNodeCrossReferenceList()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		protected DocumentNodeCrossReferenceList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Gets the number of referenced nodes.
		/// </summary>
		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Gets or sets the referenced node at the given index.
		/// </summary>
		public T this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Adds a reference to the node at the end of the list.
		/// </summary>
		public void Add(T item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Adds references to the nodes, in order, at the end of the list.
		/// </summary>
		public void AddRange(IEnumerable<T> collection)
		{
			// The nodes are copied first, so a list can be added to itself.
			foreach (T item in new List<T>(collection))
			{
				items.Add(item);
			}
		}

		/// <summary>
		/// Inserts a reference to the node at the given index.
		/// </summary>
		public void Insert(int index, T item)
		{
			items.Insert(index, item);
		}

		/// <summary>
		/// Removes all references.
		/// </summary>
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Removes the first reference to the node; returns false when the list holds none.
		/// </summary>
		public bool Remove(T item)
		{
			return items.Remove(item);
		}

		/// <summary>
		/// Removes the reference at the given index.
		/// </summary>
		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		/// <summary>
		/// Tells whether the list refers to the node.
		/// </summary>
		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		/// <summary>
		/// Gets the index of the first reference to the node, or -1.
		/// </summary>
		public int IndexOf(T item)
		{
			return items.IndexOf(item);
		}

		/// <summary>
		/// Gets the referenced nodes that match the predicate, in list order.
		/// </summary>
		public List<T> FindAll(Predicate<T> match)
		{
			var result = new List<T>();
			foreach (T item in items)
			{
				if (match(item))
				{
					result.Add(item);
				}
			}

			return result;
		}

		/// <summary>
		/// Copies the referenced nodes into the array, starting at the given index.
		/// </summary>
		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Enumerates the referenced nodes in list order.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>
		/// Handles serialization.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}

		/// <summary>
		/// Contains <see cref="PropertyName"/> objects for all properties
		/// in a <see cref="DocumentNodeCrossReferenceList{T}"/> class.
		/// </summary>
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The name of the list of references.
			/// </summary>
			public static readonly PropertyName Items = CreatePropertyName(nameof(Items));
		}
	}
}
