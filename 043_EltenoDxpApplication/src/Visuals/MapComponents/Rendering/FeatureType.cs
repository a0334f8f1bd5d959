/*
 * Rendering feature kinds; Null, value 0, is the default of an unset field.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    [DoNotUseOutsideAssembly]
    internal enum FeatureType
    {
        Null = 0,
        Line = 1,
        Point = 2,
        Polygon = 3
    }
}
