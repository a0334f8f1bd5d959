/*
 * Wraps an export tool as a menu item whose enabled state and click both run against a context
 * fetched fresh from getContext each time.
 */
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal sealed class ExportToolDropDownMenuItem<T> : DropDownMenuItem where T : DocumentNode
    {
        private readonly IExportTool exportTool;
        private readonly Func<T> getContext;
        private readonly IToolHandler toolHandler;

        /// <summary>
        /// Falls back to the tool's MenuText when no text is given; the base constructor rejects an
        /// empty result.
        /// </summary>
        public ExportToolDropDownMenuItem(IExportTool exportTool, IToolHandler toolHandler, Func<T> getContext, string text = null)
            : base("ExportTool", text ?? exportTool.MenuText, null)
        {
            this.exportTool = exportTool;
            this.toolHandler = toolHandler;
            this.getContext = getContext;
        }

        public override bool Enabled
        {
            // The cast requires exportTool to derive from Tool; otherwise reading Enabled throws
            // InvalidCastException.
            get { return ((Tool)exportTool).InternalIsEnabled(getContext()); }
        }

        public override bool OnClicked()
        {
            // A false result lets the menu control raise DropDownMenuItemClicked for this item.
            return toolHandler.TryExecute(exportTool, getContext());
        }
    }
}
