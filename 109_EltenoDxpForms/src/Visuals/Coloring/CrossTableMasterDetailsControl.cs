/*
 * Lets the user edit conditional colorings for a cross table or heat map: a combo picks what to
 * color by (cell values or one eligible row/column axis expression), and a tree lists each
 * coloring with the categories mapped to it. Static members form a computer: GetComputerTrigger
 * says when to recompute and OnCompute builds a ColorSchemeResult, which the property page exposes
 * as ComputedResult. OnNewResult then merges that result into the existing tree nodes. Initialize
 * must run first, since it sets the collection, property page and visualization that every handler
 * reads. The isUpdating flag keeps handlers from writing back into the document while the control
 * is repopulating itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Framework.Services;
namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

	/// <summary>
	/// Master/detail editor placed inside a ColoringPropertyPage. The page holds the selected
	/// coloring and category, and this control both reads and writes them.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CrossTableMasterDetailsControl : UserControl, ColoringPropertyControl.IStreamingSnapshotComputer
	{
		/// <summary>
		/// Records which axis an expression came from; Horizontal is the row axis (heat map Y) and
		/// Vertical the column axis (heat map X).
		/// </summary>
		internal enum Direction
		{
			Horizontal,
			Vertical,
			CellValue
		}

		/// <summary>
		/// Payload stored in each TreeNode.Tag. Top-level nodes hold GroupNode and child nodes hold
		/// CategoryNode. AreEqual throws when the two types differ, so a tree level must never mix
		/// them.
		/// </summary>
		private abstract class ColorSchemeNode
		{
			private readonly ContextMenuStrip contextMenu;
			public string Name { get; }

			public bool IsDefaultColoringScheme { get; }

			public int ImageIndex { get; }

			/// <summary>
			/// Default schemes return no menu, so right-clicking them offers no edit, delete or
			/// remove.
			/// </summary>
			public ContextMenuStrip ContextMenu
			{
				get
				{
					if (!IsDefaultColoringScheme)
					{
						return contextMenu;
					}
					return null;
				}
			}

			protected ColorSchemeNode(string name, int imageIndex, bool isDefaultColoringScheme, ContextMenuStrip contextMenu)
			{
				Name = name;
				ImageIndex = imageIndex;
				IsDefaultColoringScheme = isDefaultColoringScheme;
				this.contextMenu = contextMenu;
			}

			public abstract bool AreEqual(ColorSchemeNode other);
		}

		private class GroupNode : ColorSchemeNode
		{
			public Coloring Coloring { get; }

			private GroupNode(Coloring coloring, int imageIndex, ContextMenuStrip contextMenu)
				: base(coloring.DisplayName, imageIndex, coloring.IsDefaultScheme, contextMenu)
			{
				Coloring = coloring;
			}

			/// <summary>
			/// Picks image 2 for the default scheme and 1 otherwise, matching the order in which
			/// the constructor fills the image list.
			/// </summary>
			public static GroupNode CreateGroupNode(Coloring coloring, ContextMenuStrip contextMenu)
			{
				int imageIndex = ((!coloring.IsDefaultScheme) ? 1 : 2);
				return new GroupNode(coloring, imageIndex, contextMenu);
			}

			/// <summary>
			/// Equality needs both the same coloring instance and the same name, so renaming a
			/// coloring makes the merge replace its tree node.
			/// </summary>
			public override bool AreEqual(ColorSchemeNode other)
			{
				if (!(other is GroupNode gn))
				{
					throw new Exception("Incorrect type");
				}
				return Coloring == gn.Coloring && other.Name == Name;
			}
		}

		private class CategoryNode : ColorSchemeNode
		{
			public CategoryKey CategoryKey { get; }

			private CategoryNode(CategoryKey key, string displayName, bool isDefaultColoringScheme, ContextMenuStrip contextMenu)
				: base(displayName, 0, isDefaultColoringScheme, contextMenu)
			{
				CategoryKey = key;
			}

			public static CategoryNode CreateCategoryNode(CategoryKey key, string displayName, bool isDefaultColoringScheme, ContextMenuStrip contextMenu)
			{
				return new CategoryNode(key, displayName, isDefaultColoringScheme, contextMenu);
			}

			/// <summary>
			/// Two category nodes match when their keys compare as equal; the display name is not
			/// compared.
			/// </summary>
			public override bool AreEqual(ColorSchemeNode other)
			{
				if (!(other is CategoryNode cn))
				{
					throw new Exception("Incorrect type");
				}
				return CategoryKey.CompareTo(cn.CategoryKey) == 0;
			}
		}

		/// <summary>
		/// Maps category keys to display text. A key missing from the dictionary falls back to
		/// key.ToString().
		/// </summary>
		internal class CategoryToDisplayName
		{
			private readonly IDictionary<CategoryKey, string> categoryToDisplayName;

			public CategoryToDisplayName(IDictionary<CategoryKey, string> categoryToDisplayName)
			{
				this.categoryToDisplayName = categoryToDisplayName;
			}

			public string GetDisplayName(CategoryKey key)
			{
				if (!categoryToDisplayName.TryGetValue(key, out var result))
				{
					return key.ToString();
				}
				return result;
			}
		}

		/// <summary>
		/// Paging state for the add menu, alive from menu opening until Closing sets it to null.
		/// ContextMenuItemCounter is the index of the first column on the next page of 20.
		/// </summary>
		private class ContextMenuInfo
		{
			public int ContextMenuItemCounter { get; set; }

			public IDictionary<CategoryKey, ColorRuleType> CategoryToRuleTypeDictionary { get; }

			public CategoryToDisplayName CategoryToDisplayName { get; }

			public ContextMenuInfo(IDictionary<CategoryKey, ColorRuleType> categoryToRuleTypeDictionary, CategoryToDisplayName categoryToDisplayName)
			{
				ContextMenuItemCounter = 0;
				CategoryToRuleTypeDictionary = categoryToRuleTypeDictionary;
				CategoryToDisplayName = categoryToDisplayName;
			}
		}

		/// <summary>
		/// One coloring and the categories mapped to it. The coloring is kept as a
		/// DocumentNodeHandle, and UpdateTreeView reads its AttachedLiveNode when building the
		/// tree.
		/// </summary>
		internal class ColoringGroup
		{
			public DocumentNodeHandle<Coloring> ColoringHandle { get; }

			public List<CategoryKey> Categories { get; }

			public string DisplayName { get; }

			public Guid Id { get; }

			public CategoryToDisplayName CategoryToDisplayName { get; }

			public ColoringGroup(Coloring coloring, List<CategoryKey> categories, CategoryToDisplayName categoryToDisplayName)
			{
				ColoringHandle = new DocumentNodeHandle<Coloring>(coloring);
				DisplayName = coloring.DisplayName;
				Categories = categories;
				Id = coloring.Id;
				CategoryToDisplayName = categoryToDisplayName;
			}
		}

		internal class ColorSchemeResult
		{
			public List<ColoringGroup> ColorSchemeGroups { get; }

			public IDictionary<CategoryKey, ColorRuleType> CategoryToRuleTypeDictionary { get; }

			public CategoryToDisplayName CategoryToDisplayName { get; }

			public ColorSchemeResult(List<ColoringGroup> colorSchemeGroups, IDictionary<CategoryKey, ColorRuleType> categoryToRuleTypeDictionary, CategoryToDisplayName categoryToDisplayName)
			{
				ColorSchemeGroups = colorSchemeGroups;
				CategoryToRuleTypeDictionary = categoryToRuleTypeDictionary;
				CategoryToDisplayName = categoryToDisplayName;
			}

			/// <summary>
			/// Linear search by coloring Id; the first group with an equal Id wins. Returns false,
			/// with both outputs null, when no group matches.
			/// </summary>
			public bool TryGetCategoriesForColoring(Coloring coloring, out List<CategoryKey> categories, out CategoryToDisplayName categoryKeyToDisplayName)
			{
				categories = null;
				categoryKeyToDisplayName = null;
				foreach (ColoringGroup group in ColorSchemeGroups)
				{
					if (coloring.Id.Equals(group.Id))
					{
						categories = group.Categories;
						categoryKeyToDisplayName = group.CategoryToDisplayName;
						break;
					}
				}
				return categories != null;
			}
		}

		private const int ColumnImageIndex = 0;

		private const int CustomSchemeImageIndex = 1;

		private const int DefaultSchemeImageIndex = 2;

		/// <summary>
		/// A single shared instance that always sits first in the combo. The selection handler
		/// detects it by reference and turns it into CategoryKey.Empty.
		/// </summary>
		private static readonly CategoryKey CellValuesCategoryKey = new CategoryKey(Resources.CellValues);

		/// <summary>
		/// Owns the trigger subscriptions made by SetUpTriggers; it is replaced on every
		/// UpdateControl and disposed with the control.
		/// </summary>
		private ExternalEventManager eventManager;

		private ColoringCollection colorings;

		private Visualization visualization;

		private ColoringPropertyPage propertyPage;

		/// <summary>
		/// True while the control sets its own widgets, so the combo and checkbox handlers do not
		/// write into the document.
		/// </summary>
		private bool isUpdating;

		private ContextMenuInfo contextMenuInfo;

		public CrossTableMasterDetailsControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, value: true);
			InitializeComponent();
			// Dropping the paging state on close makes the next Opening start again from the first
			// page.
			addContextMenuStrip.Closing += delegate
			{
				contextMenuInfo = null;
			};
			// Added in this order so the indexes are 0 column, 1 custom group, 2 default group,
			// matching the constants and the node factories.
			imageList.Images.Clear();
			imageList.Images.Add(Resources.ColorColumn);
			imageList.Images.Add(Resources.ColorGroup);
			imageList.Images.Add(Resources.ColorDefaultGroup);
			// Mirrors the checkbox into the selected coloring's ColorByOther.Enabled. Programmatic
			// changes made during UpdateControl are ignored.
			colorByOthercheckBox.CheckedChanged += delegate
			{
				if (!isUpdating)
				{
					Coloring selectedColoring = propertyPage.SelectedColoring;
					if (selectedColoring?.ColorByOther != null)
					{
						selectedColoring.ColorByOther.Enabled = colorByOthercheckBox.Checked;
					}
				}
			};
		}

		/// <summary>
		/// The control must already be a descendant of a ColoringPropertyPage, because GetAncestor
		/// on the control supplies propertyPage. After filling the widgets it selects the first
		/// group, if any, which runs AfterSelect.
		/// </summary>
		internal void Initialize(ColoringCollection coloringCollection)
		{
			colorings = coloringCollection;
			propertyPage = Elteno.Dxp.Forms.Framework.Utilities.ControlHelper.GetAncestor<ColoringPropertyPage>(this);
			visualization = coloringCollection.Context.GetAncestor<Visualization>();
			UpdateControl();
			if (mappingsTreeView.Nodes.Count > 0)
			{
				mappingsTreeView.SelectedNode = mappingsTreeView.Nodes[0];
			}
			propertyPage.ViewStateChanged += delegate
			{
				UpdateColorByOtherControls();
			};
		}

		/// <summary>
		/// Collapses table rows 6 and 7, which hold the color-by-other checkbox and expression
		/// tray, to zero height.
		/// </summary>
		public void HideColorByOther()
		{
			RowStyle colorByExpressionsDividerCellRowStyle = tableLayoutPanel.RowStyles[6];
			colorByExpressionsDividerCellRowStyle.Height = 0f;
			colorByExpressionsDividerCellRowStyle.SizeType = SizeType.Absolute;
			RowStyle colorByExpressionsCellRowStyle = tableLayoutPanel.RowStyles[7];
			colorByExpressionsCellRowStyle.Height = 0f;
			colorByExpressionsCellRowStyle.SizeType = SizeType.Absolute;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
				if (eventManager != null)
				{
					eventManager.Dispose();
					eventManager = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Linear scan with AreEqual. It returns the element from list, not the argument, so
		/// callers can remove that exact instance.
		/// </summary>
		private static ColorSchemeNode Find(IEnumerable<ColorSchemeNode> list, ColorSchemeNode node)
		{
			foreach (ColorSchemeNode n in list)
			{
				if (n.AreEqual(node))
				{
					return n;
				}
			}
			return null;
		}

		private static TreeNode CreateTreeNode(ColorSchemeNode node)
		{
			return new TreeNode(node.Name, node.ImageIndex, node.ImageIndex)
			{
				Tag = node,
				ContextMenuStrip = node.ContextMenu
			};
		}

		/// <summary>
		/// Reconciles treeNodes with nodes while keeping existing TreeNode objects, and returns
		/// only the newly created ones. It assumes both are sorted by name and empties nodes as it
		/// goes. Example: tree [A, C] and nodes [A, B, D]. A matches and is kept. B is inserted
		/// before C, giving [A, B, C] with lastIndexInserted 2. D finds no larger name, so it is
		/// appended to give [A, B, C, D]. The method returns [B, D].
		/// </summary>
		private static IList<TreeNode> MergeTreeNodes(IList<ColorSchemeNode> nodes, TreeNodeCollection treeNodes)
		{
			List<TreeNode> newNodes = new List<TreeNode>();
			List<TreeNode> tempList = new List<TreeNode>();
			// First pass: matched descriptors leave the pending list, and tree nodes with no match
			// are collected for removal.
			foreach (TreeNode n in treeNodes)
			{
				if (!(n.Tag is ColorSchemeNode n2))
				{
					throw new Exception("Incorrect type");
				}
				ColorSchemeNode matchingNode = Find(nodes, n2);
				if (matchingNode != null)
				{
					nodes.Remove(matchingNode);
				}
				else
				{
					tempList.Add(n);
				}
			}
			// Removal happens after the loop because a TreeNodeCollection cannot change while it
			// is being enumerated.
			foreach (TreeNode n3 in tempList)
			{
				treeNodes.Remove(n3);
			}
			int lastIndexInserted = 0;
			List<ColorSchemeNode> tempListNode = new List<ColorSchemeNode>();
			// Sorted insertion: each pending node goes before the first existing node whose name
			// is not smaller, searching only after the previous insertion to keep the order.
			foreach (ColorSchemeNode n4 in nodes)
			{
				for (int i = lastIndexInserted; i < treeNodes.Count; i++)
				{
					ColorSchemeNode matchingNode2 = (ColorSchemeNode)treeNodes[i].Tag;
					if (string.Compare(n4.Name, matchingNode2.Name, StringComparison.CurrentCulture) <= 0)
					{
						TreeNode treeNode = CreateTreeNode(n4);
						newNodes.Add(treeNode);
						treeNodes.Insert(i, treeNode);
						tempListNode.Add(n4);
						lastIndexInserted = i + 1;
						break;
					}
				}
			}
			foreach (ColorSchemeNode n2 in tempListNode)
			{
				nodes.Remove(n2);
			}
			// Whatever found no larger name is appended at the end, still in input order.
			foreach (ColorSchemeNode n5 in nodes)
			{
				TreeNode treeNode2 = CreateTreeNode(n5);
				treeNodes.Add(treeNode2);
				newNodes.Add(treeNode2);
			}
			return newNodes;
		}

		private IList<TreeNode> UpdateGroupNodes(List<Coloring> colorings)
		{
			List<ColorSchemeNode> tempList = new List<ColorSchemeNode>();
			foreach (Coloring coloring in colorings)
			{
				tempList.Add(GroupNode.CreateGroupNode(coloring, groupNodeContextMenuStrip));
			}
			return MergeTreeNodes(tempList, mappingsTreeView.Nodes);
		}

		/// <summary>
		/// Rebuilds one group's children from its category list. Labels come from the result's
		/// display-name map, and each node carries the group's default flag.
		/// </summary>
		private void UpdateCategories(TreeNodeCollection categoryTreeNodes, List<CategoryKey> categories, CategoryToDisplayName categoryKeyToDisplayName, bool isDefaultColoringScheme)
		{
			List<ColorSchemeNode> tempList = new List<ColorSchemeNode>();
			foreach (CategoryKey categoryKey in categories)
			{
				string displayName = categoryKeyToDisplayName.GetDisplayName(categoryKey);
				tempList.Add(CategoryNode.CreateCategoryNode(categoryKey, displayName, isDefaultColoringScheme, categoryNodeContextMenuStrip));
			}
			MergeTreeNodes(tempList, categoryTreeNodes);
		}

		/// <summary>
		/// Returns the top-level node whose coloring is the same instance, or null. A null coloring
		/// never matches.
		/// </summary>
		private TreeNode FindGroup(Coloring coloring)
		{
			TreeNode resultNode = null;
			foreach (TreeNode n in mappingsTreeView.Nodes)
			{
				if (!(n.Tag is GroupNode gn))
				{
					throw new Exception("Incorrect type");
				}
				if (gn.Coloring == coloring)
				{
					resultNode = n;
					break;
				}
			}
			return resultNode;
		}

		/// <summary>
		/// Prefers a newly added group, then falls back to the first group if nothing is selected.
		/// It then makes sure the page's category belongs to the page's selected coloring.
		/// </summary>
		private void SetSelection(TreeNode addedGroup)
		{
			if (addedGroup != null)
			{
				mappingsTreeView.SelectedNode = addedGroup;
			}
			if (mappingsTreeView.SelectedNode == null && mappingsTreeView.Nodes.Count > 0)
			{
				mappingsTreeView.SelectedNode = mappingsTreeView.Nodes[0];
			}
			if (mappingsTreeView.Nodes.Count > 0)
			{
				TreeNode groupNode = FindGroup(propertyPage.SelectedColoring);
				if (groupNode != null)
				{
					SelectCategoryInGroup(groupNode);
				}
			}
		}

		/// <summary>
		/// Merges groups, then each group's categories, inside BeginUpdate/EndUpdate. Groups
		/// missing from the result keep their children. The first newly created group becomes the
		/// selection, so a coloring that was just added is shown. Highlighting is cleared before
		/// the selection changes and reapplied after it.
		/// </summary>
		private void UpdateTreeView(ColorSchemeResult colorSchemeResult)
		{
			List<Coloring> colorings = new List<Coloring>();
			foreach (ColoringGroup coloringGroup in colorSchemeResult.ColorSchemeGroups)
			{
				colorings.Add(coloringGroup.ColoringHandle.AttachedLiveNode);
			}
			mappingsTreeView.BeginUpdate();
			IList<TreeNode> newNodes = UpdateGroupNodes(colorings);
			foreach (TreeNode group in mappingsTreeView.Nodes)
			{
				if (!(group.Tag is GroupNode gn))
				{
					throw new Exception("Expected a GroupNode");
				}
				if (colorSchemeResult.TryGetCategoriesForColoring(gn.Coloring, out var categories, out var categoryKeyToDisplayName))
				{
					UpdateCategories(group.Nodes, categories, categoryKeyToDisplayName, gn.Coloring.IsDefaultScheme);
				}
			}
			TreeNode newGroup = ((newNodes.Count > 0) ? newNodes[0] : null);
			ClearVirtualSelection();
			SetSelection(newGroup);
			ShowVirtualSelection();
			mappingsTreeView.EndUpdate();
		}

		/// <summary>
		/// Rebuilds the combo and triggers from the visualization's current axes. Triggers are
		/// rebuilt first so that axis changes are tracked from this state on.
		/// </summary>
		private void UpdateControl()
		{
			try
			{
				isUpdating = true;
				SetUpTriggers();
				colorByComboBox.Items.Clear();
				ImmutableList<string> axisExpressionParts = GetMeasureAxisExpressionParts(visualization);
				bool hasTabularAxisExpressions = axisExpressionParts.Count > 0;
				colorByComboBox.Enabled = hasTabularAxisExpressions;
				addGroupButton.Enabled = hasTabularAxisExpressions;
				// With no measure expressions there is nothing to color, so the tree is emptied
				// and adding is disabled.
				if (!hasTabularAxisExpressions)
				{
					mappingsTreeView.BeginUpdate();
					mappingsTreeView.Nodes.Clear();
					mappingsTreeView.EndUpdate();
				}
				else
				{
					bool hasSelectedItem = false;
					colorByComboBox.Items.Add(CellValuesCategoryKey);
					// With more than one measure expression only cell values can be chosen, so the
					// combo is locked on that entry.
					if (axisExpressionParts.Count > 1)
					{
						colorByComboBox.Enabled = false;
						colorByComboBox.SelectedIndex = 0;
						hasSelectedItem = true;
					}
					else
					{
						colorByComboBox.Enabled = true;
						Dictionary<CategoryKey, Direction> colorByInfo = new Dictionary<CategoryKey, Direction>();
						CategoryKey currentColorByCategory = GetColorCategory(visualization);
						// Row axis entries come before column axis entries. An expression on both
						// axes is listed once, under Horizontal.
						hasSelectedItem |= InitMeasuresFromAxis(GetRowAxis(visualization), currentColorByCategory, Direction.Horizontal, colorByInfo);
						hasSelectedItem |= InitMeasuresFromAxis(GetColumnAxis(visualization), currentColorByCategory, Direction.Vertical, colorByInfo);
					}
					// An empty color category matches no axis entry, so the selection falls back
					// to the cell values entry at index 0.
					if (!hasSelectedItem)
					{
						colorByComboBox.SelectedIndex = 0;
					}
					UpdateColorByOtherControls();
				}
			}
			finally
			{
				isUpdating = false;
			}
		}

		/// <summary>
		/// Syncs the lower panel with the page's selected coloring. A coloring that is no longer
		/// attached to the document is skipped, leaving the panel as it was.
		/// </summary>
		private void UpdateColorByOtherControls()
		{
			Coloring sc = propertyPage.SelectedColoring;
			if (sc != null && !((DocumentNode)sc).IsAttached)
			{
				return;
			}
			string displayName = sc?.DisplayName ?? string.Empty;
			string text = string.Format(CultureInfo.InvariantCulture, Elteno.Dxp.Forms.Properties.Resources.ColoringDetailsHeaderText, displayName);
			colorByExpressionsDividerLabel.Text = text;
			SetColorByOtherExpression(sc);
			colorByOthercheckBox.Enabled = sc != null;
			CheckBox obj = colorByOthercheckBox;
			// A null coloring or null ColorByOther counts as unchecked. The expression tray is
			// editable only while the box is checked.
			bool? num = sc?.ColorByOther?.Enabled;
			obj.Checked = num == true;
			colorByOtherExpression.Enabled = colorByOthercheckBox.Checked;
		}

		private void SetColorByOtherExpression(Coloring coloring)
		{
			if (coloring?.ColorByOther != null)
			{
				colorByOtherExpression.ReplaceExpressionAdapter(new PlotColumnExpressionAdapter(coloring.ColorByOther, true, false));
			}
			else
			{
				colorByOtherExpression.Reset();
			}
		}

		/// <summary>
		/// Only cross tables and heat maps expose a color category. Other visualizations get a
		/// trigger that never fires.
		/// </summary>
		private static Trigger GetColorCategoryTrigger(Visualization visualization)
		{
			if (visualization is CrossTablePlot)
			{
				return Trigger.CreatePropertyTrigger(visualization, CrossTablePlot.PropertyNames.ColorCategory);
			}
			if (visualization is HeatMap)
			{
				return Trigger.CreatePropertyTrigger(visualization, HeatMap.PropertyNames.ColorCategory);
			}
			return Trigger.NeverTrigger;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Lower case is necessary to match expression naming conventions")]
		private static CategoryKey GetColorCategory(Visualization visualization)
		{
			CrossTablePlot crossTablePlot = visualization as CrossTablePlot;
			if (crossTablePlot != null)
			{
				return crossTablePlot.ColorCategory;
			}
			HeatMap heatMap = visualization as HeatMap;
			if (heatMap != null)
			{
				return heatMap.ColorCategory;
			}
			return CategoryKey.Empty;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Lower case is necessary to match expression naming conventions")]
		private void PopulateWithColumns(ToolStripItemCollection collection)
		{
			if (propertyPage.ComputedResult?.Value == null)
			{
				return;
			}
			IDictionary<CategoryKey, ColorRuleType> categoryToRuleTypeDictionary = contextMenuInfo.CategoryToRuleTypeDictionary;
			CategoryToDisplayName categoryKeyToName = contextMenuInfo.CategoryToDisplayName;
			int columnCounter = 0;
			foreach (KeyValuePair<CategoryKey, ColorRuleType> pair in categoryToRuleTypeDictionary)
			{
				if (pair.Value == ColorRuleType.TrafficLights)
				{
					continue;
				}
				if (columnCounter >= contextMenuInfo.ContextMenuItemCounter)
				{
					string displayName = categoryKeyToName.GetDisplayName(pair.Key);
					ToolStripItem toolStripItem = collection.Add(displayName);
					toolStripItem.Click += AddColumnToolStripMenuItems_Click;
					toolStripItem.Tag = pair.Key;
					// Stops right after the 20th item of this page; the break skips the increment
					// below.
					if (columnCounter + 1 - contextMenuInfo.ContextMenuItemCounter > 19)
					{
						break;
					}
				}
				columnCounter++;
			}
			contextMenuInfo.ContextMenuItemCounter += 20;
			// The "more" item gets a single placeholder child so WinForms shows an arrow. Its
			// DropDownOpening handler replaces that child with the next page.
			if (contextMenuInfo.ContextMenuItemCounter < categoryToRuleTypeDictionary.Count)
			{
				ToolStripMenuItem item = (ToolStripMenuItem)collection.Add(Elteno.Dxp.Forms.Properties.Resources.ColorAddGroupingButtonMoreText);
				item.DropDownOpening += SubMenuContextMenuStrip_Opening;
				item.DropDownItems.Add(Elteno.Dxp.Forms.Properties.Resources.ColorAddGroupingButtonDummyText);
			}
		}

		private static IDataAxis GetRowAxis(Visualization visualization)
		{
			CrossTablePlot crossTablePlot = visualization as CrossTablePlot;
			if (crossTablePlot != null)
			{
				return crossTablePlot.RowAxis;
			}
			HeatMap heatMap = visualization as HeatMap;
			if (heatMap != null)
			{
				return heatMap.YAxis;
			}
			return null;
		}

		private static IDataAxis GetColumnAxis(Visualization visualization)
		{
			CrossTablePlot crossTablePlot = visualization as CrossTablePlot;
			if (crossTablePlot != null)
			{
				return crossTablePlot.ColumnAxis;
			}
			HeatMap heatMap = visualization as HeatMap;
			if (heatMap != null)
			{
				return heatMap.XAxis;
			}
			return null;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Lower case is necessary to match the expression naming convention")]
		private static ImmutableList<string> GetMeasureAxisExpressionParts(Visualization visualization)
		{
			CrossTablePlot crossTablePlot = visualization as CrossTablePlot;
			if (crossTablePlot != null)
			{
				return new ImmutableList<string>(crossTablePlot.MeasureAxis.AxisExpressionDisplayNameToDataType.Keys);
			}
			HeatMap heatMap = visualization as HeatMap;
			if (heatMap != null)
			{
				return new ImmutableList<string>(heatMap.MeasureAxis.AxisExpressionDisplayNameToDataType.Keys);
			}
			return new ImmutableList<string>(Array.Empty<string>());
		}

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Lower case is necessary to match expression naming conventions")]
		private static CxxDataHierarchy GetHierarchy(Visualization visualization, CategoryKey selectedCategory, out int hierarchyLevel)
		{
			IDataAxis rowAxis = GetRowAxis(visualization);
			IDataAxis columnAxis = GetColumnAxis(visualization);
			CxxDataHierarchy hierarchy = (GetExpressionParts(rowAxis, columnAxis)[selectedCategory] == Direction.Horizontal ? rowAxis.Categorical.RowMapper : columnAxis.Categorical.RowMapper).Hierarchy;
			hierarchyLevel = -1;
			if (hierarchy != null)
			{
				for (int i = 0; i < hierarchy.LevelCount; i++)
				{
					if (hierarchy.GetLevelName(i) == selectedCategory.ToString())
					{
						hierarchyLevel = i;
						break;
					}
				}
			}
			return hierarchy;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Lower case is necessary to match expression naming conventions")]
		private static ICollection<CategoryKey> GetMeasureValues(Visualization visualization, CategoryKey selectedCategory, out CategoryToDisplayName displayNames)
		{
			List<CategoryKey> result = new List<CategoryKey>();
			Dictionary<CategoryKey, string> displayNameDictionary = new Dictionary<CategoryKey, string>();
			if (selectedCategory.IsEmpty)
			{
				foreach (string axisExpression in GetMeasureAxisExpressionParts(visualization))
				{
					CategoryKey key = new CategoryKey(axisExpression);
					result.Add(key);
					if (!displayNameDictionary.ContainsKey(key))
					{
						displayNameDictionary.Add(key, axisExpression);
					}
				}
				displayNames = new CategoryToDisplayName(displayNameDictionary);
				return result;
			}
			IndexSet nodeIndexes = null;
			int hierarchyLevel;
			CxxDataHierarchy hierarchy = GetHierarchy(visualization, selectedCategory, out hierarchyLevel);
			if (hierarchy != null && hierarchyLevel != -1)
			{
				nodeIndexes = hierarchy.GetNodesForLevel(hierarchyLevel);
			}
			if (nodeIndexes != null && nodeIndexes.Count > 0)
			{
				IEnumerable<object> nodeKeys = hierarchy.GetNodeKeys(nodeIndexes);
				IEnumerable<string> nodeValues = hierarchy.GetFormattedNodeValues(nodeIndexes);
				// Both enumerators advance together exactly nodeIndexes.Count times, so keys and
				// formatted values are paired by position.
				int i = 0;
				using IEnumerator<object> key2 = nodeKeys.GetEnumerator();
				using IEnumerator<string> displayName = nodeValues.GetEnumerator();
				while (i < nodeIndexes.Count)
				{
					key2.MoveNext();
					displayName.MoveNext();
					CategoryKey categoryKey = new CategoryKey(key2.Current);
					// Repeated keys are kept once, with the first display name. For keys [x, y, x]
					// the result is [x, y].
					if (!result.Contains(categoryKey))
					{
						result.Add(categoryKey);
						if (!displayNameDictionary.ContainsKey(categoryKey))
						{
							displayNameDictionary.Add(categoryKey, displayName.Current);
						}
					}
					i++;
				}
			}
			displayNames = new CategoryToDisplayName(displayNameDictionary);
			return result;
		}

		/// <summary>
		/// Adds each eligible expression of one axis to the combo and records its axis in
		/// colorByInfo. Returns true when the current color category was found and selected.
		/// </summary>
		private bool InitMeasuresFromAxis(IDataAxis axis, CategoryKey currentColorByCategory, Direction direction, Dictionary<CategoryKey, Direction> colorByInfo)
		{
			DataType dataType = DataType.Undefined;
			IImageAxis imageAxis = axis as IImageAxis;
			bool hasSelectedItem = false;
			for (int i = 0; i < axis.PlotExpressionParsed.AxisExpressions.Count; i++)
			{
				AxisExpressionParsed axisExpression = axis.PlotExpressionParsed.AxisExpressions[i];
				// Only image axes report a data type. For other axes dataType stays Undefined, so
				// the Binary check never excludes their expressions.
				if (imageAxis != null)
				{
					DataValueProperties properties = imageAxis.Labels.DataValueProperties(i);
					dataType = ((properties != null) ? properties.DataType : DataType.Undefined);
				}
				// Eligible means the expression names no data table or hierarchy and is not
				// binary. AddExpressionParts applies the same filter, which keeps combo entries
				// and hierarchy lookups in step.
				if (axisExpression.DataTableAndAxisHierarchyNames.Count == 0 && dataType != DataType.Binary)
				{
					CategoryKey key = new CategoryKey(axisExpression.GetDisplayName(null));
					if (!colorByInfo.ContainsKey(key))
					{
						colorByInfo.Add(key, direction);
						colorByComboBox.Items.Add(key);
						if (currentColorByCategory.Equals(key))
						{
							colorByComboBox.SelectedIndex = colorByComboBox.Items.Count - 1;
							hasSelectedItem = true;
						}
					}
				}
			}
			return hasSelectedItem;
		}

		/// <summary>
		/// Maps each eligible expression to its axis, with the row axis filled first so it wins on
		/// duplicate names.
		/// </summary>
		private static IDictionary<CategoryKey, Direction> GetExpressionParts(IDataAxis rowAxis, IDataAxis columnAxis)
		{
			Dictionary<CategoryKey, Direction> result = new Dictionary<CategoryKey, Direction>();
			AddExpressionParts(rowAxis, Direction.Horizontal, result);
			AddExpressionParts(columnAxis, Direction.Vertical, result);
			return result;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Match expression naming convetions (lower case)")]
		private static void AddExpressionParts(IDataAxis axis, Direction direction, IDictionary<CategoryKey, Direction> expressionParts)
		{
			DataType dataType = DataType.Undefined;
			IImageAxis imageAxis = axis as IImageAxis;
			for (int i = 0; i < axis.PlotExpressionParsed.AxisExpressions.Count; i++)
			{
				AxisExpressionParsed axisExpression = axis.PlotExpressionParsed.AxisExpressions[i];
				if (imageAxis != null)
				{
					DataValueProperties properties = imageAxis.Labels.DataValueProperties(i);
					dataType = ((properties != null) ? properties.DataType : DataType.Undefined);
				}
				if (axisExpression.DataTableAndAxisHierarchyNames.Count == 0 && dataType != DataType.Binary)
				{
					CategoryKey key = new CategoryKey(axisExpression.GetDisplayName(null));
					if (!expressionParts.ContainsKey(key))
					{
						expressionParts.Add(key, direction);
					}
				}
			}
		}

		/// <summary>
		/// Removes the coloring selected on the page from the collection; the tree is not edited
		/// here.
		/// </summary>
		private void DeleteGroup()
		{
			Coloring coloring = propertyPage.SelectedColoring;
			if (coloring != null)
			{
				colorings.Remove(coloring);
			}
		}

		/// <summary>
		/// Opens the grouping dialog modally, only when the selected coloring is in the tree and a
		/// computed result exists to supply the columns and rule types.
		/// </summary>
		private void EditGroup()
		{
			Coloring coloring = propertyPage.SelectedColoring;
			if (coloring == null)
			{
				return;
			}
			ColorSchemeResult result = propertyPage.ComputedResult?.Value.ColoringsResult;
			if (FindGroup(coloring) != null && result != null)
			{
				using GroupingsDialog dialog = new GroupingsDialog();
				dialog.EditGrouping(colorings, result.CategoryToRuleTypeDictionary, result.CategoryToDisplayName, coloring);
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// Locks the tree and the buttons while a computation runs; OnNewResult turns them back on.
		/// </summary>
		public void OnEnterProgress()
		{
			mappingsTreeView.Enabled = false;
			addGroupButton.Enabled = false;
			editGroupButton.Enabled = false;
			deleteGroupButton.Enabled = false;
		}

		/// <summary>
		/// Recomputes when the plot's data values or its color category change.
		/// </summary>
		public static Trigger GetComputerTrigger(DocumentNode node)
		{
			Visualization visualization = node.Context.GetAncestor<Visualization>();
			return Trigger.CreateCompositeTrigger(visualization.PlotDataModel.ValuesTrigger, GetColorCategoryTrigger(visualization));
		}

		public static void OnCompute(DocumentNode node, ColoringComputerResult result)
		{
			result.ColoringsResult = OnCompute(node);
		}

		/// <summary>
		/// Builds the snapshot shown in the tree. It returns null while the visualization waits for
		/// streaming data. The visualization must implement ITabularColoringPlot, because of the
		/// cast below.
		/// </summary>
		private static ColorSchemeResult OnCompute(DocumentNode node)
		{
			ColoringCollection col = GetColoringCollection(node);
			if (col == null)
			{
				Coloring coloring = node as Coloring;
				if (coloring != null)
				{
					col = coloring.GetAncestor<ColoringCollection>();
				}
			}
			// The collection is reached from the node itself or from the Coloring's ancestor.
			Visualization visualization = col.Context.GetAncestor<Visualization>();
			if (visualization.IsAwaitingStreamingData())
			{
				return null;
			}
			CategoryKey colorCategory = GetColorCategory(visualization);
			ICollection<CategoryKey> categoryKeys = GetMeasureValues(visualization, colorCategory, out var categoryToDisplayName);
			Dictionary<CategoryKey, ColorRuleType> categoryToRuleType = new Dictionary<CategoryKey, ColorRuleType>();
			ColorRuleType ruleType = default(ColorRuleType);
			// Records one rule type per category; the bool returned by TryGetTypeForCategory is
			// not checked.
			foreach (CategoryKey categoryKey in categoryKeys)
			{
				((ITabularColoringPlot)visualization).TryGetTypeForCategory(categoryKey, out ruleType);
				categoryToRuleType.Add(categoryKey, ruleType);
			}
			IDictionary<Coloring, List<CategoryKey>> groups = col.GetColoringsWithCategories(categoryKeys);
			List<ColoringGroup> groupingInformation = new List<ColoringGroup>();
			foreach (KeyValuePair<Coloring, List<CategoryKey>> pair in groups)
			{
				groupingInformation.Add(new ColoringGroup(pair.Key, pair.Value, categoryToDisplayName));
			}
			// Groups are sorted by display name in the current culture, the order MergeTreeNodes
			// expects when it inserts, and each group's categories are sorted as well.
			groupingInformation.Sort((ColoringGroup a, ColoringGroup b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCulture));
			foreach (ColoringGroup coloringGroup in groupingInformation)
			{
				coloringGroup.Categories.Sort();
			}
			return new ColorSchemeResult(groupingInformation, categoryToRuleType, categoryToDisplayName);
		}

		/// <summary>
		/// A null result, as during streaming, leaves the tree as it was. While the update runs,
		/// AfterSelect raises view-state changes only when the selected coloring actually changes.
		/// </summary>
		public void OnNewResult()
		{
			ColorSchemeResult result = propertyPage.ComputedResult?.Value.ColoringsResult;
			if (result == null)
			{
				return;
			}
			try
			{
				isUpdating = true;
				UpdateTreeView(result);
				mappingsTreeView.Enabled = true;
				SetButtonsEnabledStatus();
			}
			finally
			{
				isUpdating = false;
			}
		}

		private static ColoringCollection GetColoringCollection(DocumentNode node)
		{
			ColoringCollection coloringCollection = node as ColoringCollection;
			if (coloringCollection == null)
			{
				Coloring coloring = node as Coloring;
				if (coloring != null)
				{
					coloringCollection = coloring.GetAncestor<ColoringCollection>();
				}
			}
			return coloringCollection;
		}

		/// <summary>
		/// Replaces all subscriptions so that UpdateControl reruns when the mappings, the axis
		/// expressions, the color category or (for cross tables) color-by-other Enabled change.
		/// Display-name changes of any coloring are passed as a separate trigger.
		/// </summary>
		private void SetUpTriggers()
		{
			if (eventManager != null)
			{
				eventManager.Dispose();
			}
			eventManager = new ExternalEventManager();
			if (visualization is CrossTablePlot ctp)
			{
				Trigger xAxisChange = Trigger.CreatePropertyTrigger(ctp.ColumnAxis, Axis.PropertyNames.PlotExpression);
				Trigger yAxisChange = Trigger.CreatePropertyTrigger(ctp.RowAxis, Axis.PropertyNames.PlotExpression);
				Trigger measureAxisChange = Trigger.CreatePropertyTrigger(ctp.MeasureAxis, Axis.PropertyNames.PlotExpression);
				Trigger colorCategoryChange = Trigger.CreatePropertyTrigger(ctp, CrossTablePlot.PropertyNames.ColorCategory);
				Trigger colorByOtherChange = Trigger.CreateSubTreeTrigger(ctp.Colorings, typeof(ColorByOtherExpression), ColorByOtherExpression.PropertyNames.Enabled);
				eventManager.AddEventHandler(UpdateControl, Trigger.CreateCompositeTrigger(colorings.MappingsTrigger, xAxisChange, yAxisChange, measureAxisChange, colorCategoryChange, colorByOtherChange), Trigger.CreateSubTreeTrigger(colorings, typeof(Coloring), Coloring.PropertyNames.DisplayName));
			}
			if (visualization is HeatMap h)
			{
				Trigger xAxisChange2 = Trigger.CreatePropertyTrigger(h.XAxis, Axis.PropertyNames.PlotExpression);
				Trigger yAxisChange2 = Trigger.CreatePropertyTrigger(h.YAxis, Axis.PropertyNames.PlotExpression);
				// For heat maps the measure axis is watched through DataConfiguration rather than
				// PlotExpression.
				Trigger measureAxisChange2 = Trigger.CreatePropertyTrigger(h.MeasureAxis, Axis.PropertyNames.DataConfiguration);
				Trigger colorCategoryChange2 = Trigger.CreatePropertyTrigger(h, HeatMap.PropertyNames.ColorCategory);
				eventManager.AddEventHandler(UpdateControl, Trigger.CreateCompositeTrigger(colorings.MappingsTrigger, xAxisChange2, yAxisChange2, measureAxisChange2, colorCategoryChange2), Trigger.CreateSubTreeTrigger(colorings, typeof(Coloring), Coloring.PropertyNames.DisplayName));
			}
		}

		private void AddGroupButton_Click(object sender, EventArgs e)
		{
			// Opens the add menu just below the button; its Opening handler fills it.
			addContextMenuStrip.Show(addGroupButton, 0, addGroupButton.Height);
		}

		private void EditGroupButton_Click(object sender, EventArgs e)
		{
			EditGroup();
		}

		private void DeleteGroupButton_Click(object sender, EventArgs e)
		{
			DeleteGroup();
		}

		/// <summary>
		/// Writes the chosen category into the plot. The cell values entry is stored as
		/// CategoryKey.Empty. The property change then fires the triggers that rerun UpdateControl
		/// and the computation.
		/// </summary>
		private void CategorySelectorComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (isUpdating)
			{
				return;
			}
			CategoryKey colorByCategory = (CategoryKey)colorByComboBox.SelectedItem;
			if (ReferenceEquals(colorByCategory, CellValuesCategoryKey))
			{
				colorByCategory = CategoryKey.Empty;
			}
			if (visualization is CrossTablePlot ct)
			{
				ct.ColorCategory = colorByCategory;
			}
			else if (visualization is HeatMap)
			{
				((HeatMap)visualization).ColorCategory = colorByCategory;
			}
		}

		private void EditGroupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			EditGroup();
		}

		private void DeleteGroupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DeleteGroup();
		}

		/// <summary>
		/// Selects the node under the cursor for any mouse button, so a right-click context menu
		/// acts on that node.
		/// </summary>
		private void MappingsTreeView_MouseDown(object sender, MouseEventArgs e)
		{
			TreeNode nodeAt = mappingsTreeView.GetNodeAt(e.X, e.Y);
			if (nodeAt != null)
			{
				mappingsTreeView.SelectedNode = nodeAt;
			}
		}

		private void AddGroupToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ColorSchemeResult result = propertyPage.ComputedResult?.Value.ColoringsResult;
			if (result != null)
			{
				using GroupingsDialog dialog = new GroupingsDialog();
				dialog.CreateGrouping(colorings, result.CategoryToRuleTypeDictionary, result.CategoryToDisplayName);
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// In one transaction, maps the clicked column to a coloring. An existing coloring is
		/// reused when its name equals the item text (ordinal), the column's rule type matches it
		/// or it uses TrafficLights, and it is not Categorical. In that case createdNew is set to
		/// true. Otherwise a new coloring named after the column is added. Any previous mapping of
		/// the key is removed before the new one is added.
		/// </summary>
		private void AddColumnToolStripMenuItems_Click(object sender, EventArgs e)
		{
			ToolStripItem tsender = (ToolStripItem)sender;
			CategoryKey categoryKey = (CategoryKey)tsender.Tag;
			string categoryDisplayName = tsender.Text;
			colorings.Transactions.ExecuteTransaction(delegate
			{
				Coloring c = null;
				bool createdNew = false;
				foreach (Coloring mapping in colorings)
				{
					if (mapping.DisplayName.EqualsOrdinal(categoryDisplayName) && visualization is ITabularColoringPlot itcp2 && itcp2.TryGetTypeForCategory(categoryKey, out var coloringType) && (coloringType == mapping.RuleType || mapping.RuleType == ColorRuleType.TrafficLights) && mapping.RuleType != ColorRuleType.Categorical)
					{
						createdNew = true;
						c = mapping;
						break;
					}
				}
				if (!createdNew)
				{
					c = colorings.AddNew(categoryDisplayName);
				}
				colorings.RemoveMapping(categoryKey);
				colorings.AddMapping(categoryKey, c);
			});
		}

		/// <summary>
		/// Cancels the menu when there is no computed result yet. Otherwise it keeps only the first
		/// two fixed items (add group and separator) and fills the first page of columns.
		/// </summary>
		private void AddContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			ColorSchemeResult colorSchemeResult = propertyPage.ComputedResult?.Value.ColoringsResult;
			if (colorSchemeResult == null)
			{
				e.Cancel = true;
				return;
			}
			contextMenuInfo = new ContextMenuInfo(colorSchemeResult.CategoryToRuleTypeDictionary, colorSchemeResult.CategoryToDisplayName);
			for (int i = addContextMenuStrip.Items.Count - 1; i > 1; i--)
			{
				addContextMenuStrip.Items.RemoveAt(i);
			}
			PopulateWithColumns(addContextMenuStrip.Items);
		}

		private void RemoveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (mappingsTreeView.SelectedNode != null && mappingsTreeView.SelectedNode.Tag is CategoryNode cn)
			{
				colorings.RemoveMapping(cn.CategoryKey);
			}
		}

		/// <summary>
		/// A page already holding more than the single placeholder has been filled, so it is not
		/// rebuilt.
		/// </summary>
		private void SubMenuContextMenuStrip_Opening(object sender, EventArgs e)
		{
			ToolStripItemCollection items = ((ToolStripDropDownItem)sender).DropDownItems;
			if (items.Count > 1)
			{
				return;
			}
			items.Clear();
			PopulateWithColumns(items);
		}

		/// <summary>
		/// Returns the child with an equal key, or null when the key is null or absent. It throws
		/// if any child is not a category node.
		/// </summary>
		private static TreeNode FindCategoryNode(CategoryKey categoryKey, TreeNodeCollection nodes)
		{
			if (categoryKey == null)
			{
				return null;
			}
			TreeNode resultNode = null;
			foreach (TreeNode n in nodes)
			{
				if (!(n.Tag is CategoryNode cn))
				{
					throw new Exception("Inccorect type");
				}
				if (categoryKey.Equals(cn.CategoryKey))
				{
					resultNode = n;
					break;
				}
			}
			return resultNode;
		}

		/// <summary>
		/// Keeps the page's category inside the given group. If the category is missing, the
		/// group's first category becomes current and a view-state change is raised.
		/// </summary>
		private void SelectCategoryInGroup(TreeNode groupNode)
		{
			if (FindCategoryNode(propertyPage.CategoryKey, groupNode.Nodes) == null && groupNode.Nodes.Count > 0)
			{
				if (!(groupNode.Nodes[0].Tag is CategoryNode cn))
				{
					throw new Exception("Inccorect type");
				}
				propertyPage.CategoryKey = cn.CategoryKey;
				propertyPage.InvokeViewStateChanged(this);
			}
		}

		/// <summary>
		/// Level 0 selects a coloring; a deeper level selects a category and its parent coloring. A
		/// coloring no longer attached to the document is ignored, and the method returns before
		/// highlighting is restored.
		/// </summary>
		private void MappingsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			ClearVirtualSelection();
			TreeNode selectedNode = mappingsTreeView.SelectedNode;
			Coloring previousColoring = propertyPage.SelectedColoring;
			if (selectedNode.Level == 0)
			{
				if (!(selectedNode.Tag is GroupNode gn))
				{
					throw new Exception("Incorrect type");
				}
				if (!((DocumentNode)gn.Coloring).IsAttached)
				{
					return;
				}
				propertyPage.SelectedColoring = gn.Coloring;
				SelectCategoryInGroup(selectedNode);
			}
			else
			{
				if (!(selectedNode.Tag is CategoryNode cn))
				{
					throw new Exception("Incorrect type");
				}
				GroupNode gn2 = (GroupNode)selectedNode.Parent.Tag;
				Coloring group = gn2.Coloring;
				if (!((DocumentNode)group).IsAttached)
				{
					return;
				}
				propertyPage.CategoryKey = cn.CategoryKey;
				propertyPage.SelectedColoring = group;
			}
			// Outside an update any selection notifies the page. During an update it notifies only
			// when the coloring changed.
			if (!ReferenceEquals(previousColoring, propertyPage.SelectedColoring) || !isUpdating)
			{
				propertyPage.InvokeViewStateChanged(this);
			}
			ShowVirtualSelection();
			SetButtonsEnabledStatus();
		}

		/// <summary>
		/// Resets every group and category node to the normal window colours.
		/// </summary>
		private void ClearVirtualSelection()
		{
			foreach (TreeNode group in mappingsTreeView.Nodes)
			{
				group.BackColor = SystemColors.Window;
				group.ForeColor = SystemColors.WindowText;
				foreach (TreeNode treeNode in group.Nodes)
				{
					treeNode.BackColor = SystemColors.Window;
					treeNode.ForeColor = SystemColors.WindowText;
				}
			}
		}

		/// <summary>
		/// Highlights the page state that the tree selection does not show. If the coloring's group
		/// is not the selected node, the group is shaded. If the group is selected, its current
		/// category child is shaded instead.
		/// </summary>
		private void ShowVirtualSelection()
		{
			TreeNode groupNode = FindGroup(propertyPage.SelectedColoring);
			if (groupNode != null && !groupNode.IsSelected)
			{
				DisplayVirtualSelection(groupNode);
			}
			if (groupNode != null && groupNode.IsSelected)
			{
				TreeNode categoryNode = FindCategoryNode(propertyPage.CategoryKey, groupNode.Nodes);
				if (categoryNode != null)
				{
					DisplayVirtualSelection(categoryNode);
				}
			}
			void DisplayVirtualSelection(TreeNode treeNode)
			{
				treeNode.BackColor = SystemColors.Control;
				treeNode.ForeColor = SystemColors.ControlText;
			}
		}

		/// <summary>
		/// Edit and delete are enabled only for a selected top-level group that is not the default
		/// scheme. Add depends only on measure expressions existing.
		/// </summary>
		private void SetButtonsEnabledStatus()
		{
			bool mappingSelected = false;
			TreeNode selectedNode = mappingsTreeView.SelectedNode;
			if (selectedNode != null)
			{
				if (!(selectedNode.Tag is ColorSchemeNode n))
				{
					throw new Exception("Incorrect type");
				}
				mappingSelected = selectedNode.Level == 0 && !n.IsDefaultColoringScheme;
			}
			deleteGroupButton.Enabled = mappingSelected;
			editGroupButton.Enabled = mappingSelected;
			addGroupButton.Enabled = GetMeasureAxisExpressionParts(visualization).Count > 0;
		}

		#region Managed stuff
		/// <summary>
		/// Designer layout. Row 5 holds the divider label, row 6 the checkbox and row 7 the
		/// expression tray, which HideColorByOther relies on.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrossTableMasterDetailsControl));
			this.addGroupButton = new System.Windows.Forms.Button();
			this.selectAxisToColorLabel = new System.Windows.Forms.Label();
			this.colorByComboBox = new System.Windows.Forms.ComboBox();
			this.mappingsTreeView = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.groupNodeContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.editGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editGroupButton = new System.Windows.Forms.Button();
			this.groupsLabel = new System.Windows.Forms.Label();
			this.addContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.categoryNodeContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.deleteGroupButton = new System.Windows.Forms.Button();
			this.colorByOtherExpression = new AxisTrayControl();
			this.colorByOthercheckBox = new System.Windows.Forms.CheckBox();
			this.colorByExpressionsDividerLabel = new LabelWithDivider();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.groupNodeContextMenuStrip.SuspendLayout();
			this.addContextMenuStrip.SuspendLayout();
			this.categoryNodeContextMenuStrip.SuspendLayout();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			resources.ApplyResources(this.addGroupButton, "addGroupButton");
			this.addGroupButton.Image = Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
			this.addGroupButton.Name = "addGroupButton";
			this.addGroupButton.UseVisualStyleBackColor = true;
			this.addGroupButton.Click += new System.EventHandler(this.AddGroupButton_Click);
			resources.ApplyResources(this.selectAxisToColorLabel, "selectAxisToColorLabel");
			this.selectAxisToColorLabel.Name = "selectAxisToColorLabel";
			resources.ApplyResources(this.colorByComboBox, "colorByComboBox");
			this.colorByComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.colorByComboBox.FormattingEnabled = true;
			this.colorByComboBox.Name = "colorByComboBox";
			this.colorByComboBox.SelectedIndexChanged += new System.EventHandler(this.CategorySelectorComboBox_SelectedIndexChanged);
			resources.ApplyResources(this.mappingsTreeView, "mappingsTreeView");
			this.tableLayoutPanel.SetColumnSpan(this.mappingsTreeView, 2);
			this.mappingsTreeView.HideSelection = false;
			this.mappingsTreeView.ImageList = this.imageList;
			this.mappingsTreeView.LineColor = System.Drawing.Color.White;
			this.mappingsTreeView.Name = "mappingsTreeView";
			this.tableLayoutPanel.SetRowSpan(this.mappingsTreeView, 3);
			this.mappingsTreeView.ShowNodeToolTips = true;
			this.mappingsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.MappingsTreeView_AfterSelect);
			this.mappingsTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MappingsTreeView_MouseDown);
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imageList, "imageList");
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.groupNodeContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.groupNodeContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editGroupToolStripMenuItem,
            this.deleteGroupToolStripMenuItem});
			this.groupNodeContextMenuStrip.Name = "contextMenuStrip1";
			resources.ApplyResources(this.groupNodeContextMenuStrip, "groupNodeContextMenuStrip");
			this.editGroupToolStripMenuItem.Name = "editGroupToolStripMenuItem";
			resources.ApplyResources(this.editGroupToolStripMenuItem, "editGroupToolStripMenuItem");
			this.editGroupToolStripMenuItem.Click += new System.EventHandler(this.EditGroupToolStripMenuItem_Click);
			this.deleteGroupToolStripMenuItem.Name = "deleteGroupToolStripMenuItem";
			resources.ApplyResources(this.deleteGroupToolStripMenuItem, "deleteGroupToolStripMenuItem");
			this.deleteGroupToolStripMenuItem.Click += new System.EventHandler(this.DeleteGroupToolStripMenuItem_Click);
			resources.ApplyResources(this.editGroupButton, "editGroupButton");
			this.editGroupButton.Name = "editGroupButton";
			this.editGroupButton.UseVisualStyleBackColor = true;
			this.editGroupButton.Click += new System.EventHandler(this.EditGroupButton_Click);
			resources.ApplyResources(this.groupsLabel, "groupsLabel");
			this.tableLayoutPanel.SetColumnSpan(this.groupsLabel, 3);
			this.groupsLabel.Name = "groupsLabel";
			this.addContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.addContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addGroupToolStripMenuItem,
            this.toolStripSeparator1});
			this.addContextMenuStrip.Name = "contextMenuStrip1";
			resources.ApplyResources(this.addContextMenuStrip, "addContextMenuStrip");
			this.addContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.AddContextMenuStrip_Opening);
			this.addGroupToolStripMenuItem.Name = "addGroupToolStripMenuItem";
			resources.ApplyResources(this.addGroupToolStripMenuItem, "addGroupToolStripMenuItem");
			this.addGroupToolStripMenuItem.Click += new System.EventHandler(this.AddGroupToolStripMenuItem_Click);
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			this.categoryNodeContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.categoryNodeContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeToolStripMenuItem});
			this.categoryNodeContextMenuStrip.Name = "categoryNodeContextMenuStrip";
			resources.ApplyResources(this.categoryNodeContextMenuStrip, "categoryNodeContextMenuStrip");
			this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
			resources.ApplyResources(this.removeToolStripMenuItem, "removeToolStripMenuItem");
			this.removeToolStripMenuItem.Click += new System.EventHandler(this.RemoveToolStripMenuItem_Click);
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.selectAxisToColorLabel, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.colorByComboBox, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.groupsLabel, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.mappingsTreeView, 0, 2);
			this.tableLayoutPanel.Controls.Add(this.addGroupButton, 2, 2);
			this.tableLayoutPanel.Controls.Add(this.editGroupButton, 2, 3);
			this.tableLayoutPanel.Controls.Add(this.deleteGroupButton, 2, 4);
			this.tableLayoutPanel.Controls.Add(this.colorByOtherExpression, 0, 7);
			this.tableLayoutPanel.Controls.Add(this.colorByOthercheckBox, 0, 6);
			this.tableLayoutPanel.Controls.Add(this.colorByExpressionsDividerLabel, 0, 5);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			resources.ApplyResources(this.deleteGroupButton, "deleteGroupButton");
			this.deleteGroupButton.Name = "deleteGroupButton";
			this.deleteGroupButton.UseVisualStyleBackColor = true;
			this.deleteGroupButton.Click += new System.EventHandler(this.DeleteGroupButton_Click);
			this.colorByOtherExpression.AllowDrop = true;
			resources.ApplyResources(this.colorByOtherExpression, "colorByOtherExpression");
			this.colorByOtherExpression.BackColor = System.Drawing.Color.White;
			this.colorByOtherExpression.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.colorByOtherExpression.Centered = false;
			this.tableLayoutPanel.SetColumnSpan(this.colorByOtherExpression, 2);
			this.colorByOtherExpression.DisplayExpression = false;
			this.colorByOtherExpression.ExcludeExpressionAlias = false;
			this.colorByOtherExpression.Name = "colorByOtherExpression";
			this.colorByOtherExpression.ShowBorder = true;
			this.colorByOtherExpression.ShowCumulativeSum = false;
			this.colorByOtherExpression.Vertical = false;
			resources.ApplyResources(this.colorByOthercheckBox, "colorByOthercheckBox");
			this.tableLayoutPanel.SetColumnSpan(this.colorByOthercheckBox, 2);
			this.colorByOthercheckBox.Name = "colorByOthercheckBox";
			this.colorByOthercheckBox.UseVisualStyleBackColor = true;
			resources.ApplyResources(this.colorByExpressionsDividerLabel, "colorByExpressionsDividerLabel");
			this.colorByExpressionsDividerLabel.AutoEllipsis = true;
			this.tableLayoutPanel.SetColumnSpan(this.colorByExpressionsDividerLabel, 3);
			this.colorByExpressionsDividerLabel.Name = "colorByExpressionsDividerLabel";
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel);
			this.DoubleBuffered = true;
			this.Name = "CrossTableMasterDetailsControl";
			this.groupNodeContextMenuStrip.ResumeLayout(false);
			this.addContextMenuStrip.ResumeLayout(false);
			this.categoryNodeContextMenuStrip.ResumeLayout(false);
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Owns the image list and context menus created with this.components, and is disposed in
		/// Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button addGroupButton;
		private System.Windows.Forms.Label selectAxisToColorLabel;
		private System.Windows.Forms.ComboBox colorByComboBox;
		private System.Windows.Forms.TreeView mappingsTreeView;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ContextMenuStrip groupNodeContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem editGroupToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteGroupToolStripMenuItem;
		private System.Windows.Forms.Button editGroupButton;
		private System.Windows.Forms.Label groupsLabel;
		private System.Windows.Forms.ContextMenuStrip addContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem addGroupToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ContextMenuStrip categoryNodeContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem removeToolStripMenuItem;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Button deleteGroupButton;
		private System.Windows.Forms.CheckBox colorByOthercheckBox;
		private LabelWithDivider colorByExpressionsDividerLabel;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private AxisTrayControl colorByOtherExpression;
	}
}
