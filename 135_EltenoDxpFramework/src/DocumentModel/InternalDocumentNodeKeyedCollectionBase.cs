using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A document node in the form of a list, supporting key-based retrieval of items. 
	/// </summary>
	[PersistenceVersion(2, 0)]
	[Serializable]
	// Ignore the missing XML comments.
#pragma warning disable 1591
	internal abstract class InternalDocumentNodeKeyedCollectionBase<TKey, TNode> : DocumentNode, IEnumerable<TNode>, IEnumerable
		where TNode : DocumentNode
	{
		/// <summary>
		/// All members forward to this undoable keyed collection, which is the node's only stored
		/// property. Changes through these members therefore go through its undo tracking.
		/// </summary>
		private readonly UndoableKeyedCollection<TKey, TNode> items;
		#region Properties

		#region Count

		/// <summary>
		/// Hides the base member so callers get the item count of this list.
		/// </summary>
		public new int Count
		{
			[DebuggerStepThrough]
			get { return items.Count; }
		}

		#endregion
		#region Item

		/// <summary>
		/// The setter replaces an item by position, and the key lookup is based on the item's key
		/// property.
		/// </summary>
		public new TNode this[int index]
		{
			[DebuggerStepThrough]
			get { return items[index]; }
			[DebuggerStepThrough]
			[ProtectedAttribute]
			internal set { items[index] = value; }
		}

		#endregion
		#region this[key]

		/// <summary>
		/// Lookup uses the key property named by GetKeyPropertyNameCore.
		/// </summary>
		internal TNode this[TKey key]
		{
			[DebuggerStepThrough]
			get { return items[key]; }
		}

		#endregion

		#endregion
		#region Methods

		#region Add

		[ProtectedAttribute]
		internal void Add(TNode node)
		{
			items.Add(node);
		}

		#endregion
		#region AddRange

		/// <summary>
		/// Adds the elements of the specified collection to the end of this collection.
		/// </summary>
		/// <param name="collection">The collection containing the elements to add.</param>
		[DebuggerStepThrough]
		[ProtectedAttribute]
		internal void AddRange(IEnumerable<TNode> collection)
		{
			items.AddRange(collection);
		}
		#endregion
		#region Clear

		[ProtectedAttribute]
		internal void Clear()
		{
			items.Clear();
		}

		#endregion
		#region Contains

		public new bool Contains(TNode node)
		{
			return items.Contains(node);
		}

		#endregion
		#region CopyTo

		internal void CopyTo(TNode[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		#endregion
		#region ContainsKey

		internal bool ContainsKey(TKey key)
		{
			return items.ContainsKey(key);
		}

		#endregion
		#region Find

		internal TNode Find(Predicate<TNode> match)
		{
			return items.Find(match);
		}

		#endregion
		#region Exists

		internal bool Exists(Predicate<TNode> match)
		{
			return items.Exists(match);
		}

		#endregion
		#region FindAll

		internal Collection<TNode> FindAll(Predicate<TNode> match)
		{
			return items.FindAll(match);
		}

		#endregion
		#region GetEnumerator

		public new IEnumerator<TNode> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion
		#region IEnumerable.GetEnumerator

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
		#region IndexOf

		public new int IndexOf(TNode node)
		{
			return items.IndexOf(node);
		}

		#endregion
		#region Insert

		[ProtectedAttribute]
		internal void Insert(int index, TNode node)
		{
			items.Insert(index, node);
		}

		#endregion
		#region InsertRange

		/// <summary>
		/// Inserts the elements of a collection into this collection at a specified index.
		/// </summary>
		/// <param name="index">The index at which to insert the new elements.</param>
		/// <param name="collection">The collection containing the elements to insert.</param>
		[DebuggerStepThrough]
		[ProtectedAttribute]
		internal void InsertRange(int index, IEnumerable<TNode> collection)
		{
			items.InsertRange(index, collection);
		}
		#endregion
		#region TryGetValue

		internal bool TryGetValue(TKey key, out TNode node)
		{
			return items.TryGetValue(key, out node);
		}

		#endregion
		#region Remove

		[ProtectedAttribute]
		internal bool Remove(TNode node)
		{
			return items.Remove(node);
		}

		#endregion
		#region RemoveAt

		[ProtectedAttribute]
		internal void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}
		#endregion
		#region RemoveRange

		/// <summary>
		/// Removes a range of elements from this collection.
		/// </summary>
		/// <param name="index">The zero-based starting index of the range of elements to remove.</param>
		/// <param name="count">The number of elements to remove.</param>
		[DebuggerStepThrough]
		[ProtectedAttribute]
		internal void RemoveRange(int index, int count)
		{
			items.RemoveRange(index, count);
		}
		#endregion
		#region RemoveAll

		[ProtectedAttribute]
		internal void RemoveAll(Predicate<TNode> match)
		{
			items.RemoveAll(match);
		}

		#endregion
		#region ReplaceAll

		/// <summary>
		/// Assigns a new value to this collection, atomically replacing all existing contents.
		/// </summary>
		/// <param name="collection">The new collection of elements to use as the contents.</param>
		[DebuggerStepThrough]
		[ProtectedAttribute]
		internal void ReplaceAll(IEnumerable<TNode> collection)
		{
			items.ReplaceAll(collection);
		}
		#endregion
		#region ToArray

		public new TNode[] ToArray()
		{
			return items.ToArray();
		}

		#endregion
		#region Move

		[ProtectedAttribute]
		internal void Move(int fromIndex, int toIndex)
		{
			items.Move(fromIndex, toIndex);
		}

		#endregion
		#region Sort

		[ProtectedAttribute]
		internal void Sort()
		{
			items.Sort();
		}

		[ProtectedAttribute]
		internal void Sort(Comparison<TNode> comparison)
		{
			items.Sort(comparison);
		}

		[ProtectedAttribute]
		internal void Sort(IComparer<TNode> comparer)
		{
			items.Sort(comparer);
		}

		[ProtectedAttribute]
		internal void Sort(int index, int count, IComparer<TNode> comparer)
		{
			items.Sort(index, count, comparer);
		}

		#endregion

		#endregion
		#region Internal stuff

		/// <summary>
		/// Called from the base constructors before any derived constructor body runs. Overrides
		/// must therefore not depend on fields set in the derived constructor.
		/// </summary>
		protected abstract PropertyName GetKeyPropertyNameCore();

		#region Constructors

		/// <summary>
		/// Internal use only.
		/// </summary>
		[ProtectedAttribute]
		internal InternalDocumentNodeKeyedCollectionBase()
		{
			// The property is created under the Items name and keyed by the derived class's key
			// property.
			CreateProperty(PropertyNames.Items, GetKeyPropertyNameCore(), out this.items);
		}

		/// <summary>
		/// Internal use only.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected InternalDocumentNodeKeyedCollectionBase(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Deserialization must read the same Items name and key property that GetObjectData
			// writes, or saved documents will not load.
			DeserializeProperty(info, context, PropertyNames.Items, GetKeyPropertyNameCore(), out this.items);
		}
		#endregion

		#region GetObjectData

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Only the items property is added here; everything else comes from the base node
			// data.
			SerializeProperty(info, context, this.items);
		}
		#endregion

		#region PropertyNames class
		/// <summary>
		/// Contains all valid property names.
		/// </summary>
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			#region Properties
			#region Items

			/// <summary>
			/// Gets the name of the Items property.
			/// </summary>
			public static readonly PropertyName Items = CreatePropertyName( "Items" );
			#endregion
			#endregion

			#region Constructors
			/// <summary>
			/// Internal use only.
			/// </summary>
			protected PropertyNames()
			{
			}
			#endregion
		}
		#endregion

		#endregion
	}
#pragma warning restore 1591
}
