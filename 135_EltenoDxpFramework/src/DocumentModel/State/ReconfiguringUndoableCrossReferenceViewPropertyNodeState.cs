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
    internal class ReconfiguringUndoableCrossReferenceViewPropertyNodeState<T> : ReconfiguringNodeState, IUndoableCrossReferenceViewPropertyNodeState<T>
        where T : DocumentNode
    {
        /// <summary>
        /// Held only to be handed on to the attached or detached state; every value access while
        /// reconfiguring throws.
        /// </summary>
        readonly UndoableCrossReferenceViewPropertyState<T> viewPropertyState;

        /// <summary>
        /// Constructs a new reconfiguring undoable cross reference node state where the given owner owns the node.
        /// </summary>
        /// <param name="owner">The owner of the node.</param>
        /// <param name="viewPropertyState">The property value state.</param>
        public ReconfiguringUndoableCrossReferenceViewPropertyNodeState(IDocumentNodeOwner owner, UndoableCrossReferenceViewPropertyState<T> viewPropertyState)
             : base(owner)
        {
            this.viewPropertyState = viewPropertyState;
        }

        /// <summary>
        /// Gets the state of the undoable cross reference property.
        /// </summary>
        public UndoableCrossReferenceViewPropertyState<T> ViewPropertyState => viewPropertyState;

        #region IUndoableCrossReferenceViewPropertyNodeState<T> Members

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
        public void SetValue(UndoableCrossReferenceViewProperty<T> node, T value, DocumentViewKey documentViewKey)
        {
            throw new InvalidOperationException("Attempt to set the value on a reconfiguring node.");
        }

        /// <summary>
        /// Sets values to the node backwards pointers.
        /// </summary>
        public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
        {
            // Cross reference pointers cannot be changed while reconfiguring, which matches the
            // rule that reconfiguring requires no backward pointers.
            throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToAddBackwardsPointers(InternalNodeState);
        }

        /// <summary>
        /// Clears the node backwards pointers.
        /// </summary>
        public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
        {
            throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToRemoveBackwardsPointers(InternalNodeState);
        }
        #endregion
        #region NodeState Members
        /// <summary>
        /// Creates a node state that represents this node state when its node is attached.
        /// </summary>
        /// <returns>A node state that represents this node state when its node is attached.</returns>
        public override NodeState CreateAttachedNodeState() =>
            new AttachedUndoableCrossReferenceViewPropertyNodeState<T>(Owner, viewPropertyState);

        /// <summary>
        /// Creates a node state that represents this node state when its node is detached.
        /// </summary>
        public override NodeState CreateDetachedNodeState()
        {
            // The detached state receives a new multiplexor created from the current one, not the
            // view property state itself.
            var valueInfoMultiplexor = ViewPropertyMultiplexor.CreateValueMultiplexor(viewPropertyState.ValueInfoMultiplexor);
            return new DetachedUndoableCrossReferenceViewPropertyNodeState<T>(Owner, valueInfoMultiplexor);
        }
        #endregion
    }
}
