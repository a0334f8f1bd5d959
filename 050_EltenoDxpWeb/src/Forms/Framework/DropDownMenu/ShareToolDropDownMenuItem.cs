/*
 * Menu item that runs a share tool through a tool handler. The callback supplies the tool's
 * context both for the enablement check and for execution, and the extra predicate lets the caller
 * add its own condition.
 */
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    internal class ShareToolDropDownMenuItem : DropDownMenuItem
    {
        private readonly IShareTool shareTool;
        private readonly IToolHandler toolHandler;
        private readonly GetToolContextCallback callback;
        private readonly Func<bool> enabledFunc;

        public ShareToolDropDownMenuItem(
            IShareTool shareTool,
            GetToolContextCallback callback,
            IToolHandler toolHandler,
            Func<bool> enabledFunc)
            : base("ShareTool", shareTool.MenuText)
        {
            this.shareTool = shareTool;
            this.callback = callback;
            this.toolHandler = toolHandler;
            this.enabledFunc = enabledFunc;
        }

        public override bool Enabled
        {
            // All three conditions must hold: base enablement, the caller's predicate, and the
            // tool's own check against the current context. A null callback gives a null context
            // instead of an exception.
            get
            {
                return base.Enabled && this.enabledFunc()
                    && this.shareTool.IsEnabled(this.callback?.Invoke());
            }
        }

        public override bool OnClicked()
        {
            this.PerformExport();
            return true;
        }

        private void PerformExport()
        {
            // The context is fetched again at execution time, and TryExecute's result is ignored,
            // so the click always reports itself handled.
            object context = this.callback?.Invoke();

            this.toolHandler.TryExecute(this.shareTool, context);
        }
    }
}
