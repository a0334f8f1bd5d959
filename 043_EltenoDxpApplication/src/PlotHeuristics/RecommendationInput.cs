/*
 * Wraps the data columns of one plot recommendation request as document node handles. It accepts
 * raw columns or existing handles, as a list or an array, and exposes them as one list plus a
 * short log label.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    internal class RecommendationInput : IRecommendationInput
    {
        private readonly List<DocumentNodeHandle<DataColumn>> columns;


        public RecommendationInput(List<DataColumn> columns)
        {
            // Each raw column gets a new handle, so the list and params overloads for raw columns
            // build the same result.
            this.columns = columns.Select(c => new DocumentNodeHandle<DataColumn>(c)).ToList();
        }

        public RecommendationInput(params DataColumn[] columns)
        {
            this.columns = columns.Select(c => new DocumentNodeHandle<DataColumn>(c)).ToList();
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes to that list show through GetColumns.
        /// </summary>
        public RecommendationInput(List<DocumentNodeHandle<DataColumn>> columns)
        {
            this.columns = columns;
        }

        public RecommendationInput(params DocumentNodeHandle<DataColumn>[] columns)
        {
            this.columns = new List<DocumentNodeHandle<DataColumn>>(columns);
        }

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<DocumentNodeHandle<DataColumn>> GetColumns()
        {
            return columns;
        }

        public string GetNameForLogging()
        {
            // Gives one "category(type)" entry per column still in the document, joined by ", ";
            // with no columns the result is an empty string.
            return string.Join(", ", columns.Where(h => h.Node != null).Select(h => string.Format("{0}({1})", ColumnCategories.GetCategory(h.Node),
                h.Node.DataType.Name)));
        }

        /// <summary>
        /// This input gives no explanation text.
        /// </summary>
        public string GetExplanation()
        {
            return null;
        }

        public string GetTitle()
        {
            return null;
        }
    }
}
