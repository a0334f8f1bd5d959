using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// Represents a canvas layout to use in the layout calculation of the visual panels in the visualization area.
    /// </summary>
    internal sealed class VisualizationAreaLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationAreaLayout"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="needsHorizontalScrollBar">A value indicating whether a horizontal scroll bar is needed.</param>
        /// <param name="needsVerticalScrollBar">A value indicating whether a vertical scroll bar is needed.</param>
        /// <param name="horizontalScrollBarHeight">The height of the horizontal scroll bar.</param>
        /// <param name="verticalScrollBarWidth">The width of the vertical scroll bar.</param>
        public VisualizationAreaLayout(Size size, bool needsHorizontalScrollBar, bool needsVerticalScrollBar, int horizontalScrollBarHeight, int verticalScrollBarWidth)
        {
            this.size = size;
            this.needsHorizontalScrollBar = needsHorizontalScrollBar;
            this.needsVerticalScrollBar = needsVerticalScrollBar;
            this.horizontalScrollBarHeight = horizontalScrollBarHeight;
            this.verticalScrollBarWidth = verticalScrollBarWidth;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationAreaLayout"/> class.
        /// </summary>
        /// <param name="size">The size.</param>
        private VisualizationAreaLayout(Size size)
        {
            this.size = size;
            this.needsHorizontalScrollBar = false;
            this.needsVerticalScrollBar = false;
            this.horizontalScrollBarHeight = 0;
            this.verticalScrollBarWidth = 0;
        }


        /// <summary>
        /// Gets the height of the horizontal scroll bar.
        /// </summary>
        /// <value>
        /// The height of the horizontal scroll bar.
        /// </value>
        public int HorizontalScrollBarHeight
        {
            get { return horizontalScrollBarHeight; }
        }

        /// <summary>
        /// Gets a value that indicates whether a horizontal scroll bar is needed.
        /// </summary>
        /// <value>
        /// <c>true</c> if a horizontal scroll bar is needed; otherwise, <c>false</c>.
        /// </value>
        public bool NeedsHorizontalScrollBar
        {
            get { return needsHorizontalScrollBar; }
        }

        /// <summary>
        /// Gets a value that indicates whether a vertical scroll bar is needed.
        /// </summary>
        /// <value>
        /// <c>true</c> if a vertical scroll bar is needed; otherwise, <c>false</c>.
        /// </value>
        public bool NeedsVerticalScrollBar
        {
            get { return needsVerticalScrollBar; }
        }

        /// <summary>
        /// Gets the size to use for the visualization area layout.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public Size Size
        {
            get { return size; }
        }

        /// <summary>
        /// Gets the width of the vertical scroll bar.
        /// </summary>
        /// <value>
        /// The width of the vertical scroll bar.
        /// </value>
        public int VerticalScrollBarWidth
        {
            get { return verticalScrollBarWidth; }
        }

        /// <summary>
        /// Performs layout of this instance.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="respectOneColumnLayout">A value indicating whether to respect the one column layout.</param>
        /// <returns>
        /// The visualization area layout mode that was used when layouting.
        /// </returns>
        public VisualizationAreaLayoutMode PerformLayout(Page page, bool respectOneColumnLayout)
        {
            // The single-column path needs the feature on, the caller asking for it,
            // fit-to-window, a dynamic page narrower than its dynamic layout width, a width above
            // zero, and no maximized visual. The reference layout passes false so it never
            // recurses into this path.
            if (FeatureToggles.DynamicPageLayout & respectOneColumnLayout && page.Context.GetAncestor<PageCollection>().VisualizationAreaSize.FitToWindow && page.HasDynamicLayout && size.Width > 0 && size.Width < page.DynamicLayoutWidth && !page.ShowActiveVisualMaximized)
            {
                Size originalSize = size;
                size = LayoutInOneColumn(page, size);
                // A column taller than the canvas needs a vertical scroll bar; otherwise the bar's
                // width is given back in StretchLayoutIfNeeded.
                needsVerticalScrollBar = size.Height > originalSize.Height;
                StretchLayoutIfNeeded(originalSize);
                return VisualizationAreaLayoutMode.SingleColumn;
            }

            if (FeatureToggles.DoItVisualizationAreaLayout)
            {
                page.ComputeAbsoluteBounds2(this);
            }
            else
            {
                page.ComputeAbsoluteBounds(this);
            }

            return VisualizationAreaLayoutMode.Standard;
        }

        /// <summary>
        /// Stretches the layout if needed.
        /// </summary>
        /// <param name="canvasSize">Size of the canvas.</param>
        void StretchLayoutIfNeeded(Size canvasSize)
        {
            var guids = absoluteBounds.Keys.ToArray();
            if (!needsVerticalScrollBar)
            {
                foreach (var id in guids)
                {
                    var absoluteBound = absoluteBounds[id];
                    // Panels whose right edge is exactly at the viewport edge (canvas width minus
                    // scroll bar) are widened by the scroll bar width when no bar is shown.
                    // Example: canvas 1000, bar 17, a panel ending at 983 grows to 1000.
                    if (absoluteBound.Left + absoluteBound.Width == canvasSize.Width - VerticalScrollBarWidth)
                    {
                        absoluteBounds[id] = new Rectangle(absoluteBound.Left, absoluteBound.Top, absoluteBound.Width + VerticalScrollBarWidth, absoluteBound.Height);
                    }
                }
                size.Width = canvasSize.Width;
            }


            // When the column is shorter than the canvas, panels whose bottom edge equals the
            // column height are stretched to fill the gap. Example: canvas 800, column 700: those
            // panels gain 100.
            int deltaHeight = canvasSize.Height - size.Height;
            if (deltaHeight > 0)
            {
                foreach (var id in guids)
                {
                    var absoluteBound = absoluteBounds[id];
                    if (absoluteBound.Top + absoluteBound.Height == size.Height)
                    {
                        absoluteBounds[id] = new Rectangle(absoluteBound.Left, absoluteBound.Top, absoluteBound.Width, absoluteBound.Height + deltaHeight);
                    }
                }
                size.Height = canvasSize.Height;
            }

        }

        /// <summary>
        /// Gets the absolute bounds of the specified node.
        /// </summary>
        /// <param name="splitterChildNode">The node.</param>
        /// <returns>The absolute bounds, or an empty rectangle if none have been set.</returns>
        internal Rectangle GetBounds(SplitterChildNode splitterChildNode)
        {
            Rectangle rectangle;
            // Nodes never laid out get an empty rectangle rather than an exception.
            if (!absoluteBounds.TryGetValue(splitterChildNode.DocumentNodeId, out rectangle))
            {
                return Rectangle.Empty;
            }
            return rectangle;
        }

        internal void SetBounds(SplitterChildNode splitterChildNode, Rectangle value)
        {
            absoluteBounds[splitterChildNode.DocumentNodeId] = value;
        }

        private Size LayoutInOneColumn(Page page, Size canvasSize)
        {
            var visualPanels = page.VisualPanels.ToList();
            // Panels are placed in top-down, then left-right order of the existing layout.
            visualPanels.Sort(VisualPanel.TopDownThenLeftRight);
            var top = 0;
            var left = 0;

            var viewPortWidth = canvasSize.Width - VerticalScrollBarWidth;
            var maxVisualPanelHeight = canvasSize.Height;
            // Panel heights are clamped to between a third of the canvas height and the full
            // canvas height.
            var minVisualPanelHeight = canvasSize.Height / 3;

            // Setup a reference layout using the minimum page dimensions
            // to calculate the reference dimensions of visual panels.
            var minimumSize = new Size(1440, 810);
            if (page.HasMinimumHeight && page.HasMinimumWidth)
            {
                minimumSize = new Size(page.MinimumWidth, page.MinimumHeight);
            }
            // The page is laid out once at its minimum size, or 1440 by 810 when no minimum is
            // set, to get each panel's aspect ratio. Example: reference 720 by 360 at width 900
            // gives 450 before clamping.
            var referenceLayout = new VisualizationAreaLayout(minimumSize);
            referenceLayout.PerformLayout(page, false);

            Func<VisualPanel, int, int> calculateHeight = (vp, w) =>
            {
                var referenceBounds = referenceLayout.GetBounds(vp);
                // A panel missing from the reference layout has zero width, so the ratio becomes
                // NaN or infinity before the cast and clamping.
                var ratio = (double)referenceBounds.Height / referenceBounds.Width;
                return Math.Max(minVisualPanelHeight, Math.Min(maxVisualPanelHeight, (int)(ratio * w)));
            };
            // A panel may share a row when the room left is at least its reference width, capped
            // at 75% of the viewport; with a 1000 viewport the cap is 750.
            Func<VisualPanel, int> getPreferredMinWidth = (vp) => { return Math.Min(referenceLayout.GetBounds(vp).Width, (int)(viewPortWidth * 0.75)); };

            // fixed height to top
            foreach (var visualPanel in visualPanels.Where(vp => vp.HasFixedHeightToTop).ToList())
            {
                visualPanels.Remove(visualPanel);
                var height = visualPanel.FixedHeight;
                SetBounds(visualPanel, new Rectangle(left, top, viewPortWidth, height));
                // Panels are separated by a 3-pixel gap, also used between panels sharing a row.
                top += height + 3;
            }

            // fixed height to bottom
            var panelsFixedHeightToBottom = visualPanels.Where(vp => vp.HasFixedHeightToBottom).ToList();
            // Panels fixed to the bottom are taken out now and placed after all others, in sorted
            // order.
            visualPanels.RemoveAll(vp => vp.HasFixedHeightToBottom);

            for (var index = 0; index < visualPanels.Count; index++)
            {
                var visualPanel = visualPanels[index];

                if (visualPanel.HasFixedWidthToLeft)
                {
                    var width = visualPanel.FixedWidth;
                    var remainingWidth = viewPortWidth - width - 3;
                    var height = calculateHeight(visualPanel, width);

                    // Only a later panel without fixed width can share the row; it is removed from
                    // the list, so it is not placed again.
                    var sibling = visualPanels.Skip(index + 1).FirstOrDefault(vp => !vp.HasFixedWidth && getPreferredMinWidth(vp) <= remainingWidth);
                    if (sibling != null)
                    {
                        visualPanels.Remove(sibling);
                        // Both panels in a row take the larger of their two computed heights.
                        height = Math.Max(height, calculateHeight(sibling, remainingWidth));
                        var absolutePosition = new Rectangle(left + width + 3, top, remainingWidth, height);
                        SetBounds(sibling, absolutePosition);
                    }
                    else
                    {
                        // With no sibling that fits, the fixed-width panel spans the whole
                        // viewport instead of its fixed width.
                        width = viewPortWidth;
                    }

                    SetBounds(visualPanel, new Rectangle(left, top, width, height));
                    top += height + 3;
                }
                else if (visualPanel.HasFixedWidthToRight)
                {
                    var width = visualPanel.FixedWidth;
                    var remainingWidth = viewPortWidth - width - 3;
                    var height = calculateHeight(visualPanel, width);

                    var sibling = visualPanels.Skip(index + 1).FirstOrDefault(vp => !vp.HasFixedWidth && getPreferredMinWidth(vp) <= remainingWidth);
                    if (sibling != null)
                    {
                        visualPanels.Remove(sibling);
                        height = Math.Max(height, calculateHeight(sibling, remainingWidth));
                        var absolutePosition1 = new Rectangle(left, top, remainingWidth, height);
                        SetBounds(sibling, absolutePosition1);
                        var absolutePosition2 = new Rectangle(left + remainingWidth + 3, top, width, height);
                        SetBounds(visualPanel, absolutePosition2);
                    }
                    else
                    {
                        var absolutePosition = new Rectangle(left, top, viewPortWidth, height);
                        SetBounds(visualPanel, absolutePosition);
                    }

                    top += height + 3;
                }
                else
                {
                    // Share the row with a following panel fixed to the right if it fits; otherwise fill the available width.
                    var nextVisualPanel = index < visualPanels.Count - 1 ? visualPanels[index + 1] : null;

                    // A following panel fixed to the right shares the row only if this panel's
                    // preferred minimum width fits beside it; otherwise both are placed full width
                    // on separate rows.
                    if (nextVisualPanel != null && nextVisualPanel.HasFixedWidthToRight)
                    {
                        var nextWidth = nextVisualPanel.FixedWidth;
                        var aWidth = viewPortWidth - nextWidth - 3;
                        if (getPreferredMinWidth(visualPanel) <= aWidth)
                        {
                            var aHeight = Math.Max(calculateHeight(nextVisualPanel, nextWidth),
                                calculateHeight(visualPanel, aWidth));
                            SetBounds(visualPanel, new Rectangle(left, top, aWidth, aHeight));
                            SetBounds(nextVisualPanel,
                                new Rectangle(left + aWidth + 3, top, nextWidth, aHeight));
                            visualPanels.Remove(nextVisualPanel);
                            top += aHeight + 3;
                            continue;
                        }
                    }

                    var height = calculateHeight(visualPanel, viewPortWidth);
                    SetBounds(visualPanel, new Rectangle(left, top, viewPortWidth, height));
                    top += height + 3;
                }
            }

            // fixed height to bottom
            foreach (var visualPanel in panelsFixedHeightToBottom)
            {
                var height = visualPanel.FixedHeight;
                SetBounds(visualPanel, new Rectangle(left, top, viewPortWidth, height));
                top += height + 3;
            }

            // The last trailing gap is removed; with no panels the height is 0, not -3.
            return new Size(canvasSize.Width, Math.Max(0, top - 3));
        }

        #region Implementation

        private readonly int horizontalScrollBarHeight;
        private readonly bool needsHorizontalScrollBar;
        private readonly int verticalScrollBarWidth;
        private bool needsVerticalScrollBar;
        private Size size;
        private readonly Dictionary<Guid, Rectangle> absoluteBounds = new Dictionary<Guid, Rectangle>();

        #endregion
    }
}
