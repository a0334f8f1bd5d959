/*
 * Valid when each column handle has a node and an attached live node; an input with no columns is
 * valid.
 */
using System.Linq;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    internal static class RecommendationInputExtension
    {
        internal static bool IsValid(this IRecommendationInput input)
        {
            return
                input.GetColumns()
                    .All(h => h.Node != null && h.LiveNode != null && h.LiveNode.IsAttached);
        }
    }
}
