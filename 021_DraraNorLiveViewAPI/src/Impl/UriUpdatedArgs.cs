/*
 * Event payload for UriUpdated carrying the connection's new URI string, which TableAdminMgrImpl
 * uses to rebuild its request URLs.
 */
namespace DraraNor.LiveView.API.Impl 
{
    using System;

    /// <summary>
///   Internal use only.
/// </summary>
    public class UriUpdatedArgs : EventArgs
    {
        public string Uri
        {
            get;
            private set;
        }

        internal UriUpdatedArgs(string uri) 
        {
            Uri = uri;
        }
    }
}
