/*
 * Holds the shared state of an UndoableNode, built from a runtime-attached state and a component
 * factory, and creates the node's other states from it: a disposed state, or a fresh
 * runtime-attached state.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    /// <summary>
    /// Shared immutable case of RuntimeAttachedUndoableNodeState.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedRuntimeAttachedUndoableNodeState : SharedRuntimeAttachedNodeState
    {
        /// <summary>
        /// Both arguments go straight to the base class; this subclass stores nothing of its own.
        /// </summary>
        public SharedRuntimeAttachedUndoableNodeState(RuntimeAttachedUndoableNodeState runtimeAttachedUndoableNodeState, SharedComponentFactory sharedComponentFactory) : base(runtimeAttachedUndoableNodeState, sharedComponentFactory)
        {
        }

        /// <summary>
        /// The type of the node for which we store the state.
        /// </summary>
        public override Type NodeType => typeof(UndoableNode);

        /// <inheritdoc />
        public override NodeState CreateDisposedNodeState()
        {
            // Built by the static factory alone, so no data from this instance carries into the
            // disposed state.
            return DisposedUndoableNodeState.Create();
        }

        /// <inheritdoc />
        public override NodeState CreateRuntimeAttachedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            // Passes this shared instance and the given factory into the new runtime-attached
            // state.
            return new RuntimeAttachedUndoableNodeState(this, sharedComponentFactory);
        }

        /// <inheritdoc />
        public override void LimitGenerationUsedByRuntimeProperty()
        {
        }
    }
}
