using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.ObjectModel;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// An undo-enabled cross reference list
	/// </summary>
	/// <remarks>
	/// <para>The class is a full featured .NET list and behaves exactly as what is expected from a list in .NET.
	/// The list is backed by an AVL-tree, which has the benefit that the list operations are O(log n) rather
	/// than O(n).</para>
	/// </remarks>
	[Serializable]
	internal sealed class UndoableCrossReferenceList<T> : UndoableCollectionNode, IList<T>, IUndoableCrossReferenceList where T : DocumentNode {
		private int avlCount;
		private AvlListEntry avlRoot;

		/// <summary>
		/// The count is routed through the session override so that it stays consistent with
		/// AvlRoot. Everywhere else it has to be read through this property, not through the field.
		/// </summary>
		int AvlCount { get { return GetAvlCountSessionOverride(avlCount); } set { if (!SetAvlCountSessionOverride(value)) avlCount = value; } }

		AvlListEntry AvlRoot {
			get { return GetAvlRootSessionOverride(avlRoot); }
			set {
				if (!SetAvlRootSessionOverride(value))
                    avlRoot = value;
			    // The new root is owned by the list. This runs even when a session override stored
			    // the value, and it is skipped when the root becomes null on Clear or on the last
			    // removal.
			    value?.SetOwnerOfAvlNode(this);

                // Close current validity span and drop any snapshots, since the node state has changed
                if (InternalNodeState == InternalNodeState.Attached || InternalNodeState == InternalNodeState.Shared)
                    UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
            }
		}

		internal override void ForEachChild(Action<Node> action, bool includeFrozen) {
			if (AvlRoot != null)
				action(AvlRoot);
		}

		private void AvlAdd(T value) {
			AvlInsert(AvlCount, value);
		}

		private void AvlInsert(int index, T value) {
			if (index < 0 || index > AvlCount)
				throw new ArgumentOutOfRangeException();

			// An empty list has no root, so the first element becomes a lone leaf rather than
			// being inserted into a tree.
			if (AvlCount == 0)
				AvlRoot = new AvlListLeaf(this, value);
			else
				AvlRoot = AvlRoot.Insert(this, index, value);

			// The count is updated only after the tree insert has returned, so a failed insert
			// leaves the count unchanged.
			++AvlCount;
		}

		private void AvlRemoveAt(int index) {
			// The bound lets index equal AvlCount through, so an out-of-range index at the end is
			// stopped by the public callers rather than here.
			if (index < 0 || index > AvlCount)
				throw new ArgumentOutOfRangeException();

			AvlRoot = AvlRoot.Remove(index);

			--AvlCount;
		}

		private T AvlSet(int index, T newValue) {
			if (index < 0 || index > AvlCount)
				throw new ArgumentOutOfRangeException();

			T oldValue = AvlRoot.Set(index, newValue);

            // Close current validity span and drop any snapshots, since the node state has changed
            if (InternalNodeState == InternalNodeState.Attached || InternalNodeState == InternalNodeState.Shared)
                UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();

			return oldValue;
		}

		private T AvlGetItem(int index) {
			if (index < 0 || index >= AvlCount)
				throw new ArgumentOutOfRangeException();

			return AvlRoot.Get(index);
		}

		/// <summary>
		/// Every public read goes through this full O(n) copy rather than a tree lookup, except the
		/// indexer. The copy is independent, so later edits to the list do not affect it.
		/// </summary>
		private List<T> AvlToList() {
			List<T> res = new List<T>(AvlCount);

			if (AvlCount > 0) {
				AvlRoot.ForEach(value => res.Add(value));
			}

			return res;
		}

		private void AvlClear() {
			if (AvlCount > 0) {
				// The leaves are detached, which releases their backwards pointers, before the
				// root is cleared. An empty list skips all of this because the root is null.
				AvlRoot.Clear();
				AvlCount = 0;
				AvlRoot = null;
			}
		}

		/// <summary>
		/// Determine the index of a leaf.
		/// </summary>
		/// <param name="leaf">The leaf to find.</param>
		/// <returns>The index of the leaf or -1 if not found.</returns>
		private int AvlIndexOfLeaf(AvlListLeaf leaf)
		{
			// Position is found by walking owners upward from the leaf. At each level, when the
			// child is the right child, the left count of that ancestor is added. Example: a leaf
			// that is the right child of a node with Index 1, which itself is the right child of
			// the root with Index 2, is at position 3.
			AvlListEntry root = AvlRoot;

			// A single-element list has the leaf as its root, so the upward walk would add nothing
			// and the answer is 0.
			if (ReferenceEquals(leaf, root))
				return 0;

			// Start by adding the index of the leaf to the total
			int index = 0;
			AvlListEntry target = leaf;
			IDocumentNodeOwner owner = leaf.NodeInternals.Owner;

			AvlListNode n = owner as AvlListNode;
			while (n != null)
			{
				// If the child is the right entry of a node then add the index value of that node to the total as well
				if (ReferenceEquals(target, n.Right))
					index += n.Index;

				// Set the new target
				target = n;

				// Set the next owner
				owner = n.NodeInternals.Owner;
				n = owner as AvlListNode;
			}

			// If the owner is 'this' then we found our index
			if (ReferenceEquals(owner, this))
				return index;

			// The leaf was not found
			return -1;
		}

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="propertyName">The name of the property that owns this node.</param>
		internal UndoableCrossReferenceList(PropertyName propertyName) : base(propertyName) {
			((IUndoableNodeBase) UndoableNodeInternals).ValidateElementType<T>();
			avlCount = 0;
			avlRoot = null;
		}

		#endregion

		#region Validation

		/// <summary>
		/// The rule is that a reference may only target a node whose state fits the state of this
		/// list. A list that is Attached or Shared accepts any target. States that are not listed
		/// throw, as does a null target.
		/// </summary>
		private void ValidateTargetAllowed(string argumentName, T target) {
			Robustness.ValidateArgumentNotNull(argumentName, target);

			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			switch (InternalNodeState) {
				case InternalNodeState.ConfiguringForRuntimeAttach:
					switch (target.InternalNodeState) {
						case InternalNodeState.Configuring:
						case InternalNodeState.Attached:
						case InternalNodeState.RuntimeAttached:
						case InternalNodeState.Reconfiguring:
						case InternalNodeState.Snapshot:
						case InternalNodeState.ConfiguringForRuntimeAttach:
						case InternalNodeState.Shared:
						case InternalNodeState.SharedSnapshot:
						case InternalNodeState.SharedRuntimeAttached:
							break;
						default:
							throw new InvalidOperationException(Localization.Format("Attempt to assign a Configuring For runtime attach CrossReference to a node that is in state '{0}'.", target.InternalNodeState));
					}
					break;
				case InternalNodeState.Configuring:
					switch (target.InternalNodeState) {
						case InternalNodeState.Configuring:
						case InternalNodeState.Attached:
						case InternalNodeState.Reconfiguring:
						case InternalNodeState.Shared:
							break;
						default:
							throw new InvalidOperationException(Localization.Format("Attempt to assign a Configuring CrossReference to a node that is in state '{0}'.", target.InternalNodeState));
					}
					break;
				case InternalNodeState.Reconfiguring:
					switch (target.InternalNodeState) {
						case InternalNodeState.Attached:
						case InternalNodeState.Reconfiguring:
						case InternalNodeState.Shared:
							break;
						default:
							throw new InvalidOperationException(Localization.Format("Attempt to assign a Reconfiguring CrossReference to a node that is in state '{0}'.", target.InternalNodeState));
					}
					break;
				case InternalNodeState.New:
					switch (target.InternalNodeState) {
						case InternalNodeState.New:
						case InternalNodeState.Configuring:
						case InternalNodeState.Attached:
						case InternalNodeState.RuntimeAttached:
						case InternalNodeState.Reconfiguring:
						case InternalNodeState.Snapshot:
						case InternalNodeState.Shared:
						case InternalNodeState.SharedSnapshot:
						case InternalNodeState.SharedRuntimeAttached:
							break;
						default:
							throw ExceptionHelper.InvalidOperation("Attempt to assign a New CrossReference to a node that is in state '{0}'.", target.InternalNodeState);
					}
					break;
				case InternalNodeState.Attached:
				case InternalNodeState.Shared:
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to assign to a node that is in state '{0}'.", InternalNodeState);
			}
		}

		#endregion

		#region IList members

		/// <summary>
		/// Adds an item to the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.
		/// </summary>
		/// <param name="item">The object to add to the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.</param>
		public void Add(T item) {
			ValidateTargetAllowed("item", item);

			// Count is read when the command is built, so the item goes at the end as measured at
			// that moment.
			NodeInternals.InternalTransaction(() => NodeInternals.ExecuteCommand(new InsertCommand(this, Count, item)));
		}

		/// <summary>
		/// Removes all items from the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.
		/// </summary>
		public void Clear() {
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			if (Count > 0) {
				NodeInternals.InternalTransaction(() => {
					// The old elements are kept so that undoing the ReplaceAllCommand can restore
					// them in the same order.
					T[] allOldElements = AvlToList().ToArray();
					NodeInternals.ExecuteCommand(new ReplaceAllCommand(this, allOldElements, new T[] { }));
				});
			}
		}

		/// <summary>
		/// Determines whether the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.</param>
		/// <returns>True if item is found in the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>; otherwise, false.</returns>
		public bool Contains(T item) {
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return AvlToList().Contains(item);
		}

		/// <summary>
		/// Copies the elements of the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> to an <see cref="System.Array"/>, starting at a particular index.
		/// </summary>
		/// <param name="array">The one-dimensional Array that is the destination of the elements copied from UndoableCrossReferenceList. The Array must have zero-based indexing.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		public void CopyTo(T[] array, int arrayIndex) {
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			AvlToList().CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets the number of elements contained in the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.
		/// </summary>
		/// <returns>The number of elements contained in the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.</returns>
		public int Count {
			get {
				UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

				return AvlCount;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> is read-only.
		/// </summary>
		/// <returns>Always returns false.</returns>
		bool ICollection<T>.IsReadOnly {
			get { return false; }
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.
		/// </summary>
		/// <param name="item">The object to remove from the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.</param>
		/// <returns>
		/// True if item was successfully removed from the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>; otherwise, false. This method also returns false if item is not found in the original <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.
		///</returns>
		public bool Remove(T item) {
			Robustness.ValidateArgumentNotNull("item", item);

			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			// Only the first occurrence is removed, and the element itself is recorded so that
			// undo can put it back at the same index.
			int index = AvlToList().IndexOf(item);
			if (index < 0)
				return false;

			DoRemoveItemTransaction(index, item);

			return true;
		}

		private void DoRemoveItemTransaction(int index, T oldValue) {
			NodeInternals.InternalTransaction(() => NodeInternals.ExecuteCommand(new RemoveCommand(this, index, oldValue)));
		}

		/// <summary>
		/// Determines the index of a specific item in the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.</param>
		/// <returns>The index of item if found in the list; otherwise, -1.</returns>
		public int IndexOf(T item) {
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return AvlCount == 0 ? -1 : AvlToList().IndexOf(item);
		}

		/// <summary>
		/// Inserts an item to the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The object to insert into the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.</param>
		public void Insert(int index, T item) {
			ValidateTargetAllowed("item", item);

			if (index < 0 || index > AvlCount)
				throw new ArgumentOutOfRangeException();

			// The list is changed only through commands inside a transaction, so each edit can be
			// undone and redone.
			NodeInternals.InternalTransaction(() => NodeInternals.ExecuteCommand(new InsertCommand(this, index, item)));
		}

		/// <summary>
		/// Removes the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt(int index) {
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			if (index < 0 || index >= AvlCount)
				throw new ArgumentOutOfRangeException();

			// The element is read before the remove so the command can reinsert it on undo.
			T oldValue = AvlGetItem(index);

			DoRemoveItemTransaction(index, oldValue);
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <value>The element.</value>
		public T this[int index] {
			get {
				UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

				return AvlGetItem(index);
			}
			set {
				ValidateTargetAllowed("value", value);

				if (index < 0 || index >= AvlCount)
					throw new ArgumentOutOfRangeException();

				NodeInternals.InternalTransaction(() => NodeInternals.ExecuteCommand(new SetCommand(this, index, value)));
			}
		}

		#endregion

		#region IEnumerable members

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An System.Collections.Generic.IEnumerator&lt;T&gt; that can be used to iterate through the collection.</returns>
		public IEnumerator<T> GetEnumerator() {
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return AvlToList().GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An System.Collections.IEnumerator object that can be used to iterate through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion

		#region Commands

		#region CommandBase

		/// <summary>
		/// A comand abstrat base class.
		/// </summary>
		[Serializable]
		private abstract class CommandBase : UndoableCommandBase {
			private readonly UndoableCrossReferenceList<T> target;

			/// <summary>
			/// The target of the command.
			/// </summary>
			protected UndoableCrossReferenceList<T> Target {
				get { return target; }
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="CommandBase"/> class.
			/// </summary>
			/// <param name="target">The target.</param>
			protected CommandBase(UndoableCrossReferenceList<T> target) {
				this.target = target;
			}

			/// <summary>
			/// Gets a string describing the command.
			/// </summary>
			/// <value>A string showing a list of targets affected by the command.</value>
			public override string DisplayName {
				get {
					return string.Empty;
				}
			}

			/// <summary>
			/// Do command again.
			/// </summary>
			public override void Reexecute() {
				// Redo runs Execute again, so every command's Execute must be repeatable from the
				// state that Unexecute leaves behind.
				Execute();
			}

			/// <summary>
			/// Undo command.
			/// </summary>
			public override void Unexecute() {
				base.Unexecute();
			}

			/// <summary>
			/// Get the changed property tuple for this command.
			/// </summary>
			/// <returns>The changed property tuple.</returns>
			public override ChangedProperty GetChangedProperty() {
				// The change is reported against the owning node and this list's property name,
				// not against the list itself.
				return new ChangedProperty((DocumentNode) target.NodeInternals.Owner, target.UndoableNodeInternals.PropertyName);
			}
		}
		#endregion commandbase

		#region SetCommand
		/// <summary>
		/// Command used to change a value in the list.
		/// </summary>
		[Serializable]
		private class SetCommand : CommandBase {
			private int index;
			private T element;

			public SetCommand(UndoableCrossReferenceList<T> target, int index, T element)
				: base(target) {
				this.index = index;
				// The field holds the value to write next. Each Execute swaps it with the value
				// currently stored, so running Execute again, as Unexecute does, restores the
				// previous value.
				this.element = element;
			}

			public override void Execute() {
				element = Target.AvlSet(index, element);
			}

			public override void Unexecute() {
				Execute();
			}
		}
		#endregion setcommand

		#region InsertCommand

		/// <summary>
		/// Command used to insert a value in the list.
		/// </summary>
		[Serializable]
		private class InsertCommand : CommandBase {
			private int index;
			private T element;

			public InsertCommand(UndoableCrossReferenceList<T> target, int index, T element)
				: base(target) {
				this.index = index;
				this.element = element;
			}

			public override void Execute() {
				Target.AvlInsert(index, element);
			}

			public override void Unexecute() {
				// Undo removes the element at the same index, which assumes the list is in the
				// state right after Execute.
				Target.AvlRemoveAt(index);
			}
		}

		#endregion insertcommand

		#region InsertRangeCommand

		/// <summary>
		/// Command used to insert multiple values in the list.
		/// </summary>
		[Serializable]
		private class InsertRangeCommand : CommandBase {
			private int index;
			private T[] elements;

			public InsertRangeCommand(UndoableCrossReferenceList<T> target, int index, T[] elements)
				: base(target) {
				this.index = index;
				this.elements = elements;
			}

			public override void Execute() {
				// The elements are inserted at consecutive positions so they keep their order.
				// Example: at index 2, elements a and b land at 2 and 3.
				for (int i = 0; i < elements.Length; ++i)
					Target.AvlInsert(index + i, elements[i]);
			}

			public override void Unexecute() {
				// Each removal shifts the next element down to the same index, so removing at
				// index Length times undoes the whole range.
				for (int i = 0; i < elements.Length; ++i)
					Target.AvlRemoveAt(index);
			}
		}
		#endregion insertrangecommand

		#region RemoveRangeCommand

		/// <summary>
		/// Command used to remove multiple values in the list.
		/// </summary>
		[Serializable]
		private class RemoveRangeCommand : CommandBase {
			private int index;
			private T[] elements;

			public RemoveRangeCommand(UndoableCrossReferenceList<T> target, int index, T[] elements)
				: base(target) {
				this.index = index;
				this.elements = elements;
			}

			public override void Execute() {
				// Each removal shifts the next element down to index, so removing there Length
				// times takes out the whole range.
				for (int i = 0; i < elements.Length; ++i)
					Target.AvlRemoveAt(index);
			}

			public override void Unexecute() {
				// Reinsert in ascending positions so the original order comes back.
				for (int i = 0; i < elements.Length; ++i)
					Target.AvlInsert(index + i, elements[i]);
			}
		}
		#endregion removerangecommand

		#region RemoveCommand

		/// <summary>
		/// Command used to remove a value from the list.
		/// </summary>
		[Serializable]
		private class RemoveCommand : CommandBase {
			private int index;
			private T element;

			public RemoveCommand(UndoableCrossReferenceList<T> target, int index, T element)
				: base(target) {
				this.index = index;
				this.element = element;
			}

			public override void Execute() {
				Target.AvlRemoveAt(index);
			}

			public override void Unexecute() {
				Target.AvlInsert(index, element);
			}
		}

		#endregion removecommand
		#region ReplaceAllCommand

		/// <summary>
		/// Command used to remove replace all values in the list with new ones.
		/// </summary>
		[Serializable]
		private class ReplaceAllCommand : CommandBase {
			private T[] oldElements;
			private T[] newElements;

			public ReplaceAllCommand(UndoableCrossReferenceList<T> target, T[] oldElements, T[] newElements)
				: base(target) {
				this.oldElements = oldElements;
				this.newElements = newElements;
			}

			public override void Execute() {
				// The list is rebuilt from scratch in both directions, so undo is as costly as the
				// original command, O(n log n).
				Target.AvlClear();
				foreach (T element in newElements)
					Target.AvlAdd(element);
			}

			public override void Unexecute() {
				Target.AvlClear();
				foreach (T element in oldElements)
					Target.AvlAdd(element);
			}
		}
		#endregion
		#endregion commands

		#region AVL tree

		private abstract class AvlListEntry : AvlNode {
			int height;

			internal abstract void ForEach(Action<T> action);

			internal abstract AvlListEntry Remove(int index);

			internal abstract AvlListEntry Insert(UndoableCrossReferenceList<T> undoableCrossReferenceList, int index, T target);

			internal abstract void Clear();

			internal abstract T Get(int index);

			internal abstract T Set(int index, T element);

			internal int Height { get { return GetAvlNodeHeightSessionOverride(height); } set { if (!SetAvlNodeHeightSessionOverride(value)) height = value; } }

			internal AvlListEntry(UndoableCrossReferenceList<T> undoableCrossReferenceList, int height) : base(undoableCrossReferenceList) {
				this.height = height;
			}

			#region Serialization

			/// <summary>
			/// Initializes a new instance of the AvlListEntry class when used as a constructor for a class that
			/// extends this one.
			/// </summary>
			/// <param name="info">Serialization info.</param>
			/// <param name="context">Serialization context.</param>
			protected AvlListEntry(SerializationInfo info, StreamingContext context)
				: base(info, context) {
				height = info.GetInt32("Height");
			}

			/// <summary>
			/// Populates a serialization info with the data needed to serialize the target object.
			/// </summary>
			/// <param name="info">Serialization info.</param>
			/// <param name="context">Serialization context.</param>
			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
				info.AddValue("Height", Height);
			}

			#endregion
		}

		private class AvlListLeaf : AvlListEntry, IUndoableNodeCrossReferenceProperty, IUndoableNodeBaseCrossReference {
			/// <summary>
			/// In states where backwards pointers are kept up, the old target's pointer is removed
			/// before the value is swapped and the new target's pointer is added after, so each
			/// target only ever points back to leaves that really reference it.
			/// </summary>
			T Value { get { return NodeState.Value; } set {
					switch (InternalNodeState) {
						case InternalNodeState.Configuring:
						case InternalNodeState.Attached:
						case InternalNodeState.Reconfiguring:
						case InternalNodeState.ConfiguringForRuntimeAttach:
						case InternalNodeState.Shared:
							RemoveBackwardsPointer();
							NodeState.Value = value;
							AddBackwardsPointer();
							break;
						default:
							NodeState.Value = value;
							break;
					}
				} }

			void IUndoableNodeBaseCrossReference.RemoveBackwardsPointer() {
				RemoveBackwardsPointer();
			}

			private void RemoveBackwardsPointer() {
				switch (InternalNodeState) {
					case InternalNodeState.Configuring:
					case InternalNodeState.Attached:
					case InternalNodeState.Frozen:
					case InternalNodeState.Reconfiguring:
					case InternalNodeState.ConfiguringForRuntimeAttach:
					case InternalNodeState.Shared:
					case InternalNodeState.SharedFrozen:
						T value = Value;
						// A null value has no target to point back from, which happens after
						// Remove or Clear.
						if (value != null) {
							((IDocumentNode) value).RemoveBackwardsPointerToCrossReference(this);
						}
						break;

					default:
						throw new InvalidOperationException(Localization.Format("Attempt to remove backwards pointer to a node in state '{0}'", InternalNodeState));
				}
			}

			void IUndoableNodeBaseCrossReference.AddBackwardsPointer() {
				AddBackwardsPointer();
			}

			private void AddBackwardsPointer() {
				switch (InternalNodeState) {
					case InternalNodeState.Configuring:
					case InternalNodeState.Attached:
					case InternalNodeState.Frozen:
					case InternalNodeState.Reconfiguring:
					case InternalNodeState.ConfiguringForRuntimeAttach:
					case InternalNodeState.Shared:
					case InternalNodeState.SharedFrozen:
						T value = Value;
						if (value != null) {
							((IDocumentNode) value).AddBackwardsPointerToCrossReference(this);
						}
						break;
					default:
						throw new InvalidOperationException(Localization.Format("Attempt to add backwards pointer to a node in state '{0}'", InternalNodeState));
				}

			}

			internal AvlListLeaf(UndoableCrossReferenceList<T> undoableCrossReferenceList, T value) : base(undoableCrossReferenceList, 1) {
				Value = value;
			}

			IUndoableCrossReferenceListLeafNodeState<T> NodeState { get { return (IUndoableCrossReferenceListLeafNodeState<T>) ((INode) this).NodeState; } }

			internal override NodeState CreateNodeState(InternalNodeState internalNodeState) {
				switch (internalNodeState) {
					case InternalNodeState.New:
						return new NewUndoableCrossReferenceListLeafNodeState<T>();
					case InternalNodeState.Detached:
						return new DetachedUndoableCrossReferenceListLeafNodeState<T>();
					case InternalNodeState.Frozen:
						return new FrozenUndoableCrossReferenceListLeafNodeState<T>();
					case InternalNodeState.Attached:
						return new AttachedUndoableCrossReferenceListLeafNodeState<T>();
					case InternalNodeState.Configuring:
						return new ConfiguringUndoableCrossReferenceListLeafNodeState<T>();
					case InternalNodeState.Reconfiguring:
						return new ReconfiguringUndoableCrossReferenceListLeafNodeState<T>();
					case InternalNodeState.ConfiguringForRuntimeAttach:
						return new ConfiguringForRuntimeAttachUndoableCrossReferenceListLeafNodeState<T>();
					case InternalNodeState.EnqueuedToBeAttached:
						return new EnqueuedToBeAttachedUndoableCrossReferenceListLeafNodeState<T>();
					case InternalNodeState.EnqueuedToBeFrozen:
						return new EnqueuedToBeFrozenUndoableCrossReferenceListLeafNodeState<T>();
				}
				throw new InvalidOperationException(Localization.FormatInvariant("Attempt to create node state for an undoable node for internal node state '{0}'", internalNodeState));
			}

			internal override SnapshotNodeState CreateSnapshotNodeState(int generation, int childCount) {
				return new SnapshotUndoableCrossReferenceListLeafNodeState<T>(generation);
			}

			internal override void ForEach(Action<T> action) {
				action(Get(0));
			}

			internal override T Get(int index) {
				switch (InternalNodeState) {
					case InternalNodeState.New:
					case InternalNodeState.Configuring:
					case InternalNodeState.EnqueuedToBeAttached:
					case InternalNodeState.Attached:
					case InternalNodeState.Detached:
					case InternalNodeState.Reconfiguring:
					case InternalNodeState.Shared:
						return Value;
					case InternalNodeState.RuntimeAttached:
					case InternalNodeState.Snapshot:
					case InternalNodeState.SharedSnapshot:
					case InternalNodeState.SharedRuntimeAttached:
						// Snapshot and runtime states do not hold the target directly. They
						// resolve it through the snapshot multiplexor.
						return (T) NodeState.SnapshotMultiplexorOfTargetNode.GetNode();
				}
				throw ExceptionHelper.InvalidOperation("Attempt to read from a node that is in state '{0}'.", InternalNodeState);
			}

			internal override T Set(int index, T element) {
				T oldValue = Value;
				Value = element;
				// Setting the value changes this leaf's state, so any snapshot of it is out of
				// date.
				DropSnapshotOfThisAvlNode();
				return oldValue;
			}

			internal override AvlListEntry Insert(UndoableCrossReferenceList<T> undoableCrossReferenceList, int index, T value) {
				// A leaf turns into a two-leaf node. Position 0 puts the new value first, and any
				// other position puts it after this leaf. The new node starts with height 2 and
				// Index 1.
				return index == 0 ? new AvlListNode(undoableCrossReferenceList, new AvlListLeaf(undoableCrossReferenceList, value), this) :
													 new AvlListNode(undoableCrossReferenceList, this, new AvlListLeaf(undoableCrossReferenceList, value));
			}

			internal override AvlListEntry Remove(int index) {
				// Clearing the value first releases the target's backwards pointer before the leaf
				// is detached.
				Value = null;
				DetachAvlNode();
				// Null tells the parent that this leaf is gone, so the parent replaces itself with
				// its other child.
				return null;
			}

			internal override void Clear() {
				Value = null;
				DetachAvlNode();
			}

			#region Serialization
			/// <summary>
			/// Initializes a new instance of the AvlListLeaf class.
			/// </summary>
			/// <param name="info">Serialization info.</param>
			/// <param name="context">Serialization context.</param>
			protected AvlListLeaf(SerializationInfo info, StreamingContext context)
				: base(info, context) {
				// Only clone serialization carries the value. A snapshot leaf resolves its target
				// through the multiplexor instead.
				if (context.IsCloneSerialization())
					NodeState.Value = (T) info.GetValue("Value", typeof(T));
			}

			/// <summary>
			/// Populates a serialization info with the data needed to serialize the target object.
			/// </summary>
			/// <param name="info">Serialization info.</param>
			/// <param name="context">Serialization context.</param>
			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
				if (context.IsSnapshotSerialization()) { // Nothing to serialize
				} else if (context.IsCloneSerialization()) {
					// The target is written as a non-owning reference, so cloning the list does
					// not clone or take over the target node.
					info.AddValue("Value", new NonOwningReference((object) Value, typeof(T)));
				} else
					throw new InvalidOperationException("Attempt to serialize an UndoableCrossReference.AvlLeaf when not taking snapshots or cloning.");
			}
			#endregion Serialization

			/// <summary>
			/// Reacts to the detach of documentNode.
			/// </summary>
			/// <param name="documentNode">The document node.</param>
			public void ReactToDetachOfReferencedNode(DocumentNode documentNode) {
				// The leaf finds its own position so that removing it when the target detaches
				// goes through a normal undoable RemoveCommand.
				UndoableCrossReferenceList<T> undoableCrossReferenceList = NodeInternals.GetAncestor<UndoableCrossReferenceList<T>>();
				int index = undoableCrossReferenceList.AvlIndexOfLeaf(this);
				if (index < 0)
					throw new InvalidOperationException("Unable to determine index of an UndoableCrossReferenceList<T>.AvlListLeaf.");

				undoableCrossReferenceList.DoRemoveItemTransaction(index, Value);
			}

			/// <summary>
			/// Used to set the snapshot multiplexor of target.
			/// </summary>
			public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode {
				set { NodeState.SnapshotMultiplexorOfTargetNode = value; }
			}

			/// <summary>
			/// Used to get and set the cross reference.
			/// </summary>
			public DocumentNode Target { get { return Value; } set { Value = (T) value; } }

			/// <summary>
			/// Does nothing in AvlListLeaf.
			/// </summary>
			/// <param name="target">The target node.</param>
			public void ExecuteSetCommand(DocumentNode target) {
			}

			internal override void ForEachChild(Action<Node> action, bool includeFrozen) {
			}
		}

		private class AvlListNode : AvlListEntry {
			int index;
			AvlListEntry left;
			AvlListEntry right;

			/// <summary>
			/// Index holds the element count of the left subtree, not a position in the list.
			/// Insert, Remove and both rotations keep it in step, and Get, Set, Insert and Remove
			/// all depend on it to route by position.
			/// </summary>
			internal int Index { get { return GetAvlNodeValueSessionOverride(index); } set { if (!SetAvlNodeValueSessionOverride(value)) index = value; } }

			/// <summary>
			/// Setting a child takes ownership of it and drops this node's snapshot. The value must
			/// not be null.
			/// </summary>
			internal AvlListEntry Left { get { return GetAvlNodeLeftChildSessionOverride(left); } set { if (!SetAvlNodeLeftChildSessionOverride(value)) left = value; value.SetOwnerOfAvlNode(this); DropSnapshotOfThisAvlNode(); } }
			internal AvlListEntry Right { get { return GetAvlNodeRightChildSessionOverride(right); } set { if (!SetAvlNodeRightChildSessionOverride(value)) right = value; value.SetOwnerOfAvlNode(this); DropSnapshotOfThisAvlNode(); } }

			internal AvlListNode(UndoableCrossReferenceList<T> undoableCrossReferenceList, AvlListLeaf left, AvlListLeaf right)
				: base(undoableCrossReferenceList, 2) {
				Left = left;
				Right = right;
				// The field is written directly because both children are leaves, which makes the
				// left count 1.
				index = 1;
			}

			private void UpdateHeight() {
				Height = Math.Max(Left.Height, Right.Height) + 1;
			}

			private AvlListNode RotateRight() {
				AvlListNode x = (AvlListNode) Left;

				Left = x.Right;
				// After the rotation this node's left subtree is x's old right subtree, so x's
				// left count is taken off. Example: Index 5 with x.Index 2 leaves 3.
				Index -= x.Index;

				x.Right = this;

				// This node is now a child of x, so its height has to be recomputed before x's
				// height, which reads it.
				UpdateHeight();
				x.UpdateHeight();

				return x;
			}

			private AvlListNode RotateLeft() {
				AvlListNode x = (AvlListNode) Right;

				Right = x.Left;
				// x's left subtree now holds this node's whole left subtree, this node itself, and
				// x's old left subtree. Its count is this node's Index plus x's own. Example: 3 +
				// 2 = 5.
				x.Index = x.Index + Index;

				x.Left = this;

				// This node is now a child of x, so its height has to be recomputed before x's
				// height, which reads it.
				UpdateHeight();
				x.UpdateHeight();

				return x;
			}

			private AvlListNode BalanceRightIfNeeded() {
				if (Left.Height > Right.Height + 1) {
					AvlListNode x = (AvlListNode) Left;
					// When the inner grandchild is the taller one, a single rotation would leave
					// the tree unbalanced, so the left child is rotated left first. This is the
					// double rotation.
					if (x.Left.Height >= x.Right.Height)
						return RotateRight();
					Left = x.RotateLeft();
					return RotateRight();
				} else {
					UpdateHeight();
					return this;
				}
			}

			private AvlListNode BalanceLeftIfNeeded() {
				if (Right.Height > Left.Height + 1) {
					AvlListNode x = (AvlListNode) Right;
					// When the inner grandchild is the taller one, a single rotation would leave
					// the tree unbalanced, so the right child is rotated right first. This is the
					// double rotation.
					if (x.Right.Height >= x.Left.Height)
						return RotateLeft();
					Right = x.RotateRight();
					return RotateLeft();
				} else {
					UpdateHeight();
					return this;
				}
			}

			internal override void ForEachChild(Action<Node> action, bool includeFrozen) {
				action(Left);
				action(Right);
			}

			internal override void ForEach(Action<T> action) {
				Left.ForEach(action);
				Right.ForEach(action);
			}

			/// <summary>
			/// Index is the number of elements in the left subtree. Lower positions go left, and
			/// the rest go right with Index taken off. Example: with Index 3, position 5 becomes
			/// position 2 in the right subtree.
			/// </summary>
			internal override T Get(int index) {
				if (index < Index)
					return Left.Get(index);
				return Right.Get(index - Index);
			}

			internal override T Set(int index, T element) {
				T oldValue;
				if (index < Index)
					oldValue = Left.Set(index, element);
				else
					oldValue = Right.Set(index - Index, element);
				DropSnapshotOfThisAvlNode();
				return oldValue;
			}

			/// <summary>
			/// Positions below Index go left. A position equal to Index goes right, at position
			/// zero of the right subtree, so an append at Count always lands on the far right.
			/// </summary>
			internal override AvlListEntry Insert(UndoableCrossReferenceList<T> undoableCrossReferenceList, int index, T value) {
				if (index < Index) {
					Left = Left.Insert(undoableCrossReferenceList, index, value);
					// The new element went into the left subtree, so the left count grows by one.
					// A right-side insert leaves Index unchanged.
					++Index;
					return BalanceRightIfNeeded();
				}

				Right = Right.Insert(undoableCrossReferenceList, index - Index, value);
				return BalanceLeftIfNeeded();
			}

			internal override AvlListEntry Remove(int index) {
				AvlListEntry rem;
				if (index < Index) {
					rem = Left.Remove(index);
					// The removed element was a leaf that was this node's direct child. This node
					// has no other purpose, so it detaches and its sibling subtree moves up in its
					// place. Every internal node therefore always has exactly two children.
					if (rem == null) { // removed the left one
						DetachAvlNode();
						return Right;
					} else {
						Left = rem;
						// Removing from the left subtree makes the right side relatively taller,
						// so the balancing is done toward the left.
						--Index;
						return BalanceLeftIfNeeded();
					}
				}
				else {
					rem = Right.Remove(index - Index);
					if (rem == null) { // removed the right one
						DetachAvlNode();
						return Left;
					} else {
						Right = rem;
						return BalanceRightIfNeeded();
					}
				}
			}

			internal override void Clear() {
				Left.Clear();
				Right.Clear();
				DetachAvlNode();
			}

			#region Serialization
			/// <summary>
			/// Initializes a new instance of the AvlListNode class.
			/// </summary>
			/// <param name="info">Serialization info.</param>
			/// <param name="context">Serialization context.</param>
			protected AvlListNode(SerializationInfo info, StreamingContext context)
				: base(info, context) {
				index = info.GetInt32("Index");
				left = (AvlListEntry) info.GetValue("Left", typeof(AvlListEntry));
				right = (AvlListEntry) info.GetValue("Right", typeof(AvlListEntry));
				// Ownership is restored here because the child setters are not used during
				// deserialization.
				left.NodeInternals.AddOwner(this);
				right.NodeInternals.AddOwner(this);
			}

			/// <summary>
			/// Populates a serialization info with the data needed to serialize the target object.
			/// </summary>
			/// <param name="info">Serialization info.</param>
			/// <param name="context">Serialization context.</param>
			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
				info.AddValue("Index", Index);
				info.AddValue("Left", Left, typeof(AvlListEntry));
				info.AddValue("Right", Right, typeof(AvlListEntry));
			}
			#endregion Serialization
		}
		#endregion AVL

		#region Helpers

		#region Similar to .NET List<T>

		/// <summary>
		/// Copies the elements of the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> to a new array.
		/// </summary>
		/// <returns>An array containing the elements of the list.</returns>
		public T[] ToArray() {
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return AvlToList().ToArray();
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.
		/// </summary>
		/// <param name="collection">The collection whose elements should be added to the end of the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>. The collection itself cannot be null, but it can contain elements that are null, if type T is a reference type.</param>
		public void AddRange(IEnumerable<T> collection) {
			Robustness.ValidateArgumentNotNull("collection", collection);

			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			InsertRange(AvlCount, collection);
		}

		/// <summary>
		/// Inserts the elements of a collection into the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which the new elements should be inserted.</param>
		/// <param name="collection">The collection whose elements should be inserted into the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>. The collection itself cannot be null, but it can contain elements that are null, if type T is a reference type.</param>
		public void InsertRange(int index, IEnumerable<T> collection) {
			Robustness.ValidateArgumentNotNull("collection", collection);

			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			if (index < 0 || index > AvlCount)
				throw new ArgumentOutOfRangeException();

			List<T> items = new List<T>();
			foreach (T item in collection) {
				ValidateTargetAllowed("collection item", item);
				items.Add(item);
			}

			NodeInternals.InternalTransaction(() => NodeInternals.ExecuteCommand(new InsertRangeCommand(this, index, items.ToArray())));
		}

		/// <summary>
		/// Removes a range of elements from the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.
		/// </summary>
		/// <param name="index">The zero-based starting index of the range of elements to remove.</param>
		/// <param name="count">The number of elements to remove.</param>
		public void RemoveRange(int index, int count) {
			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			// The bound is checked only for index. A count that runs past the end fails in the
			// copy loop, and that exception is turned into an ArgumentException.
			if (index < 0 || index >= AvlCount)
				throw new ArgumentOutOfRangeException();

			// A zero count returns before the transaction, so no empty command is recorded.
			if (0 == count)
				return;

			try {

				NodeInternals.InternalTransaction(() =>
				{
					List<T> listTemp = AvlToList();
					T[] etemp = new T[count];

					for (int i = 0; i < count; ++i)
						etemp[i] = listTemp[index + i];

					NodeInternals.ExecuteCommand(new RemoveRangeCommand(this, index, etemp));
				});
			}
			catch (OverflowException e) {
				// Convert exceptions to that required by the IList<T> interface
				throw new ArgumentException(e.Message);
			}
			catch (ArgumentOutOfRangeException e) {
				// Convert exceptions to that required by the IList<T> interface
				throw new ArgumentException(e.Message);
			}
			catch (ArgumentNullException e) {
				// Convert exceptions to that required by the IList<T> interface
				throw new ArgumentException(e.Message);
			}
		}

		/// <summary>
		/// Replaces the elements of the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> with the elements of the supplied collection.
		/// </summary>
		/// <param name="collection">The supplied collection. The collection itself cannot be null, but it can contain elements that are null, if type T is a reference type.</param>
		public void ReplaceAll(IEnumerable<T> collection) {
			Robustness.ValidateArgumentNotNull("collection", collection);

			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			// The old elements are taken before the new ones are validated. If an item is invalid,
			// the method throws before any command runs.
			T[] allOldElements = AvlToList().ToArray();

			List<T> newElements = new List<T>();
			foreach (T item in collection) {
				ValidateTargetAllowed("collection item", item);
				newElements.Add(item);
			}

			NodeInternals.InternalTransaction(() => NodeInternals.ExecuteCommand(new ReplaceAllCommand(this, allOldElements, newElements.ToArray())));
		}

		/// <summary>
		/// Removes all the elements that match the conditions defined by the specified predicate.
		/// </summary>
		/// <param name="match">The System.Predicate&lt;T&gt; delegate that defines the conditions of the elements to remove.</param>
		/// <exception cref="ArgumentNullException">Thrown if predicate is null.</exception>
		public void RemoveAll(Predicate<T> match) {
			Robustness.ValidateArgumentNotNull("match", match);

			FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

			List<T> l = AvlToList();
			l.RemoveAll(match);
			// The result is applied as a single ReplaceAll, so one undo brings back every removed
			// element.
			ReplaceAll(l);
		}

		/// <summary>
		/// Returns a read-only <see cref="IList&lt;T&gt;"/> wrapper for the current collection.
		/// </summary>
		/// <returns>A <see cref="T:System.Collections.ObjectModel.ReadOnlyCollection`1"></see> that acts as a read-only wrapper around the current <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.</returns>
		public IList<T> AsReadOnly() {
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return AvlToList().AsReadOnly();
		}

		#region List to array conversions

		internal List<T> ToList() {
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return AvlToList();
		}

		/// <summary>
		/// Returns a .NET Collection which contains the same items as the list.
		/// </summary>
		/// <remarks>The result is a snapshot of the elements and not further changes to the list, will be reflected by the collection object.</remarks>
		/// <returns>A new .NET collection containing the same elements as the list.</returns>
		public Collection<T> ToCollection() {
			UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

			return new Collection<T>(AvlToList());
		}

		#endregion

		/// <summary>
		/// Searches for an element that matches the conditions defined by the specified predicate, and returns the first occurrence within the entire <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.
		/// </summary>
		/// <param name="match">The System.Predicate&lt;T&gt; delegate that defines the conditions of the element to search for.</param>
		/// <returns>The first element that matches the conditions defined by the specified predicate, if found; otherwise, the default value for type T.</returns>
		/// <exception cref="ArgumentNullException">Thrown if predicate is null.</exception>
		public T Find(Predicate<T> match) {
			return ToList().Find(match);
		}

		/// <summary>
		/// Determines whether the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> contains elements that match the conditions defined by the specified predicate.
		/// </summary>
		/// <param name="match">The System.Predicate&lt;T&gt; delegate that defines the conditions of the elements to search for.</param>
		/// <returns>True if the <see cref="UndoableCrossReferenceList&lt;T&gt;"/> contains one or more elements that match the conditions defined by the specified predicate; otherwise, false.</returns>
		public bool Exists(Predicate<T> match) {
			return ToList().Exists(match);
		}

		/// <summary>
		/// Sorts the elements in the entire <see cref="UndoableCrossReferenceList&lt;T&gt;"/> using the default comparer.
		/// </summary>
		public void Sort() {
			List<T> l = AvlToList();
			l.Sort();
			ReplaceAll(l);
		}

		/// <summary>
		/// Sorts the elements in the entire <see cref="UndoableCrossReferenceList&lt;T&gt;"/> using the specified comparer.
		/// </summary>
		/// <param name="comparison">The System.Comparison&lt;T&gt; to use when comparing elements.</param>
		/// <exception cref="ArgumentNullException">Thrown if comparison is null.</exception>
		/// <exception cref="ArgumentException">Thrown if the implementation of comparison caused an error during the sort. For example, comparison might not return 0 when comparing an item with itself.</exception>
		/// <exception cref="InvalidOperationException">Thrown if comparison is null, and the default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default cannot find an implementation of the System.IComparable&lt;T&gt; generic interface or the System.IComparable interface for type T.</exception>
		public void Sort(Comparison<T> comparison) {
			List<T> l = AvlToList();
			l.Sort(comparison);
			ReplaceAll(l);
		}

		/// <summary>
		/// Sorts the elements in the entire <see cref="UndoableCrossReferenceList&lt;T&gt;"/> using the specified comparer.
		/// </summary>
		/// <param name="comparer">The System.Collections.Generic.IComparer&lt;T&gt; implementation to use when comparing elements, or null to use the default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default.</param>
		/// <exception cref="InvalidOperationException">Thrown if comparer is null, and the default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default cannot find an implementation of the System.IComparable&lt;T&gt; generic interface or the System.IComparable interface for type T.</exception>
		/// <exception cref="ArgumentException">Thrown if the implementation of comparer caused an error when sorting the elements in the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>.</exception>
		public void Sort(IComparer<T> comparer) {
			List<T> l = AvlToList();
			l.Sort(comparer);
			ReplaceAll(l);
		}

		/// <summary>
		/// Sorts the elements in a range of elements in <see cref="UndoableCrossReferenceList&lt;T&gt;"/> using the specified comparer.
		/// </summary>
		/// <param name="index">The zero-based starting index of the range to sort.</param>
		/// <param name="count">The length of the range to sort.</param>
		/// <param name="comparer">The System.Collections.Generic.IComparer&lt;T&gt; implementation to use when comparing elements, or null to use the default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default.</param>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if index is less than 0 or count is less than 0.</exception>
		/// <exception cref="ArgumentException">Thrown if index and count do not specify a valid range in the <see cref="UndoableCrossReferenceList&lt;T&gt;"/>, or if the implementation of comparer caused an error during the sort. For example, comparer might not return 0 when comparing an item with itself.</exception>
		/// <exception cref="InvalidOperationException">Thrown if comparer is null, and the default comparer System.Collections.Generic.Comparer&lt;T&gt;.Default cannot find an implementation of the System.IComparable&lt;T&gt; generic interface or the System.IComparable interface for type T.</exception>
		public void Sort(int index, int count, IComparer<T> comparer) {
			List<T> l = AvlToList();
			l.Sort(index, count, comparer);
			ReplaceAll(l);
		}
		#endregion

		internal void Move(int fromIndex, int toIndex) {
			// Both indices must be below Count, so a move cannot target the position after the
			// last element.
			Robustness.ValidateArgumentIndex("fromIndex", Count, fromIndex);
			Robustness.ValidateArgumentIndex("toIndex", Count, toIndex);

			if (fromIndex == toIndex)
				return;

			NodeInternals.InternalTransaction(() =>
			{
				List<T> l = AvlToList();
				T ele = l[fromIndex];
				l.RemoveAt(fromIndex);
				l.Insert(toIndex, ele);
				// The whole list is rebuilt with ReplaceAll, so a single move costs O(n log n) and
				// undoes as one step.
				ReplaceAll(l);
			});
		}

		/// <summary>
		/// The array must contain each value from 0 to n-1 exactly once. A duplicate fails in the
		/// first loop and a gap fails in the second. A value below 0 or at n or above makes
		/// BitArray throw rather than return false.
		/// </summary>
		private static bool IsPermutation(int[] indices) {
			int n = indices.Length;
			BitArray perm = new BitArray(n);
			for (int i = 0; i < n; ++i) {
				if (perm[indices[i]])
					return false;
				perm[indices[i]] = true;
			}

			for (int i = 0; i < n; ++i)
				if (!perm[i])
					return false;

			return true;
		}

		internal void Rearrange(int[] fromIndices) {
			Robustness.ValidateArgumentNotNull("fromIndices", fromIndices);
			Robustness.Validate(IsPermutation(fromIndices), "fromIndices should be a permutation of 0 .. n-1");
			NodeInternals.InternalTransaction(() =>
												{
													List<T> oldList = AvlToList();
													List<T> newList = new List<T>(AvlCount);

													// Entry i gives the old position of the element that
													// ends up at position i. Example: {2,0,1} on a,b,c
													// gives c,a,b.
													for (int i = 0; i < fromIndices.Length; ++i) {
														int from = fromIndices[i];
														Robustness.Validate(from >= 0 && from < oldList.Count, "fromIndices[" + i + "] = " + from + ", which is out of range");
														newList.Add(oldList[from]);
													}

													ReplaceAll(newList);
												});
		}

		/// <summary>
		/// Returns a .NET Collection which contains the elements that match the conditions defined by the specified predicate.
		/// </summary>
		/// <remarks>The result is a snapshot of the elements and not further changes to the list, will be reflected by the collection object.</remarks>
		/// <returns>A new .NET collection containing the matching elements of the list.</returns>
		public Collection<T> FindAll(Predicate<T> match) {
			return new Collection<T>(ToList().FindAll(match));
		}
		#endregion helpers

		#region Serialization

		/// <inheritdoc />
		IList<DocumentNode> IUndoableCrossReferenceList.Targets {
			get { return ToList().ToArray(); }
		}

		/// <summary>
		/// Initializes a new instance of the UndoableCrossReferenceList class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		private UndoableCrossReferenceList(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			// Clones and snapshots carry the tree structure itself. Other serialization stores a
			// flat list of elements and rebuilds the tree after deserialization completes, once
			// the target nodes exist.
			if (context.IsCloneOrSnapshotSerialization()) {
				avlCount = info.GetInt32("Count");
				avlRoot = (AvlListEntry) info.GetValue("Root", typeof(AvlListEntry));
				if (avlRoot != null) // is null if no elements are present
					avlRoot.NodeInternals.AddOwner(this);
			} else {
				T[] elements = (T[]) info.GetValue("Elements", typeof(T[]));
				DeserializationContext.AddPostDeserializationCallback(context, () => PerformPostDeserializationInitialization(elements));
				avlCount = 0;
				avlRoot = null;
			}
		}

		[DoNotUseOutsideAssembly]
		internal void PerformPostDeserializationInitialization(T[] deserializedElements) {
			foreach (T deserializedElement in deserializedElements) {
				AvlAdd(deserializedElement);
			}
		}

		/// <summary>
		/// Populates a serialization info with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			if (context.IsCloneOrSnapshotSerialization()) {
				info.AddValue("Count", AvlCount);
				info.AddValue("Root", AvlRoot, typeof(AvlListEntry));
			} else {
				T[] elements = AvlToList().ToArray();
				// The elements are written as non-owning references, so saving the list does not
				// take ownership of its targets.
				info.AddValue("Elements", new NonOwningReferenceArray(elements), typeof(T[]));
			}
		}
		#endregion

		#region UndoableNodeBase overrides

		[DoNotUseOutsideAssembly]
		internal override object GetPropertyStateCore() {
			DocumentNode[] targets = ToArray();
			return new NonOwningReferenceArray(targets);
		}

		[DoNotUseOutsideAssembly]
		internal override void SetPropertyStateCore(object state) {
			T[] targets = (T[]) state;
			// Restoring the property state goes through ReplaceAll, so it is validated and can be
			// undone like any other edit.
			ReplaceAll(targets);
		}

		#endregion

	}
}
