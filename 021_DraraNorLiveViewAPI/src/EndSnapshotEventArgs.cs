namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments representing the end of a snapshot, deletion, or update event.
    /// </summary>
    public class EndSnapshotEventArgs : QueryEventArgs
    {
        /// <summary>
        /// Marker event with no payload; the tuple cache is complete once it arrives.
        /// </summary>
        internal EndSnapshotEventArgs()
        {
        }
    }
}
