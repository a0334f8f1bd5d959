namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// An instance of this class is produced to allow streaming subscription to be seamlessly unsubscribed.
    /// </summary>
    internal class DummyStreamingSubscriptionHandle : StreamingSubscriptionHandle
    {
        /// <summary>
        /// Subscribes to nothing, so disposing it only runs the base class disposal.
        /// </summary>
        public DummyStreamingSubscriptionHandle()
        {
        }
    }
}
