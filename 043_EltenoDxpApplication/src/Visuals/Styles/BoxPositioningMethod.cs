/*
 * Two box positioning methods; RelativeParent, value 0, is the default.
 */
namespace Elteno.Dxp.Application.Visuals.Styles
{
    internal enum BoxPositioningMethod
    {
        RelativeParent,
        Global
    }
}
