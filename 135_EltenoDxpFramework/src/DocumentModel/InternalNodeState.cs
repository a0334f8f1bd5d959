using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Defines the internal state of a node at a particular point in time.
    /// </summary>
    [NotPersisted]
    [Flags]
    enum InternalNodeState
    {
        //////////////////////////////////////////////////// NonConfigured group ////////////////////////////////////////////////////
        Uninitialized = 0b_0000_0000_0000_0000_0000_0000_0000_0000,
        /// <summary>
        /// A created node sent through new.
        /// </summary>
        New = 0b_0000_0000_0000_0000_0000_0000_0000_0001,


        /// <summary>
        /// Single bits mark separate states, so states combine with OR. The value 4 is skipped, and
        /// so are 32 and 64 before Attached.
        /// </summary>
        Configuring = 0b_0000_0000_0000_0000_0000_0000_0000_0010,
        /// <summary>
        /// EnqueuedToBeAttached is 8.
        /// </summary>
        EnqueuedToBeAttached = 0b_0000_0000_0000_0000_0000_0000_0000_1000,
        /// <summary>
        /// EnqueuedToBeFrozen is 16.
        /// </summary>
        EnqueuedToBeFrozen = 0b_0000_0000_0000_0000_0000_0000_0001_0000,

        ////////////////////////////////////////////////////// Configured group /////////////////////////////////////////////////////
        Attached = 0b_0000_0000_0000_0000_0000_0000_1000_0000,

        /// <summary>
        /// RuntimeAttached is 256; with Attached (128) the combined flags give 384.
        /// </summary>
        RuntimeAttached = 0b_0000_0000_0000_0000_0000_0001_0000_0000,

        /// <summary>
        /// Frozen is 512. The value 2048, between Reconfiguring (1024) and Snapshot (4096), is
        /// unused.
        /// </summary>
        Frozen = 0b_0000_0000_0000_0000_0000_0010_0000_0000,

        /// <summary>
        /// The state a node have while being configured by Configure or RestoreAndConfigure.
        /// </summary>
        Reconfiguring = 0b_0000_0000_0000_0000_0000_0100_0000_0000,

        /// <summary>
        /// This is the state a node is in when we are in a state of taking a snapshot.
        /// </summary>
        Snapshot = 0b_0000_0000_0000_0000_0001_0000_0000_0000,

        /// <summary>
        /// This is the state a node is in when it is out of the document tree and no longer owns any resources.
        /// </summary>
        Detached = 0b_0000_0000_0000_0000_0010_0000_0000_0000,

        /// <summary>
        /// This node has been disposed of and should not be used.
        /// It is a severe bug for a node to get into this state.
        /// </summary>
        Disposed = 0b_0000_0000_0000_0000_0100_0000_0000_0000,

        /// <summary>
        /// ConfiguringForRuntimeAttach is 32768; the next value, 65536, is unused before Shared.
        /// </summary>
        ConfiguringForRuntimeAttach = 0b_0000_0000_0000_0000_1000_0000_0000_0000,

        //////////////////////////////////////////////////// Shared flag ////////////////////////////////////////////////////

        Shared = 0b_0000_0000_0000_0010_0000_0000_0000_0000,

        //////////////////////////////////////////////////// Shared group ////////////////////////////////////////////////////

        SharedSnapshot = 0b_0000_0000_0000_0100_0000_0000_0000_0000,

        /// <summary>
        /// Shared is 131072 and marks the shared states, which sit in higher bits.
        /// </summary>
        SharedRuntimeAttached = 0b_0000_0000_0000_1000_0000_0000_0000_0000,

        /// <summary>
        /// SharedFrozen is 1048576; with Shared set too the combined value is 1179648.
        /// Uninitialized is 0, so HasFlag(Uninitialized) is always true.
        /// </summary>
        SharedFrozen = 0b_0000_0000_0001_0000_0000_0000_0000_0000,
        /// <summary>
        /// A table plot marked as the default table of a data table, whose preferences come from
        /// the data manager (see the application's table preferences). No transition of the node
        /// state machine leads to this state.
        /// </summary>
        IsTableDefault = 0b_0000_0000_0010_0000_0000_0000_0000_0000,
    }
}
