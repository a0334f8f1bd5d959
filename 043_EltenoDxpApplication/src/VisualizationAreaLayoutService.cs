/*
 * Holds the visualization area sizes and the current layout, and maps a visual to its panel's
 * bounds in that layout. Setting the available size raises the change event, and
 * VisualizationAreaSize is copied from the layout only when the update method runs with
 * CurrentLayout already set, so the layout must be assigned first for the size to be filled.
 */
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.ApplicationModel;
using System;
using System.Drawing;

namespace Elteno.Dxp.Application
{
    internal sealed class VisualizationAreaLayoutService
    {
        public event EventHandler AvailableVisualizationAreaSizeChanged;

        private Size availableVisualizationAreaSize;
        private VisualizationAreaLayout currentLayout;
        private Size visualizationAreaSize;

        public Size AvailableVisualizationAreaSize
        {
            get => availableVisualizationAreaSize;
            set
            {
                availableVisualizationAreaSize = value;
                // Raised on every assignment, even when the new size equals the old one.
                AvailableVisualizationAreaSizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public VisualizationAreaLayout CurrentLayout
        {
            get => currentLayout;
            set => currentLayout = value;
        }

        public Size VisualizationAreaSize
        {
            get => visualizationAreaSize;
        }

        /// <summary>
        /// Looks up the service from the visual's context, walks the ancestor page's panels to the
        /// first one holding the visual and returns its layout bounds; returns Rectangle.Empty when
        /// there is no service, no layout or no holding panel.
        /// </summary>
        public static Rectangle GetCurrentBounds(Visual visual)
        {
            Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull(nameof(visual), visual);
            VisualizationAreaLayoutService layoutService = visual.Context.GetService<VisualizationAreaLayoutService>();
            if (layoutService != null && layoutService.CurrentLayout != null)
            {
                Page page = visual.Context.GetAncestor<Page>();
                foreach (VisualPanel vp in page.VisualPanels)
                {
                    if (vp.Holds(visual))
                    {
                        return layoutService.CurrentLayout.GetBounds(vp);
                    }
                }
            }
            return Rectangle.Empty;
        }

        public void UpdateAvailableVisualizationAreSizeWhenLayoutComplete(Size availableSize)
        {
            // The available size and its event are updated even when no layout exists yet.
            AvailableVisualizationAreaSize = availableSize;
            //the visualizationAreaSize will only be set once the layout has been done.
            if (this.currentLayout != null)
            {
                this.visualizationAreaSize = this.currentLayout.Size;
            }
        }
    }
}
