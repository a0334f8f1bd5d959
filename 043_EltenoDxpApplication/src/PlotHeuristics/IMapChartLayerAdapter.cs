using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    /// <summary>
    /// A layer of a map chart; <see cref="IMapChartDataLayerAdapter{T}"/> is a layer that shows data.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IMapChartLayerAdapter
    {
    }
}
