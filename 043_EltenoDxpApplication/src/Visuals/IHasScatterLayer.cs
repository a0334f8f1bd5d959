/*
 * Exposes the ScatterLayer held by the implementing object.
 */
namespace Elteno.Dxp.Application.Visuals
{
    internal interface IHasScatterLayer
    {
        ScatterLayer ScatterLayer { get; }
    }
}
