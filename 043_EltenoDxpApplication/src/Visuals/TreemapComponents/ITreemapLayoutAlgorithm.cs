/*
 * Strategy that lays out treemap rectangles within bounds, from sizes, a size order, an offset,
 * count, level and total.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.TreemapComponents
{
	[DoNotUseOutsideAssembly]
	internal interface ITreemapLayoutAlgorithm
	{
		void Layout(RectangleF bounds, IList<double> sizes, IList<RectangleF> rectangles, IList<int> sizeOrder, int offset, int count, int level, double total);
	}
}
