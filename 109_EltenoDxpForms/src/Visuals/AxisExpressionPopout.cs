/*
 * Shows a popout for editing one axis expression held by an expression adapter. It offers a column
 * list, an aggregation drop-down, an alias box, a free-text expression editor and a settings
 * panel. Every edit goes through SetExpression, which runs
 * ExpressionAdapterExtensions.SetExpression inside a node transaction and then calls
 * UpdateControls to reload all controls from the adapter. The index field picks which entry of
 * InternalExpressions.AxisExpressions is shown, and -1 means none. Typing in the editor turns on
 * IsExpressionEdited, which shows the apply panel and locks the alias and settings controls until
 * the text is applied or discarded. Each closing path first commits a pending alias edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data.DataTableProperties;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Forms.Visuals.ExpressionSnippets;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Has two layouts chosen by preferences.ShowAdvanced: a compact one with the column list and
	/// aggregation button, and an advanced one that adds the expression editor, alias box and
	/// settings panel.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AxisExpressionPopout : PopoutForm
	{
		/// <summary>
		/// Picking an entry here calls SetExpression with heuristics on, unlike the aggregation,
		/// alias and text-box paths.
		/// </summary>
		private readonly AxisExpressionListBox columnSelector;
		private readonly IExpressionAdapter expressionAdapter;
		private readonly ScintillaTextBox expressionTextBox;
		private readonly AxisExpressionPopoutPreferences preferences;
		private readonly RecentlyUsedExpressionsSettings recentlyUsedExpressions;

		/// <summary>
		/// Position in InternalExpressions.AxisExpressions, or -1. It is passed by ref to
		/// ExpressionAdapterExtensions.SetExpression, so a set can move it, and it is reset to -1
		/// after a removal.
		/// </summary>
		private int index;
		/// <summary>
		/// Settings control for the current snippet type id. It is reused while that id stays the
		/// same and is null while the settings panel holds the plain subsets and auto-bin controls.
		/// </summary>
		private IExpressionSnippetControl snippetControl;

		private IContainer components;
		private ToolStrip popoutToolStrip;
		private ToolStripButton closeToolStripButton;
		private Panel expressionPanel;
		private ToolStripButton toggleModeToolStripButton;
		private Panel leftPanel;
		private Button removeButton;
		private ToolStripDropDownButton dataTableToolStripDropDownButton;
		private Label aggregationLabel;
		private Label aliasLabel;
		private TextBox aliasTextBox;
		private ErrorProvider errorProvider;
		private Button aggregationDropDownButton;
		private Button applyExpressionButton;
		private Panel settingsPanel;
		private ToolStripButton showPropertiesButton;
		private Panel applyExpressionPanel;
		private ContextMenuStrip columnSelectorContextMenuStrip;
		private Label expressionLabel;
		private ToolTip toolTip;
		private FlowLayoutPanel rightPanel;

		/// <summary>
		/// Order matters here: InitializeComponent creates leftPanel, expressionPanel and
		/// columnSelectorContextMenuStrip, which the created controls are added to or bound to. The
		/// drop-down handlers set up in InitializeDataTableDropDown read columnSelector, so it must
		/// already exist.
		/// </summary>
		public AxisExpressionPopout(Form owner, IExpressionAdapter expressionAdapter, int index) : base(owner)
		{
			Robustness.ValidateArgumentNotNull("owner", owner);
			Robustness.ValidateArgumentNotNull("expressionAdapter", expressionAdapter);
			this.expressionAdapter = expressionAdapter;
			// If the adapter's expressions are invalid or empty, the index is ignored and the
			// popout starts with no expression, for example -1 instead of 0.
			this.index = expressionAdapter.InternalExpressions.IsValid && !expressionAdapter.InternalExpressions.IsEmpty ? index : -1;

			var manager = GetService<PreferenceManager>();
			preferences = manager.GetPreference<AxisExpressionPopoutPreferences>();
			recentlyUsedExpressions = manager.GetPreference<RecentlyUsedExpressionsSettings>();

			InitializeComponent();

			popoutToolStrip.Renderer = new Renderer();

			columnSelector = CreateColumnSelectorControl();
			leftPanel.Controls.Add(columnSelector);

			expressionTextBox = CreateExpressionTextBox(expressionAdapter.AllowCategorical);
			expressionPanel.Controls.Add(expressionTextBox);
			// Puts the editor at the front of the panel's z-order, ahead of applyExpressionPanel,
			// which InitializeComponent added first.
			expressionPanel.Controls.SetChildIndex(expressionTextBox, 0);

			aliasTextBox.KeyDown += AliasTextBoxOnKeyDown;
			aliasTextBox.Leave += AliasTextBoxOnLeave;

			InitializeDataTableDropDown();
		}

		/// <summary>
		/// Builds only the designer controls. The adapter, preferences and selector fields stay
		/// null.
		/// </summary>
		private AxisExpressionPopout()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Read by UpdateControls to show the toolbar button, and by ShowPropertyPage as one of the
		/// two conditions that allow opening a property page.
		/// </summary>
		public bool ShowPropertiesButton { get; set; }

		protected override string HelpKeyword => "201100";

		/// <summary>
		/// The flag is backed by the apply panel's visibility. Each set adds or removes the main
		/// form's transparent overlay and clears any error icon, so setting false also discards
		/// error state.
		/// </summary>
		private bool IsExpressionEdited
		{
			get => applyExpressionPanel.Visible;
			set
			{
				if (value)
					MainForm.AddTransparentOverlay();
				else
					MainForm.RemoveTransparentOverlay();

				errorProvider.Clear();
				applyExpressionPanel.Visible = value;

				var isEnabled = !value;
				aliasLabel.Enabled = isEnabled;
				aliasTextBox.Enabled = isEnabled;
				settingsPanel.Enabled = isEnabled;
			}
		}

		/// <summary>
		/// For nodes that are not an Axis, the adapter's own flag decides. For an axis, aggregation
		/// needs the visualization to allow it (when one exists), a continuous part and a
		/// configuration that supports it.
		/// </summary>
		private bool ShowAggregationDropDown
		{
			get
			{
				IDataAxis axis = expressionAdapter.Node as Axis;
				if (axis == null)
					return expressionAdapter.IsAggregationEnabled;
				var visualization = expressionAdapter.Visualization;
				if (visualization != null && !visualization.IsAggregationEnabled())
					return false;
				return axis.Continuous != null && axis.Configuration.SupportsAggregation;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			columnSelector.Focus();
		}

		/// <summary>
		/// Returning false cancels the close when the user declines to discard an unapplied edit.
		/// An alias typed but not yet committed is applied before closing.
		/// </summary>
		protected override bool OnPopoutClosing()
		{
			if (IsExpressionEdited &&
				MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Resources.AxisExpressionPopoutDiscardChanges) != DialogResult.Yes)
				return false;
			HandleAliasChange();
			return base.OnPopoutClosing();
		}

		/// <summary>
		/// While the autocomplete list is open, Escape is left to the list and the form stays open.
		/// Otherwise an unapplied edit is dropped without asking.
		/// </summary>
		protected override bool OnEscapeClose()
		{
			if (expressionTextBox.IsAutoCompleteActive)
				return false;
			IsExpressionEdited = false;
			HandleAliasChange();
			return base.OnEscapeClose();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Removes the overlay again in case the edit state was still on when the form closed.
			MainForm.RemoveTransparentOverlay();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (DesignMode)
				return;

			SuspendLayout();
			removeButton.Visible = expressionAdapter.SupportsRemove;
			// Without the remove button, both size limits shrink by its height. LayoutControls,
			// called next, sizes the form from these limits, so this must run first.
			if (!removeButton.Visible)
			{
				MinimumSize = new Size(MinimumSize.Width, MinimumSize.Height - removeButton.Height);
				MaximumSize = new Size(MaximumSize.Width, MaximumSize.Height - removeButton.Height);
			}
			LayoutControls();
			UpdateControls();
			ResumeLayout();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			PositionOnScreen();
		}

		/// <summary>
		/// A null alias counts as empty, so an empty alias box matches an expression without an
		/// alias. The comparison is ordinal and case-sensitive.
		/// </summary>
		private static bool IsSameAlias(AxisExpressionParsed expression, string alias)
		{
			return (expression.Alias ?? string.Empty).Equals(alias, StringComparison.Ordinal);
		}

		private void AggregationsDropDownButtonClick(object sender, EventArgs e)
		{
			// Anchors the calculations popout to the button's left edge, one pixel above its
			// bottom. The popout is as wide as the button and 240 pixels tall.
			var pt = aggregationDropDownButton.PointToScreen(new Point(0, aggregationDropDownButton.Height - 1));
			var size = new Size(aggregationDropDownButton.Width, 240);

			var popout = new CalculationsPopout(this, GetDataTable(), expressionAdapter, GetAxisExpression(),
				expression =>
				{
					var dataTable = expressionAdapter.DataTable;
					// Removes qualification by the adapter's main table before applying, so the
					// chosen expression refers to that table's columns by plain name.
					if (dataTable != null)
						expression = expression.Unqualify(dataTable.Name);
					var oldExpression = expressionAdapter.Expression;
					SetExpression(expression.AsPlotExpressionWithoutPreprocessor(), false);
					var newExpression = expressionAdapter.Expression;
					AnalysisApplication.LogAction(AnalysisAction.ChangeColumnOrAggregation, true, oldExpression, newExpression, "Aggregation");
				});
			popout.ShowAt(new Rectangle(pt, size));
		}

		private void AliasTextBoxOnLeave(object sender, EventArgs e)
		{
			HandleAliasChange();
		}

		private void AliasTextBoxOnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
				HandleAliasChange();
		}

		private void ApplyExpressionButtonClick(object sender, EventArgs e)
		{
			SetExpressionFromTextBox();
		}

		private void CloseToolStripButtonClick(object sender, EventArgs e)
		{
			IsExpressionEdited = false;
			Close();
		}

		/// <summary>
		/// The menu opens only in advanced mode with a column selected. It holds an insert-column
		/// item, a separator, then calculation items. Calculations are added at top level while the
		/// strip has at most 12 items: 2 fixed items plus 11 calculations reach 13. The next
		/// calculation creates the "more" submenu and goes into it, as do the rest.
		/// </summary>
		private void ColumnSelectorContextMenuStripOpening(object sender, CancelEventArgs e)
		{
			var qualifiedName = columnSelector.SelectedColumn;
			if (!preferences.ShowAdvanced || qualifiedName == null)
			{
				e.Cancel = true;
				return;
			}

			e.Cancel = false;
			var strip = columnSelectorContextMenuStrip;
			strip.SuspendLayout();
			strip.Items.Clear();

			strip.Items.Add(Localization.Format(Resources.AxisExpressionPopoutInsertColumnInExpression, qualifiedName.Name)).Click += (o, args) =>
			{
				expressionTextBox.Paste(ExpressionUtilities.EscapeQualifiedName(qualifiedName));
			};
			// This local shadows the index field. It is the separator's position, used below to
			// drop the separator when nothing follows it.
			var index = strip.Items.Add(new ToolStripSeparator());

			ToolStripMenuItem moreMenu = null;
			foreach (var listItem in columnSelector.GetCalculations(AxisExpressionParsed.ColumnContinuous(qualifiedName)))
			{
				var expression = listItem.Expression;
				if (expression != null)
				{
					var prettyExpression = expression.PrettyPrint();
					if (!string.IsNullOrEmpty(prettyExpression))
					{
						var item = new ToolStripMenuItem(listItem.GetDisplayName());
						item.Click += (o, args) => { expressionTextBox.Paste(prettyExpression); };
						if (strip.Items.Count > 12)
						{
							if (moreMenu == null)
							{
								moreMenu = new ToolStripMenuItem(Resources.AggregationAxisSelectorMoreMenu);
								strip.Items.Add(moreMenu);
							}
							moreMenu.DropDownItems.Add(item);
						}
						else
						{
							strip.Items.Add(item);
						}
					}
				}
			}
			// If no calculation item was added, the count is still separator position plus one, so
			// the separator is removed.
			if (strip.Items.Count == index + 1)
				strip.Items.RemoveAt(index);
			strip.ResumeLayout();
		}
		private AxisExpressionListBox CreateColumnSelectorControl()
		{
			var control = new AxisExpressionListBox(expressionAdapter, expression =>
			{
				var oldExpression = expressionAdapter.Expression;
				SetExpression(expression.AsPlotExpressionWithoutPreprocessor(), true);
				var newExpression = expressionAdapter.Expression;
				AnalysisApplication.LogAction(AnalysisAction.ChangeColumnOrAggregation, true, oldExpression, newExpression, "Column");
			})
			{
				Dock = DockStyle.Fill,
				ContextMenuStrip = columnSelectorContextMenuStrip,
			};
			// A double-click closes the popout after the single-click selection has already
			// applied the column.
			control.MouseDoubleClick += (sender, args) => { Close(); };
			control.DataTableChanged += (sender, args) => { UpdateDataTableDropDown(); };
			return control;
		}

		/// <summary>
		/// Ctrl+Enter applies the text. Autocomplete for categorical keywords is turned on only
		/// when the adapter allows categorical expressions.
		/// </summary>
		private ScintillaTextBox CreateExpressionTextBox(bool isCategoricalAxis)
		{
			var textBox = new ScintillaTextBox
			{
				Dock = DockStyle.Fill,
				ShowLineNumbers = false,
				SyntaxHighlightLanguage = ScintillaTextBox.Language.Ncfe,
				ScrollBars = ScrollBars.Vertical,
				Font = new Font(@"Segoe UI", 9),
			};
			textBox.EnableWordWrap();
			textBox.TextChanged += ExpressionTextBoxTextChanged;
			textBox.KeyDown += (sender, e) =>
			{
				if (e.Control && e.KeyCode == Keys.Return)
					SetExpressionFromTextBox();

				if (e.Shift && e.KeyCode == Keys.Tab)
					SelectNextControl(textBox, true, true, false, true);
			};
			textBox.SetNcfeContext(expressionAdapter.DataTable, expressionAdapter.TypeCheckContext,
				expressionAdapter.LicensedMethodRegistry, expressionAdapter.AllowsPreProcessorSyntax, null);
			textBox.PopulateContextMenu += ExpressionTextBoxPopulateContextMenu;

			if (isCategoricalAxis)
				textBox.NcfeLexer.EnableCategoricalKeywordsAutoComplete();

			return textBox;
		}

		private Control CreatePropertyPageLink(string text, string path, DocumentNode target)
		{
			var label = new LinkLabel { Text = text, AutoSize = true };
			// The click goes through ShowPropertyPage, which does nothing unless
			// ShowPropertiesButton is set or the owner is a PropertyDialogView.
			label.Click += (a, b) => { ShowPropertyPage(path, target); };
			return label;
		}

		/// <summary>
		/// Runs on Leave, on Enter, when closing and on Escape, so it can run several times in a
		/// row. The IsSameAlias check makes repeat calls return without starting a transaction. It
		/// does nothing when there is no current expression.
		/// </summary>
		private void HandleAliasChange()
		{
			var expression = GetAxisExpression();
			if (expression == null)
				return;
			var alias = aliasTextBox.Text;
			if (IsSameAlias(expression, alias))
				return;
			var plotExpression = expression.AsPlotExpressionWithoutPreprocessor();
			// A blank alias strips all aliases. Any other text replaces every alias in the
			// expression with that text.
			var correctExpression = string.IsNullOrWhiteSpace(alias)
				? plotExpression.WithoutAliases()
				: plotExpression.ReplaceAliases(a => alias);
			SetExpression(correctExpression, false);
		}

		private void ExecuteTransaction(Executor executor)
		{
			var oldCursor = Cursor.Current;
			// The previous cursor is restored in finally, so a failing transaction does not leave
			// the wait cursor on.
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				expressionAdapter.Node.Transactions.ExecuteTransaction(executor);
			}
			finally
			{
				Cursor.Current = oldCursor;
			}
		}

		private void ExpressionPanelPaint(object sender, PaintEventArgs e)
		{
			ControlPaint.DrawBorder(e.Graphics, e.ClipRectangle, Color.DarkGray, ButtonBorderStyle.Solid);
		}

		private void ExpressionTextBoxPopulateContextMenu(object sender, CancelEventArgs e)
		{
			var contextMenuStrip = (ContextMenuStrip)sender;
			var expressions = recentlyUsedExpressions.RecentExpressions;
			if (expressions.Count > 0)
			{
				var expressionsMenu = new ToolStripMenuItem(Resources.AxisExpressionPopoutRecentExpressions);
				// Picking a recent expression only fills the editor. TextChanged then marks it as
				// edited, and it is applied only by the apply button or Ctrl+Enter.
				expressionsMenu.DropDownItemClicked += (o, args) => { expressionTextBox.Text = args.ClickedItem.Text; };
				foreach (var expression in expressions)
					expressionsMenu.DropDownItems.Add(expression);
				contextMenuStrip.Items.Add(expressionsMenu);
				contextMenuStrip.Items.Add(new ToolStripSeparator());
			}
		}

		private void ExpressionTextBoxTextChanged(object sender, EventArgs e)
		{
			// Also fires when UpdateControls writes the stored expression into the editor. The
			// texts then match, so the edit state turns off.
			var expressionChanged = !GetAxisExpressionString().EqualsOrdinal(expressionTextBox.Text);
			IsExpressionEdited = expressionChanged;
		}

		private AxisExpressionParsed GetAxisExpression()
		{
			// Returns null for a detached node or for an index outside the list, which includes
			// -1.
			if (!expressionAdapter.Node.IsAttached)
				return null;
			if (index >= 0 && index < expressionAdapter.InternalExpressions.AxisExpressions.Count)
				return expressionAdapter.InternalExpressions.AxisExpressions[index];
			return null;
		}

		private string GetAxisExpressionString()
		{
			// Multi-select adapters supply the text of their own part. Other adapters pretty-print
			// the parsed axis expression, and with no expression the text is empty.
			var multiSelect = expressionAdapter as IMultiSelectExpressionAdapter;
			if (multiSelect != null)
				return multiSelect.GetExpressionPart(index);
			var expression = GetAxisExpression();
			if (expression != null)
				return expression.PrettyPrint();
			return string.Empty;
		}

		/// <summary>
		/// Prefers the table named by the first column's qualification when the DataManager knows
		/// it. For example, an expression qualified with another loaded table's name lists that
		/// table's columns. Otherwise it falls back to the adapter's main table, or null without
		/// one.
		/// </summary>
		private DataTable GetDataTable()
		{
			var dataTable = expressionAdapter.DataTable;
			if (dataTable == null)
				return null;
			var axisExpression = GetAxisExpression();
			if (axisExpression == null)
				return dataTable;
			var firstColumnReference = axisExpression.FirstColumnNameQualified;
			if (firstColumnReference == null ||
				string.IsNullOrEmpty(firstColumnReference.TableName))
				return dataTable;
			DataTable result;
			if (dataTable.Context.GetService<DataManager>().Tables.TryGetValue(firstColumnReference.TableName, out result))
				return result;
			return dataTable;
		}

		private T GetService<T>() where T : class => expressionAdapter.GetService<T>();

		private void InitializeDataTableDropDown()
		{
			var dropDownButton = dataTableToolStripDropDownButton;
			dropDownButton.Visible = false;
			var adapter = expressionAdapter;
			var mainTable = adapter.DataTable;
			// The drop-down stays hidden unless there is a main table, the adapter supports
			// multiple tables and at least two tables in the collection are included in axis
			// controls.
			if ((mainTable == null) || !adapter.SupportsMultipleTables)
				return;

			var tablesCount = mainTable.Context.GetAncestor<DataTableCollection>()
				.Count(t => t.IncludeInAxisControls);

			if (tablesCount < 2)
				return;

			// The main table comes first and the HashSet drops duplicates, so a main table also
			// listed as secondary appears once.
			var tables = new[] {mainTable}.Concat(adapter.SecondaryDataTables.Where(t => t.IncludeInAxisControls)).ToHashSet();

			dropDownButton.DropDownOpening += (sender, args) =>
			{
				var currentTable = columnSelector.DataTable;
				if (currentTable == null)
					return;
				// Tags hold table ids as strings. The entry matching the currently shown table is
				// checked, and the matching-columns entry has no tag, so it is never checked.
				var selectedTableId = currentTable.Id.ToString();
				foreach (var item in dropDownButton.DropDownItems.OfType<ToolStripMenuItem>())
					item.Checked = selectedTableId.Equals(item.Tag as string, StringComparison.OrdinalIgnoreCase);
			};
			foreach (var table in tables)
			{
				var item = dropDownButton.DropDownItems.Add(table.Name);
				item.ToolTipText = table.Name;
				item.Tag = table.Id.ToString();
				var localTable = table;
				item.Click += (sender, args) =>
				{
					dropDownButton.DropDown.Close();
					// Switching tables only reloads the column list and clears its search. The
					// axis expression stays unchanged until a column is picked.
					columnSelector.Invalidate(localTable, GetAxisExpression(), true);
					columnSelector.SearchTextBoxClear();
				};
			}

			dropDownButton.DropDownItems.Add(new ToolStripSeparator());
			dropDownButton.DropDownItems.Add(Resources.AxisExpressionPopoutMatchingColumns).Click += (sender, args) =>
			{
				using (var dialog = new DataTablePropertiesDialog(mainTable.Context.GetService<DataManager>(),
					columnSelector.DataTable, true))
				{
					dialog.SelectColumnRelationsTab();
					dialog.ShowDialog(Owner);
				}
			};
			dropDownButton.Visible = true;
		}

		private void LayoutControls()
		{
			var isAdvanced = preferences.ShowAdvanced;
			var showAggregationDropDown = ShowAggregationDropDown;
			// The 4 extra pixels are the gap around the aggregation button when it sits above the
			// list in compact mode.
			var aggregationButtonHeight = showAggregationDropDown ? aggregationDropDownButton.Height + 4 : 0;
			// Advanced mode uses the full maximum size. Compact mode uses the minimum height plus
			// room for the aggregation button, for example plus 27 for a 23-pixel button.
			Size = isAdvanced ? MaximumSize : new Size(MinimumSize.Width, MinimumSize.Height + aggregationButtonHeight);
			toggleModeToolStripButton.Text = isAdvanced
				? Resources.AxisExpressionPopoutCollapseTooltip
				: Resources.AxisExpressionPopoutExpandTooltip;
			toggleModeToolStripButton.Image = isAdvanced
				? Resources.AxisExpressionPopoutCollapse
				: Resources.AxisExpressionPopoutExpand;

			rightPanel.Visible = isAdvanced;
			settingsPanel.Visible = isAdvanced;
			expressionLabel.Visible = isAdvanced;
			expressionPanel.Visible = isAdvanced;

			// Detaches the button from whichever container an earlier call placed it in, before it
			// is placed again below.
			aggregationDropDownButton.Parent.Controls.Remove(aggregationDropDownButton);
			aggregationLabel.Visible = showAggregationDropDown;
			aggregationDropDownButton.Visible = showAggregationDropDown;
			aliasLabel.Visible = expressionAdapter.SupportsAlias;
			aliasTextBox.Visible = expressionAdapter.SupportsAlias;

			if (isAdvanced)
			{
				rightPanel.Controls.Add(aggregationDropDownButton);
				// Position 1 puts the button back right after aggregationLabel in the flow order
				// that InitializeComponent set up.
				rightPanel.Controls.SetChildIndex(aggregationDropDownButton, 1);
				aggregationDropDownButton.Width = aliasTextBox.Width;
				leftPanel.Top = rightPanel.Top;
			}
			else
			{
				Controls.Add(aggregationDropDownButton);
				aggregationDropDownButton.Location = new Point(4, 29);
				aggregationDropDownButton.Width = leftPanel.Width;
				// In compact mode the button sits above the list, so the list moves down by the
				// same height that was added to the form.
				leftPanel.Top = rightPanel.Top + aggregationButtonHeight;
			}
		}

		private void PopoutToolStripLayoutCompleted(object sender, EventArgs e)
		{
			// Set the size of the data tables' drop down to fit within the control
			if (!dataTableToolStripDropDownButton.IsOnOverflow)
				return;
			var toolStrip = popoutToolStrip;
			var itemsWidth = 0;
			var rightAlignedItemCount = 0;
			foreach (ToolStripItem item in toolStrip.Items)
			{
				if (item.Visible && item.Alignment == ToolStripItemAlignment.Right)
				{
					rightAlignedItemCount++;
					itemsWidth += item.Width;
				}
			}

			const int padding = 2;
			// Width left after the visible right-aligned items, each with 2 pixels of padding. For
			// example, a 300-pixel strip with three 23-pixel buttons gives 300 - 69 - 6 = 225,
			// never below zero.
			var availableWidth = Math.Max(0, toolStrip.Width - itemsWidth - (rightAlignedItemCount * padding));

			// The guard stops the loop: PerformLayout raises LayoutCompleted again, which then
			// finds AutoSize off and the width already set. UpdateDataTableDropDown turns AutoSize
			// back on, so the width is fitted again after the text changes.
			if (dataTableToolStripDropDownButton.AutoSize ||
				dataTableToolStripDropDownButton.Width != availableWidth)
			{
				dataTableToolStripDropDownButton.AutoSize = false;
				dataTableToolStripDropDownButton.Width = availableWidth;
				toolStrip.PerformLayout();
			}
		}

		private void PopoutToolStripMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				MakeMovable();
		}

		/// <summary>
		/// Lets the user move the popout by dragging its tool strip: until the mouse button is
		/// released, the popout follows the mouse.
		/// </summary>
		private void MakeMovable()
		{
			Point start = Cursor.Position;
			Point origin = Location;
			// Adds the cursor's movement since the press to the starting location. For example,
			// origin (100,50), press at (200,60) and cursor at (210,75) give (110,65).
			MouseEventHandler move = (sender, e) => Location = new Point(origin.X + Cursor.Position.X - start.X, origin.Y + Cursor.Position.Y - start.Y);
			MouseEventHandler up = null;
			// Declared before it is assigned so the lambda can unsubscribe itself along with the
			// move handler.
			up = (sender, e) =>
			{
				popoutToolStrip.MouseMove -= move;
				popoutToolStrip.MouseUp -= up;
			};
			popoutToolStrip.MouseMove += move;
			popoutToolStrip.MouseUp += up;
		}

		private void RemoveButtonClick(object sender, EventArgs e)
		{
			// With no expression there is nothing to remove, so the button just closes.
			if (index == -1)
			{
				Close();
				return;
			}
			expressionAdapter.RemoveExpression(index);
			// Reset so that later calls, such as HandleAliasChange while closing, find no
			// expression.
			index = -1;
			Close();
		}

		private void RemoveButtonPaint(object sender, PaintEventArgs e)
		{
			if (!this.CanPaintDocumentModel())
				return;
			// The widths are given left, top, right, bottom, so only a 1-pixel top border is
			// drawn.
			ControlPaint.DrawBorder(e.Graphics, e.ClipRectangle,
				Color.DarkGray,
				0, ButtonBorderStyle.Solid,
				Color.DarkGray, 1, ButtonBorderStyle.Solid,
				Color.DarkGray, 0, ButtonBorderStyle.Solid,
				Color.DarkGray, 0, ButtonBorderStyle.Solid);
		}

		private void SetExpression(PlotExpressionParsed expression, bool useHeuristics)
		{
			ExecuteTransaction(
				delegate { ExpressionAdapterExtensions.SetExpression(expression, expressionAdapter, ref index, useHeuristics); });
			UpdateControls();
		}

		private void SetExpressionFromTextBox()
		{
			// The attempt is logged before the unchanged-text check, so the log records it even
			// when nothing is applied.
			AnalysisApplication.LogAction(AnalysisAction.SetCustomExpression, true, expressionAdapter.Expression,
				expressionTextBox.Text, "AxisExpressionPopout");
			var newExpressionString = expressionTextBox.Text ?? string.Empty;
			if (GetAxisExpressionString().Equals(newExpressionString, StringComparison.Ordinal))
				return;
			try
			{
				var parsedExpression = expressionAdapter.CreatePlotExpression(newExpressionString);
				if (parsedExpression.Comments.Any())
				{
					// Expressions with comments are rejected here and shown as an error. The edit
					// state stays on, so the text can still be corrected.
					errorProvider.SetError(expressionPanel, Resources.CustomExpression_CommentsNotViaAxisPopout);
					errorProvider.SetIconAlignment(expressionPanel, ErrorIconAlignment.MiddleRight);
					// The negative padding of icon width plus apply-panel width draws the icon
					// inside the panel, just left of the apply button.
					errorProvider.SetIconPadding(expressionPanel, (errorProvider.Icon.Width + applyExpressionPanel.Width) * -1);
					return;
				}
				// When the existing expressions are valid, non-empty and categorical, a new
				// continuous expression is made categorical. This happens only if none of its
				// parts has a post-aggregate expression.
				if (!expressionAdapter.InternalExpressions.IsEmpty &&
					expressionAdapter.InternalExpressions.IsValid &&
					!expressionAdapter.InternalExpressions.IsContinuous &&
					parsedExpression.IsContinuous)
				{
					// Change the expression to categorical if there are no aggregations involved
					if (!parsedExpression.AxisExpressions.Any(aep => aep.HasPostAggregateExpression))
						parsedExpression = parsedExpression.MakeCategorical();
				}
				// The popout edits one axis expression, so input that parses to several is
				// reported through the same error path as parse failures.
				if (!parsedExpression.IsSingle)
					throw new ExpressionException("Invalid expression.")
						.SetUserMessage(Resources.CustomExpression_Invalid, true);

				SetExpression(parsedExpression, false);
				// Only text that was applied without error is remembered as recent.
				recentlyUsedExpressions.AddExpression(newExpressionString);
				IsExpressionEdited = false;
			}
			catch (ExpressionException ex)
			{
				errorProvider.SetError(expressionPanel, ex.GetUserMessageOrMessage());
				errorProvider.SetIconAlignment(expressionPanel, ErrorIconAlignment.MiddleRight);
				errorProvider.SetIconPadding(expressionPanel, (errorProvider.Icon.Width + applyExpressionPanel.Width) * -1);
			}
			catch (ArgumentException ex)
			{
				errorProvider.SetError(expressionPanel, ex.GetUserMessageOrMessage());
				errorProvider.SetIconAlignment(expressionPanel, ErrorIconAlignment.MiddleRight);
				errorProvider.SetIconPadding(expressionPanel, (errorProvider.Icon.Width + applyExpressionPanel.Width) * -1);
			}
		}

		private void ShowPropertiesButtonClick(object sender, EventArgs e)
		{
			var context = new PropertyContext(expressionAdapter.Node);
			context.ShowProperties(expressionAdapter.Node);
		}

		/// <summary>
		/// Does nothing unless ShowPropertiesButton is set or the owner is a property dialog view.
		/// </summary>
		private void ShowPropertyPage(string path, DocumentNode target)
		{
			var context = new PropertyContext
			{
				Path = path,
				Target = target
			};

			var propertiesDialog = Owner is PropertyDialogView;
			if (ShowPropertiesButton || propertiesDialog)
				context.ShowProperties(target);
		}

		private void ToggleModeToolStripButtonClick(object sender, EventArgs e)
		{
			// The mode is saved right away, so the next popout opens in the same mode.
			preferences.ShowAdvanced = !preferences.ShowAdvanced;
			preferences.Save();
			SuspendLayout();
			LayoutControls();
			ResumeLayout();
			UpdateDataTableDropDown();
		}

		private void UpdateControls()
		{
			SuspendLayout();
			// Any pending text edit is dropped, because the editor is about to be reloaded from
			// the adapter.
			IsExpressionEdited = false;
			var expression = GetAxisExpression();

			showPropertiesButton.Visible = ShowPropertiesButton;
			aggregationDropDownButton.Enabled = false;
			removeButton.Enabled = expression != null;
			// The button text is the "no aggregations" string when the table offers no
			// calculations. It is empty when calculations exist but none matches, and the matching
			// calculation's name when one does.
			string aggregationString = Resources.AxisExpressionPopoutNoAggregations;
			string snippetTypeId = null;
			var dataTable = GetDataTable();
			if (dataTable != null)
			{
				columnSelector.Invalidate(dataTable, expression, true);
				aggregationDropDownButton.Enabled = columnSelector.HasCalculations(expression);
				if (aggregationDropDownButton.Enabled)
					aggregationString = string.Empty;
				var matchingCalculation = columnSelector.GetMatchingCalculation(expression);
				if (matchingCalculation != null)
				{
					aggregationString = matchingCalculation.GetDisplayName();
					snippetTypeId = matchingCalculation.SnippetTypeId;
				}
			}

			aggregationDropDownButton.Text = aggregationString;

			UpdateSettingsPanel(expression, snippetTypeId);

			if (expression != null)
			{
				// The caret position is kept only while the editor has focus, because reassigning
				// Text moves it.
				var selectionStart = -1;
				if (expressionTextBox.Focused)
					selectionStart = expressionTextBox.CurrentPos;
				expressionTextBox.Text = GetAxisExpressionString();
				if (selectionStart > -1)
					expressionTextBox.CurrentPos = selectionStart;

				// Writes the alias only when it differs, so reloading does not overwrite what the
				// user is typing with an identical value.
				if (!IsSameAlias(expression, aliasTextBox.Text))
					aliasTextBox.Text = expression.Alias;
			}
			aliasTextBox.Enabled = expression != null;
			ResumeLayout();
		}

		private void UpdateDataTableDropDown()
		{
			var displayedDataTable = columnSelector.DataTable;
			var tableName = displayedDataTable != null ? displayedDataTable.Name : Resources.NoneString;
			dataTableToolStripDropDownButton.Text = tableName;
			// AutoSize is turned back on so PopoutToolStripLayoutCompleted fits the width again if
			// the new text overflows.
			dataTableToolStripDropDownButton.AutoSize = true;
			popoutToolStrip.PerformLayout();
		}

		/// <summary>
		/// Has three cases. No expression clears the panel. A snippet type id shows a snippet
		/// control, rebuilt only when the id changes. Otherwise a subsets link and an auto-bin
		/// check box are kept in sync by tag. The panel is shown only if it holds controls.
		/// </summary>
		private void UpdateSettingsPanel(AxisExpressionParsed expression, string snippetTypeId)
		{
			if (expression == null)
			{
				snippetControl = null;
				settingsPanel.Controls.ClearAndDispose();
				settingsPanel.Visible = false;
				return;
			}

			if (!string.IsNullOrEmpty(snippetTypeId))
			{
				var context = expressionAdapter;
				var visualization = context.Visualization;
				// A snippet type id without a visualization is treated as an invalid state and
				// throws.
				if (visualization == null)
					throw ExceptionHelper.InvalidOperation("No visualization available.");

				if (snippetControl == null || !snippetControl.TypeId.EqualsOrdinal(snippetTypeId))
				{
					settingsPanel.Controls.ClearAndDispose();
					var snippet = ExpressionSnippetRegistry.GetSnippet(snippetTypeId);
					snippetControl = ExpressionSnippetControlFactory.CreateControl(snippet, ShowPropertyPage);

					if (snippetControl != null)
					{
						var control = snippetControl.Instance;
						control.Dock = DockStyle.Fill;
						settingsPanel.Controls.Add(control);
					}
				}

				// Refreshed on every update, even when the control is reused. Its edits go through
				// SetExpression without heuristics.
				snippetControl?.Invalidate(visualization, context, expression, e => SetExpression(e.AsPlotExpressionWithoutPreprocessor(), false));
			}
			else
			{
				// Leaving snippet mode clears the snippet control before the tagged controls are
				// added.
				if (snippetControl != null)
				{
					settingsPanel.Controls.ClearAndDispose();
					snippetControl = null;
				}

				Control CreateAutoBinButton()
				{
					var checkBox = new CheckBox
					{
						Text = Resources.AxisExpressionPopoutAutoBinColumn,
						Checked = expression.IsSimpleBinning,
						AutoSize = false,
						Width = settingsPanel.Width
					};
					checkBox.CheckedChanged += (a, b) =>
					{
						// The lambda reads the index field at click time, while expression is the
						// one passed when the check box was built.
						ExpressionAdapterExtensions.ChangeAutobinState(checkBox.Checked, expression, expressionAdapter, index, SetExpression);
					};
					return checkBox;
				}

				Control CreateManageSubsetsLink()
				{
					var visualization = expressionAdapter.Visualization;
					if (visualization == null)
						return null;

					// Layer visualizations open the property page with no section path, and others
					// open the selections section.
					var propertySection = visualization is LayerVisualization ? null : Resources.SelectionsPropertyDialogTitle;
					return CreatePropertyPageLink(Resources.AxisExpressionPopoutManageSubsetsLink, propertySection,
						visualization.Data.Subsets);
				}

				// Finds a control by its tag and adds or disposes it to match shallExist. A
				// creator that returns null adds nothing.
				void SynchronizeControls(bool shallExist, string tag, Func<Control> createControl)
				{
					var activeControl = settingsPanel.Controls.Cast<Control>().FirstOrDefault(c => tag.EqualsOrdinal((string)c.Tag));
					if (shallExist)
					{
						if (activeControl == null)
						{
							var control = createControl();
							if (control != null)
							{
								control.Tag = tag;
								settingsPanel.Controls.Add(control);
							}
						}
					}
					else
					{
						if (activeControl != null)
						{
							settingsPanel.Controls.Remove(activeControl);
							activeControl.Dispose();
						}
					}
				}

				SynchronizeControls(expression.IsSubsetsName, "ManageSubsets", CreateManageSubsetsLink);
				SynchronizeControls(expressionAdapter.SupportsAutoBinning(index), "AutoBin", CreateAutoBinButton);
			}

			settingsPanel.Visible = settingsPanel.Controls.Count > 0;
		}

		/// <summary>
		/// Builds the controls with layout suspended. The resource manager supplies sizes, texts
		/// and positions. The right panel's child order set below is the one LayoutControls depends
		/// on.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			var resources = new ComponentResourceManager(typeof(AxisExpressionPopout));
			popoutToolStrip = new ToolStrip();
			closeToolStripButton = new ToolStripButton();
			toggleModeToolStripButton = new ToolStripButton();
			showPropertiesButton = new ToolStripButton();
			dataTableToolStripDropDownButton = new ToolStripDropDownButton();
			expressionPanel = new Panel();
			applyExpressionPanel = new Panel();
			applyExpressionButton = new Button();
			leftPanel = new Panel();
			removeButton = new Button();
			aggregationLabel = new Label();
			aliasLabel = new Label();
			aliasTextBox = new TextBox();
			aggregationDropDownButton = new Button();
			settingsPanel = new Panel();
			errorProvider = new ErrorProvider(components);
			columnSelectorContextMenuStrip = new ContextMenuStrip(components);
			expressionLabel = new Label();
			toolTip = new ToolTip(components);
			rightPanel = new FlowLayoutPanel();
			popoutToolStrip.SuspendLayout();
			expressionPanel.SuspendLayout();
			applyExpressionPanel.SuspendLayout();
			((ISupportInitialize)errorProvider).BeginInit();
			rightPanel.SuspendLayout();
			SuspendLayout();
			//
			// popoutToolStrip
			//
			popoutToolStrip.GripStyle = ToolStripGripStyle.Hidden;
			popoutToolStrip.Items.AddRange(new ToolStripItem[]
			{
				closeToolStripButton,
				toggleModeToolStripButton,
				showPropertiesButton,
				dataTableToolStripDropDownButton
			});
			resources.ApplyResources(popoutToolStrip, "popoutToolStrip");
			popoutToolStrip.Name = "popoutToolStrip";
			popoutToolStrip.TabStop = true;
			popoutToolStrip.LayoutCompleted += PopoutToolStripLayoutCompleted;
			popoutToolStrip.MouseDown += PopoutToolStripMouseDown;
			//
			// closeToolStripButton
			//
			closeToolStripButton.Alignment = ToolStripItemAlignment.Right;
			closeToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			closeToolStripButton.Image = Resources.AxisExpressionPopoutClose;
			resources.ApplyResources(closeToolStripButton, "closeToolStripButton");
			closeToolStripButton.Name = "closeToolStripButton";
			closeToolStripButton.Overflow = ToolStripItemOverflow.Never;
			closeToolStripButton.Click += CloseToolStripButtonClick;
			//
			// toggleModeToolStripButton
			//
			toggleModeToolStripButton.Alignment = ToolStripItemAlignment.Right;
			toggleModeToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toggleModeToolStripButton.Image = Resources.AxisExpressionPopoutCollapse;
			resources.ApplyResources(toggleModeToolStripButton, "toggleModeToolStripButton");
			toggleModeToolStripButton.Name = "toggleModeToolStripButton";
			toggleModeToolStripButton.Overflow = ToolStripItemOverflow.Never;
			toggleModeToolStripButton.Click += ToggleModeToolStripButtonClick;
			//
			// showPropertiesButton
			//
			showPropertiesButton.Alignment = ToolStripItemAlignment.Right;
			showPropertiesButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			showPropertiesButton.Image = Resources.AxisExpressionVisualizationProperties;
			resources.ApplyResources(showPropertiesButton, "showPropertiesButton");
			showPropertiesButton.Name = "showPropertiesButton";
			showPropertiesButton.Overflow = ToolStripItemOverflow.Never;
			showPropertiesButton.Click += ShowPropertiesButtonClick;
			//
			// dataTableToolStripDropDownButton
			//
			dataTableToolStripDropDownButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
			resources.ApplyResources(dataTableToolStripDropDownButton, "dataTableToolStripDropDownButton");
			dataTableToolStripDropDownButton.Name = "dataTableToolStripDropDownButton";
			//
			// expressionPanel
			//
			expressionPanel.Controls.Add(applyExpressionPanel);
			resources.ApplyResources(expressionPanel, "expressionPanel");
			expressionPanel.Name = "expressionPanel";
			expressionPanel.Paint += ExpressionPanelPaint;
			//
			// applyExpressionPanel
			//
			applyExpressionPanel.Controls.Add(applyExpressionButton);
			resources.ApplyResources(applyExpressionPanel, "applyExpressionPanel");
			applyExpressionPanel.Name = "applyExpressionPanel";
			//
			// applyExpressionButton
			//
			applyExpressionButton.FlatAppearance.BorderColor = Color.DarkGray;
			resources.ApplyResources(applyExpressionButton, "applyExpressionButton");
			applyExpressionButton.Image = Resources.ApplyExpression;
			applyExpressionButton.Name = "applyExpressionButton";
			toolTip.SetToolTip(applyExpressionButton, resources.GetString("applyExpressionButton.ToolTip"));
			applyExpressionButton.Click += ApplyExpressionButtonClick;
			//
			// leftPanel
			//
			resources.ApplyResources(leftPanel, "leftPanel");
			leftPanel.Name = "leftPanel";
			//
			// removeButton
			//
			removeButton.BackColor = Color.WhiteSmoke;
			resources.ApplyResources(removeButton, "removeButton");
			removeButton.FlatAppearance.BorderSize = 0;
			removeButton.Name = "removeButton";
			removeButton.UseVisualStyleBackColor = false;
			removeButton.Click += RemoveButtonClick;
			removeButton.Paint += RemoveButtonPaint;
			//
			// aggregationLabel
			//
			resources.ApplyResources(aggregationLabel, "aggregationLabel");
			aggregationLabel.Name = "aggregationLabel";
			//
			// aliasLabel
			//
			resources.ApplyResources(aliasLabel, "aliasLabel");
			aliasLabel.Name = "aliasLabel";
			//
			// aliasTextBox
			//
			resources.ApplyResources(aliasTextBox, "aliasTextBox");
			aliasTextBox.Name = "aliasTextBox";
			//
			// aggregationDropDownButton
			//
			aggregationDropDownButton.FlatAppearance.BorderColor = Color.DarkGray;
			resources.ApplyResources(aggregationDropDownButton, "aggregationDropDownButton");
			aggregationDropDownButton.Image = Resources.ArrowDown;
			aggregationDropDownButton.Name = "aggregationDropDownButton";
			aggregationDropDownButton.UseVisualStyleBackColor = true;
			aggregationDropDownButton.Click += AggregationsDropDownButtonClick;
			//
			// settingsPanel
			//
			resources.ApplyResources(settingsPanel, "settingsPanel");
			settingsPanel.Name = "settingsPanel";
			//
			// errorProvider
			//
			errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			errorProvider.ContainerControl = this;
			//
			// columnSelectorContextMenuStrip
			//
			columnSelectorContextMenuStrip.Name = "columnSelectorContextMenuStrip";
			resources.ApplyResources(columnSelectorContextMenuStrip, "columnSelectorContextMenuStrip");
			columnSelectorContextMenuStrip.Opening += ColumnSelectorContextMenuStripOpening;
			//
			// expressionLabel
			//
			resources.ApplyResources(expressionLabel, "expressionLabel");
			expressionLabel.Name = "expressionLabel";
			//
			// rightPanel
			//
			rightPanel.Controls.Add(aggregationLabel);
			rightPanel.Controls.Add(aggregationDropDownButton);
			rightPanel.Controls.Add(aliasLabel);
			rightPanel.Controls.Add(aliasTextBox);
			rightPanel.Controls.Add(settingsPanel);
			resources.ApplyResources(rightPanel, "rightPanel");
			rightPanel.Name = "rightPanel";
			//
			// AxisExpressionPopout
			//
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = SystemColors.Window;
			Controls.Add(rightPanel);
			Controls.Add(expressionLabel);
			Controls.Add(removeButton);
			Controls.Add(leftPanel);
			Controls.Add(expressionPanel);
			Controls.Add(popoutToolStrip);
			Name = "AxisExpressionPopout";
			popoutToolStrip.ResumeLayout(false);
			popoutToolStrip.PerformLayout();
			expressionPanel.ResumeLayout(false);
			applyExpressionPanel.ResumeLayout(false);
			((ISupportInitialize)errorProvider).EndInit();
			rightPanel.ResumeLayout(false);
			rightPanel.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Secondary popout listing the calculations for one expression. Picking one runs the
		/// callback and then closes the popout.
		/// </summary>
		private class CalculationsPopout : PopoutForm
		{
			public CalculationsPopout(Form owner, DataTable dataTable, IExpressionAdapter expressionAdapter,
				AxisExpressionParsed expression, Action<AxisExpressionParsed> changeExpressionCallback) : base(owner)
			{
				Action<AxisExpressionParsed> changeAndClose = e =>
				{
					changeExpressionCallback(e);
					Close();
				};

				// The list is built on Load, once the popout exists. It is filled with false as
				// the last Invalidate argument, while the main column list uses true.
				Load += (a, b) =>
				{
					var listBox = new AxisExpressionListBox(expressionAdapter, changeAndClose)
					{
						Dock = DockStyle.Fill
					};
					Controls.Add(listBox);
					listBox.Invalidate(dataTable, expression, false);
				};
			}
		}

		/// <summary>
		/// Draws the toolbar with ellipsis-trimmed item texts, a WhiteSmoke fill and a dark gray
		/// bottom line.
		/// </summary>
		private class Renderer : ToolStripSystemRenderer
		{
			protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
			{
				// Needed because the data-table drop-down can be given a fixed width narrower than
				// its text.
				e.TextFormat |= TextFormatFlags.EndEllipsis;
				base.OnRenderItemText(e);
			}

			protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
			{
				base.OnRenderToolStripBackground(e);
				e.Graphics.FillRectangle(Brushes.WhiteSmoke, e.AffectedBounds);
			}

			protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
			{
				base.OnRenderToolStripBorder(e);
				// Uses the last pixel row, so the line stays inside the affected bounds.
				var y = e.AffectedBounds.Height - 1;
				e.Graphics.DrawLine(Pens.DarkGray, 0, y, e.AffectedBounds.Width, y);
			}
		}
	}
}
