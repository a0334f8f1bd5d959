/*
 * Sparkline cell holding a polyline of points plus formatted start and stop values. Render draws
 * the line onto a cleared background, while GetRenderBundle returns the same colours and points as
 * a JSON bundle instead of drawing, and both derive their colours the same way, so a change to one
 * needs matching in the other. A line colour set on the model overrides the box colours. A marked
 * cell tints the background with the model's marked effect and picks the more readable of the
 * secondary and default colours, whereas an unmarked cell applies the unmarked effect to the
 * default colour.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.Styles;
    using Elteno.Dxp.Drawing;
    using Elteno.Dxp.Drawing.Enums;
    using Elteno.Dxp.Framework.Styles;
    using Elteno.Dxp.Json;

    internal sealed class SparklineCell : MiniatureVisualizationCell<SparklineMiniatureVisualization>
    {
        private readonly string formattedStartValue;
        private readonly string formattedStopValue;
        /// <summary>
        /// Stored and exposed as the same list instance that was passed in.
        /// </summary>
        private readonly List<PointF> pointList;

        public SparklineCell(
            List<PointF> pointList,
            Size size,
            string formattedStartValue,
            string formattedStopValue,
            string toolTipValue,
            bool isMarked)
            : base(toolTipValue, isMarked, size)
        {
            this.formattedStartValue = formattedStartValue;
            this.formattedStopValue = formattedStopValue;
            this.pointList = pointList;
        }

        public string FormattedStartValue
        {
            get { return this.formattedStartValue; }
        }

        public string FormattedStopValue
        {
            get { return this.formattedStopValue; }
        }

        public List<PointF> Points
        {
            get { return this.pointList; }
        }

        public override string GetDetails()
        {
            // For example, start "1" and stop "5" give "1 - 5".
            return this.formattedStartValue + " - " + this.formattedStopValue;
        }

        protected override void Render(SparklineMiniatureVisualization model,
            RenderContext ctx,
            SfMatrix transform,
            Box containerBox)
        {
            // Marking is ignored when the model is in a text area.
            bool hasMarking = (this.IsMarked && !model.IsInTextArea);

            using (ctx.UseAntiAlias(ctx.DefaultAntiAlias))
            {
                var forceLineColour = model.LineColorInfo;
                ColorInfo defaultColor = forceLineColour ?? containerBox.Color;
                ColorInfo secondaryColor = forceLineColour ?? containerBox.SecondaryColor;
                ColorInfo backgroundColor = containerBox.GetBackgroundColorInHierarchy();
                ColorInfo renderedBackgroundColor = (hasMarking ? model.MarkedColorEffect.ApplyEffect(backgroundColor) : backgroundColor);
                ColorInfo realDefaultColor = hasMarking ? ColorInfo.GetBestReadabilityColor(renderedBackgroundColor, secondaryColor, defaultColor) :
                                                          model.GetUnmarkedColorEffect(containerBox).ApplyEffect(defaultColor);

                SfGraphics graphics = ctx.Graphics;

                // The whole target is cleared to the background first, so a cell with fewer than
                // two points shows only background.
                graphics.Clear(renderedBackgroundColor.ToColor());

                // A line needs at least two points; with zero or one, nothing is drawn.
                if (this.pointList.Count > 1)
                {
                    // Copied to an array so that the transform alters only the copy and leaves the
                    // stored list unchanged.
                    PointF[] points = this.pointList.ToArray();
                    if (transform != null)
                    {
                        transform.TransformPoints(points);
                    }

                    using (var pen = new SfPen(realDefaultColor.ToColor(), (float)(model.LineWidth)))
                    {
                        // Bevel joins keep sharp turns from drawing long pointed spikes.
                        pen.LineJoin = SfLineJoin.Bevel;
                        graphics.DrawLines(pen, points);
                    }
                }
            }
        }

        public override JsonBundle GetRenderBundle(MiniatureVisualization renderInfo, Box containerBox)
        {
            // Any other model type, null included, throws before any colour is computed.
            if(!(renderInfo is SparklineMiniatureVisualization model))
            {
                throw new NullReferenceException("Trying to render none existing sparkline. SparklineMiniatureVisualization == null");
            }

            bool hasMarking = (this.IsMarked && !model.IsInTextArea);
            
            var forceLineColour = model.LineColorInfo;
            ColorInfo defaultColor = forceLineColour ?? containerBox.Color;
            ColorInfo secondaryColor = forceLineColour ?? containerBox.SecondaryColor;
            ColorInfo backgroundColor = containerBox.GetBackgroundColorInHierarchy();
            ColorInfo renderedBackgroundColor = (hasMarking ? model.MarkedColorEffect.ApplyEffect(backgroundColor) : backgroundColor);
            ColorInfo realDefaultColor = hasMarking ? ColorInfo.GetBestReadabilityColor(renderedBackgroundColor, secondaryColor, defaultColor) :
                                                      model.GetUnmarkedColorEffect(containerBox).ApplyEffect(defaultColor);

            
            JsonBundle bundle = new JsonBundle()
            {
                ["type"] = "sparkline",
                ["size"] = this.Size.ToBundle(),
                ["lineColor"] = realDefaultColor.ToCssRgba()
            };

            // Flags are written as strings through ToString, such as "True" or "False", while
            // lineWidth is written as a number.
            bundle["showStartValue"] = model.ShowStartValue.ToString();
            bundle["showStopValue"] = model.ShowStopValue.ToString();
            bundle["lineWidth"] = model.LineWidth;
            bundle["backgroundColor"] = renderedBackgroundColor.ToCssRgba();
            // Points go out untransformed here, unlike in Render, which applies a transform when
            // one is given.
            System.Drawing.PointF[] points = this.pointList.ToArray();
            bundle["points"] = points;

            return bundle;
        }
    }
}
