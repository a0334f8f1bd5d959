/*
 * Shows a tree of colorings, each with the table columns mapped to it, and lets the user select,
 * add, edit and delete colorings and add or remove column mappings. Initialize stores the coloring
 * collection and table plot, finds the enclosing ColoringPropertyPage and builds the tree.
 * UpdateControl rebuilds the tree whenever table columns, mappings or coloring display names
 * change, through an ExternalEventManager it re-creates on each rebuild. SelectGroup pushes the
 * chosen coloring and category key into the property page and raises its view-state event.
 * Initialize must run once the control sits inside a ColoringPropertyPage, because propertyPage is
 * used without null checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = global::Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

	/// <summary>
	/// Helper control that updates and maintains a <see cref="ExternalEventManager"/>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class TableMasterDetailsControl : UserControl
	{
		/// <summary>
		/// Never assigned, so it stays 0, which is the ColorColumn image added first in the
		/// constructor.
		/// </summary>
		private readonly int columnImageIndex;
		/// <summary>
		/// Indices 1 and 2 follow the order in which the constructor adds ColorGroup and
		/// ColorDefaultGroup.
		/// </summary>
		private readonly int customSchemeImageIndex = 1;
		private readonly int defaultSchemeImageIndex = 2;

		/// <summary>
		/// Holds the change subscriptions that call UpdateControl. It is replaced on every rebuild
		/// and disposed with the control.
		/// </summary>
		private ExternalEventManager eventManager;

		private ColoringCollection colorings;
		private Coloring coloring;
		private TablePlot tablePlot;
		/// <summary>
		/// The top-level node currently highlighted. After a rebuild it is matched to the new node
		/// that carries the same Coloring in its Tag.
		/// </summary>
		private TreeNode selectedGroup;
		private TreeNode selectedColumnNode;
		/// <summary>
		/// Coloring to select after the next rebuild. It is set when a group is deleted or a new
		/// grouping appears, and cleared once a node matches it.
		/// </summary>
		private Coloring selectionHint;
		/// <summary>
		/// Rule type for each non-virtual column. It is refilled by UpdateColorRuleCategoryTypes
		/// and fed to GroupingsDialog and the add-column menu.
		/// </summary>
		private IDictionary<CategoryKey, ColorRuleType> colorRuleCategoryTypes;
		private ColoringPropertyPage propertyPage;
		/// <summary>
		/// Position in the column list where the next menu page starts. It is reset to 0 when the
		/// add menu opens and advanced by 20 per page.
		/// </summary>
		private int contextMenuItemCounter;

		public TableMasterDetailsControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			InitializeComponent();
			eventManager = new ExternalEventManager();
			colorRuleCategoryTypes = new Dictionary<CategoryKey, ColorRuleType>();
			// The image list is emptied and refilled in a fixed order so that indices 0, 1 and 2
			// match the index fields above.
			imageList.Images.Clear();
			imageList.Images.Add(Forms.Properties.Resources.ColorColumn);
			imageList.Images.Add(Forms.Properties.Resources.ColorGroup);
			imageList.Images.Add(Forms.Properties.Resources.ColorDefaultGroup);
		}

		internal void Initialize(ColoringCollection colorings, TablePlot tablePlot)
		{
			this.colorings = colorings;
			this.tablePlot = tablePlot;
			this.propertyPage = ControlHelper.GetAncestor<ColoringPropertyPage>(this);

			this.UpdateControl();

			if (mappingsTreeView.Nodes.Count > 0)
			{
				mappingsTreeView.SelectedNode = mappingsTreeView.Nodes[0];
				this.SelectGroup(mappingsTreeView.SelectedNode);
			}
			else
			{
				this.SelectGroup(null);
			}

			// Keeps the divider header in step with whichever coloring the page reports after any
			// view-state change.
			propertyPage.ViewStateChanged += (sender, args) => this.UpdateDividerLabel();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				// Disposing the manager stops change triggers from calling UpdateControl on a
				// disposed control.
				if (eventManager != null)
				{
					eventManager.Dispose();
					eventManager = null;
				}
			}
			base.Dispose(disposing);
		}

		private void UpdateControl()
		{
			// The old manager is disposed before a new one registers, so each rebuild leaves
			// exactly one set of subscriptions.
			if (eventManager != null)
			{
				eventManager.Dispose();
				eventManager = null;
			}

			eventManager = new ExternalEventManager();

			// Rebuilds on changes to the table's column items, to the coloring mappings, or to the
			// DisplayName of any Coloring under the collection.
			eventManager.AddEventHandler(UpdateControl, Trigger.CreatePropertyTrigger(tablePlot.TableColumns, TableColumnCollection.PropertyNames.Items), colorings.MappingsTrigger, Trigger.CreateSubTreeTrigger(colorings, typeof(Coloring), Coloring.PropertyNames.DisplayName));

			mappingsTreeView.BeginUpdate();
			// Group identities are recorded before clearing so that a grouping that did not exist
			// before can be detected after the rebuild.
			IList<Guid> oldGroupings = TabularControlHelper.SaveGroupings(mappingsTreeView.Nodes);
			mappingsTreeView.Nodes.Clear();

			var columns = this.UpdateColorRuleCategoryTypes();

			Dictionary<Coloring, List<CategoryKey>> groups = tablePlot.Colorings.GetColoringsWithCategories(columns);

			foreach (Coloring group in groups.Keys)
			{
				int imageIndex = group.IsDefaultScheme ? defaultSchemeImageIndex : customSchemeImageIndex;
				TreeNode groupNode = new TreeNode(group.DisplayName, imageIndex, imageIndex);
				groupNode.Name = group.DisplayName;
				// The Tag carries the Coloring that selection, editing and deletion work on.
				groupNode.Tag = group;
				groupNode.ContextMenuStrip = groupContextMenuStrip;
				mappingsTreeView.Nodes.Add(groupNode);
				foreach (CategoryKey key in groups[group])
				{
					TreeNode columnNode = new TreeNode(key.ToString(), columnImageIndex, columnImageIndex);
					columnNode.Name = key.ToString();
					// Column nodes carry their CategoryKey, which RemoveToolStripMenuItem_Click
					// and SelectGroup read back.
					columnNode.Tag = key;
					columnNode.ContextMenuStrip = columnContextMenuStrip;
					groupNode.Nodes.Add(columnNode);
				}
			}

			mappingsTreeView.Sort();

			// A grouping that was not in the old tree, such as one just created in the dialog,
			// becomes the node to select.
			Coloring selectionReplacement = TabularControlHelper.GetFirstNewGrouping(oldGroupings, mappingsTreeView.Nodes);
			if (selectionReplacement != null)
			{
				selectionHint = selectionReplacement;
			}

			// A pending hint takes precedence over the previous selection. Nodes are matched by
			// reference on Tag. If nothing matches, the hint stays set for the next rebuild.
			if (selectionHint != null)
			{
				foreach (TreeNode node in mappingsTreeView.Nodes)
				{
					if (node.Tag == selectionHint)
					{
						selectedGroup = node;
						selectedGroup.BackColor = SystemColors.Highlight;
						selectedGroup.ForeColor = SystemColors.HighlightText;
						selectionHint = null;
						this.SelectGroup(selectedGroup);
						break;
					}
				}
			}
			else if (selectedGroup != null)
			{
				// Without a hint, the earlier selection is restored by finding the new node whose
				// Tag is the same Coloring.
				foreach (TreeNode node in mappingsTreeView.Nodes)
				{
					if (node.Tag == selectedGroup.Tag)
					{
						selectedGroup = node;
						selectedGroup.BackColor = SystemColors.Highlight;
						selectedGroup.ForeColor = SystemColors.HighlightText;
						this.SelectGroup(selectedGroup);
						break;
					}
				}
			}
			mappingsTreeView.EndUpdate();

			this.UpdateDividerLabel();
		}

		private void UpdateDividerLabel()
		{
			var coloring = propertyPage.SelectedColoring;

			// When no coloring is selected, the header is formatted with an empty name.
			var s = string.Format(CultureInfo.InvariantCulture, Elteno.Dxp.Forms.Properties.Resources.ColoringDetailsHeaderText, coloring?.DisplayName ?? string.Empty);
			this.colorByExpressionsDividerLabel.Text = s;
		}

		private List<CategoryKey> UpdateColorRuleCategoryTypes()
		{
			this.colorRuleCategoryTypes.Clear();
			var columns = new List<CategoryKey>(tablePlot.TableColumns.Count);
			foreach (TableColumn c in tablePlot.TableColumns)
			{
				// Virtual columns are skipped, so they get neither a tree entry nor a menu entry.
				if (c.VirtualColumn == null)
				{
					CategoryKey key = new CategoryKey(c.Name);
					columns.Add(key);
					ColorRuleType type = new ColorRuleType();

					Coloring.TryConvertDataTypeToColorRuleCategory(c.DataType, out type);
					colorRuleCategoryTypes.Add(key, type);
				}
			}

			return columns;
		}

		private void DeleteGroup()
		{
			if (selectedGroup == null)
			{
				return;
			}

			// The replacement selection is computed while the group is still in the tree. The
			// selection is then cleared so the page no longer points at the coloring being
			// removed, and the next rebuild selects the replacement.
			Coloring coloring = selectedGroup.Tag as Coloring;
			selectionHint = TabularControlHelper.GetSelectionReplacement(selectedGroup, mappingsTreeView.Nodes);
			SelectGroup(null);

			this.colorings.Remove(coloring);
		}

		private void EditGroup()
		{
			if (selectedGroup == null)
			{
				return;
			}

			// The dialog is modal. Any changes it makes reach the tree through the change
			// triggers, not through this method.
			GroupingsDialog editDialog = new GroupingsDialog();
			editDialog.EditGrouping(this.colorings, colorRuleCategoryTypes, GroupingsDialog.GenerateCategoryToDisplayName(colorRuleCategoryTypes), selectedGroup.Tag as Coloring);

			editDialog.ShowDialog(this);
			editDialog.Dispose();
		}

		private void SelectGroup(TreeNode node)
		{
			// Every node on both levels is reset to normal colours before the new selection is
			// highlighted.
			foreach (TreeNode treeNode in mappingsTreeView.Nodes)
			{
				treeNode.BackColor = SystemColors.Window;
				treeNode.ForeColor = SystemColors.WindowText;

				foreach (TreeNode subTreeNode in treeNode.Nodes)
				{
					subTreeNode.BackColor = SystemColors.Window;
					subTreeNode.ForeColor = SystemColors.WindowText;
				}
			}

			if (node == null)
			{
				this.selectedGroup = null;
				propertyPage.SelectedColoring = null;
				propertyPage.CategoryKey = null;
				propertyPage.InvokeViewStateChanged(this);
				this.deleteGroupButton.Enabled = false;
				this.editGroupButton.Enabled = false;
				return;
			}

			// A column node selects both itself and its parent group.
			if (node.Parent != null)
			{
				selectedColumnNode = node;
				selectedColumnNode.BackColor = SystemColors.Control;
				selectedColumnNode.ForeColor = SystemColors.ControlText;

				CategoryKey categoryKey = node.Tag as CategoryKey;
				if (categoryKey != null)
				{
					propertyPage.CategoryKey = categoryKey;
				}

				//parent will have the group.
				selectedGroup = node.Parent;
				selectedGroup.BackColor = SystemColors.Control;
				selectedGroup.ForeColor = SystemColors.ControlText;
				Coloring coloring = selectedGroup.Tag as Coloring;
				if (coloring != null)
				{
					this.coloring = coloring;
					propertyPage.SelectedColoring = this.coloring;
				}
			}
			else
			{
				propertyPage.CategoryKey = null;
				// A group node selects its first column, if it has one. Otherwise CategoryKey
				// stays null.
				if (node.Nodes.Count > 0)
				{
					selectedColumnNode = node.Nodes[0];
					selectedColumnNode.BackColor = SystemColors.Control;
					selectedColumnNode.ForeColor = SystemColors.ControlText;
					propertyPage.CategoryKey = node.Nodes[0].Tag as CategoryKey;
				}

				selectedGroup = node;
				selectedGroup.BackColor = SystemColors.Control;
				selectedGroup.ForeColor = SystemColors.ControlText;
				Coloring coloring = selectedGroup.Tag as Coloring;
				if (coloring != null)
				{
					this.coloring = coloring;
					propertyPage.SelectedColoring = coloring;
				}
			}

			// Only top-level nodes of a non-default coloring can be edited or deleted. Selecting a
			// column node (level 1) disables both buttons.
			this.deleteGroupButton.Enabled = node.Level == 0 && !coloring.IsDefaultScheme;
			this.editGroupButton.Enabled = node.Level == 0 && !coloring.IsDefaultScheme;

			// Raising the event lets the page and the divider label react to the new coloring and
			// key.
			propertyPage.InvokeViewStateChanged(this);
		}

		private void PopulateWithColumns(ToolStripItemCollection collection)
		{
			this.UpdateColorRuleCategoryTypes();
			// Builds one page of at most 20 column items. Custom-type columns are skipped without
			// advancing i. The loop stops once i reaches counter + 19, which is the 20th item
			// added. For example, with 45 eligible columns the first page shows 0–19, the "more"
			// submenu shows 20–39, and its own submenu shows 40–44.
			int numberOfItemsPerMenu = 20;
			int i = 0;
			foreach (var column in colorRuleCategoryTypes)
			{
				if (column.Value == ColorRuleType.Custom) continue;

				if (i >= contextMenuItemCounter)
				{
					var name = column.Key.ToString();
					// Names longer than 75 characters are cut to 75 and get an ellipsis.
					if (name.Length > 75)
					{
						name = Elteno.Dxp.Internal.Utilities.Localization.Format("{0}...", name.Substring(0, 75));
					}

					ToolStripItem newItem = collection.Add(name);
					newItem.Click += this.AddColumnToolStripMenuItems_Click;
					newItem.Tag = column.Key;
					if (i + 1 - contextMenuItemCounter > numberOfItemsPerMenu - 1)
					{
						break;
					}
				}

				i++;
			}

			this.contextMenuItemCounter += numberOfItemsPerMenu;
			// A "more" item is added only while columns remain beyond the pages built so far.
			if (contextMenuItemCounter < colorRuleCategoryTypes.Count)
			{
				ToolStripMenuItem toolStripMenu = (ToolStripMenuItem)collection.Add(Elteno.Dxp.Forms.Properties.Resources.ColorAddGroupingButtonMoreText);

				toolStripMenu.DropDownOpening += this.SubMenuContextMenuStrip_Opening;
				// The placeholder child makes the item open as a submenu. It is replaced by the
				// real page the first time that submenu opens.
				toolStripMenu.DropDownItems.Add(Elteno.Dxp.Forms.Properties.Resources.ColorAddGroupingButtonDummyText);
			}
		}

		private void AddGroupButton_Click(object sender, EventArgs e)
		{
			addContextMenuStrip.Show(this.addGroupButton, 0, addGroupButton.Height);
		}

		private void EditButton_Click(object sender, EventArgs e)
		{
			this.EditGroup();
		}

		private void DeleteGroupButton_Click(object sender, EventArgs e)
		{
			this.DeleteGroup();
		}

		private void EditGroupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.EditGroup();
		}

		private void DeleteGroupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.DeleteGroup();
		}

		private void MappingsTreeView_MouseDown(object sender, MouseEventArgs e)
		{
			// Any mouse button selects the node under the pointer first, so the context menus act
			// on the clicked node.
			TreeNode node = mappingsTreeView.GetNodeAt(e.X, e.Y);
			if (node == null)
			{
				return;
			}

			mappingsTreeView.SelectedNode = node;
			this.SelectGroup(node);
		}

		private void AddGroupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			GroupingsDialog dialog = new GroupingsDialog();
			dialog.CreateGrouping(colorings, colorRuleCategoryTypes, GroupingsDialog.GenerateCategoryToDisplayName(colorRuleCategoryTypes));
			dialog.ShowDialog(this);
			dialog.Dispose();
		}

		private void AddColumnToolStripMenuItems_Click(object sender, EventArgs e)
		{
			// Runs as one transaction. It reuses a coloring named like the column if that
			// coloring's rule type matches the column type or is Custom, and is not Map. Otherwise
			// it creates a new coloring. Category and Unknown colorings get a categorical default
			// scheme, while other non-Custom, non-Map types get a gradient one. If the gradient
			// scheme fails, a default continuous rule is added instead.
			var categoryKey = (CategoryKey)((ToolStripItem)sender).Tag;
			var preferenceManager = colorings.Context.GetService<PreferenceManager>();
			var colorSchemePreferences = preferenceManager.GetPreference<ColorSchemePreferences>();
			colorings.Transactions.ExecuteTransaction(() =>
			{
				Coloring newColoring = null;
				bool matchFound = false;
				foreach (var c in colorings)
				{
					if (c.DisplayName.EqualsOrdinal(categoryKey.ToString()))
					{
						ColorRuleType columntype = default;

						// A coloring is reused only when the table plot can report a type for the
						// column.
						if (tablePlot != null && ((ITabularColoringPlot)tablePlot).TryGetTypeForCategory(categoryKey, out columntype))
						{
							if (columntype == c.RuleType || c.RuleType == ColorRuleType.Custom)
							{
								if (c.RuleType != ColorRuleType.Map)
								{
									matchFound = true;
									newColoring = c;
									break;
								}
							}
						}
					}
				}

				if (!matchFound)
				{
					newColoring = colorings.AddNew(categoryKey.ToString());
					//we will change default empty color some time in the the future, hence why we set it here
					newColoring.EmptyColor = Color.White;
				}

				// Any earlier mapping of the column is dropped before it is mapped to the chosen
				// coloring.
				colorings.RemoveMapping(categoryKey);
				colorings.AddMapping(categoryKey, newColoring);

				var setDefaultSchemeSucceeded = false;
				var existingDefaultSchemeUpdateSucceeded = false;
				if (newColoring.RuleType == ColorRuleType.Category || newColoring.RuleType == ColorRuleType.Unknown)
				{
					setDefaultSchemeSucceeded = Coloring.SetDefaultScheme(newColoring, RuleMode.Categorical, colorSchemePreferences);
				}
				else if (newColoring.RuleType != ColorRuleType.Custom && newColoring.RuleType != ColorRuleType.Map)
				{
					existingDefaultSchemeUpdateSucceeded = true;
					setDefaultSchemeSucceeded = Coloring.SetDefaultScheme(newColoring, RuleMode.Gradient, colorSchemePreferences);
				}

				if (!setDefaultSchemeSucceeded)
				{
					if (existingDefaultSchemeUpdateSucceeded)
					{
						newColoring.AddDefaultContinuousColorRule();
					}
				}
			});
		}

		private void AddContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			// The first two items, "Add group" and the separator, are kept. Column items from the
			// last opening are removed and paging restarts at 0.
			for (int i = addContextMenuStrip.Items.Count - 1; i > 1; i--)
			{
				addContextMenuStrip.Items.RemoveAt(i);
			}

			contextMenuItemCounter = 0;
			this.PopulateWithColumns(addContextMenuStrip.Items);
		}

		private void SubMenuContextMenuStrip_Opening(object sender, EventArgs e)
		{
			ToolStripItemCollection toolStripItems = ((ToolStripDropDownItem)sender).DropDownItems;
			// More than one item means this page was already built. A single item is the
			// placeholder.
			if (toolStripItems.Count > 1)
			{
				//don't repopulate the menu
				return;
			}
			toolStripItems.Clear();
			this.PopulateWithColumns(toolStripItems);
		}

		private void RemoveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (mappingsTreeView.SelectedNode == null)
			{
				return;
			}

			// Group nodes carry a Coloring, so the cast yields null for them and nothing is
			// removed.
			CategoryKey key = mappingsTreeView.SelectedNode.Tag as CategoryKey;
			if (key != null)
			{
				this.colorings.RemoveMapping(key);
			}
		}

		private void MappingsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Covers selection by keyboard as well as by mouse.
			SelectGroup(e.Node);
		}
	}
}
