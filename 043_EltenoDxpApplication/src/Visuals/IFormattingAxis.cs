/*
 * Axis side of formatting: gives its formatting host, an optional data type through a Try method,
 * and its features.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    internal interface IFormattingAxis
    {
        IFormattingHost GetFormattingHost();
        bool TryGetFormattingDataType(out DataType dataType);
        IEnumerable<Feature> GetFeatures();
    }
}
