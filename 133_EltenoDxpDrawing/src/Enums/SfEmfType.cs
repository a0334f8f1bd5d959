namespace Elteno.Dxp.Drawing.Enums
{
    /// <summary>
    /// <para>Specifies the format of an Enhanced Metafile (EMF).</para>
    /// </summary>
    internal enum SfEmfType
    {
        /// <summary>
        /// Use the EmfPlusDual <see cref="SfEmfType"/> fortmat. EMF+Dual Metafiles have EMF+ records, EMF records, or pairs that consist of an EMF+ and an EMF equivalent record.
        /// </summary>
        EmfPlusDual = 0,

        /// <summary>
        /// Use the EmfOnly <see cref="SfEmfType"/> format. An EMF Metafile is one that supports only GDI records.
        /// </summary>
        EmfOnly = 1,

        /// <summary>
        /// Use the EmfPlusOnly <see cref="SfEmfType"/> format. An EMF+ Only Metafile holds only EMF+ records.
        /// </summary>
        EmfPlusOnly = 2
    }
}
