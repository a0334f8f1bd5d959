/*
 * Builds and handles the right-click and drop-down menus for an axis tray, turning menu clicks
 * into changes to the axis expressions held by an expression adapter. One context menu is created
 * up front and rebuilt on every Opening event for the tray index that ShowContextMenu stored. A
 * second menu lists the expressions behind the grouped button shown when a tray is collapsed. Menu
 * items carry their tray index, and sometimes a prepared expression, in their Tag, and click
 * handlers apply the change through DoCommand so it runs as one transaction under a wait cursor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Components;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Internal class used when controlling the AxisTrayControl
	/// This class should really have been an inner class to AxisTrayControl, but because of a bug in the Visual Studio designer
	/// it had to go into a separate file
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class AxisTrayViewController : IDisposable
	{
		/// <summary>
		/// Class used as tag for Tool Strip Menu Items
		/// </summary>
		private class ItemTag
		{
			/// <summary>
			/// Tray button index the item acts on; when the tray is collapsed this is not an
			/// expression index (see GetExpressionIndex).
			/// </summary>
			public int Index { get; private set; }
			/// <summary>
			/// Prepared expression text applied by the auto-binning item; null for items that only
			/// need the index.
			/// </summary>
			public string Expression { get; private set; }

			public ItemTag(int index, string expression)
			{
				this.Index = index;
				this.Expression = expression;
			}
		}

		/// <summary>
		/// Both arguments are required; the owner parents modal dialogs and decides whether the
		/// axis-binding editor opens modally.
		/// </summary>
		public AxisTrayViewController(IExpressionAdapter expressionAdapter, Control owner)
		{
			Robustness.ValidateArgumentNotNull("expressionAdapter", expressionAdapter);
			Robustness.ValidateArgumentNotNull("owner", owner);

			this.contextMenu = new ContextMenuStrip();
			// Hooking Opening makes the menu be rebuilt each time it is shown, so it reflects the
			// current expressions and licenses.
			this.contextMenu.Opening += new CancelEventHandler(ContextMenuStrip_Opening);
			this.alternativeContextMenu = new ContextMenuStrip();

			this.owner = owner;
			this.expressionAdapter = expressionAdapter;

			// Computed once here: without either the expression or the column-selector license the
			// whole context menu is disabled.
			this.contextMenu.Enabled = IsLicensedToChangeExpression() || IsLicensedToChangeColumnSelector();
			// Properties are offered only when the adapter belongs to a visualization; callers can
			// still change this through the property.
			ShowPropertiesOption = expressionAdapter.Visualization != null;
		}

		public IExpressionAdapter ExpressionAdapter => this.expressionAdapter;

		public bool IsCollapsed
		{
			get
			{
				// Collapsed means a valid expression with four or more axis expressions, e.g. 4
				// expressions collapse into a grouped button while 3 stay as separate buttons.
				return this.expressionAdapter.InternalExpressions.IsValid && this.expressionAdapter.InternalExpressions.AxisExpressions.Count > 3;
			}
		}

		public bool ShowPropertiesOption { get; set; }

		/// <summary>
		/// Picks the move-item labels: a vertical tray says down/up where a horizontal one says
		/// left/right.
		/// </summary>
		public bool Vertical { get; set; }

		private bool AcceptsInput
		{
			// Every menu and popout entry point returns early when there is no main data table,
			// since all actions need columns to work on.
			get { return GetMainDataTable() != null; }
		}

		private bool AxisIsDescendantOfVisualization
		{
			// True only when the adapter's node is an Axis document node with a Visualization
			// among its ancestors.
			get { return (GetAxis() as DocumentNode)?.Context.GetAncestor<Visualization>() != null; }
		}

		/// <summary>
		/// Chooses one of four layouts: no axis node, a bound axis, a parameterized expression, or
		/// the full menu for an ordinary axis. A negative index or the Add button index gets the
		/// full menu without per-item entries such as remove, move and binning.
		/// </summary>
		public void BuildContextMenu(ContextMenuStrip contextMenuStrip, int index)
		{
			if (!this.AcceptsInput)
			{
				return;
			}

			// The check margin is needed because the auto-binning item shows its state through
			// Checked.
			contextMenuStrip.ShowCheckMargin = true;
			contextMenuStrip.ShowImageMargin = false;

			var axis = GetAxis();

			if (axis == null)
			{
				// Use case: Add button in Axis selector & several menu-items should be removed
				AddRemoveAllMenuItem(contextMenuStrip.Items);
				AddCustomExpressionMenu(contextMenuStrip.Items, index);
				return;
			}

			// A bound axis takes its columns from the binding, so only the binding items (and
			// Properties) are offered.
			if (IsAxisBound())
			{
				AddRemoveColumnFromMarkedMenu(contextMenuStrip.Items, index);
				return;
			}

			// Compared with true so that a null value falls through to the ordinary path.
			if (this.expressionAdapter.IsParameterized == true)
			{
				AddRemoveAllMenuItem(contextMenuStrip.Items);
				AddCustomExpressionMenu(contextMenuStrip.Items, index);
				if (ShowPropertiesOption == true && IsLicensedToChangeProperties())
					AddPropertiesMenuItem(contextMenuStrip.Items);

				return;
			}

			if (index >= 0 && !IsAddButton(index))
			{
				var removeIt = new ToolStripMenuItem(Resources.AxisSelectorMenuRemove);
				removeIt.Tag = new ItemTag(index, null);
				removeIt.Click += MenuRemoveItemClick;
				contextMenuStrip.Items.Add(removeIt);
			}

			AddRemoveAllMenuItem(contextMenuStrip.Items);

			AddSelectColumnsMenuItem(contextMenuStrip.Items);

			AddSeparator(contextMenuStrip.Items);

			if (index >= 0 && !IsAddButton(index))
			{
				var moveItemUpInHierarchy = new ToolStripMenuItem();
				moveItemUpInHierarchy.Text = Vertical ? Resources.AxisSelectorMenuMoveDown : Resources.AxisSelectorMenuMoveLeft;
				moveItemUpInHierarchy.Tag = new ItemTag(index, null);
				moveItemUpInHierarchy.Click += MenuMoveItemUpInHierarchyClick;
				// Moving toward the start is disabled for the first item, index 0.
				moveItemUpInHierarchy.Enabled = index > 0;
				contextMenuStrip.Items.Add(moveItemUpInHierarchy);

				var moveItemDownInHierarchy = new ToolStripMenuItem();
				moveItemDownInHierarchy.Text = Vertical ? Resources.AxisSelectorMenuMoveUp : Resources.AxisSelectorMenuMoveRight;
				moveItemDownInHierarchy.Tag = new ItemTag(index, null);
				moveItemDownInHierarchy.Click += MenuMoveItemDownInHierarchyClick;
				// Moving toward the end is disabled for the last expression; with 3 expressions,
				// index 2 cannot move further.
				moveItemDownInHierarchy.Enabled = index < expressionAdapter.InternalExpressions.AxisExpressions.Count - 1;

				contextMenuStrip.Items.Add(moveItemDownInHierarchy);

				AddSeparator(contextMenuStrip.Items);

				AddMergeIntoHierarchyMenuItem(contextMenuStrip.Items, index);

				AddAutoBinningMenuItem(contextMenuStrip.Items, index, axis);
			}

			AddColumnFromMarkedMenuItem(contextMenuStrip.Items, index);

			AddCustomExpressionMenu(contextMenuStrip.Items, index);

			AddSeparator(contextMenuStrip.Items);

			if (ShowPropertiesOption && IsLicensedToChangeProperties())
				AddPropertiesMenuItem(contextMenuStrip.Items);

			// Sections add separators freely; the trailing one is dropped so the menu never ends
			// on a separator.
			RemoveLastItemIfSeparator(contextMenuStrip.Items);
		}

		/// <summary>
		/// Menu for the grouped button: remove all, merge into hierarchy and custom expression,
		/// using index 0 because the grouped button stands for all expressions.
		/// </summary>
		public void BuildGroupedButtonShowContextMenu(ContextMenuStrip contextMenuStrip)
		{
			if (!AcceptsInput)
			{
				return;
			}

			// Layout is suspended so the strip is laid out once after all items are added.
			contextMenuStrip.SuspendLayout();

			AddRemoveAllMenuItem(contextMenu.Items);

			AddSeparator(contextMenuStrip.Items);

			AddMergeIntoHierarchyMenuItem(contextMenuStrip.Items, 0);

			AddCustomExpressionMenu(contextMenuStrip.Items, 0);

			contextMenuStrip.ResumeLayout();
		}

		/// <summary>
		/// Drop-down listing the expressions hidden behind the grouped button; clicking an entry
		/// opens the popout for that expression at the mouse.
		/// </summary>
		public void BuildGroupedButtonShowDropMenu(ContextMenuStrip contextMenuStrip)
		{
			if (!AcceptsInput)
			{
				return;
			}

			contextMenuStrip.SuspendLayout();

			ToolStripItemCollection items = contextMenuStrip.Items;

			AddSelectColumnsMenuItem(items);

			AddSeparator(items);

			// Only the first 25 expressions are listed; later ones are not reachable from this
			// menu.
			int maxItems = 25;

			int count = this.expressionAdapter.InternalExpressions.AxisExpressions.Count;

			for (int i = 0; i < Math.Min(maxItems, count); i++)
			{
				var displayName = this.expressionAdapter.InternalExpressions.AxisExpressions[i].GetDisplayName(this.expressionAdapter.DataTable, false, false, null);
				// Names longer than 30 characters are truncated to keep the menu narrow.
				if (displayName.Length > 30)
				{
					displayName = Strings.Truncate(displayName, 30);
				}
				var item = new ToolStripMenuItem(displayName);
				item.Tag = null;
				// A per-iteration copy is captured because a for loop shares one variable; without
				// it every click would use the value i had after the loop.
				var index = i;
				item.Click += (sender, args) => CreateAxisExpressionPopout(index).ShowAt(Control.MousePosition);
				// Hovering selects the item so it highlights as the mouse moves over it.
				item.MouseEnter += ToolStripItem_MouseEnter;
				items.Add(item);
			}

			contextMenuStrip.ResumeLayout();
		}

		/// <summary>
		/// Dispose contexts and release resources held by this instance.
		/// </summary>
		public void Dispose()
		{
			// After disposal the adapter is null, so members that read it can no longer be used.
			if (this.contextMenu != null)
			{
				this.contextMenu.Dispose();
				this.contextMenu = null;
			}

			if (this.alternativeContextMenu != null)
			{
				this.alternativeContextMenu.Dispose();
				this.alternativeContextMenu = null;
			}

			this.expressionAdapter = null;
		}

		public DataTable GetMainDataTable()
		{
			return this.expressionAdapter.DataTable;
		}

		/// <summary>
		/// Asks for a bin count starting at sliderPosition and replaces the expression at index
		/// with even-interval binning of that count. A cancelled dialog or a negative index changes
		/// nothing; heuristics are skipped so the chosen count is kept as entered.
		/// </summary>
		public void OpenNumberOfBinsDialog(int sliderPosition, int index)
		{
			using (var nBinsDialog = new NumberOfBinsDialog(sliderPosition))
			{
				if (nBinsDialog.ShowDialog(owner) == DialogResult.OK)
				{
					if (index < 0)
					{
						return;
					}

					// Old expression and bin count are read before the transaction, while the
					// dialog is still alive.
					var oldExpression = this.ExpressionAdapter.InternalExpressions.AxisExpressions[index];
					var binCount = nBinsDialog.NumberOfBins;
					DoCommand(delegate {
						// Set the expression without running heuristics
						this.ExpressionAdapter.SetExpressionWithoutHeuristics(oldExpression.WithNewBinCount(binCount, "BinByEvenIntervals"), index);
					});
				}
			}
		}

		/// <summary>
		/// location is in client coordinates of the active form, or the main form when none is
		/// active, and is converted to screen coordinates.
		/// </summary>
		public void ShowAxisExpressionPopout(Point location, int index)
		{
			if (!this.AcceptsInput)
			{
				return;
			}

			// Close if there is already one displayed for a potential double Click
			if (Form.ActiveForm is AxisExpressionPopout)
			{
				return;
			}

			Point point = (Form.ActiveForm ?? MainForm.Current).PointToScreen(location);

			if (this.IsCollapsed && index == 0)   //grouped button
			{
				// Old items are disposed before rebuilding so repeated openings do not accumulate
				// entries.
				ContextMenuUtilities.DisposeMenuContents(alternativeContextMenu);
				this.BuildGroupedButtonShowDropMenu(alternativeContextMenu);
				alternativeContextMenu.Show(point);
			}
			else
			{
				// Any button other than the grouped one opens a popout for its own expression.
				CreateAxisExpressionPopout(index).ShowAt(point);
			}
		}

		/// <summary>
		/// The index must be stored before Show, because the Opening handler reads it when
		/// rebuilding the menu.
		/// </summary>
		public void ShowContextMenu(int index)
		{
			this.trayItemIndexForContextMenu = index;
			this.contextMenu.Show(Control.MousePosition);
		}

		/// <summary>
		/// Adds a separator only to a non-empty list whose last item is not already one, so
		/// sections never produce leading or doubled separators.
		/// </summary>
		private static void AddSeparator(ToolStripItemCollection toolStripItems)
		{
			if (toolStripItems.Count == 0)
			{
				return;
			}

			if (toolStripItems[toolStripItems.Count - 1] is ToolStripSeparator)
			{
				return;
			}

			toolStripItems.Add(new ToolStripSeparator());
		}

	    ContextMenuStrip alternativeContextMenu;
		ContextMenuStrip contextMenu;
		IExpressionAdapter expressionAdapter;
		readonly Control owner;
		/// <summary>
		/// Tray index captured by ShowContextMenu for the next Opening event.
		/// </summary>
		int trayItemIndexForContextMenu;

	    private static void RemoveLastItemIfSeparator(ToolStripItemCollection toolStripItems)
		{
			if (toolStripItems.Count == 0)
			{
				return;
			}

			ToolStripItem item = toolStripItems[toolStripItems.Count - 1];
			if (item is ToolStripSeparator)
			{
				// Last item is a separator, remove it
				toolStripItems.Remove(item);
			}
		}

	    /// <summary>
	    /// Adds a checkable auto-bin toggle whose Tag holds the expression to apply: for a simply
	    /// binned expression the plain continuous column, to turn binning off; for a simple one a
	    /// 5-bin binned column, to turn it on. Nothing is added when the axis has an error or the
	    /// adapter does not support auto binning at this index.
	    /// </summary>
	    private void AddAutoBinningMenuItem(ToolStripItemCollection items, int index, IDataAxis axis)
		{
			if (axis.ErrorMessage != null)
				return;

			if (expressionAdapter.SupportsAutoBinning(index) == false)
				return;

			var expression = expressionAdapter.InternalExpressions.AxisExpressions[index];

			var autoBin = new ToolStripMenuItem(Resources.AxisSelectorMenuAutobin);
			autoBin.Checked = expression.IsSimpleBinning;

			bool addNumberOfItems = false;
			// When binning is already on, the plain column is prepared and a number-of-bins item
			// follows the toggle.
			if (autoBin.Checked)
			{
				autoBin.Tag = new ItemTag(index,
					AxisExpressionParsed.ColumnContinuous(expression.FirstColumnNameQualified).PrettyPrint());
				addNumberOfItems = true;
			}
			else if (expression.IsSimple)
			{
				//Turn on auto binning
				if (expressionAdapter.TryGetFirstDataColumn(index, out var dataColumn) && (dataColumn as DocumentNode).Context.GetAncestor<DataTable>().Capabilites.MethodRegistry.HasMethod("AutoBinNumeric") &&
					dataColumn.DataType.IsNumeric)
				{
					// Uses the AutoBinNumeric form when the column's data table registers that
					// method and the column is numeric; otherwise falls back to
					// BinByEvenIntervals, both starting at 5 bins.
					autoBin.Tag = new ItemTag(index, PlotExpressionParsed.BinnedColumnLevelContinuous(expression.FirstColumnNameQualified, 5, true).PrettyPrint());
				}
				else
				{
					autoBin.Tag = new ItemTag(index, PlotExpressionParsed.BinnedColumnLevelContinuousWithMethod("BinByEvenIntervals", expression.FirstColumnNameQualified, 5, true).PrettyPrint());
				}
			}
			
			// The Tag stays null for expressions that are neither simple nor simply binned, and
			// then no item is added.
			if (autoBin.Tag != null)
			{
				autoBin.Click += (sender, e) => {

					var tag = (ItemTag)((ToolStripMenuItem)sender).Tag;

					// Clicking a checked item turns binning off, clicking an unchecked one turns
					// it on.
					var turnOnAutoBin = !((ToolStripMenuItem)sender).Checked;

					DoCommand(delegate {
						var expressionParsed = PlotExpressionParsed.Create(tag.Expression, expressionAdapter.Node);
						// The prepared expression replaces or is added at the expression index;
						// for a collapsed tray that index is the expression count.
						var newExpressionParsed = expressionAdapter.InternalExpressions.ReplaceOrAdd(GetExpressionIndex(tag.Index), expressionParsed);
						
						// Use the expression adapter so that we get the same logic both here and in the axis tray
						ExpressionAdapterExtensions.ChangeAutobinState(turnOnAutoBin, newExpressionParsed.AxisExpressions[index], expressionAdapter, index, delegate(PlotExpressionParsed plotExpressionParsed, bool useHeuristics)
																																											{ ExpressionAdapterExtensions.SetExpression(plotExpressionParsed, expressionAdapter, ref index, useHeuristics); });
						});
				};
				items.Add(autoBin);

				if (addNumberOfItems)
				{
					var numberOfBins = new ToolStripMenuItem(Resources.AxisSelectorMenuNumberOfBins);
					var bCount = expression.BinCount;

					// The Tag packs the current bin count and index as a two-element array, read
					// back by NumberOfBinsItemClick as slider position and index.
					numberOfBins.Tag = new int[] { bCount, index };
					numberOfBins.Click += NumberOfBinsItemClick;
					items.Add(numberOfBins);
				}
			}
		}

		/// <summary>
		/// Needs the set-column-from-marked license, a main data table that is not external, and an
		/// axis under a visualization.
		/// </summary>
		private void AddColumnFromMarkedMenuItem(ToolStripItemCollection items, int index)
		{
			var license = this.expressionAdapter.GetService<LicenseManager>();
		    if (!license.IsEnabled(LicensedFeatures.SetColumnFromMarked) || GetMainDataTable().IsExternal || !this.AxisIsDescendantOfVisualization)
		    {
		        return;
		    }

			var axisBinding = new ToolStripMenuItem(Resources.AxisSelectorMenuAxisBinding);
			axisBinding.Tag = new ItemTag(index, null);
			axisBinding.Click += MenuAxisBindingItemClick;
			items.Add(axisBinding);
		}

		/// <summary>
		/// Set-from-property is offered only under a visualization; the custom expression item
		/// appears whenever the feature is licensed.
		/// </summary>
		private void AddCustomExpressionMenu(ToolStripItemCollection items, int index)
		{
			if (!this.expressionAdapter.GetService<LicenseManager>().IsEnabled(LicensedFeatures.CustomExpressions))
			{
				return;
			}

			if (this.AxisIsDescendantOfVisualization)
			{
				var setFromProperty = new ToolStripMenuItem(Resources.AxisTrayControl_SetFromProperty);
				setFromProperty.Tag = new ItemTag(index, null);
				setFromProperty.Click += SetFromPropertyClick;
				items.Add(setFromProperty);
			}

			var customExpression = new ToolStripMenuItem(Resources.AxisSelectorMenuCustomExpression);
			customExpression.Tag = new ItemTag(index, null);
			customExpression.Click += MenuCustomExpressionClick;
			items.Add(customExpression);
		}

		private void AddMergeIntoHierarchyMenuItem(ToolStripItemCollection items, int index)
		{
			if (!this.AxisIsDescendantOfVisualization)
			{
				return;
			}

			// The item is added only when TryMergeIntoHierarchy(true) returns true; the click runs
			// the merge through TryMergeIntoHierarchyWithProgress.
			if (this.ExpressionAdapter.TryMergeIntoHierarchy(true))
			{
				var mergeIntoHierarchy = new ToolStripMenuItem(Resources.AxisSelectorMenuMergeIntoHierarchy);
				mergeIntoHierarchy.Tag = new ItemTag(index, null);

				mergeIntoHierarchy.Click += MenuMergeIntoHierarchyItemClick;
				items.Add(mergeIntoHierarchy);
				AddSeparator(items);
			}
		}

		private void AddPropertiesMenuItem(ToolStripItemCollection items)
		{
			// Add menu-item to present Properties
			var properties = new ToolStripMenuItem(Resources.AxisSelectorMenuProperties);
			properties.Tag = null;

			properties.Click += MenuPropertiesClick;
			items.Add(properties);
		}

		private void AddRemoveAllMenuItem(ToolStripItemCollection items)
		{
			// Hidden only for a valid, empty, non-parameterized expression; an invalid, non-empty
			// or parameterized one can always be cleared.
			if (!this.expressionAdapter.InternalExpressions.IsValid ||
				!this.expressionAdapter.InternalExpressions.IsEmpty ||
				this.expressionAdapter.IsParameterized == true)
			{
				var removeAll = new ToolStripMenuItem(Resources.AxisSelectorMenuRemoveAll);
				removeAll.Tag = null;
				removeAll.Click += MenuRemoveAllItemClick;
				items.Add(removeAll);
			}
		}

		/// <summary>
		/// Bound-axis menu: remove the binding or edit it, the edit item reusing the
		/// column-from-marked handler.
		/// </summary>
		private void AddRemoveColumnFromMarkedMenu(ToolStripItemCollection items, int index)
		{
			var license = this.expressionAdapter.GetService<LicenseManager>();
			if(!license.IsEnabled(LicensedFeatures.SetColumnFromMarked) || GetMainDataTable().IsExternal)
			{
				return;
			}

			var removeAxisBindingMenuItem = new ToolStripMenuItem(Resources.AxisTrayControlRemoveAxisBinding);
			removeAxisBindingMenuItem.Tag = new ItemTag(index, null);
			removeAxisBindingMenuItem.Click += RemoveAxisBindingItemClick;
			items.Add(removeAxisBindingMenuItem);

			var editMarkedColumnsMenuItem = new ToolStripMenuItem(Resources.AxisTrayControlEditAxisBinding);
			editMarkedColumnsMenuItem.Tag = new ItemTag(index, null);
			editMarkedColumnsMenuItem.Click += MenuAxisBindingItemClick;
			items.Add(editMarkedColumnsMenuItem);

			if(ShowPropertiesOption && IsLicensedToChangeProperties())
			{
				AddPropertiesMenuItem(contextMenu.Items);
			}

			RemoveLastItemIfSeparator(contextMenu.Items);
		}

		/// <summary>
		/// Requires the column-selector license and an axis under a visualization.
		/// </summary>
		private void AddSelectColumnsMenuItem(ToolStripItemCollection items)
		{
			if(!IsLicensedToChangeColumnSelector() || !AxisIsDescendantOfVisualization)
			{
				return;
			}

			var selectColumns = new ToolStripMenuItem(Resources.AxisSelectorMenuSelectColumns);
			selectColumns.Tag = null;
			selectColumns.Click += MenuSelectColumnsClick;
			selectColumns.MouseEnter += ToolStripItem_MouseEnter;
			items.Add(selectColumns);
		}

		private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			// Clears and disposes the previous items, then rebuilds for the stored index: the
			// grouped layout for index 0 of a collapsed tray, otherwise the normal one.
			e.Cancel = false;

			// Remove items
			ContextMenuUtilities.DisposeMenuContents(this.contextMenu);

			if (this.IsCollapsed && this.trayItemIndexForContextMenu == 0)   //grouped button
			{
				this.BuildGroupedButtonShowContextMenu(this.contextMenu);
			}
			else
			{
				this.BuildContextMenu(contextMenu, this.trayItemIndexForContextMenu);
			}
		}

		/// <summary>
		/// The properties button follows the same condition as the Properties menu item.
		/// </summary>
		private AxisExpressionPopout CreateAxisExpressionPopout(int index)
		{
			var popout = new AxisExpressionPopout(Form.ActiveForm ?? MainForm.Current, this.expressionAdapter, index);
			if (this.ShowPropertiesOption && IsLicensedToChangeProperties())
				popout.ShowPropertiesButton = true;
			return popout;
		}

		/// <summary>
		/// Handle the event fired from the Select column dialog. When there are changes to the axis
		/// </summary>
		private void DialogExpressionsChanged(object sender, SelectColumnsControl.UseHeuristicsEventArgs e)
		{
			var dialog = (SelectColumnsDialog)sender;
			var newExpression = dialog.Expressions;
			if (e.UseHeuristics)
			{
				this.expressionAdapter.SetExpressionsWithHeuristics(newExpression, e.IndexOfFirstAdded, e.IndexOfLastAdded);
			}
			else
			{
				// the user has manually entered an expression, don't run any heuristics on it
				PlotExpressionParsed oldExpression = this.expressionAdapter.InternalExpressions;
				// E.g. a continuous expression on an adapter that disallows continuous is made
				// categorical before it is set.
				if (newExpression.IsContinuous && !this.expressionAdapter.AllowContinuous)
				{
					newExpression = newExpression.MakeCategorical();
				}
				else if (!newExpression.IsContinuous && !this.expressionAdapter.AllowCategorical)
				{
					newExpression = newExpression.MakeContinuous();
				}
				else if (oldExpression != null && oldExpression.IsValid)
				{
					// make sure we respect the format of the old expression
					if (newExpression.IsContinuous && !oldExpression.IsContinuous)
					{
						newExpression = newExpression.MakeCategorical();
					}
					else if (!newExpression.IsContinuous && oldExpression.IsContinuous)
					{
						newExpression = newExpression.MakeContinuous();
					}
				}

				this.expressionAdapter.SetExpressionsWithoutHeuristics(newExpression);

				// The error is only known after setting, so the check follows
				// SetExpressionsWithoutHeuristics.
				if (this.expressionAdapter.ErrorMessage != null)
				{
					// if the expression turned out to be invalid after all, use heuristics to reach a valid state
					this.expressionAdapter.SetExpressionsWithHeuristics(dialog.Expressions, e.IndexOfFirstAdded, e.IndexOfLastAdded);
				}
			}

			InitializeDialog(dialog);
		}

		/// <summary>
		/// Execute an executor in a transaction.
		/// </summary>
		/// <param name="executor">Delegate to execute.</param>
		private void DoCommand(Executor executor)
		{
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// Execute the command in a transaction
				expressionAdapter.Node.Transactions.ExecuteTransaction(executor);
			}
			finally
			{
				// Restore cursor
				Cursor.Current = oldCursor;
			}
		}

		private Axis GetAxis() => this.expressionAdapter.Node as Axis;

		/// <summary>
		/// A collapsed tray maps to the position past the last expression, e.g. 5 expressions give
		/// 5; otherwise the button index is the expression index.
		/// </summary>
		private int GetExpressionIndex(int buttonIndex)
		{
			if(IsCollapsed)
			{
				return expressionAdapter.InternalExpressions.AxisExpressions.Count;
			}
			else
			{
				return buttonIndex;
			}
		}

		/// <summary>
		/// Initialize a dialog from current settings.
		/// </summary>
		/// <param name="dialog">Dialog to initialize.</param>
		private void InitializeDialog(SelectColumnsDialog dialog)
		{
			var axis = GetAxis();
			if (axis != null)
			{
				dialog.Init(
					this.GetMainDataTable(),
					axis,
					expressionAdapter.InternalExpressions,
					expressionAdapter.SecondaryDataTables.ToList()
					);
			}
			else
			{
				dialog.Init(
					this.GetMainDataTable(),
					expressionAdapter.InternalExpressions,
					expressionAdapter.IsAggregationEnabled,
					SelectColumnsAdapter.AggregationTypeSupport.Specific,
					expressionAdapter.ShowAddButton,
					expressionAdapter.SupportsRemove,
					expressionAdapter.SecondaryDataTables.ToList()
					);
			}
		}

		/// <summary>
		/// Collapsed trays have the grouped button at 0 and Add at 1; expanded trays put Add after
		/// the last expression, e.g. index 2 with 2 expressions.
		/// </summary>
		private bool IsAddButton(int index)
		{
			if (IsCollapsed)
			{
				if (index == 1)
					return true;
			}
			else
			{
				if (index == expressionAdapter.InternalExpressions.AxisExpressions.Count)
					return true;
			}

			return false;
		}

		private bool IsAxisBound()
		{
			var axis = GetAxis();
			if (axis == null)
			{
				return false;
			}

			return axis.IsBound;
		}

		private bool IsLicensedToChangeColumnSelector() => expressionAdapter.GetService<LicenseManager>().IsEnabled(LicensedFeatures.ChangeColumnSelector);

		/// <summary>
		/// Changing expressions needs either the advanced or the simple visualization-properties
		/// license, while Properties needs the advanced one.
		/// </summary>
		private bool IsLicensedToChangeExpression()
		{
			var lmanager = expressionAdapter.GetService<LicenseManager>();

			return lmanager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties) || lmanager.IsEnabled(LicensedFeatures.SimpleVisualizationProperties);
		}

		private bool IsLicensedToChangeProperties() => expressionAdapter.GetService<LicenseManager>().IsEnabled(LicensedFeatures.AdvancedVisualizationProperties);

		/// <summary>
		/// Opens the column-from-marked editor for this axis: a modal form when the owner's
		/// top-level form is modal, otherwise a script call on the main form that passes the axis
		/// node id as JSON.
		/// </summary>
		private void MenuAxisBindingItemClick(object sender, EventArgs e)
		{
			var axis = GetAxis();
			var nodeId = ((DocumentNode)axis).DocumentNodeId;

			var jsonData = new JsonBundle
			{
				{"axisId", nodeId}
			};

			var topLevelForm = owner.TopLevelControl as Form;
			if(topLevelForm != null && topLevelForm.Modal)
			{
				using (var form = new Application.ColumnFromMarkedModal(axis))
				{
					form.ShowDialog();
				}
			}
			else
			{
				MainForm.Current.InvokeScript("Elteno.Data.UserActions.showColumnFromMarked('" + jsonData.ToJson() + "');");
			}
		}

		private void MenuCustomExpressionClick(object sender, EventArgs e)
		{
			// The whole axis expression is edited as text; OK replaces it as one command.
			var expression = new Elteno.Dxp.Forms.Data.DynamicExpression(GetMainDataTable(), this.expressionAdapter.Node, Resources.AxisSelectorMenuCustomExpression, true);
			// The edited expression inherits the adapter's continuity limits and starts from its
			// current full expression.
			expression.AllowContinuous = this.expressionAdapter.AllowContinuous;
			expression.AllowCategorical = this.expressionAdapter.AllowCategorical;
			expression.Expression = this.expressionAdapter.Expression;
			using (var dialog = new Elteno.Dxp.Forms.Data.ExpressionDialog(Resources.EditExpressionDialogTitle, expression, this.expressionAdapter.Node, string.Empty))
			{
				if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					// Only OK replaces the expression, as one transaction.
					DoCommand(delegate { this.expressionAdapter.Expression = expression.Expression; });
				}
			}
		}

		private void MenuMergeIntoHierarchyItemClick(object sender, EventArgs e)
		{
			this.ExpressionAdapter.TryMergeIntoHierarchyWithProgress();
		}

		private void MenuMoveItemDownInHierarchyClick(object sender, EventArgs e)
		{
			
			var menuItem = (ToolStripMenuItem) sender;
			var itemTag = (ItemTag) menuItem.Tag;

			DoCommand(delegate {
				// Swaps the item with its next neighbour; heuristics are skipped so only the order
				// changes.
				var newExpression = this.expressionAdapter.InternalExpressions.Switch(itemTag.Index, itemTag.Index + 1);
				this.expressionAdapter.SetExpressionsWithoutHeuristics(newExpression);
			});
		}

		private void MenuMoveItemUpInHierarchyClick(object sender, EventArgs e)
		{
			var menuItem = (ToolStripMenuItem) sender;
			var itemTag = (ItemTag) menuItem.Tag;

			DoCommand(delegate {
				// Swaps the item with its previous neighbour; the Enabled check in
				// BuildContextMenu keeps index 0 from reaching here.
				var newExpression = this.expressionAdapter.InternalExpressions.Switch(itemTag.Index, itemTag.Index - 1);
				expressionAdapter.SetExpressionsWithoutHeuristics(newExpression);
			});
		}

		private void MenuPropertiesClick(object sender, EventArgs e)
		{
			this.ShowProperties(new PropertyContext(this.expressionAdapter.Node));
		}

		private void MenuRemoveAllItemClick(object sender, EventArgs e)
		{		
			DoCommand(delegate {
				if (this.expressionAdapter.AllowContinuous)
				{
					// An empty continuous expression is preferred, then categorical; when the
					// adapter allows neither, nothing changes. The -1 range means no items were
					// added.
					this.expressionAdapter.SetExpressionsWithHeuristics(PlotExpressionParsed.EmptyContinuous, -1, -1);
				}
				else if (this.expressionAdapter.AllowCategorical)
				{
					this.expressionAdapter.SetExpressionsWithHeuristics(PlotExpressionParsed.EmptyCategorical, -1, -1);
				}
			});
		}

		private void MenuRemoveItemClick(object sender, EventArgs e)
		{
			var menuItem = (ToolStripMenuItem)sender;
			var itemTag = (ItemTag)menuItem.Tag;

			DoCommand(delegate {
				// Removal goes through the adapter using the index stored in the tag.
				this.expressionAdapter.RemoveExpression(itemTag.Index);
			});
		}

		private void MenuSelectColumnsClick(object sender, EventArgs e)
        {
			using (var dialog = new SelectColumnsDialog())
			{
				// The dialog lists only columns whose data type the adapter supports, and
				// ExpressionsChanged applies edits live.
				dialog.ColumnIncludePredicate = column => this.expressionAdapter.SupportsDataType(column.Properties.DataType);
				dialog.ExpressionsChanged += DialogExpressionsChanged;

				using (var transaction = this.ExpressionAdapter.GetService<DataManager>().BeginAggregatedTransaction("Select columns"))
				{

					this.InitializeDialog(dialog);

					if (dialog.ShowDialog(owner) == DialogResult.OK)
					{
						// Live edits sit inside one aggregated transaction: OK commits them and
						// any other result rolls them back.
						transaction.OldCommit();
					}
					else
					{
						transaction.OldRollback();
					}
				}
			}
        }

		private void NumberOfBinsItemClick(object sender, EventArgs e)
		{
			// Tag order matches AddAutoBinningMenuItem: bin count first, then index.
			var buttonTag = (int[])((ToolStripMenuItem)sender).Tag;
			OpenNumberOfBinsDialog(buttonTag[0], buttonTag[1]);
		}

		private void RemoveAxisBindingItemClick(object sender, EventArgs e)
		{
			// The axis is looked up inside the transaction; a non-axis node leaves everything
			// unchanged.
			DoCommand(delegate {

				var axis = GetAxis();

				if(axis != null)
				{
					// Remove axis binding
					axis.Binding = null;
				}

			});
		}

		private void SetFromPropertyClick(object sender, EventArgs e)
		{
			using (var transaction = this.expressionAdapter.Node.BeginAggregatedTransaction("Set from Property"))
			{
				using (var selectSinglePropertyDialog = new SelectSinglePropertyDialog(new ExpressionSelectSinglePropertyDialogAdapter(this.expressionAdapter)))
				{
					var result = selectSinglePropertyDialog.ShowDialog(MainForm.Current);

					if (result == DialogResult.OK)
					{
						// Only OK commits; other results leave the transaction uncommitted.
						transaction.Commit();
					}
				}
			}
		}

		private void ShowProperties(PropertyContext context)
		{
			context.ShowProperties(this.expressionAdapter.Node);
		}

		private void ToolStripItem_MouseEnter(object sender, EventArgs e)
		{
			// Select the menuitem that the mouse is hovering
			var toolStripMenuItem = (ToolStripMenuItem)sender;
			// Selecting on hover highlights the item under the mouse.
			toolStripMenuItem.Select();
		}
	}
}
