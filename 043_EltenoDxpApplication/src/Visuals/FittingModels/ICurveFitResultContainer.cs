using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Interface for representing a single curve fit result in a trellis or individual panel.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface ICurveFitResultContainer
    {
        /// <summary>
        /// Gets the category this result represents.
        /// </summary>
        int Category { get; }

        /// <summary>
        /// Gets the trellis panel info corresponding to this result, or null if there is no trellis panel for this result.
        /// </summary>
        TrellisPanelInfo TrellisPanelInfo { get; }

        /// <summary>
        /// Gets the actual curve fit result.
        /// </summary>
        CurveFitResult Result { get; }
    }
}
