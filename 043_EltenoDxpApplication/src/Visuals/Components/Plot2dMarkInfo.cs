using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal.Utilities;
using HitTestUtilities = Elteno.Dxp.Internal.Utilities.HitTestUtilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Provides information about a mark in a 2D plot.
    /// </summary>
    internal sealed class Plot2dMarkInfo : IVisualizationTableSelectionProvider
    {
        private readonly bool alongAxisMarking;
        private readonly bool alternativeMarking;
        private List<PointF> bounds;
        private RectangleF boundingBox;
        private IMarkableTable dataTable;
        private IndexSet markedRows;
        private Selection baseTableSelection;
        private bool allItemsInSelectionAreSelected;

        internal Plot2dMarkInfo(DataView2 dataTable, IList<PointF> bounds, bool alternativeMarking, bool alongAxisMarking)
        {
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);
            this.dataTable = dataTable;
            // Starts with nothing marked, sized to the table's row count, and with all items
            // treated as selected until a source says otherwise.
            this.markedRows = new IndexSet(this.dataTable.GetRowCount(), false);
            this.baseTableSelection = null;
            this.allItemsInSelectionAreSelected = true;
            this.boundingBox = GetRectangle(bounds);

            // A four-point axis-aligned rectangle is kept only as the box with an empty point
            // list, which IsRectangleMarking reads as rectangular; any other shape keeps its
            // points for polygon tests.
            if (boundingBox != RectangleF.Empty)
            {
                this.bounds = new List<PointF>();
            }
            else
            {
                this.bounds = new List<PointF>(bounds);
                boundingBox = HitTestUtilities.GetBoundingBox(bounds);
            }

            // Expand empty bounding boxes (probably due to vertical or horizontal selections)
            // to make sure hit testing works.
            if (FloatingPoint.AlmostEqual(boundingBox.Width, 0) && !FloatingPoint.AlmostEqual((double)boundingBox.Height, 0d))
                boundingBox.Width += 1;

            // Only a degenerate side is widened by one; a fully zero-size box stays as is. A 0 by
            // 15 box becomes 1 by 15 so Contains and IntersectsWith can still match.
            if (FloatingPoint.AlmostEqual(boundingBox.Height, 0) && !FloatingPoint.AlmostEqual((double)boundingBox.Width, 0d))
                boundingBox.Height += 1;

            this.alternativeMarking = alternativeMarking;
            this.alongAxisMarking = alongAxisMarking;
        }

        internal void Update(Plot2dMarkInfo newMarkInfo)
        {
            // Table, base selection and the all-selected flag are taken from the new info
            // outright; only the marked rows are merged.
            this.dataTable = newMarkInfo.dataTable;
            this.baseTableSelection = newMarkInfo.baseTableSelection;
            this.allItemsInSelectionAreSelected = newMarkInfo.allItemsInSelectionAreSelected;

            // Rows can only be combined when both sets cover the same row count; otherwise the new
            // set replaces the old one wholesale.
            if (this.markedRows.Capacity == newMarkInfo.markedRows.Capacity)
            {
                // Or's return value is assigned here, while Union and AddToBaseTableSelection
                // discard it and rely on the set being changed in place.
                this.markedRows = this.markedRows.Or(newMarkInfo.markedRows);
            }
            else
            {
                this.markedRows = newMarkInfo.markedRows;
            }
        }

        /// <summary>
        /// Gets if this is the alternative mark info.
        /// </summary>
        public bool AlternativeMarking
        {
            get { return alternativeMarking; }
        }

        /// <summary>
        /// Gets or sets the bounding box in screen coordinates.
        /// </summary>
        public RectangleF BoundingBox
        {
            get { return boundingBox; }
            set { boundingBox = value; }
        }

        /// <summary>
        /// Gets or sets the bounds (of the hit testing path) in screen coordinates.
        /// </summary>
        public IList<PointF> Bounds
        {
            get { return bounds; }
            // Stores a copy, so later changes to the caller's list do not move the hit-test path.
            set { this.bounds = value.ToList(); }
        }

        /// <summary>
        /// Gets if a hit test of the shape was rectangular.
        /// </summary>
        public bool IsRectangleMarking
        {
            // An empty point list is the marker for a rectangular mark, so assigning an empty
            // Bounds turns this into a rectangle mark using BoundingBox alone.
            get { return this.bounds.Count == 0; }
        }

        /// <summary>
        /// Gets if the mark actually marks any items.
        /// </summary>
        public bool IncludesMarkedItems
        {
            // True when either rows are marked or a non-empty base table selection exists.
            get { return this.markedRows.Count > 0 || (this.baseTableSelection != null && !this.baseTableSelection.IsEmpty()); }
        }

        /// <summary>
        /// Gets the selected rows.
        /// </summary>
        public IndexSet ImmutableMarkedRows
        {
            // Returns a read-only view for callers; the mutating methods below change markedRows
            // directly.
            get { return markedRows.AsReadOnly(); }
        }

        /// <summary>
        /// Performs an intersection between the maintained <see cref="IndexSet"/> and the specified index set.
        /// </summary>
        /// <param name="indexSet">The index set to use in the operation.</param>
        public void Intersect(IndexSet indexSet)
        {
            this.markedRows.And(indexSet);
        }

        /// <summary>
        /// Marks a specific index.
        /// </summary>
        /// <param name="rowIndex">The index to mark.</param>
        public void MarkIndex(int rowIndex)
        {
            this.markedRows.AddIndex(rowIndex);
        }

        /// <summary>
        /// Performs a union between the maintained <see cref="IndexSet"/> and the specified index set.
        /// </summary>
        /// <param name="indexSet">The index set to use in the operation.</param>
        public void Union(IndexSet indexSet)
        {
            this.markedRows.Or(indexSet);
        }

        /// <summary>
        /// Performs a XOR between the maintained <see cref="IndexSet"/> and the specified index set.
        /// </summary>
        /// <param name="indexSet">The index set to use in the operation.</param>
        public void Xor(IndexSet indexSet)
        {
            this.markedRows.Xor(indexSet);
        }

        #region IVisualizationTableSelectionProvider Members

        /// <summary>
        /// Gets the data view.
        /// </summary>
        public IMarkableTable View
        {
            get { return dataTable; }
        }

        /// <summary>
        /// Gets if along axis marking is active.
        /// </summary>
        internal bool AlongAxisMarking
        {
            get { return this.alongAxisMarking; }
        }

        IMarkableTable IVisualizationTableSelectionProvider.MarkableTable
        {
            get { return this.dataTable; }
        }

        IndexSet IVisualizationTableSelectionProvider.Rows
        {
            get { return this.markedRows; }
        }

        #endregion //IVisualizationTableSelectionProvider Members

        #region ISelectionDetailProvider Members


        /// <summary>
        /// Gets whether all items in this selection should be marked.
        /// </summary>
        public bool AllItemsInSelectionAreSelected
        {
            get { return this.allItemsInSelectionAreSelected; }
        }

        /// <summary>
        /// Gets the base table selection.
        /// </summary>
        public Selection BaseTableSelection
        {
            get { return this.baseTableSelection; }
        }

        /// <summary>
        /// Gets whether the detail provider has base table selection or not.
        /// </summary>
        public bool HasBaseTableSelection
        {
            get { return this.baseTableSelection != null && this.baseTableSelection.IsValid; }
        }

        #endregion //ISelectionDetailProvider Members

        #region Hit testing functions

        /// <summary>
        /// Returns a boolean value indicating whether the point is within the marking bounds.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <returns>True if the point is inside the marking bounds, otherwise false.</returns>
        public bool HitTestPoint(PointF point)
        {
            // The box test runs first as a cheap rejection before the polygon test.
            if (!boundingBox.Contains(point))
                return false;

            if (IsRectangleMarking)
                return true;

            return PolygonCalculations.Contains(point, bounds);
        }

        /// <summary>
        /// Returns a boolean value indicating whether the rectangle intersects the marking bounds.
        /// </summary>
        /// <param name="rectangle">The rectangle to check.</param>
        /// <returns>True if the rectangle intersects the marking bounds, otherwise false.</returns>
        public bool HitTestRectangle(RectangleF rectangle)
        {
            // Same cheap box rejection before testing against the polygon path.
            if (!rectangle.IntersectsWith(this.boundingBox))
                return false;

            if (IsRectangleMarking)
                return true;

            return PolygonCalculations.Intersects(rectangle, Bounds);
        }

        #endregion //Hit testing functions

        #region IVisualizationTableSelectionProvider Members

        /// <summary>
        /// Marks the specified rows in the specified data view.
        /// </summary>
        /// <param name="dataView">The data view.</param>
        /// <param name="rows">The rows to mark in the specified mark info.</param>
        public void SetSelection(DataView2 dataView, IndexSet rows)
        {
            Robustness.ValidateArgumentNotNull("dataView", dataView);
            Robustness.ValidateArgumentNotNull("rows", rows);
            // Rows must cover exactly the view's row count, the same invariant the constructor
            // sets up.
            Robustness.Validate(dataView.GetRowCount() == rows.Capacity, "Incorrect row count.");

            this.dataTable = dataView;
            this.markedRows = rows;
        }

        #endregion

        #region IVisualizationTableSelectionProvider Members

        /// <summary>
        /// Marks the specified rows in the specified markable table.
        /// </summary>
        /// <param name="markableTable">The data view to mark.</param>
        /// <param name="rows">The rows to mark.</param>
        public void SetSelection(IMarkableTable markableTable, IndexSet rows)
        {
            Robustness.ValidateArgumentNotNull("markableTable", markableTable);
            Robustness.ValidateArgumentNotNull("rows", rows);
            Robustness.Validate(markableTable.GetRowCount() == rows.Capacity, "Incorrect row count.");

            this.dataTable = markableTable;
            this.markedRows = rows;
        }

        #endregion

        #region IVisualizationTableSelectionProvider Members

        /// <summary>
        /// Extracts the bounding box of the given points if there are 4 points which form a rectangle, otherwise an empty rectangle is returned
        /// </summary>
        /// <param name="bounds">The bounds of the mark</param>
        /// <returns>The bounding box, otherwise an empty rectangle</returns>
        private static RectangleF GetRectangle(IList<PointF> bounds)
        {
            // Any count other than four, including zero, yields RectangleF.Empty, so the caller
            // falls back to the point list.
            if (bounds.Count != 4)
                return RectangleF.Empty;

            PointF p0 = bounds[0];
            PointF p1 = bounds[1];
            PointF p2 = bounds[2];
            PointF p3 = bounds[3];
            // Accepts either winding order: first edge vertical then horizontal, or the reverse.
            // Opposite corners p0 and p2 give the box, e.g. (10,5),(10,20),(30,20),(30,5) gives X
            // 10, Y 5, width 20, height 15.
            if ((p0.X == p1.X && p1.Y == p2.Y && p2.X == p3.X && p3.Y == p0.Y) ||
                (p0.Y == p1.Y && p1.X == p2.X && p2.Y == p3.Y && p3.X == p0.X))
                return new RectangleF(Math.Min(p0.X, p2.X), Math.Min(p0.Y, p2.Y), Math.Abs(p0.X - p2.X), Math.Abs(p0.Y - p2.Y));

            return RectangleF.Empty;
        }

        /// <summary>
        /// Appends the specified selection to the markings of the base table.
        /// </summary>
        /// <param name="selection">The selection to add.</param>
        /// <param name="allItemsInSelectionAreMarked">
        /// True if marking from only one source is needed to make all items in the selection to be marked in the visualization, otherwise false.
        /// </param>
        /// <param name="rows">The rows to mark.</param>
        public void AddToBaseTableSelection(Selection selection, bool allItemsInSelectionAreMarked, IndexSet rows)
        {
            // Combining is only done when both selections are valid; otherwise the new selection,
            // which may be null or invalid, replaces the old one.
            if (BaseTableSelection == null || !BaseTableSelection.IsValid || selection == null || !selection.IsValid)
            {
                this.baseTableSelection = selection;
            }
            else
            {
                this.baseTableSelection = BaseTableSelection.Or(selection);
            }

            // A null rows argument leaves the marked rows unchanged.
            if (rows != null)
            {
                this.markedRows.Or(rows);
            }

            // Once any added source needs more than itself to mark everything, the flag stays
            // false for good.
            if (AllItemsInSelectionAreSelected && !allItemsInSelectionAreMarked)
            {
                this.allItemsInSelectionAreSelected = false;
            }
        }

        #endregion //IVisualizationTableSelectionProvider Members

        #region Internal members

        /// <summary>
        /// The offset is subtracted, so a positive offset moves the region toward smaller
        /// coordinates.
        /// </summary>
        internal void ApplyOffset(PointF offset)
        {
            if (bounds.Count > 0)
            {
                // The polygon is shifted and its bounding box recomputed from the new points, so
                // any earlier one-unit widening is not kept.
                var offsetBounds = bounds.Select(point => new PointF(point.X - offset.X, point.Y - offset.Y)).ToList();
                this.bounds = offsetBounds;
                this.boundingBox = HitTestUtilities.GetBoundingBox(bounds);
            }
            else
            {
                // A rectangle mark only moves its box; size is unchanged, so any widening is kept.
                this.boundingBox = new RectangleF(new PointF(boundingBox.X - offset.X, boundingBox.Y - offset.Y), boundingBox.Size);
            }
        }

        #endregion //Internal members
    }
}
