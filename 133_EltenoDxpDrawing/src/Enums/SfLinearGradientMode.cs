using SystemLinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode;

namespace Elteno.Dxp.Drawing.Enums
{
    /// <summary>
    /// <para>Specifies how a <see cref="SfBrush"/> created from <see cref="SfLinearGradientBrush"/> is painted.</para>
    /// </summary>
    internal enum SfLinearGradientMode
    {
        /// <summary>
        /// <para>When passed to the <see cref="SfLinearGradientBrush"/> constructor, specifies a gradient from left to right.</para>
        /// <para>When accessed from the <see cref="SfLinearGradientBrush.LinearGradientMode"/> property, indicated the <see cref="SfLinearGradientBrush"/> object has a horizontal gradient.</para>
        /// </summary>
        Horizontal = SystemLinearGradientMode.Horizontal,

        /// <summary>
        /// <para>Wwhen passed to the <see cref="SfLinearGradientBrush"/> constructor, specifies a gradient from top to bottom.</para>
        /// <para>When accessed from the <see cref="SfLinearGradientBrush.LinearGradientMode"/> property, indicated the <see cref="SfLinearGradientBrush"/> object has a vertical gradient.</para>
        /// </summary>
        Vertical = SystemLinearGradientMode.Vertical,

        /// <summary>
        /// <para>When passed to the <see cref="SfLinearGradientBrush"/> constructor, specifies a gradient from upper left to lower right.</para>
        /// <para>When accessed from the <see cref="SfLinearGradientBrush.LinearGradientMode"/> property, indicated the <see cref="SfLinearGradientBrush"/> object has a forward diagonal gradient.</para>
        /// </summary>
        ForwardDiagonal = SystemLinearGradientMode.ForwardDiagonal,

        /// <summary>
        /// <para>When passed to the <see cref="SfLinearGradientBrush"/> constructor, specifies a gradient from upper right to lower left.</para>
        /// <para>When accessed from the <see cref="SfLinearGradientBrush.LinearGradientMode"/> property, indicated the <see cref="SfLinearGradientBrush"/> object has a backward diagonal gradient.</para>
        /// </summary>
        BackwardDiagonal = SystemLinearGradientMode.BackwardDiagonal
    }
}
