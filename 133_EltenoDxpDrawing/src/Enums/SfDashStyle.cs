using SystemDashStyle = System.Drawing.Drawing2D.DashStyle;

namespace Elteno.Dxp.Drawing.Enums
{
    /// <summary>
    /// <para>Specifies the style of dashed lines drawn with a <see cref="SfPen"/> object.</para>
    /// <para>The members of this enumeration are used to set the <see cref="SfPen.DashStyle"/> property of a <see cref="SfPen"/>.</para>
    /// </summary>
    internal enum SfDashStyle
    {
        /// <summary>
        /// Specifies a solid line.
        /// </summary>
        Solid = SystemDashStyle.Solid,

        /// <summary>
        /// Specifies a line consisting of dashes.
        /// </summary>
        Dash = SystemDashStyle.Dash,

        /// <summary>
        /// Specifies a line consisting of dots.
        /// </summary>
        Dot = SystemDashStyle.Dot
    }
}
