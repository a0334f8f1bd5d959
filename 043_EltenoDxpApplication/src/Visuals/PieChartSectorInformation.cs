using System;
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Class that covers a sector in the pie renderer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PieChartSectorInformation
	{
		// Index in sorted order
		private int index;
		private int rowIndex;
		private bool isMarked;
		private double val;
		private float arcStart;
		private float arc;
		private float arcRaw;
		private string label;
		private const double radsToDegrees = 180.0 / Math.PI;
		private ColorInfo sectorColor;
		private bool interactive;

		/// <summary>
		/// Contructor for PieChartSectorInformation.
		/// </summary>
		/// <param name="rowIndex">The index of the first row in this sector.</param>
		/// <param name="marked">True, if the sector contains any marked rows.</param>
		/// <param name="interactive">True, if the sector is interactive.</param>
		/// <param name="value">The calculated sector size. This value is based on the aggregation method decided in the details and may contain negative values.</param>
		public PieChartSectorInformation(int rowIndex, bool marked, bool interactive, double value)
		{
			this.rowIndex = rowIndex;
			this.isMarked = marked;
			this.interactive = interactive;
			this.val = value;
			// Starts at -1 until the sectors are sorted and an index is assigned; a negative index
			// means the sector has no place in sorted order yet.
			this.index = -1;
			this.label = null;
		}

		/// <summary>
		/// Index in sorted order.
		/// </summary>
		public int Index
		{
			get { return index; }
			set { index = value; }
		}

		/// <summary>
		/// Index of first marked row.
		/// </summary>
		public int RowIndex
		{
			get { return rowIndex; }
		}

		/// <summary>
		/// Is the sector for this row marked?
		/// </summary>
		public bool IsMarked
		{
			get { return isMarked; }
		}


		/// <summary>
		/// Is sector interactive, i.e. the sector is not pointing toward center.
		/// </summary>
		public bool Interactive
		{
			get { return interactive; }
		}

		/// <summary>
		/// Sector size, i.e. the value that presents the are of the pie piece.
		/// </summary>
		public double Value
		{
			get { return val; }
		}

		/// <summary>
		/// Where the sector begins in arc-angles.
		/// </summary>
		public float ArcStart
		{
			get { return arcStart; }
			set { arcStart = value; }
		}

		/// <summary>
		/// Sets the arc size in arc-angles. This value may be positive or negative.
		/// </summary>
		public float Arc
		{
			set { arc = value; }
		}

		/// <summary>
		/// This function returns the size of the arc. Small slices are adjusted to a minimum size.
		/// </summary>
		/// <param name="bounds">The bounds of the pie chart circle.</param>
		/// <returns>The size of the arc in arc-angles. May be positive or negative. Small arcs are 
		/// magnified to be at least the size of one pixel wide.</returns>
		public float GetArc(RectangleF bounds)
		{
			// One pixel of arc length on a circle of radius r spans 1/r radians; for a 100 px high
			// pie, r = 50, so the minimum is 0.02 rad, about 1.15 degrees.
			float minimumArc = (float)(1.0f / (bounds.Height / 2.0f) * radsToDegrees); // One pixel ~ dArcCutoff
			float sectorArc = arc;

			// Sectors narrower than one pixel are widened so they stay visible and can be
			// hit-tested. A zero arc stays zero because Math.Sign(0) is 0.
			if(Math.Abs(sectorArc) < minimumArc)
			{
				// The sign is kept so negative sector values still sweep in their own direction.
				sectorArc = Math.Sign(sectorArc) * minimumArc;
			}
			return sectorArc;
		}

		/// <summary>
		/// This function returns the raw arc size for the sector. Eg the unmagnified arc size.
		/// </summary>
		public float ArcRaw
		{
			get { return arcRaw; }
			set { arcRaw = value; }
		}

		/// <summary>
		/// The label for this sector.
		/// </summary>
		public string Label
		{
			get { return label; }
			set { label = value; }
		}

		/// <summary>
		/// The sector color.
		/// </summary>
		public ColorInfo SectorColor
		{
			get { return sectorColor; }
			set { sectorColor = value; }
		}

		/// <summary>
		/// Creates a region for the pie sector.
		/// </summary>
		/// <param name="dataAttributes">The attributes for the data points.</param>
		/// <param name="visualAttributes">The visual appearance of the pie chart.</param>
		/// <returns>The region.</returns>
		public SfRegion GetPieSector(PieChartDataAttributes dataAttributes, PieChartVisualAttributes visualAttributes)
		{
			RectangleF bounds = PieChartRenderer.GetPieBounds(dataAttributes, visualAttributes);

			using(SfGraphicsPath path = new SfGraphicsPath())
			{
				// AddPie receives the absolute sweep, so the hit region of a negative sector is
				// drawn in the positive direction from ArcStart.
				path.AddPie(bounds.X, bounds.Y, bounds.Width, bounds.Height, ArcStart, Math.Abs(GetArc(bounds)));
				// The region is created from the path before the using block disposes the path.
				return new SfRegion(path);
			}
		}
	}
}
