/*
 * Holds a frozen, privately owned clone of a DocumentNode subtree as the value of an undoable
 * property. Reading Value returns a new clone each time, and writing Value clones the input before
 * storing it. For attached-like states, a write runs one internal transaction of three commands:
 * attach the new clone as frozen, set the value, then detach the old copy. In the New state,
 * ownership is swapped directly without any commands. For a shared node, the stored subtree lives
 * in the current session overrides, keyed by this instance, instead of in the field. Snapshot
 * serialization leaves the subtree out.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[Serializable]
	internal sealed class UndoableNodeCopy<T> : UndoableNode, IUndoableNodeCopy where T : DocumentNode
	{
		/// <summary>
		/// Backing store used only when the node is not shared; a shared node keeps its per-session
		/// copy in SessionOverrides instead.
		/// </summary>
		private T subTreeCopy;

		public T SubTreeCopy
		{
			get
			{
				T local;
				// For a shared node, a session override wins; if no override is recorded, the
				// field value is returned.
				if ((NodeInternals.IsSharedNode) && (SessionOverrides.CurrentOverrides.TryGetValue<T>(this, out local)))
				{
					return local;
				}
				return this.subTreeCopy;
			}
			set
			{
				// A shared node writes only to the current session's overrides and leaves the
				// field as it is.
				if (NodeInternals.IsSharedNode)
				{
					SessionOverrides.CurrentOverrides.SetValue<T>(this, value);
				}
				else
				{
					subTreeCopy = value;
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal UndoableNodeCopy( PropertyName propertyName)
			: base(propertyName)
		{
			((IUndoableNodeBase)UndoableNodeInternals).ValidateElementType<T>();
			subTreeCopy = null;
		}

		private UndoableNodeCopy(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// A snapshot context neither reads the subtree nor adds an owner, so the field stays
			// null. Otherwise this node is added as owner of the deserialized subtree.
			if (!context.IsSnapshotSerialization())
			{
				subTreeCopy = (T) info.GetValue("SubTreeCopy", typeof(T));
				if (subTreeCopy != null)
				{
					subTreeCopy.NodeInternals.AddOwner(this);
				}
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			if (!context.IsSnapshotSerialization())
			{
				// Writes through the property, so for a shared node the session override is what
				// gets stored.
				info.AddValue("SubTreeCopy", SubTreeCopy);
			}
		}

		public T Value
		{
			get
			{
				// Reads are refused while a runtime property is being evaluated inside an open
				// transaction.
				if ((ThreadTransactionInfo.HasOpenTransaction) && (ThreadTransactionInfo.CurrentInfo.IsEvaluatingRuntimeProperty))
				{
					throw new InvalidOperationException("Attempt to read an UndoableNodeCopy while evaluating a runtime property.");
				}
				if (SubTreeCopy != null)
				{
					// Each read returns a fresh clone, so changes to the result never reach the
					// stored copy. A null copy yields default(T).
					return (T) SubTreeCopy.DocumentNodeInternals.Clone(false, null);
				}
				return default(T);
			}
			set
			{
				T clonedValue = default(T);
				if (value != null)
				{
					// Only these source states are accepted; any other state throws before
					// anything is cloned.
					switch (value.InternalNodeState)
					{
						case InternalNodeState.Configuring:
						case InternalNodeState.New:
						case InternalNodeState.Attached:
						case InternalNodeState.Reconfiguring:
						case InternalNodeState.ConfiguringForRuntimeAttach:
						case InternalNodeState.Shared:
							break;
						default:
							throw new InvalidOperationException(Localization.Format("Attempt to assign an UndoableNodeCopy with a node that is in state '{0}'.", new object[]
							{
								value.InternalNodeState
							}));
					}
					clonedValue = (T) value.DocumentNodeInternals.Clone(false, null);
				}
				// The current copy is captured outside the delegate so that SetCommand can record
				// it as the old value for undo.
				T subTreeCopy = SubTreeCopy;
				switch (InternalNodeState)
				{
					case InternalNodeState.Configuring:
					case InternalNodeState.Attached:
					case InternalNodeState.Reconfiguring:
					case InternalNodeState.ConfiguringForRuntimeAttach:
					case InternalNodeState.Shared:
						// Order inside the transaction: attach the new clone as frozen, then set,
						// then detach the old copy. Null on either side skips its attach or detach
						// command.
						NodeInternals.InternalTransaction(new Executor(delegate
						{
							if (clonedValue != null)
							{
								NodeInternals.ExecuteCommand(new FrozenAttachCommand(clonedValue, this));
							}
							NodeInternals.ExecuteCommand(new SetCommand(this, clonedValue, subTreeCopy));
							if (subTreeCopy != null)
							{
								NodeInternals.ExecuteCommand(new FrozenDetachCommand(subTreeCopy, this));
							}
						}));
						break;
					case InternalNodeState.New:
						// In the New state no transaction or command runs. This node stops owning
						// the old copy and becomes owner of the new clone, which is marked frozen.
						if (subTreeCopy != null)
						{
							subTreeCopy.NodeInternals.RemoveOwner(this);
						}
						if (clonedValue != null)
						{
							clonedValue.NodeInternals.AddOwner(this);
							clonedValue.DocumentNodeInternals.MarkSubtreeAsFrozen();
						}
						SubTreeCopy = clonedValue;
						break;
					default:
						throw new InvalidOperationException(Localization.Format("Attempt to assign to a node that is in state '{0}'.", new object[]
						{
							base.InternalNodeState
						}));
				}
			}
		}

		/// <summary>
		/// Unlike Value, this setter neither clones nor opens a transaction. It stores the node as
		/// given and adds this node as its owner.
		/// </summary>
		DocumentNode IUndoableNodeCopy.SubTree
		{
			get
			{
				return SubTreeCopy;
			}
			set
			{
				SubTreeCopy = (T) value;
				if (SubTreeCopy != null)
				{
					SubTreeCopy.NodeInternals.AddOwner(this);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal void SetValue(T value)
		{
			// Used by SetCommand for execute and undo. For Attached or Shared nodes, the current
			// validity span is closed and its snapshots are dropped before the copy changes.
			if ((base.InternalNodeState == InternalNodeState.Attached) || (base.InternalNodeState == InternalNodeState.Shared))
			{
				UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
			}
			SubTreeCopy = value;
		}

		internal override void ForEachChild(Action<Node> action, bool includeFrozen)
		{
			// The frozen copy counts as a child only when the caller asks to include frozen nodes.
			if (includeFrozen && (SubTreeCopy != null))
			{
				action(SubTreeCopy);
			}
		}

		[DoNotUseOutsideAssembly]
		internal override object GetPropertyStateCore()
		{
			// Returns the stored subtree itself, not a clone as Value does.
			return (T) ((IUndoableNodeCopy) this).SubTree;
		}

		[DoNotUseOutsideAssembly]
		internal override void SetPropertyStateCore(object state)
		{
			((IUndoableNodeCopy) this).SubTree = (DocumentNode) (T) state;
		}

		/// <summary>
		/// Switches the target between the new and old copy; redo just repeats Execute.
		/// </summary>
		[Serializable]
		private class SetCommand : UndoableCommandBase
		{
			protected UndoableNodeCopy<T> target;
			private T value;
			private T oldValue;

			public SetCommand(UndoableNodeCopy<T> target, T value, T oldValue)
			{
				this.target = target;
				this.value = value;
				this.oldValue = oldValue;
			}

			public override string Name
			{
				get
				{
					return GetType().FullName;
				}
			}

			public override string DisplayName
			{
				get
				{
					return "Set the value of a property";
				}
			}

			public override void Execute()
			{
				target.SetValue(value);
			}

			public override void Unexecute()
			{
				target.SetValue(oldValue);
			}

			public override void Reexecute()
			{
				Execute();
			}

			public override ChangedProperty GetChangedProperty()
			{
				// Reports the change under the owner node and this property's name.
				return new ChangedProperty((DocumentNode) target.NodeInternals.Owner, target.UndoableNodeInternals.PropertyName);
			}
		}

		/// <summary>
		/// Takes the old copy out of the property. Execute removes backward pointers, marks the
		/// whole subtree detached, and makes the command its owner in place of the property.
		/// </summary>
		[Serializable]
		private class FrozenDetachCommand : DocumentNode.SetOwnerCommand
		{
			public FrozenDetachCommand(DocumentNode subTree, IDocumentNodeOwner owner)
				: base(subTree, owner)
			{
			}

			public override void Execute()
			{
				subTree.DocumentNodeInternals.RemoveBackwardsPointersInSubTree();
				subTree.DocumentNodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
				subTree.NodeInternals.RemoveOwner(owner);
				subTree.NodeInternals.AddOwner(this);
			}

			public override void Unexecute(RestoreContext restoreContext)
			{
				// Undo gives ownership back to the property, marks the subtree enqueued to be
				// frozen, and passes it to the restore context for attaching. The owner check
				// covers a subtree that no longer has one.
				if (subTree.NodeInternals.Owner != null)
				{
					subTree.NodeInternals.RemoveOwner(this);
				}
				subTree.NodeInternals.AddOwner(owner);
				subTree.NodeInternals.MarkSubtreeAsEnqueuedToBeFrozen();
				restoreContext.AddNodeToAttach(subTree);
			}

			public override void Reexecute()
			{
				// Redo differs from Execute only in skipping nodes already enqueued to be
				// attached.
				subTree.DocumentNodeInternals.RemoveBackwardsPointersInSubTreeIgnoringEnqueuedToBeAttached();
				subTree.DocumentNodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
				subTree.NodeInternals.RemoveOwner(owner);
				subTree.NodeInternals.AddOwner(this);
			}
		}

		/// <summary>
		/// The counterpart of FrozenDetachCommand. Its Unexecute matches the detach command's
		/// Reexecute, and its Reexecute matches the detach command's Unexecute.
		/// </summary>
		[Serializable]
		private class FrozenAttachCommand : DocumentNode.SetOwnerCommand
		{
			public FrozenAttachCommand(DocumentNode subTree, IDocumentNodeOwner owner)
				: base(subTree, owner)
			{
			}

			public override void Execute()
			{
				// The property becomes owner first; then the subtree is frozen and its backward
				// pointers are added.
				subTree.NodeInternals.AddOwner(owner);
				subTree.DocumentNodeInternals.MarkSubtreeAsFrozen();
				subTree.DocumentNodeInternals.AddBackwardsPointersInSubTree();
			}

			public override void Unexecute()
			{
				subTree.DocumentNodeInternals.RemoveBackwardsPointersInSubTreeIgnoringEnqueuedToBeAttached();
				subTree.DocumentNodeInternals.MarkSubtreeIncludingFrozenNodesAsDetached();
				subTree.NodeInternals.RemoveOwner(owner);
				subTree.NodeInternals.AddOwner(this);
			}

			public override void Reexecute(RestoreContext restoreContext)
			{
				if (subTree.NodeInternals.Owner != null)
				{
					subTree.NodeInternals.RemoveOwner(this);
				}
				subTree.NodeInternals.AddOwner(owner);
				subTree.NodeInternals.MarkSubtreeAsEnqueuedToBeFrozen();
				restoreContext.AddNodeToAttach(subTree);
			}
		}
	}
}
