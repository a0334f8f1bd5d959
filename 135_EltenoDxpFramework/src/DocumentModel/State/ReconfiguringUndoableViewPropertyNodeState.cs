using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    /// <summary>
    /// A undoable property node in state reconfiguring.
    /// </summary>
    /// <typeparam name="T">The type of the property.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class ReconfiguringUndoableViewPropertyNodeState<T> : ReconfiguringNodeState, IUndoableViewPropertyNodeState<T>
    {
        /// <summary>
        /// Held only to be handed on to the next state; reads and writes through this state throw.
        /// </summary>
        readonly UndoableViewPropertyState<T> viewPropertyState;

        /// <summary>
        /// Constructs a new reconfiguring undoable view property node state where the given owner owns the node.
        /// </summary>
        /// <param name="owner">The owner of the node.</param>
        /// <param name="viewPropertyState">The property value state.</param>
        public ReconfiguringUndoableViewPropertyNodeState(IDocumentNodeOwner owner, UndoableViewPropertyState<T> viewPropertyState)
             : base(owner)
        {
            this.viewPropertyState = viewPropertyState;
        }

        /// <summary>
        /// Gets the state of the undoable view property.
        /// </summary>
        public UndoableViewPropertyState<T> ViewPropertyState => viewPropertyState;

        #region IUndoableViewPropertyNodeState<T> Members

        /// <summary>
        /// Gets the value for this property in the document view.
        /// </summary>
        public T GetValue()
        {
            throw new InvalidOperationException("Attempt to get the value from a reconfiguring node.");
        }

        /// <summary>
        /// Gets the value for this property in the document view without checking read permissions in the calling thread.
        /// </summary>
        public T RawGetValue()
        {
            throw new InvalidOperationException("Attempt to get the value on a reconfiguring node.");
        }

        /// <summary>
        /// Sets the value for this property in the document view.
        /// </summary>
        public void SetValue(UndoableViewProperty<T> node, T value, DocumentViewKey documentViewKey)
        {
            throw new InvalidOperationException("Attempt to set the value on a reconfiguring node.");
        }
        #endregion

        #region NodeState Members

        /// <summary>
        /// Creates a node state that represents this node state when its node is attached.
        /// </summary>
        /// <returns>A node state that represents this node state when its node is attached.</returns>
        public override NodeState CreateAttachedNodeState() =>
            new AttachedUndoableViewPropertyNodeState<T>(Owner, viewPropertyState);

        /// <summary>
        /// Creates a node state that represents this node state when its node is detached.
        /// </summary>
        public override NodeState CreateDetachedNodeState()
        {
            // Wraps the existing multiplexor in a new one for the detached state, in the same way
            // as the cross reference variant.
            var valueInfoMultiplexor = ViewPropertyMultiplexor.CreateValueMultiplexor(viewPropertyState.ValueInfoMultiplexor);
            return new DetachedUndoableViewPropertyNodeState<T>(Owner, valueInfoMultiplexor);
        }
        #endregion
    }
}
