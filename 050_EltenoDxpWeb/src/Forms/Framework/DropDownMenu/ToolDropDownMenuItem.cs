/*
 * Menu item that runs a general tool through a tool handler, asking the callback for the tool's
 * context both when enablement is checked and when the item is clicked.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal sealed class ToolDropDownMenuItem : DropDownMenuItem
    {
        private readonly GetToolContextCallback callback;
        private readonly Tool tool;
        private readonly IToolHandler toolHandler;

        public ToolDropDownMenuItem(Tool tool, IToolHandler toolHandler, GetToolContextCallback callback)
            : base("Tool", tool.MenuText)
        {
            this.tool = tool;
            this.toolHandler = toolHandler;
            this.callback = callback;
        }

        public override bool Enabled
        {
            // Unlike the share item, the callback is invoked with no null check, so it must be
            // supplied.
            get { return this.tool.InternalIsEnabled(this.callback()); }
        }

        public override bool OnClicked()
        {
            // Returns the handler's result instead of always true, and it fetches the context
            // again, so that context can differ from the one used for enablement.
            return this.toolHandler.TryExecute(this.tool, this.callback());
        }
    }
}
