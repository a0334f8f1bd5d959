/*
 * Document node state between detaching and attaching, which carries the children, event triggers
 * and cross-reference list into the next state. The children array is replaced on every change
 * instead of edited. The attached or detached state that follows is given the current array, the
 * event triggers and the list by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeAttachedDocumentNodeState : EnqueuedToBeAttachedNodeState
	{
		private IDocumentNodeChild[] children;
		private readonly EventTriggers eventTriggers;
		private List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;

		public EnqueuedToBeAttachedDocumentNodeState(
			IDocumentNodeOwner owner,
			IDocumentNodeChild[] children,
			EventTriggers eventTriggers,
			List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe)
			: base(owner)
		{
			this.children = children;
			this.eventTriggers = eventTriggers;
			this.crossReferencesThatReferenceMe = crossReferencesThatReferenceMe;
		}

		public override Type NodeType => typeof(DocumentNode);

		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedDocumentNodeState(Owner, children, eventTriggers, crossReferencesThatReferenceMe);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedDocumentNodeState(Owner, children, eventTriggers, crossReferencesThatReferenceMe);
		}

		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			ForEachChild(children, action);
		}

		public override void AddChild(IDocumentNodeChild child)
		{
			// Builds a new array so an array already handed to another state is not changed; for
			// children [a, b], adding c gives a new array [a, b, c].
			var childrenList = new List<IDocumentNodeChild>(children);
			childrenList.Add(child);
			children = childrenList.ToArray();
		}

		public override void RemoveChild(IDocumentNodeChild child)
		{
			// Compares by reference and drops every match, so for [a, b, a] removing a leaves [b];
			// a child that is not present leaves the contents unchanged but still produces a new
			// array.
			var remainingChildren = children.Where(c => !ReferenceEquals(child, c)).ToArray();
			children = remainingChildren;
		}

		protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
		{
			// Created only on request; with create false this can return null.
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
