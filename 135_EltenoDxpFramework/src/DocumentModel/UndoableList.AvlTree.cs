using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
    {
    #region UndoableListAvlBase<T> --------------------------------------------------------------------------

    /// <summary>
    /// Avl-node abstract class for undoable list.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DoNotUseOutsideAssembly]
    abstract class UndoableListAvlBase<T> : AvlNode
        {
        private int height;

        /// <summary>
        /// Gets and sets the height of the avl node.
        /// </summary>
        internal int Height
            {
            // Reads go through the session override, so during a session this can differ from the
            // stored field.
            get => this.GetAvlNodeHeightSessionOverride(this.height);
            set
                {
                // The field is written only when no session override takes the value.
                if (!this.SetAvlNodeHeightSessionOverride(value))
                    {
                    this.height = value;
                    }
                }
            }

        /// <summary>
        /// Adds all the elements in the subtree rooted in the node to the supplied list.
        /// </summary>
        internal abstract void AddToList(List<T> list);

        /// <summary>
        /// Removes a element from the subtree rooted in the node. The new tree root is returned, or null if empty.
        /// </summary>
        internal abstract UndoableListAvlBase<T> Remove(int index, UndoableNode owner);

        /// <summary>
        /// Insert the supplied element into the subtree rooted in the node. The new tree root is returned.
        /// </summary>
        internal abstract UndoableListAvlBase<T> Insert(UndoableList<T> undoableList, int index, T element);

        /// <summary>
        /// Clears the subtree rooted in the node.
        /// </summary>
        internal abstract void Clear(UndoableNode owner);

        /// <summary>
        /// Gets the element at the supplied index.
        /// </summary>
        internal abstract T Get(int index);

        /// <summary>
        /// Sets the element at the supplied index. The old element is returned.
        /// </summary>
        internal abstract T Set(int index, T element, UndoableNode owner);

        /// <summary>
        /// Creates a new instance of <see cref="UndoableListAvlBase{T}"/>.
        /// </summary>
        internal UndoableListAvlBase(UndoableList<T> undoableList, int height) : base(undoableList)
            {
            this.height = height;
            }

        #region Undo/redo serialization
        //--------------------------------------------------

        /// <summary>
        /// Serializing constructor.
        /// </summary>
        protected UndoableListAvlBase(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            this.height = info.GetInt32("Height");
            }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            base.GetObjectData(info, context);
            // The property value is saved, so an active session override is what gets stored, and
            // the serializing constructor later restores it into the field.
            info.AddValue("Height", Height);
            }

        #endregion
        }

    #endregion

    #region UndoableListAvlLeaf<T> ----------------------------------------------------------------------------

    /// <summary>
    /// An avl leaf class for undoable list.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DoNotUseOutsideAssembly]
    internal class UndoableListAvlLeaf<T> : UndoableListAvlBase<T>
        {
        private T value;

        /// <summary>
        /// Gets and sets the value in the leaf.
        /// </summary>
        internal T Value
            {
            get => this.GetAvlNodeValueSessionOverride(this.value);
            set
                {
                if (!this.SetAvlNodeValueSessionOverride(value))
                    {
                    this.value = value;
                    }

                this.AddAvlNodeAsOwnerToItem(value);
                }
            }

        /// <summary>
        /// Creates a new instance of <see cref="UndoableListAvlLeaf{T}"/>.
        /// </summary>
        internal UndoableListAvlLeaf(UndoableList<T> undoableList, T element) : base(undoableList, 1)
            {
            // The element is released from the list's direct ownership before the Value setter
            // registers this leaf as its owner. This way each item has one list-side owner.
            undoableList.UndoableNodeInternals.RemoveUndoableNodeAsOwnerToItem(element);
            Value = element;
            }

        /// <summary>
        /// Performs the supplied action on the leaf child.
        /// </summary>
        internal override void ForEachChild(Action<Node> action, bool includeFrozen)
            {
            if (Value is DocumentNode child)
                {
                action.Invoke(child);
                }
            }

        /// <summary>
        /// Adds all the elements in the subtree rooted in the node to the supplied list.
        /// </summary>
        internal override void AddToList(List<T> list)
            {
            list.Add(Value);
            }

        /// <summary>
        /// Gets the element at the supplied index.
        /// </summary>
        internal override T Get(int index)
            {
            return Value;
            }

        /// <summary>
        /// Sets the element at the supplied index. The old element is returned.
        /// </summary>
        internal override T Set(int index, T element, UndoableNode owner)
            {
            // The new element leaves the owner's direct ownership before it enters the leaf. The
            // replaced element then moves from the leaf back to the owner, so the caller still has
            // an owner for it when it is returned.
            T existingElement = Value;
            owner.UndoableNodeInternals.RemoveUndoableNodeAsOwnerToItem(element);
            Value = element;
            RemoveAvlNodeAsOwnerToItem(existingElement);
            owner.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(existingElement);
            // Contents changed, so any undo snapshot of this leaf is discarded.
            DropSnapshotOfThisAvlNode();
            return existingElement;
            }

        /// <summary>
        /// Insert the supplied element into the subtree rooted in the node. The new tree root is returned.
        /// </summary>
        internal override UndoableListAvlBase<T> Insert(UndoableList<T> undoableList, int index, T element)
            {
            // A leaf becomes a two-leaf node. Index 0 puts the new element before this leaf, and
            // any other index puts it after.
            if (index == 0)
                {
                return new UndoableListAvlNode<T>(undoableList, new UndoableListAvlLeaf<T>(undoableList, element), this);
                }
            else
                {
                return new UndoableListAvlNode<T>(undoableList, this, new UndoableListAvlLeaf<T>(undoableList, element));
                }
            }

        /// <summary>
        /// Removes a element from the subtree rooted in the node. The new tree root is returned, or null if empty.
        /// </summary>
        internal override UndoableListAvlBase<T> Remove(int index, UndoableNode owner)
            {
            // A removed item is handed back to the owner so it stays owned after leaving the tree.
            // The returned null tells the parent to collapse.
            var oldValue = Value;
            RemoveAvlNodeAsOwnerToItem(oldValue);
            owner.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(oldValue);
            DetachAvlNode();
            return null;
            }

        /// <summary>
        /// Clears the subtree rooted in the node.
        /// </summary>
        internal override void Clear(UndoableNode owner)
            {
            // Clear moves every item back to the owner in the same way as Remove, then detaches
            // the leaf.
            var oldValue = Value;
            RemoveAvlNodeAsOwnerToItem(oldValue);
            owner.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(oldValue);
            DetachAvlNode();
            }

        #region Undo/redo serialization
        //--------------------------------------------------

        /// <summary>
        /// Serializing constructor.
        /// </summary>
        protected UndoableListAvlLeaf(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            // Fields are assigned directly so that setters do not drop snapshots or move ownership
            // during deserialization. Owner links are re-added explicitly instead.
            this.value = (T)info.GetValue("Value", typeof(T));
            if (this.value is DocumentNode child)
                {
                child.NodeInternals.AddOwner(this);
                }
            }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            base.GetObjectData(info, context);
            info.AddValue("Value", Value, typeof(T));
            }

        #endregion
        }

    #endregion

    #region UndoableListAvlNode<T> ---------------------------------------------------------------------------

    /// <summary>
    /// A avl node class for undoable list.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DoNotUseOutsideAssembly]
    internal class UndoableListAvlNode<T> : UndoableListAvlBase<T>
        {
        private int index;
        private UndoableListAvlBase<T> left;
        private UndoableListAvlBase<T> right;

        /// <summary>
        /// In an avl node, the number of elements in its left sub-tree.
        /// </summary>
        internal int Index
            {
            get => this.GetAvlNodeValueSessionOverride(this.index);
            set
                {
                if (!this.SetAvlNodeValueSessionOverride(value))
                    {
                    this.index = value;
                    }
                }
            }

        /// <summary>
        /// Gets and sets the left child.
        /// </summary>
        internal UndoableListAvlBase<T> Left
            {
            get => this.GetAvlNodeLeftChildSessionOverride(this.left);
            set
                {
                if (!this.SetAvlNodeLeftChildSessionOverride(value))
                    {
                    this.left = value;
                    }

                // Each child records this node as its owner, and this node's snapshot is dropped,
                // on every assignment, including the ones made during rotations.
                value.SetOwnerOfAvlNode(this);

                DropSnapshotOfThisAvlNode();
                }
            }

        /// <summary>
        /// Gets and sets the right child.
        /// </summary>
        internal UndoableListAvlBase<T> Right
            {
            get => this.GetAvlNodeRightChildSessionOverride(this.right);
            set
                {
                if (!this.SetAvlNodeRightChildSessionOverride(value))
                    {
                    this.right = value;
                    }

                value.SetOwnerOfAvlNode(this);

                DropSnapshotOfThisAvlNode();
                }
            }

        /// <summary>
        /// Creates a new instance of <see cref="UndoableListAvlNode{T}"/>.
        /// </summary>
        internal UndoableListAvlNode(UndoableList<T> undoableList, UndoableListAvlLeaf<T> left, UndoableListAvlLeaf<T> right)
            : base(undoableList, 2)
            {
            Left = left;
            Right = right;
            // The field is written directly rather than through the Index setter.
            this.index = 1;
            }

        private void UpdateHeight()
            {
            Height = Math.Max(Left.Height, Right.Height) + 1;
            }

        /// <summary>
        /// Rotates so the left child becomes this subtree's root. Index counts the elements in the
        /// left subtree, so it must be set after Left is replaced and before this node moves under
        /// leftNode.
        /// </summary>
        private UndoableListAvlNode<T> RotateRight()
            {
            UndoableListAvlNode<T> leftNode = (UndoableListAvlNode<T>)Left;
            Left = leftNode.Right;
            // This node's left count drops by the elements that move up with leftNode: its own
            // left subtree plus leftNode itself. For example, Index 5 with leftNode.Index 3 gives
            // 2, the size of the old leftNode.Right.
            Index = Index - leftNode.Index;

            leftNode.Right = this;

            // Heights are updated bottom-up: this node is now leftNode's child, so its height must
            // be correct before leftNode's is computed.
            UpdateHeight();
            leftNode.UpdateHeight();

            return leftNode;
            }

        /// <summary>
        /// Mirror of RotateRight. This node's Index does not change because its left subtree stays
        /// in place.
        /// </summary>
        private UndoableListAvlNode<T> RotateLeft()
            {
            UndoableListAvlNode<T> rightNode = (UndoableListAvlNode<T>)Right;
            Right = rightNode.Left;
            // The rising node's left subtree gains this node's left subtree and its own old left
            // side. For example, Index 2 with rightNode.Index 1 gives 3.
            rightNode.Index = rightNode.Index + Index;

            rightNode.Left = this;

            UpdateHeight();
            rightNode.UpdateHeight();

            return rightNode;
            }

        /// <summary>
        /// Called after the left subtree may have grown or the right subtree may have shrunk.
        /// Rebalances when the left side is more than one level taller.
        /// </summary>
        private UndoableListAvlNode<T> BalanceRightIfNeeded()
            {
            if (Left.Height > Right.Height + 1)
                {
                UndoableListAvlNode<T> leftNode = (UndoableListAvlNode<T>)Left;
                // When the inner grandchild (leftNode.Right) is the taller one, a single right
                // rotation would leave the tree unbalanced. The left child is first rotated left
                // so that it becomes a double rotation.
                if (leftNode.Left.Height >= leftNode.Right.Height)
                    {
                    return RotateRight();
                    }
                else
                    {
                    Left = leftNode.RotateLeft();
                    return RotateRight();
                    }
                }
            else
                {
                UpdateHeight();
                return this;
                }
            }

        /// <summary>
        /// Mirror of BalanceRightIfNeeded. Called after the right subtree grew or the left subtree
        /// shrank.
        /// </summary>
        private UndoableListAvlNode<T> BalanceLeftIfNeeded()
            {
            if (Right.Height > Left.Height + 1)
                {
                UndoableListAvlNode<T> rightNode = (UndoableListAvlNode<T>)Right;
                if (rightNode.Right.Height >= rightNode.Left.Height)
                    {
                    return RotateLeft();
                    }
                else
                    {
                    Right = rightNode.RotateRight();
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
        /// Performs the supplied action on the all children.
        /// </summary>
        internal override void ForEachChild(Action<Node> action, bool includeFrozen)
            {
            action.Invoke(Left);
            action.Invoke(Right);
            }

        /// <summary>
        /// Adds all the elements in the subtree rooted in the node to the supplied list.
        /// </summary>
        internal override void AddToList(List<T> list)
            {
            Left.AddToList(list);
            Right.AddToList(list);
            }

        /// <summary>
        /// Gets the element at the supplied index.
        /// </summary>
        internal override T Get(int index)
            {
            // Positions below Index are in the left subtree. Others are rebased by subtracting the
            // left count before descending right.
            if (index < Index)
                {
                return Left.Get(index);
                }
            else
                {
                return Right.Get(index - Index);
                }
            }

        /// <summary>
        /// Sets the element at the supplied index. The old element is returned.
        /// </summary>
        internal override T Set(int index, T element, UndoableNode owner)
            {
            T existingElement;
            if (index < Index)
                {
                existingElement = Left.Set(index, element, owner);
                }
            else
                {
                existingElement = Right.Set(index - Index, element, owner);
                }

            // A change below invalidates this node's snapshot as well. Every node on the path from
            // the changed leaf to the root drops its snapshot.
            DropSnapshotOfThisAvlNode();

            return existingElement;
            }

        /// <summary>
        /// Inserts the supplied element into the subtree rooted in the node. The new tree root is returned.
        /// </summary>
        internal override UndoableListAvlBase<T> Insert(UndoableList<T> undoableList, int index, T element)
            {
            if (index < Index)
                {
                Left = Left.Insert(undoableList, index, element);
                // The left subtree now holds one more element.
                Index++;
                return BalanceRightIfNeeded();
                }
            else
                {
                // Elements inserted on the right do not change the left count, so Index stays as
                // it is.
                Right = Right.Insert(undoableList, index - Index, element);
                return BalanceLeftIfNeeded();
                }
            }

        /// <summary>
        /// Removes a element from the subtree rooted in the node. The new tree root is returned, or null if empty.
        /// </summary>
        internal override UndoableListAvlBase<T> Remove(int index, UndoableNode owner)
            {
            UndoableListAvlBase<T> leftElement;
            if (index < Index)
                {
                leftElement = Left.Remove(index, owner);
                // The left child was a leaf and is now gone. This node is no longer needed, so it
                // is detached and its right subtree takes its place in the parent.
                if (leftElement == null)
                    {
                    DetachAvlNode();

                    return Right;
                    }

                Left = leftElement;
                // Only the left side lost an element, so Index decreases. The right side is now
                // relatively heavier, so the left-balancing path runs.
                Index--;
                return BalanceLeftIfNeeded();
                }
            else
                {
                var rightElement = Right.Remove(index - Index, owner);
                // The right child was a leaf and is now gone. This node is detached and its left
                // subtree replaces it; Index does not apply to that subtree's root.
                if (rightElement == null)
                    {
                    DetachAvlNode();

                    return Left;
                    }

                Right = rightElement;
                return BalanceRightIfNeeded();
                }
            }

        /// <summary>
        /// Clears the subtree rooted in the node.
        /// </summary>
        internal override void Clear(UndoableNode owner)
            {
            Left.Clear(owner);
            Right.Clear(owner);

            // Children are cleared first, then this node is detached.
            DetachAvlNode();
            }

        #region Undo/redo serialization
        //--------------------------------------------------

        /// <summary>
        /// Serializing constructor.
        /// </summary>
        protected UndoableListAvlNode(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            this.index = info.GetInt32("Index");
            this.left = (UndoableListAvlBase<T>)info.GetValue("Left", typeof(UndoableListAvlBase<T>));
            this.right = (UndoableListAvlBase<T>)info.GetValue("Right", typeof(UndoableListAvlBase<T>));

            // Restores the parent links that the Left and Right setters would normally set.
            this.left.NodeInternals.AddOwner(this);
            this.right.NodeInternals.AddOwner(this);
            }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            base.GetObjectData(info, context);
            info.AddValue("Index", Index);
            info.AddValue("Left", Left, typeof(UndoableListAvlBase<T>));
            info.AddValue("Right", Right, typeof(UndoableListAvlBase<T>));
            }

        #endregion
        }

    #endregion
    }
