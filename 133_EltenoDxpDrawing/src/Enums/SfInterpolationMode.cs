using System.ComponentModel;
using SystemInterpolationMode = System.Drawing.Drawing2D.InterpolationMode;

namespace Elteno.Dxp.Drawing.Enums
{
    using System;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// <para>Specifies the algorithm that is used when images are scaled or rotated.</para>
    /// </summary>
    [SystemEnumCopy(typeof(SystemInterpolationMode))]
    internal enum SfInterpolationMode
    {
        /// <summary>
        /// Specifies default mode.
        /// </summary>
        Default = SystemInterpolationMode.Default,

        /// <summary>
        /// <para>Specifies invalid mode.</para>
        /// <para>Note that this value is NOT supported on the skia implementation.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never /* Not supported in skia-backend */)]
        [Obsolete(ObsoleteEnumValue.Message)]
        Invalid = SystemInterpolationMode.Invalid,

        /// <summary>
        /// <para>Specifies low quality interpolation.</para>
        /// <para>Note that this value is NOT supported on the skia implementation.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never /* Not supported in skia-backend */)]
        [Obsolete(ObsoleteEnumValue.Message)]
        Low = SystemInterpolationMode.Low,

        /// <summary>
        /// <para>Specifies high quality interpolation.</para>
        /// <para>Note that this value is NOT supported on the skia implementation.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never /* Not supported in skia-backend */)]
        [Obsolete(ObsoleteEnumValue.Message)]
        High = SystemInterpolationMode.High,

        /// <summary>
        /// <para>Specifies integer Bilinear interpolation. This mode is faster than the <see cref="HighQualityBilinear"/> interpolation mode.</para>
        /// </summary>
        Bilinear = SystemInterpolationMode.Bilinear,

        /// <summary>
        /// <para>Specifies integer Bicubic interpolation. This mode is faster than the <see cref="HighQualityBicubic"/> interpolation mode.</para>
        /// <para>Note that this value is NOT supported on the skia implementation.</para> 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never /* Not supported in skia-backend */)]
        [Obsolete(ObsoleteEnumValue.Message)]
        Bicubic = SystemInterpolationMode.Bicubic,

        /// <summary>
        /// <para>Specifies nearest-neighbor interpolation.</para>
        /// </summary>
        NearestNeighbor = SystemInterpolationMode.NearestNeighbor,

        /// <summary>
        /// <para>Specifies high-quality, low-speed bilinear interpolation. <see cref="HighQualityBilinear"/> uses additional calculations to ensure an accurate transition.</para>
        /// </summary>
        HighQualityBilinear = SystemInterpolationMode.HighQualityBilinear,

        /// <summary>
        /// <para>Specifies high-quality, low-speed bicubic interpolation. <see cref="HighQualityBicubic"/> uses additional calculations to ensure an accurate transition.</para>
        /// </summary>
        HighQualityBicubic = SystemInterpolationMode.HighQualityBicubic,
    }
}
