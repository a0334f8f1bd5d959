/*
 * Supplies the box plot's formatting context: a measures title from resources, an extra trigger
 * taken from the statistics table's formatting, and one formatting measure for each measure in the
 * table.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Properties;

using Elteno.Dxp.Data;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	internal sealed class BoxPlotFormattingContext : AxisFormattingContext<BoxPlot>
	{
		public BoxPlotFormattingContext(BoxPlot visualization, params IFormattingAxis[] configurableAxes)
			: base(visualization, configurableAxes)
		{
		}

		public override string MeausureTitle
		{
			get
			{
				return Resources.FormattingPropertyBoxPlotMeasuresTitle;
			}
		}

		protected override void AddFormattingTriggers(List<Trigger> triggers)
		{
			base.AddFormattingTriggers(triggers);
			triggers.Add(((IFormattingHost)Plot.Table).Formatting.CreateFormattingTrigger());
		}

		protected override void AddMeasures(BoxPlot bp, List<FormattingMeasure> measureList)
		{
			base.AddMeasures(bp, measureList);
			BoxPlotStatisticsTable table = bp.Table;
			IFormattingHost host = table;
			// The data type of each measure is read from the column of the same name in additional
			// view 0 of the plot data model.
			DataView2 view = bp.PlotDataModel.GetAdditionalView(0);
			foreach (string measure in table.Measures)
			{
				DataType measureDataType = view.GetColumn(measure).RowValues.DataType;
				CategoryKey key = new CategoryKey(measure);
				string name = host.GetName(key);
				// Each measure is keyed by a CategoryKey built from its name, and its display name
				// comes from the table.
				FormattingMeasure measureInfo = FormattingMeasure.Create(table, key, measureDataType, name, false);
				measureList.Add(measureInfo);
			}
		}
	}
}
