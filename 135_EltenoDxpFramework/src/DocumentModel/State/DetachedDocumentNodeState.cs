/*
 * Detached state of a document node, keeping its children, its event triggers and the list of
 * cross references that point at it while it is outside the document. Each transition passes on a
 * fresh array copy of the children, so later AddChild calls here do not alter the new state. The
 * event triggers object and the cross-reference list are handed over by reference. Both are
 * created lazily and can stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DetachedDocumentNodeState : DetachedNodeState
	{
		private readonly List<IDocumentNodeChild> children;
		private EventTriggers eventTriggers;
		private List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;

		public DetachedDocumentNodeState(
			IDocumentNodeOwner owner,
			IDocumentNodeChild[] children,
			EventTriggers eventTriggers,
			List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe
			)
			: base(owner)
		{
			this.crossReferencesThatReferenceMe = crossReferencesThatReferenceMe;
			// Copies the incoming array into a list so AddChild can grow it without touching the
			// caller's array.
			this.children = new List<IDocumentNodeChild>(children);
			this.eventTriggers = eventTriggers;
		}

		public DetachedDocumentNodeState()
			: base(null)
		{
			// Owner and cross-reference list stay null here; an owner can be set later through
			// AddOwner.
			children = new List<IDocumentNodeChild>();
			eventTriggers = null;
		}

		public override DetachedDocumentNodeState AsDetachedDocumentNodeState => this;

		public override Type NodeType => typeof(DocumentNode);

		public override NodeState CreateEnqueuedToBeAttachedNodeState()
		{
			return new EnqueuedToBeAttachedDocumentNodeState(Owner, children.ToArray(), eventTriggers, crossReferencesThatReferenceMe);
		}

		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringDocumentNodeState(Owner, children.ToArray(), eventTriggers, crossReferencesThatReferenceMe);
		}

		public override NodeState CreateEnqueuedToBeFrozenNodeState()
		{
			// The frozen state takes no event triggers, so any triggers held here are not carried
			// into it.
			return new EnqueuedToBeFrozenDocumentNodeState(Owner, children.ToArray(), crossReferencesThatReferenceMe);
		}

		public override NodeState CreateDisposedNodeState()
		{
			return DisposedDocumentNodeState.Create();
		}

		public override EventTriggers EventTriggers
		{
			get
			{
				// Reading this property creates the triggers, so HasEventTriggers becomes true
				// after the first read even if nothing is ever registered.
				if (eventTriggers == null)
				{
					eventTriggers = new EventTriggers();
				}
				return eventTriggers;
			}
		}

		public override bool HasEventTriggers => eventTriggers != null;

		public override void ValidateNoEventTriggers(DocumentNode documentNode)
		{
			if (eventTriggers != null)
			{
				eventTriggers.ValidateNoEventTriggers(documentNode);
			}
		}

		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			NodeState.ForEachChild(children, action);
		}

		public override void AddChild(IDocumentNodeChild child)
		{
			children.Add(child);
		}

		protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
		{
			// With create false a null list is returned as is, so callers must handle null.
			if (create && crossReferencesThatReferenceMe == null)
			{
				crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>();
			}
			return crossReferencesThatReferenceMe;
		}

		protected override void ClearCrossReferenceList()
		{
			crossReferencesThatReferenceMe = null;
		}
	}
}
