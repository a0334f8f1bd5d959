/*
 * Provides the Windows Forms dialogs behind a data-function input editor: editing a custom
 * expression, picking columns, and picking a document property for an input parameter. Each method
 * opens a modal dialog owned by MainForm.Current, writes the result back through SetExpression,
 * SetDocumentProperty or Model.Inputs, and then calls ScheduleUpdate. Cancelling any dialog leaves
 * the input untouched.
 */
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Web;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.ExternalFunctions;

namespace Elteno.Dxp.Forms.WebView
{
    internal sealed class FormsDataFunctionInputWebView : DataFunctionInputWebView
    {
        public FormsDataFunctionInputWebView(DataFunctionInputPromptModel model)
            : base(model)
        {
        }

        protected override bool SupportsProperties => true;

        /// <summary>
        /// Edits the input's expression in the expression dialog. The dialog is restricted to
        /// non-external tables and to the input's allowed data types, and the model does not accept
        /// an empty expression.
        /// </summary>
        protected override void EditCustomExpressionCore(InputParameter input, DataTable sourceTable, string expression, JsonBundle limiting)
        {
            var dataManager = sourceTable.Context.GetService<DataManager>();
            var expressionModel = new ExecuteParametersExpression(sourceTable, input)
            {
                AllowChangeDataTable = true,
                UseQualifiedColumnNames = true,
                AllowEmptyExpression = false,
                Expression = expression
            };

            expressionModel.SetDataTypeFilter(input.AllowedDataTypes.ToArray());

            var availableTables = dataManager.Tables.Where(dt => !dt.IsExternal);
            using (var editExpression = new Data.ExpressionDialog(Resources.EditExpressionDialogTitle, expressionModel, dataManager, "201004", availableTables))
            {
                if (editExpression.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    // A null or all-whitespace expression counts as empty after trimming, and an
                    // empty result removes the input from the model instead of storing it.
                    expression = expressionModel.Expression?.Trim();
                    if (!string.IsNullOrEmpty(expression))
                    {
                        var expressions = ColumnExpressionList.Create(expression, dataManager);
                        // Expressions that use preprocessor entities are stored as typed.
                        // Otherwise column names are qualified with the table chosen in the dialog
                        // and pretty-printed with comments kept; that table can differ from
                        // sourceTable because table changes are allowed.
                        if (!expressions.IsPreprocessorEntitiesUsed)
                        {
                            expression = expressions.QualifyNames(expressionModel.SourceTable.Name).PrettyPrint(PrettyPrintContext.DefaultWithComments);
                        }
                        SetExpression(input, expression, limiting, true);
                    }
                    else
                    {
                        Model.Inputs.Remove(input);
                    }

                    ScheduleUpdate();
                }
            }
        }

        /// <summary>
        /// Lists only columns whose data type is one of the input's allowed types and preselects
        /// currentColumns. The selection is qualified with sourceTable's name and pretty-printed
        /// before it is stored.
        /// </summary>
        protected override void SelectColumnsCore(InputParameter input, DataTable sourceTable, IList<string> currentColumns, JsonBundle limiting)
        {
            using (var dialog = new Data.Transformations.SimpleSelectColumnsDialog())
            {
                dialog.ShowAdditionalSettingsPanel = false;
                dialog.Init(sourceTable, currentColumns.Select(n => ColumnExpressionParsed.Column(new QualifiedName(n))), false);
                dialog.DisableIfNothingSelected = true;
                dialog.ColumnIncludePredicate = c => input.AllowedDataTypes.Contains(c.Properties.DataType);
                dialog.HelpKeyword = "314009";
                if (dialog.ShowDialog(MainForm.Current) != DialogResult.OK)
                {
                    return;
                }

                string expression = dialog.Expressions.QualifyNames(sourceTable.Name).PrettyPrint();
                SetExpression(input, expression, limiting, false);
                ScheduleUpdate();
            }
        }

        /// <summary>
        /// Picks a document property of an allowed data type and stores its name on the input.
        /// </summary>
        protected override void SelectDocumentPropertyCore(InputParameter input, string propertyName)
        {
            using (var dialog = new Data.SelectPropertyDialog(Model.Context.GetService<DataManager>()))
            {
                // Preselection runs once the dialog is shown: the first property whose name
                // matches propertyName, ignoring case, becomes selected. With a null or empty
                // name, or no match, nothing is preselected.
                dialog.Shown += (sender, args) =>
                {
                    if (!string.IsNullOrEmpty(propertyName))
                    {
                        foreach (var dataProperty in dialog.Properties)
                        {
                            if (dataProperty.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                            {
                                dialog.SelectedProperty = dataProperty;
                                break;
                            }
                        }
                    }
                };

                dialog.DataTypeFilter = input.AllowedDataTypes;
                if (dialog.ShowDialog(MainForm.Current) != DialogResult.OK)
                {
                    return;
                }

                SetDocumentProperty(input, dialog.SelectedProperty.Name);
                ScheduleUpdate();
            }
        }
    }
}
