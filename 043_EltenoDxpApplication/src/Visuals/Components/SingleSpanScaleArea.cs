/*
 * Binds a scale area to exactly one Scale. The render settings come from that scale's
 * CreateSingleScaleRenderSettings under an empty category key, and Span, preferred span and Id are
 * all delegated to the scale.
 */
using Elteno.Dxp.Framework.DocumentModel;
using System;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal abstract class SingleSpanScaleArea : ScaleAreaBase
    {
        public SingleSpanScaleArea(Scale scale, bool supportPlotInteraction)
            : base(scale, scale.CreateSingleScaleRenderSettings(), CategoryKey.Empty, supportPlotInteraction)
        {
        }

        public override float Span
        {
            get
            {
                return Scale.Span;
            }
            set
            {
                Scale.Span = value;
            }
        }

        public override float GetPreferredSpan(RenderContext ctx)
        {
            return Scale.GetPreferredSpan(ctx, ScaleRenderSettings);
        }

        protected override ResizeHandle GetResizeHandle(RangeF range, float currentWidth)
        {
            // The scale is resolved through a DocumentNodeHandle, and the handle calls the
            // OnResize of its LiveNode within the given range and alignment.
            var handle = new DocumentNodeHandle<Scale>(Scale);
            Scale scale = handle.LiveNode;
            return new ResizeHandle(scale, currentWidth, Alignment, scale.OnResize, range);
        }

        public override string Id
        {
            get
            {
                return Scale.Id;
            }
        }
    }
}
