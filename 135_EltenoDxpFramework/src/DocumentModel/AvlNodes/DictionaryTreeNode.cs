/*
 * Implements an AVL tree keyed on an integer search key, where each tree node carries a
 * DictionaryEntryListNode chain of every entry with that search key, so keys that collide on one
 * integer share one tree node. Add, Remove and RemoveMaxNode recurse downward and return the
 * possibly new root of the subtree, which each caller stores back into Left, Right or its own root
 * reference. Rotations rebalance on the way back up. A null child counts as height 0 and a leaf as
 * 1. Displaced values are handed to the UndoableNode passed in, and child links go through setters
 * that record ownership and drop snapshots.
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
	/// A node in the AVL "tree" (actually a tree overlay on a linked list) i.e. for all key ranges
	/// that are shared by two or more keys, it holds one entry per key in a linked list, and links to other
	/// DictionaryTreeNode items for the keys. This dictionary is the same balanced tree as if it had one
	/// treeNode per key, except that any chains of single-child notes are collapsed, and joined with
	/// list nodes.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Serializable]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "It is the hierarchy that is complex, not the class.")]
	internal class DictionaryTreeNode<TKey, TValue> : AvlNode
	{
		private int height; // The number of layers in this tree, i.e. the height of this balanced condensed tree.
		/// <summary>
		/// Orders the tree. Every entry in valueListNode has this search key, and Add never creates
		/// a second tree node with the same value.
		/// </summary>
		private int searchKey;
		private DictionaryEntryListNode<TKey, TValue> valueListNode;
		private DictionaryTreeNode<TKey, TValue> left;
		private DictionaryTreeNode<TKey, TValue> right;


		internal int Height { get { return GetAvlNodeHeightSessionOverride(this.height); } set { if (!SetAvlNodeHeightSessionOverride(value)) height = value; } }
		/// <summary>
		/// A missing child counts as height 0, which is what UpdateHeight and the balance checks
		/// compare.
		/// </summary>
		internal int LeftHeight { get { DictionaryTreeNode<TKey, TValue> leftChild = Left; return (leftChild == null) ? 0 : leftChild.Height; } }
		internal int RightHeight { get { DictionaryTreeNode<TKey, TValue> rightChild = Right; return (rightChild == null) ? 0 : rightChild.Height; } }
		internal int SearchKey { get { return GetAvlNodeKeySessionOverride(searchKey); } set { if (!SetAvlNodeKeySessionOverride(value)) searchKey = value; } }
		private DictionaryEntryListNode<TKey, TValue> ValueListNode { get { return GetAvlNodeOtherChildSessionOverride(valueListNode); } set { if (!SetAvlNodeOtherChildSessionOverride(value)) valueListNode = value; if (value != null) value.SetOwnerOfAvlNode(this); DropSnapshotOfThisAvlNode(); } }
		/// <summary>
		/// Child setters also register this node as owner of the new child and drop this node's
		/// snapshot, so every relink during rotation or removal goes through them.
		/// </summary>
		internal DictionaryTreeNode<TKey, TValue> Left { get { return GetAvlNodeLeftChildSessionOverride(left); } set { if (!SetAvlNodeLeftChildSessionOverride(value)) left = value; if (value != null) value.SetOwnerOfAvlNode(this); DropSnapshotOfThisAvlNode(); } }
		internal DictionaryTreeNode<TKey, TValue> Right { get { return GetAvlNodeRightChildSessionOverride(right); } set { if (!SetAvlNodeRightChildSessionOverride(value)) right = value; if (value != null) value.SetOwnerOfAvlNode(this); DropSnapshotOfThisAvlNode(); } }


		#region Construction

		/// <summary>
		/// Starts as a leaf of height 1 with a one-entry chain. Fields are set directly instead of
		/// through the setters, so ownership of the new list node is recorded explicitly.
		/// </summary>
		internal DictionaryTreeNode(UndoableCollectionNode undoableCollectionNode, int searchKey, TKey key, TValue value) :
		base(undoableCollectionNode)
		{
			height = 1;
			this.searchKey = searchKey;
			this.valueListNode = new DictionaryEntryListNode<TKey, TValue>(undoableCollectionNode, key, value, null);
			valueListNode.SetOwnerOfAvlNode(this);
			left = null;
			right = null;
		}
		#endregion

		/// <summary>
		/// Visits the entry chain, then the left subtree, then the right subtree, skipping any that
		/// are null.
		/// </summary>
		internal override void ForEachChild(Action<Node> action, bool includeFrozen)
		{
			var childNodes = this.ValueListNode;
			if (childNodes != null)
				action(childNodes);
			DictionaryTreeNode<TKey, TValue> childNode = this.Left;
			if (childNode != null)
				action(childNode);
			childNode = this.Right;
			if (childNode != null)
				action(childNode);
		}

		#region Valuelist

		/// <summary>
		/// Prepends the entry: the new entry becomes the head and the existing chain becomes its
		/// Next.
		/// </summary>
		private void AddEntry(UndoableCollectionNode undoableCollectionNode, TKey key, TValue value)
		{
			this.ValueListNode = new DictionaryEntryListNode<TKey, TValue>(undoableCollectionNode, key, value, this.ValueListNode);
		}

		/// <summary>
		/// The head may change, and it becomes null when the last entry is removed. Remove tests
		/// for that null to decide whether to take this tree node out.
		/// </summary>
		private void RemoveEntry(TKey key, UndoableNode owner)
		{
			if (this.ValueListNode != null)
				this.ValueListNode = this.ValueListNode.Remove(key, owner);
			else
				throw new InvalidOperationException("Operating on node with no values.");
		}

		private void ClearEntries(UndoableNode owner)
		{
			if (this.ValueListNode != null)
			{
				this.ValueListNode.Clear(owner);
				this.ValueListNode = null;
			}
			else
				throw new InvalidOperationException("Operating on node with no values.");
		}

		/// <summary>
		/// Like the other entry helpers, this treats a tree node without a chain as an error and
		/// throws InvalidOperationException.
		/// </summary>
		private bool ContainsEntryForKey(TKey key)
		{
			if (this.ValueListNode != null)
				return this.ValueListNode.ContainsKey(key);
			else
				throw new InvalidOperationException("Operating on node with no values.");
		}

		private bool TryGetEntryValue(TKey key, out TValue value)
		{
			if (this.ValueListNode != null)
				return this.ValueListNode.TryGetValue(key, out value);
			else
				throw new InvalidOperationException("Operating on node with no values.");
		}

		private void AddValuesToList(List<KeyValuePair<TKey, TValue>> list)
		{
			if (this.ValueListNode != null)
				this.ValueListNode.AddToList(list);
			else
				throw new InvalidOperationException("Operating on node with no values.");
		}
		#endregion

		/// <summary>
		/// Inserts the pair and returns the new root of this subtree. A matching search key only
		/// prepends to the chain, so heights stay the same and no rebalancing is needed. A
		/// duplicate key throws ArgumentException.
		/// </summary>
		internal DictionaryTreeNode<TKey, TValue> Add(UndoableCollectionNode undoableCollectionNode, int searchKey, TKey key, TValue value)
		{
			int thisNodesSearchKey = this.SearchKey;
			if (thisNodesSearchKey == searchKey)
			{
				if (ContainsEntryForKey(key))
					throw new ArgumentException("The key already exists in the Dictionary.");
				AddEntry(undoableCollectionNode, key, value);
				return this;
			}
			if (thisNodesSearchKey < searchKey)
			{
				DictionaryTreeNode<TKey, TValue> rightChild = this.Right;
				if (rightChild != null)
				{
					// The right subtree may have grown. For example, adding 30 under 10->20 (right
					// child only) gives RightHeight 2 against LeftHeight 0. Because 20 leans
					// right, a single RotateLeft returns 20 with children 10 and 30.
					this.Right = rightChild.Add(undoableCollectionNode, searchKey, key, value);
					return (BalanceLeftIfNeeded());
				}
				else
				{
					// A new leaf adds at most one level, and UpdateHeight records it. No rotation
					// is possible here because this node had no right child.
					this.Right = new DictionaryTreeNode<TKey, TValue>(undoableCollectionNode, searchKey, key, value);
					this.UpdateHeight();
					return this;
				}
			}
			else
			{
				DictionaryTreeNode<TKey, TValue> leftChild = this.Left;
				if (leftChild != null)
				{
					this.Left = leftChild.Add(undoableCollectionNode, searchKey, key, value);
					return (BalanceRightIfNeeded());
				}
				else
				{
					this.Left = new DictionaryTreeNode<TKey, TValue>(undoableCollectionNode, searchKey, key, value);
					this.UpdateHeight();
					return this;
				}
			}
		}

		/// <summary>
		/// Descends by search key and then searches the chain. A missing branch yields
		/// default(TValue) and false, and so does a matching search key whose chain lacks the key.
		/// </summary>
		internal bool TryGetValue(int searchKey, TKey key, out TValue value)
		{
			var thisNodesSearchKey = this.SearchKey;
			if (thisNodesSearchKey == searchKey)
				return TryGetEntryValue(key, out value);
			var rightChild = this.Right;
			if (thisNodesSearchKey < searchKey && rightChild != null)
				return rightChild.TryGetValue(searchKey, key, out value);
			else
			{
				var leftChild = this.Left;
				if ((searchKey < thisNodesSearchKey) && (leftChild != null))
					return leftChild.TryGetValue(searchKey, key, out value);
				else
				{
					value = default(TValue);
					return false;
				}
			}
		}

		/// <summary>
		/// Walks the tree in order, so pairs come out by ascending search key and, within one
		/// search key, in chain order.
		/// </summary>
		internal void AddToList(List<KeyValuePair<TKey, TValue>> list)
		{
			var child = this.Left;
			if (child != null)
				child.AddToList(list);
			this.AddValuesToList(list);
			child = this.Right;
			if (child != null)
				child.AddToList(list);
		}

		/// <summary>
		/// Returns the new root of this subtree. removedAvlTreeNode tells the caller whether a tree
		/// node was taken out, which is the only case where this subtree may be shorter and need
		/// rebalancing. Removing one entry from a chain with several entries leaves the shape and
		/// heights unchanged.
		/// </summary>
		internal DictionaryTreeNode<TKey, TValue> Remove(int searchKey, TKey key, out bool removedAvlTreeNode, UndoableNode owner)
		{
			var thisNodesSearchKey = this.SearchKey;
			if (thisNodesSearchKey == searchKey)
			{
				RemoveEntry(key, owner);
				if (this.ValueListNode == null)
				{
					removedAvlTreeNode = true;
					var leftChild = this.Left;
					// With no left child, the right subtree, possibly null, replaces this node
					// directly.
					if (leftChild == null)
					{
						var rightChild = this.Right;
						this.DetachAvlNode();
						return rightChild;
					}
					else
					{
						// Otherwise this node object stays and takes over the search key and chain
						// of the largest node in the left subtree. That key exceeds every
						// remaining left key and is below every right key, so the ordering holds.
						int newMaxKey;
						DictionaryEntryListNode<TKey, TValue> newMaxValueListNode;
						this.Left = leftChild.RemoveMaxNode(out newMaxKey, out newMaxValueListNode);
						this.SearchKey = newMaxKey;
						this.ValueListNode = newMaxValueListNode;
						return BalanceLeftIfNeeded();
					}
				}
				removedAvlTreeNode = false;
				return this;
			}
			else if (thisNodesSearchKey < searchKey)
			{
				var rightChild = this.Right;
				if (rightChild != null)
				{
					this.Right = rightChild.Remove((int)searchKey, key, out removedAvlTreeNode, owner);
					// The right side shrank, so the left side may now be too high.
					if (removedAvlTreeNode)
						return BalanceRightIfNeeded();
					else
						return this;
				}
				else
					throw new ArgumentException("No item to remove exists in the Dictionary.");
			}
			else
			{
				var leftChild = this.Left;
				if (leftChild != null)
				{
					this.Left = leftChild.Remove((int)searchKey, key, out removedAvlTreeNode, owner);
					if (removedAvlTreeNode)
						return BalanceLeftIfNeeded();
					else
						return this;
				}
				else
					throw new ArgumentException("No item to remove exists in the Dictionary.");
			}
		}

		/// <summary>
		/// Hands every value in this subtree to owner: left subtree first, then this chain, then
		/// the right subtree. This node is detached last.
		/// </summary>
		internal void Clear(UndoableNode owner)
		{
			var tmpChild = this.Left;
			if (tmpChild != null)
				tmpChild.Clear(owner);
			ClearEntries(owner);
			tmpChild = this.Right;
			if (tmpChild != null)
				tmpChild.Clear(owner);
			this.DetachAvlNode();
		}

		internal TValue Set(int searchKey, TKey key, TValue value, UndoableNode owner)
		{
			TValue oldValue;

			var thisNodesSearchKey = this.SearchKey;
			// A missing key at this point surfaces as the chain's ArgumentException, whereas
			// running out of tree throws an invalid-operation exception.
			if (thisNodesSearchKey == searchKey)
				oldValue = this.ValueListNode.Set(key, value, owner);
			else if (thisNodesSearchKey < searchKey)
			{
				var rightChild = this.Right;
				if (rightChild != null)
					oldValue = rightChild.Set(searchKey, key, value, owner);
				else
					throw ExceptionHelper.InvalidOperation("Attempt to set value of key that does not exist: '{0}'.", key);
			}
			else
			{
				var leftChild = this.Left;
				if (leftChild != null)
					oldValue = leftChild.Set(searchKey, key, value, owner);
				else
					throw ExceptionHelper.InvalidOperation("Attempt to set value of key that does not exist: '{0}'.", key);
			}
			DropSnapshotOfThisAvlNode();
			return oldValue;
		}

		private void UpdateHeight()
		{
			// For example, a leaf has both child heights at 0 and gets 1, and a node above one
			// leaf gets 2.
			this.Height = Math.Max(this.LeftHeight, this.RightHeight) + 1;
		}

		private DictionaryTreeNode<TKey, TValue> RotateRight()
		{
			/*
				  this                      child
				 /    \                     /    \    
			   child   R      ==>           LL    this
			   /  \                               /   \      
			  LL  LR                             LR    R   
			*/
			var child = this.Left;
			this.Left = child.Right;
			child.Right = this;
			// This node is updated before child because child's new height depends on this node's
			// height.
			this.UpdateHeight();
			child.UpdateHeight();
			return child;
		}

		private DictionaryTreeNode<TKey, TValue> RotateLeft()
		{
			/*
			 this                        child
			  /    \                     /   \    
			 L   child  ==>           this    RR     
			     /   \              /   \      
			    RL   RR            L    RL    
			*/
			var child = this.Right;
			this.Right = child.Left;
			child.Left = this;
			this.UpdateHeight();
			child.UpdateHeight();
			return child;
		}

		/// <summary>
		/// Called after the left side grew or the right side shrank. The left child exists whenever
		/// LeftHeight exceeds RightHeight + 1, because that height is then at least 2.
		/// </summary>
		private DictionaryTreeNode<TKey, TValue> BalanceRightIfNeeded()
		{
			if (this.LeftHeight > this.RightHeight + 1)	// Left side too high, rotate to the right.
			{
				var child = this.Left;
				// The left-left case needs one right rotation. When the left child leans right, it
				// is first rotated left so that the single right rotation then balances the
				// subtree.
				if (child.LeftHeight >= child.RightHeight)
					return (this.RotateRight());
				else
				{
					this.Left = child.RotateLeft();
					return (this.RotateRight());
				}
			}
			// With no rotation needed, only the height is refreshed, and callers rely on this
			// after every change below.
			this.UpdateHeight();
			return this;
		}

		private DictionaryTreeNode<TKey, TValue> BalanceLeftIfNeeded()
		{
			if (this.RightHeight > this.LeftHeight + 1)	// Right side too high, rotate to the left.
			{
				var child = this.Right;
				if (child.RightHeight >= child.LeftHeight)
					return (this.RotateLeft());
				else
				{
					this.Right = child.RotateRight();
					return (this.RotateLeft());
				}
			}
			this.UpdateHeight();
			return this;
		}

		/// <summary>
		/// Follows right links to the largest search key, replaces that node with its left subtree,
		/// detaches it and passes its key and chain out. Each level is rebalanced on the way back
		/// up because its right side may have shrunk.
		/// </summary>
		private DictionaryTreeNode<TKey, TValue> RemoveMaxNode(out int maxKey, out DictionaryEntryListNode<TKey, TValue> valueListNode)
		{
			var rightChild = this.Right;
			if (rightChild == null)
			{
				maxKey = this.SearchKey;
				valueListNode = this.ValueListNode;
				var leftChild = this.Left;
				this.DetachAvlNode();
				return leftChild;
			}
			this.Right = rightChild.RemoveMaxNode(out maxKey, out valueListNode);
			return BalanceRightIfNeeded();
		}


		#region Deserialization

		/// <summary>
		/// Height is stored as well, so deserialization restores the tree without recomputing
		/// heights.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("SearchKey", this.SearchKey);
			info.AddValue("Left", this.Left, typeof(DictionaryTreeNode<TKey, TValue>));
			info.AddValue("Right", this.Right, typeof(DictionaryTreeNode<TKey, TValue>));
			info.AddValue("DictionaryEntryListNode", this.ValueListNode, typeof(DictionaryEntryListNode<TKey, TValue>));
			info.AddValue("Height", this.Height);
		}

		// Needed by serialization.
		protected DictionaryTreeNode(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads straight into the fields, bypassing the setters, so no snapshots are dropped
			// and the owner links are added by hand below.
			this.searchKey = info.GetInt32("SearchKey");
			this.left = (DictionaryTreeNode<TKey, TValue>)info.GetValue("Left", typeof(DictionaryTreeNode<TKey, TValue>));
			this.right = (DictionaryTreeNode<TKey, TValue>)info.GetValue("Right", typeof(DictionaryTreeNode<TKey, TValue>));
			this.valueListNode = (DictionaryEntryListNode<TKey, TValue>)info.GetValue("DictionaryEntryListNode", typeof(DictionaryEntryListNode<TKey, TValue>));
			this.height = info.GetInt32("Height");
			// Restore reference count on children.
			if (this.left != null)
				this.left.NodeInternals.AddOwner(this);
			if (this.right != null)
				this.right.NodeInternals.AddOwner(this);
			if (this.valueListNode != null)
				this.valueListNode.NodeInternals.AddOwner(this);
		}

		#endregion
	}
}
