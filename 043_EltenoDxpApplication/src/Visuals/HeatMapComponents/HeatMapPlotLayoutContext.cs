/*
 * Holds working state for laying out a heat map. Three lists, each with one entry per row of the
 * plot data model's view, map each view row to a heat map row index and to the first and last heat
 * map column indexes. Every entry starts at -1, meaning unassigned, and the lists are exposed
 * directly so the layout code can fill them in. It also records tall-skinny mode.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	[DoNotUseOutsideAssembly]
	internal class HeatMapPlotLayoutContext
	{
		private readonly IList<int> plotviewrowToHeatMapRowIndex;
		private readonly IList<int> plotviewrowToHeatMapColumnIndexFirst;
		private readonly IList<int> plotviewrowToHeatMapColumnIndexLast;
		private readonly bool tallSkinny;

		public HeatMapPlotLayoutContext(HeatMap heatmap)
		{
			int rowCount = heatmap.PlotDataModel.View.GetRowCount();

			plotviewrowToHeatMapRowIndex = new ChunkedList<int>(rowCount);
			plotviewrowToHeatMapColumnIndexFirst = new ChunkedList<int>(rowCount);
			plotviewrowToHeatMapColumnIndexLast = new ChunkedList<int>(rowCount);

			// The lists are pre-filled so every view row index is directly addressable; a view
			// with zero rows gives empty lists.
			for (int i = 0; i < rowCount; i++)
			{
				plotviewrowToHeatMapRowIndex.Add(-1);
				plotviewrowToHeatMapColumnIndexFirst.Add(-1);
				plotviewrowToHeatMapColumnIndexLast.Add(-1);
			}
			// For example, an X axis with one expression gives true, and an empty X axis gives
			// false.
			tallSkinny = heatmap.XAxis.PlotExpression.AxisExpressions.Count > 0;
		}

		public IList<int> PlotviewrowToHeatMapRowIndex
		{
			get { return plotviewrowToHeatMapRowIndex; }
		}

		public IList<int> PlotviewrowToHeatMapColumnIndexFirst
		{
			get { return plotviewrowToHeatMapColumnIndexFirst; }
		}

		public IList<int> PlotviewrowToHeatMapColumnIndexLast
		{
			get { return plotviewrowToHeatMapColumnIndexLast; }
		}

		public bool TallSkinny
		{
			get { return tallSkinny; }
		}
	}
}
