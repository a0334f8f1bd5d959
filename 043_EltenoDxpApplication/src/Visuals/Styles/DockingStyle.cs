/*
 * Docking styles stored in one byte; None, zero, is the default.
 */
namespace Elteno.Dxp.Application.Visuals.Styles
{
    internal enum DockingStyle : byte
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        Fill
    }
}
