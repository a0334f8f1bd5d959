/*
 * Holds a visible-column generation number, a column list state, and a hierarchy state for each
 * table Guid. Every change returns a new instance that shares the unchanged parts with this one,
 * so existing instances are never altered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.WebView
{
    [Immutable]
    internal sealed class DataPanelState
    {
        private readonly int visibleColumnGeneration;
        private readonly ColumnListState columnListState;

        private readonly ReadOnlyDictionary<Guid, HierarchyState> hierarchyStates;

        /// <summary>
        /// Starts at generation 0 with an empty column list and no hierarchy states.
        /// </summary>
        public DataPanelState()
            : this(0, new ColumnListState(), new ReadOnlyDictionary<Guid, HierarchyState>(new Dictionary<Guid, HierarchyState>()))
        {
        }

        /// <summary>
        /// Keeps the given state's column list and hierarchy map and replaces only the generation.
        /// </summary>
        public DataPanelState(DataPanelState state, int visibleColumnGeneration)
            : this(visibleColumnGeneration, state.ColumnListState, state.HierarchyStates)
        {
        }

        private DataPanelState(
            int generation,
            ColumnListState columnListState,
            ReadOnlyDictionary<Guid, HierarchyState> hierarchyStates)
        {
            this.visibleColumnGeneration = generation;
            this.columnListState = columnListState;
            this.hierarchyStates = hierarchyStates;
        }

        public int VisibleColumnGeneration => this.visibleColumnGeneration;

        public ColumnListState ColumnListState => this.columnListState;

        public ReadOnlyDictionary<Guid, HierarchyState> HierarchyStates => this.hierarchyStates;

        /// <summary>
        /// Copies the map and sets the entry for tableId, replacing any existing one. The
        /// generation and column list carry over unchanged.
        /// </summary>
        public DataPanelState CreateState(Guid tableId, HierarchyState hierarchyState)
        {
            var newHierarchyStates = new Dictionary<Guid, HierarchyState>(this.hierarchyStates)
            {
                [tableId] = hierarchyState
            };
            return new DataPanelState(this.visibleColumnGeneration, this.columnListState, new ReadOnlyDictionary<Guid, HierarchyState>(newHierarchyStates));
        }

        /// <summary>
        /// Replaces only the column list state; the new instance shares this instance's hierarchy
        /// map object.
        /// </summary>
        public DataPanelState CreateState(ColumnListState newColumnListState)
        {
            return new DataPanelState(this.visibleColumnGeneration, newColumnListState, this.hierarchyStates);
        }
    }
}
