using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    /// <summary>
    /// A undoable property node in state reconfiguring.
    /// </summary>
    /// <typeparam name="T">The type of the property.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class ReconfiguringUndoablePropertyNodeState<T> : ReconfiguringUndoableNodeState, IUndoablePropertyNodeState<T>
    {
        private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        private T value;

        /// <charmComment>
        /// Constructs a new reconfiguring undoable property node state where the given owner owns the node.
        /// </charmComment>
        /// <param name="owner">The owner of the node.</param>
        /// <param name="previousState">The value of the previous state.</param>
        public ReconfiguringUndoablePropertyNodeState(IDocumentNodeOwner owner, IUndoablePropertyNodeState<T> previousState)
             : base(owner)
        {
            // Copies the value and trigger manager from whichever state came before, so they carry
            // through new, configuring and reconfiguring in turn.
            Value = previousState.Value;
            MutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
        }

        #region IUndoablePropertyNodeState<T> Members

        /// <summary>
        /// Gets or sets the trigger manager that holds the Extension methods for user defined behavior of the property. 
        /// </summary>
        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get => mutablePropertyTriggerManager;
            set => mutablePropertyTriggerManager = value;
        }

        /// <summary>
        /// Gets or sets the value of this property.
        /// </summary>
        public T Value
        {
            get => value;
            set => this.value = value;
        }

        #endregion

        #region NodeState Members
        /// <summary>
        /// Creates a node state that represents this node state when its node is attached.
        /// </summary>
        /// <returns>A node state that represents this node state when its node is attached.</returns>
        public override NodeState CreateAttachedNodeState() =>
            new AttachedUndoablePropertyNodeState<T>(Owner, this);

        /// <summary>
        /// Creates a node state that represents this node state when its node is detached.
        /// </summary>
        public override NodeState CreateDetachedNodeState() =>
            new DetachedUndoablePropertyNodeState<T>(Owner, this);
        #endregion

        #region IUndoablePropertyNodeState<T> Members

        /// <summary>
        /// Gets the keyed collection listener (if this property is a key property in a keyed collection).
        /// </summary>
        /// <param name="undoableProperty">The property for which to get the keyed collection listener.</param>
        /// <returns>The keyed collection listener, or <c>null</c> if this property is not a key property in a keyed collection.</returns>
        public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
        {
            // Looks the listener up through the owner chain each time, instead of using a stored
            // listener as the new state does.
            return GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
        }
        #endregion
    }
}
