/*
 * Terminal state of a leaf. One instance per T is created statically and returned by Create, and
 * both Value and SnapshotMultiplexorOfTargetNode throw on get and set through the base
 * InvalidOperation helper, passing the property name.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class DisposedUndoableCrossReferenceListLeafNodeState<T> : DisposedNodeState, IUndoableCrossReferenceListLeafNodeState<T> 
    {
        /// <summary>
        /// Holds no data, so a single instance per closed generic type serves every disposed leaf
        /// of that T.
        /// </summary>
        static private readonly DisposedUndoableCrossReferenceListLeafNodeState<T> Singleton = new DisposedUndoableCrossReferenceListLeafNodeState<T>() ;

        static public DisposedUndoableCrossReferenceListLeafNodeState<T> Create() { return Singleton ; }

        #region constructors
        /// <summary>
        /// Protected, so code outside subclasses gets the instance through Create instead of
        /// allocating a new one.
        /// </summary>
        protected DisposedUndoableCrossReferenceListLeafNodeState() {}
        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties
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
        #endregion
        #endregion
    }
}
