namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments representing the end of a snapshot, deletion, or update event.
    /// </summary>
    public class EndDeleteEventArgs : QueryEventArgs
    {
        /// <summary>
        /// Marker event with no payload.
        /// </summary>
        internal EndDeleteEventArgs()
        {
        }
    }
}
