/*
 * Holds one outcome of a data correlation analysis: a target column, its predictor columns, a
 * Cramér's V value and a desirability score, all fixed at construction. The predictor list is
 * stored and returned as the same List instance, so later changes to it show through
 * PredictorColumns.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;

namespace Elteno.Dxp.Application.Insights.DataCorrelation
{
    internal class DataCorrelationInsightResult
    {
        private readonly DataColumn targetColumn;
        private readonly List<DataColumn> predictorColumns;
        private readonly double cramersV;
        private readonly double desirability;

        /// <summary>
        /// Desirability comes before cramersV in the parameter list, the reverse of the field
        /// order. Swapping the two doubles would still compile.
        /// </summary>
        public DataCorrelationInsightResult(DataColumn targetColumn, List<DataColumn> predictorColumns, double desirability, double cramersV)
        {
            this.targetColumn = targetColumn;
            this.predictorColumns = predictorColumns;
            this.desirability = desirability;
            this.cramersV = cramersV;
        }

        public DataColumn TargetColumn
        {
            get { return targetColumn; }
        }

        public List<DataColumn> PredictorColumns
        {
            get { return predictorColumns; }
        }

        public double CramersV
        {
            get { return cramersV; }
        }

        public double Desirability
        {
            get { return desirability; }
        }
    }
}
