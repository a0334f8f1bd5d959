using SystemCompositingMode = System.Drawing.Drawing2D.CompositingMode;

namespace Elteno.Dxp.Drawing.Enums
{
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Specifies how the source colors are combined with the background colors.
    /// </summary>
    [SystemEnumCopy(typeof(SystemCompositingMode))]
    internal enum SfCompositingMode
    {
        /// <summary>
        /// Specifies that when a color is rendered, it is blended with the background color.
        /// </summary>
        SourceOver = SystemCompositingMode.SourceOver,

        /// <summary>
        /// Specifies that when a color is rendered, it overwrites the background color.
        /// </summary>
        SourceCopy = SystemCompositingMode.SourceCopy,
    }
}
