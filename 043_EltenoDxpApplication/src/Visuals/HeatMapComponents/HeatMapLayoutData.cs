/*
 * Bundles the full heat map layout: per-row and per-column layout objects plus two lists that map
 * pixel positions to heat map row and column indexes. The constructor passes every list through
 * CheckAndMakeListReadOnly, which freezes any ChunkedList and rejects lists that are not immutable
 * IDataCacheValueType instances. Only then does the object report Immutable as true.
 * SizeWithChildren adds a fixed header estimate, one reference per row and column, each row's and
 * column's own size, and the two pixel lists' sizes.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// Holds information about the visual layout of cells in the heatmap.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class HeatMapLayoutData : IDataCacheValueType
	{
		private readonly IList<int> pixelToHeatMapRowIndex;
		private readonly IList<int> pixelToHeatMapColumnIndex;
		private readonly IList<NonNullWrapper<HeatMapLayoutRow>> rows;
		private readonly IList<NonNullWrapper<HeatMapLayoutColumn>> columns;

		public HeatMapLayoutData(IList<NonNullWrapper<HeatMapLayoutRow>> rows, IList<NonNullWrapper<HeatMapLayoutColumn>> columns, IList<int> pixelToHeatMapRowIndex, IList<int> pixelToHeatMapColumnIndex)
		{
			// The passed in lists should not be changed after this point, so they are made read-only here.
			this.rows = CheckAndMakeListReadOnly(rows);
			this.columns = CheckAndMakeListReadOnly(columns);
			this.pixelToHeatMapRowIndex = CheckAndMakeListReadOnly(pixelToHeatMapRowIndex);
			this.pixelToHeatMapColumnIndex = CheckAndMakeListReadOnly(pixelToHeatMapColumnIndex);
		}

		public IList<NonNullWrapper<HeatMapLayoutRow>> Rows
		{
			get { return rows; }
		}

		public IList<NonNullWrapper<HeatMapLayoutColumn>> Columns
		{
			get { return columns; }
		}

		public IList<int> PixelToHeatMapRowIndex
		{
			get { return pixelToHeatMapRowIndex; }
		}

		public IList<int> PixelToHeatMapColumnIndex
		{
			get { return pixelToHeatMapColumnIndex; }
		}

		#region IDataCacheValueType Members

		/// <summary>
		/// Evaluates to 16 + 16 + 16 + 8 = 56 bytes.
		/// </summary>
		public int ByteSize
		{
			// row references+column references+2 dictionary references +8
			get { return 2 * 8 + 2 * 8 + 2 * 8 + 2 * 4; }
		}

		public bool Immutable
		{
			get { return true; }
		}

		public int SizeWithChildren
		{
			get
			{
				int size = ByteSize;

				// Each row costs an 8-byte reference plus its own SizeWithChildren, so 3 rows of
				// 100 bytes each add 24 + 300 = 324.
				size += rows.Count * 8;
				foreach (NonNullWrapper<HeatMapLayoutRow> row in rows)
				{
					size += row.Value.SizeWithChildren;
				}

				size += columns.Count * 8;
				foreach (NonNullWrapper<HeatMapLayoutColumn> column in columns)
				{
					size += column.Value.SizeWithChildren;
				}

				// The casts succeed because the constructor has already checked that these lists
				// implement IDataCacheValueType.
				size += ((IDataCacheValueType) pixelToHeatMapRowIndex).SizeWithChildren;
				size += ((IDataCacheValueType) pixelToHeatMapColumnIndex).SizeWithChildren;
				return size;
			}
		}

		#endregion

		/// <summary>
		/// The struct constraint is why rows and columns are stored as NonNullWrapper structs
		/// rather than as class references.
		/// </summary>
		private static IList<T> CheckAndMakeListReadOnly<T>(IList<T> list)
			where T : struct
		{
			// A ChunkedList is made read-only before the Immutable check below, so that check can
			// pass for it; any other list type must already be immutable.
			var orientedList = list as ChunkedList<T>;

			if (orientedList != null)
			{
				orientedList.MakeReadOnly();
			}

			var dataValueCache = list as IDataCacheValueType;
			// A null list also fails this test, so null input gets this ArgumentException rather
			// than a NullReferenceException.
			if (list is IDataCacheValueType == false)
			{
				throw new ArgumentException("List must implement IDataValueCache inteface");
			}

			if (dataValueCache.Immutable == false)
			{
				throw new ArgumentException("List must be immutable.");
			}

			return list;
		}

		/// <summary>
		/// Struct holder for a class reference, which lets row and column objects satisfy the
		/// struct constraint of CheckAndMakeListReadOnly; the constructor itself does not test for
		/// null.
		/// </summary>
		internal struct NonNullWrapper<T>
			where T : class
		{
			private readonly T classReference;

			public NonNullWrapper(T classReference)
			{
				this.classReference = classReference;
			}

			internal T Value
			{
				get { return classReference; }
			}
		}
	}
}
