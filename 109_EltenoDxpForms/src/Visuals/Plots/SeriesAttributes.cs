/*
 * Holds a series type and colour; two instances are equal only when both match, and the hash
 * combines both so equal instances hash alike.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Framework.Utilities;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal sealed class SeriesAttributes
	{
		public SeriesAttributes(CombinationChartSeriesType seriesType, Color color)
		{
			this.SeriesType = seriesType;
			this.Color = color;
		}

		public CombinationChartSeriesType SeriesType { get; set; }

		public Color Color { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as SeriesAttributes;
			if (other == null)
			{
				return false;
			}
			return (other.SeriesType == this.SeriesType && Equals(this.Color, other.Color));
		}

		public override int GetHashCode()
		{
			// For example type 2 with colour hash 10 gives 2*397 + 113*10 = 1924.
			return (int) this.SeriesType*397 + 113*this.Color.GetHashCode();
		}
	}
}
