using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Labels {
    /// <summary>
    /// Represents a reference item label. I.e. a label which is attached at some random location along a curve item.
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
    internal class ReferenceItemLabel : IPlotDetails {
        private readonly IList<string> lines;
        private readonly string text;
        private readonly SizeF size;
        private readonly bool truncated;
        private readonly ColorInfo textColor;
        private readonly ColorInfo glowColor;
        private readonly bool horizontal;

        private PointF location;
        private bool showAnchorLine;
        private PointF anchorPoint;
        private LabelCorner tetherCorner;


        /// <summary>
        /// Initalizes a reference label with the specified <paramref name="lines"/> and also calculate the exact size taken up by the label on-screen.
        /// </summary>
        /// <param name="lines">The lines which represents the label</param>
        /// <param name="ctx">The render context to measure by</param>
        /// <param name="maxWidth">The max width the label is allowed to take up before its clipped.</param>
        /// <param name="maxHeight">The max height the label is allowed to take up before additional lines are clipped.</param>
        /// <param name="textColor">The color of the label</param>
        /// <param name="glowColor">The glow color of the label</param>
        /// <returns></returns>
        public static ReferenceItemLabel Create(IList<string> lines, RenderContext ctx, float maxWidth, float maxHeight, ColorInfo textColor, ColorInfo glowColor) {
            return Create(lines, ctx, maxWidth, maxHeight, textColor, glowColor, true);
        }

        /// <summary>
        /// Initalizes a reference label with the specified <paramref name="lines"/> and also calculate the exact size taken up by the label on-screen.
        /// </summary>
        /// <param name="lines">The lines which represents the label</param>
        /// <param name="ctx">The render context to measure by</param>
        /// <param name="maxWidth">The max width the label is allowed to take up before its clipped.</param>
        /// <param name="maxHeight">The max height the label is allowed to take up before additional lines are clipped.</param>
        /// <param name="textColor">The color of the label</param>
        /// <param name="glowColor">The glow color of the label</param>
        /// <param name="horizontal">A <code>bool</code> value indicating whether the rendering should be horizontal of vertical</param>
        /// <returns></returns>
        public static ReferenceItemLabel Create(IList<string> lines, RenderContext ctx, float maxWidth, float maxHeight, ColorInfo textColor, ColorInfo glowColor, bool horizontal) {
            using (ctx.UseNewStringFormat(true)) {
                bool maxHeightOverflow = false;
                bool maxWidthOverflow = false;
                
                List<string> linesThatFit = new List<string>();
                // The first line is always kept, even if it alone is taller than maxHeight. An
                // empty list throws here.
                linesThatFit.Add(lines[0]);
                for (int i = 1; i < lines.Count; i++) {
                    // Measures lines 0 to i together so that the running total height is checked
                    // against maxHeight.
                    string text = GetTextFromLines(lines, i + 1);
                    SizeF lineSize = ctx.MeasureString(text, 0f);
                    if (!horizontal) {
                        // In vertical mode width and height are swapped, so maxHeight limits the
                        // rotated extent.
                        lineSize = new SizeF(lineSize.Height, lineSize.Width);
                    }
                    if (lineSize.Height < maxHeight) {
                        linesThatFit.Add(lines[i]);
                    }
                    else {
                        maxHeightOverflow = true;

                        // When the first line alone is already too tall, no ellipsis replaces it.
                        if (linesThatFit.Count <= 1) {
                            break;
                        }

                        // The last line that fits is replaced by "...", so the label keeps the
                        // same number of lines.
                        linesThatFit.RemoveAt(linesThatFit.Count - 1);
                        linesThatFit.Add("...");
                        break;
                    }
                }

                string textThatFits = GetTextFromLines(linesThatFit, linesThatFit.Count);
                SizeF size = ctx.MeasureString(textThatFits, 0f);
                if (!horizontal) {
                    size = new SizeF(size.Height, size.Width);
                }
                // The size is clamped to the maximums, and the text drawn inside it is ellipsed at
                // render time. Only a width clamp counts as truncation here, together with the
                // height overflow above.
                if (size.Width > maxWidth){
                    size.Width = maxWidth;
                    maxWidthOverflow = true;
                }
                if (size.Height > maxHeight){
                    size.Height = maxHeight;
                }

                // The original full line list is stored for Details, while the shortened text is
                // what gets rendered.
                return new ReferenceItemLabel(textThatFits, lines, size, maxHeightOverflow || maxWidthOverflow, textColor, glowColor, horizontal);
            }
        }

        private static string GetTextFromLines(IList<string> lines, int numberOfLines) {
            StringBuilder textBuilder = new StringBuilder();
            for (int i = 0; i < numberOfLines; i++) {
                textBuilder.AppendLine(lines[i]);
            }
            return textBuilder.ToString();
        }

        /// <summary>
        /// Initializes a label.
        /// </summary>
        /// <param name="lines">The lines which makes up the label</param>
        /// <param name="text">The text which the label displays</param>
        /// <param name="size">The dimensions of the text</param>
        /// <param name="truncated"><c>true</c> if <paramref name="text"/> has been shortened - otherwise <c>false</c></param>
        /// <param name="textColor">The color of the label</param>
        /// <param name="glowColor">The glow color of the label</param>
        /// <param name="horizontal">A <code>bool</code> value indicating whether the rendering should be horizontal of vertical</param>
        private ReferenceItemLabel(string text, IList<string> lines, SizeF size, bool truncated, ColorInfo textColor, ColorInfo glowColor, bool horizontal) {
            this.text = text;
            this.size = size;
            this.truncated = truncated;
            this.showAnchorLine = false;
            this.lines = lines;
            this.textColor = textColor;
            this.glowColor = glowColor;
            this.horizontal = horizontal;
        }

        /// <summary>
        /// Gets the full label text
        /// </summary>
        public string Text {
            get { return this.text; }
        }

        /// <summary>
        /// Gets the sie of the label.
        /// </summary>
        public SizeF Size {
            get { return this.size; }
        }

        /// <summary>
        /// Gets a value indicating whether the label text has been truncated to fit the available space
        /// </summary>
        public bool Truncated {
            get { return this.truncated; }
        }

        /// <summary>
        /// Gets or sets the location of the label
        /// </summary>
        public PointF Location {
            get { return this.location; }
            set { this.location = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to render the reference label anchor line
        /// </summary>
        public bool ShowAnchorLine {
            get { return this.showAnchorLine; }
            set { this.showAnchorLine = value; }
        }

        /// <summary>
        /// Gets or sets the anchor point.
        /// </summary>
        public PointF AnchorPoint {
            get { return this.anchorPoint; }
            set { this.anchorPoint = value; }
        }

        /// <summary>
        /// Gets or sets the corner of the label bounds which should be positionied at the anchor point.
        /// </summary>
        public LabelCorner TetherCorner {
            get { return this.tetherCorner; }
            set { this.tetherCorner = value; }
        }

        /// <summary>
        /// Renders the label.
        /// </summary>
        public void Render(RenderContext ctx) {
            using (ctx.GraphicsSettingsSnapshot()) {

                using (ctx.UseNewStringFormat(true)) {
                    EltenoStringFormat.SetEltenoEllipsedFlags(ctx.StringFormat);

                    Rectangle layoutRectangle;
                    if (this.horizontal) {
                        layoutRectangle = new Rectangle((int)this.location.X, (int)this.location.Y, (int)this.size.Width, (int)this.size.Height);
                    }
                    else {
                        SfMatrix transposeMatrix = ctx.Graphics.Transform;
                        // The label is rotated -90 degrees about its location and then shifted
                        // back by its rotated height, so the drawn text fills the same screen box
                        // given by Location and Size.
                        transposeMatrix.RotateAt(-90f, System.Drawing.Point.Ceiling(this.location));
                        transposeMatrix.Translate(-(int)Math.Ceiling((double)this.size.Height), 0f);
                        ctx.Graphics.Transform = transposeMatrix;                            
                        // After rotation the layout box uses width and height in swapped order.
                        layoutRectangle = new Rectangle((int)this.location.X, (int)this.location.Y, (int)this.size.Height, (int)this.size.Width);
                    }
                    ctx.RenderMultilineStringAsLines(this.text, layoutRectangle, this.textColor, ctx.Font.Height, (ColorInfo renderColor, string str, RectangleF rect) => {
                        Rectangle layoutRectangle2 = new Rectangle((int)rect.X, (int)rect.Y, (int)Math.Ceiling(rect.Width), (int)Math.Ceiling(rect.Height));
                        ctx.DrawStringWithGlow(this.textColor, this.glowColor, str, layoutRectangle2);
                    });
                }
            }
        }

        /// <summary>
        /// Gets the bounds of the label with the visuals
        /// </summary>
        public RectangleF Bounds {
            get { return new RectangleF(this.location, this.size); }
        }

        public IList<IPlotDetail> Details {
            get {
                var list = new List<IPlotDetail>();
                foreach (string line in this.lines) {
                    // Details list every original line, including lines dropped from the rendered
                    // text.
                    list.Add(new TextPlotDetail(line, 100));
                }
                return list;
            }
        }

        public string Id {
            get {
                return "NoID";
            }
        }
    }
}
