using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System.Linq;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wrapper class for page.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoPageWrapper : EltenoDocumentNodeWrapper, IEltenoPage
    {
        private readonly Page page;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoPageWrapper" /> class.
        /// </summary>
        /// <param name="page">
        ///     Page object which will be used for wrapper object.
        /// </param>
        public EltenoPageWrapper(Page page)
            : base(page)
        {
            this.page = page;
        }

        /// <summary>
        ///     Gets page's title.
        /// </summary>
        public string Title
        {
            get { return this.page.Title; }
        }

        /// <summary>
        ///     Gets page's filter panel.
        /// </summary>
        public IEltenoFilterPanel FilterPanel
        {
            // A new filter panel wrapper is created on every read.
            get { return new EltenoFilterPanelWrapper(this.page.FilterPanel); }
        }

        /// <summary>
        ///     Gets page's id.
        /// </summary>
        public Guid Id
        {
            get { return this.page.Id; }
        }

        /// <summary>
        ///     Gets page's visualization area size.
        /// </summary>
        public Size VisualizationAreaSize
        {
            // The size returned is the page canvas size.
            get { return this.page.CanvasSize; }
        }

        /// <summary>
        ///     Gets list of all page visuals.
        /// </summary>
        public IEnumerable<IEltenoVisual> Visuals
        {
            get
            {
                List<IEltenoVisual> visuals = new List<IEltenoVisual>();
                // The list follows the order of page.Visuals. A new wrapper is created for each
                // visual on every read.
                foreach (Visual visual in this.page.Visuals)
                {
                    // Create Elteno visual object wrapper object and add it to list.
                    visuals.Add(new EltenoVisualWrapper(visual));
                }

                return visuals;
            }
        }

        /// <summary>
        /// Gets the visual used for Details-on-Demand.
        /// </summary>
        public IEltenoVisual DetailsOnDemandVisual
        {
            get
            {
                // This goes through the details-on-demand panel's active table plot, so it depends
                // on that panel having an active plot.
                return new EltenoVisualWrapper(this.page.DetailsOnDemandPanel.ActiveTablePlot.Visual);
            }
        }

        /// <summary>
        /// Compute the visualization area size for export.
        /// </summary>
        /// <param name="defaultAvailableVisualizationAreaSize">The size of the area on which to render the page to export.</param>
        /// <returns>Visualization area size for export.</returns>
        public Size ComputeVisualizationAreaSizeForExport(Size defaultAvailableVisualizationAreaSize)
        {
            return this.page.ComputeVisualizationAreaSizeForExport(defaultAvailableVisualizationAreaSize);
        }

        /// <summary>
        /// Retrieves the visual bounds within the specified visualization area bounds.
        /// </summary>
        /// <param name="visual">Visual.</param>
        /// <param name="visualizationAreaBounds">Visualization area bounds.</param>
        /// <returns>Visual bounds.</returns>
        public Rectangle GetVisualBounds(IEltenoVisual visual, Rectangle visualizationAreaBounds)
        {
            // The page computes the raw bounds. The rest of the method shrinks them to the plot
            // canvas and removes the title bar.
            Rectangle visualBounds = this.page.GetVisualBounds(visual.Visual, visualizationAreaBounds);
            
            int plotPanelMargin = StyleManager.GetPlotPanelMargin();
            int plotCanvasMargin = StyleManager.GetPlotCanvasMargin();

            // This is the extra space between the panel margin and the canvas margin. For example,
            // a panel margin of 5 and a canvas margin of 2 give an inflate of 3.
            int plotCanvasRectangleInflate = plotPanelMargin - plotCanvasMargin;

            // The inflate is removed on both sides and the result is clamped to at least 1 pixel.
            // For example, a height of 100 with an inflate of 3 gives 94, while a height of 4
            // gives 1.
            visualBounds.Height = Math.Max(1, visualBounds.Height - 2 * plotCanvasRectangleInflate);
            visualBounds.Width = Math.Max(1, visualBounds.Width - 2 * plotCanvasRectangleInflate);

            // The title bar height is subtracted only when the visual shows its title, again with
            // a minimum of 1.
            if (visual.Visual.ShowTitle)
            {
                int visualizationTitleBarHeight = StyleManager.GetVisualizationTitleBarHeight();
                visualBounds.Height = Math.Max(1, visualBounds.Height - visualizationTitleBarHeight);
            }

            return visualBounds;
        }

        /// <summary>
        /// Draws the page.
        /// </summary>
        /// <param name="graphics">Graphics object to use for drawing.</param>
        /// <param name="visualizationAreaBounds">Visualization area bounds.</param>
        public void Draw(SfGraphics graphics, RectangleF visualizationAreaBounds)
        {
            // The false argument is passed unchanged. Its meaning is defined by the page method.
            this.page.DrawObsoleteDoNotUse(graphics, visualizationAreaBounds, false);
        }

        /// <summary>
        /// Renders annotations on a page.
        /// </summary>
        /// <param name="graphics">Graphics object to use for rendering.</param>
        /// <param name="visualizationAreaBounds">Visualization area bounds.</param>
        public void RenderAnnotations(SfGraphics graphics, RectangleF visualizationAreaBounds)
        {
            // Bounds are recomputed for every visual using the rounded area. These are raw page
            // bounds, without the margin and title adjustments made in GetVisualBounds.
            Dictionary<Visual, Rectangle> visualBounds = this.page.Visuals.ToDictionary(visual => visual, visual => page.GetVisualBounds(visual, Rectangle.Round(visualizationAreaBounds)));

            AnnotationsExport.RenderAnnotations(this.page, graphics, visualizationAreaBounds, visualBounds, RenderPurpose.Export);
        }

        /// <summary>
        /// Ensures that checkbox hierarchy filters in limited mode have valid filtering descriptions.
        /// </summary>
        public void EnsureValidFilteringDescriptions()
        {
            // The call passes the owning document together with a list holding only this page, so
            // only this page's filters are processed.
            CheckBoxHierarchyFilter.EnsureValidFilteringDescriptionsOfPartialCheckBoxHierarchies(
                this.page.Context.GetAncestor<Document>(),
                new List<Page> { this.page });
        }
    }
}
