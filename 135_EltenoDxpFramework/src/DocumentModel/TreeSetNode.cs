/*
 * Stores the elements of the set in a balanced binary tree (AVL). Each tree node holds an integer
 * key supplied by the caller and a linked list of every value that shares that key. The set passes
 * item hash codes as keys. Every field read and write goes through an AvlNode session-override
 * accessor. Setting a child link also records this node as the child's owner and drops this node's
 * snapshot. Add and Remove return the new root of the subtree, and the caller must store it back
 * in its own link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Keeps these rules: keys are ordered left &lt; Key &lt; right, each node's value list is
	/// non-empty, and the two child heights differ by at most one.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TreeSetNode<V> : AvlNode
	{
		/// <summary>
		/// A node's height counts itself, so a leaf is 1. Outside the constructors, use the Height
		/// property, because a raw field can be shadowed by a session override.
		/// </summary>
		private int height;
		private int key;
		private ValueListNode<V> valueListNode;
		private TreeSetNode<V> left;
		private TreeSetNode<V> right;

		internal int Height
		{
			get { return GetAvlNodeHeightSessionOverride(this.height); }
			set { if (!SetAvlNodeHeightSessionOverride(value)) { this.height = value; } }
		}
		internal int LeftHeight
		{
			// A missing subtree counts as height 0. A leaf with no children therefore gets 0 + 1 =
			// 1.
			get { return (Left == null) ? 0 : Left.Height; }
		}
		internal int RightHeight
		{
			get { return (Right == null) ? 0 : Right.Height; }
		}

		internal int Key
		{
			get { return GetAvlNodeKeySessionOverride(this.key); }
			set { if (!SetAvlNodeKeySessionOverride(value)) { this.key = value; } }
		}

		private ValueListNode<V> ValueListNode
		{
			get { return GetAvlNodeOtherChildSessionOverride(this.valueListNode); }
			set
			{
				if (!SetAvlNodeOtherChildSessionOverride(value)) { this.valueListNode = value; }
				// Ownership is set on the incoming child whether or not the session override took
				// the write.
				if (value != null) { value.SetOwnerOfAvlNode(this); }
				DropSnapshotOfThisAvlNode();
			}
		}

		private void AddValue(UndoableSet<V> undoableSet, V value)
		{
			// Prepends the value, so the most recently added value is first in the list.
			this.ValueListNode = new ValueListNode<V>(undoableSet, value, this.ValueListNode);
		}

		private void RemoveValue(V value, UndoableNode owner)
		{
			if (this.ValueListNode != null)
			{
				// ValueListNode.Remove returns the new head. This becomes null once the last value
				// is gone, which is how Remove detects an empty tree node.
				this.ValueListNode = this.ValueListNode.Remove(value, owner);
			}
			else
			{
				throw new InvalidOperationException("Operating on node with no values.");
			}
		}

		private void ClearValues(UndoableNode owner)
		{
			if (this.ValueListNode != null)
			{
				this.ValueListNode.Clear(owner);
				this.ValueListNode = null;
			}
			else
			{
				throw new InvalidOperationException("Operating on node with no values.");
			}
		}

		private bool ContainsValue(V value)
		{
			if (this.ValueListNode != null)
			{
				return this.ValueListNode.Contains(value);
			}
			else
			{
				throw new InvalidOperationException("Operating on node with no values.");
			}
		}

		private void AddValuesToList(List<V> list)
		{
			if (this.ValueListNode != null)
			{
				this.ValueListNode.AddToList(list);
			}
			else
			{
				throw new InvalidOperationException("Operating on node with no values.");
			}
		}

		internal TreeSetNode<V> Left
		{
			get { return GetAvlNodeLeftChildSessionOverride(this.left); }
			set
			{
				if (!SetAvlNodeLeftChildSessionOverride(value)) { this.left = value; }
				if (value != null)
				{
					value.SetOwnerOfAvlNode(this);
				}

				DropSnapshotOfThisAvlNode();
			}
		}

		internal TreeSetNode<V> Right
		{
			get { return GetAvlNodeRightChildSessionOverride(this.right); }
			set
			{
				if (!SetAvlNodeRightChildSessionOverride(value)) { this.right = value; }
				if (value != null)
				{
					value.SetOwnerOfAvlNode(this);
				}
				DropSnapshotOfThisAvlNode();
			}
		}
		/// <summary>
		/// Writes the raw fields directly, so no snapshot is dropped while the node is being built.
		/// </summary>
		internal TreeSetNode(UndoableSet<V> undoableSet, int key, V value)
			: base(undoableSet)
		{
			this.height = 1;
			this.key = key;
			this.AddValue(undoableSet, value);
			this.left = null;
			this.right = null;
		}

		internal override void ForEachChild(Action<Node> action, bool includeFrozen)
		{
			ValueListNode<V> valueListNode = this.ValueListNode;
			if (valueListNode != null)
			{
				action(valueListNode);
			}

			TreeSetNode<V> leftNode = Left;

			if (leftNode != null)
			{
				action(leftNode);
			}

			TreeSetNode<V> rightNode = Right;

			if (rightNode != null)
			{
				action(rightNode);
			}
		}

		/// <summary>
		/// Keys are equal when the two values have the same hash code, so adding value 7 to a node
		/// whose Key is 7 extends that node's list. An equal key with an equal value throws
		/// instead. A greater key goes right and a smaller key goes left.
		/// </summary>
		internal TreeSetNode<V> Add(UndoableSet<V> undoableSet, int key, V value)
		{
			if (Key == key)
			{
				if (ContainsValue(value))
				{
					throw new ArgumentException("The item already exists in the Set.");
				}
				AddValue(undoableSet, value);
				return this;
			}
			else if (Key < key)
			{
				if (Right != null)
				{
					Right = Right.Add(undoableSet, key, value);
					// Growth on the right can only make this node right-heavy, so only the
					// right-heavy check runs.
					return BalanceLeftIfNeeded();
				}
				else
				{
					Right = new TreeSetNode<V>(undoableSet, key, value);
					// A new single leaf cannot break the balance here, because this node had no
					// right child. Only the height needs refreshing.
					UpdateHeight();
					return this;
				}
			}
			else
			{
				if (Left != null)
				{
					Left = Left.Add(undoableSet, key, value);
					return BalanceRightIfNeeded();
				}
				else
				{
					Left = new TreeSetNode<V>(undoableSet, key, value);
					UpdateHeight();
					return this;
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool Contains(int key, V value)
		{
			int localKey = Key;
			if (localKey == key)
			{
				return ContainsValue(value);
			}
			TreeSetNode<V> right = Right;
			if (localKey < key && right != null)
			{
				return right.Contains(key, value);
			}
			TreeSetNode<V> left = Left;
			// Returns false when the search reaches a missing child.
			return key < localKey && left != null && left.Contains(key, value);
		}

		[DoNotUseOutsideAssembly]
		internal void AddToList(List<V> list)
		{
			TreeSetNode<V> left = Left;
			if (left != null)
			{
				left.AddToList(list);
			}

			AddValuesToList(list);

			TreeSetNode<V> right = Right;
			if (right != null)
			{
				right.AddToList(list);
			}
		}

		/// <summary>
		/// removedAvlNode reports whether a whole tree node was unlinked, so parents rebalance only
		/// when a subtree may have shrunk. If a key or value is not found, this throws
		/// ArgumentException.
		/// </summary>
		internal TreeSetNode<V> Remove(int key, V value, out bool removedAvlNode, UndoableNode owner)
		{
			if (Key == key)
			{
				RemoveValue(value, owner);

				if (this.ValueListNode == null)
				{
					removedAvlNode = true;
					if (Left == null)
					{
						DetachAvlNode();
						// With no left child, the right subtree, which may be null, takes this
						// node's place.
						return Right;
					}
					else
					{
						ValueListNode<V> replacingValueListNode;
						int replacingKey;
						// Refills this node with its in-order predecessor, the maximum of the left
						// subtree, moving both its key and its value list. This keeps the ordering
						// rule.
						Left = Left.RemoveMaxNode(out replacingKey, out replacingValueListNode);
						Key = replacingKey;
						this.ValueListNode = replacingValueListNode;
						// The left side may now be shorter, so check for a right-heavy imbalance.
						return BalanceLeftIfNeeded();
					}
				}
				else
				{
					removedAvlNode = false;
					return this;
				}
			}
			else if (Key < key)
			{
				if (Right != null)
				{
					Right = Right.Remove(key, value, out removedAvlNode, owner);
					if (removedAvlNode)
					{
						// A removal on the right can leave this node left-heavy.
						return BalanceRightIfNeeded();
					}
					else
					{
						return this;
					}
				}
				else
				{
					throw new ArgumentException("No item to remove exists in the Set.");
				}
			}
			else
			{
				if (Left != null)
				{
					Left = Left.Remove(key, value, out removedAvlNode, owner);
					if (removedAvlNode)
					{
						return BalanceLeftIfNeeded();
					}
					else
					{
						return this;
					}
				}
				else
				{
					throw new ArgumentException("No item to remove exists in the Set.");
				}
			}
		}

		/// <summary>
		/// Clears in order. Every value's ownership passes to owner, and each tree node is
		/// detached.
		/// </summary>
		internal void Clear(UndoableNode owner)
		{
			if (Left != null)
			{
				Left.Clear(owner);
			}
			ClearValues(owner);
			if (Right != null)
			{
				Right.Clear(owner);
			}
			DetachAvlNode();
		}

		private void UpdateHeight()
		{
			Height = Math.Max(LeftHeight, RightHeight) + 1;
		}

		/// <summary>
		/// Promotes the left child. This node is now below it, so this node's height is updated
		/// first and the new root's height second.
		/// </summary>
		private TreeSetNode<V> RotateRight()
		{
			TreeSetNode<V> left = Left;
			Left = left.Right;
			left.Right = this;

			UpdateHeight();
			left.UpdateHeight();

			return left;
		}
		private TreeSetNode<V> RotateLeft()
		{
			TreeSetNode<V> right = Right;
			Right = right.Left;
			right.Left = this;

			UpdateHeight();
			right.UpdateHeight();

			return right;
		}

		/// <summary>
		/// Fixes a left-heavy node. For example, with LeftHeight 3 and RightHeight 1, 3 &gt; 2
		/// triggers a rotation. If the left child leans right, it is first rotated left, which is a
		/// double rotation.
		/// </summary>
		private TreeSetNode<V> BalanceRightIfNeeded()
		{
			if (LeftHeight > RightHeight + 1)
			{
				TreeSetNode<V> left = Left;
				if (left.LeftHeight >= left.RightHeight)
				{
					return RotateRight();
				}
				else
				{
					Left = left.RotateLeft();
					return RotateRight();
				}
			}
			else
			{
				// When no rotation is needed, the height is still refreshed after a child changed.
				UpdateHeight();
				return this;
			}
		}

		private TreeSetNode<V> BalanceLeftIfNeeded()
		{
			// Mirrors BalanceRightIfNeeded for a right-heavy node.
			if (RightHeight > LeftHeight + 1)
			{
				TreeSetNode<V> right = Right;
				if (right.RightHeight >= right.LeftHeight)
				{
					return RotateLeft();
				}
				else
				{
					Right = right.RotateRight();
					return RotateLeft();
				}
			}
			else
			{
				UpdateHeight();
				return this;
			}
		}

		/// <summary>
		/// Follows right links to the largest key. It detaches that node, returns the node's left
		/// subtree in its place, and rebalances on the way back up. The key and value list are
		/// handed out for reuse.
		/// </summary>
		private TreeSetNode<V> RemoveMaxNode(out int maxKey, out ValueListNode<V> valueListNode)
		{
			if (Right == null)
			{
				maxKey = Key;
				valueListNode = this.ValueListNode;
				DetachAvlNode();
				return Left;
			}
			else
			{
				Right = Right.RemoveMaxNode(out maxKey, out valueListNode);
				return BalanceRightIfNeeded();
			}
		}

		#region Serialize / dezerialize code

		/// <summary>
		/// Restores the raw fields without the property setters. Ownership of each restored child
		/// is registered through AddOwner.
		/// </summary>
		protected TreeSetNode(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.key = info.GetInt32("Key");
			this.left = (TreeSetNode<V>)info.GetValue("Left", typeof(TreeSetNode<V>));
			this.right = (TreeSetNode<V>)info.GetValue("Right", typeof(TreeSetNode<V>));
			this.valueListNode = (ValueListNode<V>)info.GetValue("ValueListNode", typeof(ValueListNode<V>));

			this.height = info.GetInt32("Height");

			if (this.left != null)
			{
				this.left.NodeInternals.AddOwner(this);
			}
			if (this.right != null)
			{
				this.right.NodeInternals.AddOwner(this);
			}
			if (this.valueListNode != null)
			{
				this.valueListNode.NodeInternals.AddOwner(this);
			}
		}

		/// <summary>
		/// Reads through the properties, so session-override values are the ones saved. The key
		/// names must match the deserialization constructor.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Key", this.Key);
			info.AddValue("Left", this.Left, typeof(TreeSetNode<V>));
			info.AddValue("Right", this.Right, typeof(TreeSetNode<V>));
			info.AddValue("ValueListNode", this.ValueListNode, typeof(ValueListNode<V>));
			info.AddValue("Height", this.Height);
		}
		#endregion
	}

	/// <summary>
	/// A singly linked list of the values that share one tree key. Each list node owns its value
	/// and its Next node.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ValueListNode<V> : AvlNode
	{
		private V value;
		private ValueListNode<V> next;

		private V Value
		{
			get { return GetAvlNodeValueSessionOverride(this.value); }
			// Besides storing the item, this registers this list node as an owner of the item.
			set { if (!SetAvlNodeValueSessionOverride(value)) { this.value = value; } AddAvlNodeAsOwnerToItem(value); }
		}

		private ValueListNode<V> Next
		{
			get { return GetAvlNodeOtherChildSessionOverride(this.next); }
			set
			{
				if (!SetAvlNodeOtherChildSessionOverride(value)) { this.next = value; }
				if (value != null) { value.SetOwnerOfAvlNode(this); }
				DropSnapshotOfThisAvlNode();
			}
		}

		internal ValueListNode(UndoableSet<V> undoableSet, V value, ValueListNode<V> next)
			: base(undoableSet)
		{
			this.Next = next;
			// This is done to make sure we don't get a double value after an undo/redo cycle
			undoableSet.UndoableNodeInternals.RemoveUndoableNodeAsOwnerToItem(value);
			this.Value = value;
		}

		internal bool Contains(V value)
		{
			// Matches with Object.Equals and recurses once per list node.
			return Object.Equals(Value, value) || (Next != null && Next.Contains(value));
		}

		/// <summary>
		/// Removes only the first matching value. Its ownership moves from this list node to owner,
		/// the list node is detached, and Next takes its place. If no node matches, this throws
		/// ArgumentException.
		/// </summary>
		internal ValueListNode<V> Remove(V value, UndoableNode owner)
		{
			if (Object.Equals(Value, value))
			{
				RemoveAvlNodeAsOwnerToItem(value);
				owner.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(value);
				DetachAvlNode();
				return Next;
			}
			else
			{
				if (Next != null)
				{
					Next = Next.Remove(value, owner);
					return this;
				}
				else
				{
					throw new ArgumentException("No item to remove exists in the Set.");
				}
			}
		}

		/// <summary>
		/// Moves ownership of every value to owner and detaches each list node in turn.
		/// </summary>
		internal void Clear(UndoableNode owner)
		{
			RemoveAvlNodeAsOwnerToItem(Value);
			owner.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(Value);
			if (Next != null)
			{
				Next.Clear(owner);
			}
			DetachAvlNode();
		}

		internal override void ForEachChild(Action<Node> action, bool includeFrozen)
		{
			// Only values that are DocumentNode instances are reported as children.
			DocumentNode documentNode = Value as DocumentNode;

			if (documentNode != null)
			{
				action(documentNode);
			}

			if (Next != null)
			{
				action(Next);
			}
		}

		#region Serialize / dezerialize code

		internal void AddToList(List<V> list)
		{
			list.Add(Value);
			if (Next != null)
			{
				Next.AddToList(list);
			}
		}

		protected ValueListNode(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.value = (V)info.GetValue("Value", typeof(V));
			this.next = (ValueListNode<V>)info.GetValue("Next", typeof(ValueListNode<V>));

			// Ownership is restored only for values that are DocumentNode instances.
			DocumentNode documentNode = this.value as DocumentNode;

			if (documentNode != null)
			{
				documentNode.NodeInternals.AddOwner(this);
			}

			if (next != null)
			{
				next.NodeInternals.AddOwner(this);
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Value", this.Value, typeof(V));
			info.AddValue("Next", this.Next, typeof(ValueListNode<V>));
		}
		#endregion
	}
}
