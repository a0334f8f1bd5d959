/*
 * Describes the layout of one heat map row: its rectangle, the plot view rows it covers, and
 * per-column running sums of red, green and blue with a count, so each cell's color is the average
 * of every color added to it. Marks are kept for the row as a whole and per column, and nothing
 * here clears them once set. GetColor averages a cell and, in tall-skinny mode, passes the result
 * through the marked or unmarked color effect picked by that column's flag.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// Holds information about a row in a heatmap.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class HeatMapLayoutRow : IDataCacheValueType
	{
		private readonly ColorEffect unmarkedColorEffect;
		private readonly ColorEffect markedColorEffect;
		private readonly bool tallSkinny;
		private readonly Rectangle bounds;
		private readonly IndexSet plotviewRows;
		/// <summary>
		/// The sums are long so that large totals over many added colors still fit.
		/// </summary>
		private readonly long[] colorR;
		private readonly long[] colorG;
		private readonly long[] colorB;
		private readonly int[] colorN;
		private readonly IndexSet isMarkedColumn;

		private bool isMarkedRow;

		public HeatMapLayoutRow(int columnCount, int plotViewRowCount, Rectangle bounds, ColorEffect unmarkedColorEffect, ColorEffect markedColorEffect, bool tallSkinny)
		{
			plotviewRows = new IndexSet(plotViewRowCount, false);
			isMarkedRow = false;
			this.bounds = bounds;
			this.tallSkinny = tallSkinny;
			this.unmarkedColorEffect = unmarkedColorEffect;
			this.markedColorEffect = markedColorEffect;
			colorR = new long[columnCount];
			colorG = new long[columnCount];
			colorB = new long[columnCount];
			colorN = new int[columnCount];
			isMarkedColumn = new IndexSet(columnCount, false);
			Interactive = false;
		}

		#region IDataCacheValueType Members

		public int ByteSize
		{
			// With 10 columns this is 16 for the Rectangle + 3 × 80 + 40 = 296 bytes.
			get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(Rectangle)) + 8 * colorR.Length + 8 * colorG.Length + 8 * colorB.Length + 4 * colorN.Length; }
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

		/// <summary>
		/// Equals the columnCount given to the constructor, since every per-column array has that
		/// length.
		/// </summary>
		public int ColumnCount
		{
			get { return colorN.Length; }
		}

		public bool IsMarked
		{
			get { return isMarkedRow; }
		}

		public bool Interactive { get; set; }

		public IndexSet PlotViewRows
		{
			get { return plotviewRows; }
		}

		public bool IsColumnMarked(int columnIndex)
		{
			return isMarkedColumn[columnIndex];
		}

		public void SetRowMarked()
		{
			isMarkedRow = true;
		}

		public void SetColumnMarked(int column)
		{
			isMarkedColumn[column] = true;
		}

		public void AddIndex(int plotviewRowIndex)
		{
			plotviewRows[plotviewRowIndex] = true;
		}

		/// <summary>
		/// The column must be in 0..ColumnCount-1, otherwise the array access throws.
		/// </summary>
		public void AddColor(int column, ColorInfo color)
		{
			colorN[column]++;
			colorR[column] += color.R;
			colorG[column] += color.G;
			colorB[column] += color.B;
		}

		public bool IsEmptyCell(int column)
		{
			return colorN[column] == 0;
		}

		public ColorInfo GetColor(int column)
		{
			ColorInfo color;
			int n = colorN[column];
			// A cell that never received a color is transparent, which also avoids dividing by
			// zero.
			if (n == 0)
			{
				color = ColorInfo.Transparent;
			}
			else
			{
				// Integer division truncates: red values 100 and 101 sum to 201, and with n = 2
				// the result is 100.
				color = new ColorInfo((int) (colorR[column]/n), (int) (colorG[column]/n), (int) (colorB[column]/n));
			}
			// The effects are applied only in tall-skinny mode, and empty (transparent) cells go
			// through them as well.
			if (tallSkinny)
			{
				if (!isMarkedColumn[column])
				{
					return unmarkedColorEffect.ApplyEffect(color);
				}
				return markedColorEffect.ApplyEffect(color);
			}
			return color;
		}

		public Rectangle GetRectangle()
		{
			return bounds;
		}
	}
}
