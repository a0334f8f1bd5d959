using System.ComponentModel;
using SystemCompositingQuality = System.Drawing.Drawing2D.CompositingQuality;

namespace Elteno.Dxp.Drawing.Enums
{
    using System;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Specifies how to composite a source color with a background color when transparency is involved.
    /// </summary>
    [SystemEnumCopy(typeof(SystemCompositingQuality))]
    internal enum SfCompositingQuality
    {
        /// <summary>
        /// When source colors are blended with background colors, the method selects the compositing quality. Source colors with alpha not equal to 255 are blended with the background color to produce the color to display.
        /// </summary>
        Default = SystemCompositingQuality.Default,

        /// <summary>
        /// <para>Specifies that when a color is rendered, it is blended with the background color—unless the alpha value of the color is 255, in which case the color is overwritten with the source color. Highest quality compositing rendering.</para>
        /// </summary>
        HighQuality = SystemCompositingQuality.HighQuality,

        /// <summary>
        /// <para>Specifies that when a color is rendered, it overwrites the background color, regardless of the alpha value of the source color; source color values override destination colors. Fastest compositing mode.</para>
        /// <para>Note that this value is NOT supported on the skia implementation.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete(ObsoleteEnumValue.Message)]
        HighSpeed = SystemCompositingQuality.HighSpeed,

        /// <summary>
        /// <para>Specifies an invalid mode.</para>
        /// <para>Note that this value is NOT supported on the skia implementation.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete(ObsoleteEnumValue.Message)]
        Invalid = SystemCompositingQuality.Invalid,

        /// <summary>
        /// <para>Performs gamma correction blending.</para>
        /// <para>Note that this value is NOT supported on the skia implementation.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never /* Not supported in skia-backend */)]
        [Obsolete(ObsoleteEnumValue.Message)]
        GammaCorrected = SystemCompositingQuality.GammaCorrected,

        /// <summary>
        /// <para>Assume the source colors and the destination colors are already linear, and no gamma correction is necessary.</para>
        /// <para>Note that this value is NOT supported on the skia implementation.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never /* Not supported in skia-backend */)]
        [Obsolete(ObsoleteEnumValue.Message)]
        AssumeLinear = SystemCompositingQuality.AssumeLinear,
    }
}
