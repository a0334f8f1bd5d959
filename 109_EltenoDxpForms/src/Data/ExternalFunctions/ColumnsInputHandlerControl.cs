/*
 * Lets the user define one data function input either as a fixed list of columns from one table or
 * as a column search run against a table, and writes the result back into the data function's
 * inputs. The constructor restores any existing input into the radio buttons, table combo, column
 * list and search box, with IsUpdating set while it does so. storedExpression is the state the
 * handlers share: the column dialog and the search box rewrite it, and table and mode changes
 * clear it. SetInputCore turns it into an input, or removes the input when it is empty, and most
 * handlers end by calling SetInput.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Forms.Data.Transformations;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	[DoNotUseOutsideAssembly]
	internal partial class ColumnsInputHandlerControl : BaseInputHandlerControl
	{
		/// <summary>
		/// Used only to build the preprocessing context for the search preview.
		/// </summary>
		readonly DataManager dataManager;
		/// <summary>
		/// Unqualified names of the chosen columns, kept in step with SelectedColumnsListBox and
		/// used to preselect columns when the dialog opens.
		/// </summary>
		readonly List<string> dataColumnNames;
		string dataTableName;
		/// <summary>
		/// Expression text that SetInputCore saves as the input; null or empty means the input is
		/// removed instead.
		/// </summary>
		string storedExpression;

		#region Constructors

		internal ColumnsInputHandlerControl(DataFunction dataFunction, InputParameter inputArgument, DataFunctionActionLogContext logContext)
			: base(dataFunction, inputArgument, logContext)
		{
			InitializeComponent();
			IsUpdating = true;
			dataManager = dataFunction.Context.GetService<DataManager>();
			bool alsoFilterBasedOnActiveFiltering = false;
			DataFunctionInput dataFunctionInput;
			// IncludeActiveFiltering and the row selections come from the existing input when
			// there is one; otherwise filtering is off and the selection list is empty.
			if (dataFunction.Inputs.TryGetValue(InputParameter, out dataFunctionInput))
			{
				alsoFilterBasedOnActiveFiltering = dataFunctionInput.IncludeActiveFiltering;
			}
			IEnumerable<DataSelection> dataSelections = new List<DataSelection>();
			if (dataFunction.Inputs.TryGetValue(InputParameter, out dataFunctionInput))
			{
				dataSelections = dataFunctionInput.Selections;
			}
			RowsSelector.Initialize(dataFunction.Context.GetService<AnalysisApplication>(), dataSelections, alsoFilterBasedOnActiveFiltering);
			RowsSelector.DataSelectionChanged += RowsSelectorDataSelectionChanged;

			dataColumnNames = new List<string>();
			ColumnsRadioButton.Checked = true;
			DataFunctionInput input;
			if (dataFunction.Inputs.TryGetValue(inputArgument, out input))
			{
				string columnSearchTableReferenceName;
				string columnSearchExpression;
				if (input.TryGetColumnSearchExpression(out columnSearchTableReferenceName, out columnSearchExpression))
				{
					storedExpression = input.Expression;
					SearchExpressionTextBox.Text = columnSearchExpression;
					// The handler is detached while the search button is checked, because it would
					// otherwise clear the storedExpression and search text that were just
					// restored.
					SearchRadioButton.CheckedChanged -= SearchRadioButton_CheckedChanged;
					SearchRadioButton.Checked = true;
					SearchRadioButton.CheckedChanged += SearchRadioButton_CheckedChanged;

					dataTableName = columnSearchTableReferenceName;
				}
				else
				{
					IList<QualifiedName> columnNames;
					if (input.TryGetSimpleColumnNames(out columnNames))
					{
						storedExpression = input.Expression;
						foreach (QualifiedName qualifiedName in columnNames)
						{
							dataColumnNames.Add(qualifiedName.Name);
							// Each pass overwrites the table name, so the table of the last column
							// wins; an empty list leaves dataTableName unset.
							dataTableName = qualifiedName.TableName;
						}
						ColumnsRadioButton.Checked = true;
					}
				}
			}
			// Selecting a table here raises DataTableComboBoxSelectedIndexChanged, which keeps the
			// restored columns only if the selected table's name equals dataTableName.
			PopulateDataTableComboBox();

			SelectedColumnsListBox.Items.Clear();
			foreach (string dataColumnName in dataColumnNames)
			{
				SelectedColumnsListBox.Items.Add(dataColumnName);
			}
			// Fills the search result list from storedExpression, so a restored search shows its
			// matches at once.
			UpdatePreview();
			IsUpdating = false;
		}

		/// <summary>
		/// Used only by the designer; dataColumnNames and dataManager stay null.
		/// </summary>
		ColumnsInputHandlerControl() // for designer support
		{
			InitializeComponent();
		}

		#endregion

		protected override void SetInputCore()
		{
			IEnumerable<DataSelection> dataSelection = RowsSelector.RowsDataSelection;
			bool alsoFilterBasedOnActiveFiltering = RowsSelector.IncludeActiveFiltering;

			if (ColumnsRadioButton.Checked)
			{
				// An empty expression, for example after a table change cleared the columns,
				// removes the input instead of saving one.
				if (String.IsNullOrEmpty(storedExpression))
				{
					DataFunction.Inputs.Remove(InputParameter);
				}
				else
				{
					DataFunction.Inputs.SetInput(InputParameter, storedExpression, alsoFilterBasedOnActiveFiltering, DataFunctionInputType.Columns, LogContext, new List<DataSelection>(dataSelection).ToArray());
				}
			}
			else
			{
				if (string.IsNullOrWhiteSpace(storedExpression))
				{
					DataFunction.Inputs.Remove(InputParameter);
				}
				else
				{
					// The saved text is rebuilt from dataTableName and the current search text,
					// replacing the expression built in SearchExpressionTextBox_TextChanged.
					storedExpression = DataFunctionInput.CreateColumnSearchExpression(dataTableName, SearchExpressionTextBox.Text);
					DataFunction.Inputs.SetInput(InputParameter, storedExpression, alsoFilterBasedOnActiveFiltering, DataFunctionInputType.ColumnSearch, LogContext, new List<DataSelection>(dataSelection).ToArray());
				}
			}
		}

		void RowsSelectorDataSelectionChanged(object sender, EventArgs e)
		{
			this.SetInput();
		}

		void PopulateDataTableComboBox()
		{
			DataTableComboBox.BeginUpdate();
			DataTableComboBox.Items.Clear();
			// A table is preselected when its name matches dataTableName; with no match the valid
			// active table is chosen, else the first. Example: tables A and B, dataTableName null
			// and no active table gives A.
			foreach (DataTable dataTable in GetValidInputTables())
			{
				DataTableComboBox.Items.Add(dataTable);
				if (dataTableName == dataTable.Name)
				{
					DataTableComboBox.SelectedItem = dataTable;
				}
			}
			if (DataTableComboBox.Items.Count > 0 && DataTableComboBox.SelectedIndex == -1)
			{
				DataTable activeTable = GetValidActiveTable();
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

		void SelectColumnsButtonClick(object sender, EventArgs e)
		{
			if (DataTableComboBox.SelectedItem == null)
			{
				return;
			}
			if (InputParameter == null)
			{
				return;
			}
			DataTable table = (DataTable)DataTableComboBox.SelectedItem;
			using (SimpleSelectColumnsDialog dialog = new SimpleSelectColumnsDialog())
			{
				List<ColumnExpressionParsed> parsedExpressions = new List<ColumnExpressionParsed>();
				foreach (string columnName in dataColumnNames)
				{
					// Current columns are passed without a table name so the dialog can preselect
					// them.
					parsedExpressions.Add(ColumnExpressionParsed.Column(new QualifiedName(columnName, null)));
				}

				dialog.ShowAdditionalSettingsPanel = false;
				dialog.Init(table, parsedExpressions, false, null);
				// Only columns whose data type the input parameter allows are offered.
				dialog.ColumnIncludePredicate = delegate(IDataColumn c) { return InputParameter.AllowedDataTypes.Contains(c.Properties.DataType); };

				// Cancelling leaves the columns and storedExpression untouched.
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					ColumnExpressionList dialogExpressions = dialog.Expressions;
					dataColumnNames.Clear();
					SelectedColumnsListBox.Items.Clear();
					foreach (ColumnExpressionParsed expression in dialogExpressions)
					{
						dataColumnNames.Add(expression.FirstColumnName);
						SelectedColumnsListBox.Items.Add(expression.FirstColumnName);
					}
					// The stored expression qualifies each column with the table name, while the
					// list box and dataColumnNames keep the plain names.
					storedExpression = dialogExpressions.QualifyNames(table.Name).PrettyPrint(null, null);
					SetInput();
				}
			}
		}

		void DataTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			DataTable table = (DataTable)DataTableComboBox.SelectedItem;
			if (table != null)
			{
				// Moving to a table with another name discards the columns and expression and
				// saves the now empty input, since the old names refer to the previous table.
				if (dataTableName != table.Name)
				{
					SelectedColumnsListBox.Items.Clear();
					dataColumnNames.Clear();
					storedExpression = string.Empty;
					SetInput();
				}
				dataTableName = table.Name;
				// The rows selector is refreshed even when the table name did not change.
				RowsSelector.UpDateRowsSelection(table);
			}
		}

		void ColumnsRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateEnabledState();
		}

		/// <summary>
		/// Radio buttons raise this both when checked and when unchecked, so switching mode in
		/// either direction discards the expression, the column list and the search results.
		/// </summary>
		void SearchRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			storedExpression = string.Empty;
			SelectedColumnsListBox.Items.Clear();
			// Detached so that clearing the box does not rebuild an expression.
			SearchExpressionTextBox.TextChanged -= SearchExpressionTextBox_TextChanged;
			SearchExpressionTextBox.Clear();
			SearchExpressionTextBox.TextChanged += SearchExpressionTextBox_TextChanged;
			SearchResultListBox.Items.Clear();
			UpdateEnabledState();
		}

		void UpdateEnabledState()
		{
			SelectedColumnsListBox.Enabled = ColumnsRadioButton.Checked;
			SelectColumnsButton.Enabled = ColumnsRadioButton.Checked;
			SearchExpressionTextBox.Enabled = SearchRadioButton.Checked;
			SearchResultListBox.Enabled = SearchRadioButton.Checked;
			// A mode switch reaches here from both radio handlers, so SetInput runs twice per
			// switch.
			SetInput();
		}

		void SearchExpressionTextBox_TextChanged(object sender, EventArgs e)
		{
			// Without a table no expression can be built, so typing before a table is chosen
			// changes nothing.
			if (!String.IsNullOrEmpty(dataTableName))
			{
				// The table name is escaped as an identifier and the search text as a string
				// literal before both are placed into the expression.
				storedExpression = "$map(\"" + ExpressionUtilities.EscapeIdentifier(dataTableName) + ".$esc($csearch(" + ExpressionUtilities.EscapeIdentifier(dataTableName) + "," + ExpressionUtilities.EscapeStringLiteral(SearchExpressionTextBox.Text) + "))\",\",\")";
				UpdatePreview();
				SetInput();
			}
		}

		void UpdatePreview()
		{
			DataTable table = (DataTable)DataTableComboBox.SelectedItem;
			if (table != null)
			{
				// The expression is preprocessed against the selected table and the resulting text
				// is split on commas, one list entry per piece; for example a result of
				// "Sales,Cost" shows two entries.
				Preprocessor preprocessor = new Preprocessor(storedExpression, PreprocessorContext.FromTable(table, dataManager));
				string preprocessedExpression = preprocessor.Preprocess();
				string[] result_colums = preprocessedExpression.Split(',');
				SearchResultListBox.Items.Clear();
				foreach (string column in result_colums)
				{
					SearchResultListBox.Items.Add(column);
				}
			}
		}
	}
}
