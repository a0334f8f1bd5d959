/*
 * Marks a cross-reference property node as disposed. Create returns one instance per type
 * argument, and every property getter and setter throws through the base class's InvalidOperation
 * helper, passing the property's name.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class DisposedUndoableCrossReferencePropertyNodeState<T> : DisposedUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        /// <summary>
        /// The state carries no per-node data, so one static instance can stand in for every
        /// disposed node with the same T.
        /// </summary>
        static readonly DisposedUndoableCrossReferencePropertyNodeState<T> Singleton = new DisposedUndoableCrossReferencePropertyNodeState<T>();

        public static DisposedUndoableCrossReferencePropertyNodeState<T> Create()
        {
            return DisposedUndoableCrossReferencePropertyNodeState<T>.Singleton;
        }

        /// <summary>
        /// Protected, so instances come only from Create or from a derived class.
        /// </summary>
        protected DisposedUndoableCrossReferencePropertyNodeState()
        {
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get { throw InvalidOperation("MutablePropertyTriggerManager"); }
            set { throw InvalidOperation("MutablePropertyTriggerManager"); }
        }

        public T Value
        {
            get { throw InvalidOperation("Value"); }
            set { throw InvalidOperation("Value"); }
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { throw InvalidOperation("SnapshotMultiplexorOfTargetNode"); }
            set { throw InvalidOperation("SnapshotMultiplexorOfTargetNode"); }
        }
    }
}
