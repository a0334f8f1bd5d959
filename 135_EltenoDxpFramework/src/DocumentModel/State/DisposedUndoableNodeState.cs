/*
 * Shared disposed state for undoable nodes that reports UndoableNode as its node type.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DisposedUndoableNodeState : DisposedNodeState
	{
		private static readonly DisposedUndoableNodeState Singleton = new DisposedUndoableNodeState();

		public DisposedUndoableNodeState()
		{
		}

		public override Type NodeType => typeof(UndoableNode);

		public static DisposedUndoableNodeState Create()
		{
			return Singleton;
		}

		public override void LimitGenerationUsedByRuntimeProperty()
		{
			// Unlike the detached and enqueued undoable states, which do nothing here, this throws
			// with the state and the concrete type name in the message.
			throw new InvalidOperationException(Localization.Format("Attempt to read from a node that is in state '{0}': {1}.", InternalNodeState, GetType().FullName));
		}
	}
}
