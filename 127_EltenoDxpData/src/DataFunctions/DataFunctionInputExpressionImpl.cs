/*
 * Computes the value of a data function input from an expression over a data table. The input can
 * also carry an optional grouping expression, a set of markings or filterings, an active-filtering
 * flag, a row count limit and a distinct flag; all of them are stored as read-only document
 * properties and persisted with the document. CreateQuery does the central work. It checks the
 * parsed expressions, combines the selections into one filter, writes the text of a CREATE VIEW
 * query with optional WHERE, DISTINCT, GROUP BY and ORDER BY clauses, and type checks that query.
 * GetInput runs the query on one of three paths (the latest streaming snapshot, an external
 * source, or the internal data engine) and returns a reader. Validate, DependsOnStreamingData,
 * GetColumnOrigins and the streaming initializer also call CreateQuery, each with its own
 * DisposableCollection, and keep only the outputs they need.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataFunctions {
    /// <summary>
    /// The persistence version 56.0 and the added GroupingExpression field must agree with the 56.0
    /// checks in the deserializing constructor and in GetObjectData, which read and write that
    /// field only from that version on.
    /// </summary>
    [Serializable, PersistenceVersion(56, 0), PersistenceCompatibilityFieldAdded(56, 0, "GroupingExpression", typeof(ManagedExpression))]
    internal sealed class DataFunctionInputExpressionImpl : DataFunctionInputImpl {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DataFunctionInputExpressionImpl));

        /// <summary>
        /// Builds the alias of the helper column for the grouping expression at the given index, so
        /// index 2 gives "__INTERNAL_G_2". CreateQuery uses the same name in the inner select, the
        /// outer select, GROUP BY and ORDER BY, so all of them must come from this one method.
        /// </summary>
        internal static string GroupByColumnName(int logicalColumnIndex) {
            return "__INTERNAL_G_" + logicalColumnIndex;
        }

        /// <summary>
        /// Adds no names of its own; StreamingData and AnyInputChanged, used further down through
        /// this class, come from the base property names.
        /// </summary>
        public new abstract class PropertyNames : DataFunctionInputImpl.PropertyNames {
            protected PropertyNames() {
            }
        }

        /// <summary>
        /// These names are the keys for both the document properties and the serialized fields, so
        /// renaming one changes which field older documents are read from.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
            protected PrivatePropertyNames() {
            }

            /// <summary>
            /// This defines the property name for the Expression property.
            /// </summary>
            public static readonly PropertyName Expression = CreatePropertyName("Expression");
            /// <summary>
            /// This defines the property name for the GroupingExpression property.
            /// </summary>
            public static readonly PropertyName GroupingExpression = CreatePropertyName("GroupingExpression");
            /// <summary>
            /// This defines the property name for the Selections property.
            /// </summary>
            public static readonly PropertyName Selections = CreatePropertyName("Selections");
            /// <summary>
            /// This defines the property name for the IncludeActiveFiltering property.
            /// </summary>
            public static readonly PropertyName IncludeActiveFiltering = CreatePropertyName("IncludeActiveFiltering");
            /// <summary>
            /// This defines the property name for the RowCountLimit property.
            /// </summary>
            public static readonly PropertyName RowCountLimit = CreatePropertyName("RowCountLimit");
            /// <summary>
            /// This defines the property name for the Distinct property.
            /// </summary>
            public static readonly PropertyName Distinct = CreatePropertyName("Distinct");
        }

        /// <summary>
        /// Wraps the input text together with the table it was bound to; it also supplies the
        /// preprocessed text, the name mapper and the mapper references.
        /// </summary>
        private readonly ManagedExpression expression;
        /// <summary>
        /// Holds an empty expression when there is no grouping; CreateQuery then treats it as no
        /// grouping expressions at all.
        /// </summary>
        private readonly ManagedExpression groupingExpression;
        /// <summary>
        /// Ordered cross references to the selections; UpdateNameMapper turns each one into a
        /// selection reference that CreateQuery combines into a WHERE filter.
        /// </summary>
        private readonly UndoableCrossReferenceList<DataSelection> selections;
        private readonly bool includeActiveFiltering;
        /// <summary>
        /// Only values above zero limit the rows; zero or a negative value means no limit (see
        /// HasRowCountLimit).
        /// </summary>
        private readonly int rowCountLimit;
        private readonly bool distinct;
        /// <summary>
        /// Runtime property that holds the latest view streamed from a continuously streaming
        /// table; it stays null until the first data arrives.
        /// </summary>
        private readonly StreamingProperty<ViewHandle, DataFunctionInputExpressionImpl> inputData;
        /// <summary>
        /// Compatibility item key that marks documents persisted before version 53.0, so
        /// ResolveCompatibility can schedule Pre53CompatibilityCallback.
        /// </summary>
        private const string IsLessThan530 = "Less Than 53.0";

        public DataFunctionInputExpressionImpl(string expression, string groupingExpression, bool includeActiveFiltering, int rowCountLimit, bool distinct,
            IEnumerable<DataSelection> selections, DataTable dataTable) {
            Robustness.ValidateArgumentNotNull("expression", expression);
            Robustness.ValidateArgumentNotNull("groupingExpression", groupingExpression);
            Robustness.ValidateArgumentNotNull("selections", selections);
            // An empty grouping string means no grouping, so distinct is allowed with it; a
            // non-empty grouping together with distinct is rejected.
            Robustness.Validate(string.IsNullOrEmpty(groupingExpression) || !distinct, "Distinct and grouping expressions cannot be used together.");

            if (Log.IsDebugEnabled) {
                Log.DebugFormat("Creating function input with expression: '{0}'.", expression);

                if (!string.IsNullOrEmpty(groupingExpression)) {
                    Log.DebugFormat("Grouping expression: '{0}'.", groupingExpression);
                }

                if (includeActiveFiltering) {
                    Log.Debug("Active filtering is included.");
                }

                if (distinct) {
                    Log.Debug("Using Distinct.");
                }

                // Zero is the "no limit" value, so only other values are logged.
                if (rowCountLimit != 0) {
                    Log.DebugFormat("Using row count limit: '{0}'.", rowCountLimit);
                }

                // The sequence may contain null entries; this loop only logs them and adds nothing
                // of its own.
                foreach (DataSelection selection in selections) {
                    if (selection != null) {
                        Log.DebugFormat("Using selection '{0}'.", selection.Name);
                    } else {
                        Log.Debug("Null selection.");
                    }
                }
            }

            // Both expressions are bound to the same dataTable, which becomes their TableReference
            // unless the expression itself names another table.
            CreateReadOnlyProperty(PrivatePropertyNames.Expression, new ManagedExpression(expression, dataTable), out this.expression);
            CreateReadOnlyProperty(PrivatePropertyNames.GroupingExpression, new ManagedExpression(groupingExpression, dataTable), out this.groupingExpression);
            CreateReadOnlyProperty(PrivatePropertyNames.IncludeActiveFiltering, includeActiveFiltering, out this.includeActiveFiltering);
            CreateReadOnlyProperty(PrivatePropertyNames.RowCountLimit, rowCountLimit, out this.rowCountLimit);
            CreateReadOnlyProperty(PrivatePropertyNames.Distinct, distinct, out this.distinct);
            // The selections property is created empty and filled afterwards, unlike the read-only
            // properties that take their value when they are created.
            CreateProperty(PrivatePropertyNames.Selections, out this.selections);
            this.selections.AddRange(selections);
            // Both constructors end by setting up the streaming property, so inputData is set on
            // every instance whether it was built new or read from a document.
            InitializeRuntimeProperties(out inputData);
        }

        public DataFunctionInputExpressionImpl(SerializationInfo info, StreamingContext context) : base(info, context) {
            // The persisted version decides below which fields exist in the stream and whether a
            // compatibility item is recorded.
            PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(DataFunctionInputExpressionImpl));
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Expression, out expression);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.IncludeActiveFiltering, out includeActiveFiltering);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowCountLimit, out rowCountLimit);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Distinct, out distinct);
            // Documents older than 53.0 get a compatibility item, so that ResolveCompatibility can
            // later rebind the expression to its table.
            if (persistedVersion.IsLessThan(53, 0)) {
                AddCompatibilityItem(context, IsLessThan530, true);
            }
            DeserializeProperty(info, context, PrivatePropertyNames.Selections, out selections);
            // Documents older than 56.0 have no grouping field, so an empty grouping expression is
            // created, which has the same meaning as no grouping.
            if (persistedVersion.IsLessThan(56, 0)) {
                CreateReadOnlyProperty(PrivatePropertyNames.GroupingExpression, new ManagedExpression(string.Empty), out groupingExpression);
            } else {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GroupingExpression, out groupingExpression);
            }

            InitializeRuntimeProperties(out inputData);
        }

        /// <summary>
        /// Gets the expression to use when calculating the input.
        /// </summary>
        public string Expression {
            // Returns the text as entered, not the preprocessed text that CreateQuery parses.
            get { return expression.InputExpression; }
        }

        /// <summary>
        /// Gets the managed expression to use when retrieving the input.
        /// </summary>
        public ManagedExpression ManagedExpression {
            get { return expression; }
        }

        /// <summary>
        /// Empty when the input has no grouping.
        /// </summary>
        public string GroupingExpression {
            get { return groupingExpression.InputExpression; }
        }

        public ManagedExpression ManagedGroupingExpression {
            get { return groupingExpression; }
        }

        /// <summary>
        /// Gets an ordered list of selections used to filter the input.
        /// </summary>
        public IList<DataSelection> Selections {
            get { return selections.AsReadOnly(); }
        }

        /// <summary>
        /// Only the selection references that UpdateNameMapper added to the name mapper;
        /// CreateQuery and AddDataHistory read these rather than the Selections list.
        /// </summary>
        private IEnumerable<SelectionMapperReference> SelectionMapperReferences {
            get { return GenericNameMapper.Values.OfType<SelectionMapperReference>(); }
        }

        public bool IncludeActiveFiltering {
            get { return includeActiveFiltering; }
        }

        public bool UseDistinct {
            get { return distinct; }
        }

        /// <summary>
        /// Positive values only, so a limit of 0 or a negative value never triggers the row check
        /// in GetInput.
        /// </summary>
        public bool HasRowCountLimit {
            get { return (RowCountLimit > 0); }
        }

        public int RowCountLimit {
            get { return rowCountLimit; }
        }

        /// <summary>
        /// Only the main expression's references are reported; the grouping expression's are not
        /// included here.
        /// </summary>
        internal override IEnumerable<MapperReference> MapperReferences {
            get { return expression.MapperReferences; }
        }

        /// <summary>
        /// Comes from the main expression alone; CreateQuery falls back to the grouping
        /// expression's table only when this is null.
        /// </summary>
        internal override DataTable TableReference {
            get { return expression.TableReference; }
        }

        internal NameMapper NameMapper {
            get { return expression.NameMapper; }
        }

        /// <summary>
        /// True only while a continuously streaming table has not yet delivered its first snapshot;
        /// for all other tables nothing is waited for.
        /// </summary>
        internal override bool IsAwaitingStreamingData {
            get {
                if (expression.TableReference == null || !expression.TableReference.IsContinuousStreaming) {
                    return false;
                }

                return inputData.Value == null;
            }
        }

        /// <inheritdoc />
        public override void AddToHashValue(HashValueBuilder hashValueBuilder) {
            // The hash combines the settings, the selection names, the expression text, a time
            // part and the columns of the current streaming snapshot.
            hashValueBuilder.Add(IncludeActiveFiltering);
            hashValueBuilder.Add(RowCountLimit);
            hashValueBuilder.Add(UseDistinct);

            foreach (DataSelection selection in Selections) {
                hashValueBuilder.Add(selection.Name);
            }

            // As we want to markup references whenever e.g. "now()" is passed as the input.
            hashValueBuilder.Add(Expression);
            // For an expression using now() the current time is added, so the hash differs on
            // every call; for today() only the date is added, so it changes once a day; all other
            // expressions add the fixed DateTime(0), which keeps the hash stable.
            if (ExpressionUtilities.ContainsDateTimeNowMethod(Expression)) {
                hashValueBuilder.Add(DateTime.Now);
            } else if (ExpressionUtilities.ContainsTodayMethod(Expression)) {
                hashValueBuilder.Add(DateTime.Now.Date);
            } else {
                hashValueBuilder.Add(new DateTime(0));
            }

            // Read into a local once, so the loop walks a single snapshot even if the streaming
            // property gets a new value meanwhile.
            var inputDataSnapshot = inputData.Value;
            if (inputDataSnapshot != null) {
                for (int i = 0; i < inputDataSnapshot.ColumnCount; i++) {
                    // Each column of the snapshot is wrapped in a CachedDataColumn before it is
                    // hashed.
                    hashValueBuilder.Add((IDataColumn)new CachedDataColumn(inputDataSnapshot.GetColumn(i)));
                }
            }
        }

        /// <summary>
        /// Writes a readable description of this input into the history entry: the input kind with
        /// its parsed parts, the expression text, the limiting selections, distinct and the row
        /// limit.
        /// </summary>
        internal override void AddDataHistory(DataHistoryBuilder inputEntry, DataFunctionInputType inputType) {
            DataManager data = Context.GetService<DataManager>();
            
            // The None kind has no label, so no handler-type detail is written for it.
            if (inputType != DataFunctionInputType.None) {
                inputEntry.AddDetail(Resources.DataTableHistory_InputHandlerType, DataFunctionInput.GetInputTypeLabel(inputType));
            }

            switch (inputType) {
                case DataFunctionInputType.ColumnProperty: {
                    QualifiedName columnName;
                    string propertyName;
                    // Details for each kind are added only when the expression has the simple
                    // shape that kind expects; otherwise only the common details further down are
                    // written.
                    if (DataFunctionInput.TryGetSimpleColumnPropertyName(data, Expression, out columnName, out propertyName)) {
                        inputEntry.AddDetail(Resources.DataTableHistory_DataTable, columnName.TableName);
                        inputEntry.AddDetail(Resources.DataTableHistory_Column, columnName.Name);
                        inputEntry.AddDetail(Resources.DataTableHistory_Property, propertyName);
                    }
                }
                break;

                case DataFunctionInputType.DataTableProperty: {
                    string tableName;
                    string propertyName;
                    if (DataFunctionInput.TryGetSingleTablePropertyNameWithoutValidCheck(data, Expression, out tableName, out propertyName)) {
                        inputEntry.AddDetail(Resources.DataTableHistory_DataTable, tableName);
                        inputEntry.AddDetail(Resources.DataTableHistory_Property, propertyName);
                    }
                }
                break;

                case DataFunctionInputType.DocumentProperty: {
                    string propertyName;
                    if (DataFunctionInput.TryGetSimpleDocumentPropertyName(data, Expression, out propertyName)) {
                        inputEntry.AddDetail(Resources.DataTableHistory_Property, propertyName);
                    }
                }
                break;

                case DataFunctionInputType.Column: {
                    IList<QualifiedName> columnNames;
                    if (DataFunctionInput.TryGetSimpleColumnNames(data, Expression, out columnNames)) {
                        // A single-column input records the table and name of the first parsed
                        // column.
                        inputEntry.AddDetail(Resources.DataTableHistory_DataTable, columnNames.First().TableName);
                        inputEntry.AddDetail(Resources.DataTableHistory_Column, columnNames.First().Name);
                    }
                }
                break;

                case DataFunctionInputType.Columns: {
                    IList<QualifiedName> columnNames;
                    if (DataFunctionInput.TryGetSimpleColumnNames(data, Expression, out columnNames)) {
                        inputEntry.AddDetail(Resources.DataTableHistory_DataTable, columnNames.First().TableName);
                        // The table comes from the first column, and every column name is listed.
                        inputEntry.AddDetail(Resources.DataTableHistory_Columns, new ImmutableList<string>(columnNames.Select(cn => cn.Name)));
                    }
                }
                break;

                case DataFunctionInputType.ColumnSearch: {
                    string tableName, expressionString;
                    if (DataFunctionInput.TryGetColumnSearchExpression(Expression, out tableName, out expressionString)) {
                        inputEntry.AddDetail(Resources.DataTableHistory_DataTable, tableName);
                        inputEntry.AddDetail(Resources.DataTableHistory_SearchExpression, expressionString);
                    }
                }
                break;

                case DataFunctionInputType.Table: {
                    string tableName, expressionString;
                    // The Table kind uses the column-search parser but records only the table
                    // name.
                    if (DataFunctionInput.TryGetColumnSearchExpression(Expression, out tableName, out expressionString)) {
                        inputEntry.AddDetail(Resources.DataTableHistory_DataTable, tableName);
                    }
                }
                break;
            }

            inputEntry.AddDetail(Resources.DataTableHistory_InputExpression, expression.InputExpression);

            // The preprocessed text is added as a second detail only when it differs from the
            // entered text by ordinal comparison.
            if (expression.InputExpression.EqualsOrdinal(expression.PreProcessedExpression) == false) {
                inputEntry.AddDetail(Resources.DataTableHistory_ResultingExpression, expression.PreProcessedExpression);
            }

            // Active filtering is listed first, then each selection reference, with the
            // unknown-selection label for references whose selection did not resolve.
            if (SelectionMapperReferences.Any() || IncludeActiveFiltering) {
                ImmutableListBuilder<string> selectionList = new ImmutableListBuilder<string>();

                if (IncludeActiveFiltering) {
                    selectionList.Add(Resources.DataTableHistory_ActiveFilteringScheme);
                }

                foreach (SelectionMapperReference selection in SelectionMapperReferences) {
                    selectionList.Add(selection.Selection != null ? selection.Selection.Name : Resources.DataTableHistory_UnknownSelection);
                }

                inputEntry.AddDetail(Resources.DataTableHistory_DataLimitedBy, selectionList.Build());
            }

            if (UseDistinct) {
                inputEntry.AddDetail(Resources.DataTableHistory_InputUseDistinct, Resources.Yes);
            }

            if (HasRowCountLimit) {
                // For example, a limit of 500 is written as "500".
                inputEntry.AddDetail(Resources.DataTableHistory_InputLimitedToMaximumRows, Localization.Format("{0}", RowCountLimit));
            }
        }

        /// <summary>
        /// Subscribing starts the streaming property, which calls CreateInputDataStreamer to set up
        /// the stream.
        /// </summary>
        internal override StreamingSubscriptionHandle SubscribeToStreamingData() {
            return inputData.Subscribe();
        }

        /// <summary>
        /// Runs CreateQuery only to get its status; the query and the other outputs are discarded,
        /// and the using block disposes anything created while the query was built.
        /// </summary>
        internal ExecutionStatus Validate(InputParameter inputParameter, bool mangleColumnNames,
            Func<InputParameter, ExecutionStatusCode, Exception, object[], ExecutionStatus> executionStatusCreator, DataManager dataManager, bool disallowOverExpressions) {
            MetadataBuilder builder = MetadataBuilder.Create(dataManager);

            using (var toDispose = new DisposableCollection()) {
                CreateViewExpressionTypeChecked query;
                DataTable tableReference;
                int realColumnCount;
                bool isOneArbitraryRowInternalDataEngineQuery;

                ExecutionStatus status = CreateQuery(inputParameter, mangleColumnNames, executionStatusCreator, toDispose, builder, disallowOverExpressions,
                    out query, out tableReference, out realColumnCount, out isOneArbitraryRowInternalDataEngineQuery);

                return status;
            }
        }

        /// <summary>
        /// Builds and type checks the CREATE VIEW query for this input. It returns a valid status
        /// with query set, or the status from HandleInvalidInputArgument on the first failed check,
        /// which is null when executionStatusCreator is null. Resources created for the query go
        /// into toDispose, and extra columns go into metadataBuilder, both of which the caller must
        /// keep until it is done with the query.
        /// </summary>
        private ExecutionStatus CreateQuery(InputParameter inputArgument, bool mangleNames,
            Func<InputParameter, ExecutionStatusCode, Exception, object[], ExecutionStatus> executionStatusCreator,
            DisposableCollection toDispose, MetadataBuilder metadataBuilder,
            bool disallowOverExpressions,
            out CreateViewExpressionTypeChecked query, out DataTable tableReference, out int realColumnCount, out bool isOneArbitraryRowInternalDataEngineQuery) {
            // The outputs are set at the start so that every early return leaves them defined.
            query = null;
            tableReference = null;
            isOneArbitraryRowInternalDataEngineQuery = false;

            DataManager dataManager = Context.GetService<DataManager>();
            CxxSession cxxSession = Context.GetService<CxxSession>();

            if (Log.IsDebugEnabled) {
                Log.DebugFormat("Calculating input for expression '{0}'.", expression.PreProcessedExpression);
            }

            // A selection reference whose Selection is null could not be resolved; even one such
            // reference fails the input, and the count is passed as the message argument.
            uint invalidMarkingOrFilteringCount = 0;
            foreach (SelectionMapperReference reference in SelectionMapperReferences) {
                if (reference.Selection == null) {
                    invalidMarkingOrFilteringCount++;
                }
            }

            if (invalidMarkingOrFilteringCount > 0) {
                realColumnCount = 0;
                return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.CouldNotFindMarkingOrFiltering,
                    null, invalidMarkingOrFilteringCount);
            }

            // The main expression's table is the primary source; the grouping table is kept as a
            // fallback for when the main expression has none.
            tableReference = expression.TableReference;
            DataTable groupingTableReference = groupingExpression.TableReference;

            // realColumnCount is the number of user-facing columns. The outer select adds one
            // helper column per grouping expression after them, so with 2 input expressions and 1
            // grouping expression the view has 3 columns and callers keep the first 2.
            var inputExpressions = ColumnExpressionList.Create(expression.PreProcessedExpression, dataManager).ToList();
            realColumnCount = inputExpressions.Count;

            // An empty grouping string yields an empty list here, not an invalid expression.
            var groupingExpressions = ColumnExpressionList.CreateWithEmptyAsNoExpressions(groupingExpression.PreProcessedExpression, dataManager).ToList();

            // Verify expressions.
            var names = new HashSet<string>();

            // Checks each parsed expression in turn and stops at the first problem. A valid
            // expression must have no plot-only parts and, when disallowOverExpressions is set, no
            // OVER method, and its table names are collected into names. An invalid expression
            // gets a dedicated status when it is empty and the input used $csearch, and a parse
            // error otherwise.
            ExecutionStatus VerifyExpressions(string inputExpression, IEnumerable<ColumnExpressionParsed> expressions) {
                foreach (ColumnExpressionParsed columnExpression in expressions) {
                    if (columnExpression.IsValid) {
                        try {
                            columnExpression.ValidateNoPlotExpressionParts();
                        } catch (ExpressionParseException parseException) {
                            return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.ArgumentCouldNotBeParsedCorrectly, parseException);
                        }

                        if (disallowOverExpressions && columnExpression.HasOverMethod) {
                            return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.OverExpressionsNotAllowed, null);
                        }

                        names.AddRange(columnExpression.TableNames);
                    } else {
                        if (columnExpression.ParseException is ExpressionEmptyException && inputExpression != null &&
                            inputExpression.IndexOf("$csearch", StringComparison.Ordinal) > -1) {
                            return HandleInvalidInputArgument(executionStatusCreator, inputArgument,
                                ExecutionStatusCode.EmptyExpressionProbablyDueToNoMatchingCSearchColumns, columnExpression.ParseException);
                        }

                        return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.ArgumentCouldNotBeParsedCorrectly,
                            columnExpression.ParseException);
                    }
                }

                return ExecutionStatus.ValidInput();
            }

            // The main expression is checked before the grouping expression, and a null status
            // also counts as failure, because HandleInvalidInputArgument returns null when no
            // creator was given.
            ExecutionStatus expressionValidationStatus = VerifyExpressions(expression.InputExpression, inputExpressions);
            if (expressionValidationStatus == null || !expressionValidationStatus.IsValid) {
                return expressionValidationStatus;
            }
            ExecutionStatus groupingExpressionValidationStatus = VerifyExpressions(groupingExpression.InputExpression, groupingExpressions);
            if (groupingExpressionValidationStatus == null || !groupingExpressionValidationStatus.IsValid) {
                return groupingExpressionValidationStatus;
            }

            // names has gathered the tables of both expressions, so referring to two different
            // tables across input and grouping also fails here, and the names are passed as
            // message arguments.
            if (names.Count > 1) {
                return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.ArgumentHasReferencesToMultipleTables, null,
                    names.ToArray());
            }

            // For example, an input that uses only constants but groups by a column takes its
            // table from the grouping expression.
            if (tableReference == null) {
                tableReference = groupingTableReference;
            }

            // All selection references are combined with And into one selection on the source
            // table; reference.Selection cannot be null here, because the count check above would
            // already have returned.
            Selection selection = null;
            foreach (var mapperReference in GenericNameMapper.Values) {
                var reference = mapperReference as SelectionMapperReference;
                if (reference != null) {
                    // Without a table, a selection cannot be applied, so it is skipped with a
                    // debug message.
                    if (tableReference == null) {
                        if (inputArgument != null && Log.IsDebugEnabled) {
                            Log.DebugFormat("Selection referenced but no table reference in input argument '{0}'.", inputArgument.Name);
                        }
                        continue;
                    } else {
                        Selection current = reference.Selection.GetSelection2(tableReference);
                        selection = (selection == null) ? current : selection.And(current);
                    }
                }
            }

            if (inputArgument != null) {
                // Value and Column parameters take exactly one column, so any other expression
                // count fails with that count as the message argument.
                if (inputArgument.ParameterType == ParameterType.Value || inputArgument.ParameterType == ParameterType.Column) {
                    if (inputExpressions.Count != 1) {
                        return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.ExpectedOneExpression, null,
                            inputExpressions.Count);
                    }
                }
            }

            DataPropertyRegistry propertyRegistry = dataManager.Properties;
            GlobalMethodRegistry globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
            // The type-check context resolves tables, methods and properties for every expression
            // parsed in the rest of this method.
            QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, cxxSession);
            if (tableReference != null) {
                typeCheckContext.Add(tableReference.TableGroup);
                // A data view is added on its own as well as through its table group.
                if (tableReference is DataView) {
                    // Attach dummy node below view
                    typeCheckContext.Add(tableReference);
                }
            } else {
                // Without a table, names are resolved through the name mappers of both
                // expressions.
                typeCheckContext.Add(expression.NameMapper, null);
                typeCheckContext.Add(groupingExpression.NameMapper, null);
            }

            // Without a table, a new GUID-based name is used for each call, so two calls never
            // share a dummy table name.
            string tableName = tableReference?.Name ?? "__DummyTable__" + Guid.NewGuid();
            // True only when there is a table and no input or grouping expression refers to
            // anything but properties; such a query is later run on a one-row dummy view.
            bool allColumnsInProperties = tableReference != null;
            if (allColumnsInProperties) {
                foreach (var pe in inputExpressions.Concat(groupingExpressions)) {
                    if (pe.HasColumnsOutsideProperties) {
                        allColumnsInProperties = false;
                        break;
                    }
                }
            }

            // One generator is used for all input expressions, so two expressions with the same
            // alias end up with distinct column names.
            UniqueNameGenerator uniqueNameGenerator = new UniqueNameGenerator();
            var allResultsAreAggregated = true;

            for (int expressionIndex = 0; expressionIndex < inputExpressions.Count; expressionIndex++) {
                ColumnExpressionParsed parsedExpression = inputExpressions[expressionIndex];
                ColumnExpressionTypeChecked expr;
                try {
                    expr = parsedExpression.CreateTypecheckedExpression(typeCheckContext, tableName);
                    // Stays true only if every input expression keeps all its columns inside
                    // aggregation methods; a single non-aggregated column makes it false.
                    allResultsAreAggregated &= expr.AllColumnsInsideAggregationMethods();
                } catch (ExpressionException e) {
                    return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.ArgumentCouldNotBeTypeChecked, e);
                }

                DataType exprReturnType = expr.ReturnType.DataType;
                // When the parameter does not accept the expression's type, the first type the
                // value can be cast to without precision loss that the parameter accepts is used,
                // with String as the fallback; if neither exists, the status lists the actual type
                // first and then every allowed type.
                if (inputArgument != null && !inputArgument.IsAllowedDataType(exprReturnType)) {
                    DataType dt = exprReturnType.CastsWithoutPrecisionLossExceptSelf.FirstOrDefault(inputArgument.IsAllowedDataType);
                    if (dt == null && inputArgument.IsAllowedDataType(DataType.String)) {
                        // Fall back to casting to string if allowed for this argument
                        dt = DataType.String;
                    }
                    if (dt == null) {
                        var actualAndAllowedTypes = new List<string>(inputArgument.AllowedDataTypes.Count + 1) { exprReturnType.Name };
                        actualAndAllowedTypes.AddRange(inputArgument.AllowedDataTypes.Select(allowedType => allowedType.Name));
                        return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.ArgumentReturnedAnInvalidDataType, null,
                            actualAndAllowedTypes.ToArray());
                    }

                    // The expression is rebuilt as a cast of its alias-free syntax tree, and the
                    // original alias is put back afterwards, so the column keeps its name.
                    ParsedSelectItem newColumnExpression = ParsedSelectItem.Cast(parsedExpression.WithoutAlias(false).SyntaxTree, dt);
                    ColumnExpressionParsed newExpression = new ColumnExpressionParsed(newColumnExpression.PrettyPrint, newColumnExpression,
                        parsedExpression.UsedPreprocessorVariables);
                    if (parsedExpression.Alias != null) {
                        newExpression = newExpression.WithAlias(parsedExpression.Alias);
                    }
                    parsedExpression = newExpression;
                }

                // The column name is taken from the explicit alias if there is one, then from the
                // column name if the expression is a plain column, and otherwise from the
                // expression text. It is cut to NameString.MaxLength.
                string alias = parsedExpression.Alias;
                if (string.IsNullOrEmpty(alias)) {
                    alias = parsedExpression.SyntaxTree.As<ParsedColumnObject>()?.QualifiedColumnName.Name ?? parsedExpression.Expression;
                }
                if (alias.Length > NameString.MaxLength) {
                    alias = alias.Remove(NameString.MaxLength);
                }

                string name = uniqueNameGenerator.CreateUniqueName(alias);
                // Encoding can make the name longer, so the alias loses one trailing character per
                // round until the encoded unique name fits within NameString.MaxLength.
                if (mangleNames) {
                    name = NameEncoderDecoder.Encode(name);
                    while (name.Length > NameString.MaxLength) {
                        alias = alias.Remove(alias.Length - 1);
                        name = NameEncoderDecoder.Encode(uniqueNameGenerator.CreateUniqueName(alias));
                    }
                }

                // The renamed expression replaces the original in the list, so the outer select
                // prints the final names.
                inputExpressions[expressionIndex] = parsedExpression.WithAlias(name);
            }

            // False when there is no table.
            bool canPerformImplicitAggregation = tableReference?.Capabilites.PerformsImplicitAggregation ?? false;

            // With grouping, every input expression must be aggregated unless the source table
            // aggregates implicitly.
            if (groupingExpressions.Any() && !allResultsAreAggregated && !canPerformImplicitAggregation) {
                return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.NonAggregatedExpressionWithGrouping,
                    null);
            }

            // All aggregated and no grouping means the query yields one row, which is the only
            // shape a Value parameter accepts.
            bool isCreateViewExpressionDataInputValue = allResultsAreAggregated && groupingExpressions.Count == 0;

            if (inputArgument?.ParameterType == ParameterType.Value && !isCreateViewExpressionDataInputValue) {
                return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.ExpectedSingleValueButGotMultiple,
                    null);
            }

            // Each grouping expression must type check, and at least one of them must refer to a
            // real column rather than only to properties.
            bool groupingRefersToColumn = false;
            for (int expressionIndex = 0; expressionIndex < groupingExpressions.Count; expressionIndex++) {
                ColumnExpressionParsed parsedExpression = groupingExpressions[expressionIndex];
                try {
                    parsedExpression.CreateTypecheckedExpression(typeCheckContext, tableName);
                } catch (ExpressionException e) {
                    return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.ArgumentCouldNotBeTypeChecked, e);
                }
                groupingRefersToColumn |= parsedExpression.HasColumnsOutsideProperties;
                // Aliases are stripped here because each grouping expression gets its
                // __INTERNAL_G_ alias when the inner query is written.
                groupingExpressions[expressionIndex] = parsedExpression.WithoutAlias(false);
            }

            if (groupingExpressions.Any() && !groupingRefersToColumn) {
                return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.GroupingWithoutColumns, null);
            }

            // With no table, DISTINCT is assumed to be available.
            bool distinctIsAvailable = tableReference == null || tableReference.Capabilites.SupportsSelectDistinct;

            // A new GUID-based view name for each call.
            string inputTableName = "__InputTable__" + Guid.NewGuid();

            StringBuilder inputTableQueryBuilder = new StringBuilder();

            // When distinct is requested but the source cannot do SELECT DISTINCT, it is emulated
            // by grouping on every input expression; a single-value query needs neither.
            if (UseDistinct && distinctIsAvailable == false && isCreateViewExpressionDataInputValue == false) {
                groupingExpressions = inputExpressions.Select(e => e.WithoutAlias(false)).ToList();
            }

            string GroupByColumnName(int logicalColumnIndex) => DataFunctionInputExpressionImpl.GroupByColumnName(logicalColumnIndex);

            // The prototype element only fixes the element type of the list, which starts empty.
            // It collects the extra columns that building the selection's WHERE clause reports,
            // and they are registered once the query text is complete.
            var addedColumns = CollectionUtilities.NewEmptyGenericList(
                new { Name = (QualifiedName)null, DataType = DataType.Undefined, Id = CxxColumnId.None, ColumnOrigin = ColumnOrigin.IndexSet });

            // With grouping, the source becomes a NOTAGGREGATED subquery that selects every column
            // the input expressions use, under its own name, plus one __INTERNAL_G_ column per
            // grouping expression, filtered by the selection. The subquery is aliased with the
            // table name so the outer expressions still resolve against it.
            if (groupingExpressions.Any()) {
                HashSet<QualifiedName> columnNames = new HashSet<QualifiedName>();
                foreach (var pe in inputExpressions) {
                    columnNames.AddRange(pe.ColumnNamesQualified);
                }

                inputTableQueryBuilder.Append("(SELECT NOTAGGREGATED ");
                string separator = string.Empty;
                foreach (var column in columnNames) {
                    inputTableQueryBuilder.Append(separator);
                    separator = ", ";
                    Utilities.AppendIdentifier(inputTableQueryBuilder, column);
                    Utilities.AppendAlias(inputTableQueryBuilder, column.Name);
                }

                int logicalColumnIndex = 0;
                foreach (var pe in groupingExpressions) {
                    inputTableQueryBuilder.Append(separator);
                    separator = ", ";
                    pe.PrettyPrint(PrettyPrintContext.Default, inputTableQueryBuilder);
                    Utilities.AppendAlias(inputTableQueryBuilder, GroupByColumnName(logicalColumnIndex));
                    logicalColumnIndex++;
                }

                inputTableQueryBuilder.Append(" FROM ");
                Utilities.AppendIdentifier(inputTableQueryBuilder, tableName);
                if (selection != null) {
                    inputTableQueryBuilder.Append(" WHERE ");
                    Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> operation = (outputName, type, guid, origin) => {
                        addedColumns.Add(new { Name = outputName, DataType = type, Id = guid, ColumnOrigin = origin });
                    };

                    inputTableQueryBuilder.Append(selection.GetWhereQuery(tableReference, toDispose, operation));
                }
                inputTableQueryBuilder.Append(")");
                Utilities.AppendAlias(inputTableQueryBuilder, tableName);
            } else if (tableReference != null) {
                // A query that uses only properties runs on a single dummy row, and selections
                // cannot filter such a row, so they are rejected here.
                if (allColumnsInProperties) {
                    if (selection != null) {
                        return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.FilterCannotBeApplied, null);
                    }
                    isOneArbitraryRowInternalDataEngineQuery = true;
                    // Builds one row of null constants that mirrors the properties and origins of
                    // the table's non-hierarchy columns. It is registered with toDispose, the
                    // type-check context and the metadata builder, and aliased with the table
                    // name.
                    CxxViewResult dummySingleRow = ColumnFactory.CreateConstantNullColumns(
                        cxxSession, globalMethodRegistry, 1,
                        tableReference.Columns.Where(c => !c.IsHierarchyColumn).Select(c => c.Properties),
                        new ImmutableList<ColumnOrigin>(tableReference.Columns.Where(c => !c.IsHierarchyColumn).Select(c => c.ImplementationColumn.ColumnOrigin)));
                    toDispose.Add(dummySingleRow);
                    typeCheckContext.Add(dummySingleRow.View);
                    metadataBuilder.Add(cxxSession, globalMethodRegistry, dummySingleRow.View, null);
                    Utilities.AppendIdentifier(inputTableQueryBuilder, dummySingleRow.View.ViewName);
                    Utilities.AppendAlias(inputTableQueryBuilder, tableName);
                } else {
                    // Without grouping, the query reads the table directly, with the selection as
                    // a WHERE clause when there is one.
                    Utilities.AppendIdentifier(inputTableQueryBuilder, tableName);
                    if (selection != null) {
                        inputTableQueryBuilder.Append(" WHERE ");
                        Action<QualifiedName, DataType, CxxColumnId, ColumnOrigin> operation = (outputName, type, guid, origin) => {
                            addedColumns.Add(new { Name = outputName, DataType = type, Id = guid, ColumnOrigin = origin });
                        };
                        inputTableQueryBuilder.Append(selection.GetWhereQuery(tableReference, toDispose, operation));
                    }
                }
            } else {
                // Without a table there is no source for data table properties or selections, so
                // both are rejected.
                if (inputExpressions.Any(pe => pe.HasDataTablePropertyFunctionCall)) {
                    return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.DataTablePropertyWithoutTableReference, null);
                }
                if (selection != null) {
                    return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.FilterCannotBeApplied, null);
                }
                isOneArbitraryRowInternalDataEngineQuery = true;

                // A one-row inline table with a single constant column serves as the source for
                // expressions that need no table.
                inputTableQueryBuilder.Append(" INLINETABLE({1} as [__DummyColumn__])");
                Utilities.AppendAlias(inputTableQueryBuilder, tableName);
            }

            // The outer query has the form CREATE VIEW [name] AS SELECT [DISTINCT] inputs, helper
            // columns FROM source [GROUP BY helpers [ORDER BY helpers ASC]].
            StringBuilder plotQueryStringBuilder = new StringBuilder("CREATE VIEW [");
            plotQueryStringBuilder.Append(inputTableName);
            plotQueryStringBuilder.Append("] AS SELECT ");

            if (UseDistinct && distinctIsAvailable) {
                plotQueryStringBuilder.Append(" DISTINCT ");
            }
            ColumnExpressionList.FromList(inputExpressions).PrettyPrint(plotQueryStringBuilder);

            // The helper columns come after all the input columns, which is why callers can cut
            // them off by keeping only the first realColumnCount columns.
            for (int logicalColumnIndex = 0; logicalColumnIndex < groupingExpressions.Count; logicalColumnIndex++) {
                plotQueryStringBuilder.Append(", ");
                // Qualified with tableName, the alias of the inner subquery.
                Utilities.AppendIdentifier(plotQueryStringBuilder, GroupByColumnName(logicalColumnIndex), tableName);
                Utilities.AppendAlias(plotQueryStringBuilder, GroupByColumnName(logicalColumnIndex));
            }

            plotQueryStringBuilder.Append(" FROM ");
            plotQueryStringBuilder.Append(inputTableQueryBuilder);

            if (groupingExpressions.Any()) {
                plotQueryStringBuilder.Append(" GROUP BY ");
                string separator = string.Empty;

                for (int i = 0; i < groupingExpressions.Count; i++) {
                    plotQueryStringBuilder.Append(separator);
                    separator = ", ";
                    Utilities.AppendIdentifier(plotQueryStringBuilder, GroupByColumnName(i), tableName);
                }
                
                // Groups are sorted by ascending helper columns only when the source does not
                // aggregate implicitly and supports ordered aggregated queries; with no table,
                // ordering is assumed to be supported.
                bool supportsOrderedAggregation = tableReference == null || tableReference.Capabilites.SupportsOrderedAggregatedQueries;
                if (!canPerformImplicitAggregation && supportsOrderedAggregation) {
                    plotQueryStringBuilder.Append(" ORDER BY ");
                    separator = string.Empty;
                    for (int i = 0; i < groupingExpressions.Count; i++) {
                        plotQueryStringBuilder.Append(separator);
                        separator = ", ";
                        // ORDER BY uses the unqualified helper alias, unlike GROUP BY.
                        Utilities.AppendIdentifier(plotQueryStringBuilder, GroupByColumnName(i));
                        plotQueryStringBuilder.Append(" ASC");
                    }
                }
            }

            CreateViewExpressionParsed createViewExpression = CreateViewExpressionParsed.Create(plotQueryStringBuilder.ToString());
            UsedPreprocessorVariables expressionVariables = expression.CreateUsedPreprocessorVariables();
            UsedPreprocessorVariables groupingExpressionVariables = groupingExpression.CreateUsedPreprocessorVariables();
            // The view is reparsed with the preprocessor variables of both expressions combined,
            // so it records every variable its text depends on.
            createViewExpression = new CreateViewExpressionParsed(createViewExpression.SyntaxTree, UsedPreprocessorVariables.Combine(expressionVariables, groupingExpressionVariables));

            // The plot expression may create join result tables that are not known/not available in the type check context. Create them.
            foreach (var columnName in createViewExpression.ColumnNamesQualified) {
                // Only qualified names whose table exists in the data manager and is not yet known
                // to the context are added.
                if (columnName.HasTableName && dataManager.Tables.TryGetValue(columnName.TableName, out DataTable joinTable)) {
                    if (!typeCheckContext.TryGetDataTable(joinTable.Name, out _)) {
                        // We have a table reference in a join statement
                        Log.DebugFormat("Adding additional data table '{0}' to the type check context.", joinTable.Name);
                        typeCheckContext.Add(joinTable);
                    }
                }
            }

            // Extra columns reported while building the WHERE clause are registered in both the
            // type-check context and the metadata, so the final type check and the later execution
            // can resolve them.
            if (selection != null) {
                foreach (var addedColumn in addedColumns) {
                    typeCheckContext.AddAdditionalColumn(addedColumn.Name, addedColumn.DataType.DefaultProperties, addedColumn.ColumnOrigin);
                    metadataBuilder.AddAdditionalColumn(addedColumn.Name, addedColumn.Id, addedColumn.DataType.DefaultProperties);
                }
            }

            try {
                // query is set only when this type check succeeds; on failure it stays null and
                // the returned status reports the exception.
                query = createViewExpression.CreateTypecheckedExpression(typeCheckContext, tableName);
                return ExecutionStatus.ValidInput();
            } catch (ExpressionException ex) {
                return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.ArgumentCouldNotBeTypeChecked, ex);
            }
        }

        /// <inheritdoc />
        public override ExecutionStatus GetInput(InputParameter inputArgument, bool mangleNames,
            Func<InputParameter, ExecutionStatusCode, Exception, object[], ExecutionStatus> executionStatusCreator, bool executeStreamingDataSnapshotQuery, bool disallowOverExpressions,
            out DataRowReader reader) {
            // reader stays null on every failure path, and also on the streaming path before a
            // first snapshot exists, where the status is still valid.
            reader = null;

            DataManager dataManager = Context.GetService<DataManager>();
            MetadataBuilder metadataBuilder = MetadataBuilder.Create(dataManager);

            using (var toDispose = new DisposableCollection()) {
                // The query and the extra columns recorded in metadataBuilder are used by the
                // execution paths below while toDispose still holds their resources.
                var status  = CreateQuery(inputArgument, mangleNames, executionStatusCreator, toDispose, metadataBuilder, disallowOverExpressions, out var query, out var tableReference, out var realColumnCount,
                    out var isOneArbitraryRowInternalDataEngineQuery);
                if (!status.IsValid) {
                    return status;
                }
                CxxSession cxxSession = Context.GetService<CxxSession>();
                GlobalMethodRegistry globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
                // A continuously streaming table is read from its latest snapshot instead of
                // running the query again, unless a snapshot query was requested or the query runs
                // on the one-row dummy.
                if (tableReference != null && tableReference.IsContinuousStreaming && !executeStreamingDataSnapshotQuery && !isOneArbitraryRowInternalDataEngineQuery) {
                    var streamerSnapshot = inputData.Value;
                    if (streamerSnapshot != null) {
                        List<DataType> dataTypes = new List<DataType>();
                        bool needCast = false;
                        // Only the first realColumnCount columns are compared, and one type that
                        // differs from the query's type is enough to read the data through casts.
                        for (int j = 0; j < realColumnCount; j++) {
                            var type = query.ColumnExpressions[j].ReturnType.DataType;
                            dataTypes.Add(type);
                            if (type != streamerSnapshot.GetColumn(j).DataType) {
                                needCast = true;
                            }
                        }

                        // Drops the grouping helper columns from the snapshot view.
                        var viewResult = streamerSnapshot.ViewResult.WithNFirstColumns(realColumnCount);
                        if (needCast) {
                            var context = DataRowCursorBuilderContext.Create(viewResult, dataManager.Properties, globalMethodRegistry, cxxSession);
                            var inputColumns = streamerSnapshot.ViewResult.CreateColumns(cxxSession, globalMethodRegistry);
                            reader = new CastDataRowReader(context, inputColumns, dataTypes);
                        } else {
                            var cxxViewResult = new CxxViewResult(viewResult, new ResultProperties(), cxxSession, globalMethodRegistry);
                            // The snapshot view is wrapped directly here, whereas the
                            // internal-engine path below clones its view before creating a reader.
                            reader = CxxViewReader.CreateNonOwningReader(cxxViewResult, null);
                        }
                    } else {
                        return ExecutionStatus.ValidInput();
                    }
                } else if (tableReference != null && tableReference.IsExternal && !isOneArbitraryRowInternalDataEngineQuery) {
                    IDictionary<string, string> externalDataOperationContext = LogHelper.CreateQueryLogContextFromDocument(
                        Localization.FormatInvariant("Calculating Data Function Input Values for {0}", inputArgument.DisplayName),
                        DataManager.GetDocumentPath(this));
                    using (ViewHandle externalResult = ExternalQueryExecutionUtilities.ExecuteQuery(dataManager, query, externalDataOperationContext, true)) {
                        if (externalResult.ColumnCount > 0 && HasRowCountLimit && externalResult[0].RowValues.Count > RowCountLimit) {
                            return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.RowCountLimitExceededForArgument, null, RowCountLimit);
                        }
                        // The reference count is raised before the using block disposes the
                        // handle, so the reader created next can still use the result.
                        externalResult.IncreaseReferenceCount();
                        reader = externalResult.CreateReader(null, realColumnCount);
                    }
                } else {
                    // The internal engine runs the query with the metadata gathered in
                    // CreateQuery, and the result is cut to the user columns before the row limit
                    // is checked.
                    using (CxxViewResult viewResult = new CxxViewResult(CxxCreateViewResult.Create(query, metadataBuilder.Build(), cxxSession).WithNFirstColumns(realColumnCount),
                        new ResultProperties(), cxxSession, globalMethodRegistry)) {
                        if (viewResult.Columns.Count > 0 && HasRowCountLimit && viewResult.Columns[0].RowValues.Count > RowCountLimit) {
                            return HandleInvalidInputArgument(executionStatusCreator, inputArgument, ExecutionStatusCode.RowCountLimitExceededForArgument, null, RowCountLimit);
                        }
                        // viewResult is disposed when the using block ends, so the reader is given
                        // a clone of the underlying view.
                        reader = CxxViewReader.CreateOwningReader(viewResult.CloneUnderlyingView(), null);
                    }
                }
                return ExecutionStatus.ValidInput();
            }
        }

        /// <summary>
        /// The streaming property is created without an initial value, gets its stream from
        /// CreateInputDataStreamer, and restarts when the trigger fires.
        /// </summary>
        private void InitializeRuntimeProperties(out StreamingProperty<ViewHandle, DataFunctionInputExpressionImpl> inputData) {
            CreateStreamingProperty(PropertyNames.StreamingData, out inputData, null, CreateInputDataStreamer, InputDataTrigger_);
        }

        /// <summary>
        /// Fires when any input property of the node changes, which makes the stream be set up
        /// again with the new query.
        /// </summary>
        private static Trigger InputDataTrigger_(DocumentNode node) {
            return Trigger.CreatePropertyTrigger(node, PropertyNames.AnyInputChanged);
        }

        /// <summary>
        /// Sets up streaming only when CreateQuery succeeds on a continuously streaming table and
        /// is not a one-row dummy query; in every other case it disposes what was created and
        /// reports not applicable.
        /// </summary>
        private static StreamingQueryInitializationResult<ViewHandle> CreateInputDataStreamer(DataFunctionInputExpressionImpl thisNode, bool triggeredByUser,
            StreamingPropertySink<ViewHandle> propertySink) {
            DataManager dataManager = thisNode.Context.GetService<DataManager>();

            var toDispose = new DisposableCollection();

            MetadataBuilder builder = MetadataBuilder.Create(dataManager);

            CreateViewExpressionTypeChecked query = null;
            DataTable tableReference = null;
            ExecutionStatus status = null;
            bool isOneArbitraryRowInternalDataEngineQuery = false;
            try {
                // A null status creator makes every failed check come back as a null status, and
                // expression exceptions are caught and logged, so a failure here never throws to
                // the streaming property.
                status = thisNode.CreateQuery(null, thisNode.Context.GetAncestor<DataFunctionImpl>().MangleColumnNames, null, toDispose, builder, false, out query,
                    out tableReference, out _, out isOneArbitraryRowInternalDataEngineQuery);
            } catch (ExpressionException ex) {
                Log.Debug("CreateInputDataStreamer failed to create query", ex);
            }

            if (status == null || !status.IsValid || tableReference == null || !tableReference.IsContinuousStreaming || isOneArbitraryRowInternalDataEngineQuery) {
                toDispose.Dispose();
                return new NotApplicableStreamingQueryInitializationResult<ViewHandle>();
            }
            if (toDispose.Count > 0) {
                Log.DebugFormat("CreateInputDataStreamer: {0} items to dispose", toDispose.Count);
            }

            IDictionary<string, string> externalDataOperationContext = LogHelper.CreateQueryLogContextFromDocument(
                "Calculating Data Function Input Values", DataManager.GetDocumentPath(thisNode));

            // Each new view produced by the streaming query is passed to the sink and becomes
            // inputData.Value.
            return ExternalQueryExecutionUtilities.ExecuteStreamingQuery(dataManager, query, triggeredByUser, propertySink.OnNewValue,
                externalDataOperationContext);
        }

        /// <summary>
        /// Writes the same fields the deserializing constructor reads, including the selection
        /// list.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Expression, expression);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.IncludeActiveFiltering, includeActiveFiltering);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowCountLimit, rowCountLimit);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Distinct, distinct);
            SerializeProperty(info, context, selections);
            // Older target versions do not know the grouping field, so it is left out for them.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(56, 0)) {
                SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GroupingExpression, groupingExpression);
            }
        }

        /// <summary>
        /// Registers each selection under its own name and, when active filtering is included, the
        /// active filtering under "activeFiltering". Without a table nothing is registered, so
        /// SelectionMapperReferences is empty.
        /// </summary>
        protected override void UpdateNameMapper(GenericNameMapper genericNameMapper) {
            DataTable tableReference = expression.TableReference;
            if (tableReference == null) {
                return;
            }
            foreach (DataSelection selection in Selections) {
                genericNameMapper.Add(selection.Name, SelectionMapperReference.Create(selection, tableReference));
            }

            if (IncludeActiveFiltering) {
                genericNameMapper.Add("activeFiltering", SelectionMapperReference.CreateActiveFilteringReference(tableReference));
            }
        }

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks) {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            {
                // The item exists only for documents the deserializing constructor found to be
                // older than 53.0.
                object item = compatibilityItems.Get(this, IsLessThan530);
                if (item != null) {
                    compatibilityCallbacks.AddCompatibilityConfigureCallback(this, Pre53CompatibilityCallback, false);
                }
            }
        }

        /// <summary>
        /// Looks up the table named in the expression text and binds the expression to it again.
        /// </summary>
        private static void Pre53CompatibilityCallback(CompatibilityItemCollection items, DocumentNode thisNode) {
            DataFunctionInputExpressionImpl self = (DataFunctionInputExpressionImpl)thisNode;
            DataTable table = DataFunctionInput.GetTable(self.Context.GetService<DataManager>(), self.expression.InputExpression);
            self.expression.SetExpression(self.expression.InputExpression, table);
        }

        /// <summary>
        /// True when the query is valid and reads a continuously streaming table outside the
        /// one-row dummy case, or when any selection reference depends on streaming data.
        /// </summary>
        internal override bool DependsOnStreamingData() {
            MetadataBuilder builder = MetadataBuilder.Create(Context.GetService<DataManager>());
            using (DisposableCollection toDispose = new DisposableCollection()) {
                ExecutionStatus status = CreateQuery(null, Context.GetAncestor<DataFunctionImpl>().MangleColumnNames, null, toDispose, builder, false,
                    out _, out DataTable tableReference, out _, out bool isOneArbitraryRowInternalDataEngineQuery);
                if (status != null && status.IsValid && tableReference != null && tableReference.IsContinuousStreaming && !isOneArbitraryRowInternalDataEngineQuery) {
                    return true;
                }
            }

            return SelectionMapperReferences.Any(r => r.DependsOnStreamingData());
        }

        /// <inheritdoc />
        public bool TryGetColumnOrigin(out ColumnOrigin columnOrigin, out InformationFlowVerificationError error) {
            // Both preprocessed expressions must pass verification before the origins are
            // combined; the first error found is returned.
            error = expression.VerifyPreprocessedExpression("Expression");
            if (error != null) {
                columnOrigin = null;
                return false;
            }
            error = groupingExpression.VerifyPreprocessedExpression("GroupingExpression");
            if (error != null) {
                columnOrigin = null;
                return false;
            }
            error = null;
            columnOrigin = ColumnOrigin.Combine(GetColumnOrigins());
            return true;
        }

        /// <summary>
        /// Builds the query without name mangling and without a status creator, and returns the
        /// origins of only the first realColumnCount columns, so the grouping helper columns are
        /// excluded; an invalid query gives an empty list.
        /// </summary>
        internal ImmutableList<ColumnOrigin> GetColumnOrigins() {
            MetadataBuilder builder = MetadataBuilder.Create(Context.GetService<DataManager>());
            using (DisposableCollection toDispose = new DisposableCollection()) {
                bool mangleNames = false;
                ExecutionStatus status = CreateQuery(null, mangleNames, null, toDispose, builder, false, out var query, out _,
                        out int realColumnCount, out _);
                if (status != null && status.IsValid) {
                    return new ImmutableList<ColumnOrigin>(query.ColumnOrigins.Take(realColumnCount));
                }
                return ImmutableList<ColumnOrigin>.Empty;
            }
        }

        /// <summary>
        /// With no creator this returns null and logs nothing, which callers treat as failure;
        /// otherwise it builds the status and logs its message as a warning.
        /// </summary>
        private static ExecutionStatus HandleInvalidInputArgument(Func<InputParameter, ExecutionStatusCode, Exception, object[], ExecutionStatus> executionStatusCreator,
            InputParameter inputArgument, ExecutionStatusCode statusCode, Exception ex, params object[] args) {
            if (executionStatusCreator == null) {
                return null;
            }

            var executionStatus = executionStatusCreator(inputArgument, statusCode, ex, args);
            if (Log.IsWarnEnabled) {
                Log.Warn(executionStatus.Message);
            }
            return executionStatus;
        }

        /// <summary>
        /// Creates a Signable-version of the current object.
        /// </summary>
        /// <returns>A Signable-version of the current object</returns>
        public SignableDataFunctionInputExpressionImpl CreateSignable() {
            // The arguments follow the constructor order of the signable type: name mapper,
            // expression, grouping expression, selections, then the three settings.
            return new SignableDataFunctionInputExpressionImpl(
                GenericNameMapper.CreateSignable(),
                expression.CreateSignable(),
                groupingExpression.CreateSignable(),
                SignableCrossReferenceList.Create(selections),
                includeActiveFiltering,
                rowCountLimit,
                distinct);
        }

        /// <summary>
        /// Reads the streaming snapshot through cast cursors, so each column comes out with the
        /// type the query expects rather than the type the snapshot holds.
        /// </summary>
        private class CastDataRowReader : DataRowReader {
            private readonly List<DataRowReaderColumn> columns;
            private readonly DataRowCursor2 rowCursor;

            public CastDataRowReader(DataRowCursorBuilderContext context, IList<CxxDataColumn> inputColumns, IList<DataType> dataTypes) {
                DataRowCursorBuilder builder = new DataRowCursorBuilder(context);
                columns = new List<DataRowReaderColumn>();
                // Columns are paired by index: the cast of input column i to type i keeps that
                // input's name and column origin, but gets fresh column properties.
                for (int i = 0; i < dataTypes.Count; i++) {
                    DataValueCursor column = ExpressionCursorAsDataValueCursor<int>.Create(
                        builder.CreateCast(inputColumns[i], dataTypes[i]), dataTypes[i]);
                    columns.Add(new DataRowReaderColumn(inputColumns[i].Properties.Name, dataTypes[i], new DataColumnProperties(), column, inputColumns[i].ColumnOrigin));
                }
                // The row cursor is built only after every cast column has been created from the
                // same builder, so moving it advances all of them together.
                rowCursor = builder.Build();
            }

            protected override IEnumerable<DataRowReaderColumn> GetColumnsCore() {
                return columns;
            }

            protected override ResultProperties GetResultPropertiesCore() {
                return new ResultProperties();
            }

            /// <summary>
            /// Moving and resetting go straight to the shared row cursor; the cast columns read
            /// from its current row.
            /// </summary>
            protected override bool MoveNextCore() {
                return rowCursor.MoveNext();
            }

            protected override void ResetCore() {
                rowCursor.Reset();
            }
        }
    }
}
