/*
 * Holds the children and incoming cross references of a document node while it is being
 * configured, and hands them on when the node moves to an attached, reconfiguring or detached
 * state. Children can be added and removed here, and each change assigns a new array rather than
 * editing the old one, so an array already passed to another state keeps its contents. The
 * cross-reference list is created lazily by GetCrossReferenceList and dropped by
 * ClearCrossReferenceList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// State in a document node is under (re)configuration to become attached to its
	/// owner.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConfiguringDocumentNodeState : ConfiguringNodeState
	{
		/// <summary>
		/// This class only ever replaces this array and never writes into it.
		/// </summary>
		private IDocumentNodeChild[] children;
		/// <summary>
		/// May be null until GetCrossReferenceList(true) creates it; the same list object is handed
		/// to whichever state comes next.
		/// </summary>
		private List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
		public ConfiguringDocumentNodeState(IDocumentNodeOwner owner, IDocumentNodeChild[] children, List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe) : base(owner)
		{
			this.children = children;
			this.crossReferencesThatReferenceMe = crossReferencesThatReferenceMe;
		}

		/// <summary>
		/// Gets the <see cref="Elteno.Dxp.Framework.DocumentModel.AsConfiguringDocumentNodeState"/> property.
		/// </summary>
		/// <value>As configuring document node state.</value>
		public override ConfiguringDocumentNodeState AsConfiguringDocumentNodeState
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Gets the <see cref="Elteno.Dxp.Framework.DocumentModel.NodeType"/> property.
		/// </summary>
		/// <value>The type of node.</value>
		public override Type NodeType
		{
			get
			{
				return typeof(DocumentNode);
			}
		}
		/// <summary>
		/// Creates the attached node state.
		/// </summary>
		/// <returns>The attached node state.</returns>
		public override NodeState CreateAttachedNodeState()
		{
			// The same children array and cross-reference list go to the next state, and no event
			// triggers are passed.
			return new AttachedDocumentNodeState(Owner, children, (EventTriggers)null, crossReferencesThatReferenceMe);
		}
		/// <summary>
		/// Creates the reconfiguring node state.
		/// </summary>
		/// <returns>The reconfiguring node state.</returns>
		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringDocumentNodeState(Owner, children, null, crossReferencesThatReferenceMe);
		}
		/// <summary>
		/// Creates the detached node state.
		/// </summary>
		/// <returns>The detached node state.</returns>
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedDocumentNodeState(Owner, children, (EventTriggers)null, crossReferencesThatReferenceMe);
		}
		/// <summary>
		/// Performs the action on each child.
		/// </summary>
		/// <param name="action">The action.</param>
		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			NodeState.ForEachChild(children, action);
		}
		public override void AddChild(IDocumentNodeChild child)
		{
			// Copies into a new list and back into a new array, so a child already present is
			// added again; for children {a, b}, adding a yields {a, b, a}.
			var temp = new List<IDocumentNodeChild>(children);
			temp.Add(child);
			children = temp.ToArray();
		}
		public override void RemoveChild(IDocumentNodeChild child)
		{
			// Uses reference comparison and removes every occurrence; removing an absent child
			// still produces a new array with the same contents.
			var temp = children.Where(c => child != c).ToArray();
			children = temp;
		}

		protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
		{
			// With create false this returns null when no list exists yet, so read-only callers
			// must handle null.
			if (create)
			{
				if (crossReferencesThatReferenceMe == null)
				{
					crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>();
				}
			}
			return crossReferencesThatReferenceMe;
		}
		protected override void ClearCrossReferenceList()
		{
			// Only drops this state's reference; a state that already received the same list
			// object keeps it.
			crossReferencesThatReferenceMe = null;
		}
	}
}
