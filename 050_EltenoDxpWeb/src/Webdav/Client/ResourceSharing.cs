namespace Elteno.Dxp.Web.Webdav.Client
{
    /// <summary>
    ///     Enumerates the possible states of resource sharing.
    /// </summary>
    /// <remarks>
    ///     This is a non-public API where interfaces and methods are subject to change.
    /// </remarks>
    public enum ResourceSharing
    {
        /// <summary>
        ///     The resource is not shared.
        /// </summary>
        NoShare,

        /// <summary>
        ///     The resource is shared for reading and writing.
        /// </summary>
        SharedWrite,

        /// <summary>
        ///     The resource is shared for reading only.
        /// </summary>
        SharedRead
    }
}
