/*
 * Exposes one read-only visualization, called the active table plot, which is typed only as a
 * general visualization.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.DetailsOnDemand.DetailsOnDemandPanel
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoDetailsOnDemandPanel
	{
		IEltenoVisualization ActiveTablePlot
		{
			get;
		}
	}
}
