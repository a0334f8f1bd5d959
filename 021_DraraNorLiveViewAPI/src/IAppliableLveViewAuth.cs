namespace DraraNor.LiveView.API
{
    using System.Net;

    /// <summary>
    /// Authentication that can be applied to an outgoing web request.
    /// </summary>
    internal interface IAppliableLveViewAuth : ILiveViewAuth
    {
        /// <summary>
        /// Adds this authentication's credentials to the request before it is sent.
        /// </summary>
        void ApplyAuth(HttpWebRequest webRequest);
    }
}
