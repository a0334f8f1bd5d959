/*
 * Describes the layout of one heat map column: a fixed rectangle, a mutable set of plot view row
 * flags that AddIndex turns on, and a measure index that stays -1 until ColumnMeasureIndex is set.
 * Through IDataCacheValueType it reports itself as mutable and estimates its own memory size.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// Single column of heatmap, the top of the plot.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class HeatMapLayoutColumn : IDataCacheValueType
	{
		private readonly IndexSet plotviewRows;
		private readonly Rectangle bounds;
		private int id;

		public HeatMapLayoutColumn(int plotViewRowCount, Rectangle bounds)
		{
			// One flag per plot view row, created with the initial value false, so AddIndex may
			// only use indexes below plotViewRowCount.
			plotviewRows = new IndexSet(plotViewRowCount, false);
			this.bounds = bounds;
			Interactive = false;
			// -1 means no measure index has been assigned yet.
			id = -1;
		}

		#region IDataCacheValueType Members

		public int ByteSize
		{
			// Only the Rectangle struct is counted here; the IndexSet is added in
			// SizeWithChildren, and the id and Interactive fields are not counted.
			get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(Rectangle)); }
		}

		public bool Immutable
		{
			get { return false; }
		}

		public int SizeWithChildren
		{
			get { return ByteSize + ((IDataCacheValueType) plotviewRows).SizeWithChildren; }
		}

		#endregion

		public int ColumnMeasureIndex
		{
			get { return id; }
			set { id = value; }
		}

		public bool Interactive { get; set; }

		public IndexSet PlotViewRows
		{
			get { return plotviewRows; }
		}

		public void AddIndex(int plotviewRowIndex)
		{
			plotviewRows[plotviewRowIndex] = true;
		}

		public Rectangle GetRectangle()
		{
			return bounds;
		}
	}
}
