using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.ExternalFunctions;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Forms.Application.Actions
{
	/// <summary>
	/// Specifies behavior for various actions, such as custom expressions and selecting document properties.
	/// </summary>
	internal partial class ExternalActionFormsSpecifics : IExternalActionClientSpecifics
	{
        /// <summary>
        /// Gets a value that determines if the application supports <see cref="EditCustomExpression"/>.
        /// </summary>
        public bool SupportsEditCustomExpression
        {
            get
            {
                return true;
            }
        }

        /// <summary>
		/// Allows the user to edit a custom expression.
		/// </summary>
		/// <param name="input">The action input to change.</param>
		/// <param name="sourceTable">The table to load the input from, if a custom expression is used.</param>
		/// <param name="expression">The expression to edit.</param>
		/// <param name="limiting">The limiting data to use (can be null for 'No Marking').</param>
		public void EditCustomExpression(
			ValueInput input,
			DataTable sourceTable,
			string expression,
			JsonBundle limiting)
		{
			// sourceTable must not be null. Its context supplies the DataManager.
			var dataManager = sourceTable.Context.GetService<DataManager>();

			// A scalar parameter named after the input, restricted to the input's allowed data
			// types.
			var parameter = new InputParameter(input.Name, input.Name, ParameterType.Value, string.Empty, false, null, input.GetAllowedDataTypes());
			// AllowChangeDataTable lets the user pick another table. The result is later qualified
			// against exprBase.SourceTable, not sourceTable.
			var exprBase = new ExecuteParametersExpression(sourceTable, parameter)
			{
				AllowChangeDataTable = true,
				UseQualifiedColumnNames = true,
				AllowEmptyExpression = false,
				Expression = expression
			};
			exprBase.SetDataTypeFilter(input.GetAllowedDataTypes());

			var dataTableCollection = dataManager.Tables;
			using (ExpressionDialog expressionDialog = new ExpressionDialog(Properties.Resources.EditExpressionDialogTitle, exprBase, dataManager, "201004", dataTableCollection, false))
			{
				// Cancelling leaves the input untouched.
				if (expressionDialog.ShowDialog(MainForm.Current) != DialogResult.OK)
				{
					return;
				}
				// A null or whitespace-only result is treated as empty and sets an
				// Expression input type with no expression.
				expression = exprBase.Expression?.Trim();
				if (!string.IsNullOrEmpty(expression))
				{
					ColumnExpressionList columnExpressionList = ColumnExpressionList.Create(expression, dataManager);
					// Expressions that use preprocessor entities are kept as typed. Others get
					// qualified column names and pretty-printing with comments.
					if (!columnExpressionList.IsPreprocessorEntitiesUsed)
					{
						expression =
							columnExpressionList.QualifyNames(exprBase.SourceTable.Name)
								.PrettyPrint(PrettyPrintContext.DefaultWithComments);
					}

					// limiting may be null.
					input.SetExpression(expression, limiting, true);
				}
				else
				{
					input.SetInputType(DataFunctionInputType.Expression);
				}
			}
		}

		/// <summary>
		/// Lets the user select the document property that supplies the value of an input.
		/// </summary>
		/// <param name="input">The action input to change.</param>
		/// <param name="selectedProperty">The name of the currently selected property.</param>
		public void SelectDocumentProperty(ValueInput input, string selectedProperty)
		{
			using (var dialog = new SelectPropertyDialog(input.Context.GetService<DataManager>()))
			{
				// The current property is preselected once the dialog shows, matched by name
				// ignoring case.
				dialog.Shown += (sender, args) =>
				{
					if (!string.IsNullOrEmpty(selectedProperty))
					{
						foreach (var dataProperty in dialog.Properties)
						{
							if (dataProperty.Name.Equals(selectedProperty, StringComparison.OrdinalIgnoreCase))
							{
								dialog.SelectedProperty = dataProperty;
								break;
							}
						}
					}
				};

				dialog.DataTypeFilter = input.GetAllowedDataTypes();
				if (dialog.ShowDialog(MainForm.Current) != DialogResult.OK || dialog.SelectedProperty == null)
				{
					return;
				}

				var source = input.Source as ExpressionValueSource;
				if (source == null)
				{
					source = ExpressionValueSource.Create(DataFunctionInputType.DocumentProperty);
					input.Source = source;
				}

				source.SetDocumentProperty(dialog.SelectedProperty.Name);
			}
		}

        /// <summary>
        /// Gets a value that determines if the application supports <see cref="SelectDocumentProperty"/>
        /// </summary>
        public bool SupportsSelectDocumentProperty
        {
            get
            {
                return true;
            }
        }
    }
}
