using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class SubsetHeuristics
    {
        #region Methods

        /// <summary>
        /// With drill-down, only the subset at DrillIndex is used, and an external table yields
        /// NoValidInput. Otherwise every non-external subset within range gets recommendations.
        /// Each subset must have at least one column, because its table is taken from the first
        /// column.
        /// </summary>
        internal static RecommendationErrorStatus CreateRecommendationsForSubset(
            List<IRecommendationInput> subSets,
            DrillDown drillDown,
            List<Recommendation> recommendations)
        {
            if (drillDown.IsDrillingFurther)
            {
                DataTable dataTable = subSets[drillDown.DrillIndex].GetColumns()[0].Node.Context.GetAncestor<DataTable>();
                if (dataTable.IsExternal)
                {
                    return RecommendationErrorStatus.NoValidInput;
                }
                bool isOnline = dataTable.Context.GetService<InternalLibraryManager>()?.IsOnline() ?? false;

                PlotHeuristics.CreateRecommendations(dataTable, subSets[drillDown.DrillIndex], drillDown.Shift(),
                                                     recommendations, isOnline);
            }
            else
            {
                int subSetIndex = 0;
                int externalSubSetCount = 0;
                foreach (IRecommendationInput subSet in subSets)
                {
                    DataTable dataTable = subSet.GetColumns()[0].Node.Context.GetAncestor<DataTable>();
                    // A subset also counts as external when any column's label table is external.
                    if (dataTable.IsExternal || subSet.GetColumns().Any(h => h.Node.DisplayValueSettings.LabelTableIsExternal))
                    {
                        externalSubSetCount++;
                    }
                    else
                    {
                        if (drillDown.IsInRange(subSetIndex))
                        {
                            bool isOnline = dataTable.Context.GetService<InternalLibraryManager>()?.IsOnline() ?? false;
                            PlotHeuristics.CreateRecommendations(dataTable, subSet, drillDown.Recommend(subSetIndex),
                                                                 recommendations, isOnline);
                        }
                        // Only non-external subsets advance the index, so drill-down positions
                        // skip over external subsets.
                        subSetIndex++;
                    }
                }

                // ExternalData is returned only when every subset is external. An empty subset
                // list also matches here.
                if (externalSubSetCount == subSets.Count) // all of the input sets rely on external data.
                {
                    return RecommendationErrorStatus.ExternalData;
                }
            }
            return RecommendationErrorStatus.NoError;
        }
        #endregion
    }
}
