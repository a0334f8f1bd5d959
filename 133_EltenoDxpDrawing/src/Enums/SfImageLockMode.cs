namespace Elteno.Dxp.Drawing.Enums
{
    /// <summary>
    /// <para>Specifies access modes used when locking the pixels in an image.</para>
    /// </summary>
    internal enum SfImageLockMode
    {
        /// <summary>
        /// Specifies that a portion of the image be locked for reading.
        /// </summary>
        ReadOnly = 0,

        /// <summary>
        /// Specifies that a portion of the image be locked for writing.
        /// </summary>
        WriteOnly = 1,

        /// <summary>
        /// Specifies that a portion of the image be locked for reading or writing.
        /// </summary>
        ReadWrite = 2
    }
}
