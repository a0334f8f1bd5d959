/*
 * A WinForms editor for a snippet that compares a navigated axis with a fixed point, given as one
 * value per hierarchy level of that axis. Invalidate matches the incoming expression against the
 * model, syncs the axis combo box, finds the axis and its data configuration by name, and fills a
 * two-column grid from equality comparisons in the match's "Condition" node. Edits in the grid, or
 * a click on the marking button, produce level/value pairs for SetConditionExpression. That method
 * rewrites the shared match and passes the new expression to the callback stored by Invalidate, so
 * Invalidate must run before either handler.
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
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	[DoNotUseOutsideAssembly]
	internal class ChangeRelativeToFixedPointSnippetControl : UserControl, IExpressionSnippetControl
	{
		private readonly ChangeRelativeToFixedPoint model;
		private readonly Action<string, DocumentNode> showPropertyPageCallback;
		/// <summary>
		/// Replaced on every Invalidate call, including calls whose expression does not match the
		/// model.
		/// </summary>
		private Action<AxisExpressionParsed> setExpressionCallback;
		/// <summary>
		/// Kept from the last successful TryMatch and changed in place by AssignConditionExpression
		/// before each new expression is built.
		/// </summary>
		private ExpressionPatternMatch match;
		/// <summary>
		/// Null when no axis with the selected name exists, and then every grid and marking handler
		/// does nothing.
		/// </summary>
		private Axis navigatedAxis;
		private ScaleAxis scaleAxis;
		private Elteno.Dxp.Data.Visuals.PlotDataAxisConfiguration navigatedAxisConfiguration;
		private Visualization visualization;

		private IContainer components;
		private Label label2;
		private AxisNameComboBox axisNameComboBox;
		private DropDownButton formattingButton;
		private Label label1;
		private DataGridView fixedPointDataGridView;
		private DataGridViewTextBoxColumn hierarchyLevelNameColumn;
		private DataGridViewTextBoxColumn hierarchyLevelValueColumn;
		private Button setFromMarkingButton;

		public ChangeRelativeToFixedPointSnippetControl(ChangeRelativeToFixedPoint model, Action<string, DocumentNode> showPropertyPageCallback)
			: this()
		{
			this.model = model;
			this.showPropertyPageCallback = showPropertyPageCallback;
		}

		private ChangeRelativeToFixedPointSnippetControl()
		{
			InitializeComponent();
		}

		public Control Instance
		{
			get { return this; }
		}

		public string TypeId
		{
			get { return model.TypeId; }
		}

		public void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback)
		{
			// The callback and visualization are stored before matching, so a failed match still
			// updates them while the previous match stays.
			setExpressionCallback = callback;
			this.visualization = visualization;
			ExpressionPatternMatch newMatch;
			if (!model.TryMatch(expression, out newMatch))
			{
				return;
			}
			match = newMatch;
			axisNameComboBox.Invalidate(visualization, adapter, match, callback);
			scaleAxis = adapter.Node as ScaleAxis;
			formattingButton.Enabled = scaleAxis != null;

			string navigatedAxisName = axisNameComboBox.SelectedAxisName;
			// Names are compared ordinally and case-sensitively, and the "as" cast gives null if
			// the first item with that name is not an Axis.
			navigatedAxis = visualization.GetAxes().FirstOrDefault(a => a.Name.Equals(navigatedAxisName, StringComparison.Ordinal)) as Axis;
			navigatedAxisConfiguration = visualization.DataConfiguration.AxisConfigurations.FirstOrDefault(a => a.Name.Equals(navigatedAxisName, StringComparison.Ordinal));
			if (navigatedAxis == null || navigatedAxisConfiguration == null)
			{
				fixedPointDataGridView.Enabled = false;
				setFromMarkingButton.Enabled = false;
				return;
			}
			fixedPointDataGridView.Enabled = true;
			setFromMarkingButton.Enabled = HasNonEmptyMarking(visualization);
			// Detached while the cells are written below so that filling the grid does not fire
			// CellValueChanged and emit an expression; it is reattached at the end.
			fixedPointDataGridView.CellValueChanged -= FixedPointDataGridViewCellValueChanged;

			Dictionary<string, string> levelValues = new Dictionary<string, string>();
			ParsedSelectItem syntaxTree;
			// With no "Condition" node the dictionary stays empty, and every level gets an empty
			// value.
			if (match.TryGetNode("Condition", out syntaxTree))
			{
				FindEqualityComparisons(navigatedAxisName, levelValues, syntaxTree);
			}
			IList<string> levelNames = navigatedAxisConfiguration.LevelNames;
			// Rows are rebuilt only when the level count changes; otherwise the name and value
			// cells are overwritten below.
			if (fixedPointDataGridView.Rows.Count != levelNames.Count)
			{
				fixedPointDataGridView.Rows.Clear();
				foreach (string s in levelNames)
				{
					fixedPointDataGridView.Rows.Add(s, string.Empty);
				}
			}
			// Example: with levels [Year, Quarter] and a condition that sets only Year, the rows
			// become (Year, its value text) and (Quarter, "").
			for (int index = 0; index < levelNames.Count; index++)
			{
				string levelName = levelNames[index];
				string levelValue;
				if (!levelValues.TryGetValue(levelName, out levelValue))
				{
					levelValue = string.Empty;
				}
				fixedPointDataGridView.Rows[index].Cells[0].Value = levelName;
				fixedPointDataGridView.Rows[index].Cells[1].Value = levelValue;
			}
			fixedPointDataGridView.CellValueChanged += FixedPointDataGridViewCellValueChanged;
		}

		/// <summary>
		/// True only when both a marking and a data table are referenced and the marking selects at
		/// least one row of that table.
		/// </summary>
		private static bool HasNonEmptyMarking(Visualization visualization)
		{
			Elteno.Dxp.Data.DataMarkingSelection selection = visualization.Data.MarkingReference;
			Elteno.Dxp.Data.DataTable table = visualization.Data.DataTableReference;
			return selection != null && table != null && !selection.GetSelection(table).IsEmpty;
		}

		/// <summary>
		/// Walks the condition tree recursively. An AND node is split into both of its sides. An
		/// equality node whose column name starts with "&lt;axis&gt;." (case-insensitive) adds the
		/// rest of the name as the level name, with the text of the other side as its value. Any
		/// other node, such as an OR, adds nothing. Example: axis "X" and column "X.Year" give the
		/// level "Year".
		/// </summary>
		private static void FindEqualityComparisons(string navigatedAxisName, Dictionary<string, string> levelValues, ParsedSelectItem syntaxTree)
		{
			string prefix = navigatedAxisName + ".";
			Action<string, ParsedSelectItem> add = (columnName, value) =>
			{
				if (!columnName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				string levelName = columnName.Substring(prefix.Length);
				// When the same level is compared more than once, the first comparison found wins.
				if (!levelValues.ContainsKey(levelName))
				{
					levelValues.Add(levelName, value.ToString());
				}
			};
			ExpressionPatternMatcher andMatcher = ExpressionPatternMatcher.Create("_.lhs AND _.rhs");
			ExpressionPatternMatcher equalityMatcher = ExpressionPatternMatcher.Create("_.lhs = _.rhs");
			// Declared as null first so the lambda can refer to itself for recursion.
			Action<ParsedSelectItem> find = null;
			find = node =>
			{
				ExpressionPatternMatch m;
				if (andMatcher.TryMatch(node, out m))
				{
					ParsedSelectItem lhs;
					m.TryGetNode("lhs", out lhs);
					find(lhs);
					ParsedSelectItem rhs;
					m.TryGetNode("rhs", out rhs);
					find(rhs);
					return;
				}
				if (!equalityMatcher.TryMatch(node, out m))
				{
					return;
				}
				QualifiedName nodeName;
				ParsedSelectItem value;
				// The column may stand on either side of "="; the left side is tried first.
				if (m.TryGetColumnName("lhs", out nodeName) && m.TryGetNode("rhs", out value))
				{
					add(nodeName.Name, value);
				}
				else if (m.TryGetNode("lhs", out value) && m.TryGetColumnName("rhs", out nodeName))
				{
					add(nodeName.Name, value);
				}
			};
			find(syntaxTree);
		}

		/// <summary>
		/// Rebuilds the whole list from every row, not just the edited cell, and skips null or
		/// whitespace values, so clearing a cell removes that level from the condition.
		/// </summary>
		private void FixedPointDataGridViewCellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (navigatedAxis == null || navigatedAxisConfiguration == null)
			{
				return;
			}
			List<KeyValuePair<string, string>> levelValues = new List<KeyValuePair<string, string>>();
			for (int index = 0; index < fixedPointDataGridView.Rows.Count; index++)
			{
				DataGridViewRow row = fixedPointDataGridView.Rows[index];
				string levelName = (string)row.Cells[0].Value;
				string levelValue = (string)row.Cells[1].Value;
				if (!string.IsNullOrWhiteSpace(levelValue))
				{
					levelValues.Add(new KeyValuePair<string, string>(levelName, levelValue));
				}
			}

			SetConditionExpression(levelValues);
		}

		/// <summary>
		/// The callback runs only when AssignConditionExpression reports success; otherwise the
		/// expression stays unchanged.
		/// </summary>
		private void SetConditionExpression(IEnumerable<KeyValuePair<string, string>> levelValues)
		{
			if (navigatedAxis == null)
			{
				return;
			}
			if (ChangeRelativeToFixedPoint.AssignConditionExpression(match, navigatedAxis.Name, levelValues))
			{
				setExpressionCallback(AxisExpressionParsed.Continuous(match.CreateExpression()));
			}
		}

		/// <summary>
		/// Cancels the drop-down when the node is not a ScaleAxis. Otherwise it rebuilds the menu
		/// on each opening from the current match and forwards the menu's property-page requests
		/// with the item's Target.
		/// </summary>
		private void FormattingButtonDropDownOpening(object sender, CancelEventArgs e)
		{
			e.Cancel = false;
			if (scaleAxis == null)
			{
				e.Cancel = true;
				return;
			}
			ContextMenuStrip menu = formattingButton.ContextMenuStrip;
			menu.Items.Clear();

			FormattingFormsAdapter.CreateFormattingSubMenu(menu.Items, scaleAxis, match, (s, c) => showPropertyPageCallback(s, c.Target));
		}

		/// <summary>
		/// A null result from GetLevelValues leaves the expression unchanged; the values come from
		/// the plot data view of the stored visualization.
		/// </summary>
		private void SetFromMarkingButtonClick(object sender, EventArgs e)
		{
			Axis axis = navigatedAxis;
			if (axis == null)
			{
				return;
			}
			string axisName = axis.Name;
			List<KeyValuePair<string, string>> levelValues = ChangeRelativeToFixedPoint.GetLevelValues(visualization.PlotDataModel.View, visualization.DataConfiguration, axisName, true);
			if (levelValues != null)
			{
				SetConditionExpression(levelValues);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Users cannot add or delete grid rows and the name column is read-only, so only
		/// Invalidate decides which levels appear.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ChangeRelativeToFixedPointSnippetControl));
			label2 = new Label();
			axisNameComboBox = new AxisNameComboBox();
			formattingButton = new DropDownButton();
			label1 = new Label();
			fixedPointDataGridView = new DataGridView();
			hierarchyLevelNameColumn = new DataGridViewTextBoxColumn();
			hierarchyLevelValueColumn = new DataGridViewTextBoxColumn();
			setFromMarkingButton = new Button();
			((ISupportInitialize)fixedPointDataGridView).BeginInit();
			SuspendLayout();

			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";

			axisNameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			axisNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(axisNameComboBox, "axisNameComboBox");
			axisNameComboBox.Name = "axisNameComboBox";
			axisNameComboBox.OnAxisChangedCallback = null;

			resources.ApplyResources(formattingButton, "formattingButton");
			formattingButton.Name = "formattingButton";
			formattingButton.UseVisualStyleBackColor = true;
			formattingButton.DropDownOpening += FormattingButtonDropDownOpening;

			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";

			fixedPointDataGridView.AllowUserToAddRows = false;
			fixedPointDataGridView.AllowUserToDeleteRows = false;
			fixedPointDataGridView.AllowUserToResizeColumns = false;
			resources.ApplyResources(fixedPointDataGridView, "fixedPointDataGridView");
			fixedPointDataGridView.BackgroundColor = SystemColors.Window;
			fixedPointDataGridView.BorderStyle = BorderStyle.None;
			fixedPointDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			fixedPointDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			fixedPointDataGridView.ColumnHeadersVisible = false;
			fixedPointDataGridView.Columns.AddRange(new DataGridViewColumn[] { hierarchyLevelNameColumn, hierarchyLevelValueColumn });
			fixedPointDataGridView.Name = "fixedPointDataGridView";
			fixedPointDataGridView.RowHeadersVisible = false;
			fixedPointDataGridView.ShowEditingIcon = false;
			fixedPointDataGridView.StandardTab = true;

			hierarchyLevelNameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(hierarchyLevelNameColumn, "hierarchyLevelNameColumn");
			hierarchyLevelNameColumn.Name = "hierarchyLevelNameColumn";
			hierarchyLevelNameColumn.ReadOnly = true;
			hierarchyLevelNameColumn.Resizable = DataGridViewTriState.False;
			hierarchyLevelNameColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

			hierarchyLevelValueColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(hierarchyLevelValueColumn, "hierarchyLevelValueColumn");
			hierarchyLevelValueColumn.Name = "hierarchyLevelValueColumn";
			hierarchyLevelValueColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

			resources.ApplyResources(setFromMarkingButton, "setFromMarkingButton");
			setFromMarkingButton.Name = "setFromMarkingButton";
			setFromMarkingButton.UseVisualStyleBackColor = true;
			setFromMarkingButton.Click += SetFromMarkingButtonClick;

			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(setFromMarkingButton);
			Controls.Add(fixedPointDataGridView);
			Controls.Add(label1);
			Controls.Add(formattingButton);
			Controls.Add(axisNameComboBox);
			Controls.Add(label2);
			Name = "ChangeRelativeToFixedPointSnippetControl";
			((ISupportInitialize)fixedPointDataGridView).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
