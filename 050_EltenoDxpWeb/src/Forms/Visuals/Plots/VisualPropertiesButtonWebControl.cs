/*
 * Button that opens a visual's properties popout. It takes its element id from the owning
 * control's PropertiesButtonId, which that control also sends to the client as ButtonId. It shows
 * a localized tooltip and a properties SVG icon, and on click calls ShowPropertiesPopout on the
 * owner.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots;

[DoNotUseOutsideAssembly]
internal class VisualPropertiesButtonWebControl<T> : ButtonWebControl where T : VisualContent
{
    private readonly VisualPropertiesWebControl<T> visualPropertiesControl;

    internal VisualPropertiesButtonWebControl(VisualPropertiesWebControl<T> visualPropertiesControl)
        : base("properties-button")
    {
        SetId(visualPropertiesControl.PropertiesButtonId);
        this.visualPropertiesControl = visualPropertiesControl;
        Tooltip = WebControlResources.PropertiesMenuItemTitle;
        Click += VisualPropertiesButtonWebControlClick;
    }

    protected override string GetSvgUrl()
    {
        return "Images/Buttons/Properties.svg";
    }

    private void VisualPropertiesButtonWebControlClick(object? sender, EventArgs args)
    {
        visualPropertiesControl.ShowPropertiesPopout();
    }
}
