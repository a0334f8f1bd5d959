/*
 * Combines X and Y scale axes and a color axis with a trellis.
 */
namespace Elteno.Dxp.Application.Visuals
{
	internal interface IXyPlot : IXyAxes, IColorAxis
	{
		Trellis Trellis { get; }
	}
}
