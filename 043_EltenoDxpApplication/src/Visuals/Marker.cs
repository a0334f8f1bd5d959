using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a marker on the map chart, with a rectangle bounds and a set of <see cref="IPlotDetail"/>s.
	/// </summary>
	internal class Marker : IPlotDetails, IVisualizationTableSelectionProvider
	{
		private readonly RectangleF bounds;
		/// <summary>
		/// Defaults to empty so the obsolete constructor, which takes no id, never leaves Id null.
		/// </summary>
		private readonly string id = string.Empty;
		private readonly IndexSet rows;
		private readonly IMarkableTable table;
		private List<IPlotDetail> details;

		/// <summary>
		/// Creates an immutable <see cref="IVisualizationTableSelectionProvider"/>, with a vector and <see cref="IPlotDetail"/>s.
		/// </summary>
		/// <param name="table">The <see cref="Elteno.Dxp.Data.IMarkableTable"/> of the selection provider.</param>
		/// <param name="rows">The <see cref="Elteno.Dxp.Data.IndexSet"/> of the selection provider.</param>
		/// <param name="bounds">The bounds of the marker.</param>
		[System.Obsolete("Use a constructor that supplies an id to support streaming updates")]
		public Marker(DataTable table, IndexSet rows, RectangleF bounds)
		{
			// A DataTable is stored here as the IMarkableTable, while the other constructors take
			// a DataView2. Callers reading DataTable should not assume either concrete type.
			this.table = table;
			this.rows = rows;
			this.bounds = bounds;
		}

		/// <summary>
		/// Constructs a new instance of the <see cref="Marker"/> class.
		/// </summary>
		/// <param name="table">The <see cref="Elteno.Dxp.Data.IMarkableTable"/> of the selection provider.</param>
		/// <param name="rows">The <see cref="Elteno.Dxp.Data.IndexSet"/> of the selection provider.</param>
		/// <param name="bounds">The bounds of the marker.</param>
		/// <param name="id">The id of the marker.</param>
		public Marker(DataView2 table, IndexSet rows, RectangleF bounds, string id)
		{
			this.table = table;
			this.rows = rows;
			this.bounds = bounds;
			this.id = id;
		}

		/// <summary>
		/// Constructs a new instance of the <see cref="Marker"/> class.
		/// </summary>
		/// <param name="table">The <see cref="Elteno.Dxp.Data.IMarkableTable"/> of the selection provider.</param>
		/// <param name="rowIndex">The row index of the row in the marker.</param>
		/// <param name="bounds">The bounds of the marker.</param>
		/// <param name="id">The id of the marker.</param>
		public Marker(DataView2 table, int rowIndex, RectangleF bounds, string id)
		{
			// The set is sized to the full row count of the view so the row index can be added at
			// its own position. The same row index means the same row when this set is combined
			// with other selections on this table.
			var indexSet = new IndexSet(table.GetRowCount(), false);
			indexSet.AddIndex(rowIndex);
			this.table = table;
			rows = indexSet;
			this.bounds = bounds;
			this.id = id;
		}

		/// <summary>
		/// Creates an empty marker from a view.
		/// </summary>
		/// <param name="view">The view to be used.</param>
		/// <param name="bounds">The bounds of the marker.</param>
		/// <param name="id">The id of the marker.</param>
		/// <returns>A marker without any rows.</returns>
		public static Marker CreateEmpty(DataView2 view, RectangleF bounds, string id)
		{
			// An empty set sized to the view's row count still acts as a valid selection over the
			// same table, but it marks no rows.
			return new Marker(view, new IndexSet(view.GetRowCount(), false), bounds, id);
		}

		/// <summary>
		/// Gets the bounds of the Marker.
		/// </summary>
		public RectangleF Bounds
		{
			get { return bounds; }
		}

		/// <summary>
		/// Gets the marker's cache data.
		/// </summary>
		public IMarkableTable DataTable
		{
			get { return table; }
		}

		/// <summary>
		/// Gets the marker's plot details.
		/// </summary>
		public IList<IPlotDetail> Details
		{
			get
			{
				// Details is created lazily, so markers that never get details do not allocate a
				// list. The returned list is shared and mutable, so callers add to it directly.
				if (details == null)
				{
					details = new List<IPlotDetail>();
				}
				return details;
			}
		}

		/// <summary>
		/// Gets the marker's id.
		/// </summary>
		public string Id
		{
			get { return id; }
		}

		/// <summary>
		/// Gets the row indexes belonging to the marker.
		/// </summary>
		public IndexSet Rows
		{
			get { return rows; }
		}

		/// <summary>
		/// Explicit implementations send selection queries to the same table and rows as the public
		/// properties, so both always agree.
		/// </summary>
		IMarkableTable IVisualizationTableSelectionProvider.MarkableTable
		{
			get { return DataTable; }
		}

		IndexSet IVisualizationTableSelectionProvider.Rows
		{
			get { return Rows; }
		}
	}
}
