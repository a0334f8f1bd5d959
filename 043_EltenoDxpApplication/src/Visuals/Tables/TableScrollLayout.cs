/*
 * Computes the scrollable extent and the largest scroll offset for a client scroll control from
 * the content size, viewport, scrollbar thickness and row height. The constructor derives
 * ScrollSize first, adding scrollbars once content overflows and padding the height so that
 * scrolling ends on a row boundary. It then derives ScrollMax from ScrollSize. Scroll positions
 * can be clamped to ScrollMax, or widened to long.MaxValue when they sit at the end of an axis.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    /// <summary>
    /// Layout class tailored towards the specific needs of a client side scroll control.
    /// The result is NOT valid when there are multiple cell classes that vary in heights after the current scrolled portion.
    /// </summary>
    internal class TableScrollLayout
    {
        private readonly Size viewportSize;
        private readonly int scrollbarWidth;
        private readonly int rowHeight;
        private readonly PixelSize contentSize;

        /// <summary>
        /// The content size includes the frozen columns and rows on top of the content cells.
        /// </summary>
        public TableScrollLayout(TableLayoutInternal layout, Size viewportSize, int scrollbarWidth) :
            this(viewportSize, scrollbarWidth, new PixelSize(layout.ContentCellsWidth + layout.FrozenColumnsWidth, layout.ContentCellsHeight + layout.FrozenRowsHeight), layout.RowHeight)
        {
        }

        public TableScrollLayout(Size viewportSize, int scrollbarWidth, PixelSize contentSize, int rowHeight)
        {
            this.contentSize = contentSize;
            this.viewportSize = viewportSize;
            this.scrollbarWidth = scrollbarWidth;
            this.rowHeight = rowHeight;

            // ScrollMax is computed from ScrollSize, so these two assignments must stay in this
            // order.
            this.ScrollSize = this.ComputeScrollSize();
            this.ScrollMax = this.ComputeMaxScroll(this.ScrollSize);
        }

        /// <summary>
        /// Returns the extra height that makes the scrollable overflow a whole number of rows.
        /// Example: height 530, viewport 400 and row height 25 give an overflow of 130 and a
        /// remainder of 5. The method returns 20, which makes the overflow 150, or six rows. No
        /// overflow, or an exact multiple of the row height, returns 0.
        /// </summary>
        private long ComputeSnapToRowHeight(long scrollSizeHeight)
        {
            long difference = scrollSizeHeight - this.viewportSize.Height;
            if (difference > 0)
            {
                long newRowHeight = difference % this.rowHeight;
                if (newRowHeight > 0)
                {
                    return this.rowHeight - newRowHeight;
                }
            }

            return 0;
        }

        /// <summary>
        /// A dimension that does not exceed the viewport gives a maximum of 0. This includes the
        /// zero that ComputeScrollSize reports for such a dimension.
        /// </summary>
        private PixelPoint ComputeMaxScroll(PixelSize scrollSize)
        {
            long maxX = 0;
            long maxY = 0;
            if (scrollSize.Height > this.viewportSize.Height)
            {
                maxY = scrollSize.Height - this.viewportSize.Height;
            }

            if (scrollSize.Width > this.viewportSize.Width)
            {
                maxX = scrollSize.Width - this.viewportSize.Width;
            }

            return new PixelPoint(maxX, maxY);
        }

        /// <summary>
        /// Returns a clamped scroll position, taking the infinite values into account as in "scroll to here"-mode.
        /// </summary>
        internal PixelPoint ClampScrollPosition(PixelPoint scrollPosition)
        {
            // Only values above the maximum are changed, and lower values are returned as given.
            if (scrollPosition.X > this.ScrollMax.X)
            {
                scrollPosition = new PixelPoint(this.ScrollMax.X, scrollPosition.Y);
            }

            if (scrollPosition.Y > this.ScrollMax.Y)
            {
                scrollPosition = new PixelPoint(scrollPosition.X, this.ScrollMax.Y);
            }

            return scrollPosition;
        }

        /// <summary>
        /// A position at or beyond the maximum on an axis is replaced by long.MaxValue, marking
        /// that axis as scrolled to its end. ClampScrollPosition turns such a value back into the
        /// actual maximum.
        /// </summary>
        internal PixelPoint UnclampedScrollPosition(PixelPoint scrollPosition)
        {
            if (scrollPosition.X >= this.ScrollMax.X)
            {
                scrollPosition = new PixelPoint(long.MaxValue, scrollPosition.Y);
            }

            if (scrollPosition.Y >= this.ScrollMax.Y)
            {
                scrollPosition = new PixelPoint(scrollPosition.X, long.MaxValue);
            }

            return scrollPosition;
        }

        private PixelSize ComputeScrollSize()
        {
            var initialScrollSize = new PixelSize(this.contentSize.Width, this.contentSize.Height);
            var scrollSize = initialScrollSize;
            // Two passes are needed because adding one scrollbar can make the other necessary.
            // Example: content 390x600, viewport 400x400, scrollbar 17. The first pass widens the
            // area to 407, which then makes the horizontal branch add 17 to the height plus row
            // snapping. The second pass adds nothing more.
            scrollSize = this.AddScrollBars(scrollSize, initialScrollSize);
            scrollSize = this.AddScrollBars(scrollSize, initialScrollSize);

            // When no width was added, a table that is taller but narrower than the viewport still
            // needs its height snapped to whole rows, because the horizontal branch never ran for
            // it.
            if (!HasAddedHeightForHorizontalScrollbar(scrollSize, initialScrollSize))
            {
                if (this.contentSize.Height > this.viewportSize.Height)
                {
                    if (this.contentSize.Width < this.viewportSize.Width)
                    {
                        scrollSize = new PixelSize(scrollSize.Width, scrollSize.Height + this.ComputeSnapToRowHeight(scrollSize.Height));
                    }
                }
            }

            // A dimension that fits in the viewport is reported as 0, meaning there is no
            // scrolling on that axis.
            var sizeWidth = scrollSize.Width > this.viewportSize.Width ? scrollSize.Width : 0;
            var sizeHeight = scrollSize.Height > this.viewportSize.Height ? scrollSize.Height : 0;
            return new PixelSize(sizeWidth, sizeHeight);
        }

        /// <summary>
        /// Reports whether the height has grown beyond the original.
        /// </summary>
        private static bool HasAddedExtraWidthForVerticalScrollbar(PixelSize scrollSize, PixelSize originalScrollSize)
        {
            return scrollSize.Height > originalScrollSize.Height;
        }

        /// <summary>
        /// Reports whether the width has grown beyond the original.
        /// </summary>
        private static bool HasAddedHeightForHorizontalScrollbar(PixelSize scrollSize, PixelSize originalScrollSize)
        {
            return scrollSize.Width > originalScrollSize.Width;
        }

        /// <summary>
        /// A vertical bar widens the area when the content plus the bar no longer fits
        /// horizontally. A horizontal bar heightens the area, snapped to whole rows, when the
        /// content plus the bar no longer fits vertically. Each addition is skipped once that same
        /// dimension has already grown, which stops a second pass from adding it twice.
        /// </summary>
        private PixelSize AddScrollBars(PixelSize scrollSize, PixelSize originalScrollSize)
        {
            // vertical scrollbar
            if (this.contentSize.Height > this.viewportSize.Height || HasAddedExtraWidthForVerticalScrollbar(scrollSize, originalScrollSize))
            {
                if (!HasAddedHeightForHorizontalScrollbar(scrollSize, originalScrollSize))
                {
                    if (this.contentSize.Width + this.scrollbarWidth > this.viewportSize.Width)
                    {
                        long newWidth = scrollSize.Width + this.scrollbarWidth;
                        scrollSize = new PixelSize(newWidth, scrollSize.Height);
                    }
                }
            }

            // horizontal scrollbar
            if (this.contentSize.Width > this.viewportSize.Width || HasAddedHeightForHorizontalScrollbar(scrollSize, originalScrollSize))
            {
                if (!HasAddedExtraWidthForVerticalScrollbar(scrollSize, originalScrollSize))
                {
                    if (this.contentSize.Height + this.scrollbarWidth > this.viewportSize.Height)
                    {
                        long newHeight = scrollSize.Height + this.scrollbarWidth;
                        var snap = this.ComputeSnapToRowHeight(newHeight);
                        newHeight += snap;
                        scrollSize = new PixelSize(scrollSize.Width, newHeight);
                    }
                }
            }

            return scrollSize;
        }

        public PixelSize ScrollSize { get; }

        public PixelPoint ScrollMax { get; }
    }
}
