using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A persistable sorted set that implements <see cref="UndoableCollectionNode"/>.
	/// </summary>
	[ApiVersion("2.0")]
	[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
	[Serializable]
	public sealed class UndoableSet<T> : UndoableCollectionNode, ICollection<T>
	{
		/// <summary>
		/// Creates a set node with a certain property name. Uses the default tolerances and the default comparer.
		/// </summary>
		/// <param name="propertyName">The property name of the node.</param>
		internal UndoableSet(PropertyName propertyName)
			: base(propertyName)
		{
			// Rejects an element type the node model cannot hold before any tree state is set up.
			this.UndoableNodeInternals.ValidateElementType<T>();
			this.avlCount = 0;
			this.avlRoot = null;
		}

		/// <summary>
		/// Performs a given action on every child of the node.
		/// </summary>
		/// <param name="action">The action to perform.</param>
		/// <param name="includeFrozen">Include frozen children. (Does not apply to <see cref="UndoableSet"/>.)</param>
		internal override void ForEachChild(Action<Node> action, bool includeFrozen)
		{
			// The only direct child is the tree root; value-list nodes and items are reached
			// through the tree nodes' own ForEachChild.
			TreeSetNode<T> root = AvlRoot;
			if (root != null)
			{
				action(root);
			}
		}

		#region Avl tree

		private int avlCount;
		/// <summary>
		/// Read and write through the session override hooks so the count a session sees can differ
		/// from the stored field.
		/// </summary>
		private int AvlCount
		{
			get { return GetAvlCountSessionOverride(this.avlCount); }
			set { if (!SetAvlCountSessionOverride(value)) { this.avlCount = value; } }
		}

		private TreeSetNode<T> avlRoot;
		private TreeSetNode<T> AvlRoot
		{
			get { return GetAvlRootSessionOverride(this.avlRoot); }
			set
			{
				// Every new root is re-owned by this set, and an attached or shared set closes its
				// validity span and drops snapshots, because the old tree shape no longer
				// describes current contents.
				if (!SetAvlRootSessionOverride(value)) { avlRoot = value; }
				if (value != null) { value.SetOwnerOfAvlNode(this); }
				if (this.InternalNodeState == InternalNodeState.Attached || this.InternalNodeState == InternalNodeState.Shared)
				{
					this.UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
				}
			}
		}

		private void AvlAdd(T item)
		{
			// The hash code is the tree key; unequal items with the same hash share one tree node
			// and are told apart by equality in its value list.
			int key = item.GetHashCode();
			if (AvlCount == 0)
			{
				AvlRoot = new TreeSetNode<T>(this, key, item);
			}
			else
			{
				// Add returns the possibly rotated subtree root, so the root must be reassigned
				// after every insert.
				AvlRoot = AvlRoot.Add(this, key, item);
			}
			++AvlCount;
		}

		private List<T> AvlToList()
		{
			List<T> list = new List<T>(AvlCount);
			if (AvlCount > 0)
			{
				AvlRoot.AddToList(list);
			}
			return list;
		}

		private void AvlRemove(T item)
		{
			if (AvlCount == 0)
			{
				throw new ArgumentException("No item to remove exists in the Set.");
			}

			bool removedAvlNode;
			int key = item.GetHashCode();
			// Remove may rebalance or drop the root node, so the returned subtree becomes the new
			// root even when only a value was removed.
			AvlRoot = AvlRoot.Remove(key, item, out removedAvlNode, this);
			--AvlCount;
		}

		private void AvlClear()
		{
			if (AvlCount > 0)
			{
				AvlRoot.Clear(this);
				AvlRoot = null;
				AvlCount = 0;
			}
		}

		/// <summary>
		/// Builds the tree by plain inserts in array order; a duplicate element would throw from
		/// TreeSetNode.Add, so callers pass distinct items.
		/// </summary>
		private void AvlCreateTreeFromArray(T[] items)
		{
			TreeSetNode<T> treeSetNode = null;
			foreach (T item in items)
			{
				int key = item.GetHashCode();
				if (treeSetNode == null)
				{
					treeSetNode = new TreeSetNode<T>(this, key, item);
				}
				else
				{
					treeSetNode = treeSetNode.Add(this, key, item);
				}
			}
			AvlRoot = treeSetNode;
			// Count is taken from the array length, which holds only because duplicates throw
			// instead of being skipped.
			AvlCount = items.Length;
		}

		private bool AvlContains(T item)
		{
			if (AvlCount == 0)
			{
				return false;
			}
			else
			{
				int key = item.GetHashCode();
				return AvlRoot.Contains(key, item);
			}
		}

		#endregion

		#region Serialization support

		private UndoableSet(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Clone and snapshot copies keep the tree shape and count as they are; ordinary
			// persistence stores a flat element array and rebuilds the tree later.
			if (context.IsCloneOrSnapshotSerialization())
			{
				this.avlCount = info.GetInt32("Count");
				this.avlRoot = (TreeSetNode<T>)info.GetValue("Root", typeof(TreeSetNode<T>));

				if (this.avlRoot != null)
				{
					// The deserialized root does not know its owner yet, so this set is registered
					// as its owner here.
					this.avlRoot.NodeInternals.AddOwner(this);
				}
			}
			else
			{
				T[] elements = (T[])info.GetValue("Elements", typeof(T[]));

				// Elements are only registered and inserted after the whole graph is deserialized,
				// because their hash codes may depend on state not yet restored.
				DeserializationContext.AddPostDeserializationCallback(context, () => PerformPostDeserializationInitialization(elements));

				// The tree stays empty until the callback runs.
				this.avlCount = 0;
				this.avlRoot = null;
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			if (context.IsCloneOrSnapshotSerialization())
			{
				info.AddValue("Count", this.AvlCount);
				info.AddValue("Root", this.AvlRoot, typeof(TreeSetNode<T>));
			}
			else
			{
				// Saved as an in-order array so a loaded set rebuilds its tree with the current
				// hash codes.
				info.AddValue("Elements", this.AvlToList().ToArray(), typeof(T[]));
			}
		}

		[DoNotUseOutsideAssembly]
		internal void PerformPostDeserializationInitialization(T[] deserializedElements)
		{
			// This code can not run until all values have been deserialized,
			// and then it must be run only once.
			foreach (T element in deserializedElements)
			{
				// Ownership goes to the set first; creating the value-list node inside AvlAdd then
				// moves it from the set to that node.
				this.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(element);
				this.AvlAdd(element);
			}
		}

		#endregion

		#region ICollection<T> Members

		/// <summary>
		/// Adds an item to the set.
		/// </summary>
		/// <param name="item">The object to add to the set.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
		public void Add(T item)
		{
			FailEarlyHelper.ValidateModificationAllowed(this.InternalNodeState);

			// Adding an existing item is a no-op and records no command.
			if (AvlContains(item))
			{
				return;
			}

			NodeInternals.InternalTransaction(delegate
			{
				// The item is attached before the command runs so the undo history sees it already
				// in the document.
				this.UndoableNodeInternals.AttachItemToUndoableNode(item);
				this.NodeInternals.ExecuteCommand(new AddCommand(this, item));
			});
		}

		/// <summary>
		/// Removes an item from the set.
		/// </summary>
		/// <param name="item">The item to remove from the set.</param>
		/// <returns>True if the item was found and removed, False otherwise.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
		public bool Remove(T item)
		{
			FailEarlyHelper.ValidateModificationAllowed(this.InternalNodeState);

			if (AvlContains(item))
			{
				// The command runs before the item is detached, the reverse of Add, so the tree
				// still references it while the command applies.
				NodeInternals.InternalTransaction(delegate
				{
					NodeInternals.ExecuteCommand(new RemoveCommand(this, item));
					this.UndoableNodeInternals.DetachItemFromUndoableNode(item);
				});
				return true;
			}
			return false;
		}

		/// <summary>
		/// Empties the set.
		/// </summary>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
		public void Clear()
		{
			// Clearing goes through ReplaceAll so it is one undoable command rather than one per
			// element.
			ReplaceAll(new T[] { });
		}

		/// <summary>
		/// Checks if an item is in the set.
		/// </summary>
		/// <param name="item">The item to check for.</param>
		/// <returns>True if the item was found, False otherwise.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
		public bool Contains(T item)
		{
			// Reading the set limits the generation used by a runtime property, which is
			// presumably why every read path calls this first.
			this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
			return AvlContains(item);
		}

		/// <summary>
		/// Gets the number of elements in the set.
		/// </summary>
		[ApiVersion("2.0")]
		public int Count
		{
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
			get
			{
				this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
				return AvlCount;
			}
		}

		/// <summary>
		/// Copies the elements of the set to an array,
		/// starting at a particular starting index in the array.
		/// </summary>
		/// <param name="array">The destination array. This array must have zero-based indexing.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		/// <exception cref="System.ArgumentException">Array plus arrayIndex is too small to hold elements in set.</exception>
		/// <exception cref="System.ArgumentNullException">Array is null.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">ArrayIndex is less than 0.</exception>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
		public void CopyTo(T[] array, int arrayIndex)
		{
			this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
			// Copies through a temporary in-order list, so the argument checks and exceptions are
			// those of List.CopyTo.
			this.AvlToList().CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets a boolean indicating if this set is readonly.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsReadOnly
		{
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
			get
			{
				return false;
			}
		}
		#endregion

		#region IEnumerable<T> Members
		/// <summary>
		/// Gets an enumerator for the set.
		/// </summary>
		/// <returns>An enumerator.</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
		public IEnumerator<T> GetEnumerator()
		{
			this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
			// Enumerates a snapshot list, so changing the set during enumeration does not affect
			// the enumerator.
			return this.AvlToList().GetEnumerator();
		}
		#endregion

		#region IEnumerable Members
		/// <summary>
		/// For internal use only.
		/// </summary>
		[ApiVersion("2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Replaces all contained elements with the ones in an enumeration.
		/// </summary>
		/// <param name="collection">The enumeration that new elements will originate from.</param>
		[ApiVersion("3.0.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unreviewed, ActionModCapability.ProgrammingAccess, "Extension APIs are not applicable to scripting.", false, null, default(ActionModsApiAttribute.TransactionMode), null, false, null)]
		public void ReplaceAll(IEnumerable<T> collection)
		{
			// Null is rejected, but an empty collection is valid and empties the set.
			Robustness.ValidateArgumentNotNull("collection", collection);

			FailEarlyHelper.ValidateModificationAllowed(this.InternalNodeState);

			NodeInternals.InternalTransaction(delegate
			{
				// Need to get the elements in the order they will be traversed (since we construct a new tree)
				T[] oldElements = this.AvlToList().ToArray();

				// The temporary set drops duplicates from the input, so newElements holds distinct
				// items as AvlCreateTreeFromArray needs.
				Set<T> set = new Set<T>();
				set.AddRange(collection);
				T[] newElements = new T[set.Count];
				set.CopyTo(newElements, 0);

				List<T> elementsToDetach = new List<T>();
				// After this loop the temporary set holds only items new to this set, and
				// elementsToDetach holds only items that are leaving it.
				foreach (T element in this)
				{
					if (!set.Remove(element))
					{
						elementsToDetach.Add(element);
					}
				}

				// When the contents would not change, no command is recorded, so an identical
				// replace leaves no undo step.
				if (set.Count != 0 || elementsToDetach.Count != 0)
				{
					foreach (T element in set)
					{
						this.UndoableNodeInternals.AttachItemToUndoableNode(element);
					}
					// New items are attached before the command and removed items are detached
					// after it, matching the order used by Add and Remove.
					NodeInternals.ExecuteCommand(new ReplaceAllCommand(this, oldElements, newElements));
					foreach (T element in elementsToDetach)
					{
						this.UndoableNodeInternals.DetachItemFromUndoableNode(element);
					}
				}
			});
		}

		#region IPropertyStateSupplier Members
		/// <summary>
		/// For internal use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override object GetPropertyStateCore()
		{
			return this.AvlToList();
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override void SetPropertyStateCore(object state)
		{
			List<T> elements = (List<T>)state;
			// Restoring a state is an undoable ReplaceAll, not a direct tree rebuild.
			this.ReplaceAll(elements);
		}
		#endregion

		#region IRemovedDocumentNodesSupplier Members
		[DoNotUseOutsideAssembly]
		internal override IList<DocumentNode> GetRemovedDocumentNodesCore(object state)
		{
			// The state is the list given by GetPropertyStateCore; the document nodes returned are
			// current items missing from that list.
			Set<T> removedItems = new Set<T>((List<T>)state);
			List<DocumentNode> documentNodes = new List<DocumentNode>();

			foreach (T item in this)
			{
				if (!removedItems.Remove(item))
				{
					DocumentNode documentNode = item as DocumentNode;
					if (documentNode != null)
					{
						documentNodes.Add(documentNode);
					}
				}
			}
			return documentNodes;
		}
		#endregion


		#region Command classes
		[Serializable]
		private abstract class CommandBase : UndoableCommandBase
		{
			/// <summary>
			/// Commands hold the set itself, and undo or redo change the tree directly without
			/// attaching or detaching items.
			/// </summary>
			protected UndoableSet<T> target;

			public CommandBase(UndoableSet<T> target)
			{
				this.target = target;
			}

			public override string DisplayName
			{
				get { return String.Empty; }
			}
			public override void Reexecute()
			{
				// Redo repeats Execute exactly.
				Execute();  // No gain from logic rearrange
			}
			public override ChangedProperty GetChangedProperty()
			{
				return new ChangedProperty((DocumentNode)target.NodeInternals.Owner, target.UndoableNodeInternals.PropertyName);
			}
		}

		[Serializable]
		private class AddCommand : CommandBase
		{
			private T value;

			public AddCommand(UndoableSet<T> target, T value)
				: base(target)
			{
				this.value = value;
			}
			public override void Execute()
			{
				target.AvlAdd(value);
			}
			public override void Unexecute()
			{
				// Undoing an add removes the item; AvlRemove throws if it is no longer present.
				target.AvlRemove(value);
			}
		}

		[Serializable]
		private class RemoveCommand : CommandBase
		{
			private T value;

			public RemoveCommand(UndoableSet<T> target, T value)
				: base(target)
			{
				this.value = value;
			}
			public override void Execute()
			{
				target.AvlRemove(value);
			}

			public override void Unexecute()
			{
				target.AvlAdd(value);
			}
		}

		[Serializable]
		private class ReplaceAllCommand : CommandBase
		{
			private T[] oldElements;
			private T[] newElements;

			public ReplaceAllCommand(UndoableSet<T> target, T[] oldElements, T[] newElements)
				: base(target)
			{
				this.oldElements = oldElements;
				this.newElements = newElements;
			}
			public override void Execute()
			{
				// The tree is cleared and rebuilt from the stored array rather than changed item
				// by item, so redo and undo each restore one full state.
				target.AvlClear();
				target.AvlCreateTreeFromArray(newElements);
			}
			public override void Unexecute()
			{
				target.AvlClear();
				target.AvlCreateTreeFromArray(oldElements);
			}
		}
		#endregion
	}
}
