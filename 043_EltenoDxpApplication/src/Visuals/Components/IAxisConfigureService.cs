using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Service hook for configuring a plot's axes from PlotHeuristics.
    /// </summary>
    [DoNotUseOutsideAssembly]
    interface IAxisConfigureService
    {
        /// <summary>
        /// Called to suggest an automatic row mapper. Return true if you have handled the suggestion, false otherwise.
        /// </summary>
        bool ConfigureAxis( Visualization plot, PlotHeuristics heuristics );
    }
}
