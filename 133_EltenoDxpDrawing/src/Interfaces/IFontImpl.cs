/*
 * Backend font contract that reports its family, its size in its own unit and in points, and its
 * style both as flags and as separate booleans, along with its line height.
 */
using System;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
    [DoNotUseOutsideAssembly]
    internal interface IFontImpl : IDisposable
    {
        bool Bold { get; }

        SfFontFamily FontFamily { get; }

        /// <summary>
        /// Height is an int while both GetHeight overloads return a float, so callers that need a
        /// fractional line height use the methods.
        /// </summary>
        int Height { get; }

        bool Italic { get; }

        float Size { get; }

        float SizeInPoints { get; }

        bool Strikeout { get; }

        SfFontStyle Style { get; }

        bool Underline { get; }

        SfGraphicsUnit Unit { get; }

        float GetHeight();

        float GetHeight(SfGraphics graphics);
    }
}
