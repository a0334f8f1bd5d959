namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// The kind of save operation.
    /// </summary>
    internal enum SaveMode
    {
        /// <summary>
        /// Writes back to the document's current location.
        /// </summary>
        Save = 0,

        /// <summary>
        /// Writes to a new location, which then becomes the document's location.
        /// </summary>
        SaveAs = 1,

        /// <summary>
        /// Writes a copy and leaves the document bound to its current location.
        /// </summary>
        SaveCopy = 2
    }
}
