/*
 * Input to a recommendation: a list of column handles plus texts for the title, the explanation
 * and log naming.
 */
namespace Elteno.Dxp.Application.PlotHeuristics
{
    using System.Collections.Generic;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Data;

    internal interface IRecommendationInput
    {
        List<DocumentNodeHandle<DataColumn>> GetColumns();

        string GetNameForLogging();

        string GetExplanation();

        string GetTitle();
    }
}
