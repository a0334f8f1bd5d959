namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// Represents the state of the persistence context used to support
    /// snapshots and undo/redo.
    /// </summary>
    internal enum PersistenceContextState
    {
        /// <summary>
        /// The state is not set yet, usually seen for the initial analysis.
        /// </summary>
        None = 0,

        /// <summary>
        /// The state represents a fragment.
        /// </summary>
        Fragment = 1,

        /// <summary>
        /// The state represents a snapshot or a swap from a snapshot to the
        /// reference state or vice versa.
        /// </summary>
        UndoRedo = 2,

        /// <summary>
        /// The state represents a snapshot.
        /// </summary>
        Snapshot = 3,

        /// <summary>
        /// The state represents a clone operation between two analysis files.
        /// </summary>
        Clone = 4
    }
}
