namespace Elteno.Dxp.Framework.HttpClient
{
    /// <summary>
    /// Tells who asks a request for authentication: the server or a proxy on the way to it.
    /// </summary>
    internal enum AuthenticationTarget
    {
        /// <summary>
        /// The response did not tell.
        /// </summary>
        Unknown,

        /// <summary>
        /// The server asks for authentication (HTTP 401).
        /// </summary>
        Server,

        /// <summary>
        /// A proxy asks for authentication (HTTP 407).
        /// </summary>
        Proxy
    }
}
