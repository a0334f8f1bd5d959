/*
 * Declares the delegate that builds a recommendation from drill-down info, a table, an axis
 * permutation, an input and heuristics, a string-keyed image callback, and two status
 * enumerations.
 */
namespace Elteno.Dxp.Application.PlotHeuristics
{
    using Elteno.Dxp.Application.Filters;
    using Elteno.Dxp.Application.Visuals.Maps;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal;

    internal delegate Recommendation CreateRecommendationDelegate(
        DrillDownInfo drillDownInfo,
        DataTable dataTable,
        ColumnPermutation axes,
        IRecommendationInput input,
        BasePlotHeuristics heuristics);

    internal delegate void AddRecommendationImage(string key, byte[] imageBytes);

    internal enum RecommendationType
    {
        Visualization,

        DataAction
    }

    internal enum RecommendationErrorStatus
    {
        /// <summary>
        /// NoError is 0, so a default-initialized status reads as no error.
        /// </summary>
        NoError,
        NoValidInput,
        ExternalData,
        CubeData,
        BinaryData
    }
}
