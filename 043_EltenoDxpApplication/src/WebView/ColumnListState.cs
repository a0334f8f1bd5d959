/*
 * Pairs an ordered list of column items with a map of expanded flags keyed by Guid. Changes
 * produce new instances: CloneExpandedState hands out a mutable copy to edit, and the instance
 * CreateState builds a new state from it while keeping the same column list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.WebView
{
    [Immutable]
    internal sealed class ColumnListState
    {
        private readonly ReadOnlyCollection<ColumnListItem> columnList;

        private readonly ReadOnlyDictionary<Guid, bool> expandedState;

        public ColumnListState()
        {
            this.columnList = new List<ColumnListItem>().AsReadOnly();
            this.expandedState = new ReadOnlyDictionary<Guid, bool>(new Dictionary<Guid, bool>());
        }

        private ColumnListState(ReadOnlyCollection<ColumnListItem> columnList, Dictionary<Guid, bool> expandedState)
        {
            this.columnList = columnList;
            this.expandedState = new ReadOnlyDictionary<Guid, bool>(expandedState);
        }

        public int ColumnCount => this.columnList.Count;

        public static ColumnListState CreateState(IList<ColumnListItem> columnList, Dictionary<Guid, bool> expandedState)
        {
            // The dictionary is copied, but ReadOnlyCollection wraps the given list without
            // copying it, so later changes the caller makes to that list show through.
            return new ColumnListState(new ReadOnlyCollection<ColumnListItem>(columnList), new Dictionary<Guid, bool>(expandedState));
        }

        public ColumnListState CreateState(Dictionary<Guid, bool> newExpandedState)
        {
            return new ColumnListState(this.columnList, new Dictionary<Guid, bool>(newExpandedState));
        }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the collection indexer.
        /// </summary>
        public ColumnListItem GetColumn(int index)
        {
            return this.columnList[index];
        }

        /// <summary>
        /// Returns false when the Guid has no entry, leaving the caller to pick a default.
        /// </summary>
        public bool TryGetExpandedState(Guid guid, out bool expanded)
        {
            return this.expandedState.TryGetValue(guid, out expanded);
        }

        public Dictionary<Guid, bool> CloneExpandedState()
        {
            return new Dictionary<Guid, bool>(this.expandedState);
        }
    }
}
