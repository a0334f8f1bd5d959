/*
 * Builds the tray's menus on top of a DataTableChangeHandler created from the plot. The drop-down
 * lists each table marked IncludeInAxisControls, checks the current one and switches the plot to
 * the chosen table. The context menu offers Properties only when a callback was given, changing is
 * available and properties are licensed. The callback then receives a property context for the
 * plot's data.
 */
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Forms.Visuals
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Data;
	using Elteno.Dxp.Forms.Properties;
	using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// Logic for DataTableTrayControl
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataTableTrayController
    {
        private readonly DataTableChangeHandler handler;
        /// <summary>
        /// May be null, as DataTableTrayControl passes; then no Properties item is added.
        /// </summary>
        private readonly Action<PropertyContext> showPropertiesCallback;

        public DataTableTrayController(Visualization plot, Action<PropertyContext> showPropertiesCallback)
        {
            Robustness.ValidateArgumentNotNull("plot", plot);
            this.showPropertiesCallback = showPropertiesCallback;
            this.handler = new DataTableChangeHandler(plot);
        }

		public DataTableChangeHandler Handler
		{
			get { return handler; }
		}

	    public void PopulateContextMenu(ContextMenuStrip contextMenu)
        {
            if (showPropertiesCallback != null && handler.IsChangeSelectorAvailable)
            {
                if (handler.IsLicensedToChangeProperties())
                {
                    var menu = new ToolStripMenuItem(Resources.PropertiesContextMenuItem);
					menu.Click += MenuPropertiesClick;
                    contextMenu.Items.Add(menu);
                }
            }
        }
        
        public void PopulateDropDownMenu(ContextMenuStrip contextMenu)
        {
            string selected = handler.CurrentTableName;

            foreach (var tbl in handler.Tables.Where(t => t.IncludeInAxisControls))
            {
                // Ampersands are escaped so a table name isn't shown with a menu mnemonic.
                ToolStripMenuItem tsi = new ToolStripMenuItem(TextHelper.EscapeAmpersands(tbl.Name));
                tsi.Tag = tbl;
                tsi.Click += DropDownMenuItemClick;
                // The current table is matched by name, not by reference.
                tsi.Checked = tbl.Name == selected;
                contextMenu.Items.Add(tsi);
            }
        }

        private void DropDownMenuItemClick(object sender, EventArgs e)
        {
            var tbl = ((ToolStripMenuItem)sender).Tag as DataTable;
            // Picking the table already in use does nothing.
            if (tbl != null && tbl != handler.Plot.Data.DataTableReference)
            {
                handler.ChangeDataTable(tbl);
            }
        }

		private void MenuPropertiesClick(object sender, EventArgs e)
		{
			if (showPropertiesCallback != null)
			{
				showPropertiesCallback(new PropertyContext(handler.Plot.Data));
			}
		}

    }
}
