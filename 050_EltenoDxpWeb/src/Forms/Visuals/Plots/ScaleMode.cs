/*
 * Five plot scale modes: single, dual, color, trellis and line.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    internal enum ScaleMode
    {
        Single,
        Dual,
        Color,
        Trellis,
        Line
    }
}
