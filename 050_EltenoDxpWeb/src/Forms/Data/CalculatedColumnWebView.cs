/*
 * Backs the dialogs that add or edit a calculated column. The static factories build a JSON bundle
 * of initial settings, which GetInitializationScriptCore hands to the client dialog script: the
 * offered tables, the selected table and the expression font, plus the column and its current
 * expression when editing. The client then calls back through InvokeReadImpl to validate the
 * expression or fetch autocomplete items, both evaluated against a DataManager snapshot. It
 * commits through InvokeModifyImpl. The commit repeats the table, column and column-type checks
 * but not the cycle or name checks, and takes the column name from the resultColumnName argument
 * that validation produces.
 */
using System.Text;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using DepGetter = Elteno.Dxp.Internal.Utilities.TopologicalSort.DependencyGetter<Elteno.Dxp.Data.IDependentComponent>;

namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// Represents a web view for the add and edit calculated column dialogs.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CalculatedColumnWebView : DialogWebView<DataManager>
    {
        #region Private Members
		/// <summary>
		/// Built once by a factory and serialized into the initialization script; nothing changes
		/// it after construction.
		/// </summary>
		private readonly JsonBundle initialSettings;

		private CalculatedColumnWebView(DataManager model, JsonBundle initialSettings) : base(model)
		{
			this.initialSettings = initialSettings;
		}
        #endregion

        #region Public Members
        /// <summary>
        /// Creates the calculated column add dialog.
        /// </summary>
        /// <param name="dataManager">The <see cref="DataManager"/>.</param>
        /// <param name="selectedTable">The selected <see cref="DataTable"/>.</param>
        /// <param name="allowTableChange">Whether or not to allow the user to change the selected table.</param>
        /// <returns>The calculated column add dialog.</returns>
        public static CalculatedColumnWebView CreateAddDialog(DataManager dataManager, DataTable selectedTable, bool allowTableChange)
        {
            // Checks the selected table before any settings are built.
            Robustness.Validate(selectedTable.Capabilites.SupportsCalculatedColumns, "The table must support calculated columns.");

            var initialSettings = new JsonBundle();
			// When the table may change, every table that supports calculated columns is offered,
			// which includes the validated selected table; otherwise only the selected table is
			// offered.
			List<DataTable> availableTables = allowTableChange ? dataManager.Tables.Where(table => table.Capabilites.SupportsCalculatedColumns).ToList() : new List<DataTable> {selectedTable};
	        // Each entry is a {tableId, name} pair from GetTableBundle.
	        initialSettings["tables"] = availableTables.Select(GetTableBundle).ToArray();
            initialSettings["tableId"] = selectedTable.Id;
			// The expression editor font from ExpressionSettings is sent as a CSS bundle for the
			// client editor.
			var font = dataManager.Context.GetService<ExpressionSettings>().ExpressionFont;
			initialSettings["font"] = font.ToCssBundle();

			return new CalculatedColumnWebView(dataManager, initialSettings);
        }

		/// <summary>
		/// Creates the calculated column edit dialog.
		/// </summary>
		/// <param name="dataManager">The <see cref="DataManager"/>.</param>
		/// <param name="selectedTable">The selected <see cref="DataTable"/>.</param>
		/// <param name="selectedColumn">The selected <see cref="DataColumn"/>.</param>
		/// <returns>The calculated column edit dialog.</returns>
		public static CalculatedColumnWebView CreateEditDialog(DataManager dataManager, DataTable selectedTable, DataColumn selectedColumn)
        {
            Robustness.Validate(selectedTable.Capabilites.SupportsCalculatedColumns, "The table must support calculated columns.");

            var initialSettings = new JsonBundle();
            // Editing offers only the column's own table. The columnId and the current expression
            // are sent with it.
            initialSettings["tables"] = new[] { GetTableBundle(selectedTable) };
            initialSettings["tableId"] = selectedTable.Id;
            initialSettings["columnId"] = selectedColumn.Id;
            initialSettings["columnName"] = selectedColumn.Name;
            initialSettings["expression"] = selectedColumn.Properties.Expression;
			var font = dataManager.Context.GetService<ExpressionSettings>().ExpressionFont;
			initialSettings["font"] = font.ToCssBundle();

			return new CalculatedColumnWebView(dataManager, initialSettings);
        }
        #endregion

        #region Overrides
		/// <summary>
		/// Gets the web view initialization script.
		/// </summary>
		/// <param name="scriptBuilder">The script builder.</param>
		/// <param name="snapshotNode">A snapshot of the <see cref="DataManager"/>.</param>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataManager snapshotNode)
        {
            // The dialog Id is quoted in single quotes and the settings follow as a JSON literal,
            // giving a call such as show('id', {"tableId":...}).
            scriptBuilder.Append(StringExtensions.Printf("Elteno.Data.CalculatedColumnDialog.show('{0}', {1});", Id, initialSettings.ToJson()));
        }
        #endregion

        #region Read Methods
        /// <summary>
        /// A missing or unknown tableId yields only valid=false, with no result list.
        /// </summary>
        private static JsonBundle ProvideIntellisense(DataManager dataManager, JsonBundle args)
        {
            if (!TryGetTable(dataManager, args, out DataTable table))
            {
                return new JsonBundle { ["valid"] = false };
            }

            return ProvideIntellisense(table, args);
        }

        /// <summary>
        /// Computes autocomplete items for one caret position in a single-line expression. The
        /// echoed expression, line, generation and location values are copied from the request
        /// unchanged.
        /// </summary>
        internal static JsonBundle ProvideIntellisense(DataTable table, JsonBundle args)
        {
            string exp = args.GetString("expression");
            int location = args.GetInt("location");
            int line = args.GetInt("line");
            int generation = args.GetInt("generation");
            var registry = table.Context.GetService<LicensedMethodRegistry>();

            var scintilla = new DummyScintilla(exp, location);
            var styler = new NcfeStyler(scintilla);
            var intelliSense = new NcfeIntellisense(scintilla, styler);

            intelliSense.SetNcfeContext(
                table,
                new QualifiedTypeCheckContext(table, null),
                registry,
                allowPreprocessorSyntax: true,
                additionalFilterPredicate: null);

            styler.SetNcfeContext(intelliSense);

            var autoCompleteList = intelliSense.GetAutoCompleteListEx(out var context);

            // With a partial word, items are kept by case-insensitive prefix match: "av" keeps
            // "Avg" and drops "Max". With no partial word, the full list is kept only inside a
            // column reference and is otherwise emptied.
            if (!string.IsNullOrWhiteSpace(context.PartialWord))
            {
                var filteredAutoCompleteList = new List<NcfeIntellisense.Item>();

                foreach (var item in autoCompleteList)
                {
                    if (item.Text.StartsWith(context.PartialWord, StringComparison.OrdinalIgnoreCase))
                    {
                        filteredAutoCompleteList.Add(item);
                    }
                }

                autoCompleteList = filteredAutoCompleteList;
            }
            else if (!context.InColumn)
            {
                autoCompleteList = new List<NcfeIntellisense.Item>();
            }

            return new JsonBundle
            {
                ["valid"] = true,
                ["result"] = autoCompleteList.Select(i => i.Text).ToList(),
                ["tooltips"] = autoCompleteList.Select(i => i.Description).ToList(),
                ["expression"] = exp,
                ["line"] = line,
                ["generation"] = generation,
                ["location"] = location,
                ["inColumn"] = context.InColumn,
                ["partialWord"] = context.PartialWord
            };
        }

        private class DummyScintilla : IScintilla
        {
            private readonly string _expression;
            private readonly int _location;

            public DummyScintilla(string expression, int location)
            {
                _expression = expression;
                _location = location;
            }

            public Encoding Encoding => Encoding.UTF8;

            public void SetStyling(int lengthInBytes, int style) { }

            public char CharAt(int position)
            {
                return _expression[position];
            }

            public void StartStyling(int position, int mask) { }

            public string GetCurrentLine(out int caretPositionInBytesRelative, out int startPositionInBytesAbsolute, out int lineNumber)
            {
                lineNumber = 0;
                startPositionInBytesAbsolute = _location;
                caretPositionInBytesRelative = _location;
                return _expression;
            }

            public string GetLine(int lineNumber)
            {
                return _expression;
            }
        }

        /// <summary>
        /// Every early return sends this bundle: valid=false with the "not complete" message,
        /// unless a more specific message replaced it. Only the end of the method sets valid=true,
        /// an empty message and resultColumnName.
        /// </summary>
        private static JsonBundle ValidateCalculatedColumnExpression(DataManager dataManager, JsonBundle args)
		{
			var resultingBundle = new JsonBundle {["message"] = Elteno.Dxp.Data.Properties.Resources.Expression_ExpressionIsNotComplete, ["valid"] = false};

			if (!TryGetTable(dataManager, args, out DataTable table))
			{
				return resultingBundle;
			}

			bool editMode = args.GetBool("editMode");
			DataColumn column = null;

			// In edit mode the column must resolve within the same table, or the default invalid
			// bundle is returned.
			if (editMode)
			{
				if (!TryGetColumn(dataManager, args, out column))
				{
					return resultingBundle;
				}

				// Only calculated or binned columns can be edited here. Any other column
				// type is reported as invalid.
				if ((column.Properties.ColumnType != DataColumnType.Calculated) && (column.Properties.ColumnType != DataColumnType.Binned))
				{
					return resultingBundle;
				}
			}

			string expression = args.GetString("expression");
			// Stays empty when preprocessor entities are used, so the default name then falls back
			// to the raw expression.
			string expressionPretty = string.Empty;

			try
			{
				var context = new QualifiedTypeCheckContext(table, null);
				var parsedExpression = ColumnExpressionParsed.Create(expression, table);
			    if (!parsedExpression.IsValid)
			    {
			        resultingBundle["message"] = parsedExpression.ErrorDisplayMessage;
			        return resultingBundle;
			    }

				if (!parsedExpression.IsPreprocessorEntitiesUsed)
				{
					// The invariant pretty text is taken before case fixing and is used only as
					// the default column name.
					expressionPretty = parsedExpression.PrettyPrint(Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.Invariant);
					parsedExpression = parsedExpression.FixCaseSensitivity(table);
				}

				// Names are qualified with the table name before the type check and the cycle
				// detection.
				var parsedExpressionQ = parsedExpression.QualifyNames(table.Name);

				// Causes a type check; the result is not used, only exceptions matter.
				parsedExpressionQ.CreateTypecheckedExpression(context, table.Name);

				// These rejections follow the type check, so an expression that fails typing
				// reports the exception message instead.
				if (parsedExpressionQ.IsColumnNamesLevel)
				{
					resultingBundle["message"] = Elteno.Dxp.Data.Properties.Resources.ColumnNamesIsNotUsableInThisContext;
					return resultingBundle;
				}
				if (parsedExpressionQ.IsSubsetsName)
				{
					resultingBundle["message"] = Elteno.Dxp.Data.Properties.Resources.SubsetsAreNotUsableInThisContext;
					return resultingBundle;
				}

				// The expression is wrapped as a dependency component. The getter returns each
				// component's hard dependencies, and in edit mode it sets failed when any
				// dependency is the very column being edited.
				var component = new DataOverviewUtils.ExpressionComponent(table, parsedExpressionQ);
				bool failed = false;

				DepGetter depGetter = c =>
					{
						var deps = new List<IDependentComponent>();

						foreach (var dep in c.GetHardDependencies())
						{
							if (editMode && column != null)
							{
								// Check if dependency equals itself.
								if (ReferenceEquals(column, dep))
									failed = true;
							}

							deps.Add(dep);
						}

						return deps;
					};

				// The traversal in the left operand is what can set failed, and it runs before
				// failed is read. Either a cycle or a self-reference gives the cyclic-expression
				// message.
				if (TopologicalSort.CircularReferenceExists(new IDependentComponent[] {component}, depGetter) | failed)
				{
					resultingBundle["message"] = WebControlResources.DataOverviewWebView_CyclicExpressionError;
					return resultingBundle;
				}
            }
            catch (ExpressionException exception)
            {
                // Only ExpressionException from parsing, qualifying or type checking becomes a
                // user message; other exceptions propagate.
                resultingBundle["message"] = ExceptionHelper.GetUserMessageOrMessage(exception);
                return resultingBundle;
            }

			string newColumnName;

			// A missing or blank name falls back to the pretty-printed expression, or to the raw
			// expression when there is no pretty text. For example, "[A]+[B]" with no name is
			// named by its pretty form.
			if (!args.TryGet("name", out newColumnName) || string.IsNullOrWhiteSpace(newColumnName))
			{
				newColumnName = string.IsNullOrWhiteSpace(expressionPretty) ? expression : expressionPretty;
			}

	        newColumnName = newColumnName.Trim();

			// Name validity is skipped only when editing and the trimmed name equals the current
			// name, ignoring case under the current UI culture: renaming "Sales" to "SALES" is not
			// checked. When not editing, the short-circuit never reads the null column.
			if (!editMode || !(newColumnName.ToUpper(Localization.CurrentUICulture) == column.Name.ToUpper(Localization.CurrentUICulture)))
			{
				if (!table.Columns.IsValidName(newColumnName, out string errorMessage))
				{
					resultingBundle["message"] = errorMessage;
					return resultingBundle;
				}
			}
			resultingBundle["resultColumnName"] = newColumnName;
			resultingBundle["valid"] = true;
			resultingBundle["message"] = string.Empty;
			return resultingBundle;
		}
		#endregion

		#region Modify
		/// <summary>
		/// Left empty, so model updates do not refresh the open dialog.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
		}

		/// <summary>
		/// Handles the next modification command from the web view.
		/// </summary>
		/// <param name="method">The name of the javascript method being invoked.</param>
		/// <param name="args">The modification arguments for the javascript method.</param>
		protected override void InvokeModifyImpl(string method, string args)
		{
			// A commit runs under the progress service and swallows cancellation. It then breaks
			// to the closing call below, so the dialog closes whether the commit succeeded,
			// returned early or was canceled. "Cancel" closes directly, and other methods go to
			// the base class without closing.
			switch (method)
			{
				case "AddOrEditCalculatedColumn":
					try
					{
						this.GetService<ProgressService>().ExecuteWithProgress(
							WebControlResources.InsertCalculatedColumnProgressTitle,
							WebControlResources.InsertCalculatedColumnProgressDescription,
							() =>
								{
									// Arguments are deserialized inside the progress action, so
									// this work also runs under progress.
									var argsBundle = JsonBundle.Deserialize(args);
									AddOrEditCalculatedColumn(Model, argsBundle);
								}
						);
					}
					catch (CanceledException)
					{
					}

					break;
				case "Cancel":
					base.OnDialogClosed();
					return;
				default:
					{
						base.InvokeModifyImpl(method, args);
						return;
					}
			}

			base.OnDialogClosed();
		}

		/// <summary>
		/// Any unresolved table or column, an invalid expression, a column that is neither
		/// calculated nor binned, or an ExpressionException ends the commit silently with no
		/// change.
		/// </summary>
		private static void AddOrEditCalculatedColumn(DataManager dataManager, JsonBundle args)
		{
			if (!TryGetTable(dataManager, args, out DataTable table))
			{
				return;
			}

			try
			{
				// Parsed against the whole DataManager, whereas validation parses against the
				// table.
				var parsedExpression = ColumnExpressionParsed.Create(args.GetString("expression"), dataManager);
				if (!parsedExpression.IsValid)
				{
					return;
				}

				// With preprocessor entities the input text is stored as typed. Otherwise the
				// stored text is case-fixed and pretty-printed with comments kept.
				string fixedExpression = parsedExpression.InputString;

				if (!parsedExpression.IsPreprocessorEntitiesUsed)
				{
					parsedExpression = parsedExpression.FixCaseSensitivity(table);
					fixedExpression = parsedExpression.PrettyPrint(Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.DefaultWithComments);
				}

				bool editMode = args.GetBool("editMode");

				if (editMode)
				{
					if (!TryGetColumn(dataManager, args, out DataColumn column))
					{
						return;
					}

					if ((column.Properties.ColumnType != DataColumnType.Calculated) && (column.Properties.ColumnType != DataColumnType.Binned))
					{
						return;
					}

					// The expression and the name change inside one transaction.
					column.Transactions.ExecuteTransaction(() =>
					{
						column.As<CalculatedColumn>().Expression = fixedExpression;

						string newColumnName = args.GetString("resultColumnName");
						
						// Trim the name from leading/trailing whitespaces.
						column.Name = newColumnName.Trim();
					});
				}
				else
				{
					string resultColumnName = args.GetString("resultColumnName");
					// The name is used as sent; validation returns it already trimmed.
					table.Columns.AddCalculatedColumn(resultColumnName, fixedExpression);
				}
			}
			catch (ExpressionException)
			{
			}
        }

        #endregion

        #region Other Read Methods

        /// <summary>
        /// Handles the next read command from the web view.
        /// </summary>
        /// <param name="method">The name of the javascript method being invoked.</param>
        /// <param name="args">The read arguments for the javascript method.</param>
        /// <param name="snapshotNode">The <see cref="DataManager"/> snapshot.</param>
        /// <param name="readContext">A context for evaluating multiple reads over the same underlying data.</param>
        /// <returns>The read result.</returns>
        protected override IReadResult InvokeReadImpl(string method, string args, DataManager snapshotNode, ReadContext readContext)
        {
            // Both read methods deserialize their arguments and evaluate against the snapshot, not
            // the live model.
            switch (method)
            {
                case "ValidateCalculatedColumnExpression":
                    {
                        var argsBundle = JsonBundle.Deserialize(args);
                        var resultBundle = ValidateCalculatedColumnExpression(snapshotNode, argsBundle);
                        return resultBundle.AsReadResult();
                    }
                case "ProvideIntellisense":
                    {
                        var argsBundle = JsonBundle.Deserialize(args);
						var resultBundle = ProvideIntellisense(snapshotNode, argsBundle);
                        return resultBundle.AsReadResult();
                    }
                default:
                    {
                        return base.InvokeReadImpl(method, args, snapshotNode, readContext);
                    }
            }
        }
        #endregion

        #region Private Members
        private static JsonBundle GetTableBundle(DataTable table)
		{
			return new JsonBundle { { "tableId", table.Id }, { "name", table.Name } };
		}

        /// <summary>
        /// Returns false when tableId is absent or not a Guid, or when no table has that id.
        /// </summary>
        private static bool TryGetTable(DataManager dataManager, JsonBundle args, out DataTable table)
        {
            table = null;

            if (!args.TryGetGuid("tableId", out Guid tableId))
            {
                return false;
            }

            return dataManager.Tables.TryGetValue(tableId, out table);
        }

        private static bool TryGetColumn(DataManager dataManager, JsonBundle args, out DataColumn column)
        {
            return TryGetTableAndColumn(dataManager, args, out _, out column);
        }

        /// <summary>
        /// The column is looked up only within the resolved table, so both tableId and columnId
        /// must be present and match.
        /// </summary>
        private static bool TryGetTableAndColumn(DataManager dataManager, JsonBundle args, out DataTable table, out DataColumn column)
        {
            column = null;

            if (!TryGetTable(dataManager, args, out table))
            {
                return false;
            }

            if (!args.TryGetGuid("columnId", out Guid columnId))
            {
                return false;
            }

            return table.Columns.TryGetValue(columnId, out column);
        }
        #endregion
    }
}
