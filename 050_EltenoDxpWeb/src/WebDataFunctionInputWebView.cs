/*
 * A data function input view for the web that shows its dialogs on the client instead of the
 * server. It packs the dialog data into JSON bundles and sends one script call through Update.
 * Each call carries this view's Id and the input name, along with whatever limiting bundle the
 * caller supplied. Document property selection does nothing here.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Utilities;

namespace Elteno.Dxp.Web
{
    internal sealed class WebDataFunctionInputWebView : DataFunctionInputWebView
    {
        private SimpleSelectColumnsDialogWebView? selectColumnsDialog;

        public WebDataFunctionInputWebView(DataFunctionInputPromptModel model) : base(model)
        {
        }

        /// <summary>
        /// Reports that properties are not supported, and the matching SelectDocumentPropertyCore
        /// override below is empty.
        /// </summary>
        protected override bool SupportsProperties => false;

        protected override void SelectDocumentPropertyCore(InputParameter input, string propertyName)
        {
        }

        /// <summary>
        /// The client shows the column picker: it gets the table, the columns whose data type the
        /// input allows, and the columns to preselect.
        /// </summary>
        protected override void SelectColumnsCore(InputParameter input, DataTable sourceTable, IList<string> currentColumns, JsonBundle limiting)
        {
            // The column filter asks the input about each column's data type, so a table with no
            // allowed types still sends an empty columns list.
            JsonBundle selectColumnsBundle = new JsonBundle()
            {
                { "tableName", sourceTable.Name },
                { "columns", sourceTable.Columns.Where(column => input.IsAllowedDataType(column.DataType)).Select(column => column.Name) },
                { "selectedColumns", currentColumns }
            };

            // The id and input name go in as quoted string arguments. The two serialized bundles
            // are inserted unquoted, so they reach the client as object literals.
            this.Update("Elteno.Application.DataFunctionInputControl.showSelectColumnsDialog('{0}', '{1}', {2}, {3});", this.Id, input.Name, JsonSerializer.Serialize(selectColumnsBundle), JsonSerializer.Serialize(limiting));
        }

        protected override void EditCustomExpressionCore(InputParameter input, DataTable sourceTable, string expression, JsonBundle limiting)
        {
            // The expression font comes from the ExpressionSettings service and is sent to the
            // dialog as a CSS bundle.
            var expressionSettings = this.GetService<ExpressionSettings>();
            FontInfo fontInfo = expressionSettings.ExpressionFont;

            // The tables entry lists the names of every non-external table held by the DataManager
            // found as an ancestor of the source table's context.
            JsonBundle expressionDialogBundle = new JsonBundle()
            {
                { "expression", expression },
                { "tableName", sourceTable.Name },
                { "font", fontInfo.ToCssBundle() },
                { "tables", sourceTable.Context.GetAncestor<DataManager>().Tables.Where(dt => !dt.IsExternal).Select(dt => dt.Name) },
                { "allowEmptyExpression", false }
            };

            // This uses the same argument layout as the column picker call: quoted id and input
            // name, then the expression bundle and the limiting bundle as JSON.
            this.Update("Elteno.Application.DataFunctionInputControl.showCustomExpressionDialog('{0}', '{1}', {2}, {3});", this.Id, input.Name, JsonSerializer.Serialize(expressionDialogBundle), JsonSerializer.Serialize(limiting));
        }

        /// <summary>
        /// The dialog is released only on explicit disposal, before the base class releases its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                selectColumnsDialog?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
