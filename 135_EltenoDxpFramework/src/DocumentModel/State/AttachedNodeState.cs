/*
 * Holds the state of a node while it is attached to a document, with a single owner reference that
 * AddOwner and RemoveOwner guard. Each transition method builds a new detached or shared state
 * object from the current fields and records the transition on the performance counters; the
 * constructors record the transition into this state. The document-node subclass adds the child
 * array, event triggers, an internal event manager and the list of cross references that point at
 * the node. When built from shared state, these fields are filled through SharedComponentFactory
 * callbacks instead of direct assignment.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Represents the extended state of a node that is attached to a document.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AttachedNodeState : NodeState
	{
		/// <summary>
		/// At most one owner; null means unowned, which is the only state in which AddOwner
		/// succeeds.
		/// </summary>
		private IDocumentNodeOwner owner;

		/// <summary>
		/// Create a new AttachedNodeState
		/// </summary>
		/// <param name="owner">The document owing this node</param>
		public AttachedNodeState(IDocumentNodeOwner owner)
		{
			this.owner = owner;
			// Paired with NodeTransitionFromAttached in the Create methods below, which run when
			// the node leaves this state.
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionToAttached();
		}

		/// <summary>
		/// Create a new AttachedNodeState from a sharedNodeState
		/// </summary>
		/// <param name="sharedNodeState"></param>
		/// <param name="sharedComponentFactory"></param>
		public AttachedNodeState(SharedNodeState sharedNodeState, SharedComponentFactory sharedComponentFactory)
		{
			Robustness.ValidateArgumentNotNull("sharedComponentFactory", sharedComponentFactory);
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionToAttached();
			// The owner is taken from the shared state's master document owner rather than passed
			// in.
			this.owner = sharedNodeState.MasterDocumentOwner;
		}

		public override InternalNodeState InternalNodeState
		{
			get { return InternalNodeState.Attached; }
		}
		public override AttachedNodeState AsAttachedNodeState
		{
			get { return this; }
		}
		public override NodeState CreateDetachedNodeState()
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
			return new DetachedNodeState(this.owner);
		}

		public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
			return new SharedNodeState(this, sharedComponentFactory);
		}

		public override IDocumentNodeOwner Owner
		{
			get { return this.owner; }
		}

		/// <summary>
		/// A null owner is rejected before the existing owner is checked, and any second owner is
		/// rejected, even the same object that already owns the node.
		/// </summary>
		public override void AddOwner(IDocumentNodeOwner owner)
		{
			if (owner == null)
				throw this.AttemptToAddNullOwner();
			if (this.owner == null)
			{
				this.owner = owner;
			}
			else
			{
				throw this.AttemptToAddOwnerToOwnedNode();
			}
		}

		/// <summary>
		/// Compares by reference. On an unowned node, passing null succeeds and leaves the owner
		/// null; passing any non-null owner throws.
		/// </summary>
		public override void RemoveOwner(IDocumentNodeOwner owner)
		{
			if (this.owner == owner)
			{
				this.owner = null;
			}
			else
			{
				throw this.AttemptToRemoveNonOwner();
			}
		}
	}

	/// <summary>
	/// The state of a attached node that is a documentNode
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AttachedDocumentNodeState : AttachedNodeState
	{
		private InternalEventManager internalEventManager;
		private EventTriggers eventTriggers;
		/// <summary>
		/// AddChild and RemoveChild replace this array instead of mutating it, so an array already
		/// handed to a detached state is not changed later.
		/// </summary>
		private IDocumentNodeChild[] children;
		private List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
		private bool isNew = true;

		/// <summary>
		/// Create a new AttachedDocumentNodeState
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="children"></param>
		/// <param name="eventTriggers"></param>
		/// <param name="crossReferencesThatReferenceMe"></param>
		public AttachedDocumentNodeState(IDocumentNodeOwner owner, IDocumentNodeChild[] children, EventTriggers eventTriggers, List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe)
			: base(owner)
		{
			this.internalEventManager = null;
			this.eventTriggers = eventTriggers;
			this.children = children;
			this.crossReferencesThatReferenceMe = crossReferencesThatReferenceMe;
		}

		/// <summary>
		/// Create a new AttachedDocumentNodeState from sharedDocumentNodeState
		/// </summary>
		/// <param name="sharedDocumentNodeState"></param>
		/// <param name="internalEventManager"></param>
		/// <param name="eventTriggers"></param>
		/// <param name="children"></param>
		/// <param name="crossReferencesThatReferenceMe"></param>
		/// <param name="sharedComponentFactory"></param>
		public AttachedDocumentNodeState(SharedDocumentNodeState sharedDocumentNodeState, InternalEventManager internalEventManager, EventTriggers eventTriggers, IList<IDocumentNodeChild> children, IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe, SharedComponentFactory sharedComponentFactory)
			: base(sharedDocumentNodeState, sharedComponentFactory)
		{
			// The factory supplies the counterpart of each source component through the callback,
			// which assigns the field.
			sharedComponentFactory.Get(internalEventManager, (InternalEventManager value) => this.internalEventManager = value);
			sharedComponentFactory.Get(eventTriggers, (EventTriggers value) => this.eventTriggers = value);
			this.children = new IDocumentNodeChild[children.Count];
			for (int i = 0; i < this.children.Length; i++)
			{
				this.children[i] = children[i];
				ISharedComponent sc = this.children[i] as ISharedComponent;
				if (sc != null)
				{
					// Copied into a local so each lambda writes its own slot; capturing i directly
					// would make every callback see the loop's final value.
					int index = i;
					sharedComponentFactory.Get(sc, (ISharedComponent value) => this.children[index] = (IDocumentNodeChild)value);
				}
			}
			// Copied into a new list so this state never shares the caller's list; null stays null
			// until GetCrossReferenceList(true) creates one.
			if (crossReferencesThatReferenceMe != null)
				this.crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>(crossReferencesThatReferenceMe);
			else
				this.crossReferencesThatReferenceMe = null;
		}

		public override AttachedDocumentNodeState AsAttachedDocumentNodeState
		{
			get { return this; }
		}

		public override Type NodeType
		{
			get { return typeof(DocumentNode); }
		}

		public override NodeState CreateDetachedNodeState()
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
			// The detached state receives the same children array and cross-reference list
			// objects, not copies.
			return new DetachedDocumentNodeState(this.Owner, children, eventTriggers, crossReferencesThatReferenceMe);
		}

		public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
			return new SharedDocumentNodeState(this, crossReferencesThatReferenceMe, sharedComponentFactory);
		}

		public InternalEventManager InternalEventManager
		{
			get { return this.internalEventManager; }
			set { this.internalEventManager = value; }
		}

		public override InternalEventManager GetInternalEventManager()
		{
			return this.InternalEventManager;
		}

		public override int GetDocumentNodeChildCount()
		{
			return this.children.Length;
		}

		public override EventTriggers EventTriggers
		{
			get
			{
				// Created lazily on first read; HasEventTriggers checks the field without creating
				// it, so it stays false until this getter runs.
				if (this.eventTriggers == null)
				{
					this.eventTriggers = new EventTriggers();
				}
				return this.eventTriggers;
			}
		}

		public override bool HasEventTriggers
		{
			get
			{
				return this.eventTriggers != null;
			}
		}

		public override void ValidateNoEventTriggers(DocumentNode documentNode)
		{
			if (this.eventTriggers != null)
			{
				this.eventTriggers.ValidateNoEventTriggers(documentNode);
			}
		}

		/// <summary>
		/// Both the internal event manager, when present, and every child that is a ViewEventRelay
		/// are attached to the view; DetachDocumentView mirrors this.
		/// </summary>
		public override void AttachDocumentView(DocumentView documentView)
		{
			if (this.internalEventManager != null)
			{
				this.internalEventManager.AttachDocumentView(documentView);
			}

			this.ForEachChild(delegate(IDocumentNodeChild child)
			{
				ViewEventRelay viewEventRelay = child as ViewEventRelay;
				if (viewEventRelay != null)
				{
					viewEventRelay.AttachDocumentView(documentView);
				}
			});
		}

		public override void DetachDocumentView(DocumentView documentView)
		{
			if (this.internalEventManager != null)
			{
				this.internalEventManager.DetachDocumentView(documentView);
			}

			this.ForEachChild(delegate(IDocumentNodeChild child)
			{
				ViewEventRelay viewEventRelay = child as ViewEventRelay;
				if (viewEventRelay != null)
				{
					viewEventRelay.DetachDocumentView(documentView);
				}
			});
		}

		public override void TearDownEventHandlers()
		{
			if (this.internalEventManager != null)
			{
				this.internalEventManager.DetachEventHandlers();
			}
		}

		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			NodeState.ForEachChild(children, action);
		}

		public override void AddChild(IDocumentNodeChild child)
		{
			// The new array is one element longer; a child already present is added again.
			List<IDocumentNodeChild> tmp = new List<IDocumentNodeChild>(children);
			tmp.Add(child);
			children = tmp.ToArray();
		}

		public override void RemoveChild(IDocumentNodeChild child)
		{
			// Keeps only entries that are not the same reference, so every occurrence is removed;
			// for [a, b, a], removing a gives [b]. A child not present still yields a new array
			// with the same contents.
			IDocumentNodeChild[] tmp = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(children, (IDocumentNodeChild c) => child != c));
			this.children = tmp;
		}

		internal bool New
		{
			get
			{
				return this.isNew;
			}
			set
			{
				this.isNew = value;
			}
		}

		/// <summary>
		/// With create false the result can be null, so callers that only read must handle null.
		/// </summary>
		protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
		{
			if (create && this.crossReferencesThatReferenceMe == null)
			{
				this.crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>();
			}
			return this.crossReferencesThatReferenceMe;
		}

		protected override void ClearCrossReferenceList()
		{
			// Sets the field to null rather than emptying the list, so a caller that still holds
			// the old list keeps its contents.
			this.crossReferencesThatReferenceMe = null;
		}
	}
}
