/*
 * Lets the user define the input for an on-demand parameter in one of three ways. The first is a
 * fixed constant, which can be typed, picked from loaded distinct values or picked from a
 * calendar. The second is a document, table or column property, and the third is a custom
 * expression. Each kind is kept in its own field, and the checked radio button decides which one
 * ParameterValue and GetParameterValue read. InitControl must run before use so the handlers have
 * a data manager, parameter, loader and formatter; Settings should be assigned afterwards. Every
 * change of input raises InputChanged so the hosting component can re-read the value.
 */
namespace Elteno.Dxp.Forms.Data.OnDemand
{
	using Elteno.Dxp.Application;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Expressions.SyntaxTree;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Data.OnDemand;
	using Elteno.Dxp.Forms.Data.ExternalFunctions;
	using Elteno.Dxp.Forms.Data.Ncfe;
	using Elteno.Dxp.Forms.Framework;
	using Elteno.Dxp.Forms.Framework.Scripting;
	using Elteno.Dxp.Forms.Properties;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Globalization;
	using System.Linq;
	using System.Windows.Forms;

	/// <summary>
	/// A component that is used for editing values of a <see cref="DataOnDemandParameter" />.
	/// Used inside the <see cref="SelectDataOnDemandParameterValuesComponent" />.
	/// This component contains links and buttons that, depending on <see cref="InputControlSettings" />, open other dialogs and forms.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class OnDemandValuesControl : UserControl
	{
		/// <summary>
		/// Set by InitControl. It may be null, in which case property and expression input are
		/// disabled.
		/// </summary>
		private DataManager dataManager;
		private DataOnDemandParameter parameter;
		private InputControlSettings settings;
		private IDataOnDemandDistinctValuesLoader distinctValuesLoader;
		private IDataFormatter formatter;

		/// <summary>
		/// One pending input per kind. Switching radio buttons does not clear them, so a user can
		/// switch back and find the earlier input. The fixed value is stored as an expression whose
		/// text is a single literal. Null means no constant was entered or the typed text did not
		/// parse.
		/// </summary>
		private DataOnDemandParameterExpressionValue fixedValue;
		private DataOnDemandParameterPropertyValue propertyValue;
		private DataOnDemandParameterExpressionValue expressionValue;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button editExpressionButton;
		private System.Windows.Forms.TextBox expressionTextBox;
		private System.Windows.Forms.RadioButton expressionRadioButton;
		private System.Windows.Forms.RadioButton valueRadioButton;
		private System.Windows.Forms.RadioButton propertyRadioButton;
		private System.Windows.Forms.TextBox propertyValueTextBox;
		private System.Windows.Forms.Button selectPropertyButton;
		private System.Windows.Forms.ErrorProvider valueErrorProvider;
		private System.Windows.Forms.Button selectValueButton;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox valueTextBox;
		private System.Windows.Forms.Button datePickerButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="OnDemandValuesControl"/> class.
		/// </summary>
		public OnDemandValuesControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Fires when the user has changed the input.
		/// </summary>
		public event EventHandler InputChanged;

		/// <summary>
		/// Gets or sets the selected input that the control represents. <see langword="null"/> means that no input has been selected/set.
		/// </summary>
		public DataOnDemandParameterSimpleValue ParameterValue
		{
			// Falls through to the expression field whenever neither the value nor the property
			// button is checked. The returned field may be null.
			get
			{
				if (this.valueRadioButton.Checked)
				{
					return this.fixedValue;
				}
				else if (this.propertyRadioButton.Checked)
				{
					return this.propertyValue;
				}
				else
				{
					return this.expressionValue;
				}
			}

			set
			{
				// Clears all three kinds first so that an input of another kind from before cannot
				// be returned later.
				this.fixedValue = null;
				this.propertyValue = null;
				this.expressionValue = null;

				if (value == null)
				{
					// Default to constant
					this.valueRadioButton.Checked = true;
					this.UpdateUIForValue();
				}
				else
				{
					var expValue = value as DataOnDemandParameterExpressionValue;
					var propValue = value as DataOnDemandParameterPropertyValue;

					// Property values are tested first; expression values are split further below.
					if (propValue != null)
					{
						this.propertyValue = propValue;
						this.propertyRadioButton.Checked = true;
						this.UpdateUIForProperty();
					}
					else if (expValue != null)
					{
						object literal;

						// An expression that is one simple literal is shown as a constant, so a
						// value created from a typed constant comes back to the value button. Any
						// other expression is shown as a custom expression.
						if (ExpressionUtilities.TryGetSimpleLiteral(expValue.Expression, this.dataManager, out literal))
						{
							this.fixedValue = expValue;
							this.valueRadioButton.Checked = true;
							this.UpdateUIForValue();
						}
						else
                        {
							this.expressionValue = expValue;
							this.expressionRadioButton.Checked = true;
							this.UpdateUIForExpression();
						}
					}
					else
					{
						// Only property and expression values are accepted; any other subtype
						// throws.
						throw ExceptionHelper.NotSupported("Parameter value type not supported.");
					}
				}

				// Raised on every assignment, including null.
				this.OnInputChanged();
			}
		}

		/// <summary>
		/// Gets or sets the settings.
		/// </summary>
		public InputControlSettings Settings
		{
			get
			{
				return this.settings;
			}

			set
			{
				this.settings = value;
				// The select-values button depends on these settings, so enablement is recomputed
				// at once.
				this.UpdateControlsState();
			}
		}

		/// <summary>
		/// Indicates if the selected input is an expression input.
		/// </summary>
		public bool IsCustomExpression
		{
			get
			{
				return this.expressionRadioButton.Checked;
			}
		}

		/// <summary>
		/// Indicates if the selected input is a property input.
		/// </summary>
		public bool IsProperty
		{
			get
			{
				return this.propertyRadioButton.Checked;
			}
		}

		/// <summary>
		/// Creates input for the input category that is currently selected when <see cref="ParameterValue"/> is invoked.
		/// For example, the result of this method will be assigned to the <see cref="DataOnDemandParameterExpressionValue.IncludeNullValues"/> property.
		/// </summary>
		/// <param name="includeNull">Whether NULL should be included in the resulting input or not.</param>
		/// <param name="distinctValues">Whether only distinct values should be included in the input or not.</param>
		/// <returns>The resulting expression input.</returns>
		public DataOnDemandParameterSimpleValue GetParameterValue(bool includeNull, bool distinctValues)
		{
			// Builds a new value that copies the selected input but replaces includeNull and
			// distinctValues. The field for the checked kind must be non-null here, because its
			// members are read without a check.
			if (this.valueRadioButton.Checked)
			{
				return new DataOnDemandParameterExpressionValue(
					this.fixedValue.Expression,
					this.fixedValue.SelectionNames,
					this.fixedValue.IncludeActiveFiltering,
					this.fixedValue.RowCountLimit,
					includeNull,
					distinctValues);
			}
			else if (this.propertyRadioButton.Checked)
			{
				// Document properties carry no table, table and column properties keep their
				// table, and only column properties keep a column. For example, a table property
				// yields its table name and a null column.
				string propertyTable = null;
				if (this.propertyValue.PropertyClass != DataPropertyClass.Document)
				{
					propertyTable = this.propertyValue.TableName;
				}

				string propertyColumn = null;
				if (this.propertyValue.PropertyClass == DataPropertyClass.Column)
				{
					propertyColumn = this.propertyValue.ColumnName;
				}

				return new DataOnDemandParameterPropertyValue(
					this.propertyValue.PropertyName,
					this.propertyValue.PropertyClass,
					propertyTable,
					propertyColumn,
					includeNull,
					distinctValues);
			}
			else
			{
				return new DataOnDemandParameterExpressionValue(
					this.expressionValue.Expression,
					this.expressionValue.SelectionNames,
					this.expressionValue.IncludeActiveFiltering,
					this.expressionValue.RowCountLimit,
					includeNull,
					distinctValues);
			}
		}

		/// <summary>
		/// Prepares the control to be usable. Needs to be invoked after creation and constructor invocation.
		/// </summary>
		/// <param name="dm">The DataManager that this control is related to.</param>
		/// <param name="parameter">The parameter that this control handles input for.</param>
		/// <param name="distinctValuesLoader">DistinctValuesLoader</param>
		public void InitControl(DataManager dm, DataOnDemandParameter parameter, IDataOnDemandDistinctValuesLoader distinctValuesLoader)
		{
			// The fields are assigned before any UI update, because UpdateUIForValue and the text
			// handlers read the parameter and formatter.
			this.dataManager = dm;
			this.distinctValuesLoader = distinctValuesLoader;
			this.parameter = parameter;
			// This formatter renders constants in the text box and in the select-values dialog.
			this.formatter = PropertiesFormatterFactory.CreateFormatter(parameter.DataType);

			// The date picker is only for Date and DateTime parameters; otherwise the text box
			// takes the whole panel width.
			if (parameter.DataType != DataType.Date && parameter.DataType != DataType.DateTime)
			{
				this.datePickerButton.Visible = false;
				this.valueTextBox.Width = this.panel1.Width;
			}

			// Properties and expressions both need a data manager. With zero tables, only
			// expressions are disabled, so document properties stay selectable.
			if (dm == null)
			{
				this.propertyRadioButton.Enabled = false;
				this.expressionRadioButton.Enabled = false;
			}
			else if (dm.Tables.Count == 0)
			{
				this.expressionRadioButton.Enabled = false;
			}

			// The value button is already checked by InitializeComponent, so this assignment
			// raises no CheckedChanged. The explicit call refreshes enablement and raises
			// InputChanged.
			this.valueRadioButton.Checked = true;
			this.RadioButton_CheckedChanged(this.valueRadioButton, EventArgs.Empty);
			this.UpdateUIForValue();
		}

		/// <summary>
		/// Gets the error for the input entered.
		/// </summary>
		/// <returns>A string describing the error, or <see langword="null"/> if there was no error.</returns>
		public string GetValueError()
		{
			// Reads back whatever SetValueError last stored for the value text box.
			return this.valueErrorProvider.GetError(this.valueTextBox);
		}

		private void SetValueError(string errorMessage)
		{
			if (string.IsNullOrEmpty(errorMessage) == true)
			{
				this.valueErrorProvider.Clear();
			}
			else
			{
				// A negative padding of the icon width plus 2 moves the icon inside the right edge
				// of the text box; a 16-pixel icon gives -18.
				this.valueErrorProvider.SetIconPadding(this.valueTextBox, -2 - this.valueErrorProvider.Icon.Width);
				this.valueErrorProvider.SetError(this.valueTextBox, errorMessage);
			}
		}

		/// <summary>
		/// Raises the <see cref="InputChanged"/> event.
		/// </summary>
		private void OnInputChanged()
		{
			// There are no subscribers when the event is null.
			if (this.InputChanged != null)
			{
				this.InputChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Renders fixedValue into the text box. Setting Text raises ValueTextBox_TextChanged,
		/// which re-parses the text, so fixedValue is rebuilt from what is shown. When the stored
		/// literal cannot be formatted, fixedValue is dropped, the error is shown and the text is
		/// left as it was.
		/// </summary>
		private void UpdateUIForValue()
		{
			if (this.fixedValue == null)
			{
				this.valueTextBox.ForeColor = SystemColors.GrayText;
				this.valueTextBox.Text = Resources.OnDemandValueNoConstraints;
				return;
			}

			string formattedString;

			if (this.TryFormatValue(out formattedString))
			{
				this.valueTextBox.ForeColor = SystemColors.WindowText;
				this.valueTextBox.Text = formattedString;
				return;
			}
			else
			{
				this.fixedValue = null;

				this.SetValueError(this.parameter.DataType.GetParseErrorMessage());
			}
		}

		private bool TryFormatValue(out string result)
		{
			result = null;
			object value;

			// Returns false when the expression is not a simple literal or when the formatter
			// throws a format or cast error. Callers check that fixedValue is non-null first.
			if (ExpressionUtilities.TryGetSimpleLiteral(this.fixedValue.Expression, this.dataManager, out value))
			{
				try
				{
					result = this.formatter.Format(value);

					return true;
				}
				catch (FormatException)
				{
				}
				catch (InvalidCastException)
				{
				}
			}

			return false;
		}

		private void UpdateUIForProperty()
		{
			if (this.propertyValue == null)
			{
				this.propertyValueTextBox.Text = string.Empty;
				return;
			}

			// A property class outside the three cases leaves the text unchanged.
			switch (this.propertyValue.PropertyClass)
			{
				case DataPropertyClass.Document:
					this.propertyValueTextBox.Text = Localization.Format(Resources.InputAsDocumentProperty, this.propertyValue.PropertyName);
					return;
				case DataPropertyClass.Table:
					this.propertyValueTextBox.Text = Localization.Format(Resources.InputAsTableProperty, this.propertyValue.PropertyName);
					return;
				case DataPropertyClass.Column:
					this.propertyValueTextBox.Text = Localization.Format(Resources.InputAsColumnProperty, this.propertyValue.PropertyName);
					return;
				default:
					return;
			}
		}

		private void UpdateUIForExpression()
		{
			if (this.expressionValue == null)
			{
				this.expressionTextBox.Text = string.Empty;
				return;
			}

			// Invalid expressions, and those using preprocessor entities, are shown raw; valid
			// ones are pretty-printed with invariant formatting.
			var e = ColumnExpressionParsed.Create(this.expressionValue.Expression, this.dataManager);
			if (!e.IsValid || e.IsPreprocessorEntitiesUsed)
			{
				// Return just the string and not a prettified version
				this.expressionTextBox.Text = this.expressionValue.Expression;
			}
			else
			{
				this.expressionTextBox.Text = e.PrettyPrint(PrettyPrintContext.Invariant);
			}
		}

		private void SetFixedValue(object value)
		{
			// Guards against calls before InitControl has supplied a parameter.
			if (this.parameter == null || this.parameter.DataType == null)
			{
				return;
			}

			// A null choice means no constraint; the text box is not rewritten here.
			if (value == null)
			{
				this.valueTextBox.ForeColor = SystemColors.GrayText;
				this.SetValueError(null);
				this.fixedValue = null;
			}
			else
			{
				this.valueTextBox.ForeColor = SystemColors.WindowText;

				// Setting Text raises TextChanged, which parses the text and assigns fixedValue
				// and raises InputChanged. The code below then overwrites fixedValue from the
				// chosen value itself, so the final result does not depend on re-parsing the
				// formatted text.
				this.valueTextBox.Text = this.formatter.Format(value);
				
				string errorMessage;
				if (this.parameter.DataType.Validate(value, out errorMessage) == false)
				{
					this.SetValueError(this.parameter.DataType.GetParseErrorMessage());
					this.fixedValue = null;
				}
				else
				{
					this.SetValueError(null);

					string formattedExpressionString;
					// DateTime values are formatted according to the parameter's data type, so
					// Date and DateTime differ; any other value uses the generic literal
					// formatting.
					if (value is DateTime)
					{
						// Format date and time with a specified date format
						formattedExpressionString = ExpressionUtilities.FormatValue((DateTime)value, this.parameter.DataType);
					}
					else
					{
						formattedExpressionString = ExpressionUtilities.FormatObjectValue(value);
					}

					this.fixedValue = new DataOnDemandParameterExpressionValue(formattedExpressionString);
				}
			}

			this.OnInputChanged();
		}

		private void ValueTextBox_TextChanged(object sender, EventArgs e)
		{
			if (this.parameter == null || this.parameter.DataType == null)
			{
				return;
			}

			// Empty text and the placeholder both mean no constraint, so the placeholder written
			// by UpdateUIForValue or Validating is never parsed as input.
			if (string.IsNullOrEmpty(this.valueTextBox.Text) || this.valueTextBox.Text == Resources.OnDemandValueNoConstraints)
			{
				this.valueTextBox.ForeColor = SystemColors.GrayText;
				this.SetValueError(null);
				this.fixedValue = null;
			}
			else
			{
				this.valueTextBox.ForeColor = SystemColors.WindowText;

				object value;
				// Parsing uses the data type's own formatter, not the properties formatter used
				// for display.
				if (this.parameter.DataType.Formatter.TryParse(this.valueTextBox.Text, out value) == false)
				{
					this.SetValueError(this.parameter.DataType.GetParseErrorMessage());
					this.fixedValue = null;
				}
				else
				{
					this.SetValueError(null);

					string formattedExpressionString;
					if (value is DateTime)
					{
						// Format date and time with a specified date format
						formattedExpressionString = ExpressionUtilities.FormatValue((DateTime)value, this.parameter.DataType);
					}
					else
					{
						formattedExpressionString = ExpressionUtilities.FormatObjectValue(value);
					}

					this.fixedValue = new DataOnDemandParameterExpressionValue(formattedExpressionString);
				}
			}

			// Raised for every text change, including clearing and the placeholder.
			this.OnInputChanged();
		}

		/// <summary>
		/// Removes the grey placeholder when the box gains focus. Clearing the text runs
		/// TextChanged, which keeps fixedValue null.
		/// </summary>
		private void ValueTextBox_Enter(object sender, EventArgs e)
		{
			this.valueTextBox.ForeColor = SystemColors.WindowText;

			if (this.fixedValue == null)
			{
				this.valueTextBox.Text = string.Empty;
			}
		}

		/// <summary>
		/// On leaving the box without a valid value, any unparsable text is replaced by the
		/// placeholder. The resulting TextChanged also clears the error.
		/// </summary>
		private void ValueTextBox_Validating(object sender, CancelEventArgs e)
		{
			if (this.fixedValue == null)
			{
				this.valueTextBox.ForeColor = SystemColors.GrayText;
				this.valueTextBox.Text = Resources.OnDemandValueNoConstraints;
			}
		}

		private void SelectValueButton_Click(object sender, EventArgs e)
		{
			// Both locals are assigned inside the progress delegate and read after it returns.
			IList values = null;
			object defaultValue = null;

			try
			{
				this.dataManager.Context.GetService<ProgressService>().ExecuteWithProgress(
					Resources.OnDemandLoadingColumnValuesProgressTitle,
					Resources.OnDemandLoadingColumnValuesProgressText,
					delegate
					{
						// The distinct values are loaded under a progress dialog. The current
						// constant, converted to the parameter's data type, becomes the default
						// selection in the dialog.
						values = this.distinctValuesLoader.LoadDistinctValues(this.dataManager, this.parameter, this.Settings.DataOnDemandSettings);

						object value;
						if (this.fixedValue != null && ExpressionUtilities.TryGetSimpleLiteral(this.fixedValue.Expression, this.dataManager, out value))
						{
							this.parameter.DataType.TryConvertValue(value, out defaultValue);
						}
					});

				using (var dialog = new OnDemandSelectValueDialog(this.formatter, values, defaultValue))
				{
					if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
					{
						this.SetFixedValue(dialog.Value);
					}
				}
			}
			catch (Exception ex)
			{
				// A cancelled load returns quietly. Information model and import failures are
				// shown in an error dialog, and anything else is rethrown.
				Exception inner = ExceptionHelper.Unwrap(ex);
				if (inner is CanceledException)
				{
					return;
				}
				else if (inner is Elteno.Dxp.Data.Exceptions.InformationModelException ||
						inner is Elteno.Dxp.Data.Exceptions.ImportException)
				{
					ErrorDialog.ShowDialog(Resources.OnDemandDefineInput, Resources.OnDemandFailedToLoadColumnValues, inner);
				}
				else
				{
					throw;
				}
			}
		}

		private void SelectPropertyButton_Click(object sender, EventArgs e)
		{
			// The dialog is told whether the parameter allows multiple values.
			using (var dialog = new SelectPropertyDialog(this.dataManager, this.parameter.AllowsMultipleValues))
			{
				// Changes made through the dialog stay in this aggregated transaction and are
				// committed only when the user confirms; otherwise disposing the handle ends it
				// without commit.
				using (var handle = this.dataManager.BeginAggregatedTransaction("Select Property"))
				{
					// Preselects the current property. If the data manager no longer knows it, the
					// KeyNotFoundException is swallowed and the dialog opens without a selection.
					if (this.propertyValue != null)
					{
						try
						{
							switch (this.propertyValue.PropertyClass)
							{
								case DataPropertyClass.Column:
									dialog.ColumnName = this.propertyValue.ColumnName;
									break;
								case DataPropertyClass.Table:
									dialog.DataTable = this.dataManager.Tables[this.propertyValue.TableName];
									break;
							}

							DataProperty property = this.dataManager.Properties.GetProperty(this.propertyValue.PropertyClass, this.propertyValue.PropertyName);
							dialog.SelectedProperty = new PropertySelector.PropertyDisplayItem(property, this.propertyValue.PropertyClass);
						}
						catch (KeyNotFoundException)
						{
							// Value is not avaialble on DataManager, typically the case when a value (probably 
							// from Document) has been moved to document in IronPython code.
						}
					}

					// Only properties whose type converts to the parameter type without precision
					// loss are offered.
					dialog.DataTypeFilter = this.parameter.DataType.ConvertsToWithoutPrecisionLoss;

					if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
					{
						// Create a new Input
						PropertySelector.PropertyDisplayItem prop = dialog.SelectedProperty;

						// A document property needs only its name. Table and column properties
						// take the table, and column, chosen in the dialog. Any other class leaves
						// propertyValue unchanged.
						switch (prop.DataPropertyClass)
						{
							case DataPropertyClass.Document:
								this.propertyValue = DataOnDemandParameterPropertyValue.CreateDocumentPropertyValue(prop.Name);
								break;
							case DataPropertyClass.Table:
								this.propertyValue = DataOnDemandParameterPropertyValue.CreateDataTablePropertyValue(prop.Name, dialog.DataTable);
								break;
							case DataPropertyClass.Column:
								this.propertyValue = DataOnDemandParameterPropertyValue.CreateColumnPropertyValue(prop.Name, dialog.DataTable.Columns[dialog.ColumnName]);
								break;
						}

						handle.Commit();

						this.UpdateUIForProperty();
						this.OnInputChanged();
					}
				}
			}
		}

		private void EditExpressionButton_Click(object sender, EventArgs e)
		{
			// The expression is evaluated against the document's active table, falling back to the
			// default table.
			var executeParametersExpression = new ExecuteParametersExpression(this.dataManager.Context.GetAncestor<Document>().ActiveDataTableReference ?? this.dataManager.Tables.DefaultTableReference);

			executeParametersExpression.Expression = string.Empty;
			executeParametersExpression.AllowColumnName = false;
			executeParametersExpression.UseQualifiedColumnNames = true;

			// The dialog edits a copy of the existing text, so propertyValue and expressionValue
			// stay unchanged unless the user confirms.
			if (this.expressionValue != null)
			{
				// With existing expression, create a clone. 
				// This is safer in case the user doesn't actually commit all changes.
				executeParametersExpression.Expression = expressionValue.Expression;

				var expression = ColumnExpressionParsed.Create(this.expressionValue.Expression, this.dataManager);
				if (expression.IsValid)
				{
					var tableNames = expression.TableNames;
					// The current expression's table becomes the source only when it references
					// exactly one table.
					if (tableNames.Count == 1)
					{
						foreach (var tableName in tableNames)
						{
							DataTable dataTable;
							if (this.dataManager.Tables.TryGetValue(tableName, out dataTable))
							{
								executeParametersExpression.SourceTable = dataTable;
							}
						}
					}
				}
			}
			var dataTypeFilter = new List<DataType>(this.parameter.DataType.ConvertsToWithoutPrecisionLoss);

			executeParametersExpression.SetDataTypeFilter(dataTypeFilter.ToArray());

			// With several tables, the table named by Settings.SelectedTable is left out of the
			// choices, and the source table is moved off it.
			IEnumerable<DataTable> tables = dataManager.Tables;
			if (this.dataManager.Tables.Count > 1)
			{
				tables = GetTablesExceptSelected();
				this.SetSourceTableToNotSelected(executeParametersExpression);
			}

			using (var dialog = new ExpressionDialog(Resources.EditExpressionDialogTitle, executeParametersExpression, this.dataManager, "201004", tables, false))
			{

				using (AggregatedTransactionHandle handle = this.dataManager.BeginAggregatedTransaction("Edit Expression"))
				{
					if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
					{
						var dataTable = (DataTable)executeParametersExpression.SourceTable;
						var expressionString = executeParametersExpression.Expression;
						if (!string.IsNullOrEmpty(expressionString))
						{
							// Unless preprocessor entities are used, column names are qualified
							// with the source table name and pretty-printed with comments kept.
							var columnExpressionList = ColumnExpressionList.Create(expressionString, dataTable);

							if (!columnExpressionList.IsPreprocessorEntitiesUsed)
							{
								expressionString = columnExpressionList.QualifyNames(executeParametersExpression.SourceTable.Name).PrettyPrint(PrettyPrintContext.DefaultWithComments);
							}
						}
						
						// An empty expression clears the custom expression instead of storing
						// empty text.
						if (string.IsNullOrEmpty(expressionString))
						{
							this.expressionValue = null;
						}
						else
						{
							this.expressionValue = new DataOnDemandParameterExpressionValue(expressionString);
						}

						handle.Commit();

						this.UpdateUIForExpression();
						this.OnInputChanged();
					}
				}
			}
		}

		/// <summary>
		/// When no source is set, or the source is the selected table, this picks the first table
		/// whose Id differs. If every table matches, the source is left as it was.
		/// </summary>
		private void SetSourceTableToNotSelected(ExecuteParametersExpression executeParametersExpression)
		{
			if (this.Settings == null || this.Settings.SelectedTable is null)
			{
				return;
			}

			if (executeParametersExpression.SourceTable is null || executeParametersExpression.SourceTable.Equals(this.Settings.SelectedTable))
			{
				foreach (var dataTable in dataManager.Tables)
				{
					if (dataTable.Id != this.Settings.SelectedTable.Id)
					{
						executeParametersExpression.SourceTable = dataTable;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Tables are compared by name, ignoring case, so a selected table named Sales also
		/// excludes one named SALES. A single table that is the selected one is returned as is, so
		/// the list is never emptied.
		/// </summary>
		private IEnumerable<DataTable> GetTablesExceptSelected()
		{
			var tables = this.dataManager.Tables;
			if (Settings == null || Settings.SelectedTable is null)
			{
				return tables;
			}

			if (tables.Count == 1 && tables.Contains(Settings.SelectedTable))
			{
				return tables;
			}
			else
			{
				return tables.Where(table => !table.Name.Equals(this.Settings.SelectedTable.Name, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>
		/// Each action control is enabled only while its radio button is checked. The loader is
		/// consulted only when settings are non-null, so assigning non-null Settings before
		/// InitControl would dereference a null loader.
		/// </summary>
		private void UpdateControlsState()
		{
			this.valueTextBox.Enabled = this.valueRadioButton.Checked;
			this.selectPropertyButton.Enabled = this.propertyRadioButton.Checked;
			this.editExpressionButton.Enabled = this.expressionRadioButton.Checked;
			this.selectValueButton.Enabled = this.valueRadioButton.Checked && this.settings != null && this.distinctValuesLoader.CanLoadDistinctValues(this.parameter, this.settings.DataOnDemandSettings);
		}

		/// <summary>
		/// Shared by the property and expression radio buttons; unchecking one of them also
		/// refreshes the value controls.
		/// </summary>
		private void RadioButton_CheckedChanged(object sender, EventArgs e)
		{
			this.UpdateControlsState();
			this.OnInputChanged();
		}

		/// <summary>
		/// The calendar opens on the current constant, or on now when there is none. The cast
		/// assumes that the literal of a date parameter is a DateTime.
		/// </summary>
		private void DatePickerButton_Click(object sender, EventArgs e)
		{
			var dropdown = new MonthCalendar();

			object result;
			DateTime dateTime = DateTime.Now;
			if (this.fixedValue != null && ExpressionUtilities.TryGetSimpleLiteral(this.fixedValue.Expression, this.dataManager, out result))
			{
				dateTime = (DateTime)result;
			}

			// The date is clamped into the calendar's MinDate to MaxDate range, because SetDate
			// rejects dates outside it.
			DateTime dateFixed = dropdown.MaxDate.Ticks < dateTime.Ticks ? dropdown.MaxDate : dateTime;
			dateFixed = dropdown.MinDate.Ticks > dateFixed.Ticks ? dropdown.MinDate : dateFixed;
			dropdown.SetDate(dateFixed);

			dropdown.DateSelected += this.Calendar_DateSelected;

			var dropDownControl = new ToolStripControlHost(dropdown);

			var dropDownMenu = new ToolStripDropDown();
			dropDownMenu.Items.Add(dropDownControl);

			// The button's location is relative to panel1, so it is converted through panel1 to
			// screen coordinates, one button height lower.
			Point targetLocation = this.datePickerButton.Location;

			targetLocation.Y += this.datePickerButton.Height;
			dropDownMenu.Show(this.panel1.PointToScreen(targetLocation));
		}

		private void Calendar_DateSelected(object sender, DateRangeEventArgs e)
		{
			MonthCalendar calendar = sender as MonthCalendar;

			if (calendar != null)
			{
				// The first selected day is formatted for the parameter's data type and stored as
				// the constant. UpdateUIForValue then shows it, and the resulting TextChanged
				// raises InputChanged.
				string convertedString = ExpressionUtilities.FormatValue(calendar.SelectionStart, this.parameter.DataType);

				this.fixedValue = new DataOnDemandParameterExpressionValue(convertedString);

				this.UpdateUIForValue();
				// Hides the drop-down that hosts the calendar.
				calendar.Parent.Hide();
			}
		}

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components owns the error provider created in InitializeComponent.
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnDemandValuesControl));

			this.editExpressionButton = new System.Windows.Forms.Button();

			this.expressionTextBox = new System.Windows.Forms.TextBox();

			this.expressionRadioButton = new System.Windows.Forms.RadioButton();

			this.valueRadioButton = new System.Windows.Forms.RadioButton();

			this.propertyRadioButton = new System.Windows.Forms.RadioButton();

			this.propertyValueTextBox = new System.Windows.Forms.TextBox();

			this.selectPropertyButton = new System.Windows.Forms.Button();

			this.valueErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);

			this.selectValueButton = new System.Windows.Forms.Button();

			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();

			this.panel1 = new System.Windows.Forms.Panel();

			this.datePickerButton = new System.Windows.Forms.Button();

			this.valueTextBox = new System.Windows.Forms.TextBox();

			((System.ComponentModel.ISupportInitialize)this.valueErrorProvider).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();

			// editExpressionButton
			resources.ApplyResources(this.editExpressionButton, "editExpressionButton");
			this.editExpressionButton.Name = "editExpressionButton";
			this.editExpressionButton.UseVisualStyleBackColor = true;
			this.editExpressionButton.Click += new System.EventHandler(this.EditExpressionButton_Click);

			// expressionTextBox
			resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
			this.expressionTextBox.Name = "expressionTextBox";
			this.expressionTextBox.ReadOnly = true;

			// expressionRadioButton
			resources.ApplyResources(this.expressionRadioButton, "expressionRadioButton");
			this.expressionRadioButton.Name = "expressionRadioButton";
			this.expressionRadioButton.UseVisualStyleBackColor = true;
			this.expressionRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);

			// valueRadioButton
			resources.ApplyResources(this.valueRadioButton, "valueRadioButton");
			this.valueRadioButton.Checked = true;
			this.valueRadioButton.Name = "valueRadioButton";
			this.valueRadioButton.TabStop = true;
			this.valueRadioButton.UseVisualStyleBackColor = true;

			// propertyRadioButton
			resources.ApplyResources(this.propertyRadioButton, "propertyRadioButton");
			this.propertyRadioButton.Name = "propertyRadioButton";
			this.propertyRadioButton.UseVisualStyleBackColor = true;
			this.propertyRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);

			// propertyValueTextBox
			resources.ApplyResources(this.propertyValueTextBox, "propertyValueTextBox");
			this.propertyValueTextBox.Name = "propertyValueTextBox";
			this.propertyValueTextBox.ReadOnly = true;

			// selectPropertyButton
			resources.ApplyResources(this.selectPropertyButton, "selectPropertyButton");
			this.selectPropertyButton.Name = "selectPropertyButton";
			this.selectPropertyButton.UseVisualStyleBackColor = true;
			this.selectPropertyButton.Click += new System.EventHandler(this.SelectPropertyButton_Click);

			// valueErrorProvider
			this.valueErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.valueErrorProvider.ContainerControl = this;

			// selectValueButton
			resources.ApplyResources(this.selectValueButton, "selectValueButton");
			this.selectValueButton.Name = "selectValueButton";
			this.selectValueButton.UseVisualStyleBackColor = true;
			this.selectValueButton.Click += new System.EventHandler(this.SelectValueButton_Click);

			// tableLayoutPanel1
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.selectValueButton, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.editExpressionButton, 1, 5);
			this.tableLayoutPanel1.Controls.Add(this.expressionTextBox, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this.expressionRadioButton, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.valueRadioButton, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.propertyRadioButton, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.propertyValueTextBox, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.selectPropertyButton, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";

			// panel1
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.datePickerButton);
			this.panel1.Controls.Add(this.valueTextBox);
			this.panel1.Name = "panel1";

			// datePickerButton
			resources.ApplyResources(this.datePickerButton, "datePickerButton");
			this.datePickerButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.Calendar;
			this.datePickerButton.Name = "datePickerButton";
			this.datePickerButton.UseVisualStyleBackColor = true;
			this.datePickerButton.Click += DatePickerButton_Click;

			// valueTextBox
			resources.ApplyResources(this.valueTextBox, "valueTextBox");
			this.valueTextBox.Name = "valueTextBox";
			this.valueTextBox.TextChanged += new System.EventHandler(this.ValueTextBox_TextChanged);
			this.valueTextBox.Enter += new System.EventHandler(this.ValueTextBox_Enter);
			this.valueTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.ValueTextBox_Validating);

			// OnDemandValuesControl
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "OnDemandValuesControl";
			((System.ComponentModel.ISupportInitialize)this.valueErrorProvider).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
