/*
 * Keeps a multi-select grid, one row per entry, in step with a streamed collection of entries and
 * with a stored list of selected entries, where a null list stands for every entry being selected.
 * OnEnterProgress drops the current collection. OnNewResult installs the next collection,
 * reapplies the stored selection to the grid, disposes the replaced collection and re-enables
 * interaction. User selection changes flow back through OnGridViewSelectionChanged into the stored
 * list, and SelectionChanged is raised whenever that list is rebuilt, trimmed or replaced. The
 * initGrid flag is held true while OnNewResult drives the grid, so its own selection changes are
 * not read back as user choices.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Collections;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal class MultiSelectStreamingListView<TEntry, TEntryColl> : StreamingListView<TEntry, TEntryColl>
        where TEntryColl : StreamingListViewValues<TEntry>
    {
        /// <summary>
        /// Raised after the stored selection is rebuilt from the grid, replaced through
        /// SetSelection, or trimmed by OnNewResult; the sender is this view and the arguments are
        /// empty.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Null between OnEnterProgress and the next OnNewResult; while null the grid handler
        /// ignores selection changes, and OnNewResult takes its first-result path.
        /// </summary>
        private TEntryColl entries;
        /// <summary>
        /// First visible row, saved when interaction is disabled and reapplied by OnNewResult only
        /// if it still indexes a row, so -1 or an index past the end is ignored.
        /// </summary>
        private int oldScrollPosition;
        /// <summary>
        /// Null means all entries are selected; starting with an empty list means a new view has
        /// nothing selected rather than everything.
        /// </summary>
        private ChunkedList<TEntry> selectedEntries;

        public MultiSelectStreamingListView()
        {
            selectedEntries = new ChunkedList<TEntry>(0);
            oldScrollPosition = 0;

            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = true;
            grid.SelectionChanged += OnGridViewSelectionChanged;
        }

        public bool HasSelectedEntries
        {
            get
            {
                // True for the symbolic all-selected state (null) as well as for any non-empty
                // list.
                return selectedEntries == null || selectedEntries.Count > 0;
            }
        }

        public ChunkedList<TEntry> SelectedEntries
        {
            get
            {
                return selectedEntries;
            }
        }

        protected override TEntryColl Entries
        {
            get
            {
                return entries;
            }
        }

        // bool value indicating whether to represent all selected in a symbolic way. A symbolic way implies
        // that selected entries is null
        protected virtual bool RepresentAllSelectedSymbolicly
        {
            get { return true; }
        }

        public override void DisableInteractionCore()
        {
            base.DisableInteractionCore();

            // Save the current scroll position
            oldScrollPosition = grid.FirstDisplayedScrollingRowIndex;
        }

        //----- Progress widget callbacks
        public override void OnEnterProgress()
        {
            base.OnEnterProgress();

            // Just delete the current values, and go out of scope (asynchronous query is underway).
            if (entries != null)
            {
                entries.Dispose();
                entries = default(TEntryColl);
            }
        }

        // Analogous to a constructor.
        public void OnNewResult(TEntryColl newValues)
        {
            // A null count means no usable result: the collection is disposed and nothing else
            // changes, so interaction is not re-enabled either.
            int? count = newValues.Count;
            if (!count.HasValue)
            {
                newValues.Dispose();
                return;
            }

            // Parallell callback, used to replace the currentSelection in its entirety.
            bool trimmedSelection = false;

            // The old collection stays alive until the outer finally so the in-place branch can
            // still pass it to InvalidateRows; it is disposed even if the grid update throws.
            TEntryColl oldValues = entries;
            try
            {
                entries = newValues;
                try
                {
                    // Verifying new selection.
                    initGrid = true;
                    grid.SuspendLayout();

                    // Check valid selection
                    int entryCount = count.Value;

                    // A non-null old collection means no OnEnterProgress ran since the last
                    // result, so rows are updated in place and the stored selection is reapplied
                    // without being trimmed.
                    if (oldValues != null)
                    {
                        using (BeginStreamingUpdate(entryCount))
                        {
                            grid.RowCount = entryCount;

                            // Check if no explicit selections were made, then mark all entries as selected.
                            if (selectedEntries == null)
                            {
                                grid.SelectAll();
                            }
                            else
                            {
                                HashSet<TEntry> selected = new HashSet<TEntry>(selectedEntries);

                                // Check each new entry to see if it should be explicitly selected.
                                for (int i = 0; i < entryCount; ++i)
                                {
                                    TEntry entry = newValues.GetEntry(i);
                                    bool isSelected = selected.Contains(entry);
                                    grid.Rows[i].Selected = isSelected;
                                }
                            }
                        }

                        InvalidateRows(oldValues, newValues);
                    }
                    else
                    {
                        grid.RowCount = 0; // Workaround since VirtualMode does not invalidate old viscosity.
                        grid.RowCount = entryCount;
                        if (selectedEntries == null)
                            grid.SelectAll();
                        else
                        {
                            // Entries must be distinct here, because Dictionary.Add throws on a
                            // duplicate entry.
                            var valueToIndex = new Dictionary<TEntry, int>();
                            for (int i = 0; i < entryCount; ++i)
                            {
                                TEntry entry = newValues.GetEntry(i);
                                valueToIndex.Add(entry, i);
                            }

                            // Clearing first ensures that only stored entries still present end up
                            // selected; any entry that vanished sets trimmedSelection.
                            grid.ClearSelection();
                            ChunkedList<TEntry> validSelectedEntries = new ChunkedList<TEntry>();
                            foreach (TEntry oldEntry in selectedEntries)
                            {
                                int index;
                                if (valueToIndex.TryGetValue(oldEntry, out index))
                                {
                                    validSelectedEntries.Add(oldEntry);
                                    grid.Rows[index].Selected = true;
                                }
                                else
                                    trimmedSelection = true;
                            }
                            // When nothing survives, row 0 is the fallback. Example: stored {C}
                            // with new entries [A, B] selects row A and stores {A}; with the
                            // single entry [A] and the symbolic form, the stored selection becomes
                            // null (all selected). An empty result leaves an empty list.
                            if (validSelectedEntries.Count == 0 && entryCount > 0)
                            {
                                grid.Rows[0].Selected = true;
                                if (RepresentAllSelectedSymbolicly && entryCount == 1)
                                    validSelectedEntries = null;
                                else
                                {
                                    TEntry entry = newValues.GetEntry(0);
                                    validSelectedEntries.Add(entry);
                                }

                                trimmedSelection = true;
                            }

                            selectedEntries = validSelectedEntries;
                        }

                        // Scroll is restored only on this first-result path; for example, a saved
                        // index of 40 with 30 new rows is skipped.
                        if (0 <= oldScrollPosition && oldScrollPosition < entryCount)
                            grid.FirstDisplayedScrollingRowIndex = oldScrollPosition;
                    }

                    grid.Invalidate();
                }
                finally
                {
                    // Reset in finally so that a failure cannot leave the grid handler ignoring
                    // user selection.
                    initGrid = false;
                    grid.ResumeLayout();
                }
            }
            finally
            {
                if (oldValues != null)
                    oldValues.Dispose();
            }
            // Raised only after the old collection is disposed and initGrid is cleared, and only
            // when the stored selection was trimmed.
            if (trimmedSelection)
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);

            EnableInteraction();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (entries != null)
                {
                    entries.Dispose();
                    entries = default(TEntryColl);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Update internal selected entries, and then notify listeners of
        /// selection change.
        /// </summary>
        private void OnGridViewSelectionChanged(object sender, System.EventArgs e)
        {
            // Skips selection changes caused by OnNewResult, which sets the stored selection
            // itself.
            if (initGrid) return;

            if (entries == null) return;
            // A fully selected grid is stored as null when the symbolic form is on; otherwise the
            // entry at each selected row index is collected, in the order SelectedRows returns
            // them.
            if (RepresentAllSelectedSymbolicly && grid.AreAllCellsSelected(false))
            {
                selectedEntries = null;
            }
            else
            {
                // Save the result.
                DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
                int selectedRowsCount = selectedRows.Count;

                selectedEntries = new ChunkedList<TEntry>(selectedRowsCount);
                for (int i = 0; i < selectedRowsCount; i++)
                {
                    int rowIndex = selectedRows[i].Index;
                    selectedEntries.Add(entries.GetEntry(rowIndex));
                }
            }

            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        public void SetSelection(List<TEntry> entries)
        {
            // Copies the given entries into a new stored list, which OnNewResult reapplies to
            // later results; here the rows' Selected states are not touched, only repainted.
            selectedEntries = new ChunkedList<TEntry>(entries.Count);
            selectedEntries.AddRange(entries);
            grid.Invalidate();
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }
    }
}
