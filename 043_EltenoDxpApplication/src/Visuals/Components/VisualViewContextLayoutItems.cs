using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Application.Visuals.TreemapComponents;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Layout state cached per visualization; owns the heat map and treemap caches and disposes
	/// them.
	/// </summary>
	internal sealed class VisualViewContextLayoutItems : IDisposable
	{
		private DisposeTracker disposeTracker;
	    
	    public VisualViewContextLayoutItems()
		{
			// Tracks disposal; cleared in Dispose before the caches are released.
			this.disposeTracker = DisposeTrackerLog<VisualViewContextLayoutItems>.CreateDisposeTracker();
		}

		public HeatMapPlotLayoutContext HeatMapPlotLayoutContext { get; set; }
		public DataCache<string, HeatMapLayoutData> HeatMapLayoutCache { get; set; }
		public DataCache<string, TreemapLayoutData> TreeMapLayoutCache { get; set; }
		public IndexSet LineLabelIndices { get; set; }
		public Dictionary<int, Range> LineIndividualPercentageScalingRange { get; set; }

		/// <summary>
		/// Capacity 1 because usually only one visualization is stored.
		/// </summary>
		private readonly Dictionary<Guid, IList<int>> scatterLayerInnerRowsFirst = new Dictionary<Guid, IList<int>>(1);
		/// <summary>
		/// Returns the innermost rows in the first scatter coloring layer. 
		/// </summary>
		/// <returns>Returns innermost rows in the first color layer, or null if there are no color layers.</returns>
		public IList<int> GetScatterLayerInnerRowsFirst(Visualization visualization)
		{
			if (scatterLayerInnerRowsFirst.TryGetValue(visualization.DocumentNodeId, out var result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Sets the innermost rows in the first scatter coloring layer
		/// </summary>
		public void SetScatterLayerInnerRowsFirst(IList<int> innerRowsFirst, Visualization visualization)
		{
			Guid id = visualization.DocumentNodeId;
			// Same effect as a plain indexer assignment: adds or replaces the entry for this
			// visualization.
			if (scatterLayerInnerRowsFirst.ContainsKey(id)) { scatterLayerInnerRowsFirst[id] = innerRowsFirst; }
			else { scatterLayerInnerRowsFirst.Add(id, innerRowsFirst); }
		}

		private readonly Dictionary<Guid, IList<int>> scatterLayerInnerRowsLast = new Dictionary<Guid, IList<int>>(1);
		/// <summary>
		/// Returns the innermost rows in the last scatter coloring layer. 
		/// </summary>
		/// <returns>Returns rows innermost rows in the last color layer, or null if there are no color layers.</returns>
		public IList<int> GetScatterLayerInnerRowsLast(Visualization visualization)
		{
			if (scatterLayerInnerRowsLast.TryGetValue(visualization.DocumentNodeId, out var result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Sets the innermost rows in the last scatter coloring layer
		/// </summary>
		public void SetScatterLayerInnerRowsLast(IList<int> innerRowsLast, Visualization visualization)
		{
			Guid id = visualization.DocumentNodeId;
			// Adds or replaces the entry for this visualization.
			if (scatterLayerInnerRowsLast.ContainsKey(id)) { scatterLayerInnerRowsLast[id] = innerRowsLast; }
			else { scatterLayerInnerRowsLast.Add(id, innerRowsLast); }
		}

		/// <summary>
		/// Per visualization, then per panel, then per pie index within the panel.
		/// </summary>
		private readonly Dictionary<Guid, Dictionary<Plot2dPanel, Dictionary<int, PieChartLayout>>> pieLayouts = new Dictionary<Guid, Dictionary<Plot2dPanel, Dictionary<int, PieChartLayout>>>(1);
		/// <summary>
		/// Returns the pie layouts for a pie chart visualization
		/// </summary>
		/// <returns>Returns a dictionary mapping from panel and pie chart layouts within the panel, or null if no pie layouts (with layouts) exist.</returns>
		public Dictionary<Plot2dPanel, Dictionary<int, PieChartLayout>> GetPieChartLayouts(Visualization visualization)
		{
			if (pieLayouts.TryGetValue(visualization.DocumentNodeId, out var result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Sets the pie layouts for a pie visualization
		/// </summary>
		/// <param name="pieChartLayouts">A dictionary mapping from panel and pie chart layouts within the panel.</param>
		public void SetPieChartLayouts(Dictionary<Plot2dPanel, Dictionary<int, PieChartLayout>> pieChartLayouts, Visualization visualization)
		{
			Guid id = visualization.DocumentNodeId;
			// Adds or replaces the layouts for this visualization.
			if (pieLayouts.ContainsKey(id)) { pieLayouts[id] = pieChartLayouts; }
			else { pieLayouts.Add(id, pieChartLayouts); }
		}

		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);
			// Each cache is set to null after disposal so a second Dispose call does not dispose
			// it again.
			if (this.HeatMapLayoutCache != null)
			{
				this.HeatMapLayoutCache.Dispose();
				this.HeatMapLayoutCache = null;
			}

			if (this.TreeMapLayoutCache != null)
			{
				this.TreeMapLayoutCache.Dispose();
				this.TreeMapLayoutCache = null;
			}
		}
	}
}
