using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A streaming property query state for which the streaming query could not be established.
    /// </summary>
    internal sealed class SnapshotFailedStreamingPropertyQueryState<T>: StreamingPropertyQueryState<T>
    {
        /// <summary>
        /// Creates a new SnapshotFailedStreamingPropertyQueryState instance.
        /// </summary>
        public SnapshotFailedStreamingPropertyQueryState()
        {
            
        }
        
        /// <inheritdoc />
        public override StreamingPropertyQueryState<T> DisposeOnApplicationThread( out bool disposeStreamerAndNotify,
            out System.IDisposable streamerHandleToDispose, out StreamingPropertyQueryValue<T> valueComputerToDispose )
        {
            // Dispose immediately but keep the state kind of consistent.
            disposeStreamerAndNotify = true;
            // No streamer or value computer exists in this state, so nothing is handed back to
            // dispose.
            streamerHandleToDispose = null;
            valueComputerToDispose = null;
            // Moves straight to the stopping state because no query was established to wind down.
            return new StoppingStreamingPropertyQueryState<T>();
        }
    }
}
