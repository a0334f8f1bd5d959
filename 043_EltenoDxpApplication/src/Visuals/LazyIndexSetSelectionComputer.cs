/*
 * Computes a selection lazily from a visualization snapshot and a mask of indices. The constructor
 * clones the snapshot, Compute reads it once for the result, and Dispose releases the clone.
 * Graphical tables combine base rows of chosen columns; other visualizations build the selection
 * from their plot view.
 */
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals
{
	internal class LazyIndexSetSelectionComputer<TVisualization> : LazyUndoableComputer<Selection> where TVisualization : Visualization
	{
		private readonly List<int> graphicalTableVisualizations;
		private Snapshot<TVisualization> snapshot;
		private IndexSet mask;

		public LazyIndexSetSelectionComputer(Snapshot<TVisualization> snapshot, IndexSet mask)
			: this(snapshot, mask, null)
		{ }

		public LazyIndexSetSelectionComputer(Snapshot<TVisualization> snapshot, IndexSet mask, List<int> graphicalTableVisualizations)
		{
			// Keeps a private clone so Dispose releases only this copy, not the caller's snapshot.
			this.snapshot = snapshot.Clone();
			this.mask = mask;
			this.graphicalTableVisualizations = graphicalTableVisualizations;
		}

		internal override Selection Compute()
		{
			Selection sel = null;
			snapshot.Read(visualization =>
			{
				if (visualization is GraphicalTable graphicalTable)
				{
					sel = Selection.CreateEmpty();
					foreach (var graphicalTableVisualization in graphicalTableVisualizations)
					{
						var columnSelection = graphicalTable.Columns[graphicalTableVisualization].Visualization.GetBaseRows(mask);
						if (columnSelection == null)
						{
							// One column without base rows makes the whole result null and stops
							// the loop.
							sel = null;
							return;
						}
						// Rows from every listed column are combined by union.
						sel = sel.Or(columnSelection);
					}
				}
				else 
				{ 
					// The inner view is preferred whenever the plot data model has one.
					var view = visualization.PlotDataModel.InnerView ?? visualization.PlotDataModel.View;
					sel = visualization.CreateIndexSetSelection(view, mask, visualization.DataConfiguration);
				}
			});
			return sel;
		}

		/// <summary>
		/// After this, Compute cannot run because the snapshot is gone.
		/// </summary>
		internal override void Dispose()
		{
			snapshot.Dispose();
			snapshot = null;
			mask = null;
		}
	}
}
