/*
 * Supplies formatting data for a parallel coordinate plot, where each plot column becomes one
 * formatting measure on the plot's right scale, keyed by a category key built from the column's
 * expression. The base class asks this class for the measures, for the triggers that refresh
 * formatting, and for the trigger that rebuilds the measure list. CreateSelection maps category
 * keys back to columns to build entries for a chosen scale.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using SR = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal sealed class ParallelCoordinatePlotFormattingContext : FormattingContext<Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot>
    {
        public ParallelCoordinatePlotFormattingContext(Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot visualization) : base(visualization)
        {
        }

        public override string MeausureTitle
        {
            get { return SR.FormattingPropertyPcpMeasuresTitle; }
        }

        protected override void AddFormattingTriggers(List<Trigger> triggers)
        {
            triggers.Add(Plot.RightScale.Formatting.CreateFormattingTrigger());
        }

        /// <summary>
        /// All columns share the same right scale, and measures are added in the order of
        /// pcp.Columns.
        /// </summary>
        protected override void AddMeasures(ParallelCoordinatePlot pcp, List<FormattingMeasure> measureList)
        {
            // PCP columns
            foreach (ParallelCoordinatePlotColumn column in pcp.Columns)
            {
                // column
                Scale scale = pcp.RightScale;
                CategoryKey categoryKey = new CategoryKey(column.Expression);
                DataType dt = column.Column.Properties.DataType;
                string name = column.Name;
                FormattingMeasure measure = FormattingMeasure.Create(scale, categoryKey, dt, name, false);

                measureList.Add(measure);
            }
        }

        protected override Trigger GetMeasureListTrigger()
        {
            // The measure list is rebuilt only when the plot's data configuration changes;
            // formatting changes come through AddFormattingTriggers instead.
            return Trigger.CreatePropertyTrigger(Plot, Visualization.PropertyNames.DataConfiguration);
        }

        public override List<FormattingMeasureListEntry> CreateSelection(DocumentNode target, List<CategoryKey> categoryKeys)
        {
            List<FormattingMeasureListEntry> selection = new List<FormattingMeasureListEntry>();

            ParallelCoordinatePlot pcp = Plot;

            Scale scale = pcp.RightScale;
            // Only the right scale carries measures, so any other target returns an empty list.
            if (scale == target)
            {
                // build column dictionary
                Dictionary<CategoryKey, ParallelCoordinatePlotColumn> dict = new Dictionary<CategoryKey, ParallelCoordinatePlotColumn>();
                foreach (ParallelCoordinatePlotColumn column in pcp.Columns)
                {
                    CategoryKey categoryKey = new CategoryKey(column.Expression);
                    // Assigning through the indexer means that when two columns give equal keys,
                    // the later column wins and no exception is thrown.
                    dict[categoryKey] = column;
                }

                foreach (CategoryKey categoryKey in categoryKeys)
                {
                    ParallelCoordinatePlotColumn column;
                    // Keys with no matching column are skipped, so the result follows the order of
                    // categoryKeys and may be shorter.
                    if (dict.TryGetValue(categoryKey, out column))
                    {
                        DataType dataType = column.DataType;
                        FormattingMeasureListEntry entry = new FormattingMeasureListEntry(scale, categoryKey, dataType);
                        selection.Add(entry);
                    }
                }
            }

            return selection;
        }
    }
}
