/*
 * Keeps a virtual-mode grid's scroll position steady while its rows are replaced by streamed
 * results. OnScroll records whether the user has scrolled to the bottom. BeginStreamingUpdate uses
 * that record to pick the row to show afterwards: either the row that keeps the bottom in view, or
 * the current first row. Callers must dispose the returned handle after changing the row count,
 * because only RestoreScrollPosition clears the flag that makes OnScroll ignore the scroll events
 * the update raises. Cell values come from Entries, and InvalidateRows repaints only the visible
 * rows whose display object changed.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal class StreamingListView<TEntry, TEntryColl> : SchemeListControl
		where TEntryColl : StreamingListViewValues<TEntry>
	{
		/// <summary>
		/// True once the user scrolls so the last row is fully visible; any later user scroll that
		/// leaves the bottom clears it.
		/// </summary>
		private bool lockScrollAtBottom;
		private bool isUpdatingDueToStreaming;

		internal StreamingListView()
		{
			this.lockScrollAtBottom = false;
			this.grid.Scroll += this.OnScroll;
		}   
		
		protected virtual TEntryColl Entries => default(TEntryColl);

		public virtual void OnEnterProgress()
		{
			DisableInteraction();
		}

		protected override void SchemeCellValueNeeded(DataGridViewCellValueEventArgs e)
		{
			Entries?.CellValueNeeded(grid, e);
		}
		
		protected void InvalidateRows(StreamingListViewValues<TEntry> previousResult, StreamingListViewValues<TEntry> newResult)
		{
			var first = grid.FirstDisplayedScrollingRowIndex;
			var rowCount = grid.DisplayedRowCount(true);  // partially visible last row is included by default.

			var oldCount = previousResult.Count;

			for (int i = first; i < first + rowCount; i++)
			{
				var newItem = newResult.GetDisplayEntryObject(i);
				// A null previous count reads as zero here, so every visible row is invalidated.
				if (i < oldCount.GetValueOrDefault() && oldCount.HasValue)
				{
					var oldItem = previousResult.GetDisplayEntryObject(i);
					if (! object.Equals(newItem, oldItem))	// it's ok that newItem is null, since the Equals method is null-safe.
					{                                        // we invalidate the rows where either oldItem is null and newItem is not
						grid.InvalidateRow(i);               // or where newItem is different from oldItem.
					}
				}
				else                                    // there's no more rows to override
				{										// so we invalidate.
					grid.InvalidateRow(i);
				}
			}
		}

		private void OnScroll(object sender, ScrollEventArgs e)
		{
			if (isUpdatingDueToStreaming)
			{
				return;
			}

			var first = grid.FirstDisplayedScrollingRowIndex;
			var displayedRowCount = grid.DisplayedRowCount(false);  // partially visible last row is not included.
			var count = grid.RowCount;
			// Example: with 100 rows, first row 80 and 20 fully visible rows, 80 + 20 == 100, so
			// the bottom is locked; first row 0 never locks, even when all rows fit.
			lockScrollAtBottom = (first > 0) && (count == first + displayedRowCount);
		}

		protected IDisposable BeginStreamingUpdate(int newRowCount)
		{
			this.isUpdatingDueToStreaming = true;

			if (this.lockScrollAtBottom)
			{
				var displayedRowCount = this.grid.DisplayedRowCount(false);  // partially visible last row is not included.
				// With 120 new rows and 20 fully visible ones, row 100 becomes first, so the last
				// row stays in view.
				return new StreamingUpdateHandle(this, newRowCount - displayedRowCount);
			}

			var first = this.grid.FirstDisplayedScrollingRowIndex;
			return new StreamingUpdateHandle(this, first);
		}

		private void RestoreScrollPosition(int scrollPositionToRestore)
		{
			// An out-of-range target, such as a negative one when the rows fit on screen, leaves
			// the scroll position alone, but the streaming flag is still cleared.
			if ((scrollPositionToRestore >= 0) && (scrollPositionToRestore < this.grid.RowCount))
			{
				this.grid.FirstDisplayedScrollingRowIndex = scrollPositionToRestore;
			}

			this.isUpdatingDueToStreaming = false;
		}

		private class StreamingUpdateHandle : IDisposable
		{
			private readonly StreamingListView<TEntry, TEntryColl> listView;
			private readonly int scrollPositionToRestore;
			private DisposeTracker disposeTracker;

			public StreamingUpdateHandle(StreamingListView<TEntry, TEntryColl> listView, int scrollPositionToRestore)
			{
				this.disposeTracker = DisposeTrackerLog<StreamingListView<TEntry, TEntryColl>.StreamingUpdateHandle>.CreateDisposeTracker();
				this.listView = listView;
				this.scrollPositionToRestore = scrollPositionToRestore;
			}

			public void Dispose()
			{
				DisposeTracker.DisposeAndClear(ref this.disposeTracker);
				this.listView.RestoreScrollPosition(this.scrollPositionToRestore);
			}
		}
	}
}
