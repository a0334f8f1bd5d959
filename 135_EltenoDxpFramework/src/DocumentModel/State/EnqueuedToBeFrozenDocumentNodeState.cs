/*
 * Keeps a document node's children array and the list of cross references pointing at it while the
 * node is queued to be frozen. Both are passed on to the frozen or detached state it creates. The
 * cross-reference list stays null until a caller asks for it with create set, and clearing sets it
 * back to null.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;
	using System.Collections.Generic;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeFrozenDocumentNodeState : EnqueuedToBeFrozenNodeState
	{
		public EnqueuedToBeFrozenDocumentNodeState(IDocumentNodeOwner owner, IDocumentNodeChild[] children, List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe)
			: base(owner)
		{
			this.children = children;
			this.crossReferencesThatReferenceMe = crossReferencesThatReferenceMe;
		}

		public override Type NodeType
		{
			get { return typeof(Elteno.Dxp.Framework.DocumentModel.DocumentNode); }
		}

		public override NodeState CreateFrozenNodeState()
		{
			return new FrozenDocumentNodeState(this.Owner, this.children, this.crossReferencesThatReferenceMe);
		}

		public override NodeState CreateDetachedNodeState()
		{
			// Only the children and the cross references carry over; the detached state receives
			// null for its third argument.
			return new DetachedDocumentNodeState(this.Owner, this.children, null, this.crossReferencesThatReferenceMe);
		}

		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			NodeState.ForEachChild(this.children, action);
		}

		protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
		{
			// The list is created lazily: a call with create false on a null list returns null, so
			// callers must handle null.
			if (create && this.crossReferencesThatReferenceMe == null)
			{
				this.crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>();
			}

			return this.crossReferencesThatReferenceMe;
		}

		protected override void ClearCrossReferenceList()
		{
			// Dropping the list instead of emptying it means the next create request starts a new
			// one.
			this.crossReferencesThatReferenceMe = null;
		}

		private readonly IDocumentNodeChild[] children;
		private List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
	}
}
