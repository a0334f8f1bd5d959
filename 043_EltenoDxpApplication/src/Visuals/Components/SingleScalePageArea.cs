/*
 * Places one scale on a plot page as a single-span area. BeginRender, rendering and picking are
 * forwarded to that scale together with the area's own render settings. Highlight, panel
 * background and full attachment rendering do nothing here.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using System.Collections.Generic;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal class SingleScalePageArea : SingleSpanScaleArea, IPlot2dPageArea
    {
        public SingleScalePageArea(ScaleAxis scaleAxis, bool supportPlotInteraction)
            : this(scaleAxis.Scale, supportPlotInteraction)
        {
        }

        public SingleScalePageArea(Scale scale, bool supportPlotInteraction)
            : base(scale, supportPlotInteraction)
        {
        }

        public void BeginRender(int pageIndex, Plot2dViewContext viewContext)
        {
            Scale.BeginRender(pageIndex, viewContext);
        }

        public void RenderHighlight(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper, Plot2dViewContext viewContext)
        {
            // Not supported
        }

        public void RenderPanelAttachment(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper, DataView2 plotView, Plot2dViewContext viewContext)
        {
            // Callers may pass no mapper. One is then built from the draw area so the scale can
            // still map values to device positions.
            if (deviceMapper == null)
            {
                Alignment alignment = Alignment;
                RangeF scaleBounds;

                // Top or Bottom alignment means a horizontal scale that spans the inner bounds
                // from left to right. Otherwise the range runs from Bottom to Top, so values rise
                // upward while device y grows downward.
                if (alignment == Alignment.Top || alignment == Alignment.Bottom)
                {
                    scaleBounds = new RangeF(drawArea.InnerBounds.Left, drawArea.InnerBounds.Right);
                }
                else
                {
                    scaleBounds = new RangeF(drawArea.InnerBounds.Bottom, drawArea.InnerBounds.Top);
                }

                // The cast requires the scale to implement IPlot2dPanelMapperProvider; if it does
                // not, InvalidCastException is thrown.
                deviceMapper = ((IPlot2dPanelMapperProvider)this.Scale).CreateDeviceMapper(ctx, scaleBounds);
            }

            Scale.Render(ctx, panelList, drawArea, deviceMapper, viewContext, this.ScaleRenderSettings);
        }

        public void RenderPanelBackground(RenderContext ctx, Plot2dPanel panel)
        {
            // Not supported
        }

        public void RenderFullAttachment(RenderContext ctx, DrawArea[] panelDrawAreas, RectangleF firstCorner, RectangleF secondCorner)
        {
            // Not Supported
        }

        public override void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext)
        {
            Scale.Pick(layout, ctx, pickInfo, area, plotView, viewContext, this);
        }
    }
}
