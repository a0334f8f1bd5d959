using SystemLineCap = System.Drawing.Drawing2D.LineCap;

namespace Elteno.Dxp.Drawing.Enums
{
    /// <summary>
    /// <para>Specifies the style of the caps used at the beginning and end of the <see cref="SfPen"/> used to draw lines.</para>
    /// <para>The members of this enumeration are used to set the value of the <see cref="SfPen.StartCap"/> and <see cref="SfPen.EndCap"/> properties of <see cref="SfPen"/> objects.</para>
    /// </summary>
    internal enum SfLineCap
    {
        /// <summary>
        /// Specifies a flat line cap.
        /// </summary>
        Flat = SystemLineCap.Flat,

        /// <summary>
        /// Specifies a square line cap.
        /// </summary>
        Square = SystemLineCap.Square,

        /// <summary>
        /// Specifies a circular line cap.
        /// </summary>
        Round = SystemLineCap.Round
    }
}
