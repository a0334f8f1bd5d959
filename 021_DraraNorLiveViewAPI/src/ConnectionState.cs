namespace DraraNor.LiveView.API
{
    /// <summary>
    /// State of the <see cref="ILiveViewConnectionControl"/>.
    /// </summary>
    /// <remarks>
    /// The value is computed dynamically by inspecting the driving <see cref="ILiveViewConnection"/>
    /// every time it is accessed.
    /// </remarks>
    public enum ConnectionState
    {
        /// <summary>
        /// Connected
        /// </summary>
        CONNECTED,

        /// <summary>
        /// Waiting for a connection
        /// </summary>
        TRYING_TO_CONNECT,
        
        /// <summary>
        /// Waiting for a time to try to connect
        /// </summary>
        WAITING,

        /// <summary>
        /// Not active at the moment
        /// </summary>
        INACTIVE
    }
}
