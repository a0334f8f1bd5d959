namespace Elteno.Dxp.Web.Webdav
{
    /// <summary>
    ///     The sub-resource of the lock to lock.
    /// </summary>
    public enum DxpLocationResource
    {
        /// <summary>
        ///     The Data-subresource.
        /// </summary>
        Data,

        /// <summary>
        ///     The Delayed data subresource.
        /// </summary>
        DelayedData,

        /// <summary>
        ///     The Information area subresource.
        /// </summary>
        Settings
    }
}
