/*
 * Holds a document node's children and the cross-references that point at it while the node is
 * configured for runtime attach, and passes both to whichever state comes next, runtime-attached
 * or detached. The cross-reference list starts lazily and can be dropped.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class ConfiguringForRuntimeAttachDocumentNodeState : ConfiguringForRuntimeAttachNodeState
	{
		private readonly IDocumentNodeChild[] children;
		private List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
		public ConfiguringForRuntimeAttachDocumentNodeState(IDocumentNodeOwner owner, IDocumentNodeChild[] children, List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe) : base(owner)
		{
			this.children = children;
			this.crossReferencesThatReferenceMe = crossReferencesThatReferenceMe;
		}

		public override ConfiguringForRuntimeAttachDocumentNodeState AsConfiguringForRuntimeAttachDocumentNodeState
		{
			get
			{
				return this;
			}
		}

		public override Type NodeType
		{
			get
			{
				return typeof(DocumentNode);
			}
		}
		public override NodeState CreateRuntimeAttachedNodeState()
		{
			return new RuntimeAttachedDocumentNodeState(Owner, children, crossReferencesThatReferenceMe);
		}

		public override NodeState CreateDetachedNodeState()
		{
			// The detached state gets no event triggers here, only the children and
			// cross-references.
			return new DetachedDocumentNodeState(Owner, children, (EventTriggers)null, crossReferencesThatReferenceMe);
		}

		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			NodeState.ForEachChild(children, action);
		}
		/// <summary>
		/// With create false this returns null when no list exists yet; with create true an empty
		/// list is made first, so callers can add to it.
		/// </summary>
		protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
		{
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
			// Setting null instead of emptying means a later GetCrossReferenceList(false) returns
			// null again.
			crossReferencesThatReferenceMe = null;
		}
	}
}
