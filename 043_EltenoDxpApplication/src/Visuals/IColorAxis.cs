/*
 * Implemented by objects that expose a single ColorAxis.
 */
namespace Elteno.Dxp.Application.Visuals
{
    internal interface IColorAxis
    {
        ColorAxis ColorAxis { get; }
    }
}
