/*
 * Lists the visual types that web player authoring offers, each with the relative path of its icon
 * image.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	internal static class SupportedInWebPlayerAuthoring
	{
		/// <summary>
		/// A new dictionary is built on every call, so callers can change the result without
		/// affecting other callers. The Mod entry has no icon path and maps to null.
		/// </summary>
		public static Dictionary<TypeIdentifier, string> GetSupportedVisuals()
		{
			return new Dictionary<TypeIdentifier, string>()
					{
						{ VisualTypeIdentifiers.Table, "Images/Visualizations/Table.png" },
						{ VisualTypeIdentifiers.CrossTable, "Images/Visualizations/CrossTable.png" },
						{ VisualTypeIdentifiers.BarChart, "Images/Visualizations/BarChart.png" },
						{ VisualTypeIdentifiers.LineChart, "Images/Visualizations/LineChart.png" },
						{ VisualTypeIdentifiers.CombinationChart, "Images/Visualizations/CombinationChart.png" },
						{ VisualTypeIdentifiers.PieChart, "Images/Visualizations/PieChart.png" },
						{ VisualTypeIdentifiers.ScatterPlot, "Images/Visualizations/ScatterPlot.png" },
						{ VisualTypeIdentifiers.Treemap, "Images/Visualizations/Treemap.png" },
						{ VisualTypeIdentifiers.ParallelCoordinatePlot, "Images/Visualizations/ParallelCoordinatePlot.png" },
						{ VisualTypeIdentifiers.MapChart2, "Images/Visualizations/MapChart_BA.png" },
						{ VisualTypeIdentifiers.WaterfallChart, "Images/Visualizations/WaterfallChart.png" },
						{ VisualTypeIdentifiers.KpiChart, "Images/Visualizations/KpiChart.png" },
						{ VisualTypeIdentifiers.Mod, null },
					};

		}
	}
}
