using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions {
    /// <summary>
    /// Expression used as input to external functions.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ExecuteParametersExpression : Ncfe.ExpressionBase {
        /// <summary>
        /// Null means any result type is accepted; a non-null filter rejects every type not in it.
        /// </summary>
        private readonly DataManager dataManager;
        private readonly InputParameter inputParameter;
        private List<DataType> dataTypeFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Elteno.Dxp.Forms.Data.ExternalFunctions.ExecuteParametersExpression"/> class.
        /// </summary>
        /// <param name="sourceTable">Source table.</param>
        public ExecuteParametersExpression(DataTable sourceTable)
            : base(sourceTable, true, Resources.DisplayNameLabel) {
            var dataTableNode = sourceTable;
            Robustness.ValidateArgumentNotNull("sourceTable", dataTableNode);
            dataManager = dataTableNode.Context.GetAncestor<DataManager>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Elteno.Dxp.Forms.Data.ExternalFunctions.ExecuteParametersExpression"/> class.
        /// </summary>
        /// <param name="sourceTable">Source table.</param>
        /// <param name="inputParameter">Input parameter.</param>
        public ExecuteParametersExpression(DataTable sourceTable, InputParameter inputParameter)
            : this(sourceTable) {
            // May be null, in which case Validate skips the parameter-type column-count check.
            this.inputParameter = inputParameter;
        }

        /// <summary>
        /// Gets the list valued property formatting.
        /// </summary>
        public override string ListValuedPropertyFormatting {
            get {
                // For a table whose escaped name is T this yields $map("T.[{0}]", ","); {0} stays
                // a placeholder for later formatting.
                var escaped = ExpressionUtilities.EscapeIdentifier(SourceTable.Name);
                return "$map(\"" + escaped + ".[{0}]\", \",\")";
            }
        }

        /// <summary>
        /// Determines whether the specified test name is valid result name.
        /// </summary>
        /// <param name="testName">Name of the test.</param>
        /// <returns>
        /// 	<c>true</c> if the specified test name is valid result name; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsValidResultName(string testName) {
            // Any name is accepted.
            return true;
        }

        /// <summary>
        /// Sets the data type filer.
        /// </summary>
        /// <param name="allowedDataTypes">The allowed data types.</param>
        public void SetDataTypeFilter(params DataType[] allowedDataTypes) {
            // Replaces any earlier filter. Calling with no arguments leaves an empty, non-null
            // list that rejects every type; passing a null array throws.
            dataTypeFilter = new List<DataType>(allowedDataTypes);
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        protected override void Execute() { }

        /// <summary>
        /// Determines whether [is preprocessor entities used].
        /// </summary>
        /// <returns><c>true</c> if is preprocessor entities used; otherwise, <c>false</c>.</returns>
        internal override bool IsPreprocessorEntitiesUsed() {
            // True if any column part of the expression uses preprocessor entities.
            return
                ColumnExpressionList.Create(Expression, dataManager).Any(
                    columnExpressionParsed => columnExpressionParsed.IsPreprocessorEntitiesUsed);
        }

        /// <summary>
        /// Performs additional custom validation.
        /// </summary>
        protected override void Validate() {
            // Base validation runs first, so its errors win over the checks below.
            base.Validate();
            var columns = ColumnExpressionList.Create(Expression, dataManager);
            // Without an input parameter, any number of columns is allowed.
            if (inputParameter != null) {
                switch (inputParameter.ParameterType) {
                    case ParameterType.Table:
                        break;

                    case ParameterType.Value:
                    case ParameterType.Column:
                        // Value and Column parameters take at most one column; zero columns still
                        // pass.
                        if (columns.Count > 1) {
                            var exception = new ExpressionException("Only one column or single value can be used for this ParameterType.");
                            exception.SetUserMessage(exception.Message, true);
                            throw exception;
                        }
                        break;

                    // A ParameterType value not handled here throws rather than passing unchecked.
                    default:
                        throw new EnumNotImplementedException<ParameterType>(inputParameter.ParameterType,
                            "Unknown parameter type in parameter expression");
                }
            }

            // Checks run per column in order: evaluability, no plot parts, then type. The first
            // failure throws, and later columns are not checked.
            foreach (var c in columns) {
                if (!c.IsValid) {
                    var exception = new ExpressionException("The expression cannot be evaluated.");
                    exception.SetUserMessage(Resources.ReferenceLineExpressionCannotBeEvaluated, true);
                    throw exception;
                }

                c.ValidateNoPlotExpressionParts();

                var dataTable = (DataTable)SourceTable;
                // Names are qualified with the source table name before type checking, so
                // unqualified column references resolve against that table.
                var typechecked = c.QualifyNames(dataTable.Name).
                    CreateTypecheckedExpression(new QualifiedTypeCheckContext(dataTable), dataTable.Name);

                if (dataTypeFilter != null) {
                    var resultType = typechecked.ReturnType.DataType;
                    if (!dataTypeFilter.Contains(resultType)) {
                        string message;
                        // With one allowed type, the filter entry itself fills the message; with
                        // several, their names are joined.
                        if (dataTypeFilter.Count == 1) {
                            message = Localization.FormatInvariant(Elteno.Dxp.Data.Properties.Resources.WrongExpressionTypeOneTypeAllowed,
                                resultType.Name, dataTypeFilter[0]);
                        } else {
                            var names = new List<string>();
                            foreach (var t in dataTypeFilter) {
                                names.Add(t.Name);
                            }
                            // For Integer and Real this gives "Integer', 'Real"; the resource text
                            // is expected to supply the outer quotes.
                            var adjoined = String.Join("', '", names.ToArray());
                            message = Localization.FormatInvariant(Elteno.Dxp.Data.Properties.Resources.WrongExpressionTypeManyTypesAllowed,
                                resultType.Name, adjoined);
                        }
                        var exception = new ExpressionException("Wrong expression type.");
                        exception.SetUserMessage(message, true);
                        throw exception;
                    }
                }
            }
        }
    }
}
