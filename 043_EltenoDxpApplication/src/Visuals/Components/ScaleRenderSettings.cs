/*
 * Holds an immutable snapshot of what is needed to lay out and draw one scale: alignment, font,
 * formatting, label placement, tick settings and the scale model. Every value is set once by the
 * constructor and exposed through get-only properties, so a new instance must be built to change
 * any of them. One instance serves as both the IScale and the IFormattingHost given to scale code.
 */
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = Elteno.Dxp.Internal.JetBrainsAnnotations.NotNullAttribute;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
    [DoNotUseOutsideAssembly]
    internal class ScaleRenderSettings : IScale, IFormattingHost
    {
        /// <summary>
        /// Arguments are stored as given. fontInfo may be null, whereas font is annotated as never
        /// null.
        /// </summary>
        public ScaleRenderSettings(
           Alignment alignment,
           [NotNull] SfFont font,
           FontInfo? fontInfo,
           Formatting formatting,
           Formatting defaultFormatting,
           ScaleModel model,
           bool showLabels,
           LabelOrientation labelOrientation,
           bool ticksOnMidpoint,
           bool parallelLabels,
           bool isHorizontal,
           float tickMarkSize,
           int maximumNumberOfTicks,
           ScaleLabelLayout labelLayoutInternal)
        {
            Alignment = alignment;
            FontInfo = fontInfo;
            Model = model;
            ShowLabels = showLabels;
            LabelOrientation = labelOrientation;
            TicksOnMidpoint = ticksOnMidpoint;
            ParallelLabels = parallelLabels;
            IsHorizontal = isHorizontal;
            TickMarkSize = tickMarkSize;
            Font = font;
            MaximumNumberOfTicks = maximumNumberOfTicks;
            LabelLayoutInternal = labelLayoutInternal;

            Formatting = formatting;
            DefaultFormatting = defaultFormatting;
        }


        public Alignment Alignment { get; }


        public Formatting DefaultFormatting { get; }


        public SfFont Font { get; }


        public FontInfo? FontInfo { get; }


        public Formatting Formatting { get; }


        public bool IsHorizontal { get; }


        public ScaleLabelLayout LabelLayoutInternal { get; }


        public LabelOrientation LabelOrientation { get; }


        public int MaximumNumberOfTicks { get; }


        public ScaleModel Model { get; }


        public bool ParallelLabels { get; }


        public bool ShowLabels { get; }
        public float TickMarkSize { get; }

        public bool TicksOnMidpoint { get; }

        string IFormattingHost.GetName(CategoryKey key)
        {
            throw new System.NotImplementedException("GetName not implemented.");
        }
    }
}
