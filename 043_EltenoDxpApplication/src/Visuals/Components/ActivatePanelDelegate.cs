namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// The activation method should activate the panel at the point.
	/// </summary>
	internal delegate void ActivatePanelCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, System.Drawing.PointF point);

}
