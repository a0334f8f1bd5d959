namespace Elteno.Dxp.Web.Webdav.Client
{
    /// <summary>
    ///     Enumerates the possible Resource Owner Modes (ROM).
    /// </summary>
    /// <remarks>
    ///     This is a non-public API where interfaces and methods are subject to change.
    /// </remarks>
    public enum ResourceOwnerMode
    {
        /// <summary>
        ///     The "Exclusive write" owner mode.
        /// </summary>
        ExclusiveWrite,

        /// <summary>
        ///     The "Exclusive read" owner mode.
        /// </summary>
        ExclusiveRead
    }
}
