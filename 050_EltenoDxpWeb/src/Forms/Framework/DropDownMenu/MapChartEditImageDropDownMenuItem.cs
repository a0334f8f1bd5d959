/*
 * Menu toggle for an image layer's edit mode. Its enabled and checked state are worked out once in
 * the constructor from the layer and the chart's projection.
 */
using System;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal sealed class MapChartEditImageDropDownMenuItem : DropDownMenuItem
    {
        private readonly EventHandler onItemClicked;

        public MapChartEditImageDropDownMenuItem(ImageLayer imageLayer, Projection mapChartProjection, EventHandler onItemClicked) :
            base("MapChartEditImageDropDownMenuItem", WebControlResources.MapChartDropDownMenuItem_EditImageText, null)
        {
            // Every condition must hold; a null layer, or either projection set to None, disables
            // the item.
            Enabled = imageLayer != null &&
                imageLayer.Enabled &&
                imageLayer.IsValid &&
                imageLayer.IsProjectionSupportedForEditMode() &&
                imageLayer.Projection != Projection.None &&
                imageLayer.Extent.IsExtentValid() &&
                !imageLayer.HasReprojectImageIssue &&
                mapChartProjection != Projection.None;

            Checked = imageLayer != null &&
                imageLayer.EditMode &&
                imageLayer.IsValid &&
                imageLayer.Enabled;

            // An existing layer that fails any check leaves edit mode and shows unchecked. The
            // tooltip explains only the unsupported-projection case.
            if (imageLayer != null && !Enabled)
            {
                imageLayer.CancelEditMode();
                Checked = false;

                if (!imageLayer.IsProjectionSupportedForEditMode())
                {
                    Tooltip = WebControlResources.MapChartDropDownMenuItem_EditModeTooltip;
                }
            }

            this.onItemClicked = onItemClicked;
        }

        public override bool OnClicked()
        {
            // Checked is flipped before the callback, so the handler, which receives this item as
            // sender, sees the new state; EventArgs is passed as null.
            Checked = !Checked;

            onItemClicked(this, null);

            return true;
        }
    }
}
