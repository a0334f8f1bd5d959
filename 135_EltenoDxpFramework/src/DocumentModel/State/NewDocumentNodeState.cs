/*
 * Collects a new document node's children in a growable list until the node moves to another
 * state; the list of cross references that point at it is created only on demand. Each of the six
 * factories copies the child list with ToArray and passes on the cross-reference list by
 * reference.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;
	using System.Collections.Generic;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class NewDocumentNodeState : NewNodeState
	{
		public NewDocumentNodeState()
		{
			this.children = new List<IDocumentNodeChild>();
			// Stays null until a caller requests it with create set.
			this.crossReferencesThatReferenceMe = null;
		}

		public override NewDocumentNodeState AsNewDocumentNodeState
		{
			get { return this; }
		}

		public override Type NodeType
		{
			get { return typeof(Elteno.Dxp.Framework.DocumentModel.DocumentNode); }
		}

		public override NodeState CreateAttachedNodeState()
		{
			// ToArray makes a copy, so later AddChild calls on this state do not reach the new
			// state. The attached, reconfiguring and detached states also take null as a third
			// argument.
			return new AttachedDocumentNodeState(this.Owner, this.children.ToArray(), null, this.crossReferencesThatReferenceMe);
		}

		public override NodeState CreateFrozenNodeState()
		{
			return new FrozenDocumentNodeState(this.Owner, this.children.ToArray(), this.crossReferencesThatReferenceMe);
		}

		public override NodeState CreateConfiguringNodeState()
		{
			return new ConfiguringDocumentNodeState(this.Owner, this.children.ToArray(), this.crossReferencesThatReferenceMe);
		}
	
		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringDocumentNodeState(this.Owner, this.children.ToArray(), null, this.crossReferencesThatReferenceMe);
		}
	
		public override NodeState CreateConfiguringForRuntimeAttachNodeState()
		{
			return new ConfiguringForRuntimeAttachDocumentNodeState(this.Owner, this.children.ToArray(), this.crossReferencesThatReferenceMe);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedDocumentNodeState(this.Owner, this.children.ToArray(), null, this.crossReferencesThatReferenceMe);
		}

		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			NodeState.ForEachChild(this.children, action);
		}

		public override void AddChild(IDocumentNodeChild documentNodeChild)
		{
			// Appends as given, with no null or duplicate check; insertion order is the order
			// passed on to the next state.
			this.children.Add(documentNodeChild);
		}

		/// <summary>
		/// Lazy creation: with create false and no list yet, null is returned.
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
			this.crossReferencesThatReferenceMe = null;
		}

		private readonly List<IDocumentNodeChild> children;
		private List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
	}
}
