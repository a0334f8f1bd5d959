namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using System;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// The reconfiguring undoable node state.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReconfiguringUndoableNodeState : ReconfiguringNodeState
    {
        /// <totalComment>
        /// Constructs a new reconfiguring undoable node state where the given owner owns the node.
        /// </totalComment>
        /// <param name="owner">The owner of the node.</param>
        public ReconfiguringUndoableNodeState(IDocumentNodeOwner owner) : base(owner)
        {
        }

        #region NodeState Members

        #region NodeType

        /// <totalComment>
        /// Gets the type of the node for which this is the node state or the most basic type if all node states
        /// have the same type.
        /// </totalComment>
        public override Type NodeType => typeof(UndoableNode);

        #endregion

        #region CreateAttachedNodeState

        /// <totalComment>
        /// Creates a node state that represents this node state when its node is attached.
        /// </totalComment>
        /// <returns>A node state that represents this node state when its node is attached.</returns>
        /// <summary>
        /// Creates a node state that represents this node state when its node is attached.
        /// </summary>
        /// <returns>A node state that represents this node state when its node is attached.</returns>
        public override NodeState CreateAttachedNodeState() => new AttachedUndoableNodeState(Owner);
        #endregion

        #region CreateDetachedNodeState
        /// <totalComment>
        /// Creates a node state that represents this node state when its node is detached.
        /// </totalComment>
        /// <summary>
        /// Creates a node state that represents this node state when its node is detached.
        /// </summary>
        public override NodeState CreateDetachedNodeState() => new DetachedUndoableNodeState(Owner);

        #endregion

        #region LimitGenerationUsedByRuntimeProperty

        /// <summary>
        /// Limits generations used by run time properties. 
        /// </summary>
        public override void LimitGenerationUsedByRuntimeProperty()
            => SessionOverrides.CurrentOverrides.CommandHistory.ValidateCurrentThreadMayStartTransaction();

        #endregion
        #endregion
    }
}
