/*
 * Builds a map menu item that copies the clicked coordinates through a client-side clipboard
 * handler.
 */
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal sealed class MapChartCopyLocationDropDownMenuItem : DropDownMenuItem
    {
        /// <summary>
        /// The text shows Y then X with five decimals in invariant culture: Y 59.3293 and X 18.0686
        /// give "label: 59.32930, 18.06860".
        /// </summary>
        public MapChartCopyLocationDropDownMenuItem(PointD mapCoordinates) :
            base("MapChartCopyLocationDropDownMenuItem", string.Format(CultureInfo.InvariantCulture, "{0}: {1:F5}, {2:F5}", WebControlResources.MapChartDropDownMenuItem_CopyLocationText, mapCoordinates.Y, mapCoordinates.X), null)
        {
            Tooltip = WebControlResources.MapChartDropDownMenuItem_CopyLocationExplanationTooltip;
            ImageUrl = "Images/Visualizations/CopyLocation.png";
            JavascriptClickHandler = "Elteno.Clipboard.copy";
            // The copied text uses default formatting instead, giving "59.3293, 18.0686" for the
            // same point.
            JavascriptClickHandlerArgs = new List<object>()
            {
                string.Format(CultureInfo.InvariantCulture,
                                "{0}, {1}", mapCoordinates.Y, mapCoordinates.X)
            };
        }
    }
}
