/*
 * Passes the panel axis, trellis mode and manual layout of a Trellis through the ITrellisAdapter
 * interface.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class TrellisAdapter : ITrellisAdapter
	{
		private readonly Trellis trellis;

		public TrellisAdapter(Trellis trellis)
		{
			this.trellis = trellis;
		}

		public IAxisAdapter PanelAxis
		{
			get
			{
				// Returns a new AxisAdapter around the current panel axis on every read.
				return new AxisAdapter(this.trellis.PanelAxis);
			}
		}

		public TrellisMode TrellisMode
		{
			get
			{
				return this.trellis.TrellisMode;
			}

			set
			{
				this.trellis.TrellisMode = value;
			}
		}

		public void SetManualLayout(int rowCount, int columnCount)
		{
			this.trellis.SetManualLayout(rowCount, columnCount);
		}
	}
}
