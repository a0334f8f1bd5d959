/*
 * Exposes a cross table plot's three axes, axis selector flag, export axis texts and table layout,
 * on top of the general visualization wrapper. Each axis property and each CreateLayout call
 * returns a new wrapper object.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoCrossTablePlotWrapper : EltenoVisualizationWrapper, IEltenoCrossTablePlot
	{
		private readonly CrossTablePlot crossTablePlot;

		/// <summary>
		/// The same plot is passed to the base visualization wrapper, so both views share one
		/// underlying object.
		/// </summary>
		public EltenoCrossTablePlotWrapper(CrossTablePlot crossTablePlot) : base(crossTablePlot)
		{
			this.crossTablePlot = crossTablePlot;
		}

		public IEltenoAxis MeasureAxis
		{
			get { return new EltenoAxisWrapper(crossTablePlot.MeasureAxis); }
		}

		public IEltenoAxis ColumnAxis
		{
			get { return new EltenoAxisWrapper(crossTablePlot.ColumnAxis); }
		}

		public IEltenoAxis RowAxis
		{
			get { return new EltenoAxisWrapper(crossTablePlot.RowAxis); }
		}

		public bool ShowAxisSelectors
		{
			get { return crossTablePlot.ShowAxisSelectors; }
		}

		public string ColumnAxisTextForExport
		{
			get { return crossTablePlot.ColumnAxisTextForExport; }
		}

		public string MeasureAxisTextForExport
		{
			get { return crossTablePlot.MeasureAxisTextForExport; }
		}

		public string RowAxisTextForExport
		{
			get { return crossTablePlot.RowAxisTextForExport; } 
		}

		/// <summary>
		/// Every call asks the plot for a fresh layout, so callers should keep the result rather
		/// than calling this repeatedly.
		/// </summary>
		public IEltenoTableLayout CreateLayout()
		{
			return new EltenoTableLayoutWrapper(crossTablePlot.CreateLayout());
		}
	}
}
