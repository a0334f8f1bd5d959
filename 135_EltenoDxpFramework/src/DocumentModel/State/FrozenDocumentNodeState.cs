/*
 * Frozen state of a document node, holding its children and the cross references pointing at it.
 * It can be built directly from an owner, or rebuilt from a SharedFrozenDocumentNodeState. When
 * rebuilt, sharable children are replaced with what the SharedComponentFactory returns, and the
 * cross-reference list is copied. CreateSharedFrozenNodeState goes the other way, and the detached
 * state receives this children array and list.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;
	using System.Collections.Generic;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class FrozenDocumentNodeState : FrozenNodeState
	{
		public FrozenDocumentNodeState(IDocumentNodeOwner owner, IDocumentNodeChild[] children, List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe)
			: base(owner)
		{
			this.children = children;
			this.crossReferencesThatReferenceMe = crossReferencesThatReferenceMe;
		}

		/// <summary>
		/// The base constructor takes the owner from the shared state's MasterDocumentOwner, not
		/// from its session owner.
		/// </summary>
		public FrozenDocumentNodeState(SharedFrozenDocumentNodeState frozenState, IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe, SharedComponentFactory sharedComponentFactory)
			: base(frozenState)
		{
			var children = new List<IDocumentNodeChild>();

			// Get all the children from the node and replace every child that is a 
			// sharable component with its shared version.
			frozenState.ForEachChild(children.Add);
			// ToArray gives this state its own array, so the replacements below write only into
			// this state's slots.
			this.children = children.ToArray();

			for (int i = 0; i < this.children.Length; i++)
			{
				var child = this.children[i] as ISharedComponent;
				if (child != null)
				{
					// The loop variable is copied because a C# for loop shares one i across
					// iterations. If a callback ran after the loop over three children, it would
					// see i as 3 and write out of range.
					int index = i;
					// The factory hands the shared component back through the callback, which
					// stores it in the same slot; the cast requires the result to be an
					// IDocumentNodeChild.
					sharedComponentFactory.Get(
						child,
						value => this.children[index] = (IDocumentNodeChild)value);
				}
			}

			// A new List keeps changes made here out of the caller's list; null stays null, so
			// lazy creation still applies.
			if (crossReferencesThatReferenceMe != null)
			{
				this.crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>(crossReferencesThatReferenceMe);
			}
			else
			{
				this.crossReferencesThatReferenceMe = null;
			}
		}

		public override FrozenDocumentNodeState AsFrozenDocumentNodeState
		{
			get { return this; }
		}

		public override Type NodeType
		{
			get { return typeof(Elteno.Dxp.Framework.DocumentModel.DocumentNode); }
		}

		public override NodeState CreateDetachedNodeState()
		{
			// The detached state gets this same array reference, not a copy, and null as its third
			// argument.
			return new DetachedDocumentNodeState(this.Owner, this.children, null, this.crossReferencesThatReferenceMe);
		}

		public override NodeState CreateSharedFrozenNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedFrozenDocumentNodeState(this, this.crossReferencesThatReferenceMe, sharedComponentFactory);
		}

		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			NodeState.ForEachChild(this.children, action);
		}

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

		private readonly IDocumentNodeChild[] children;
		private List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
	}
}
