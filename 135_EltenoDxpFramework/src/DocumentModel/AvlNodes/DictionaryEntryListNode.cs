/*
 * Holds the entries of one dictionary tree node as a singly linked chain of key/value nodes that
 * share one integer search key. Lookup, removal and replacement walk the chain recursively through
 * Next and match keys with Object.Equals, so two null keys match. An entry node owns its value
 * while the value is in the chain. Remove, Clear and Set hand displaced values back to the
 * UndoableNode passed in, and the constructor and Set take new values away from their previous
 * owner. Serialization writes key, value and successor, and the deserialization constructor
 * rebuilds the fields and owner links directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.AvlNodes
{
	/// <summary>
	/// A node in the linked list of key-value pairs. The key-value pairs are unique for the
	/// whole key range, across all DictionaryTreeNode nodes, so one list of valueNodes is enough.
	/// The entries are linked within a DictionaryTreeNode node for common (integer hash) key.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Serializable]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "It is the hierarchy that is complex, not the class.")]
	internal class DictionaryEntryListNode<TKey, TValue> : AvlNode
	{
		private TKey key;
		private TValue value;
		private DictionaryEntryListNode<TKey, TValue> next;


		/// <summary>
		/// Each accessor reads through the session-override getter. A setter writes the backing
		/// field only when the matching override setter returns false.
		/// </summary>
		private TKey Key { get { return GetAvlNodeKeySessionOverride(key); } set { if (!SetAvlNodeKeySessionOverride(value)) key = value; } }
		private TValue Value { get { return GetAvlNodeValueSessionOverride(value); } set { if (!SetAvlNodeValueSessionOverride(value)) this.value = value; AddAvlNodeAsOwnerToItem(value); } }
		/// <summary>
		/// Linking a successor also records this node as its owner and drops this node's snapshot,
		/// so every relink made by Remove goes through here.
		/// </summary>
		private DictionaryEntryListNode<TKey, TValue> Next { get { return GetAvlNodeOtherChildSessionOverride(next); } set { if (!SetAvlNodeOtherChildSessionOverride(value)) next = value; if (value != null) value.SetOwnerOfAvlNode(this); DropSnapshotOfThisAvlNode(); } }


		#region Construction

		internal DictionaryEntryListNode(UndoableCollectionNode undoableCollectionNode, TKey key, TValue value, DictionaryEntryListNode<TKey, TValue> next) : base(undoableCollectionNode)
		{
			this.Next = next;
			this.Key = key;
			// The collection node stops owning the value before the Value setter makes this list
			// node its owner, so ownership moves instead of being held twice.
			undoableCollectionNode.UndoableNodeInternals.RemoveUndoableNodeAsOwnerToItem(value);
			this.Value = value;
		}

		#endregion

		internal bool ContainsKey(TKey key)
		{
			return Object.Equals(this.Key, key) || ((this.Next != null) && this.Next.ContainsKey(key));
		}

		internal bool TryGetValue(TKey key, out TValue value)
		{
			if (Object.Equals(this.Key, key))
			{
				value = this.Value;
				return true;
			}
			else
			{
				if (this.Next != null)
					return this.Next.TryGetValue(key, out value);
				else
				{
					value = default(TValue);
					return false;
				}
			}
		}

		/// <summary>
		/// Returns the new head of the chain that starts here, and the caller stores it back as its
		/// Next or ValueListNode. For A-&gt;B-&gt;C, removing B sets A.Next to C and returns A,
		/// removing A returns B, and removing the only entry returns null.
		/// </summary>
		internal DictionaryEntryListNode<TKey, TValue> Remove(TKey key, UndoableNode owner)
		{
			if (Object.Equals(this.Key, key))
			{
				RemoveAvlNodeAsOwnerToItem(this.Value);
				owner.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(this.Value);
				// The successor is read before this node is detached, and it becomes the
				// replacement returned to the caller.
				var next = this.Next;
				this.DetachAvlNode();
				return next;
			}
			else
			{
				if (this.Next != null)
				{
					this.Next = this.Next.Remove(key, owner);
					return this;
				}
				else
					throw new ArgumentException("The key does not exist in the collection.");
			}
		}

		internal void Clear(UndoableNode owner)
		{
			RemoveAvlNodeAsOwnerToItem(this.Value);
			owner.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(this.Value);
			if (this.Next != null)
				this.Next.Clear(owner);
			this.DetachAvlNode();
		}

		/// <summary>
		/// Replaces the value of an existing key and returns the old value. The new value passes
		/// from owner to this node and the old value passes back to owner. An absent key throws
		/// ArgumentException at the tail.
		/// </summary>
		internal TValue Set(TKey key, TValue value, UndoableNode owner)
		{
			TValue oldValue;
			if (Object.Equals(this.Key, key))
			{
				oldValue = this.Value;
				owner.UndoableNodeInternals.RemoveUndoableNodeAsOwnerToItem(value);
				this.Value = value;
				RemoveAvlNodeAsOwnerToItem(oldValue);
				owner.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(oldValue);
			}
			else
			{
				if (this.Next != null)
				{
					oldValue = this.Next.Set(key, value, owner);
				}
				else
					throw new ArgumentException("The key does not exist in the collection.");
			}
			// Runs at every node on the path from the head to the match, not only at the matching
			// node.
			DropSnapshotOfThisAvlNode();
			return oldValue;
		}

		internal override void ForEachChild(Action<Node> action, bool includeFrozen)
		{
			var valueAsDocumentNode = this.Value as DocumentNode;
			if (valueAsDocumentNode != null)
				action(valueAsDocumentNode);
			if (this.Next != null)
				action(this.Next);
		}


		#region Deserialization

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Key", this.Key, typeof(TKey));
			info.AddValue("Value", this.Value, typeof(TValue));
			info.AddValue("Next", this.Next, typeof(DictionaryEntryListNode<TKey, TValue>));
		}

		// Needed by serialization.
		protected DictionaryEntryListNode(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Fields are assigned directly, bypassing the property setters, so deserializing
			// transfers no ownership and drops no snapshot.
			this.key = (TKey)info.GetValue("Key", typeof(TKey));
			this.value = (TValue)info.GetValue("Value", typeof(TValue));
			this.next = (DictionaryEntryListNode<TKey, TValue>)info.GetValue("Next", typeof(DictionaryEntryListNode<TKey, TValue>));
			// Restore reference count on children.
			var valueAsDocumentNode = this.value as DocumentNode;
			if (valueAsDocumentNode != null)
				valueAsDocumentNode.NodeInternals.AddOwner(this);
			if (this.next != null)
				this.next.NodeInternals.AddOwner(this);
		}

		#endregion

		/// <summary>
		/// Appends head first, so within one search key the most recently added entry comes first,
		/// because DictionaryTreeNode prepends new entries.
		/// </summary>
		internal void AddToList(List<KeyValuePair<TKey, TValue>> list)
		{
			list.Add(new KeyValuePair<TKey, TValue>(this.Key, this.Value));
			if (this.Next != null)
				this.Next.AddToList(list);
		}
	}
}
