/*
 * Wraps one input of a data function as a document node with two persisted properties: a
 * cross-referenced implementation object and the UI input type that edits it. The expression,
 * selections, filtering flag, validation, history and table reference all forward to that
 * implementation. A set of static helpers parse an expression string through ColumnExpressionList
 * to recognise a literal, one column, a column list, a column search, a whole table, or a table,
 * column or document property. GetInputType uses them to pick the input type, and
 * SummaryInformationForDisplay uses them to build display text. Documents persisted before version
 * 52 have no stored input type, so after loading them Pre52CompatibilityCallback must run to
 * compute it from the expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Represents an input of a <see cref="DataFunction"/>. An input can be an expression or a marking.
    /// </summary>
    /// <remarks>
    /// Note that in some cases the input to a function (<see cref="DataFunctionInput.Expression"/>) will not be the only thing to take into account
    /// when reproducing the functions result. This is the case for example if an expression has IronPython references, or if an expression is a
    /// DALDATRO function.
    /// <para>
    /// In those cases <see cref="DataFunctionInput.Expression"/> is said to be an alias for a definite input - i.e. its value may change, but
    /// it still holds a reference to the actual input used by the function. The underlying input should be taken instead of the alias when
    /// doing <see cref="DataFunctionInput"/> integrity checks, or when reproducing the output using the function.
    /// </para>
    /// </remarks>
    [ApiVersion("3.1.0")]
    [Serializable]
    // InputType was introduced in version 52.
    [PersistenceVersion(52, 0)]
    // Since 52, we have introduced the explicit InputType property which is restored if not present in 52 or later.
    [PersistenceCompatibilityFieldAdded(52, 0, nameof(InputType), typeof(DataFunctionInputType))]
    public sealed class DataFunctionInput : DocumentNode
    {
        /// <summary>
        /// Specifies the internal methods used to persist properties of <see cref="DataFunctionInput"/>.
        /// </summary>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            ///<summary>
            ///</summary>
            protected PropertyNames() : base()
            {
            }
        }

        /// <summary>
        /// Holds the keys under which the two persisted properties are created, serialized and
        /// deserialized in this class.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
                : base()
            {
            }

            /// <summary>
            /// The string given here is the key for the implementation property in the
            /// serialization constructor and in GetObjectData.
            /// </summary>
            public static readonly PropertyName Impl = CreatePropertyName("Impl");
            public static readonly PropertyName InputType = CreatePropertyName(nameof(InputType));
        }

        //these two fields are the persisted state for the data function input.
        private readonly UndoableCrossReferenceProperty<DataFunctionInputExpressionImpl> impl;
        /// <summary>
        /// The kind of UI element chosen for this input. It is stored separately and not recomputed
        /// from the expression, except by Pre52CompatibilityCallback.
        /// </summary>
        private readonly UndoableProperty<DataFunctionInputType> inputType;

        /// <summary>
        /// constructor for creating a new Input.
        /// </summary>
        /// <param name="impl">Ipython and DALDATRO references, appended to the expression (if any).</param>
        /// <param name="chosenInputType">The type of the input, i.e. the type of ui element it is edited by.</param>
        [DoNotUseOutsideAssembly]
        internal DataFunctionInput(DataFunctionInputExpressionImpl impl, DataFunctionInputType chosenInputType)
        {
            // None is rejected here, so an instance built through this constructor always starts
            // with a concrete input type. GetInputTypeLabel would throw for None.
            Robustness.ValidateArgumentSatisfiesCondition(chosenInputType != DataFunctionInputType.None, nameof(chosenInputType), "Unexpected use of none as a chosen input type for an actual input");
            // Both properties are created as undoable document properties. Later changes to
            // inputType.Value therefore go through the node's undo handling.
            this.CreateProperty(PrivatePropertyNames.Impl, out this.impl, impl);
            this.CreateProperty(PrivatePropertyNames.InputType, out this.inputType, chosenInputType);
        }

        // constructor used for persistence
        private DataFunctionInput(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // restore the things we can right away - if this datafunction is old we handle in Pre52CompatibilityCallback.
            this.DeserializeProperty(info, context, PrivatePropertyNames.Impl, out this.impl);
            // A document persisted before version 52 has no InputType entry, so reading it would
            // fail. Expression is used as a placeholder until the compatibility callback replaces
            // it.
            if (this.GetPersistedVersion(info, context, typeof(DataFunctionInput)).IsLessThan(52, 0))
            {
                // when the internal property was not persisted, it defaults to the Expression but will be overriden with the proper value in PreCompatibilityCallback
                CreateProperty(PrivatePropertyNames.InputType, out this.inputType, DataFunctionInputType.Expression);
            }
            else
            {
                // all other properties have been persisted.
                this.DeserializeProperty(info, context, PrivatePropertyNames.InputType, out this.inputType);
            }
        }

        /// <summary>
        /// Run this after loading a pre-52 document, once the input parameter and data manager are
        /// available. Until it runs, the input type stays at the Expression placeholder. It
        /// classifies the current Expression exactly as a new input would be classified and writes
        /// the result into the undoable property.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void Pre52CompatibilityCallback(InputParameter inputParameter, DataManager dataManager)
        {
            inputType.Value = GetInputType(dataManager, Expression, inputParameter);
        }

        /// <summary>
        /// Gets the expression that should be evaluated to get the value of this input parameter.
        /// </summary>
        [ApiVersion("3.1.0")]
        public string Expression
        {
            get
            {
                // Read on every access from the current implementation object, so the value
                // follows any replacement of the cross-referenced impl.
                return this.Impl.Expression;
            }
        }

        /// <summary>
        /// Gets the selections that should be paired with the <see cref="AddDataFunctionOutputOptions.DataTableForSelectionReference"></see>. This
        /// is used for the input parameter with <see cref="ParameterType.Marking"/>.
        /// </summary>
        [ApiVersion("3.1.0")]
        public IList<DataSelection> Selections
        {
            get
            {
                return this.Impl.Selections;
            }
        }

        /// <summary>
        /// Gets whether or not the function takes into account the active filtering. Note that this setting is
        /// ignored for input parameters with <see cref="ParameterType.External"/> and
        /// <see cref="ParameterType.Marking"/>. This is used for the input parameter with
        /// <see cref="ParameterType.DataTable"/> and <see cref="ParameterType.DataTableProperty"/>.
        /// </summary>
        [ApiVersion("3.1.0")]
        public bool IncludeActiveFiltering
        {
            get
            {
                return this.Impl.IncludeActiveFiltering;
            }
        }

        /// <summary>
        /// Returns the persisted UI type. This is not a fresh classification of Expression, so the
        /// two can differ if the expression changes without the type being updated.
        /// </summary>
        internal DataFunctionInputType InputType { get { return inputType.Value; } }

        /// <summary>
        /// Finds the single data table that an expression refers to, or returns null. For example,
        /// an expression list whose items refer to table A and table B collects two names, so Count
        /// is 2 and the result is null. Items that all refer to A collect one name and return A,
        /// provided the data manager still has a table called A.
        /// </summary>
        internal static DataTable GetTable(DataManager dataManager, string expression)
        {
            // Null, empty or whitespace-only expressions have no table and skip parsing.
            if (string.IsNullOrWhiteSpace(expression))
            {
                return null;
            }

            ColumnExpressionList expressions = ColumnExpressionList.Create(expression, dataManager);
            // A set, so the same table referenced by several items or several kinds of reference
            // counts only once toward the single-table rule.
            HashSet<string> allTableNames = new HashSet<string>();
            foreach (ColumnExpressionParsed columnExpressionParsed in expressions)
            {
                // Tables named in column search variables are counted even when the item itself is
                // not valid.
                allTableNames.AddRange(columnExpressionParsed.UsedPreprocessorVariables.ColumnSearchTables.Keys);
                foreach (ImmutableSet<string> tableNames in columnExpressionParsed.UsedPreprocessorVariables.TableProperties.Values)
                {
                    allTableNames.AddRange(tableNames);
                }

                foreach (ImmutableSet<QualifiedName> qualifiedNames in columnExpressionParsed.UsedPreprocessorVariables.ColumnProperties.Values)
                {
                    // Column property references without a table part contribute nothing here.
                    allTableNames.AddRange(qualifiedNames.Where(qn => qn.HasTableName).Select(qn => qn.TableName));
                }

                // Table names from the parsed body are trusted only for valid items. Invalid items
                // add only the names taken from preprocessor variables above.
                if (columnExpressionParsed.IsValid)
                {
                    allTableNames.AddRange(columnExpressionParsed.TableNames);
                }
            }

            // A table reference requires that the expression just references one table, regardless of whether it is valid or not.
            DataTable dataTableForReference;
            // Zero collected names also gives null, as does a single name that is not in the data
            // manager's tables.
            return allTableNames.Count != 1 || !dataManager.Tables.TryGetValue(allTableNames.First(), out dataTableForReference) ? null : dataTableForReference;
        }

        /// <summary>
        /// Maps each concrete input type to its localized history label. None, or any value without
        /// a case, throws ArgumentOutOfRangeException.
        /// </summary>
        internal static string GetInputTypeLabel(DataFunctionInputType inputType)
        {
            string label;
            switch (inputType)
            {
                case DataFunctionInputType.Value:
                    label = Resources.DataTableHistory_ManualValue;
                    break;
                case DataFunctionInputType.ColumnProperty:
                    label = Resources.DataTableHistory_ColumnPropertyHeader;
                    break;
                case DataFunctionInputType.DataTableProperty:
                    label = Resources.DataTableHistory_DataTablePropertyHeader;
                    break;
                case DataFunctionInputType.DocumentProperty:
                    label = Resources.DataTableHistory_DocumentPropertyHeader;
                    break;
                case DataFunctionInputType.Expression:
                    label = Resources.DataTableHistory_CustomExpression;
                    break;
                case DataFunctionInputType.Column:
                    label = Resources.DataTableHistory_TypeColumn;
                    break;
                case DataFunctionInputType.Columns:
                    label = Resources.DataTableHistory_Columns;
                    break;
                case DataFunctionInputType.ColumnSearch:
                    label = Resources.DataTableHistory_SearchExpression;
                    break;
                case DataFunctionInputType.Table:
                    label = Resources.DataTableHistory_DataTable;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(inputType), inputType, null);
            }

            return label;
        }

        /// <summary>
        /// Chooses the UI type for an expression, and the order of the checks decides ties. First a
        /// literal, then exactly one simple column, then the table-only forms (column list, column
        /// search, whole table), then the value-only forms (table property, column property,
        /// document property). Anything unmatched falls back to Expression. For example, a single
        /// plain column gives Expression for a Value parameter, Columns for a Table parameter and
        /// Column for any other parameter type.
        /// </summary>
        internal static DataFunctionInputType GetInputType(DataManager dataManager, string expression, InputParameter inputParameter)
        {
            // A literal becomes a Value input only for Value parameters. For any other parameter
            // type the literal is edited as a general expression.
            if (TryGetValue(dataManager, expression, out DataValue value))
            {
                // If scalar value return scalar. Otherwise return the general expression.
                return inputParameter.ParameterType == ParameterType.Value ? DataFunctionInputType.Value : DataFunctionInputType.Expression;
            }

            if (TryGetSimpleColumnName(dataManager, expression, out QualifiedName simpleColumn))
            {
                if (inputParameter.ParameterType == ParameterType.Value)
                {
                    return DataFunctionInputType.Expression;
                }
                // A Table parameter treats one column as a one-element column list.
                return inputParameter.ParameterType == ParameterType.Table ? DataFunctionInputType.Columns : DataFunctionInputType.Column;
            }

            if (inputParameter.ParameterType == ParameterType.Table)
            {
                // Check for "Columns" ui type
                if (TryGetSimpleColumnNames(dataManager, expression, out _))
                {
                    // Reached only when there is more than one simple column, or none at all,
                    // because the single-column case has already returned above.
                    return DataFunctionInputType.Columns;
                }

                // Check for "Column Search" ui type
                if (TryGetColumnSearchExpression(expression, out string tableName, out string searchExpr))
                {
                    // Parses the extracted table name on its own with an empty preprocessor
                    // context, to see whether that part contains preprocessor entities.
                    ColumnExpressionParsed parsedExpr =
                        ColumnExpressionParsed.Create(tableName, PreprocessorContext.Empty);

                    if (parsedExpr.IsPreprocessorEntitiesUsed)
                    {
                        // A table name built from preprocessor entities is not reported as a
                        // column search or table; it stays a general expression.
                        return DataFunctionInputType.Expression;
                    }

                    // A search text of exactly "*" is reported as a whole-table input; any other
                    // search text is reported as a column search.
                    return searchExpr == "*" ? DataFunctionInputType.Table : DataFunctionInputType.ColumnSearch;
                }
            }
            else if (inputParameter.ParameterType == ParameterType.Value) // Non-table input
            {
                // The first matching check wins, so an expression recognised as a table property
                // is never reported as a column or document property.
                if (TryGetSimpleTablePropertyName(dataManager, expression, out _, out _))
                {
                    return DataFunctionInputType.DataTableProperty;
                }

                if (TryGetSimpleColumnPropertyName(dataManager, expression, out _, out _))
                {
                    return DataFunctionInputType.ColumnProperty;
                }

                if (TryGetSimpleDocumentPropertyName(dataManager, expression, out _))
                {
                    return DataFunctionInputType.DocumentProperty;
                }
            }

            // No matched UI inputs. Return the general expression
            return DataFunctionInputType.Expression;
        }

        /// <summary>
        /// Builds display text by trying the classifiers in a fixed order and formatting the first
        /// one that matches: literal, one column, column list, table property, document property,
        /// column property, then the raw expression. An empty or null expression gives an empty
        /// string.
        /// </summary>
        internal string SummaryInformationForDisplay
        {
            get
            {
                // Used only by the column-list branch, to check that each referenced table and
                // column still exists.
                var dataMgr = this.Context.GetService<DataManager>();

                if (this.TryGetValue(out var dataValue))
                {
                    return Localization.FormatInvariant(Resources.DataFunctionInputValue, dataValue.ValidValue);
                }
                if (this.TryGetSimpleColumnName(out QualifiedName columnName))
                {
                    // Only the column name is shown; the table part of the qualified name is
                    // dropped.
                    var columnReference = columnName.Name;
                    return Localization.FormatInvariant(Resources.DataFunctionInputColumn, columnReference);
                }
                if (this.TryGetSimpleColumnNames(out var qualifiedNames))
                {
                    var expressions = new List<string>();
                    foreach (var qualifiedName in qualifiedNames)
                    {
                        // Columns whose table or column no longer exists are skipped without
                        // error. If every column is missing, the summary is an empty string and
                        // not the raw expression.
                        if (dataMgr.Tables.Contains(qualifiedName.TableName))
                        {
                            var dataTable = dataMgr.Tables[qualifiedName.TableName];
                            if (dataTable.Columns.Contains(qualifiedName.Name))
                            {
                                var expression = ExpressionUtilities.CreateQualifiedExpression(dataTable.Columns[qualifiedName.Name]);
                                expressions.Add(expression);
                            }
                        }
                    }
                    if (expressions.Count > 0)
                    {
                        // Each column is rewritten as a qualified expression and the results are
                        // joined with a bare comma.
                        return string.Join(",", expressions.ToArray());
                    }
                    return string.Empty;
                }
                if (this.TryGetSimpleTablePropertyName(out string _, out string propertyName))
                {
                    return Localization.FormatInvariant(Resources.DataFunctionInputTableProperty, propertyName);
                }
                if (this.TryGetSimpleDocumentPropertyName(out propertyName))
                {
                    return Localization.FormatInvariant(Resources.DataFunctionInputDocumentProperty, propertyName);
                }
                if (this.TryGetSimpleColumnPropertyName(out _, out propertyName))
                {
                    return Localization.FormatInvariant(Resources.DataFunctionInputColumnProperty, propertyName);
                }
                else if (string.IsNullOrEmpty(this.Expression))
                {
                    return string.Empty;
                }
                return Localization.Format(Resources.DataFunctionInputExpression, this.Expression);
            }
        }

        /// <summary>
        /// Passes straight through to the implementation's validation with a fixed final argument
        /// of false. The status creator decides how each failure code becomes an ExecutionStatus,
        /// and GetExecutionStatus matches its signature.
        /// </summary>
        internal ExecutionStatus Validate(
            InputParameter inputParameter,
            bool mangleColumnNames,
            Func<InputParameter, ExecutionStatusCode, Exception, object[], ExecutionStatus> executionStatusCreator,
            DataManager dataManager)
        {
            return
                this.Impl.Validate(
                inputParameter,
                mangleColumnNames,
                executionStatusCreator,
                dataManager,
                false);
        }

        /// <summary>
        /// Asks the implementation for the evaluated input table and wraps it in a CxxViewResult
        /// registered with a freshly generated identifier. It throws InvalidOperationException if
        /// the input is not valid.
        /// </summary>
        internal CxxViewResult CreateView(InputParameter parameter, bool mangeColumnNames)
        {
            // Every failure becomes a warning with empty texts. Here only executionStatus.IsValid
            // is looked at, so the failure details are not needed.
            ExecutionStatus ExecutionStatusCreator(InputParameter param, ExecutionStatusCode code, Exception exception, object[] args)
            {
                return ExecutionStatus.InvalidInput(
                    NotificationType.Warning,
                    "",
                    "");
            }

            var cxxSession = this.Context.GetService<CxxSession>();
            // The property registry is taken from the ancestor DataManager, while the session and
            // method registry come from context services.
            var dataPropertyRegistry = this.Context.GetAncestor<DataManager>().Properties;
            var globalMethodRegistry = this.Context.GetService<GlobalMethodRegistry>();

            ExecutionStatus executionStatus =
                this.Impl.GetInput(
                    parameter,
                    mangeColumnNames,
                    ExecutionStatusCreator,
                    true,
                    false,
                    out var table);

            // A using statement accepts a null table, so an invalid result still reaches the throw
            // below. The table is disposed on both paths once the block exits.
            using (table)
            {
                if (!executionStatus.IsValid)
                {
                    throw new InvalidOperationException("Attempt to create view for invalid input.");
                }

                // A new GUID string is passed on every call, so each call creates a view with a
                // distinct identifier.
                return
                    new CxxViewResult(
                        CxxCreateViewResult.Create(
                            table,
                            cxxSession,
                            dataPropertyRegistry,
                            Guid.NewGuid().ToString()),
                        table.ResultProperties,
                        cxxSession,
                        globalMethodRegistry,
                        false,
                        null,
                        null);
            }
        }

        /// <summary>
        /// Gets a column origins which can be accessed even if the input is invalid
        /// </summary>
        internal ImmutableList<ColumnOrigin> GetColumnOrigins()
        {
            // Forwards to the implementation. Per the summary, this works even when validation
            // fails, unlike CreateView.
            return this.Impl.GetColumnOrigins();
        }

        /// <summary>
        /// Turns a failure code into a warning status with two texts: an invariant English message
        /// for logs and a localized description for users. The args array carries code-specific
        /// values. CouldNotFindMarkingOrFiltering builds a different status kind. The two
        /// OnDemand-only codes and any code without a case throw instead of returning.
        /// </summary>
        internal static ExecutionStatus GetExecutionStatus(InputParameter inputParameter, ExecutionStatusCode statusCode, Exception ex, object[] args)
        {
            string localizedStatusMessage;
            string foundDescription;
            switch (statusCode)
            {
                case ExecutionStatusCode.ArgumentHasReferencesToMultipleTables:
                    // All entries of args, from index 0, are listed as the tables that were found.
                    localizedStatusMessage = DataFunctionImpl.AppendLines("References to multiple tables found:", args, 0);
                    foundDescription = DataFunctionImpl.AppendLines(Resources.ImmersiveDataFunction_ReferencesToMultipleTables, args, 0);
                    break;
                case ExecutionStatusCode.ArgumentCouldNotBeParsedCorrectly:
                    // These parse and type-check codes dereference ex, so callers must pass the
                    // exception that caused them.
                    localizedStatusMessage = ex.Message;
                    foundDescription = ex.GetUserMessageOrMessage();
                    break;
                case ExecutionStatusCode.ExpectedSingleValueButGotMultiple:
                    localizedStatusMessage = "Returned multiple values but expected a single value.";
                    foundDescription = Resources.ImmersiveDataFunction_ExpectedSingleValueButGotMultiple;
                    break;
                case ExecutionStatusCode.CouldNotFindMarkingOrFiltering:
                    localizedStatusMessage = "Referenced a marking or filtering that could not be found. Re-configure the data function.";
                    foundDescription = Resources.ImmersiveDataFunction_MarkingOrFilteringNotFound;
                    // Returns early with a dedicated status. args[0] must be a boxed uint, because
                    // unboxing to uint throws for any other boxed type.
                    return ExecutionStatus.MissingMarkingOrFilteringInput(NotificationType.Warning, localizedStatusMessage, foundDescription, (uint)args[0]);
                case ExecutionStatusCode.ArgumentCouldNotBeTypeChecked:
                    localizedStatusMessage = ex.Message;
                    foundDescription = ex.GetUserMessageOrMessage();
                    break;
                case ExecutionStatusCode.ArgumentReturnedAnInvalidDataType:
                    // args[0] is the returned data type, and the entries from index 1 onward are
                    // listed as the allowed types.
                    localizedStatusMessage = DataFunctionImpl.AppendLines($"Returned data type {args[0]} which is not automatically castable to any of the allowed datatypes:", args, 1);
                    foundDescription = DataFunctionImpl.AppendLines(Localization.Format(Resources.ImmersiveDataFunction_ArgumentReturnedAnInvalidDataType, args[0]), args, 1);
                    break;
                case ExecutionStatusCode.RowCountLimitExceededForArgument:
                    // This code is not expected on this path, so it is treated as a programming
                    // error and not reported as a warning.
                    throw ExceptionHelper.InvalidOperation($"Unexpected {nameof(ExecutionStatusCode.RowCountLimitExceededForArgument)} ExecutionStatusCode since it is only used by OnDemand");
                case ExecutionStatusCode.ExpectedOneExpression:
                    // args[0] is the number of expressions found; the parameter type names which
                    // type allowed only one.
                    localizedStatusMessage = Localization.FormatInvariant("The {0} type only accepts one expression. Found {1} expressions instead.", inputParameter.ParameterType, args[0]);
                    foundDescription = Localization.Format(Resources.ImmersiveDataFunction_ExpectedOneExpression, inputParameter.ParameterType, args[0]);
                    break;
                case ExecutionStatusCode.CouldNotFindProperty:
                    throw ExceptionHelper.InvalidOperation($"Unexpected {nameof(ExecutionStatusCode.CouldNotFindProperty)} ExecutionStatusCode since it is only used by OnDemand");
                case ExecutionStatusCode.EmptyExpressionProbablyDueToNoMatchingCSearchColumns:
                    localizedStatusMessage = "Evaluated to empty expression - probably due to not finding any matching columns";
                    foundDescription = Resources.ImmersiveDataFunction_EmptyExpressionPossiblyDueToColumnSearch;
                    break;
                case ExecutionStatusCode.GroupingWithoutColumns:
                    localizedStatusMessage = "Grouping expression contains no columns.";
                    foundDescription = Resources.ImmersiveDataFunction_GroupingWithoutColumns;
                    break;
                case ExecutionStatusCode.NonAggregatedExpressionWithGrouping:
                    localizedStatusMessage = "Expression is not aggregated.";
                    foundDescription = Resources.ImmersiveDataFunction_NonAggregatedExpressionWithGrouping;
                    break;
                case ExecutionStatusCode.DataTablePropertyWithoutTableReference:
                    localizedStatusMessage = "Data table property without table reference cannot be used.";
                    foundDescription = Resources.ImmersiveDataFunction_DataTablePropertyWithoutTableReference;
                    break;
                case ExecutionStatusCode.FilterCannotBeApplied:
                    localizedStatusMessage = "Filter cannot be applied.";
                    foundDescription = Resources.ImmersiveDataFunction_FilterCannotBeApplied;
                    break;
                case ExecutionStatusCode.OverExpressionsNotAllowed:
                    localizedStatusMessage = "Over expressions are not allowed";
                    foundDescription = Resources.ImmersiveDataFunction_OverExpressionsNotAllowed;
                    break;
                default:
                    throw new EnumNotImplementedException<ExecutionStatusCode>(statusCode);
            }

            // Every case that breaks out of the switch ends here as a warning of the InvalidInput
            // kind.
            return ExecutionStatus.InvalidInput(NotificationType.Warning, localizedStatusMessage, foundDescription);
        }

        /// <summary>
        /// For <see cref="ParameterType.DataTable"/>, <see cref="ParameterType.DataTableProperty"/> and
        /// <see cref="ParameterType.Marking"/>, gets a <see cref= "DataTable"/> reference. This reference 
        /// is used to indicate that the function output depends on the specified <see cref="DataTable"/> (data
        /// refresh, data extension, when displaying the provenance graph etc).
        /// </summary>
        internal DataTable DataTableReference
        {
            get
            {
                // Forwarded from the implementation. GetTable computes the same kind of
                // single-table reference from an expression string.
                return this.Impl.TableReference;
            }
        }

        private DataFunctionInputExpressionImpl Impl
        {
            get
            {
                // Dereferences the cross-reference property on every access, so the members above
                // always reach the current implementation object.
                return this.impl.Value;
            }
        }

        internal void AddDataHistory(DataHistoryBuilder inputEntry)
        {
            // The persisted InputType is passed along, so the history records the chosen UI type
            // and not a fresh classification of the expression.
            this.Impl.AddDataHistory(inputEntry, InputType);
        }

        internal bool TryGetSimpleColumnName(out QualifiedName columnName)
        {
            // Each instance helper here follows the same pattern: resolve the DataManager through
            // the node's context and run the static check on the current Expression.
            return DataFunctionInput.TryGetSimpleColumnName(this.Context.GetService<DataManager>(), this.Expression, out columnName);
        }

        /// <summary>
        /// Succeeds only when the expression parses to exactly one item that is valid, is a plain
        /// column reference, uses no preprocessor entities and has no comments. Parse errors of
        /// type ExpressionException become false with a null result; other exception types
        /// propagate.
        /// </summary>
        internal static bool TryGetSimpleColumnName(DataManager dataManager, string expression, out QualifiedName columnName)
        {
            try
            {
                var expressions = ColumnExpressionList.Create(expression, dataManager);

                if (expressions.Count != 1)
                {
                    columnName = null;
                    return false;
                }

                ColumnExpressionParsed columnExpression = expressions[0];

                if (!columnExpression.IsValid ||
                    !columnExpression.IsSimpleColumn ||
                    columnExpression.IsPreprocessorEntitiesUsed ||
                    columnExpression.Comments.Count != 0)
                {
                    columnName = null;
                    return false;
                }

                // Copies ColumnNamesQualified into a list so the first qualified name can be taken
                // by index.
                columnName = new List<QualifiedName>(columnExpression.ColumnNamesQualified)[0];
                return true;
            }
            catch (ExpressionException)
            {
                columnName = null;
                return false;
            }
        }

        internal bool TryGetColumnSearchExpression(out string tableName, out string searchExpression)
        {
            return TryGetColumnSearchExpression(Expression, out tableName, out searchExpression);
        }

        /// <summary>
        /// Parses by hand the exact text shape that CreateColumnSearchExpression builds. Inside a
        /// bracketed name, "]]" reads as one ']' and a single ']' closes the name. Inside the
        /// quoted search text, a doubled quote reads as one quote and a single quote closes it. For
        /// example, $map("[T].$esc($csearch([T],"ab"))",",") yields table T and search ab. The out
        /// values can be partly filled even when the method returns false.
        /// </summary>
        internal static bool TryGetColumnSearchExpression(string expr, out string tableName, out string searchExpression)
        {
            tableName = null;
            searchExpression = null;
            // Null input fails at once. The fixed prefix is compared ignoring case, and the "[" it
            // ends with opens the first table name.
            if (expr == null || !expr.StartsWith("$map(\"[", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            expr = expr.Substring(7);
            bool wasBrace = false;
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (var c in expr)
            {
                i++;
                // A ']' is held back until the next character shows whether it is an escaped pair
                // or the closing bracket.
                if (c == ']')
                {
                    if (wasBrace)
                    {
                        wasBrace = false;
                        sb.Append(c);
                    }
                    else
                    {
                        wasBrace = true;
                    }
                }
                else
                {
                    if (wasBrace)
                    {
                        // The character after a closing ']' ends the loop and is counted in i, so
                        // i - 1 points at it.
                        break;
                    }

                    sb.Append(c);
                }
            }
            tableName = sb.ToString();
            // i is 0 only when nothing follows the prefix. If the text ends without a closing
            // bracket, the later StartsWith check fails instead.
            if (i == 0)
            {
                return false;
            }

            // For table T, the loop stops on the '.' with i = 3, so Substring(2) keeps
            // ".$esc(...".
            expr = expr.Substring(i - 1);
            if (!expr.StartsWith(".$esc($csearch([", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // 16 is the length of the ".$esc($csearch([" token just checked.
            expr = expr.Substring(16);
            wasBrace = false;
            sb = new StringBuilder();
            i = 0;
            foreach (var c in expr)
            {
                i++;
                if (c == ']')
                {
                    if (wasBrace)
                    {
                        wasBrace = false;
                        sb.Append(c);
                    }
                    else
                    {
                        wasBrace = true;
                    }
                }
                else
                {
                    if (wasBrace)
                    {
                        break;
                    }

                    sb.Append(c);
                }
            }
            // Both table names must be identical under an ordinal, case-sensitive comparison,
            // although the fixed tokens are compared ignoring case.
            if (tableName != sb.ToString())
            {
                return false;
            }

            if (i == 0)
            {
                return false;
            }

            expr = expr.Substring(i - 1);
            if (!expr.StartsWith(",\"", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Skips the comma and the opening quote of the search literal.
            expr = expr.Substring(2);
            bool wasQuote = false;
            StringBuilder sb2 = new StringBuilder();
            i = 0;
            foreach (var c in expr)
            {
                i++;
                // Quotes follow the same hold-back rule as brackets: a doubled quote is kept as
                // one quote, and a single quote ends the literal.
                if (c == '"')
                {
                    if (wasQuote)
                    {
                        wasQuote = false;
                        sb2.Append(c);
                    }
                    else
                    {
                        wasQuote = true;
                    }
                }
                else
                {
                    if (wasQuote)
                    {
                        break;
                    }

                    sb2.Append(c);
                }
            }
            // Assigned before the remaining checks, so a later false return can still leave
            // searchExpression set.
            searchExpression = sb2.ToString();

            if (i == 0)
            {
                return false;
            }

            expr = expr.Substring(i - 1);
            // The whole remainder must be exactly this closing sequence. Any trailing text, such
            // as extra spaces, makes the match fail.
            if (!expr.Equals("))\",\",\")", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The escaped table name is inserted twice, once before $esc and once inside $csearch.
        /// TryGetColumnSearchExpression requires the two copies to be identical.
        /// </summary>
        internal static string CreateColumnSearchExpression(string tableName, string searchExpression)
        {
            return Localization.FormatInvariant("$map(\"{0}.$esc($csearch({0},{1}))\",\",\")",
                ExpressionUtilities.EscapeIdentifier(tableName), ExpressionUtilities.EscapeStringLiteral(searchExpression));
        }

        internal bool TryGetSimpleColumnNames(out IList<QualifiedName> columnNames)
        {
            return DataFunctionInput.TryGetSimpleColumnNames(this.Context.GetService<DataManager>(), this.Expression, out columnNames);
        }

        /// <summary>
        /// Every item in the list must pass the same test used for a single simple column, and one
        /// failing item rejects the whole list. If the list has no items, the loop never runs and
        /// the result is true with an empty list.
        /// </summary>
        internal static bool TryGetSimpleColumnNames(DataManager dataManager, string expression, out IList<QualifiedName> columnNames)
        {
            try
            {
                var expressions = ColumnExpressionList.Create(expression, dataManager);
                var queriedTableColumnNameInfos = new List<QualifiedName>();

                foreach (var columnExpression in expressions)
                {
                    if (!columnExpression.IsValid ||
                        !columnExpression.IsSimpleColumn ||
                        columnExpression.IsPreprocessorEntitiesUsed ||
                        columnExpression.Comments.Count != 0)
                    {
                        columnNames = null;
                        return false;
                    }

                    // Qualified names from all items are kept in order and not de-duplicated.
                    queriedTableColumnNameInfos.AddRange(columnExpression.ColumnNamesQualified);
                }

                columnNames = queriedTableColumnNameInfos;
                return true;
            }
            catch (ExpressionException)
            {
                columnNames = null;
                return false;
            }
        }

        internal bool TryGetSimpleColumnPropertyName(out QualifiedName columnName, out string propertyName)
        {
            var dataManager = this.Context.GetService<DataManager>();
            return ExpressionUtilities.TryGetSimpleColumnPropertyName(Expression, dataManager, out columnName, out propertyName);
        }

        /// <summary>
        /// The instance and static forms both forward to ExpressionUtilities; only the order of the
        /// arguments differs.
        /// </summary>
        internal static bool TryGetSimpleColumnPropertyName(DataManager dataManager, string expression, out QualifiedName columnName, out string propertyName)
        {
            return ExpressionUtilities.TryGetSimpleColumnPropertyName(expression, dataManager, out columnName, out propertyName);
        }

        internal bool TryGetSimpleDocumentPropertyName(out string propertyName)
        {
            return DataFunctionInput.TryGetSimpleDocumentPropertyName(this.Context.GetService<DataManager>(), this.Expression, out propertyName);
        }

        /// <summary>
        /// Requires exactly one valid item and then lets the parsed item decide whether it is a
        /// plain document property reference.
        /// </summary>
        internal static bool TryGetSimpleDocumentPropertyName(DataManager dataManager, string expression, out string propertyName)
        {
            try
            {
                var expressions = ColumnExpressionList.Create(expression, dataManager);

                if (expressions.Count != 1)
                {
                    propertyName = null;
                    return false;
                }

                ColumnExpressionParsed columnExpression = expressions[0];

                if (!columnExpression.IsValid)
                {
                    propertyName = null;
                    return false;
                }

                return columnExpression.TryGetSimpleDocumentPropertyName(out propertyName);
            }
            catch (ExpressionException)
            {
                propertyName = null;
                return false;
            }
        }

        internal bool TryGetSimpleTablePropertyName(out string tableName, out string propertyName)
        {
            return DataFunctionInput.TryGetSimpleTablePropertyName(this.Context.GetService<DataManager>(), this.Expression, out tableName, out propertyName);
        }

        /// <summary>
        /// Forwards to ExpressionUtilities with the arguments reordered.
        /// </summary>
        internal static bool TryGetSimpleTablePropertyName(DataManager dataManager, string expression, out string tableName, out string propertyName)
        {
            return ExpressionUtilities.TryGetSimpleTablePropertyName(expression, dataManager, out tableName, out propertyName);

        }

        /// <summary>
        /// Verify that we are dealing with one table and one table property.
        /// Do not allow IncludeActiveFiltering outside [...] or additional information in expression Expression
        /// </summary>
        /// <param name="tableName">Returned table name</param>
        /// <param name="propertyName">Returned property name</param>
        internal bool TryGetSingleTablePropertyNameWithoutValidCheck(out string tableName, out string propertyName)
        {
            return DataFunctionInput.TryGetSingleTablePropertyNameWithoutValidCheck(this.Context.GetService<DataManager>(), this.Expression, out tableName, out propertyName);
        }

        /// <summary>
        /// Forwards to ExpressionUtilities with the arguments reordered.
        /// </summary>
        internal static bool TryGetSingleTablePropertyNameWithoutValidCheck(DataManager dataManager, string expression, out string tableName, out string propertyName)
        {
            return ExpressionUtilities.TryGetSingleTablePropertyNameWithoutValidCheck(expression, dataManager, out tableName, out propertyName);
        }

        /// <summary>
        /// Verify that we are dealing with simple literal and get stored value.
        /// Do not allow IncludeActiveFiltering outside [...] or additional information in expression Expression
        /// </summary>
        /// <param name="value">Returned value</param>
        /// <returns>True if this is a constant literal expression</returns>
        internal bool TryGetValue(out DataValue value)
        {
            return DataFunctionInput.TryGetValue(this.Context.GetService<DataManager>(), this.Expression, out value);
        }

        /// <summary>
        /// Succeeds only for a single valid literal item with no preprocessor entities. The value's
        /// data type comes from type-checking the item, using the method registry, property
        /// registry and session of the data manager's context.
        /// </summary>
        internal static bool TryGetValue(DataManager dataManager, string expression, out DataValue value)
        {
            try
            {
                var expressions = ColumnExpressionList.Create(expression, dataManager);

                if (expressions.Count != 1)
                {
                    value = null;
                    return false;
                }

                ColumnExpressionParsed columnExpression = expressions[0];

                //The expression could contain an RCodeFunction or IronPythonReference so we need to check for that
                if (!columnExpression.IsValid || !columnExpression.IsLiteral || columnExpression.IsPreprocessorEntitiesUsed)
                {
                    value = null;
                    return false;
                }


                // The raw literal value is paired below with the checked return type, so the
                // DataValue carries the type the expression engine assigns to the literal.
                var modelValue = columnExpression.GetLiteralValue();
                var registry = dataManager.Context.GetService<GlobalMethodRegistry>();
                var cxxSession = dataManager.Context.GetService<CxxSession>();

                var dataType = columnExpression.GetExpressionReturnType(new QualifiedTypeCheckContext(registry,
                    dataManager.Properties, cxxSession), "Dummy", out var _);
                value = DataValue.Create(dataType, modelValue);
                return true;
            }
            catch (ExpressionException)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Mirrors the serialization constructor. The implementation is always written, while the
        /// input type is written only when persisting at version 52 or later, because older formats
        /// have no entry for it.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.impl);
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(52, 0))
            {
                this.SerializeProperty(info, context, this.inputType);
            }
        }
    }
}
