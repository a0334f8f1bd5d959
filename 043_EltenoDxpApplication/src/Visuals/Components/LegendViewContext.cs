/*
 * Holds the legend's view options (whether titles show, and the marker size state) and maps a
 * point to a hit item. The generic subclass keeps the Details list that rendering fills in. Its
 * Pick returns the first detail whose bounds contain the point, and otherwise the base result,
 * which is null.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal class LegendViewContext
	{
		private readonly MarkerSizeState markerSizeState;

		[DoNotUseOutsideAssembly]
		internal LegendViewContext(MarkerSizeState markerSizeState)
		{
			this.markerSizeState = markerSizeState;
			// Titles are shown by default.
			ShowTitles = true;
		}

		public bool ShowTitles { get; set; }

		public MarkerSizeState MarkerSizeState => markerSizeState;

		internal virtual object Pick(Point point)
		{
			return null;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class LegendViewContext<T> : LegendViewContext where T : IPlotDetails
	{
		private readonly List<T> details;

		internal LegendViewContext(MarkerSizeState markerSizeState) : base(markerSizeState)
		{
			details = new List<T>();
		}

		[DoNotUseOutsideAssembly]
		internal List<T> Details => details;

		internal override object Pick(Point point)
		{
			// Items are checked in list order, so where bounds overlap the earliest added item
			// wins.
			foreach (var item in details)
			{
				if (item.Bounds.Contains(point))
				{
					return item;
				}
			}
			return base.Pick(point);
		}
	}
}
