/*
 * Runtime-attach configuring state for undoable nodes, reporting UndoableNode as the node type and
 * moving to the undoable runtime-attached or detached states.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class ConfiguringForRuntimeAttachUndoableNodeState : ConfiguringForRuntimeAttachNodeState
	{
		public ConfiguringForRuntimeAttachUndoableNodeState(IDocumentNodeOwner owner) : base(owner)
		{
		}

		public override Type NodeType
		{
			get
			{
				return typeof(UndoableNode);
			}
		}

		public override NodeState CreateRuntimeAttachedNodeState()
		{
			return new RuntimeAttachedUndoableNodeState(Owner);
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableNodeState(Owner);
		}

		/// <summary>
		/// Does nothing here, whereas the plain configuring undoable state checks that the current
		/// thread may start a transaction.
		/// </summary>
		public override void LimitGenerationUsedByRuntimeProperty()
		{
		}
	}
}
