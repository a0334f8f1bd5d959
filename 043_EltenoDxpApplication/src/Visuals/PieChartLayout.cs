using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Class to hold PieChart layout information.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PieChartLayout : IEnumerable<PieChartSectorInformation>
	{
		private readonly int firstInnerRowIndex;
		private PieChartSectorInformation[] sectorInfo;
		private RectangleF bounds;
		private RectangleF labelBounds;
		private float radius;

		/// <summary>
		/// Initializes a new instance of the <see cref="PieChartLayout"/> class.
		/// </summary>
		public PieChartLayout(int firstInnerRowIndex)
		{
			this.firstInnerRowIndex = firstInnerRowIndex;
			// Start with an empty array so Sectors, enumeration and PieConsistsOfJustASingleSector
			// work before Sectors is set.
			this.sectorInfo = new PieChartSectorInformation[0];
		}

		/// <summary>
		/// The index of the first visible inner row on the Pie. Or the first visible label if this is label layout information.
		/// </summary>
		public int FirstInnerRowIndex
		{
			get { return this.firstInnerRowIndex; }
		}

		/// <summary>
		/// The number of sectors in the pie chart.
		/// </summary>
		/// <remarks>If the number of rows is modified, the index information is lost.</remarks>
		public int Sectors
		{
			get
			{
				return this.sectorInfo.Length;
			}
			set
			{
				if (value == this.sectorInfo.Length) return;
				// A different length replaces the array and drops every existing entry. Setting
				// the same length keeps them. A negative value throws.
				this.sectorInfo = new PieChartSectorInformation[value];
			}
		}

		/// <summary>
		/// Returns true if the charts would contain only one visible sector (even if there are many rows with that one value)
		/// </summary>
		public bool PieConsistsOfJustASingleSector
		{
			get
			{
				int numberOfVisibleValues = 0;
				foreach (var item in this.sectorInfo)
				{
					// NaN marks a sector that is not visible. Counting stops as soon as a second
					// visible value is found.
					if(!double.IsNaN(item.Value))
					{
						if(++numberOfVisibleValues>1)
						{
							return false;
						}
					}
				}
				// Also true when there are no sectors or none are visible.
				return true;
			}
		}

		/// <summary>
		/// Pie chart bounds
		/// </summary>
		public RectangleF PieBounds
		{
			get { return this.bounds; }
			set { this.bounds = value; }
		}

		/// <summary>
		/// Label bounds
		/// </summary>
		public RectangleF LabelBounds
		{
			get { return this.labelBounds; }
			set { this.labelBounds = value; }
		}

		/// <summary>
		/// Radius of the pie chart.
		/// </summary>
		public float Radius
		{
			get { return this.radius; }
			set { this.radius = value; }
		}

		/// <summary>
		/// Sort so that small values are last (the larger values are primarily used for the PieSize function)
		/// </summary>
		public void Sort()
		{
			Array.Sort<PieChartSectorInformation>(
				this.sectorInfo,
				(a, b) =>
					{
						// Arguments are swapped (b before a) so the order is descending by
						// magnitude. NaN compares lowest, so NaN sectors end up last.
						return Comparer<double>.Default.Compare(Math.Abs(b.Value), Math.Abs(a.Value));
					});
		}

		/// <summary>
		/// Gets or sets the sector information at the given index.
		/// </summary>
		public PieChartSectorInformation this[int index]
		{
			get { return this.sectorInfo[index]; }
			set
			{
				this.sectorInfo[index] = value;
				// Index records the slot at assignment time; Sort does not renumber it, so after
				// sorting Index still holds the pre-sort position.
				this.sectorInfo[index].Index = index;
			}
		}

		IEnumerator<PieChartSectorInformation> IEnumerable<PieChartSectorInformation>.GetEnumerator()
		{
			// Yields the current array, so it reflects any Sort done before enumerating.
			foreach (PieChartSectorInformation info in this.sectorInfo)
			{
				yield return info;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<PieChartSectorInformation>)this).GetEnumerator();
		}
	}
}
