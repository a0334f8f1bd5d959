namespace Elteno.Dxp.Services.Http
{
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Potential methods to use when doing an HTTP request.
    /// </summary>
    [EltenoInternal(Justification = "Internal API to connectors.")]
    public enum RequestMethod
    {
        /// <summary>
        /// HTTP GET method.
        /// </summary>
        Get,

        /// <summary>
        /// HTTP PUT method.
        /// </summary>
        Put,

        /// <summary>
        /// HTTP POST method.
        /// </summary>
        Post,

        /// <summary>
        /// HTTP DELETE method.
        /// </summary>
        Delete,

        /// <summary>
        /// HTTP HEAD method.
        /// </summary>
        Head,

        /// <summary>
        /// HTTP OPTIONS method.
        /// </summary>
        Options,

        /// <summary>
        /// HTTP TRACE method.
        /// </summary>
        Trace,

        /// <summary>
        /// HTTP PATCH method.
        /// </summary>
        Patch
    }
}
