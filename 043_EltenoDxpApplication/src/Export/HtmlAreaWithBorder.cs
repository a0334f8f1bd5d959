/*
 * Turns a rectangle that includes a white border into the opening tag of an HTML div, placed
 * either absolutely at the rectangle's left and top or relatively. The constructor works out the
 * inner content size once, and both methods write it as the CSS width and height.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export
{
    [DoNotUseOutsideAssembly]
    internal sealed class HtmlAreaWithBorder
    {
        #region Variable Declarations

        private readonly int borderWidth;
        private readonly Point location;

        private readonly Size innerSize;
        private readonly Size outerSize;
        #endregion

        #region Properties

        public Size InnerSize
        {
            get { return innerSize; }
        }
        public Size OuterSize
        {
            get { return outerSize; }
        }

        #endregion

        #region Constructor

        public HtmlAreaWithBorder(int borderWidth, int left, int top, int width, int height)
        {
            this.borderWidth = borderWidth;
            this.location = new Point(left, top);

            // Takes the border off both sides. A border of 2 with bounds of 100×50 gives 96×46. A
            // width below twice the border, such as 3, clamps to 0.
            this.innerSize = new Size(Math.Max(0, width - 2 * borderWidth),
                                      Math.Max(0, height - 2 * borderWidth));
            this.outerSize = new Size(width, height);
        }
        public HtmlAreaWithBorder(int borderWidth, Rectangle boundsIncludingBorder)
            : this(
                borderWidth, boundsIncludingBorder.Left, boundsIncludingBorder.Top, boundsIncludingBorder.Width,
                boundsIncludingBorder.Height)
        {
        }
        #endregion

        #region Methods
        public string GetAbsolutePositionedDiv(string cssClassName)
        {
            // With CSS's default content-box sizing, the inner size plus the border on each side
            // equals the outer size, so the div covers the given bounds. Only the opening tag is
            // returned.
            return Localization.FormatInvariant(
                "<div class=\"{0}\" style=\"position: absolute; border-color: White; border-width: {1}px; border-style: solid; left: {2}px; top: {3}px; width: {4}px; height: {5}px; overflow: hidden;\">",
                cssClassName, borderWidth, location.X, location.Y, InnerSize.Width, InnerSize.Height);
        }

        public string GetRelativePositionedDiv(string cssClassName)
        {
            // This is the same box but without left or top, so the location is ignored.
            return Localization.FormatInvariant(
                "<div class=\"{0}\" style=\"position: relative; border-color: White; border-width: {1}px; border-style: solid; width: {2}px; height: {3}px;\">",
                cssClassName, borderWidth, InnerSize.Width, InnerSize.Height);
        }
        #endregion
    }
}
