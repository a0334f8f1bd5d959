/*
 * Exposes the details on demand panel's active table plot as a general visualization wrapper,
 * creating a new wrapper on each access.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoDetailsOnDemandPanelWrapper : IEltenoDetailsOnDemandPanel
	{
		private readonly DetailsOnDemandPanel detailsOnDemandPanel;

		public EltenoDetailsOnDemandPanelWrapper(DetailsOnDemandPanel detailsOnDemandPanel)
		{
			this.detailsOnDemandPanel = detailsOnDemandPanel;
		}

		public IEltenoVisualization ActiveTablePlot
		{
			get { return new EltenoVisualizationWrapper(detailsOnDemandPanel.ActiveTablePlot); }
		}
	}
}
