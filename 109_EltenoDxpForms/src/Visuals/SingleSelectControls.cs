/*
 * A streaming grid over categorical values that keeps the user's current cell on the same category
 * while new results replace the data. SingeSelectCategoricalValues adds a key-to-row lookup and
 * per-key attribute assignment. Each OnNewResult takes ownership of the new values and disposes
 * the previous ones. It restores the current cell from the remembered CategoryKey and column index
 * rather than from a row index. Picker edits are written through SetAttribute to the key of the
 * row whose picker was opened.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal abstract class SingeSelectCategoricalValues<T> 
		: CategoricalValues<CategoryKey, T>
	{
		/// <summary>
		/// Returns -1 if the caategory key could not be found in the set of entries
		/// </summary>
		public abstract int GetIndexOfCategoryKey(CategoryKey categoryKey);

		public abstract void SetAttribute(CategoryKey categoryKey, T attribute);   
    }

    [DoNotUseOutsideAssembly]
    internal class SingleSelectStreamingListView<T> : StreamingListView<CategoryKey, SingeSelectCategoricalValues<T>>
    {
        private SingeSelectCategoricalValues<T> categoricalValues;
		private CategoryKey currentRowCategoryKey;
		private int currentCellColumnIndex;
        
		private CategoryKey pickedCategoryKey;
        private bool noStreamingDataYet;

		internal SingleSelectStreamingListView()
		{
			grid.CurrentCellChanged += OnCurrentCellChanged;
		}

		public event EventHandler ResultReceived;

		public bool NoStreamingDataYet { get { return noStreamingDataYet; } }

		protected override SingeSelectCategoricalValues<T> Entries
		{
			get { return categoricalValues; }
		}

        public override void OnEnterProgress()
        {
            base.OnEnterProgress();
            if (categoricalValues != null)
            {
                categoricalValues.Dispose();
                categoricalValues = null;
            }
            // These are reset so no key from earlier data is used to restore the selection or to
            // write an attribute.
            pickedCategoryKey = null;
            currentRowCategoryKey = null;
            currentCellColumnIndex = -1;
        }

		public void OnNewResult(SingeSelectCategoricalValues<T> newValues)
		{
			if (ResultReceived != null)
			{
				ResultReceived(this, new EventArgs());
			}
			int? entryCount = newValues.Count;
			// A null Count means no data has arrived yet: the new values are disposed and the
			// previous ones stay displayed.
			noStreamingDataYet = entryCount == null;
			if (noStreamingDataYet)
			{
				newValues.Dispose();
				return;
			}
			// The old values are disposed at the end of this block, after the grid has switched to
			// the new ones.
			using (var ownedOldValues = categoricalValues)
			{
				categoricalValues = newValues;
				try
				{
					// initGrid makes OnCurrentCellChanged ignore the cell changes below, so
					// restoring the current cell does not overwrite the remembered key.
					initGrid = true;
					grid.SuspendLayout();
					int count = entryCount.Value;
					if (ownedOldValues != null)
					{
						using (BeginStreamingUpdate(count))
						{
							// The row is looked up before RowCount changes; a result of -1 clears
							// the current cell when the remembered category is absent from the new
							// result.
							int selectedCategoryKeyRowIndex = newValues.GetIndexOfCategoryKey(currentRowCategoryKey);
							grid.RowCount = count;

							if (selectedCategoryKeyRowIndex != -1)
							{
								grid.CurrentCell = grid.Rows[selectedCategoryKeyRowIndex].Cells[currentCellColumnIndex];
							}
							else
							{
								grid.CurrentCell = null;
							}
						}
						InvalidateRows(ownedOldValues, newValues);
					}
					else
					{
						// Setting the count to zero first makes the first result recreate every
						// row.
						grid.RowCount = 0;
						grid.RowCount = count;
						grid.Invalidate();
						// Records the key of whichever cell is current after the first load.
						UpdateCurrentCellCategoryKey();
					}
				}
				finally
				{
					initGrid = false;
					grid.ResumeLayout();
				}
			}
			EnableInteraction();
		}

		protected override void Dispose
			(bool disposing)
		{
			if (disposing)
			{
				if (grid != null)
				{
					grid.CurrentCellChanged -= OnCurrentCellChanged;
				}
				if (categoricalValues != null)
				{
					categoricalValues.Dispose();
					categoricalValues = null;
				}
			}
			base.Dispose(disposing);
		}

		protected override void SchemePickerItemSelected
			(object value)
		{
			base.SchemePickerItemSelected(value);
			// Writes to the key captured in ShowPicker, not to the current row, so the value
			// reaches the same category even if a later result moved its row.
			if (categoricalValues != null)
				categoricalValues.SetAttribute(pickedCategoryKey, (T) value);
		}

		protected override void ShowPicker
			(int rowIndex, int colIndex)
		{
			if (categoricalValues != null)
				pickedCategoryKey = categoricalValues.GetEntry(rowIndex);

			base.ShowPicker(rowIndex, colIndex);
		}

		private void OnCurrentCellChanged(object sender, EventArgs e)
		{
			if (initGrid)
				return;
			UpdateCurrentCellCategoryKey();
		}

		private void UpdateCurrentCellCategoryKey()
		{
			var currentCell = grid.CurrentCell;
			// With no current cell, the key is cleared and the column is set to -1.
			if (currentCell == null)
			{
				currentRowCategoryKey = null;
				currentCellColumnIndex = -1;
				return;
			}
			currentCellColumnIndex = currentCell.ColumnIndex;
			int rowIndex = currentCell.RowIndex;
			if (categoricalValues != null)
				currentRowCategoryKey = categoricalValues.GetEntry(rowIndex);
		}
    }
}
