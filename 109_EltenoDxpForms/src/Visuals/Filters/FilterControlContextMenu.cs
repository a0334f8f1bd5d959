/*
 * Builds and maintains the right-click menu of a filter control. The constructor creates a fixed
 * set of menu items once, wires their Click handlers and adds them to the supplied
 * ContextMenuStrip. UpdateContextMenu is meant to run before each display and decides which items
 * are visible, enabled, checked or retitled. It bases those decisions on the type of the control's
 * own FilterHandle, on the selected filter handles found by walking every table group and subgroup
 * of the container, and on licensed features read from the license manager service. The click
 * handlers change the filter model, often inside a transaction, or open dialogs parented to the
 * owning control, and most of them first check IsAlive because the control can lack a
 * FilterHandle. A static helper separately fills a fixed menu for the filter panel area.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Forms.Visuals.Filters
{
	/// <summary>
	/// Actual context menu for our filter controls.
	/// 
	/// Contains a member for each dynamic menu item to allow for quick update
	/// of the context menu without having to create new instances every time the
	/// menu is shown.
	/// 
	/// Creation: 2008-02-20 Added ToolStripMenuItem "Filter Transformation" for
	///			  merging filters.
	///           2008-02-04 Added ToolStripMenuItem "Organize Filters"
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FilterControlContextMenu : IDisposable
	{
		/// <summary>
		/// Each field holds one menu item for the life of this object, so UpdateContextMenu only
		/// toggles Visible, Enabled, Checked, Text and ToolTipText on them. The parts rebuilt on
		/// every opening are the filter-type drop-down, the group entries inside Move To Group and
		/// the add-in tool items at the end of the strip.
		/// </summary>
		private ToolStripMenuItem filterTypeToolStripMenuItem;
		private ToolStripSeparator toolStripSeparatorFilterType;
		private ToolStripMenuItem deselectAllValuesToolStripMenuItem;
		private ToolStripMenuItem includeAllToolStripMenuItem;
		private ToolStripMenuItem includeNoneToolStripMenuItem;
        /// <summary>
        /// The text of this item flips between a show and a hide caption depending on the list box
        /// filter's current check box mode.
        /// </summary>
        private ToolStripMenuItem toggleListBoxFilterCheckBoxModeToolStripMenuItem;
        private ToolStripMenuItem resetFilterToolStripMenuItem;
		private ToolStripMenuItem resetFiltersToolStripMenuItem;
		private ToolStripMenuItem resetAllFiltersToolStripMenuItem;

		private ToolStripSeparator toolStripSeparatorResetAllFilters;
		/// <summary>
		/// copyToolStripMenuItem1 is shown for one selected filter and copyFiltersToolStripMenuItem
		/// for several. Both use the same click handler, which copies every visible and selected
		/// filter.
		/// </summary>
		private ToolStripMenuItem copyToolStripMenuItem1;
		private ToolStripMenuItem copyFiltersToolStripMenuItem;
		private ToolStripMenuItem renameToolStripMenuItem;
		/// <summary>
		/// This item has no fixed text. UpdateContextMenu chooses the singular or plural caption
		/// from the number of deletable filters.
		/// </summary>
		private ToolStripMenuItem deleteFilterToolStripMenuItem;
		private ToolStripMenuItem formatValuesToolStripMenuItem;
		/// <summary>
		/// Item that merges filters. It is shown only with the MergeData license, and its tooltip
		/// is either a description or the reason the transformation is refused.
		/// </summary>
		private ToolStripMenuItem transformationToolStripMenuItem;
		private ToolStripSeparator toolStripSeparatorRenameFilter;
		private ToolStripMenuItem hideToolStripMenuItem;
		private ToolStripMenuItem hideFiltersToolStripMenuItem;
		/// <summary>
		/// The items with the "1" suffix belong to the Sort Filters And Groups submenu and the
		/// items without it to Sort Filters. Both pairs sort the members of the filter's parent
		/// group.
		/// </summary>
		private ToolStripMenuItem sortFiltersAndGroupsToolStripMenuItem;
		private ToolStripMenuItem ascendingToolStripMenuItem1;
		private ToolStripMenuItem descendingToolStripMenuItem1;
		private ToolStripMenuItem sortFiltersToolStripMenuItem;
		private ToolStripMenuItem ascendingToolStripMenuItem;
		private ToolStripMenuItem descendingToolStripMenuItem;
		private ToolStripSeparator toolStripSeparatorSortFilters;
		private ToolStripMenuItem newGroupToolStripMenuItem;
		private ToolStripMenuItem moveToGroupToolStripMenuItem;
		private ToolStripMenuItem noGroupToolStripMenuItem;
		/// <summary>
		/// toolStripSeparator7 and toolStripSeparator8 mark the range inside the Move To Group
		/// submenu where one entry per subgroup is inserted. Each opening first deletes whatever
		/// lies between them.
		/// </summary>
		private ToolStripSeparator toolStripSeparator7;
		private ToolStripSeparator toolStripSeparator8;
		/// <summary>
		/// This item ends the Move To Group submenu. It creates a group and moves the selection
		/// into it, while newGroupToolStripMenuItem on the main strip only creates the group.
		/// </summary>
		private ToolStripMenuItem newGroupToolStripMenuItem1;
		private ToolStripSeparator toolStripSeparatorMoveToGroup;
		private ToolStripMenuItem insertHierarchyToolStripMenuItem;
		private ToolStripMenuItem editHierarchyToolStripMenuItem;
		private ToolStripMenuItem editCalculatedColumnToolStripMenuItem;
		private ToolStripSeparator toolStripSeparatorEditCalcCol;
		private ToolStripMenuItem organizeFiltersToolStripMenuItem;
		private ToolStripMenuItem applyFilterOrganizationToolStripMenuItem;
		private ToolStripMenuItem propertiesToolStripMenuItem1;
		// hierarchy filters menu
		private ToolStripMenuItem hierarchyFilterSelectAllValuesToolStripMenuItem;
		private ToolStripMenuItem hierarchyFilterDeselectAllValuesToolStripMenuItem;
		/// <summary>
		/// Parent of the four search-result actions. The parent and its children are enabled only
		/// while the hierarchy control reports a search result.
		/// </summary>
		private ToolStripMenuItem hierarchyFilterSearchResultToolStripMenuItem;
		private ToolStripMenuItem hierarchyFilterSearchResultSelectToolStripMenuItem;
		private ToolStripMenuItem hierarchyFilterSearchResultDeselectToolStripMenuItem;
		private ToolStripMenuItem hierarchyFilterSearchResultSelectOthersToolStripMenuItem;
		private ToolStripMenuItem hierarchyFilterSearchResultDeselectOthersToolStripMenuItem;
		private ToolStripMenuItem hierarchyFilterDeselectOtherValuesToolStripMenuItem;
		//--- members supplied by constructor -------------------------------
		// the parent control owns this control
		private readonly Control parentControl;
		/// <summary>
		/// Supplies IsAlive, FilterHandle, the selection helper and the filter panel. For check box
		/// hierarchy filters, UpdateContextMenu and the hierarchy handlers cast it to
		/// ICheckBoxHierarchyFilterControlContextMenuContext, so controls of that filter type must
		/// implement that interface.
		/// </summary>
		private readonly IFilterControlContextMenuContext filterControl;
		/// <summary>
		/// This strip is filled by InitializeContextMenu and later receives the add-in tool items.
		/// Dispose disposes it as well.
		/// </summary>
		private readonly ContextMenuStrip filterContextMenuStrip;
		/// <summary>
		/// True when the menu belongs to a filter panel. The hide, sort, group and organize entries
		/// are only shown in that case.
		/// </summary>
		private readonly bool fromFilterPanel;
		/// <summary>
		/// Passed as text to the filtering scheme properties dialog. It keeps the default Guid
		/// value unless fromFilterPanel was true at construction.
		/// </summary>
		private readonly Guid filterPanelViewId;

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		public FilterControlContextMenu(ContextMenuStrip filterContextMenuStrip,
										Control parentControl,
										IFilterControlContextMenuContext filterControl,
										bool fromFilterPanel,
										Guid filterPanelViewId)
		{
			this.parentControl = parentControl;

			this.filterControl = filterControl;
			this.filterContextMenuStrip = filterContextMenuStrip;

			this.fromFilterPanel = fromFilterPanel;

			// The view id is stored only for menus opened from a filter panel.
			if(fromFilterPanel)
			{
				this.filterPanelViewId = filterPanelViewId;
			}

			// Every item field is assigned during construction, so UpdateContextMenu and Dispose
			// can use the fields without null checks.
			InitializeContextMenu();
		}

		/// <summary>
		/// Creates every fixed item first, then adds the top-level ones to the strip in display
		/// order, then sets name, size, text, handler and tooltip for each item. Submenu children
		/// go into their parent's DropDownItems instead of the strip. The two availability checks
		/// used here return false while IsAlive is false, so their results matter only until
		/// UpdateContextMenu recomputes them.
		/// </summary>
		private void InitializeContextMenu()
		{
			filterTypeToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparatorFilterType = new ToolStripSeparator();
			hierarchyFilterSelectAllValuesToolStripMenuItem = new ToolStripMenuItem();
			hierarchyFilterDeselectAllValuesToolStripMenuItem = new ToolStripMenuItem();
			hierarchyFilterDeselectOtherValuesToolStripMenuItem = new ToolStripMenuItem();
			hierarchyFilterSearchResultToolStripMenuItem = new ToolStripMenuItem();
			hierarchyFilterSearchResultSelectToolStripMenuItem = new ToolStripMenuItem();
			hierarchyFilterSearchResultDeselectToolStripMenuItem = new ToolStripMenuItem();
			hierarchyFilterSearchResultSelectOthersToolStripMenuItem = new ToolStripMenuItem();
			hierarchyFilterSearchResultDeselectOthersToolStripMenuItem = new ToolStripMenuItem();
			deselectAllValuesToolStripMenuItem = new ToolStripMenuItem();
			includeAllToolStripMenuItem = new ToolStripMenuItem();
			includeNoneToolStripMenuItem = new ToolStripMenuItem();
			toggleListBoxFilterCheckBoxModeToolStripMenuItem = new ToolStripMenuItem();
			resetFilterToolStripMenuItem = new ToolStripMenuItem();
			resetFiltersToolStripMenuItem = new ToolStripMenuItem();
			resetAllFiltersToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparatorResetAllFilters = new ToolStripSeparator();
			copyToolStripMenuItem1 = new ToolStripMenuItem();
			copyFiltersToolStripMenuItem = new ToolStripMenuItem();
			renameToolStripMenuItem = new ToolStripMenuItem();
			deleteFilterToolStripMenuItem = new ToolStripMenuItem();
			formatValuesToolStripMenuItem = new ToolStripMenuItem();
			transformationToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparatorRenameFilter = new ToolStripSeparator();
			hideToolStripMenuItem = new ToolStripMenuItem();
			hideFiltersToolStripMenuItem = new ToolStripMenuItem();
			sortFiltersAndGroupsToolStripMenuItem = new ToolStripMenuItem();
			ascendingToolStripMenuItem1 = new ToolStripMenuItem();
			descendingToolStripMenuItem1 = new ToolStripMenuItem();
			sortFiltersToolStripMenuItem = new ToolStripMenuItem();
			ascendingToolStripMenuItem = new ToolStripMenuItem();
			descendingToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparatorSortFilters = new ToolStripSeparator();
			newGroupToolStripMenuItem = new ToolStripMenuItem();
			moveToGroupToolStripMenuItem = new ToolStripMenuItem();
			noGroupToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparator7 = new ToolStripSeparator();
			toolStripSeparator8 = new ToolStripSeparator();
			newGroupToolStripMenuItem1 = new ToolStripMenuItem();
			toolStripSeparatorMoveToGroup = new ToolStripSeparator();
			insertHierarchyToolStripMenuItem = new ToolStripMenuItem();
			editHierarchyToolStripMenuItem = new ToolStripMenuItem();
			editCalculatedColumnToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparatorEditCalcCol = new ToolStripSeparator();
			organizeFiltersToolStripMenuItem = new ToolStripMenuItem();
			applyFilterOrganizationToolStripMenuItem = new ToolStripMenuItem();
			propertiesToolStripMenuItem1 = new ToolStripMenuItem();
			// Layout is suspended while the many items and properties below are applied and
			// resumed with ResumeLayout(false) at the end, so the strip is not laid out again
			// after each change.
			filterContextMenuStrip.SuspendLayout();
			// This array sets the top-to-bottom order of the menu, and separators act only through
			// their position in it. The tool items added later by UpdateContextMenu use Items.Add
			// and so land after the last entry listed here.
			filterContextMenuStrip.Items.AddRange(new ToolStripItem[] { filterTypeToolStripMenuItem, toolStripSeparatorFilterType, hierarchyFilterSelectAllValuesToolStripMenuItem, hierarchyFilterDeselectAllValuesToolStripMenuItem, hierarchyFilterDeselectOtherValuesToolStripMenuItem, hierarchyFilterSearchResultToolStripMenuItem, deselectAllValuesToolStripMenuItem, includeAllToolStripMenuItem, includeNoneToolStripMenuItem, toggleListBoxFilterCheckBoxModeToolStripMenuItem, resetFilterToolStripMenuItem, resetFiltersToolStripMenuItem, resetAllFiltersToolStripMenuItem, toolStripSeparatorResetAllFilters, copyToolStripMenuItem1, copyFiltersToolStripMenuItem, renameToolStripMenuItem, deleteFilterToolStripMenuItem, formatValuesToolStripMenuItem, transformationToolStripMenuItem, toolStripSeparatorRenameFilter, hideToolStripMenuItem, hideFiltersToolStripMenuItem, sortFiltersAndGroupsToolStripMenuItem, sortFiltersToolStripMenuItem, toolStripSeparatorSortFilters, newGroupToolStripMenuItem, moveToGroupToolStripMenuItem, toolStripSeparatorMoveToGroup, insertHierarchyToolStripMenuItem, editHierarchyToolStripMenuItem, editCalculatedColumnToolStripMenuItem, toolStripSeparatorEditCalcCol, organizeFiltersToolStripMenuItem, applyFilterOrganizationToolStripMenuItem, propertiesToolStripMenuItem1 });
			// 
			// filterTypeToolStripMenuItem
			// 
			filterTypeToolStripMenuItem.Name = "filterTypeToolStripMenuItem";
			// Top-level items use a width of 234 and height of 22, and top-level separators use
			// 231 by 6. Submenu entries below use narrower widths.
			filterTypeToolStripMenuItem.Size = new Size(234, 22);
			filterTypeToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuFilterType;
			// 
			// toolStripSeparatorFilterType
			// 
			toolStripSeparatorFilterType.Name = "toolStripSeparatorFilterType";
			toolStripSeparatorFilterType.Size = new Size(231, 6);
			// 
			// hierarchyFilterSelectAllValuesToolStripMenuItem
			// 
			hierarchyFilterSelectAllValuesToolStripMenuItem.Name = "hierarchyFilterSelectAllValuesToolStripMenuItem";
			// The hierarchy items are given no Size. UpdateContextMenu shows them only for check
			// box hierarchy filters.
			hierarchyFilterSelectAllValuesToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHierarhyFilterSelectAllValues;
			hierarchyFilterSelectAllValuesToolStripMenuItem.Click += hierarchyFilterSelectAllValuesToolStripMenuItem_Click;
			// 
			// hierarchyFilterDeselectAllValuesToolStripMenuItem
			// 
			hierarchyFilterDeselectAllValuesToolStripMenuItem.Name = "hierarchyFilterDeselectAllValuesToolStripMenuItem";
			hierarchyFilterDeselectAllValuesToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHierarhyFilterDeselectAllValues;
			hierarchyFilterDeselectAllValuesToolStripMenuItem.Click += hierarchyFilterDeselectAllValuesToolStripMenuItem_Click;
			// 
			// hierarchyFilterDeselectOtherValuesToolStripMenuItem
			// 
			hierarchyFilterDeselectOtherValuesToolStripMenuItem.Name = "hierarchyFilterDeselectOtherValuesToolStripMenuItem";
			hierarchyFilterDeselectOtherValuesToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHierarhyFilterDeselectOtherValues;
			hierarchyFilterDeselectOtherValuesToolStripMenuItem.Click += hierarchyFilterDeselectOtherValuesToolStripMenuItem_Click;
			// 
			// hierarchyFilterSearchResultToolStripMenuItem
			// 
			hierarchyFilterSearchResultToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { hierarchyFilterSearchResultSelectToolStripMenuItem, hierarchyFilterSearchResultDeselectToolStripMenuItem, hierarchyFilterSearchResultSelectOthersToolStripMenuItem, hierarchyFilterSearchResultDeselectOthersToolStripMenuItem });
			hierarchyFilterSearchResultToolStripMenuItem.Name = "hierarchyFilterSearchResultToolStripMenuItem";
			hierarchyFilterSearchResultToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHierarhyFilterSearchResult;
			// 
			// hierarchyFilterSearchResultSelectToolStripMenuItem
			// 
			hierarchyFilterSearchResultSelectToolStripMenuItem.Name = "hierarchyFilterSearchResultSelectToolStripMenuItem";
			hierarchyFilterSearchResultSelectToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHierarhyFilterSearchResultSelect;
			hierarchyFilterSearchResultSelectToolStripMenuItem.Click += hierarchyFilterSearchResultSelectToolStripMenuItem_Click;
			// 
			// hierarchyFilterSearchResultDeselectToolStripMenuItem
			// 
			hierarchyFilterSearchResultDeselectToolStripMenuItem.Name = "hierarchyFilterSearchResultDeselectToolStripMenuItem";
			hierarchyFilterSearchResultDeselectToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHierarhyFilterSearchResultDeselect;
			hierarchyFilterSearchResultDeselectToolStripMenuItem.Click += hierarchyFilterSearchResultDeselectToolStripMenuItem_Click;
			// 
			// hierarchyFilterSearchResultSelectOthersToolStripMenuItem
			// 
			hierarchyFilterSearchResultSelectOthersToolStripMenuItem.Name = "hierarchyFilterSearchResultSelectOthersToolStripMenuItem";
			hierarchyFilterSearchResultSelectOthersToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHierarhyFilterSearchResultSelectOthers;
			hierarchyFilterSearchResultSelectOthersToolStripMenuItem.Click += hierarchyFilterSearchResultSelectOthersToolStripMenuItem_Click;
			// 
			// hierarchyFilterSearchResultDeselectOthersToolStripMenuItem
			// 
			hierarchyFilterSearchResultDeselectOthersToolStripMenuItem.Name = "hierarchyFilterSearchResultDeselectOthersToolStripMenuItem";
			hierarchyFilterSearchResultDeselectOthersToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHierarhyFilterSearchResultDeselectOthers;
			hierarchyFilterSearchResultDeselectOthersToolStripMenuItem.Click += hierarchyFilterSearchResultDeselectOthersToolStripMenuItem_Click;
			// 
			// includeAllToolStripMenuItem
			// 
			includeAllToolStripMenuItem.Name = "includeAllToolStripMenuItem";
			includeAllToolStripMenuItem.Size = new Size(234, 22);
			// The caption is the same for every filter type. The tooltip is set per opening, to a
			// description for single-value filters and to none for list box filters.
			includeAllToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuShowAll;
			includeAllToolStripMenuItem.Click += includeAllToolStripMenuItem_Click;
			// AutoToolTip is turned off so ToolStrip does not show the item text as a tooltip when
			// ToolTipText is empty.
			includeAllToolStripMenuItem.AutoToolTip = false;
			// 
			// includeNoneToolStripMenuItem
			// 
			includeNoneToolStripMenuItem.Name = "includeNoneToolStripMenuItem";
			includeNoneToolStripMenuItem.Size = new Size(234, 22);
			includeNoneToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuShowNone;
			includeNoneToolStripMenuItem.Click += includeNoneToolStripMenuItem_Click;
			includeNoneToolStripMenuItem.AutoToolTip = false;
			// Include None applies only to single-value filters, so its tooltip is set once here
			// and never changed.
			includeNoneToolStripMenuItem.ToolTipText = Elteno.Dxp.Application.Properties.Resources.FilterContextMenu_InlcudeNoneDescription;
			// 
			// deselectAllValuesToolStripMenuItem
			// 
			deselectAllValuesToolStripMenuItem.Name = "deselectAllValuesToolStripMenuItem";
			deselectAllValuesToolStripMenuItem.Size = new Size(234, 22);
			deselectAllValuesToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuDeselectAllValues;
			deselectAllValuesToolStripMenuItem.Click += deselectAllValuesToolStripMenuItem_Click;
			// 
			// toggleListBoxFilterCheckBoxModeToolStripMenuItem
			// 
			toggleListBoxFilterCheckBoxModeToolStripMenuItem.Name = "toggleListBoxFilterCheckBoxModeToolStripMenuItem";
			toggleListBoxFilterCheckBoxModeToolStripMenuItem.Size = new Size(234, 22);
			// This is only the starting caption. UpdateContextMenu switches to the hide caption
			// when check box mode is already on.
			toggleListBoxFilterCheckBoxModeToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuListBoxFilterShowCheckBoxes; 
			toggleListBoxFilterCheckBoxModeToolStripMenuItem.Click += toggleListBoxFilterCheckBoxModeToolStripMenuItem_Click;
			// 
			// resetFilterToolStripMenuItem
			// 
			resetFilterToolStripMenuItem.Name = "resetFilterToolStripMenuItem";
			resetFilterToolStripMenuItem.Size = new Size(234, 22);
			resetFilterToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuResetFilter;
			resetFilterToolStripMenuItem.Click += resetFilterToolStripMenuItem_Click;
			// This default tooltip explains that a filter cannot be reset. UpdateContextMenu
			// clears it whenever any selected filter can be reset.
			resetFilterToolStripMenuItem.ToolTipText = Elteno.Dxp.Application.Properties.Resources.FilterContextMenu_CanNotBeReset;

            // 
            // resetFiltersToolStripMenuItem
            // 
            resetFiltersToolStripMenuItem.Name = "resetFiltersToolStripMenuItem";
            resetFiltersToolStripMenuItem.Size = new Size(234, 22);
            resetFiltersToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuResetFilters;
			resetFiltersToolStripMenuItem.Click += resetFiltersToolStripMenuItem_Click;

			// 
			// resetAllFiltersToolStripMenuItem
			// 
			resetAllFiltersToolStripMenuItem.Image = Properties.Resources.Reset;
			resetAllFiltersToolStripMenuItem.Name = "resetAllFiltersToolStripMenuItem";
			resetAllFiltersToolStripMenuItem.Size = new Size(234, 22);
			resetAllFiltersToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuResetAllFilters;
			// Reset All works on the whole filtering scheme, not on the selection. For that reason
			// UpdateContextMenu leaves it enabled at every opening.
			resetAllFiltersToolStripMenuItem.Click += resetAllFiltersToolStripMenuItem_Click;
			//
			// toolStripSeparatorResetAllFilters
			// 
			toolStripSeparatorResetAllFilters.Name = "toolStripSeparatorResetAllFilters";
			toolStripSeparatorResetAllFilters.Size = new Size(231, 6);
			// 
			// copyToolStripMenuItem1
			// 
			copyToolStripMenuItem1.Image = Properties.Resources.Copy;
			copyToolStripMenuItem1.Name = "copyToolStripMenuItem1";
			copyToolStripMenuItem1.Size = new Size(234, 22);
			copyToolStripMenuItem1.Text = Properties.Resources.FilterControlContextMenuCopy;
			// This item uses the same handler as copyFiltersToolStripMenuItem, so clicking either
			// copies all visible and selected filters.
			copyToolStripMenuItem1.Click += copyFiltersToolStripMenuItem_Click;
			// 
			// copyFiltersToolStripMenuItem
			// 
			copyFiltersToolStripMenuItem.Image = Properties.Resources.Copy;
			copyFiltersToolStripMenuItem.Name = "copyFiltersToolStripMenuItem";
			copyFiltersToolStripMenuItem.Size = new Size(234, 22);
			copyFiltersToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuCopyFilters;
			copyFiltersToolStripMenuItem.Click += copyFiltersToolStripMenuItem_Click;
            // 
            // renameToolStripMenuItem
            // 
            renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            renameToolStripMenuItem.Size = new Size(234, 22);
            renameToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuRename;
            renameToolStripMenuItem.Click += renameToolStripMenuItem_Click;
			// 
            // deleteFilterToolStripMenuItem
            // 
            deleteFilterToolStripMenuItem.Name = "deleteFilterToolStripMenuItem";
            deleteFilterToolStripMenuItem.Size = new Size(234, 22);
            // The Text is assigned in UpdateContextMenu, where the caption is chosen from the
            // count of filters whose table does not auto-create filters.
            deleteFilterToolStripMenuItem.Click += deleteFilterToolStripMenuItem_Click;
            // 
            // formatValuesToolStripMenuItem
            // 
            formatValuesToolStripMenuItem.Name = "formatValuesToolStripMenuItem";
            formatValuesToolStripMenuItem.Size = new Size(234, 22);
            formatValuesToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuFormatValues;
            formatValuesToolStripMenuItem.Click += formatValuesToolStripMenuItem_Click;
			// 
			// transformationToolStripMenuItem
			// 
			transformationToolStripMenuItem.Name = "transformationToolStripMenuItem";
			transformationToolStripMenuItem.Size = new Size(234, 22);
			transformationToolStripMenuItem.Text = Properties.Resources.AddFilterTransformation_FilterContextMenuText;
			transformationToolStripMenuItem.Click += transformationToolStripMenuItem_Click;
			transformationToolStripMenuItem.AutoToolTip = false;
			// 
			// toolStripSeparatorRenameFilter
			// 
			toolStripSeparatorRenameFilter.Name = "toolStripSeparatorRenameFilter";
			toolStripSeparatorRenameFilter.Size = new Size(231, 6);
			// 
			// hideToolStripMenuItem
			// 
			hideToolStripMenuItem.Name = "hideToolStripMenuItem";
			hideToolStripMenuItem.Size = new Size(234, 22);
			hideToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHideFilter;
			// Hides only the control's own filter. Hide Filters handles the multi-selection case.
			hideToolStripMenuItem.Click += hideToolStripMenuItem1_Click;
			// 
			// hideFiltersToolStripMenuItem
			// 
			hideFiltersToolStripMenuItem.Name = "hideFiltersToolStripMenuItem";
			hideFiltersToolStripMenuItem.Size = new Size(234, 22);
			hideFiltersToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuHideFilters;
			hideFiltersToolStripMenuItem.Click += hideFiltersToolStripMenuItem_Click;
			// 
            // sortFiltersAndGroupsToolStripMenuItem
            // 
            sortFiltersAndGroupsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { ascendingToolStripMenuItem1, descendingToolStripMenuItem1 });
			sortFiltersAndGroupsToolStripMenuItem.Name = "sortFiltersAndGroupsToolStripMenuItem";
			sortFiltersAndGroupsToolStripMenuItem.Size = new Size(234, 22);
            sortFiltersAndGroupsToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuSortFiltersAndGroups;
			// 
            // ascendingToolStripMenuItem1
            // 
            ascendingToolStripMenuItem1.Name = "ascendingToolStripMenuItem1";
            ascendingToolStripMenuItem1.Size = new Size(136, 22);
            ascendingToolStripMenuItem1.Text = Properties.Resources.FilterControlContextMenuAscending;
            ascendingToolStripMenuItem1.Click += ascendingToolStripMenuItem1_Click;
            // 
            // descendingToolStripMenuItem1
            // 
            descendingToolStripMenuItem1.Name = "descendingToolStripMenuItem1";
            descendingToolStripMenuItem1.Size = new Size(136, 22);
            descendingToolStripMenuItem1.Text = Properties.Resources.FilterControlContextMenuDescending;
            descendingToolStripMenuItem1.Click += descendingToolStripMenuItem1_Click;
			// 
			// sortFiltersToolStripMenuItem
			// 
			sortFiltersToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { ascendingToolStripMenuItem, descendingToolStripMenuItem });
			sortFiltersToolStripMenuItem.Name = "sortFiltersToolStripMenuItem";
			sortFiltersToolStripMenuItem.Size = new Size(234, 22);
            sortFiltersToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuSortFilters;
			// 
			// ascendingToolStripMenuItem
			// 
			ascendingToolStripMenuItem.Name = "ascendingToolStripMenuItem";
			ascendingToolStripMenuItem.Size = new Size(136, 22);
            ascendingToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuAscending;
			ascendingToolStripMenuItem.Click += ascendingToolStripMenuItem_Click;
			// 
			// descendingToolStripMenuItem
			// 
			descendingToolStripMenuItem.Name = "descendingToolStripMenuItem";
			descendingToolStripMenuItem.Size = new Size(136, 22);
            descendingToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuDescending;
			descendingToolStripMenuItem.Click += descendingToolStripMenuItem_Click;
			// 
			// toolStripSeparatorSortFilters
			// 
			toolStripSeparatorSortFilters.Name = "toolStripSeparatorSortFilters";
			toolStripSeparatorSortFilters.Size = new Size(231, 6);
			// 
			// newGroupToolStripMenuItem
            // 
            newGroupToolStripMenuItem.Name = "newGroupToolStripMenuItem";
            newGroupToolStripMenuItem.Size = new Size(234, 22);
            newGroupToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuNewGroup;
            newGroupToolStripMenuItem.Click += newGroupToolStripMenuItem_Click;
			// 
			// moveToGroupToolStripMenuItem
			// 
			moveToGroupToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { noGroupToolStripMenuItem, toolStripSeparator7, toolStripSeparator8, newGroupToolStripMenuItem1 });
			moveToGroupToolStripMenuItem.Name = "moveToGroupToolStripMenuItem";
			moveToGroupToolStripMenuItem.Size = new Size(234, 22);
			moveToGroupToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuMoveToGroup;
			// 
			// noGroupToolStripMenuItem
			// 
			noGroupToolStripMenuItem.Name = "noGroupToolStripMenuItem";
			noGroupToolStripMenuItem.Size = new Size(143, 22);
			noGroupToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuNoGroup;
			noGroupToolStripMenuItem.Click += noGroupToolStripMenuItem_Click;
			// 
			// toolStripSeparator7
			// 
			toolStripSeparator7.Name = "toolStripSeparator7";
			toolStripSeparator7.Size = new Size(140, 6);
			// 
			// toolStripSeparator8
			// 
			toolStripSeparator8.Name = "toolStripSeparator8";
			toolStripSeparator8.Size = new Size(140, 6);
			// 
			// newGroupToolStripMenuItem1
			// 
			newGroupToolStripMenuItem1.Name = "newGroupToolStripMenuItem1";
			newGroupToolStripMenuItem1.Size = new Size(143, 22);
			newGroupToolStripMenuItem1.Text = Properties.Resources.FilterControlContextMenuNewGroup;
			// Unlike the top-level New Group item, this one also moves the selected filters into
			// the created group, inside one transaction.
			newGroupToolStripMenuItem1.Click += newGroupToolStripMenuItem1_Click;
			// 
			// toolStripSeparatorMoveToGroup
			// 
			toolStripSeparatorMoveToGroup.Name = "toolStripSeparatorMoveToGroup";
			toolStripSeparatorMoveToGroup.Size = new Size(231, 6);
			// 
			// insertHierarchyToolStripMenuItem
			// 
			insertHierarchyToolStripMenuItem.Name = "insertHierarchyToolStripMenuItem";
			insertHierarchyToolStripMenuItem.Size = new Size(234, 22);
			insertHierarchyToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuInsertHierarchy;
			insertHierarchyToolStripMenuItem.Click += insertHierarchyToolStripMenuItem_Click;
			// This is evaluated at construction, and both Visible and Enabled are recomputed each
			// time the menu opens.
			insertHierarchyToolStripMenuItem.Enabled = IsInsertHierarchyColumnAvailable();
			// 
			// editHierarchyToolStripMenuItem
			// 
			editHierarchyToolStripMenuItem.Name = "editHierarchyToolStripMenuItem";
			editHierarchyToolStripMenuItem.Size = new Size(234, 22);
			editHierarchyToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuEditHierarchy;
			editHierarchyToolStripMenuItem.Click += editHierarchyToolStripMenuItem_Click;
			// As with insert hierarchy, Enabled is recomputed each time the menu opens.
			editHierarchyToolStripMenuItem.Enabled = IsInsertHierarchyColumnAvailable();
			// 
			// editCalculatedColumnToolStripMenuItem
			// 
			editCalculatedColumnToolStripMenuItem.Name = "editCalculatedColumnToolStripMenuItem";
			editCalculatedColumnToolStripMenuItem.Size = new Size(234, 22);
			editCalculatedColumnToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuEditCalculatedColumn;
			editCalculatedColumnToolStripMenuItem.Click += editCalculatedColumnToolStripMenuItem_Click;
			// 
			// toolStripSeparatorEditCalcCol
			// 
			toolStripSeparatorEditCalcCol.Name = "toolStripSeparatorEditCalcCol";
			toolStripSeparatorEditCalcCol.Size = new Size(231, 6);
			// 
			//organizeFiltersToolStripMenuItem
            // 
            organizeFiltersToolStripMenuItem.Name = "organizeFiltersToolStripMenuItem";
            organizeFiltersToolStripMenuItem.Size = new Size(234, 22);
            organizeFiltersToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuOrganizeFilters;
            organizeFiltersToolStripMenuItem.Click += organizeFiltersToolStripMenuItem_Click;

			// 
			//applyFilterOrganizationToolStripMenuItem
            // 
            applyFilterOrganizationToolStripMenuItem.Name = "applyFilterOrganizationToolStripMenuItem";
            applyFilterOrganizationToolStripMenuItem.Size = new Size(234, 22);
            applyFilterOrganizationToolStripMenuItem.Text = Properties.Resources.FilterControlContextMenuApplyFilterOrganization;
            // Whether this item is enabled depends on the page count of the document, which
            // UpdateContextMenu re-reads on every opening.
            applyFilterOrganizationToolStripMenuItem.Click += applyFilterOrganizationToolStripMenuItem_Click;
			// 
            // propertiesToolStripMenuItem1
            // 
            propertiesToolStripMenuItem1.Name = "propertiesToolStripMenuItem1";
			propertiesToolStripMenuItem1.Size = new Size(234, 22);
            propertiesToolStripMenuItem1.Text = Properties.Resources.FilterControlContextMenuFilteringSchemeProperties;
			propertiesToolStripMenuItem1.Click += propertiesToolStripMenuItem1_Click;
			// Matches SuspendLayout at the top. false applies pending layout without forcing it
			// immediately.
			filterContextMenuStrip.ResumeLayout(false);
		}

		/// <summary>
		/// The license manager is looked up from the FilterHandle's context on every access, so it
		/// can only be read while the control is alive. That is why each availability check below
		/// tests IsAlive first.
		/// </summary>
		private Elteno.Dxp.Framework.License.LicenseManager LicenseManager
		{
			get { return FilterHandle.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>(); }
		}

		/// <summary>
		/// Gate for the advanced filter panel entries. When it is false, UpdateContextMenu hides
		/// rename, delete, hide, grouping, sorting, hierarchy, properties and organize entries
		/// whatever the selection is.
		/// </summary>
		public bool IsAdvancedPropertiesAvailable()
		{
			if (!IsAlive)
				return false;

			return LicenseManager.IsEnabled(LicensedFeatures.AdvancedFilterPanelProperties);
		}

		/// <summary>
		/// Gate for Format Values.
		/// </summary>
		private bool IsSimpleDataPropertiesAvailable()
		{
			if (!IsAlive)
				return false;

			return LicenseManager.IsEnabled(LicensedFeatures.SimpleDataProperties);
		}

		/// <summary>
		/// True when either advanced or simple filter panel properties are licensed. The
		/// alternative filter types are only listed when this is true.
		/// </summary>
		private bool IsPropertiesAvailable()
		{
			if (!IsAlive)
				return false;

			return IsAdvancedPropertiesAvailable() || LicenseManager.IsEnabled(LicensedFeatures.SimpleFilterPanelProperties);
		}

		/// <summary>
		/// Gate for the filter-type entry and its separator. UpdateContextMenu applies it after the
		/// list has been built, so it can still hide a populated list.
		/// </summary>
		private bool IsSimpleFilterPanelPropertiesAvailable()
		{
			if (!IsAlive)
				return false;

			return LicenseManager.IsEnabled(LicensedFeatures.SimpleFilterPanelProperties);
		}

		/// <summary>
		/// Copy entries require the data export license.
		/// </summary>
		private bool IsCopyAvailable()
		{
			if (!IsAlive)
				return false;

			return LicenseManager.IsEnabled(LicensedFeatures.ExportData);
		}

		/// <summary>
		/// Gate for editing calculated columns. Without it the edit item is hidden even for
		/// calculated columns.
		/// </summary>
		private bool IsInsertNewColumnAvailable()
		{
			if (!IsAlive)
				return false;

			return LicenseManager.IsEnabled(LicensedFeatures.InsertNewColumn);
		}

		/// <summary>
		/// Requires all three conditions: the owning control is a MainForm, that form is in author
		/// mode, and advanced data properties are licensed. Any other parent control makes the
		/// result false.
		/// </summary>
		private bool IsInsertHierarchyColumnAvailable()
		{
			if (!IsAlive)
				return false;

			MainForm mainForm = parentControl as MainForm;
			if(mainForm == null)
				return false;

			return mainForm.IsInAuthorMode && LicenseManager.IsEnabled(LicensedFeatures.AdvancedDataProperties);
		}


		/// <summary> 
		/// This function is called prior to the assoiciated ContextMenuStrip control
		/// will display a context menu and gives an opportunity 
		/// to arrange context menu for proper display
		/// </summary>
		public void UpdateContextMenu(CancelEventArgs e)
		{
			// A control without a FilterHandle leaves the menu exactly as it was and does not
			// cancel the opening.
			if (!IsAlive)
				return;

			// Starts as true, so an empty selection still counts as one group and the menu opens.
			// Example: visible selected handles in table groups A, A, B give A, then a match, then
			// a mismatch on B, which sets this to false and ends the loop.
			bool sameParentGroup = true;

			// check if the filter(s) is in the same group -------------------
			TableGroup parentGroup = null;
			foreach(FilterHandle filterHandle in ListVisibleAndSelectedFiltersHandles())
			{
				if(parentGroup == null)
				{
					// Each handle is cast to FilterGroupItem to read the table group it belongs
					// to.
					parentGroup = ((FilterGroupItem)filterHandle).TableGroup;
				}
				else if(parentGroup != ((FilterGroupItem)filterHandle).TableGroup)
				{
					// different groups
					sameParentGroup = false;
					break;
				}
			}

			// Setting e.Cancel stops the strip from opening. No other part of this method is
			// evaluated for a mixed selection.
			if(!sameParentGroup)
			{
				// do not show menu when the selected filters are in different table groups
				e.Cancel = true;
				return;
			}

			// ---------------------------------------------------------------
			// Get all selected filters
			// ---------------------------------------------------------------
			List<Filter> selectedFilters = new List<Filter>(ListSelectedFilters());

			// ---------------------------------------------------------------
			// Where should reset be enabled?
			// ---------------------------------------------------------------
			bool resettable = FilterPanel.IsAnyFilterModified(selectedFilters);
			// The single and multi reset items need both flags to be enabled. Example: one
			// modified filter that cannot be reset plus one unmodified filter that can gives
			// resettable and canBeReset both true, so reset is offered and the handler later
			// reports the filter it skipped.
			bool canBeReset = selectedFilters.Any(fh => fh.CanBeReset);

			// ---------------------------------------------------------------
			// Some filter types only relevant for single selection
			// ---------------------------------------------------------------
			int selectedCount = selectedFilters.Count;

			// With nothing selected, both flags are false, so the single-filter and multi-filter
			// entries are all hidden even though the type flags below still describe the control's
			// own filter.
			bool singleFilter = (selectedCount == 1);
			bool multiFilter = (selectedCount > 1);

			// These type flags come from the control's own FilterHandle, not from the selection.
			// That is why most type-specific items also require singleFilter.
			bool isCheckBoxFilter = (FilterHandle.FilterReference.TypeId == FilterTypeIdentifiers.CheckBoxFilter);
			bool isListBoxFilter = (FilterHandle.FilterReference.TypeId == FilterTypeIdentifiers.ListBoxFilter);
			bool isCheckBoxHierarchyFilter = (FilterHandle.FilterReference.TypeId == FilterTypeIdentifiers.CheckBoxHierarchyFilter);
			// Radio button filters and item filters are treated together as single-value filters
			// for the Include All and Include None entries.
			bool isSingleValueFilter = (FilterHandle.FilterReference.TypeId == FilterTypeIdentifiers.RadioButtonFilter ||
										FilterHandle.FilterReference.TypeId == FilterTypeIdentifiers.ItemFilter);

			// for any filter except the CheckBoxHierarchyFilter
			bool showEditingTools = singleFilter && isCheckBoxHierarchyFilter == false;

			bool isScriptColumn = false;

			// The null check covers filters that are not column filters. Only a calculated column,
			// not a result column, marks the filter as scripted for visibility.
			ColumnFilter columnFilter = FilterHandle.FilterReference.As<ColumnFilter>();
			if ((selectedCount == 1) && (columnFilter != null))
			{
				isScriptColumn = (columnFilter.DataColumnReference.Properties.ColumnType == DataColumnType.Calculated);
			}

			// Check whether the filter is a direct member of its table group
			bool isInTableGroup = false;
			// A filter found directly in its table group's FilterHandles gets Sort Filters And
			// Groups. A filter inside a subgroup gets Sort Filters instead.
			if (selectedCount == 1)
			{
				foreach (FilterHandle fh in ((FilterGroup)((FilterGroupItem)FilterHandle).TableGroup).FilterHandles)
				{
					if (fh == FilterHandle)
					{
						isInTableGroup = true;
						break;
					}
				}
			}


			// ---------------------------------------------------------------
            // Set up the first group: Reset
			// ---------------------------------------------------------------
            resetAllFiltersToolStripMenuItem.Enabled = true;
			// Reset All stays enabled because it acts on the whole scheme. The two selection reset
			// items share one condition.
			resetFiltersToolStripMenuItem.Enabled = resettable && canBeReset;
			resetFilterToolStripMenuItem.Enabled = resettable && canBeReset;
			// When at least one selected filter can be reset, the explanatory tooltip is removed.
			if (canBeReset)
				resetFilterToolStripMenuItem.ToolTipText = null;
			else
				resetFilterToolStripMenuItem.ToolTipText = Elteno.Dxp.Application.Properties.Resources.FilterContextMenu_CanNotBeReset;

            string denyReason = null;
			// Without MergeData the item is hidden. With it, the item is visible and either
			// enabled with a description tooltip or disabled with the deny reason returned by
			// CanCreateFilterTransformation as its tooltip.
			if (LicenseManager.IsEnabled(LicensedFeatures.MergeData))
			{
				transformationToolStripMenuItem.Visible = true;
				
                if (FilterPanel.CanCreateFilterTransformation(selectedFilters, out denyReason))    
				{
					transformationToolStripMenuItem.Enabled = true;
					transformationToolStripMenuItem.ToolTipText = Elteno.Dxp.Application.Properties.Resources.CreateFilterTransformation_DescriptionToolTip;
				}
				else
				{
					transformationToolStripMenuItem.Enabled = false;
					transformationToolStripMenuItem.ToolTipText = denyReason;
				}
			}
			else
			{
				transformationToolStripMenuItem.Visible = false;
			}


			// Exactly one of the two selection reset items is visible for a non-empty selection,
			// and neither is visible when the selection is empty.
			resetFilterToolStripMenuItem.Visible = singleFilter;
			resetFiltersToolStripMenuItem.Visible = multiFilter;

			if (isCheckBoxHierarchyFilter)
			{
				hierarchyFilterSelectAllValuesToolStripMenuItem.Visible = true;
				hierarchyFilterDeselectAllValuesToolStripMenuItem.Visible = true;
				hierarchyFilterDeselectOtherValuesToolStripMenuItem.Visible = true;
				hierarchyFilterSearchResultToolStripMenuItem.Visible = true;
				hierarchyFilterSearchResultSelectToolStripMenuItem.Visible = true;
				hierarchyFilterSearchResultDeselectToolStripMenuItem.Visible = true;
				hierarchyFilterSearchResultSelectOthersToolStripMenuItem.Visible = true;
				hierarchyFilterSearchResultDeselectOthersToolStripMenuItem.Visible = true;
				// HasSelectedValue gates Deselect Other Values, and HasSearchResult gates the
				// search-result submenu and its children. Select All and Deselect All are not
				// disabled by this code.
				ICheckBoxHierarchyFilterControlContextMenuContext hierarchyFilterControl = (ICheckBoxHierarchyFilterControlContextMenuContext)filterControl;
				bool hasSelectedValue = hierarchyFilterControl.HasSelectedValue;
				hierarchyFilterDeselectOtherValuesToolStripMenuItem.Enabled = hasSelectedValue;
				bool hasSearchResult = hierarchyFilterControl.HasSearchResult;
				hierarchyFilterSearchResultToolStripMenuItem.Enabled = hasSearchResult;
				hierarchyFilterSearchResultSelectToolStripMenuItem.Enabled = hasSearchResult;
				hierarchyFilterSearchResultDeselectToolStripMenuItem.Enabled = hasSearchResult;
				hierarchyFilterSearchResultSelectOthersToolStripMenuItem.Enabled = hasSearchResult;
				hierarchyFilterSearchResultDeselectOthersToolStripMenuItem.Enabled = hasSearchResult;
			}
			else
			{
				// For every other filter type the whole hierarchy block is hidden.
				hierarchyFilterSelectAllValuesToolStripMenuItem.Visible = false;
				hierarchyFilterDeselectAllValuesToolStripMenuItem.Visible = false;
				hierarchyFilterDeselectOtherValuesToolStripMenuItem.Visible = false;
				hierarchyFilterSearchResultToolStripMenuItem.Visible = false;
				hierarchyFilterSearchResultSelectToolStripMenuItem.Visible = false;
				hierarchyFilterSearchResultDeselectToolStripMenuItem.Visible = false;
				hierarchyFilterSearchResultSelectOthersToolStripMenuItem.Visible = false;
				hierarchyFilterSearchResultDeselectOthersToolStripMenuItem.Visible = false;
			}

			// ---------------------------------------------------------------
			//  Filter specifics
			// ---------------------------------------------------------------
			deselectAllValuesToolStripMenuItem.Visible = singleFilter && isCheckBoxFilter;

			// The as-casts give null for other filter types. The Checked chain reads AllowAll for
			// a single-value filter, otherwise ShowAll for a list box filter, otherwise false.
			var singleValueFilter = FilterHandle.FilterReference.FilterBase as SingleValueColumnFilter;
			var listBoxFilter = FilterHandle.FilterReference.FilterBase as ListBoxFilter;
            // Include All appears for one selected single-value or list box filter. Include None
            // appears only for single-value filters.
            includeAllToolStripMenuItem.Visible = singleFilter && (isSingleValueFilter || isListBoxFilter);
			includeAllToolStripMenuItem.Checked = singleValueFilter?.AllowAll ?? listBoxFilter?.ShowAll ?? false;
			includeAllToolStripMenuItem.ToolTipText = isSingleValueFilter ? Elteno.Dxp.Application.Properties.Resources.FilterContextMenu_InlcudeAllDescription : null;
			includeNoneToolStripMenuItem.Visible = (singleFilter && isSingleValueFilter);
			includeNoneToolStripMenuItem.Checked = singleValueFilter?.ShowNone ?? false;
			// The toggle caption reflects the current state: when check box mode is enabled it
			// offers to hide the check boxes, otherwise to show them.
			if (singleFilter && isListBoxFilter)
            {
                toggleListBoxFilterCheckBoxModeToolStripMenuItem.Visible = true;
                toggleListBoxFilterCheckBoxModeToolStripMenuItem.Text = listBoxFilter.CheckBoxModeEnabled
                    ? Properties.Resources.FilterControlContextMenuListBoxFilterHideCheckBoxes
                    : Properties.Resources.FilterControlContextMenuListBoxFilterShowCheckBoxes;
            }
            else
            {
                toggleListBoxFilterCheckBoxModeToolStripMenuItem.Visible = false;
            }

			// ---------------------------------------------------------------
			// Set up group: Edit
			// ---------------------------------------------------------------
			copyToolStripMenuItem1.Visible = singleFilter;
			renameToolStripMenuItem.Visible = singleFilter;
			// Hiding is offered only in filter panel menus, with one entry for a single filter and
			// another for several.
			hideToolStripMenuItem.Visible = (singleFilter && fromFilterPanel);

			copyFiltersToolStripMenuItem.Visible = multiFilter;
			hideFiltersToolStripMenuItem.Visible = (multiFilter && fromFilterPanel);



			// ---------------------------------------------------------------
			// Set up group: Sorting, Insert columns/hierarchies and Scripting
			// ---------------------------------------------------------------
			insertHierarchyToolStripMenuItem.Visible = !isCheckBoxHierarchyFilter && IsInsertHierarchyColumnAvailable();
			// Enabled is recomputed on each opening because the value set during construction may
			// have been taken before the control was alive. Insert is also kept hidden for check
			// box hierarchy filters.
			insertHierarchyToolStripMenuItem.Enabled = IsInsertHierarchyColumnAvailable();
			editHierarchyToolStripMenuItem.Enabled = IsInsertHierarchyColumnAvailable();
			// The two sort submenus are mutually exclusive. Which one appears depends on whether
			// the filter is a direct table group member.
			sortFiltersToolStripMenuItem.Visible = (singleFilter && !isInTableGroup && fromFilterPanel);
			sortFiltersAndGroupsToolStripMenuItem.Visible = singleFilter && isInTableGroup && fromFilterPanel;

			toolStripSeparatorEditCalcCol.Visible = singleFilter;

			// ---------------------------------------------------------------
			// Set up group: Filter properties
			// ---------------------------------------------------------------
			bool isHierarchyColumn = FilterHandle.GetColumnForFilter(FilterHandle.FilterReference).Values.IsCubeHierarchy;
			// Edit Hierarchy is shown only for one check box hierarchy filter whose column values
			// are not a cube hierarchy, and only when the insert-hierarchy conditions also hold.
			editHierarchyToolStripMenuItem.Visible = singleFilter &&
				isCheckBoxHierarchyFilter &&
				!isHierarchyColumn && IsInsertHierarchyColumnAvailable();

			// Counts the selected filters whose data table does not auto-create filters. Example:
			// three selected filters, one from an auto-creating table, give 2, so Delete shows the
			// plural caption. A count of 0 hides Delete.
			int allowedFilters = selectedFilters.Count(delegate(Filter filter)
			{
				return !filter.DataColumnReference.Context.GetAncestor<DataTable>().AutoCreateFilters;
			});

			if (allowedFilters == 1)
			{
				deleteFilterToolStripMenuItem.Visible = true;
				deleteFilterToolStripMenuItem.Text = Properties.Resources.FilterControl_ContextMenu_DeleteFilter;
			}
			else if (allowedFilters > 1)
			{
				deleteFilterToolStripMenuItem.Visible = true;
				deleteFilterToolStripMenuItem.Text = Properties.Resources.FilterControl_ContextMenu_DeleteFilters;
			}
            else
            {
                deleteFilterToolStripMenuItem.Visible = false;
            }


			// Edit Calculated Column follows isScriptColumn, so it appears only for a single
			// calculated column filter. The license check further down can still hide it.
			editCalculatedColumnToolStripMenuItem.Visible = isScriptColumn;
			formatValuesToolStripMenuItem.Visible = showEditingTools;


			// ---------------------------------------------------------------
			// Prepare filter type menu items
			// ---------------------------------------------------------------
			filterTypeToolStripMenuItem.DropDownItems.Clear();
			// The alternative filter-type list is rebuilt on every opening. It is populated only
			// when properties are licensed and a single, non-hierarchy-checkbox filter is
			// selected.
			filterTypeToolStripMenuItem.Visible = showEditingTools;
			toolStripSeparatorFilterType.Visible = showEditingTools;
			if (IsPropertiesAvailable())
			{
				if (showEditingTools)
				{
					// Populate the list with alternative filter types
					FilterRegistry filterRegistry = FilterHandle.Context.GetService<FilterRegistry>();
					// Selected columns are checked against each add-in to decide whether the
					// selection can be converted to that filter type.
					IList<DataColumn> selectedColumns = FilterHandle.Container.SelectedColumns(false);
					int addedItems = 0;
					// One entry is created for each registered add-in except hierarchy add-ins.
					// Checked marks the add-in whose model type equals the current filter's
					// runtime type.
					foreach (IFilterAddIn addin in filterRegistry.Filters)
					{
						// Skip hierarchy filters, as we dont currently support to convert
						// to a hierarchy filter type.
						if (addin is HierarchyFilterAddIn)
							continue;
							
						ToolStripMenuItem item = new ToolStripMenuItem();
						item.Text = addin.ContextMenuName;
						item.Image = addin.GetIcon();
						item.Tag = addin;
						item.Checked = (addin.ModelType == FilterHandle.FilterReference.FilterBase.GetType());
						// Nothing adds a disabled entry, NonHierarchy adds an enabled entry wired
						// to the conversion handler, and SingleHierarchy adds no entry. Insert at
						// addedItems++ keeps the registry order.
						switch (FilterConversionHelper.ColumnsCanBeConvertedTo(selectedColumns, addin))
						{
							case FilterConversionHelper.ConvertibleToMode.Nothing:
								{
									item.Enabled = false;
									filterTypeToolStripMenuItem.DropDownItems.Insert(addedItems++, item);
								}
								break;
							case FilterConversionHelper.ConvertibleToMode.NonHierarchy:
								{
									item.Enabled = true;
									item.Click += filterTypeToolStripMenuItem_Click;
									filterTypeToolStripMenuItem.DropDownItems.Insert(addedItems++, item);
								}
								break;
							case FilterConversionHelper.ConvertibleToMode.SingleHierarchy:
								break; // No need to add the current
						}
					}
				}
				else if (!IsAdvancedPropertiesAvailable())
				{
					toolStripSeparatorFilterType.Visible = false;
				}
			}
			else
			{
				toolStripSeparatorFilterType.Visible = false;
			}


			// ---------------------------------------------------------------
			// Prepare group menu items
			// ---------------------------------------------------------------
			int noGroupToolStripMenuItemIndex = moveToGroupToolStripMenuItem.DropDownItems.IndexOf(toolStripSeparator7);
			// Removes and disposes whatever lies between separator 7 and separator 8 from the
			// previous opening. Example: with [No Group, sep7, A, B, sep8, New Group] the index of
			// sep7 is 1, so index 2 is removed twice until sep8 sits at index 2.
			while (moveToGroupToolStripMenuItem.DropDownItems.IndexOf(toolStripSeparator8) != noGroupToolStripMenuItemIndex + 1)
			{
				ToolStripItem item = moveToGroupToolStripMenuItem.DropDownItems[noGroupToolStripMenuItemIndex + 1];
				moveToGroupToolStripMenuItem.DropDownItems.RemoveAt(noGroupToolStripMenuItemIndex + 1);
				item.Dispose();
			}

			// When multiple filters selected, we've to move all of them to the same group.
			newGroupToolStripMenuItem.Visible = fromFilterPanel;
			// sameParentGroup is always true here because a mixed selection already cancelled the
			// menu, so in practice only fromFilterPanel decides this branch.
			if (sameParentGroup && fromFilterPanel)
			{
				moveToGroupToolStripMenuItem.Visible = true;
				// Show the groups-separator when there is more than one sub group
				toolStripSeparator8.Visible = (((FilterGroupItem)FilterHandle).TableGroup.SubGroups.Count() > 1);
				int insertCounter = 0;
				foreach (FilterGroup filterGroup in ((FilterGroupItem)FilterHandle).TableGroup.SubGroups)
				{
					ToolStripMenuItem item = new ToolStripMenuItem();
					// WinForms menu text treats & as a mnemonic marker, so group names pass
					// through EscapeAmpersands before display.
					item.Text = TextHelper.EscapeAmpersands(filterGroup.Name);
					item.Tag = filterGroup;
					item.Enabled = true;
					item.Click += filterGroupToolStripMenuItem_Click;
					// Entries are inserted right after separator 7 in subgroup order. The Tag
					// keeps the FilterGroup for filterGroupToolStripMenuItem_Click.
					moveToGroupToolStripMenuItem.DropDownItems.Insert(noGroupToolStripMenuItemIndex + 1 + insertCounter, item);
					insertCounter++;
				}
			}
			else
			{
				moveToGroupToolStripMenuItem.Visible = false;
			}

			// ---------------------------------------------------------------
			// Set up group: Filtering Scheme
			// ---------------------------------------------------------------
			// Applying the filter organization is only enabled
			// when the document has more than one page
			organizeFiltersToolStripMenuItem.Visible = fromFilterPanel;

			// Apply Filter Organization needs a Document ancestor with more than one page. Without
			// a document it stays disabled.
			Document document = FilterHandle.Context.GetAncestor<Document>();
			if (document == null)
			{
				applyFilterOrganizationToolStripMenuItem.Enabled = false;
			}
			else
			{
				applyFilterOrganizationToolStripMenuItem.Enabled = (document.PageManager.Pages.Count > 1);
			}
			applyFilterOrganizationToolStripMenuItem.Visible = fromFilterPanel;

			// License gating runs after every selection-based decision, so it overrides visibility
			// set earlier in this method.
			if (!IsAdvancedPropertiesAvailable())
			{
				toolStripSeparatorResetAllFilters.Visible = false;
				copyToolStripMenuItem1.Visible = false;
				renameToolStripMenuItem.Visible = false;
				deleteFilterToolStripMenuItem.Visible = false;
				toolStripSeparatorRenameFilter.Visible = false;
				hideToolStripMenuItem.Visible = false;
				copyFiltersToolStripMenuItem.Visible = false;
				hideFiltersToolStripMenuItem.Visible = false;
				toolStripSeparatorSortFilters.Visible = false;
				insertHierarchyToolStripMenuItem.Visible = false;
				newGroupToolStripMenuItem.Visible = false;
				moveToGroupToolStripMenuItem.Visible = false;
				toolStripSeparatorMoveToGroup.Visible = false;
				sortFiltersToolStripMenuItem.Visible = false;
				toolStripSeparatorEditCalcCol.Visible = false;
				editHierarchyToolStripMenuItem.Visible = false;
				propertiesToolStripMenuItem1.Visible = false;
				organizeFiltersToolStripMenuItem.Visible = false;
				applyFilterOrganizationToolStripMenuItem.Visible = false;
			}

			// Without the insert-new-column license the calculated column editor is hidden even
			// for calculated columns.
			if (!IsInsertNewColumnAvailable())
			{
				editCalculatedColumnToolStripMenuItem.Visible = false;
			}

			if (!IsSimpleDataPropertiesAvailable())
			{
				formatValuesToolStripMenuItem.Visible = false;
			}
			// This hides the filter-type entry even when the list above was populated under the
			// advanced properties license alone.
			if (!IsSimpleFilterPanelPropertiesAvailable())
			{
				filterTypeToolStripMenuItem.Visible = false;
				toolStripSeparatorFilterType.Visible = false;
			}
			// Copy needs the export license in addition to the advanced properties gate above.
			if (!IsCopyAvailable())
			{
				copyToolStripMenuItem1.Visible = false;
				copyFiltersToolStripMenuItem.Visible = false;
			}

			//Context munu under the add-in menu
			IList<ToolStripItem> itemsToRemove = new List<ToolStripItem>(filterContextMenuStrip.Items.Count);
			// Tool items from the previous opening are recognised by their "TOOL" tag, compared
			// without regard to case. They are collected first and removed afterwards because
			// removing from Items while enumerating it would break the enumeration.
			foreach (ToolStripItem item in filterContextMenuStrip.Items)
			{
				if (item.Tag != null && String.Equals("TOOL", item.Tag.ToString(), StringComparison.OrdinalIgnoreCase))
					itemsToRemove.Add(item);
			}
			foreach (ToolStripItem item in itemsToRemove)
			{
				filterContextMenuStrip.Items.Remove(item);
			}

			// Temporary collection owned by the strip but not shown. Two PopulateToolsMenu calls
			// fill it, first with the last flag false and then true, and only afterwards are its
			// items moved onto the strip.
			ToolStripItemCollection customToolsItems = new ToolStripItemCollection(filterContextMenuStrip,
				new ToolStripItem[0]);
			ToolsMenuHelper.PopulateToolsMenu(FilterHandle.FilterReference.Context.GetService<IServiceProvider>(),
			                                  MenuCategory.Default,
			                                  FilterHandle.FilterReference.FilterBase,
			                                  customToolsItems,
			                                  false);
			ToolsMenuHelper.PopulateToolsMenu(FilterHandle.FilterReference.Context.GetService<IServiceProvider>(),
			                                  MenuCategory.Default,
			                                  FilterHandle.FilterReference.FilterBase,
			                                  customToolsItems,
			                                  true);
			// A separator is added only when at least one tool item exists. It and every tool item
			// are tagged "TOOL" so the next opening removes them.
			if (customToolsItems.Count > 0 )
			{
				ToolStripItem separator = new ToolStripSeparator();
				separator.Tag = "TOOL";
				filterContextMenuStrip.Items.Add(separator);
				foreach (ToolStripItem item in customToolsItems)
				{
					item.Tag = "TOOL";
					filterContextMenuStrip.Items.Add(item);
				}
			}

			// Runs after every visibility change and after the tool items are appended, so
			// separator handling sees the final state of the menu.
			ContextMenuUtilities.CleanupSeparators(filterContextMenuStrip);
		}

		/// <summary>
		/// Unchecks all values and turns off IncludeEmpty inside one transaction, so both changes
		/// apply together. A filter that is not a CheckBoxFilter is left untouched.
		/// </summary>
		internal void deselectAllValuesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			CheckBoxFilter checkBoxFilter = FilterHandle.FilterReference.As<CheckBoxFilter>();
			checkBoxFilter?.Transactions.ExecuteTransaction(() =>
			{
				checkBoxFilter.UncheckAll();
				checkBoxFilter.IncludeEmpty = false;
			});
		}

		/// <summary>
		/// For a single-value filter, AllowAll is toggled through the static ToggleAllowAll helper.
		/// For a list box filter, ShowAll is flipped directly. Any other type is ignored.
		/// </summary>
		internal void includeAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			SingleValueColumnFilter singleValuefilter;
			ListBoxFilter listBoxFilter;
			var filterBase = FilterHandle.FilterReference.FilterBase;
			if ((singleValuefilter = filterBase as SingleValueColumnFilter) !=null)
			{
				SingleValueColumnFilter.ToggleAllowAll(singleValuefilter);
			}
			else if ((listBoxFilter = filterBase as ListBoxFilter) != null)
			{
				listBoxFilter.ShowAll = !listBoxFilter.ShowAll;
			}
			
		}

		/// <summary>
		/// Flips ShowNone inside a transaction. Only single-value filters are affected.
		/// </summary>
		internal void includeNoneToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			SingleValueColumnFilter singleValueFilter = FilterHandle.FilterReference.As<SingleValueColumnFilter>();
			singleValueFilter?.Transactions.ExecuteTransaction(() =>
			{
				singleValueFilter.ShowNone = !singleValueFilter.ShowNone;
			});
		}
        /// <summary>
        /// Flips check box mode of a list box filter inside a transaction. UpdateContextMenu reads
        /// the new state for the caption the next time the menu opens.
        /// </summary>
        internal void toggleListBoxFilterCheckBoxModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsAlive)
                return;

            ListBoxFilter listBoxFilter = FilterHandle.FilterReference.As<ListBoxFilter>();
            listBoxFilter?.Transactions.ExecuteTransaction(() =>
            {
                listBoxFilter.CheckBoxModeEnabled = !listBoxFilter.CheckBoxModeEnabled;
            });
        }

		/// <summary>
		/// True if the filterControl has a non-null FilterHandle,
		/// false if the FilterHandle == null.
		/// 
		/// note: FilterHandle is null when the menu is created,
		/// and dynamically when the filter is disposed.
		/// When the FilterHandle is null, we can safely dispose of
		/// the menu.
		/// </summary>
		private bool IsAlive
		{
			get { return filterControl.IsAlive; }
		}

		/// <summary>
		/// Read through filterControl on every access, so it reflects the control's current filter.
		/// It is only used after IsAlive has been checked.
		/// </summary>
		private FilterHandle FilterHandle
		{
			get { return filterControl.FilterHandle; }
		}

		/// <summary>
		/// Acts on the control's own filter, not the whole selection. The action is logged with the
		/// filter's name and type before the reset is performed.
		/// </summary>
		internal void resetFilterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				Filter filter = FilterHandle.FilterReference;
				AnalysisApplication.LogAction(AnalysisAction.ResetFilter, true, filter.Name, filter.TypeId.Name, "FilterPanelContextMenu");
				filter.Reset();
			}
		}

        /// <summary>
        /// All selected filters are reset in one transaction. notify becomes true if any of them
        /// cannot be reset. Example: three filters with one not resettable reset the other two and
        /// show a single notification afterwards.
        /// </summary>
        internal void resetFiltersToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (IsAlive)
			{
				bool notify = false;
				FilterHandle.Transactions.ExecuteTransaction(() =>
				{
					foreach (Filter filter in ListSelectedFilters())
					{
						filter.Reset();
						notify |= !filter.CanBeReset;
					}
				});

				if (notify)
				{
					FilterPanel.NotifyResetIgnored(FilterHandle.Context);
				}
			}
        }

		/// <summary>
		/// Checks every node of the hierarchy inside a transaction. Other filter types are ignored.
		/// </summary>
		private void hierarchyFilterSelectAllValuesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				CheckBoxHierarchyFilter hierarchyFilter = FilterHandle.FilterReference.As<CheckBoxHierarchyFilter>();
				hierarchyFilter?.Transactions.ExecuteTransaction(() =>
				{
					hierarchyFilter.CheckAllNodes();
				});
			}
		}

		/// <summary>
		/// Unchecks every node of the hierarchy inside a transaction.
		/// </summary>
		private void hierarchyFilterDeselectAllValuesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				CheckBoxHierarchyFilter hierarchyFilter = FilterHandle.FilterReference.As<CheckBoxHierarchyFilter>();
				hierarchyFilter?.Transactions.ExecuteTransaction(() =>
				{
					hierarchyFilter.UncheckAllNodes();
				});
			}
		}

		/// <summary>
		/// The remaining hierarchy actions pass straight to the control through the hierarchy
		/// context interface. The control decides which nodes change.
		/// </summary>
		private void hierarchyFilterDeselectOtherValuesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				((ICheckBoxHierarchyFilterControlContextMenuContext) filterControl).DeselectNegatedPath();
			}
		}

		private void hierarchyFilterSearchResultSelectToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				((ICheckBoxHierarchyFilterControlContextMenuContext) filterControl).SelectSearchResult();
			}
		}

		private void hierarchyFilterSearchResultDeselectToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				((ICheckBoxHierarchyFilterControlContextMenuContext) filterControl).DeselectSearchResult();
			}
		}

		private void hierarchyFilterSearchResultSelectOthersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				((ICheckBoxHierarchyFilterControlContextMenuContext) filterControl).SelectNegatedSearchResult();
			}
		}

		private void hierarchyFilterSearchResultDeselectOthersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				((ICheckBoxHierarchyFilterControlContextMenuContext) filterControl).DeselectNegatedSearchResult();
			}
		}

		/// <summary>
		/// Walks ListGroups, so each table group is visited before its subgroups, and yields
		/// selected handles, optionally only visible ones. The results are produced lazily, so
		/// callers that change groups while iterating take a list copy first.
		/// </summary>
		public IEnumerable<FilterHandle> ListSelectedFiltersHandles(bool onlyVisible)
		{
			foreach (FilterGroup group in ListGroups())
			{
				foreach (FilterHandle filterHandle in group.FilterHandles)
				{
					if (onlyVisible)
					{
						if (filterHandle.Visible && filterHandle.Selected)
							yield return filterHandle;
					}
					else
					{
						if (filterHandle.Selected)
							yield return filterHandle;
					}
				}
			}
		}

		/// <summary>
		/// Maps the selected handles to their filters. Hidden filters are included.
		/// </summary>
		private IEnumerable<Filter> ListSelectedFilters()
		{
			return ListSelectedFiltersHandles().Select(fh => fh.FilterReference);
		}

		/// <summary>
		/// Same as above, but only visible filters are included.
		/// </summary>
		private IEnumerable<Filter> ListVisibleAndSelectedFilters()
		{
			return ListVisibleAndSelectedFiltersHandles().Select(fh => fh.FilterReference);
		}

		private IEnumerable<FilterHandle> ListSelectedFiltersHandles()
		{
			return ListSelectedFiltersHandles(false);
		}

		private IEnumerable<FilterHandle> ListVisibleAndSelectedFiltersHandles()
		{
			return ListSelectedFiltersHandles(true);
		}

		/// <summary>
		/// Resets every filter of the container's filtering scheme, then scans all filter
		/// collections of the scheme. The user is notified if any filter cannot be reset.
		/// </summary>
		internal void resetAllFiltersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			AnalysisApplication.LogAction(AnalysisAction.ResetAllFilters, true, null, null, "FilterPanelContextMenu");

			// The scheme comes from the container, so filters outside the current selection and
			// group are also reset.
			var filteringScheme = FilterHandle.Container.FilteringSchemeReference;
			filteringScheme.ResetAllFilters();

			// Reset should be performed on all applicable filters suppressing the fact that some filter could not be reset
			if (filteringScheme.SelectMany(fc => fc).Any(f => !f.CanBeReset))
			{
				FilterPanel.NotifyResetIgnored(filteringScheme.Context);
			}
		}

		/// <summary>
		/// Sorts the members of the filter's parent group. A filter without a parent group makes
		/// this a no-op.
		/// </summary>
		internal void ascendingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			if (((FilterGroupItem) FilterHandle).ParentGroup != null)
				((FilterGroupItem) FilterHandle).ParentGroup.SortMembersAscending();
		}

		internal void descendingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			if (((FilterGroupItem) FilterHandle).ParentGroup != null)
				((FilterGroupItem) FilterHandle).ParentGroup.SortMembersDescending();
		}

        /// <summary>
        /// The submenu variants reuse the sort handlers, so both submenus sort the same parent
        /// group.
        /// </summary>
        internal void ascendingToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ascendingToolStripMenuItem_Click(sender, e);
        }

        internal void descendingToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            descendingToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Opens the hierarchy editor for the control's filter viewed as a HierarchyFilter. The
        /// second argument is passed as null.
        /// </summary>
        internal void editHierarchyToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (!IsAlive)
				return;

			FilterPropertiesDialog.EditHierarchyDialog(FilterHandle.FilterReference.As<HierarchyFilter>(), null);
		}

		/// <summary>
		/// No IsAlive check is needed here because CreateDataObject returns null when the control
		/// is not alive or nothing visible is selected, and the clipboard is then left untouched.
		/// </summary>
		internal void copyFiltersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DataObject dataObject = CreateDataObject(true, true);
			if (dataObject != null)
			{
				// The clipboard is cleared before the new data object is set. The second argument
				// of TrySetDataObject is true.
				Clipboard.Clear();
				ClipboardHelper.TrySetDataObject(dataObject, true);
			}
		}

		/// <summary>
		/// The rename dialog is modal over the owning control and is disposed when it closes.
		/// </summary>
		internal void renameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				using (RenameFilterDialog d = new RenameFilterDialog(FilterHandle.FilterReference))
				{
					d.ShowDialog(parentControl);
				}
			}
		}

		/// <summary>
		/// Collects the data column of every selected filter, hidden ones included, and asks the
		/// FilterPanel ancestor to remove the filters for those columns.
		/// </summary>
		internal void deleteFilterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			var columns = ListSelectedFilters().Select(filter => filter.DataColumnReference);
			
			FilterHandle.GetAncestor<FilterPanel>().RemoveFiltersForColumns(columns);
		}

		/// <summary>
		/// Hides only the control's own filter by clearing its Visible flag.
		/// </summary>
		internal void hideToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				FilterHandle.Visible = false;
			}
		}

		/// <summary>
		/// Hides every visible selected filter in one transaction.
		/// </summary>
		internal void hideFiltersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsAlive)
			{
				FilterHandle.Transactions.ExecuteTransaction(() =>
				{
					foreach (FilterHandle filterHandle in ListVisibleAndSelectedFiltersHandles())
					{
						filterHandle.Visible = false;
					}
				});
			}
		}

		/// <summary>
		/// The clicked entry's Tag holds the add-in built in UpdateContextMenu. The add-in's model
		/// type is the conversion target.
		/// </summary>
		internal void filterTypeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			IFilterAddIn filterAddIn = (IFilterAddIn) ((ToolStripMenuItem) sender).Tag;
			
			// Clear selection to avoid filters disappearing, as the selection
			// is not updated correctly when filters are merged.
			filterControl.FilterSelectionHelper.Clear();
			IList<Filter> selectedFilters = new List<Filter>(ListVisibleAndSelectedFilters());
			if (selectedFilters.Count > 0)
			{
				bool sameGroup = true;

				// Conversion happens only when every selected filter shares the FilterCollection
				// of the first one. An empty selection or a mixed one leaves the filters
				// unchanged.
				FilterCollection filterCollection = selectedFilters[0].FilterBase.FilterCollection;
				foreach(Filter filter in selectedFilters)
				{
					if (filterCollection != filter.FilterBase.FilterCollection)
						sameGroup = false;
				}

				if (sameGroup)
				{
					new FilterConversionHelper(filterCollection).ConvertFiltersTo(selectedFilters, filterAddIn.ModelType);
				}
			}
		}

        /// <summary>
        /// Collects the hierarchy parts for the filter's data table, builds an argument from the
        /// table id and the parts' column names, serializes it to JSON and passes it in a script
        /// call on the current main form.
        /// </summary>
        internal void insertHierarchyToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (!IsAlive)
				return;

			DataTable table = FilterHandle.TableGroup.FilterCollectionReference.DataTableReference;
			IList<HierarchyData> list = AddHierarchyWebView.GetHierarchyParts(FilterHandle, table);
			DataUserActionsAddHierarchyArg param = new DataUserActionsAddHierarchyArg(new DataUserActionsDataTable(table.Id), list.Select(x => x.ColumnName).ToArray());
			MainForm.Current.InvokeScript("Elteno.Data.UserActions.addHierarchy(" + param.ToJson() + ");");
		}

        /// <summary>
        /// Calculated and result columns both open the calculated column editor for the column's
        /// table, with the data manager service and the owning control. Other column types do
        /// nothing.
        /// </summary>
        internal void editCalculatedColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (!IsAlive)
				return;

			DataColumn dataColumn = FilterHandle.FilterReference.As<ColumnFilter>().DataColumnReference;
			string columnName = dataColumn.Name;
			DataColumnType columnType = dataColumn.Properties.ColumnType;
			if (columnType == DataColumnType.Calculated)
			{
				CalculatedColumnModel model = new CalculatedColumnModel(dataColumn.Context.GetAncestor<DataTable>(), columnName);
				model.ShowDialog(dataColumn.Context.GetService<Elteno.Dxp.Data.DataManager>(), parentControl);
			}
			else if (columnType == DataColumnType.Result)
			{
				CalculatedColumnModel model = new CalculatedColumnModel(dataColumn.Context.GetAncestor<DataTable>(), columnName);
				model.ShowDialog(dataColumn.Context.GetService<Elteno.Dxp.Data.DataManager>(), parentControl);
			}
		}

        /// <summary>
        /// Delegates to the filter panel control, which formats the values of the control's filter.
        /// </summary>
        internal void formatValuesToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (!IsAlive)
				return;

			FilterPanelControl.FormatValues(parentControl, FilterHandle);
		}

        /// <summary>
        /// Merges the selected filters through the filter panel. The progress service from the
        /// filter's context is passed to it.
        /// </summary>
        internal void transformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (!IsAlive)
				return;

			FilterPanel.CreateFilterTransformation(FilterHandle.Context.GetService<ProgressService>(), ListSelectedFilters());
		}

        /// <summary>
        /// These panel-level handlers use filterControl.FilterPanel directly and do not check
        /// IsAlive.
        /// </summary>
        internal void organizeFiltersToolStripMenuItem_Click(object sender, EventArgs e)
        {
			FilterPanelControl.ShowOrganize(filterControl.FilterPanel);
		}

		/// <summary>
		/// The view id is passed as text. For menus not opened from a filter panel, it holds the
		/// default Guid.
		/// </summary>
		internal void propertiesToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			FilterPanelControl.ShowProperties(filterControl.FilterPanel, filterPanelViewId.ToString());
		}

		internal void applyFilterOrganizationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FilterPanelControl.ShowApplyOrganization(filterControl.FilterPanel);
		}

        /// <summary>
        /// If the dialog ends with OK, creating the group and moving the selection happen in one
        /// transaction. Cancelling changes nothing.
        /// </summary>
        internal void newGroupToolStripMenuItem1_Click(object sender, EventArgs e)
        {
			if (!IsAlive)
				return;

			using (NewGroupDialog newGroupDlg = new NewGroupDialog(((FilterGroupItem)FilterHandle).TableGroup))
			{
				if (newGroupDlg.ShowDialog(parentControl) == DialogResult.OK)
				{
					FilterHandle.Transactions.ExecuteTransaction(() =>
					{
						FilterGroup newFilterGroup = AddNewGroup(newGroupDlg.GroupName);

						MoveSelectedFiltersToGroup(newFilterGroup);
					});
				}
			}
		}

		/// <summary>
		/// Moving into the table group itself takes the selected filters out of their subgroups.
		/// </summary>
		internal void noGroupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			FilterHandle.Transactions.ExecuteTransaction(() =>
			{
				MoveSelectedFiltersToGroup(((FilterGroupItem)FilterHandle).TableGroup);
			});
		}

		/// <summary>
		/// The Tag set while building the Move To Group entries identifies the target group.
		/// </summary>
		internal void filterGroupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!IsAlive)
				return;

			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			FilterGroup targetGroup = (FilterGroup)item.Tag;

			FilterHandle.Transactions.ExecuteTransaction(() =>
			{
				MoveSelectedFiltersToGroup(targetGroup);
			});
		}

		/// <summary>
		/// A list copy of the visible selected handles is taken before any move. The lazy
		/// enumeration walks group membership, and moving a filter changes that membership.
		/// </summary>
		internal void MoveSelectedFiltersToGroup(FilterGroup target)
		{
			if (!IsAlive)
				return;

			// Moves are carried out through the drag-and-drop helper of the filter's container,
			// the same helper used for moving filters between groups by dragging.
			FilterDragDropHelper filterDragDropHelper = new FilterDragDropHelper(((FilterGroupItem)FilterHandle).Container);

			List<FilterHandle> allSelectedFilters = new List<FilterHandle>(ListVisibleAndSelectedFiltersHandles());
			foreach (FilterHandle filterHandle in allSelectedFilters)
			{
				filterDragDropHelper.MoveFilterToGroup(filterHandle, target);
			}
		}

        /// <summary>
        /// Only creates the group. The selection stays where it is.
        /// </summary>
        internal void newGroupToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (!IsAlive)
				return;

			using (NewGroupDialog newGroupDlg = new NewGroupDialog(((FilterGroupItem)FilterHandle).TableGroup))
			{
				if (newGroupDlg.ShowDialog(parentControl) == DialogResult.OK)
				{
					AddNewGroup(newGroupDlg.GroupName);
				}
			}
		}

		/// <summary>
		/// Adds a new group to the filter model if a group with name <code>groupName</code>
		/// doesn't already exist.
		/// </summary>
		/// <param name="groupName">Name for the new group</param>
		/// <returns>The newly created group</returns>
		private FilterGroup AddNewGroup(string groupName)
		{
			// When the filter sits directly in its table group, the new subgroup is inserted at
			// the filter's own position among the table group's items. Otherwise it is inserted at
			// the position of the filter's parent subgroup. Example: for items [F1, G1, F2], a
			// direct member F2 gives index 2, and a filter inside G1 gives index 1.
			FilterGroup parent = ((FilterGroupItem)FilterHandle).ParentGroup;
			FilterGroup newFilterGroup = null;

			if (parent == ((FilterGroupItem)FilterHandle).TableGroup)
			{
				// insert over, that is invisibly
				int itemIndex = 0;
				// itemIndex counts every item, filter or group, so it matches the position
				// InsertNewSubGroup expects within Items.
				foreach (FilterGroupItem item in ((FilterGroup)((FilterGroupItem)FilterHandle).TableGroup).Items)
				{
					FilterHandle handle = item as FilterHandle;
					if (handle != null && handle == FilterHandle)
					{
						newFilterGroup = ((FilterGroupItem)FilterHandle).TableGroup.InsertNewSubGroup(groupName, itemIndex);
						break;
					}
					itemIndex++;
				}
			}
			else
			{
				// insert under, that is a subgroup
				int itemIndex = 0;
				foreach (FilterGroupItem item in ((FilterGroup)((FilterGroupItem)FilterHandle).TableGroup).Items)
				{
					FilterGroup group = item as FilterGroup;
					if (group != null && group == parent)
					{
						newFilterGroup = ((FilterGroupItem)FilterHandle).TableGroup.InsertNewSubGroup(groupName, itemIndex);
						break;
					}
					itemIndex++;
				}
			}

			// Stays null if the filter or its parent group is not found among the table group's
			// items. newGroupToolStripMenuItem1_Click passes that null on to
			// MoveSelectedFiltersToGroup.
			return newFilterGroup;
		}

		/// <summary>
		/// Returns an enumerator for all <code>FilterGroups</code> in the filterlist.
		/// The main filter groups(<code>TableGroup</code> objects) are returned and also
		/// their subgroups.
		/// </summary>
		private IEnumerable<FilterGroup> ListGroups()
		{
			// Yields each table group of the container followed by that group's subgroups, one
			// level deep. A control that is not alive yields nothing.
			if (!IsAlive)
				yield break;

			foreach (TableGroup tableGroup in ((FilterGroupItem)FilterHandle).Container.TableGroups)
			{
				yield return tableGroup;
				foreach (FilterGroup subGroup in tableGroup.SubGroups)
				{
					yield return subGroup;
				}
			}
		}

		/// <summary>
		/// Creates a <code>DataObject</code> object that contains all <code>FilterHandle</code> objects
		/// that are visible and selected. The data object can be used for copy and drag&drop operations.
		/// </summary>
		/// <returns>A DataObject that contains all visible and selected filters or null if no filters found</returns>
		private DataObject CreateDataObject(bool includeFilteringText, bool includeFullFilteringText)
        {
            // Gathers every visible and selected filter into a filter transfer medium and appends
            // each filter's text form to it. If at least one filter was added, the result is a
            // DataObject holding the medium, the text, an optional image and the data columns,
            // otherwise null.
            if (!IsAlive)
                return null;

            FilterTransferMedium filterTransferMedium = new FilterTransferMedium(FilterTransferMediumType.Filters);
            List<DataColumn> columnsForClipboard = new List<DataColumn>();

            foreach (FilterGroup group in ListGroups())
            {
                foreach (FilterHandle fh in group.FilterHandles)
                {
                    if (fh.Visible && fh.Selected)
                    {
                        filterTransferMedium.AddFilter(fh);
                        // Each filter contributes its text followed by CRLF. Example: filters
                        // whose texts are X and Y give "X\r\nY\r\n".
                        filterTransferMedium.TextData = filterTransferMedium.TextData + fh.FilterReference.FilterBase.CreateDataObjectTextData(includeFilteringText, includeFullFilteringText) + "\r\n";
                        // save the data columns
                        HierarchyFilter hierarchyFilter = fh.FilterReference.As<HierarchyFilter>();
                        ColumnFilter columnFilter = fh.FilterReference.As<ColumnFilter>();
                        // The hierarchy filter view is checked before the column filter view, so a
                        // filter that matches both contributes its column only once.
                        if (hierarchyFilter != null)
                            columnsForClipboard.Add(hierarchyFilter.DataColumnReference);
                        else if (columnFilter != null)
                            columnsForClipboard.Add(columnFilter.DataColumnReference);
                    }
                }
            }

            // The image is added only when the medium carries image data, and the columns only
            // when at least one was found.
            if (filterTransferMedium.NumberOfFilters > 0)
            {
                DataObject dataObject = new DataObject();
                dataObject.SetData(filterTransferMedium);
                dataObject.SetText(filterTransferMedium.TextData);
                if (filterTransferMedium.ImageData != null)
                    dataObject.SetImage(filterTransferMedium.ImageData.ConvertToSystemDrawing(false));
                if (columnsForClipboard.Count > 0)
                    DragDropHelper.SetDataColumns(dataObject, columnsForClipboard);
                return dataObject;
            }
            else
            {
                return null;
            }
		}

		/// <summary>
		/// Disposes the fixed items created in InitializeContextMenu and then the strip. Entries
		/// rebuilt on each opening are not tracked in fields.
		/// </summary>
		public void Dispose()
		{
			filterTypeToolStripMenuItem.Dispose();
			toolStripSeparatorFilterType.Dispose();
			deselectAllValuesToolStripMenuItem.Dispose();
			includeAllToolStripMenuItem.Dispose();
			includeNoneToolStripMenuItem.Dispose();
            toggleListBoxFilterCheckBoxModeToolStripMenuItem.Dispose();
            resetFilterToolStripMenuItem.Dispose();
			resetFiltersToolStripMenuItem.Dispose();
			resetAllFiltersToolStripMenuItem.Dispose();
			toolStripSeparatorResetAllFilters.Dispose();
			copyToolStripMenuItem1.Dispose();
			copyFiltersToolStripMenuItem.Dispose();
			renameToolStripMenuItem.Dispose();
			deleteFilterToolStripMenuItem.Dispose();
			formatValuesToolStripMenuItem.Dispose();
			toolStripSeparatorRenameFilter.Dispose();
			hideToolStripMenuItem.Dispose();
			hideFiltersToolStripMenuItem.Dispose();
			sortFiltersAndGroupsToolStripMenuItem.Dispose();
			ascendingToolStripMenuItem1.Dispose();
			descendingToolStripMenuItem1.Dispose();
			sortFiltersToolStripMenuItem.Dispose();
			ascendingToolStripMenuItem.Dispose();
			descendingToolStripMenuItem.Dispose();
			toolStripSeparatorSortFilters.Dispose();
			newGroupToolStripMenuItem.Dispose();
			moveToGroupToolStripMenuItem.Dispose();
			noGroupToolStripMenuItem.Dispose();
			toolStripSeparator7.Dispose();
			toolStripSeparator8.Dispose();
			newGroupToolStripMenuItem1.Dispose();
			toolStripSeparatorMoveToGroup.Dispose();
			insertHierarchyToolStripMenuItem.Dispose();
			editHierarchyToolStripMenuItem.Dispose();
			editCalculatedColumnToolStripMenuItem.Dispose();
			toolStripSeparatorEditCalcCol.Dispose();
			organizeFiltersToolStripMenuItem.Dispose();
			applyFilterOrganizationToolStripMenuItem.Dispose();
			propertiesToolStripMenuItem1.Dispose();
			hierarchyFilterSelectAllValuesToolStripMenuItem.Dispose();
			hierarchyFilterDeselectAllValuesToolStripMenuItem.Dispose();
			hierarchyFilterSearchResultToolStripMenuItem.Dispose();
			hierarchyFilterSearchResultSelectToolStripMenuItem.Dispose();
			hierarchyFilterSearchResultDeselectToolStripMenuItem.Dispose();
			hierarchyFilterSearchResultSelectOthersToolStripMenuItem.Dispose();
			hierarchyFilterSearchResultDeselectOthersToolStripMenuItem.Dispose();
			hierarchyFilterDeselectOtherValuesToolStripMenuItem.Dispose();
			// The strip is owned by this object once it has been passed to the constructor.
			if (filterContextMenuStrip != null)
				filterContextMenuStrip.Dispose();
		}

		/// <summary>
		/// Generates a menu for the table area. It always the same items independently of aplicability.
		/// </summary>
		public static void PopulateDefaultContextMenu(ToolStripItemCollection items, FilterPanel filterPanel)
        {
            // Builds a fixed menu bound to the given filter panel: Reset All, a separator,
            // Organize, Apply Organization and Properties. The items are added without checking
            // license, selection or the control's state.
            ToolStripMenuItem resetAllFiltersToolStripMenuItem = new ToolStripMenuItem
            {
                Image = Properties.Resources.Reset,
                Text = Properties.Resources.FilterControlContextMenuResetAllFilters
            };
            resetAllFiltersToolStripMenuItem.Click += delegate(object sender, EventArgs args)
            {
                AnalysisApplication.LogAction(AnalysisAction.ResetAllFilters, true, null, null, "FilterPanelContextMenu");

                filterPanel.FilteringSchemeReference.ResetAllFilters();
                // Same reset-and-notify sequence as resetAllFiltersToolStripMenuItem_Click, but it
                // works on the filter panel's scheme directly.
                if (filterPanel.FilteringSchemeReference.SelectMany(tg => tg).Any(f => !f.CanBeReset))
                {
                    FilterPanel.NotifyResetIgnored(filterPanel.Context);
                }
            };
            items.Add(resetAllFiltersToolStripMenuItem);
            
			items.Add(new ToolStripSeparator());
			
            ToolStripMenuItem organizeFiltersToolStripMenuItem = new ToolStripMenuItem()
                {
                    Text = Properties.Resources.FilterControlContextMenuOrganizeFilters
                };
            organizeFiltersToolStripMenuItem.Click += delegate(object sender, EventArgs args)
            { 
                FilterPanelControl.ShowOrganize(filterPanel);
            };

            items.Add(organizeFiltersToolStripMenuItem);

			// The document is read once while the menu is built. Apply Organization is enabled
			// only when that document has more than one page.
			Document document = filterPanel.Context.GetAncestor<Document>();
			ToolStripMenuItem applyFilterOrganizationToolStripMenuItem = new ToolStripMenuItem()
				{
					Text = Properties.Resources.FilterControlContextMenuApplyFilterOrganization,
					Enabled = document.PageManager.Pages.Count > 1
				};
			applyFilterOrganizationToolStripMenuItem.Click += delegate(object sender, EventArgs args)
			{
				FilterPanelControl.ShowApplyOrganization(filterPanel);
			};

			items.Add(applyFilterOrganizationToolStripMenuItem);

			ToolStripMenuItem propertiesToolStripMenuItem1 = new ToolStripMenuItem()
				{
					Text = Properties.Resources.FilterControlContextMenuFilteringSchemeProperties
				};
			propertiesToolStripMenuItem1.Click += delegate(object sender, EventArgs args)
			{
				// No view id is available here, so the properties dialog receives null.
				FilterPanelControl.ShowProperties(filterPanel, null);
			};

			items.Add(propertiesToolStripMenuItem1);
		}

        /// <summary>
        /// Accessible object for controls based on a virtual list box. Item text is looked up by
        /// index.
        /// </summary>
        internal class VirtualListBoxBasedFilterAccessibleObject : Control.ControlAccessibleObject
        {
            public VirtualListBoxBasedFilterAccessibleObject(Control ownerControl)
                : base(ownerControl)
            {
            }

            /// <summary>
            /// The base version returns an empty string for every index. Derived classes override
            /// it to report real item text.
            /// </summary>
            public virtual string GetItemText(int itemIndex)
            {
                return string.Empty;
            }
        }
    }
}
