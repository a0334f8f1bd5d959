using System;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    /// <summary>
    /// An undoable property node in state new.
    /// </summary>
    /// <typeparam name="T">The type of the undoable view property.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class NewUndoableViewPropertyNodeState<T> : NewNodeState, IUndoableViewPropertyNodeState<T>
    {
        /// <summary>
        /// The single value held while the node is new; there is no per document view value yet, so
        /// every view key sees this one value.
        /// </summary>
        private T value;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewUndoableViewPropertyNodeState&lt;T&gt;"/> class.
        /// </summary>
        public NewUndoableViewPropertyNodeState()
        {
        }

        #region IUndoableViewPropertyNodeState<T> Members

        /// <summary>
        /// Sets the value of this property.
        /// </summary>
        public void RawSetValue(T val)
        {
            value = val;
        }

        #endregion

        #region NodeState Members
        /// <summary>
        /// Creates a node state that represents this node state when its node is attached.
        /// </summary>
        /// <returns>A node state that represents this node state when its node is attached.</returns>
        public override NodeState CreateAttachedNodeState() =>
            new AttachedUndoableViewPropertyNodeState<T>(Owner, UndoableViewPropertyState<T>.Create(value));

        /// <summary>
        /// Creates a node state that represents this node state when its node is configuring for runtime attach
        /// </summary>
        public override NodeState CreateConfiguringForRuntimeAttachNodeState()
        {
            // Only view properties refuse runtime attach from the new state; the plain undoable
            // property state allows it.
            throw new InvalidOperationException("Attempt to configure an undoable view property for run time attach.");
        }

        /// <summary>
        /// Creates a node state that represents this node state when its node is configuring.
        /// </summary>
        public override NodeState CreateConfiguringNodeState()
        {
            return new ConfiguringUndoableViewPropertyNodeState<T>(Owner, UndoableViewPropertyState<T>.Create(value));
        }

        /// <summary>
        /// Creates a node state that represents this node state when its node is detached.
        /// </summary>
        public override NodeState CreateDetachedNodeState()
        {
            // The detached state is given a multiplexor built from the raw value, whereas
            // attached, configuring and reconfiguring are given an UndoableViewPropertyState, so
            // the value is wrapped differently depending on the target state.
            var valueInfoMultiplexor = ViewPropertyMultiplexor.CreateValueMultiplexor(value);
            return new DetachedUndoableViewPropertyNodeState<T>(Owner, valueInfoMultiplexor);
        }

        /// <summary>
        /// Creates a node state that represents this node state when its node is frozen.
        /// </summary>
        public override NodeState CreateFrozenNodeState()
        {
            // Freezing is refused here, while the undoable property new state can be frozen.
            throw new InvalidOperationException("Attempt to freeze an undoable view property.");
        }

        /// <summary>
        /// Creates a node state that represents this node state when its node is reconfiguring.
        /// </summary>
        public override NodeState CreateReconfiguringNodeState() =>
            new ReconfiguringUndoableViewPropertyNodeState<T>(Owner, UndoableViewPropertyState<T>.Create(value));
        #endregion

        #region IUndoableViewPropertyNodeState<T> Members

        /// <summary>
        /// Gets the value for this property in the document view.
        /// </summary>
        public T GetValue()
        {
            return value;
        }

        /// <summary>
        /// Gets the value for this property in the document view without checking read permissions in the calling thread.
        /// </summary>
        public T RawGetValue()
        {
            return value;
        }

        /// <summary>
        /// Sets the value for this property in the document view.
        /// </summary>
        public void SetValue(UndoableViewProperty<T> node, T val, DocumentViewKey documentViewKey)
        {
            // The node and documentViewKey arguments are ignored: setting through any view
            // overwrites the one shared value.
            value = val;
        }
        #endregion
    }
}
