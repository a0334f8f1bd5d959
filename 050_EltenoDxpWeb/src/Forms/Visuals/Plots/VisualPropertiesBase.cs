/*
 * Abstract web control for a properties panel: subclasses add their own settings to a JsonBundle
 * and call HandleUpdates, which raises Update when anyone has subscribed.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots;

[DoNotUseOutsideAssembly]
internal abstract class VisualPropertiesBase : WebControlBase
{
    protected void HandleUpdates()
    {
        Update?.Invoke();
    }

    internal abstract void CreateSettings(JsonBundle bundle);

    internal event Action? Update;

    internal bool ClientVisible { get; set; }
}
