/*
 * Wraps a data correlation insight as a recommendation input. The title, logging name and column
 * list pass straight through to the wrapped insight. GetExplanation builds a localized sentence
 * only when the insight has exactly one predicting column, choosing a categorical or numeric
 * wording from that column's category and data type. The two local functions capture that column
 * and insert its name into a resource format string.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Insights.DataCorrelation
{
    internal class MarkedDataInsight : IRecommendationInput
    {
        readonly DataCorrelationInsight insight;
        
        public MarkedDataInsight(DataCorrelationInsight insight)
        {
            this.insight = insight;
        }

        public string GetExplanation()
        {
            // Zero or several predicting columns give no explanation. For example, two predictors
            // return null.
            if (insight.PredictingColumns.Count != 1)
                return null;
        
            DataColumn column = insight.PredictingColumns[0].Node;
        
            string CategoryExplanation()
            {
                return Localization.FormatInvariant(Properties.Resources.InsightsFromMarking_ExplanationForCategoricalColumn, column.Name);
            }
        
            string DistributionExplanation()
            {
                return Localization.FormatInvariant(Properties.Resources.InsightsFromMarking_ExplanationForNumericColumn, column.Name);
        
            }
        
            // Identifiers, and string columns in the Categories category, get the categorical
            // wording. Other Categories columns and Numbers or Currency columns get the numeric
            // wording. Every other category returns null.
            ColumnCategory category = ColumnCategories.GetCategory(column);
            if (category == ColumnCategory.Identifiers)
                return CategoryExplanation();
        
            if (category == ColumnCategory.Categories && column.DataType == DataType.String)
                return CategoryExplanation();
        
            if (category == ColumnCategory.Categories ||
                category == ColumnCategory.Numbers ||
                category == ColumnCategory.Categories ||
                category == ColumnCategory.Currency)
            {
                return DistributionExplanation();
            }
        
            return null;
        
        }

        public List<DocumentNodeHandle<DataColumn>> GetColumns()
        {
            return insight.GetColumns();
        }

        public string GetNameForLogging()
        {
            return insight.GetNameForLogging();
        }

        public string GetTitle()
        {
            return insight.GetTitle();
        }
    }
}
