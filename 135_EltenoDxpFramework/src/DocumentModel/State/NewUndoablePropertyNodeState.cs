using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    /// <summary>
    /// An undoable property node in state new.
    /// </summary>
    /// <typeparam name="T">The type of the undoable property.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class NewUndoablePropertyNodeState<T> : NewUndoableNodeState, IUndoablePropertyNodeState<T>
    {
        /// <summary>
        /// Stays null unless the KeyedCollectionListener setter is called, so
        /// GetKeyedCollectionListener returns null for a property that was never registered with a
        /// keyed collection.
        /// </summary>
        private IKeyedCollectionEntry<T> keyedCollectionListener;
        /// <summary>
        /// Copied, together with the value, into the configuring and reconfiguring states when this
        /// state is replaced, which is how trigger behaviour set up on a new node survives the
        /// state change.
        /// </summary>
        private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        private T value;

        /// <summary>
        /// Initializes a new instance of the NewUndoablePropertyNodeState class.
        /// </summary>
        public NewUndoablePropertyNodeState()
        {
        }

        /// <charmComment>
        /// Implemented to be able to support Keyed collections, where the key is part of the valueinfo 
        /// and owned by the collection.
        /// </charmComment>
        public IKeyedCollectionEntry<T> KeyedCollectionListener
        {
            // Write-only: the listener can only be read back through GetKeyedCollectionListener,
            // which ignores its argument and returns whatever was stored here.
            set => keyedCollectionListener = value;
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
        /// Creates a node state that represents this node state when its node is attached for run time.
        /// </summary>
        public override NodeState CreateConfiguringForRuntimeAttachNodeState()
        {
            // Passes this instance as the previous state, so the new state can take the value and
            // trigger manager from it.
            return new ConfiguringForRuntimeAttachUndoablePropertyNodeState<T>(Owner, this);
        }

        /// <summary>
        /// Creates a node state that represents this node state when its node is configuring.
        /// </summary>
        public override NodeState CreateConfiguringNodeState()
        {
            return new ConfiguringUndoablePropertyNodeState<T>(Owner, this);
        }

        /// <charmComment>
        /// Creates a node state that represents this node state when its node is detached.
        /// </charmComment>
        public override NodeState CreateDetachedNodeState() =>
            new DetachedUndoablePropertyNodeState<T>(Owner, this);

        /// <summary>
        /// Creates a node state that represents this node state when its node is frozen.
        /// </summary>
        public override NodeState CreateFrozenNodeState() =>
            new FrozenUndoablePropertyNodeState<T>(Owner, this);

        /// <summary>
        /// Creates a node state that represents this node state when its node is reconfiguring.
        /// </summary>
        public override NodeState CreateReconfiguringNodeState() =>
            new ReconfiguringUndoablePropertyNodeState<T>(Owner, this);
        #endregion

        #region IUndoablePropertyNodeState<T> Members

        /// <summary>
        /// Gets the keyed collection listener (if this property is a key property in a keyed collection).
        /// </summary>
        /// <param name="undoableProperty">The property for which to get the keyed collection listener.</param>
        /// <returns>The keyed collection listener, or <c>null</c> if this property is not a key property in a keyed collection.</returns>
        public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
        {
            // Unlike the reconfiguring state, this does not look the listener up through the owner
            // chain; a new node answers only with what was set on it directly.
            return keyedCollectionListener;
        }
        #endregion
    }
}
