/*
 * Configuring state for undoable nodes. It reports UndoableNode as the node type and maps each
 * transition to the undoable form of the attached, reconfiguring or detached state. Its
 * LimitGenerationUsedByRuntimeProperty checks that the calling thread may start a transaction.
 */
using System;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// State in which an <see cref="UndoableNode"/> or subclass thereof is under (re)configuration to become attached to its
	/// document node owner.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConfiguringUndoableNodeState : ConfiguringNodeState
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConfiguringUndoableNodeState"/> class.
		/// </summary>
		public ConfiguringUndoableNodeState(IDocumentNodeOwner owner) : base(owner)
		{
		}

		/// <summary>
		/// Gets the <see cref="Elteno.Dxp.Framework.DocumentModel.NodeType"/> property.
		/// </summary>
		/// <value>The type of node.</value>
		public override Type NodeType
		{
			get
			{
				return typeof(UndoableNode);
			}
		}

		//
		// Node state transitions
		//
		/// <summary>
		/// Creates the attached node state.
		/// </summary>
		public override NodeState CreateAttachedNodeState()
		{
			// Only the owner is passed on; the undoable property subclass overrides this to hand
			// itself over instead.
			return new AttachedUndoableNodeState(Owner);
		}

		/// <summary>
		/// Creates the reconfiguring node state.
		/// </summary>
		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoableNodeState(Owner);
		}

		/// <summary>
		/// Creates the detached node state.
		/// </summary>
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableNodeState(Owner);
		}

		/// <summary>
		/// Obligates that the generation be limited prior to any runtime property change is made to this object if there is a possibility of transitioning to a mutable node state.
		/// It also obligates that object that have transitioned will limit the generation.
		/// </summary>
		public override void LimitGenerationUsedByRuntimeProperty()
		{
            // Reaches the command history through the current session overrides; the validation is
            // the whole effect, and nothing is changed here.
            SessionOverrides.CurrentOverrides.CommandHistory.ValidateCurrentThreadMayStartTransaction();
		}
	}
}
