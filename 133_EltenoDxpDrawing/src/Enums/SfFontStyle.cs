using System;
using SystemFontStyle = System.Drawing.FontStyle;

namespace Elteno.Dxp.Drawing.Enums
{
    using Elteno.Dxp.Internal;

    /// <summary>
    /// <para>Specifies style information applied to text.</para>
    /// </summary>
    [Flags]
    [SystemEnumCopy(typeof(SystemFontStyle))]
    [Serializable]
    internal enum SfFontStyle
    {
        /// <summary>
        /// Normal text.
        /// </summary>
        Regular = SystemFontStyle.Regular,

        /// <summary>
        /// Bold text.
        /// </summary>
        Bold = SystemFontStyle.Bold,

        /// <summary>
        /// Italic text.
        /// </summary>
        Italic = SystemFontStyle.Italic,

        /// <summary>
        /// Underlined text.
        /// </summary>
        Underline = SystemFontStyle.Underline,

        /// <summary>
        /// Text with a line through the middle.
        /// </summary>
        Strikeout = SystemFontStyle.Strikeout
    }
}
