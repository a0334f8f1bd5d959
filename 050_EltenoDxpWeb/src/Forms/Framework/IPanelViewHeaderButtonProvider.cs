/*
 * Contract for supplying panel header content: an attachment flag, a list of button controls, and
 * notification button specifications for a control passed as the invalidation target.
 */
using System.Collections.Generic;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Forms.Framework
{
    internal interface IPanelViewHeaderButtonProvider
    {
        bool IsAttached { get; }

        IList<ButtonWebControl> GetPanelViewHeaderButtons();

        IEnumerable<ButtonSpecification> GetPanelViewHeaderNotificationButtons(WebControlBase invalidationTarget);
    }
}
