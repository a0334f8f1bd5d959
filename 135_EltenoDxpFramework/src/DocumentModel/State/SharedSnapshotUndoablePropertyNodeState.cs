/*
 * Snapshot state for a plain undoable property that keeps the value copied from the
 * SnapshotUndoablePropertyNodeState it is built from. The value can be read but not written. The
 * trigger manager and keyed collection listener are unavailable here, and each rejected access
 * throws an invalid-operation exception naming the InternalNodeState. UnshareSnapshotNodeState
 * builds a SnapshotUndoablePropertyNodeState from this instance.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedSnapshotUndoablePropertyNodeState<T> : SharedSnapshotUndoableNodeState, IUndoablePropertyNodeState<T>
    {
        /// <summary>
        /// Copied once in the constructor; no member of this class changes it afterwards.
        /// </summary>
        private T value;

        public SharedSnapshotUndoablePropertyNodeState(SnapshotUndoablePropertyNodeState<T> snapshotNodeState, SharedComponentFactory sharedComponentFactory)
            : base(snapshotNodeState, sharedComponentFactory)
        {
            value = snapshotNodeState.Value;
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get MutablePropertyTriggerManager from node in state {0}.", InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set MutablePropertyTriggerManager from node in state {0}.", InternalNodeState); }
        }

        public T Value
        {
            get { return value; }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set Value from node in state {0}.", InternalNodeState); }
        }

        public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
        {
            throw ExceptionHelper.InvalidOperation("Attempt to get keyed collection listener from node in state {0}.", InternalNodeState);
        }

        public override SnapshotNodeState UnshareSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SnapshotUndoablePropertyNodeState<T>(this, sharedComponentFactory);
        }
    }
}
