/*
 * Builds the Marking tray's context and drop-down menus for one visualization and applies the
 * user's choices to the plot's MarkingReference. The drop-down lists a "none" entry plus every
 * marking in the DataManager, with the current one checked. The context menu offers creating a
 * marking, and optionally a Properties entry, only when licensed. Whether the change selector is
 * available is decided once at construction. The license for the Properties entry is read each
 * time the menu is built.
 */
#region imports
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
#endregion

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// The MarkingTrayController builds the context and dropdown menus in the Marking tray
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MarkingTrayController
	{
		#region instance members
		private readonly DataManager dataManager;
		private readonly bool isChangeSelectorAvailable;
		private readonly Visualization plot;
		/// <summary>
		/// May be null; the Properties item is then left out.
		/// </summary>
		private readonly Action<PropertyContext> showPropertiesCallback;
		#endregion

		#region construction
		public MarkingTrayController(Visualization plot, Action<PropertyContext> showPropertiesCallback)
		{
			Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;
			this.showPropertiesCallback = showPropertiesCallback;
			this.dataManager = this.plot.Context.GetService<DataManager>();
			LicenseManager lm = this.plot.Context.GetService<LicenseManager>();
			isChangeSelectorAvailable = lm.IsEnabled(LicensedFeatures.SimpleVisualizationProperties) ||
										lm.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties) ||
										lm.IsEnabled(LicensedFeatures.ChangeColumnSelector);
		}
		#endregion

		#region public methods

		/// <summary>
		/// Populates the provided ContextMenuStrip with the contents of the context menu for the Marking tray.
		/// </summary>
		public void PopulateContextMenu(ContextMenuStrip contextMenu)
		{
			if (isChangeSelectorAvailable)
			{
				ToolStripMenuItem newMarkingItem = new ToolStripMenuItem(Properties.Resources.MarkingTrayControlContextNewMarking);
				newMarkingItem.Click += NewMarkingItemClick;
				contextMenu.Items.Add(newMarkingItem);

				// The Properties item needs both a callback and the
				// AdvancedVisualizationProperties feature.
				if (showPropertiesCallback != null && this.IsLicensedToChangeProperties())
				{
					ToolStripMenuItem propertiesItem = new ToolStripMenuItem(Properties.Resources.PropertiesContextMenuItem);
					propertiesItem.Click += MenuPropertiesClick;
					contextMenu.Items.Add(propertiesItem);
				}
			}
		}

		/// <summary>
		/// Populates the provided ContextMenuStrip with the contents of the dropdown menu for the Marking tray.
		/// </summary>
		public void PopulateDropDownMenu(ContextMenuStrip contextMenu)
		{
			// The "none" item has no Tag, so clicking it yields a null marking and clears the
			// reference.
			ToolStripMenuItem item = new ToolStripMenuItem(Properties.Resources.NoneString);
			item.Click += DropDownMenuItemClick;
			item.Checked = plot.Data.MarkingReference == null;
			contextMenu.Items.Add(item);

			foreach (DataMarkingSelection marking in dataManager.Markings)
			{
				ToolStripMenuItem markingItem = new ToolStripMenuItem(marking.Name) {Tag = marking};
				markingItem.Click += DropDownMenuItemClick;
				markingItem.Checked = marking == plot.Data.MarkingReference;
				contextMenu.Items.Add(markingItem);
			}
		}
		#endregion

		#region action event handlers
		private void DropDownMenuItemClick(object sender, EventArgs e)
		{
			DataMarkingSelection marking = ((ToolStripMenuItem)sender).Tag as DataMarkingSelection;
			// The reference is assigned only when the choice differs from the current marking.
			if (marking != this.plot.Data.MarkingReference)
			{
				this.plot.Data.MarkingReference = marking;
			}
		}

		private bool IsLicensedToChangeProperties()
		{
			return this.plot.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.AdvancedVisualizationProperties);
		}

		private void MenuPropertiesClick(object sender, EventArgs e)
		{
			if (showPropertiesCallback != null)
			{
				showPropertiesCallback(new PropertyContext(this.plot.Data));
			}
		}

		private void NewMarkingItemClick(object sender, EventArgs e)
		{
			// Names come from all selections, so the suggested name is unique among them. Colors
			// come from markings only and drive the suggested color.
			List<string> selectionNames = dataManager.AllSelections.Select(selection => selection.Name).ToList();
			List<Color> markingColors = dataManager.Markings.Select(selection => selection.Color).ToList();

			// The dialog opens in Add mode with a suggested color and unique name, the marking
			// palette, and the taken names.
			using (MarkingDialog mrkDialog = new MarkingDialog(MarkingDialog.DialogMode.Add, Elteno.Dxp.Framework.Drawing.ColorPalette.SelectColor(Elteno.Dxp.Framework.Drawing.ColorPalette.MarkingPaletteColors, markingColors), NameString.CreateUniqueName(DataSelectionHelper.MarkingTitleBasic, selectionNames), Elteno.Dxp.Framework.Drawing.ColorPalette.MarkingPaletteColors, selectionNames))
			{
				if (mrkDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					// The new marking gets a GUID identifier, is named and colored, and becomes
					// the plot's marking, all in one transaction.
					dataManager.Transactions.ExecuteTransaction(() =>
					{
						DataMarkingSelection sel = dataManager.Markings.Add(Guid.NewGuid().ToString());
						sel.Name = mrkDialog.MarkingName;
						sel.Color = mrkDialog.MarkingColor;

						plot.Data.MarkingReference = sel;
					});
				}
			}
		}
		#endregion
	}
}
