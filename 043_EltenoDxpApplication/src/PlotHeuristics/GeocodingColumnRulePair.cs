/*
 * Pairs a geocoding column with its classification rule, both fixed at construction. The rule may
 * be null; FeatureMapChartHeuristics then reads the type from the column's GeocodingType property
 * or rejects the pair.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.MapComponents.ColumnClassification;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class GeocodingColumnRulePair
    {
        private readonly DataColumn column;
        private readonly ColumnClassificationRule rule;

        public GeocodingColumnRulePair(DataColumn column, ColumnClassificationRule rule)
        {
            this.column = column;
            this.rule = rule;
        }

        public DataColumn Column
        {
            get { return column; }
        }
        public ColumnClassificationRule Rule
        {
            get { return rule; }
        }
    }
}
