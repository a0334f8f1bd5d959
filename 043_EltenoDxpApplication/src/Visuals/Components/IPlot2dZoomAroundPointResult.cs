/*
 * Receiver handed to ZoomAroundPoint: areas report one zoom per ScaleAxis through Add, each with a
 * point and factor.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal interface IPlot2dZoomAroundPointResult
	{
		void HandleZoomAroundPointResult<TVisualization>(Snapshot<TVisualization> snapshot) where TVisualization:Visualization;
		void Add(ScaleAxis scaleAxis, double p, double zoomFactor);
	}
}
