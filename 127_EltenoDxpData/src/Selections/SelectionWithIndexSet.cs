/*
 * Wraps a highlight selection together with an index set already computed for one specific view,
 * so that index-set requests for that view can return the stored set instead of evaluating the
 * selection again. The stored set is returned only when the requested view's low-level id equals
 * the stored view identifier. Every other request, and every query, hash, column and table
 * question, is answered by the intersection of the base selection with its filtering. Instances
 * are built once and never changed; RemoveSubSelectionCore produces a new instance instead of
 * editing this one. Writing to XML is not supported and always throws.
 */
namespace Elteno.Dxp.Data.Selections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Visuals;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;

    /// <summary>
    /// This selection will be used as an optimized highlight selection when possible.
    /// </summary>
    [PersistenceVersion(11, 0)]
    [DoNotUseOutsideAssembly]
    [Immutable]
    [Serializable]
    internal class SelectionWithIndexSet : Selection
    {
        /// <summary>
        /// Identifies the view whose rows the stored index set numbers; CanUseIndexSet compares it
        /// against the view's low-level id.
        /// </summary>
        private readonly CxxTableId viewIdentifier;
        /// <summary>
        /// Held in the form returned by AsReadOnly and handed out directly by both GetIndexSet
        /// overloads on the fast path.
        /// </summary>
        private readonly IndexSet indexSet;
        private readonly Selection baseSelection;
        /// <summary>
        /// Never null after the public constructor, because a null filtering argument is replaced
        /// by CreateFull().
        /// </summary>
        private readonly Selection filteringOnBaseSelection;

        /// <summary>
        /// Constructs a new <see cref="SelectionWithIndexSet"/>
        /// </summary>
        /// <param name="baseSelection">The selection representing the tabular form of <paramref name="indexSet"/>.</param>
        /// <param name="filtering">The selection to be used when filtering <paramref name="baseSelection"/>. Can be null.</param>
        /// <param name="indexSet">The index set.</param>
        /// <param name="viewIdentifier">Identifies which base table <paramref name="indexSet"/> is indexes from.</param>
        public SelectionWithIndexSet(Selection baseSelection, Selection filtering, IndexSet indexSet, CxxTableId viewIdentifier)
        {
            // The base selection, the index set and the view identifier are required; only the
            // filtering argument may be null.
            if (baseSelection == null)
            {
                throw new ArgumentNullException("baseSelection");
            }

            if (indexSet == null)
            {
                throw new ArgumentNullException("indexSet");
            }

            if (viewIdentifier == null)
            {
                throw new ArgumentNullException("viewIdentifier");
            }

            this.baseSelection = baseSelection;
            // Substituting CreateFull() lets every member combine the two selections without a
            // null check.
            this.filteringOnBaseSelection = filtering ?? CreateFull();
            this.indexSet = indexSet.AsReadOnly();
            this.viewIdentifier = viewIdentifier;
        }

        /// <summary>
        /// Constructs a new <see cref="SelectionWithIndexSet"/> from deserialization
        /// </summary>
        /// <param name="info">The SerializationInfo instance.</param>
        /// <param name="context">The StreamingContext instance.</param>
        public SelectionWithIndexSet(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <inheritdoc />
        public override int SelectionComplexity
        {
            // Complexity is the sum of both selections, and the index set adds nothing; for
            // example, 3 and 1 give 4.
            get { return this.baseSelection.SelectionComplexity + this.filteringOnBaseSelection.SelectionComplexity; }
        }

        /// <summary>
        /// Gets a selection equal to intersecting the filtering with the baseSelection.
        /// </summary>
        public Selection IntersectedSelection
        {
            // Builds a new And selection on every access instead of caching one; most delegating
            // members below go through it, so each of their calls constructs it again.
            get { return this.baseSelection.And(this.filteringOnBaseSelection); }
        }

        /// <inheritdoc />
        public bool Equals(SelectionWithIndexSet other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality needs all four fields to match, including viewIdentifier, which GetHashCode
            // leaves out. Equal instances still get equal hashes, because the hash uses only
            // fields that Equals also compares.
            return Equals(other.viewIdentifier, this.viewIdentifier)
                && Equals(other.baseSelection, this.baseSelection)
                && Equals(other.filteringOnBaseSelection, this.filteringOnBaseSelection)
                && Equals(other.indexSet, this.indexSet);
        }

        /// <inheritdoc />
        public override bool ReferringToNonExistingTable(DataTableCollection dataTableCollection)
        {
            return this.baseSelection.ReferringToNonExistingTable(dataTableCollection) ||
                   this.filteringOnBaseSelection.ReferringToNonExistingTable(dataTableCollection);
        }

        /// <inheritdoc />
        public override bool CanEvaluateUsingOnlyColumnsFrom(List<ColumnExpressionTypeChecked> sourceColumnExpressions)
        {
            return IntersectedSelection.CanEvaluateUsingOnlyColumnsFrom(sourceColumnExpressions);
        }

        /// <inheritdoc />
        public override IEnumerable<QualifiedName> GetReferredColumns()
        {
            return IntersectedSelection.GetReferredColumns();
        }

        /// <inheritdoc />
        public override void Accept(SelectionVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as SelectionWithIndexSet);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Mixes the three hashes with the multipliers 397 and 37; with hashes 1, 2 and 3 the
            // result is (1*397+2)*37+3 = 14766.
            return ((this.baseSelection.GetHashCode() * 397) + this.filteringOnBaseSelection.GetHashCode()) * 37 + this.indexSet.GetHashCode();
        }

        /// <inheritdoc />
        public override IndexSet GetIndexSet(DataView2WithHierarchies dataView, PlotDataConfiguration plotDataConfiguration)
        {
            // Fast path: the view is the one the set was computed for, so the stored set is
            // returned and plotDataConfiguration is not consulted.
            if (this.CanUseIndexSet(dataView))
            {
                return this.indexSet;
            }

            // Any other view evaluates the intersection as an ordinary selection.
            return this.IntersectedSelection.GetIndexSet(dataView, plotDataConfiguration);
        }

        /// <inheritdoc />
        public override IndexSet GetIndexSet(DataView2WithHierarchies dataView, PlotDataConfiguration plotDataConfiguration, Selection filtering)
        {
            if (this.CanUseIndexSet(dataView))
            {
                return this.indexSet;
            }

            // Both conditions must hold: the caller's filtering must equal the stored one by
            // Equals, and there must be exactly one selection configuration. Otherwise the full
            // intersection is evaluated.
            if (this.filteringOnBaseSelection.Equals(filtering) && plotDataConfiguration.SelectionConfigurations.Count == 1)
            {
                // No need to intersect again, can shortcut to directly get the index set from the base selection.
                return this.baseSelection.GetIndexSet(dataView, plotDataConfiguration);
            }

            return this.IntersectedSelection.GetIndexSet(dataView, plotDataConfiguration);
        }

        /// <inheritdoc />
        public override string GetWhereQuery(
            DataTable dataTable,
            DisposableCollection objectsToDispose,
            Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler)
        {
            return this.IntersectedSelection.GetWhereQuery(dataTable, objectsToDispose, temporaryColumnHandler);
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        /// <inheritdoc />
        public override void WriteToXml(System.Xml.XmlWriter writer, CxxSession session)
        {
            throw new InvalidOperationException("SelectionWithIndexSet is used for highlight, and should never be serialized to xml.");
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override IndexSet GetIndexSetWithoutTranslating(DataTable dataTable)
        {
            return this.IntersectedSelection.GetIndexSetWithoutTranslating(dataTable);
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override string GetWhereQueryWithoutTranslating(DataTable dataTable, DisposableCollection objectsToDispose)
        {
            return this.IntersectedSelection.GetWhereQueryWithoutTranslating(dataTable, objectsToDispose);
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override bool ContainsWhereSelection()
        {
            return this.IntersectedSelection.ContainsWhereSelection();
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override DataTable GetDefinedForTable(DataTableCollection dataTableCollection)
        {
            // Both selections are resolved first; if only one reports a table, that table wins,
            // and if neither does, the result is null.
            DataTable baseTable = this.baseSelection.GetDefinedForTable(dataTableCollection);
            DataTable filterTable = this.filteringOnBaseSelection.GetDefinedForTable(dataTableCollection);
            if (baseTable != null)
            {
                // Two different non-null tables cannot be reconciled, so the tree is rejected:
                // base A with filter null returns A, A with A returns A, and A with B throws.
                if (baseTable != filterTable && filterTable != null)
                {
                    throw ExceptionHelper.InvalidOperation("The entire selection tree should be defined for the same data table");
                }

                return baseTable;
            }

            return filterTable;
        }

        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        [Protected]
        internal override bool TryGetWhereQueryInternal(DataView2 dataView, PlotDataConfiguration plotDataConfiguration, DisposableCollection objectsToDispose, Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> temporaryColumnHandler, out string whereQuery)
        {
            return this.IntersectedSelection.TryGetWhereQueryInternal(dataView, plotDataConfiguration, objectsToDispose, temporaryColumnHandler, out whereQuery);
        }

        /// <inheritdoc />
        protected override void AddToHashValueCore(Collections.HashValueBuilder builder, DataTable dataTable)
        {
            // Hashes only the intersection, so the stored index set and the view identifier do not
            // affect this hash value.
            this.IntersectedSelection.AddToHashValue(builder, dataTable);
        }

        /// <inheritdoc />
        protected override Selection RemoveSubSelectionCore(Selection selection)
        {
            // Sub-selection removal applies to both selections, but the stored index set and view
            // identifier are carried over unchanged, so the new instance still returns that set
            // for the matching view.
            return new SelectionWithIndexSet(
                this.baseSelection.RemoveSubSelection(selection),
                this.filteringOnBaseSelection.RemoveSubSelection(selection),
                this.indexSet,
                this.viewIdentifier);
        }
        
        /// <summary>
        /// Returns a value indicating whether the cached index set could be used for
        /// getting the calculated index set in the view.
        /// </summary>
        /// <param name="dataView">The view to investigate.</param>
        /// <returns>True, if the index set can be used, otherwise false.</returns>
        private bool CanUseIndexSet(DataView2WithHierarchies dataView)
        {
            // The only test for the fast path is equality of the low-level view id; nothing about
            // the selection or the filtering is checked here.
            return dataView.GetLowLevelId() == this.viewIdentifier;
        }
    }
}
