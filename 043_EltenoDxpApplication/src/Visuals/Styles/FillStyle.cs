/*
 * Fill kinds for styles; None, value 0, is the default.
 */
namespace Elteno.Dxp.Application.Visuals.Styles
{
    internal enum FillStyle
    {
        None,
        Solid,
        Gradient
    }
}
