/*
 * New state for undoable nodes: it reports UndoableNode as its type and overrides all six
 * factories to create undoable kinds of state, each given the current owner.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;

	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class NewUndoableNodeState : NewNodeState
	{
		public NewUndoableNodeState()
		{
		}

		public override Type NodeType
		{
			get { return typeof(Elteno.Dxp.Framework.DocumentModel.UndoableNode); }
		}

		public override NodeState CreateConfiguringNodeState()
		{
			return new ConfiguringUndoableNodeState(this.Owner);
		}
	
		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoableNodeState(this.Owner);
		}

		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoableNodeState(this.Owner);
		}
	
		public override NodeState CreateConfiguringForRuntimeAttachNodeState()
		{
			return new ConfiguringForRuntimeAttachUndoableNodeState(this.Owner);
		}

		public override NodeState CreateFrozenNodeState()
		{
			return new FrozenUndoableNodeState(this.Owner);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableNodeState(this.Owner);
		}

		/// <summary>
		/// The empty override makes this call do nothing for new undoable nodes.
		/// </summary>
		public override void LimitGenerationUsedByRuntimeProperty() { }
	}
}
