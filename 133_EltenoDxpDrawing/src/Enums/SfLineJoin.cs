using SystemLineJoin = System.Drawing.Drawing2D.LineJoin;

namespace Elteno.Dxp.Drawing.Enums
{
    /// <summary>
    /// <para>Specifies how the joins between two lines are drawn when the lines are part of a <see cref="SfGraphicsPath"/> object and are drawn with a <see cref="SfPen"/> object that has a width greater than 1.</para>
    /// </summary>
    internal enum SfLineJoin
    {
        /// <summary>
        /// Specifies a mitered join. This produces a sharp corner or a clipped corner, depending on whether the length of the miter exceeds the miter limit.
        /// </summary>
        Miter = SystemLineJoin.Miter,

        /// <summary>
        /// <para>Specifies a circular join. This produces a smooth, circular arc between the lines.</para>
        /// </summary>
        Round = SystemLineJoin.Round,

        /// <summary>
        /// Specifies a beveled join. This produces a diagonal corner.
        /// </summary>
        Bevel = SystemLineJoin.Bevel
    }
}
