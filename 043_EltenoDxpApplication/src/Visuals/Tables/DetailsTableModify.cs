/*
 * Turns user actions on the details-on-demand table into changes to the live plot. Each action
 * first reads the snapshot to learn the orientation and layout figures, copies them into locals,
 * and then writes to the live visualization after the read has finished. Clicks and highlighting
 * act only with horizontal headers, column resizing writes to different properties depending on
 * the orientation, and marking has no effect.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using System;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	internal sealed class DetailsTableModify : TablePlotBaseModify<DetailsOnDemandTablePlot>
	{
		public DetailsTableModify(DetailsOnDemandTablePlot liveVisualization, Func<DetailsOnDemandTablePlot, TableLayoutInternalFromVisualization<DetailsOnDemandTablePlot>> createLayout, Snapshot<DetailsOnDemandTablePlot> snapshot)
			: base(liveVisualization, createLayout, snapshot)
		{
		}

		#region Layout related methods

		/// <summary>
		/// Clicks are ignored in vertical mode, where the base click handling never runs.
		/// </summary>
		public override void CellClicked(PixelPoint position, bool shiftKey, bool ctrlKey, bool altKey)
		{
			bool clickAllowed = false;

			this.Snapshot.Read((plot) =>
			{
				clickAllowed = DetailsTableLayoutInternal.HasHorizontalHeaders(plot);
			});

			if(clickAllowed)
			{
				base.CellClicked(position, shiftKey, ctrlKey, altKey);
			}
		}
		/// <summary>
		/// The new width is the current view width plus the delta, passed through EnforceMinMax;
		/// for example, 120 + 30 gives 150 before clamping. Horizontally it is written to that
		/// table column. Vertically, column 0 sets the name width, column 1 sets the value width,
		/// and any other column changes nothing.
		/// </summary>
		internal override void SetColumnWidth(CellPosition cell, int deltaWidth, bool applyToAllColumns)
		{
			int width = 0;
			bool isHorizontalHeaders = true;

			this.Snapshot.Read((tablePlot) =>
			{
				var layout = CreateLayout(tablePlot);
				width = TableLayoutInternal.EnforceMinMax(layout.GetColumnWidth(cell.ColIndex) + deltaWidth);
				isHorizontalHeaders = DetailsTableLayoutInternal.HasHorizontalHeaders(tablePlot);
			});

			if (isHorizontalHeaders)
			{
				this.LiveVisualization.TableColumns[cell.ColIndex].Width = width;
			}
			else
			{
				switch (cell.ColIndex)
				{
					case 0:
						this.LiveVisualization.NameColumnWidth = width;
						break;
					case 1:
						this.LiveVisualization.ValueColumnWidth = width;
						break;
					default:
						// No other values is valid for vertical. 
						break;
				}
			}
		}

		/// <summary>
		/// Works in horizontal mode only. A hit sets the live highlight on the record at the hit
		/// row minus the header rows and returns that cell's id. A miss clears the highlight and
		/// returns false. Vertical mode returns false and leaves the highlight unchanged.
		/// </summary>
		public override bool TrySetHighlight(PixelPoint position, out CellId<DetailsOnDemandTablePlot> cellId)
		{
			var headerRowCount = 0;
			var performHighlight = false;
			var rowIndex = 0;
			var columnIndex = 0;
			var validPosition = false;

			CellId<DetailsOnDemandTablePlot> tmpId = null;

			this.Snapshot.Read((plot) =>
			{
				if (DetailsTableLayoutInternal.HasHorizontalHeaders(plot))
				{
					//Only perform this if we have the correct layout.
					performHighlight = true;
					var layout = CreateLayout(plot);
					headerRowCount = layout.HeaderRowCount;
					validPosition = layout.TryGetCellIndices(position, out rowIndex, out columnIndex);
					if (validPosition)
					{
						tmpId = layout.CreateCellId(new CellPosition(rowIndex, columnIndex));
					}
				}
			});

			if (performHighlight)
			{
				if (!validPosition)
				{
					this.LiveVisualization.ClearHighlight();
					cellId = null;
					return false;
				}

				var rowInModel = rowIndex - headerRowCount;
				this.LiveVisualization.SetHighlight(rowInModel, this.Snapshot);

				cellId = tmpId;
				return true;
			}

			cellId = null;
			return false;
		}
		#endregion

		#region Marking logic
		/// <summary>
		/// Marking by rectangle or by cell range has no effect on this table.
		/// </summary>
		public override void Mark(PixelRectangle rectangle, DataSelectionOperation markMode)
		{

		}

		public override void MarkCellRange(CellRange cellRange, bool toggleSelection)
		{
			// Do nothing
		}

		#endregion
	}
}
