/*
 * Captures the plot details of a picked reference item, together with a tooltip id and the
 * rectangle its tooltip text occupies.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [DoNotUseOutsideAssembly]
    internal class ReferenceItemPickResult : IPlotDetails
    {
        List<IPlotDetail> details;
        RectangleF bounds;
        readonly string tooltipId;

        public ReferenceItemPickResult(List<IPlotDetail> plotDetails, RenderContext ctx, PointF location, string tooltipId)
        {
            this.tooltipId = tooltipId;
            // Copies the caller's list, so later changes to plotDetails do not alter Details.
            details = new List<IPlotDetail>();
            details.AddRange(plotDetails);
            StringBuilder sb = new StringBuilder();
            foreach (IPlotDetail tooltipPart in plotDetails)
            {
                sb.AppendLine(tooltipPart.FormatForDisplay());
            }
            // The size is measured on the formatted text of every detail, one line each, with
            // location as the top-left corner.
            bounds = new RectangleF(location, ctx.MeasureString(sb.ToString(), 0));
        }

        public RectangleF Bounds
        {
            get { return bounds; }
        }

        public IList<IPlotDetail> Details
        {
            get { return details; }
        }

        public string Id
        {
            get { return tooltipId; }
        }
    }

}
