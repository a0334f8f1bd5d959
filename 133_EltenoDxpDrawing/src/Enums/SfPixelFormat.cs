namespace Elteno.Dxp.Drawing.Enums
{
    /// <summary>
    /// <para>Specifies the pixel format for <see cref="SfImage"/> objects.</para>
    /// </summary>
    internal enum SfPixelFormat
    {
        /// <summary>
        /// Specifies that the format is 32 bits per pixel; 8 bits each are used for the alpha, red, green, and blue components. The order of the color components from lowest memory address to highest is blue, green, red, and alpha.
        /// </summary>
        Format32bppArgb = 0,

        /// <summary>
        /// Specifies that the format is 32 bits per pixel; 8 bits each are used for the alpha, red, green, and blue components. The order of the color components from lowest memory address to highest is blue, green, red, and alpha. The red, green, and blue components are premultiplied, according to the alpha component.
        /// </summary>
        Format32bppPArgb = 1,
    }
}
