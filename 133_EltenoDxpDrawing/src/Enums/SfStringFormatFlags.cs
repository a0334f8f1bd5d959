/*
 * A bit-flag subset of System.Drawing's StringFormatFlags that keeps the same bit values, so
 * members combine with OR.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Enums
{
    [Flags]
    internal enum SfStringFormatFlags
    {
        MeasureTrailingSpaces = 2048,
        NoWrap = 4096,
        NoClip = 16384,
        LineLimit = 8192
    }
}
