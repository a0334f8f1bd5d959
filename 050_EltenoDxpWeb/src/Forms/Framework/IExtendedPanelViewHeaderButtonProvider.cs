/*
 * Adds to the header button provider an update event and a way to return further header button
 * controls.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Web.Forms.Framework
{
    internal interface IExtendedPanelViewHeaderButtonProvider : IPanelViewHeaderButtonProvider
    {
        event EventHandler ButtonsUpdated;

        IEnumerable<WebControlBase> GetExtraPanelViewHeaderButtons();
    }
}
