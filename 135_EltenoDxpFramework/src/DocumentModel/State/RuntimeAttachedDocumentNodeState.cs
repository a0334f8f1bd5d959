/*
 * Holds the runtime state of a document node: its children, its event triggers and the cross
 * references that point at it. It also builds the node's shared and disposed counterparts. A node
 * is built either from a shared state, where the SharedComponentFactory resolves the triggers and
 * each shared child through callbacks, or directly from an owner and a child array. The
 * subtree-root subclass reuses the copy constructor and keeps a locked list of owners in place of
 * a single owner, so several owners can hold one root at once.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class RuntimeAttachedDocumentNodeState : RuntimeAttachedNodeState
	{
		/// <summary>
		/// Created on first read by the EventTriggers getter; HasEventTriggers tests this field
		/// without creating anything.
		/// </summary>
		private EventTriggers eventTriggers;
		private readonly IDocumentNodeChild[] children;
		/// <summary>
		/// Null until a reference is recorded or after ClearCrossReferenceList;
		/// GetCrossReferenceList(true) creates it.
		/// </summary>
		private List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;

		/// <summary>
		/// Passes a null owner to the base and shares the children array, triggers and
		/// cross-reference list by reference with other, so both states see later changes to that
		/// list; the subtree-root subclass supplies ownership itself.
		/// </summary>
		protected RuntimeAttachedDocumentNodeState(RuntimeAttachedDocumentNodeState other)
			:base((IDocumentNodeOwner) null)
		{
			this.children = other.children;
			this.eventTriggers = other.eventTriggers;
			this.crossReferencesThatReferenceMe = other.crossReferencesThatReferenceMe;
		}

		public RuntimeAttachedDocumentNodeState(SharedRuntimeAttachedDocumentNodeState sharedRuntimeAttachedDocumentNodeState, IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe, SharedComponentFactory sharedComponentFactory)
			:base(sharedRuntimeAttachedDocumentNodeState, sharedComponentFactory)
		{
			// Children are first copied from the shared state, then each child that is a shared
			// component is swapped for its converted form when the factory runs the callback,
			// which may be at once or later during Run.
			sharedComponentFactory.Get(sharedRuntimeAttachedDocumentNodeState.EventTriggers, value => eventTriggers = value);
			List<IDocumentNodeChild> list = new List<IDocumentNodeChild>();
			sharedRuntimeAttachedDocumentNodeState.ForEachChild(list.Add);
			children = list.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				ISharedComponent childComponent = children[i] as ISharedComponent;
				if (childComponent != null)
				{
					// Copied per iteration because the lambda may run after the loop has moved on,
					// and a for variable is one variable shared by all iterations.
					int index = i;
					sharedComponentFactory.Get(childComponent, value => children[index] = (IDocumentNodeChild)value);
				}
			}
			// Copied into a new list so that recording references on this node does not alter the
			// list passed in.
			if (crossReferencesThatReferenceMe != null)
			{
				this.crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>(crossReferencesThatReferenceMe);
			}
			else
			{
				this.crossReferencesThatReferenceMe = null;
			}
		}

		public RuntimeAttachedDocumentNodeState(IDocumentNodeOwner owner, IDocumentNodeChild[] children, List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe)
			:base(owner)
		{
			this.children = children;
			this.eventTriggers = null;
			this.crossReferencesThatReferenceMe = crossReferencesThatReferenceMe;
		}

		public override Type NodeType
		{
			get { return typeof(DocumentNode); }
		}

		public override RuntimeAttachedDocumentNodeState AsRuntimeAttachedDocumentNodeState
		{
			get { return this; }
		}

		public override NodeState CreateDisposedNodeState()
		{
			return DisposedDocumentNodeState.Create();
		}

		public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedRuntimeAttachedDocumentNodeState(this, crossReferencesThatReferenceMe, sharedComponentFactory);
		}

		public override EventTriggers EventTriggers
		{
			get
			{
				// Created on first read, so this getter never returns null; use HasEventTriggers
				// to test without allocating.
				if (this.eventTriggers == null)
				{
					this.eventTriggers = new EventTriggers();
				}

				return this.eventTriggers;
			}
		}

		public override bool HasEventTriggers
		{
			get { return this.eventTriggers != null; }
		}

		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			ForEachChild(children, action);
		}

		protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
		{
			// With create false a missing list stays null, so callers must handle null.
			if (this.crossReferencesThatReferenceMe == null && create)
			{
				this.crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>();

			}
			return this.crossReferencesThatReferenceMe;
		}

		protected override void ClearCrossReferenceList()
		{
			this.crossReferencesThatReferenceMe = null;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class RuntimeAttachedDocumentNodeSubtreeRootState : RuntimeAttachedDocumentNodeState
	{
		/// <summary>
		/// Every current owner; each member below guards it with lock(this).
		/// </summary>
		private List<IDocumentNodeOwner> owners;

		public RuntimeAttachedDocumentNodeSubtreeRootState(RuntimeAttachedDocumentNodeState runtimeAttachedDocumentNodeState)
			: base(runtimeAttachedDocumentNodeState)
		{
			// Seeded with the owner of the state being converted, so OwnerCount starts at one.
			this.owners = new List<IDocumentNodeOwner>(1);
			this.owners.Add(runtimeAttachedDocumentNodeState.Owner);
		}

		public RuntimeAttachedDocumentNodeSubtreeRootState(SharedRuntimeAttachedDocumentNodeSubtreeRootState sharedRuntimeAttachedDocumentNodeSubtreeRootState, IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe, SharedComponentFactory sharedComponentFactory)
			: base(sharedRuntimeAttachedDocumentNodeSubtreeRootState, crossReferencesThatReferenceMe, sharedComponentFactory)
		{
			this.owners = new List<IDocumentNodeOwner>();
			ISharedComponent ownerComponent = sharedRuntimeAttachedDocumentNodeSubtreeRootState.Owner as ISharedComponent;
			// A shared owner arrives through the factory callback, which may be deferred, so the
			// list can be empty until the factory runs it; Owner then returns null.
			if (ownerComponent != null)
			{
				sharedComponentFactory.Get(ownerComponent, value => owners.Add((IDocumentNodeOwner)value));
			}
			else
			{
				owners.Add(sharedRuntimeAttachedDocumentNodeSubtreeRootState.Owner);
			}
		}

		public override IDocumentNodeOwner Owner
		{
			get
			{
				lock (this)
				{
					// With one owner it is returned even if that owner has no owner of its own;
					// with several, the first one whose Owner is non-null wins, so owners [x, y]
					// where only y is attached return y.
					if (owners.Count == 1)
					{
						return owners[0];
					}
					foreach (var owner in owners)
					{
						if (owner.Owner != null)
						{
							return owner;
						}
					}
					return null;
				}
			}
		}

		public override void AddOwner(IDocumentNodeOwner owner)
		{
			// Null is rejected and an owner already listed throws, so each owner appears at most
			// once.
			if (owner == null)
			{
				throw AttemptToAddNullOwner();
			}
			lock (this)
			{
				if (owners.Contains(owner))
				{
					throw AttemptToAddOwnerToOwnedNode();
				}
				owners.Add(owner);
			}
		}

		public override void RemoveOwner(IDocumentNodeOwner owner)
		{
			lock (this)
			{
				if (!owners.Contains(owner))
				{
					throw AttemptToRemoveNonOwner();
				}
				owners.Remove(owner);
			}
		}

		public override int OwnerCount
		{
			get
			{
				lock (this)
				{
					return owners.Count;
				}
			}
		}

		public override RuntimeAttachedDocumentNodeSubtreeRootState AsRuntimeAttachedDocumentNodeSubtreeRootState
		{
			get
			{
				return this;
			}
		}

		public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			// Passes the list without forcing its creation, so a root with no recorded references
			// hands null to the shared state.
			return new SharedRuntimeAttachedDocumentNodeSubtreeRootState(this, GetCrossReferenceList(false), sharedComponentFactory);
		}
	}
}
