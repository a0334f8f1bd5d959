/*
 * A Windows Forms control that binds a data function input parameter to an expression over a
 * chosen data table, together with a row selection. The constructor reads any existing input for
 * the parameter (filtering flag, selections, table reference, expression), settles on a table name
 * and fills the table combo box. The expression can only be changed through a modal expression
 * dialog. An accepted expression is stored, shown read-only and passed on through SetInput. Row
 * selection changes also call SetInput. SetInputCore either removes the input or writes the stored
 * expression with the current selections and filtering flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;


namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	[DoNotUseOutsideAssembly]
	internal class ExpressionInputHandlerControl : BaseInputHandlerControl
	{
		/// <summary>
		/// Expression last loaded from the input or accepted in the dialog; null or empty makes
		/// SetInputCore remove the input.
		/// </summary>
		string _storedExpression;
		/// <summary>
		/// Name of the table to preselect in the combo box, set by the constructor and by the
		/// dialog.
		/// </summary>
		string _dataTableName;

		private IContainer components;
		private Button EditExpressionButton;
		private TextBox ExpressionTextBox;
		private Label label5;
		private RowsSelectorControl RowsSelector;
		private Label label3;
		private ComboBox DataTableComboBox;

		internal ExpressionInputHandlerControl(DataFunction dataFunction, InputParameter inputArgument, DataFunctionActionLogContext logContext)
			: base(dataFunction, inputArgument, logContext)
		{
			InitializeComponent();

			// Stays true for the whole setup and is cleared only after the combo box has been
			// populated.
			IsUpdating = true;
			bool includeFiltering = false;
			DataFunctionInput currentInput;
			if (dataFunction.Inputs.TryGetValue(InputParameter, out currentInput))
			{
				includeFiltering = currentInput.IncludeActiveFiltering;
			}

			IEnumerable<DataSelection> currentSelections = new List<DataSelection>();

			if (dataFunction.Inputs.TryGetValue(InputParameter, out currentInput))
			{
				currentSelections = currentInput.Selections;
			}

			RowsSelector.Initialize(dataFunction.Context.GetService<AnalysisApplication>(), currentSelections, includeFiltering);
			RowsSelector.DataSelectionChanged += RowsSelector_DataSelectionChanged;

			// With no name chosen yet, the fallback is the valid active table, otherwise the first
			// valid input table.
			var validInputTables = GetValidInputTables().ToList();
			DataTable selectedTable = null;
			if (validInputTables.Count > 0)
			{
				if (!string.IsNullOrEmpty(_dataTableName))
				{
					selectedTable = validInputTables.FirstOrDefault(t => t.Name == _dataTableName);
				}

				if (selectedTable == null)
				{
					var activeTable = GetValidActiveTable();
					if (activeTable != null)
					{
						_dataTableName = activeTable.Name;
					}
					else
					{
						foreach (var table in validInputTables)
						{
							_dataTableName = table.Name;
							break;
						}
					}
				}
			}

			// An existing input's table reference and expression take precedence over the fallback
			// table chosen above.
			DataFunctionInput currentInpout;
			if (dataFunction.Inputs.TryGetValue(inputArgument, out currentInpout))
			{
				if (currentInpout.DataTableReference != null)
				{
					_dataTableName = currentInpout.DataTableReference.Name;
				}
				_storedExpression = currentInpout.Expression;
			}
			ExpressionTextBox.Text = _storedExpression;

			// Must run after _dataTableName is final, because the matching table becomes the
			// selected item.
			PopulateDataTableComboBox();

			IsUpdating = false;
		}

#pragma warning disable 1591
		[SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Only used by the Windows Forms designer.")]
		private ExpressionInputHandlerControl()
		{
			this.InitializeComponent();
		}
#pragma warning restore 1591

		protected override void SetInputCore()
		{
			var selections = RowsSelector.RowsDataSelection;
			var includeFiltering = RowsSelector.IncludeActiveFiltering;

			// No expression means the parameter is unbound, so any previous input is dropped
			// rather than saved as empty.
			if (string.IsNullOrEmpty(_storedExpression))
			{
				DataFunction.Inputs.Remove(InputParameter);
			}
			else
			{
				// The selections are copied into a fresh array before being passed with the
				// expression type and filtering flag.
				DataFunction.Inputs.SetInput(InputParameter, _storedExpression, includeFiltering, DataFunctionInputType.Expression, LogContext, new List<DataSelection>(selections).ToArray());
			}
		}

		/// <summary>
		/// Preselects the table whose name matches _dataTableName. Example: for tables A and B, a
		/// stored name C and no valid active table, index 0 (A) is selected. Changing the selection
		/// raises SelectedIndexChanged, which refreshes the rows selector.
		/// </summary>
		private void PopulateDataTableComboBox()
		{
			DataTableComboBox.BeginUpdate();
			DataTableComboBox.Items.Clear();

			foreach (DataTable table in GetValidInputTables())
			{
				DataTableComboBox.Items.Add(table);
				if (_dataTableName == table.Name)
				{
					DataTableComboBox.SelectedItem = table;
				}
			}

			if (DataTableComboBox.Items.Count > 0 && DataTableComboBox.SelectedIndex == -1)
			{
				var activeTable = GetValidActiveTable();
				if (activeTable != null)
				{
					DataTableComboBox.SelectedItem = activeTable;
				}
				else
				{
					DataTableComboBox.SelectedIndex = 0;
				}
			}

			DataTableComboBox.EndUpdate();
		}

		private void RowsSelector_DataSelectionChanged(object sender, EventArgs e)
		{
			SetInput();
		}

		/// <summary>
		/// Does nothing when no table is selected. The dialog is locked to that table and uses
		/// qualified column names, and its types are filtered to the parameter's allowed data
		/// types.
		/// </summary>
		private void EditExpressionButton_Click(object sender, EventArgs e)
		{
			DataTable selectedTable = DataTableComboBox.SelectedItem as DataTable;
			if (selectedTable == null)
			{
				return;
			}

			DataManager dataManager = Document.Data;
			var dlg = new ExecuteParametersExpression(selectedTable, InputParameter);
			dlg.AllowChangeDataTable = false;
			dlg.UseQualifiedColumnNames = true;
			if (!string.IsNullOrEmpty(_storedExpression))
			{
				dlg.Expression = _storedExpression;
			}

			var dataTypes = new List<DataType>(InputParameter.AllowedDataTypes);
			using (var expressionDialog = new ExpressionDialog(Resources.EditExpressionDialogTitle, dlg, dataManager, "201004"))
			{
				dlg.SetDataTypeFilter(dataTypes.ToArray());
				// Cancelling leaves the stored expression, text box and input unchanged.
				if (expressionDialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}

				string expression = dlg.Expression;
				if (!string.IsNullOrEmpty(expression))
				{
					ColumnExpressionList columnExpressionList = ColumnExpressionList.Create(expression, Document.Data);
					// Only expressions without preprocessor entities are name-qualified with the
					// source table and pretty-printed with comments; others are kept as typed.
					if (!columnExpressionList.IsPreprocessorEntitiesUsed)
					{
						expression = columnExpressionList.QualifyNames(dlg.SourceTable.Name).PrettyPrint(PrettyPrintContext.DefaultWithComments, null);
					}
				}

				_dataTableName = dlg.SourceTable.Name;
				ExpressionTextBox.Text = expression;
				_storedExpression = expression;

				SetInput();
			}
		}

		/// <summary>
		/// A null selection is ignored; otherwise the rows selector is retargeted to the chosen
		/// table.
		/// </summary>
		private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			var selectedTable = DataTableComboBox.SelectedItem as DataTable;
			if (selectedTable == null)
			{
				return;
			}

			RowsSelector.UpDateRowsSelection(selectedTable);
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
		/// The expression text box is read-only, so the dialog is the only way to edit the
		/// expression.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ExpressionInputHandlerControl));
			this.EditExpressionButton = new Button();
			this.ExpressionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.label5 = new Label();
			this.RowsSelector = new RowsSelectorControl();
			this.label3 = new Label();
			this.DataTableComboBox = new ComboBox();
			this.SuspendLayout();
			// 
			// EditExpressionButton
			// 
			resources.ApplyResources(this.EditExpressionButton, "EditExpressionButton");
			this.EditExpressionButton.Name = "EditExpressionButton";
			this.EditExpressionButton.UseVisualStyleBackColor = true;
			this.EditExpressionButton.Click += new EventHandler(this.EditExpressionButton_Click);
			// 
			// ExpressionTextBox
			// 
			resources.ApplyResources(this.ExpressionTextBox, "ExpressionTextBox");
			this.ExpressionTextBox.Name = "ExpressionTextBox";
			this.ExpressionTextBox.ReadOnly = true;
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// RowsSelector
			// 
			resources.ApplyResources(this.RowsSelector, "RowsSelector");
			this.RowsSelector.MinimumSize = new Size(100, 165);
			this.RowsSelector.Name = "RowsSelector";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// DataTableComboBox
			// 
			resources.ApplyResources(this.DataTableComboBox, "DataTableComboBox");
			this.DataTableComboBox.DisplayMember = "Name";
			this.DataTableComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.DataTableComboBox.FormattingEnabled = true;
			this.DataTableComboBox.Name = "DataTableComboBox";
			this.DataTableComboBox.SelectedIndexChanged += new EventHandler(this.DataTableComboBox_SelectedIndexChanged);
			// 
			// ExpressionInputHandlerControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.label3);
			this.Controls.Add(this.DataTableComboBox);
			this.Controls.Add(this.RowsSelector);
			this.Controls.Add(this.EditExpressionButton);
			this.Controls.Add(this.ExpressionTextBox);
			this.Controls.Add(this.label5);
			this.MinimumSize = new Size(150, 345);
			this.Name = "ExpressionInputHandlerControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
