/*
 * A vertical divider between drop-area columns that holds no targets. Layout gives it a fixed 9 px
 * width (a 1 px line plus 4 px margin on each side) and zero height. DropTargetArea then calls
 * SetHeight with the area height, and Render draws the line inset from the top and bottom.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {
	[DoNotUseOutsideAssembly]
    internal class DropTargetSeparator : DropTargetVerticalElement {
        private const int LineWidth = 1;
        private const int HorizontalMargin = 4;
        private const int SeparatorVerticalMargin = 6;
        /// <summary>
        /// Full-height separators are inset 6 px and small ones 12 px, so in a 60 px area the line
        /// is 48 or 36 px long.
        /// </summary>
        private const int SmallSeparatorVerticalMargin = 12;

        private readonly bool fullHeight;
        private Rectangle bounds;


        public DropTargetSeparator(bool fullHeight) {
            this.fullHeight = fullHeight;
        }


        public Rectangle Bounds {
            get { return bounds; }
        }


        public override IEnumerable<DropTarget> GetTargets() {
            return new List<DropTarget>();
        }


        public override Rectangle Layout(Point location) {
            bounds = new Rectangle(location, new Size(LineWidth + 2 * HorizontalMargin, 0));

            return Bounds;
        }


        public override JsonBundle ToBundle() {
            return new JsonBundle {
                                      ["isSeparator"] = true,
                                      ["bounds"] = bounds.ToBundle()
                                  };
        }


        public void SetHeight(int height) {
            bounds = new Rectangle(bounds.Location, new Size(bounds.Width, height));
        }


        /// <summary>
        /// The line sits just after the left margin; full-height separators are drawn gray, small
        /// ones dark gray.
        /// </summary>
        public void Render(SfGraphics graphics) {
            int x = Bounds.X + HorizontalMargin;
            int verticalMargin = fullHeight ? SeparatorVerticalMargin : SmallSeparatorVerticalMargin;
            SfPen pen = fullHeight ? SfPens.Gray : SfPens.DarkGray;

            graphics.DrawLine(pen, x, Bounds.Top + verticalMargin, x, Bounds.Bottom - verticalMargin);
        }
    }
}
