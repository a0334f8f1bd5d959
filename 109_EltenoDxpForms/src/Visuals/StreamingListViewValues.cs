/*
 * Abstract row source for StreamingListView: a row count that may be unknown, per-row entries,
 * display objects compared to find changed rows, and cell values for the grid.
 */
using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals
{
	internal abstract class StreamingListViewValues<TEntry> : IDisposable
	{
		public abstract int? Count { get; }

		public abstract TEntry GetEntry(int rowIndex);

		public abstract object GetDisplayEntryObject(int rowIndex);

		public abstract void CellValueNeeded(DataGridView grid, DataGridViewCellValueEventArgs e);

		public virtual void Reset()
		{
		}

		public abstract void Dispose();
	}
}
