using System;

namespace Elteno.Dxp.Application.Compatibility
{
    /// <summary>
    /// The nesting mode of an axis as stored by files older than version 8.0 (the type
    /// Elteno.Dxp.Application.Visuals.NestingMode is read as this one). Only the filtered nesting is
    /// told apart when converting; any other stored value nests over all values.
    /// </summary>
    [Serializable]
    internal enum Pre33NestingMode
    {
        /// <summary>
        /// Only the filtered values are nested.
        /// </summary>
        NestFiltered = 1
    }
}
