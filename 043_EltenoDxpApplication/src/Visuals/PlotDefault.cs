/*
 * Lists the default plot kinds: categorical, continuous, heat map or none.
 */
namespace Elteno.Dxp.Application.Visuals
{
    enum PlotDefault
    {
        Categorical,
        Continuous,
        HeatMap,
        None
    }
}
