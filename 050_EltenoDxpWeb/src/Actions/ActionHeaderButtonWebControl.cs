/*
 * Binds a right-docked header button to an action trigger. The constructor copies the target's
 * tooltip and enabled state and copies them again, re-rendering, whenever the trigger's display
 * trigger fires. Clicks and context-menu requests queue client scripts, but only when a target
 * exists and the external target is enabled. The icon is the external action reference's SVG, and
 * client-side rendering adds a script that sets the button's enabled state.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Web.Actions
{
    internal class ActionHeaderButtonWebControl : ButtonWebControl
    {
        private readonly ActionTrigger trigger;

        public ActionHeaderButtonWebControl(ActionTrigger trigger) : base("action-header-button")
        {
            this.trigger = trigger;
            Tooltip = trigger.Target.Tooltip;
            Click += ButtonClick;
            ContextMenu += InvokeContextMenu;
            Enabled = trigger.Target.Enabled;
            // Both values are read again inside the handler so later target changes reach the
            // button; InvalidateContent makes the new state render.
            EventManager.AddEventHandler(() =>
            {
                Tooltip = trigger.Target.Tooltip;
                Enabled = trigger.Target.Enabled;
                InvalidateContent();
            }, trigger.GetDisplayTrigger());
        }

        public override Forms.DockStyle DockStyle => Forms.DockStyle.Right;

        protected override string GetSvgUrl()
        {
            // With no external target this yields null, so the button has no SVG URL.
            return trigger.ExternalActionTriggerTarget?.ExternalActionReference.Icon.Svg;
        }

        private void ButtonClick(object sender, System.EventArgs e)
        {
            // A missing external target makes the comparison false instead of throwing, so nothing
            // is invoked.
            if (trigger.Target != null && trigger.ExternalActionTriggerTarget?.Enabled == true)
            {
                EnqueueScript("InvokeAction", builder =>
                {
                    builder.AppendLine(trigger.GetInvocationScript());
                });
            }
        }

        private void InvokeContextMenu(object sender, EventArgs<Point> e)
        {
            if (trigger.Target != null && trigger.ExternalActionTriggerTarget?.Enabled == true)
            {
                EnqueueScript("InvokeContextMenu", builder =>
                {
                    builder.AppendLine(GetContextMenuScript(e.Value));
                });
            }
        }

        private string GetContextMenuScript(Point p)
        {
            // Without invoke args the empty string is appended, giving an empty script. For point
            // (10, 20) the second argument is "{ x: 10, y: 20 }".
            if (trigger.TryGetInvokeArgs(out var invokeArgs))
            {
                return $"Elteno.Actions.actionContextMenu({invokeArgs.ToJson()}, {{ x: {p.X}, y: {p.Y} }});";
            }

            return string.Empty;
        }

        protected override void GetContentInitializationScripts(ScriptChanges scripts)
        {
            base.GetContentInitializationScripts(scripts);
            if (RenderClientSide)
            {
                // Enabled is JSON-serialized, so true appears as the literal true in the call.
                var enableButtonScript = new ScriptChange("Elteno.Controls.PanelButton.enableButton('#{0}', {1});",
                    Id, Json.JsonSerializer.Serialize(Enabled));
                scripts.Add(enableButtonScript);
            }
        }
    }
}
