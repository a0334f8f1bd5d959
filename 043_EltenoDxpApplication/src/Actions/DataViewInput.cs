/*
 * Holds the settings of one tabular action input: a referenced data table, a row axis expression,
 * a list of named columns, and row-count bounds (minItems, maxItems) with a uniqueItems flag.
 * Whenever a column expression, the row axis text or the table reference changes, an internal
 * handler rebuilds Impl from them, keeping the current markings and filterings. Preview,
 * validation, signing and argument creation all read Impl. TryCreateView reads data through Impl
 * into a CxxViewResult and rejects it when its row count is outside the item bounds or the
 * caller's row limit. Saving and loading follow the persistence version: InputType is stored from
 * 58 on and the item bounds from 61 on, and older files get defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions.SyntaxTree;

namespace Elteno.Dxp.Application.Actions;

    /// <summary>
    /// The field-added versions here match the version checks in the deserializing constructor and
    /// GetObjectData: InputType appears from 58.0, and MinItems, MaxItems and UniqueItems appear
    /// from 61.0.
    /// </summary>
    [Serializable]
    [PersistenceVersion(61, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    [PersistenceCompatibilityFieldAdded(58, 0, "InputType", typeof(DataFunctionInputType))]
    [PersistenceCompatibilityFieldAdded(61, 0, "MinItems", typeof(uint))]
    [PersistenceCompatibilityFieldAdded(61, 0, "MaxItems", typeof(uint))]
    [PersistenceCompatibilityFieldAdded(61, 0, "UniqueItems", typeof(bool))]
    internal class DataViewInput : ExternalActionInput, IHasDataTableReference, IPlotConfigureService, PersistenceManager.IRewriteForOlderFileVersion
    {
        /// <summary>
        /// Derived expression object built from the columns, row axis, table and selections. The
        /// constructor sets it to null, and it stays null until UpdateImpl or SetLimiting assigns
        /// it. Most members below read it without a null check.
        /// </summary>
        private readonly UndoableProperty<DataFunctionInputExpressionImpl> impl;

        /// <summary>Property names for members of this class and its base classes that have properties</summary>
        public new abstract class PropertyNames : ExternalActionInput.PropertyNames
        {
            protected PropertyNames() { }

            /// <summary>Name of the Impl property</summary>
            public static readonly PropertyName Impl = DocumentNode.PropertyNames.CreatePropertyName("Impl");

            /// <summary>Name of the Columns property</summary>
            public static readonly PropertyName Columns = DocumentNode.PropertyNames.CreatePropertyName("Columns");

            /// <summary>Name of the DataTableReference property</summary>
            public static readonly PropertyName DataTableReference = DocumentNode.PropertyNames.CreatePropertyName("DataTableReference");

            /// <summary>Name of the InputType property</summary>
            public static readonly PropertyName InputType = DocumentNode.PropertyNames.CreatePropertyName("InputType");

            /// <summary>Name of the MinItems property</summary>
            public static readonly PropertyName MinItems = DocumentNode.PropertyNames.CreatePropertyName("MinItems");

            /// <summary>Name of the MaxItems property</summary>
            public static readonly PropertyName MaxItems = DocumentNode.PropertyNames.CreatePropertyName("MaxItems");

            /// <summary>Name of the UniqueItems property</summary>
            public static readonly PropertyName UniqueItems = DocumentNode.PropertyNames.CreatePropertyName("UniqueItems");
        }

        /// <summary>
        /// Keeps the RowAxis property name out of the public PropertyNames, so only this class
        /// names that property.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            /// <summary>Name of the RowAxis property</summary>
            public static readonly PropertyName RowAxis = DocumentNode.PropertyNames.CreatePropertyName("RowAxis");
        }

        /// <summary>
        /// The row axis node is created once and is read-only. Its Expression text can still
        /// change, and that change is one of the triggers that rebuild Impl.
        /// </summary>
        private readonly DataViewInputRowAxis rowAxis;
        /// <summary>
        /// Column order matters: ActiveColumns keeps this order, and so do the comma-joined Impl
        /// expression and the view column names.
        /// </summary>
        private readonly UndoableList<DataViewInputColumn> columns;
        private readonly UndoableCrossReferenceProperty<DataTable> dataTableReference;
        private readonly UndoableProperty<DataFunctionInputType> inputType;
        /// <summary>
        /// The three bounds are fixed when the object is constructed or deserialized. Only
        /// TryCreateView, Enabled, signing and the state bundle read them.
        /// </summary>
        private readonly uint minItems;
        private readonly uint maxItems;
        private readonly bool uniqueItems;

        /// <summary>
        /// Creates every property with its default. It then adds one DataViewInputColumn for each
        /// parameter and rejects repeated column names.
        /// </summary>
        public DataViewInput(
            string name,
            bool required,
            string description,
            ValueParameter[] columns,
            uint minItems,
            uint maxItems,
            bool uniqueItems) : base(name, required, description)

        {
            // Impl starts as null. OnConfigure or SetLimiting gives it a value later.
            CreateProperty(PropertyNames.Impl,out impl, null);
            CreateProperty(PropertyNames.DataTableReference, out dataTableReference, default(DataTable));
            CreateReadOnlyProperty<DataViewInputRowAxis>(PrivatePropertyNames.RowAxis, new DataViewInputRowAxis(), out rowAxis);
            CreateProperty(PropertyNames.Columns, out this.columns);
            // A new input starts as a data view. SetInputType can switch an optional input to None
            // later.
            CreateProperty(PropertyNames.InputType, out this.inputType, DataFunctionInputType.DataView);
            CreateReadOnlyProperty(PropertyNames.MinItems, minItems, out this.minItems);
            CreateReadOnlyProperty(PropertyNames.MaxItems, maxItems, out this.maxItems);
            CreateReadOnlyProperty(PropertyNames.UniqueItems, uniqueItems, out this.uniqueItems);

            // The names are compared with ordinal string equality. For parameters "a", "b", "a",
            // the third one throws after "a" and "b" have already been added, so construction
            // fails as a whole.
            var columnNames = new HashSet<string>();
            foreach (var column in columns)
            {
                if (columnNames.Contains(column.Name))
                {
                    throw Internal.Utilities.ExceptionHelper.Argument("Column names must be unique. There are more than one column named '{0}'", column.Name);
                }
                columnNames.Add(column.Name);

                this.columns.Add(new DataViewInputColumn(column));
            }
            // Both constructors call this, so a deserialized instance gets the same Enabled relay
            // as a new one.
            InitRuntimeProperties();
        }

        private void InitRuntimeProperties()
        {
            // Enabled is computed, not stored. This relay raises its change notification when the
            // trigger below fires, without passing on view events.
            CreateEventRelay(PropertyNames.Enabled, EnabledTrigger, EventRelayMode.DoNotPropagateViewEvents);
        }

        private static Trigger EnabledTrigger(DocumentNode node)
        {
            // A mutable property trigger follows Impl as it is replaced and rebuilds the inner
            // trigger for each new Impl. Enabled therefore keeps tracking the current selections.
            return Trigger.CreateMutablePropertyTrigger<DataFunctionInputExpressionImpl>(node,
                PropertyNames.Impl,
                ImplSelectionTrigger);
        }

        private static Trigger ImplSelectionTrigger(DataFunctionInputExpressionImpl impl)
        {
            // Fires when any SelectionMapperReference under Impl changes its Values or Name. Those
            // changes are what can alter EmptyMarkings and therefore Enabled.
            return Trigger.CreateSubTreeTrigger(impl,
                typeof(Data.NameMappers.SelectionMapperReference),
                Data.Columns.MapperReference.PropertyNames.Values,
                Data.Columns.MapperReference.PropertyNames.Name);
        }

        /// <summary>
        /// Builds a fresh Impl from the active columns and the row axis, qualified against the
        /// referenced table. UpdateImpl stores the result, and TryCreateSignable only compares it
        /// with the stored Impl.
        /// </summary>
        private DataFunctionInputExpressionImpl CreateImpl()
        {
            var dataTable = DataTableReference;

            // Without a table nothing can be qualified. The current Impl is kept, or an empty one
            // is built when there is none.
            if (dataTable is null)
            {
                return Impl ?? CreateImpl(string.Empty, string.Empty, null);
            }

            // Each active column gives one comma-separated part. A parsed, valid column without
            // preprocessor entities that has at least one axis expression contributes its first
            // axis expression, qualified with the table name. Any other column contributes its raw
            // Expression text.
            var expression =  string.Join(",", ActiveColumns.Select(c =>
            {
                var parsedExpr = c.PlotExpressionParsed;
                // The negated OR means the parsed form is used only when all three hold: no
                // preprocessor entities, valid, and a non-empty list of axis expressions.
                if (!(parsedExpr.IsPreprocessorEntitiesUsed || !parsedExpr.IsValid || parsedExpr.AxisExpressions.IsEmpty))
                {
                    var qualifyNames = parsedExpr.AxisExpressions[0].QualifyNames(dataTable.Name);
                    var syntaxTree = (ParsedSqlAst)qualifyNames.SyntaxTree;
                    return syntaxTree.PrettyPrint(PrettyPrintContext.DefaultWithComments);
                }

                return c.Expression;
            }));

            string rowNodeExpression;
            // The row axis becomes the grouping expression of Impl.
            var rowNodePlotExpr = RowAxis.PlotExpression;
            // A valid row axis is made continuous and qualified with the table name. ConfigurePlot
            // stores the row axis as categorical, so this conversion happens only in the derived
            // grouping expression.
            if (!(rowNodePlotExpr.IsPreprocessorEntitiesUsed || !rowNodePlotExpr.IsValid))
            {
                var rowNodePlotExprCont = rowNodePlotExpr
                     .MakeContinuous()
                     .QualifyNames(dataTable.Name);

                rowNodeExpression = rowNodePlotExprCont.PrettyPrint(PrettyPrintContext.DefaultWithComments);
            }
            else
            {
                // the row axis plot expression is invalid, replacement using original string.
                rowNodeExpression = ((AbstractExpression2)rowNodePlotExpr)
                    .InputString
                    .TrimStart('<')
                    .TrimEnd('>');
            }

            // The current selections are carried over, so rebuilding after an expression or table
            // change keeps the chosen markings and filterings. When there is no Impl yet, the
            // selection list is empty.
            return CreateImpl(expression, rowNodeExpression, dataTable, Impl?.Selections.ToArray() ?? Array.Empty<DataSelection>());
        }

        /// <summary>
        /// A null grouping expression becomes an empty string, and null selections become an empty
        /// array. The other fixed arguments are passed the same way on every call.
        /// </summary>
        private static DataFunctionInputExpressionImpl CreateImpl(
            string expression,
            string? groupingExpression,
            DataTable? dataTable,
            DataSelection[]? selections = null)
        {
            return new DataFunctionInputExpressionImpl(
                expression,
                groupingExpression ?? string.Empty,
                false,
                0,
                false,
                selections ?? Array.Empty<DataSelection>(),
                dataTable);
        }

        /// <summary>
        /// Gets a value of a parsed column expression parameter; may be null.
        /// </summary>
        public DataFunctionInputExpressionImpl Impl { get { return impl.Value; } }

        /// <summary>
        /// Gets the type of this input that determines the sources andserializable type of the interface for this input.
        /// </summary>
        public DataFunctionInputType InputType => inputType.Value;

        /// <summary>Constructs a new instance of a DataViewInput.</summary>
        /// <param name='info'>The SerializationInfo</param>
        /// <param name='context'>The StreamingContext</param>
        protected DataViewInput(SerializationInfo info,
                                StreamingContext context) : base(info, context)
        {
            // Reads the properties that every persisted version has. The version-dependent fields
            // follow.
            DeserializeProperty(info, context, PropertyNames.Impl, out impl);
            DeserializeProperty(info, context, PropertyNames.DataTableReference, out dataTableReference);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, out rowAxis);
            DeserializeProperty(info, context, PropertyNames.Columns, out columns);

            // The version of the stored DataViewInput decides which fields exist in this
            // SerializationInfo.
            var persistedVersion = GetPersistedVersion(info, context, typeof(DataViewInput));
            if (persistedVersion.IsLessThan(61, 0))
            {
                // Files older than 61.0 get minItems 0, maxItems uint.MaxValue and uniqueItems
                // false. With minItems 0, Enabled is always true and the minItems check in
                // TryCreateView cannot fail.
                CreateReadOnlyProperty(PropertyNames.MinItems, (uint)0, out minItems);
                CreateReadOnlyProperty(PropertyNames.MaxItems, uint.MaxValue, out maxItems);
                CreateReadOnlyProperty(PropertyNames.UniqueItems, false, out uniqueItems);
            }
            else
            {
                DeserializeReadOnlyProperty(info, context, PropertyNames.MinItems, out minItems);
                DeserializeReadOnlyProperty(info, context, PropertyNames.MaxItems, out maxItems);
                DeserializeReadOnlyProperty(info, context, PropertyNames.UniqueItems, out uniqueItems);
            }

            if (persistedVersion.IsLessThan(58, 0))
            {
                // Files older than 58.0 have no InputType, so the constructor default DataView is
                // used.
                CreateProperty(PropertyNames.InputType, out inputType, DataFunctionInputType.DataView);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.InputType, out inputType);
            }

            // Sets up the Enabled relay again, because relays are created here and are not read
            // from the stream.
            InitRuntimeProperties();
        }

        /// <summary>
        /// Gets all columns in this DataViewInput.
        /// </summary>
        public IEnumerable<DataViewInputColumn> Columns
        {
            // Returns a copied array, so callers can enumerate it while the underlying list is
            // changed.
            get { return columns.ToArray(); }
        }

        /// <summary>
        /// Gets all active columns of this DataViewInput.
        /// </summary>
        public IEnumerable<DataViewInputColumn> ActiveColumns
        {
            // The column set is copied when the getter runs, but each Omit flag is read only when
            // the result is enumerated.
            get { return columns.ToArray().Where(c => !c.Omit); }
        }

        /// <summary>
        /// Expose internal UndoableProperty from DataTable
        /// </summary>
        public DataTable? DataTableReference
        {
            get
            {
                return dataTableReference.Value;
            }
            // Everything runs in one internal transaction. Storing the table and rewriting the
            // dependent expressions therefore form one change.
            set
            {
                InternalTransaction(() =>
                {
                    dataTableReference.Value = value;

                    // Clearing the table only removes the reference. The row axis and column
                    // expressions keep their current qualified text.
                    if (value is null)
                    {
                        return;
                    }

                    var dataTableName = value.Name;

                    var expressionParsed = RowAxis.PlotExpression;

                    // Each row axis expression has every table that GetReferencedTables reports
                    // removed from it, is qualified with the new table, and is printed without
                    // comments. The parts are joined with " NEST " and wrapped in angle brackets,
                    // so two axis expressions become "<e1 NEST e2>".
                    var rowAxisExpression = string.Concat(
                        "<",
                        string.Join(" NEST ",
                            expressionParsed.AxisExpressions
                                .Select(e =>
                                {
                                    foreach (var tableName in e.GetReferencedTables(dataTableName))
                                    {
                                        e = e.Unqualify(tableName);
                                    }

                                    return e.QualifyNames(dataTableName)
                                        .PrettyPrint(); // do not use param PrettyPrintContext.DefaultWithComments
                                }).ToArray())
                        , ">");

                    RowAxis.Expression = rowAxisExpression;

                    // Columns is used here, not ActiveColumns, so omitted columns are re-qualified
                    // as well.
                    foreach (var column in Columns)
                    {
                        var parsedExpr = column.PlotExpressionParsed;
                        // Only the first axis expression is used. A null parsed expression, or one
                        // with no axis expressions, yields null and leaves that column's
                        // Expression unchanged.
                        var newColumnExpression = parsedExpr?.AxisExpressions.Select(e =>
                                {
                                    foreach (var tableName in e.GetReferencedTables(dataTableName))
                                    {
                                        e = e.Unqualify(tableName);
                                    }

                                    return e.QualifyNames(dataTableName)
                                        .PrettyPrint(); // do not use param PrettyPrintContext.DefaultWithComments
                                })
                            .FirstOrDefault();
                        if (newColumnExpression != null)
                        {
                            column.Expression = newColumnExpression;
                        }
                    }
                });

            }
        }

        /// <summary>
        /// Compares one field of a freshly built Impl with the stored one. Null and empty count as
        /// equal. On a mismatch it reports an EqualsDiffer error whose message is "exp0 != exp1".
        /// </summary>
        private bool VerifyExpressions(string? expression0, string? expression1, string field, out ConsistencyError error)
        {
            string ReplaceNullWithEmptyString(string? expression)
            {
                return expression ?? string.Empty;
            }

            var exp0 = ReplaceNullWithEmptyString(expression0);
            var exp1 = ReplaceNullWithEmptyString(expression1);
            if (exp0 != exp1)
            {
                error = new ConsistencyError(
                    InconsistentReason.EqualsDiffer,
                    new List<(string, string)> {(field, typeof(string).ToString()), ("Items", typeof(DataViewInput).ToString())},
                    $"{exp0} != {exp1}");
                return false;
            }
            // On success the error is set to null with the null-forgiving operator. Callers only
            // read it when the method returns false.
            error = null!;
            return true;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the input is enabled if any one of four
        /// conditions holds: minItems is 0; no marking is empty; the input is omitted; or minItems
        /// is 1 and the row axis is the empty "&lt;&gt;". For example, with minItems 2, one empty
        /// marking and a non-omitted input, Enabled is false.
        /// </summary>
        public override bool Enabled =>
            minItems == 0
            || !EmptyMarkings.Any()
            || OmitInput()
            || minItems == 1 && RowAxis.Expression.Equals("<>")
            ;

        public override IEnumerable<DataMarkingSelection> EmptyMarkings
        {
            // Takes the marking selections of Impl, evaluates each against the referenced table,
            // and keeps those whose selection is empty. Filterings are not considered.
            get => Impl.Selections.OfType<DataMarkingSelection>()
                .Where(marking => marking.GetSelection2(DataTableReference!).IsEmpty());
        }

        /// <summary>
        /// Only another DataViewInput is copied. Any other input type leaves this one unchanged.
        /// </summary>
        internal override void CopyConfiguration(ExternalActionInput externalActionInput)
        {
            if (externalActionInput is DataViewInput dataViewInput)
            {
                // Columns are matched by name. Columns here that have no match in the source keep
                // their expression, and source columns that have no match here are ignored.
                var columns = dataViewInput.Columns.ToDictionary(column => column.Name, column => column.Expression);
                foreach (var column in Columns)
                {
                    if (columns.ContainsKey(column.Name))
                    {
                        column.Expression = columns[column.Name];
                    }
                }

                // The row axis and columns are copied first. Setting DataTableReference afterwards
                // re-qualifies them against the new table. SetLimiting then rebuilds Impl with the
                // source's selections.
                RowAxis.Expression = dataViewInput.RowAxis.Expression;
                DataTableReference = dataViewInput.DataTableReference;
                SetLimiting(dataViewInput.Impl.Selections.ToList());
                // Goes through SetInputType, so a Required input keeps its own type.
                SetInputType(dataViewInput.InputType);
            }
        }

        /// <summary>
        /// Builds a fresh Impl from the current columns, row axis and table, and compares it with
        /// the stored Impl. Any difference in expression, grouping expression or table reference
        /// means the stored Impl is out of date, and no signable input is produced.
        /// </summary>
        public override bool TryCreateSignable(out SignableExternalActionInput? signableInput, out ConsistencyError? error)
        {
            var exprImpl = CreateImpl();
            if (!VerifyExpressions(exprImpl.Expression, this.Impl.Expression, "Expression", out error))
            {
                signableInput = null;
                return false;
            }

            if (!VerifyExpressions(exprImpl.GroupingExpression, this.Impl.GroupingExpression, "GroupingExpression", out error))
            {
                signableInput = null;
                return false;
            }

            // The table references are compared with != on the reference values. Both the plain
            // expression and the grouping expression must point at the same table as the fresh
            // build.
            if (exprImpl.ManagedExpression.TableReference != this.Impl.ManagedExpression.TableReference)
            {
                signableInput = null;
                error =  new ConsistencyError(
                    InconsistentReason.EqualsDiffer,
                    new List<(string, string)> {("DataTable", typeof(DataTable).ToString()), ("Items", typeof(DataViewInput).ToString())},
                    "Expression table differs");
                return false;
            }

            if (exprImpl.ManagedGroupingExpression.TableReference != this.Impl.ManagedGroupingExpression.TableReference)
            {
                signableInput = null;
                error = new ConsistencyError(
                    InconsistentReason.EqualsDiffer,
                    new List<(string, string)> {("DataTable", typeof(DataTable).ToString()), ("Items", typeof(DataViewInput).ToString())},
                    "Grouping expression table differs");
                return false;
            }

            // Every column is signed, including omitted ones, together with the stored Impl, the
            // input type and the three bounds.
            var signableDataViewColumns = new ImmutableListBuilder<SignableNode>(Array.Empty<SignableNode>());
            foreach (DataViewInputColumn column in this.Columns)
            {
                signableDataViewColumns.Add(column.CreateSignable());
            }
            var signableDataViewColumnList = signableDataViewColumns.Build();
            signableInput = new SignableDataViewInput(
                Name,
                Impl.CreateSignable(),
                Required,
                Description,
                inputType.Value,
                signableDataViewColumnList,
                minItems,
                maxItems,
                uniqueItems
);
            return true;
        }

        /// <summary>
        /// Gets CXX result from a data function
        /// </summary>
        public ExecutionStatus TryCreateView(int rowCountLimit, out CxxViewResult? cxxViewResult)
        {
            // A table-typed parameter named "expr". Validate builds the same parameter, so
            // validation and reading check the same input shape.
            var inputParameter = new InputParameter("expr", "Expression", Data.DataFunctions.ParameterType.Table, string.Empty, false, null, null);
            var cxx = Context.GetService<CxxSession>();
            var dataProperties = Context.GetService<DataManager>().Properties;
            var methodRegistry = Context.GetService<GlobalMethodRegistry>();
            // GetExecutionStatus is passed as the callback, so a row-limit failure reported by
            // Impl gets this class's own message.
            var status = Impl.GetInput(
                inputParameter,
                false,
                GetExecutionStatus,
                true,
                true,
                out var dataReader);

            if(!status.IsValid)
            {
                cxxViewResult = null;
                return status;
            }

            // The reader is disposed once the view and its result properties have been taken from
            // it.
            using(dataReader)
            {
                // The view columns are renamed in ActiveColumns order. This relies on Impl's
                // comma-joined expression having been built from the same active columns in the
                // same order.
                var newColumnNames = new ImmutableList<string>(ActiveColumns.Select(c => c.Name));
                // The view gets a new GUID string each time this is called.
                var cxxView = CxxCreateViewResult.Create(dataReader, cxx, dataProperties, Guid.NewGuid().ToString())
                    .WithNewColumnNames(newColumnNames);
                cxxViewResult = new CxxViewResult(cxxView, dataReader.ResultProperties, cxx, methodRegistry, false, null, null);
            }

            if(cxxViewResult.RowCount < minItems)
            {
                cxxViewResult = null;
                var debugMessage = "Row limit specified by 'minItems' for data view input subceeded";
                return ExecutionStatus.InvalidInput(
                    Elteno.Dxp.Framework.ApplicationModel.NotificationType.Error,
                    debugMessage,
                    Localization.Format(Resources.DataViewInput_RowCountLessThanMinItems, minItems));
            }

            if(cxxViewResult.RowCount > maxItems)
            {
                cxxViewResult = null;
                var debugMessage = "Row limit specified by 'maxItems' for data view input exceeded";

                return ExecutionStatus.InvalidInput(
                    Elteno.Dxp.Framework.ApplicationModel.NotificationType.Error,
                    debugMessage,
                    Localization.Format(Resources.DataViewInput_RowCountExceededsMaxItems, maxItems));
            }

            // A negative rowCountLimit turns this check off. With minItems 1, maxItems 100 and
            // rowCountLimit 50, a view of 80 rows passes the first two checks and fails here.
            if(rowCountLimit >= 0 && cxxViewResult.RowCount > rowCountLimit)
            {
                cxxViewResult = null;
                var preferenceTitle = "Row limit for data view input to external services";
                var debugMessage = $"Row limit specified by preference '{preferenceTitle}' for data view input exceeded";

                return ExecutionStatus.InvalidInput(
                    Elteno.Dxp.Framework.ApplicationModel.NotificationType.Error,
                    debugMessage,
                    Localization.Format(Resources.DataViewInput_RowCountLimitExceeded, rowCountLimit, preferenceTitle));
            }

            return status;
        }

        /// <summary>
        /// Checks Impl against the data manager using the same "expr" parameter as TryCreateView,
        /// without reading any rows.
        /// </summary>
        private ExecutionStatus Validate()
        {
            var inputParameter = new InputParameter("expr", "Expression", Data.DataFunctions.ParameterType.Table, string.Empty, false, null, null);
            return Impl.Validate(inputParameter, false, GetExecutionStatus, Context.GetService<DataManager>(), true);
        }

        /// <summary>
        /// Without forceComputation no view is built: the argument carries the name and a null
        /// value. Otherwise TryCreateView decides between a tabular argument and an error argument
        /// that carries the user message.
        /// </summary>
        public override ActionArgument GetArgument(ActionUserInputs userInputs, bool forceComputation, int rowCountLimit)
        {
            if(!forceComputation)
            {
                return new ActionValueArgument(Name, null, false);
            }

            var result = TryCreateView(rowCountLimit, out var cxxViewResult);

            return result.IsValid
                ? new ActionTabularArgument(Name, ActiveColumns.Select(c => c.Name).ToArray(), cxxViewResult)
                : new ActionErrorArgument(Name, result.UserMessage);
        }

        public override bool TryGetColumnOrigin(out ColumnOrigin columnOrigin, out InformationFlowVerificationError error)
        {
            // Column origin comes entirely from Impl.
            return Impl.TryGetColumnOrigin(out columnOrigin, out error);
        }

        /// <summary>
        /// Gathers the input's id, type, bounds, table, limiting selections and validation error
        /// into one bundle.
        /// </summary>
        public override DataFunctionInputStateBundle GetInputState()
        {
            var bundle = new DataFunctionInputStateBundle(true);
            bundle.SetId(DocumentNodeId);
            bundle.SetInputType(inputType.Value);
            bundle.SetMinItems(minItems);
            bundle.SetMaxItems(maxItems);
            bundle.SetUniqueItems(uniqueItems);
            bundle.SetDataTable(DataTableReference);
            // Without a table reference, the table name is taken from the stored expressions. Both
            // the expression and the grouping expression are parsed, and one table name is taken
            // from the first valid parsed column that names a table.
            if (DataTableReference is null)
            {
                var columns = ColumnExpressionList.Create(this.Impl.Expression,
                    Context.GetService<DataManager>()).ToList();

                columns.AddRange(ColumnExpressionList
                    .Create(this.Impl.GroupingExpression,
                        Context.GetService<DataManager>()).ToList());

                var tableName =
                    columns.FirstOrDefault(e => e.IsValid && e.TableNames.Count > 0)?.TableNames.RemoveOne();

                if (tableName != null)
                {
                    bundle.SetDataTableName(tableName);
                }
            }

            // The status is passed to SetLimiting as well. On failure the error also records
            // whether any selections are missing.
            var status = Validate();
            bundle.SetLimiting(false, this.Impl.Selections, status);
            if (!status.IsValid)
            {
                bundle.SetError(status.UserMessage, status.MissingSelectionsCount > 0);
            }

            return bundle;
        }

        /// <summary>
        /// Set type of input.
        /// </summary>
        public override void SetInputType(DataFunctionInputType inputType)
        {
            // A Required input always keeps its current type. Only None and DataView are accepted;
            // other values are ignored.
            if (Required)
            {
                return;
            }

            if (inputType is
                DataFunctionInputType.None or
                DataFunctionInputType.DataView)
            {
                this.inputType.Value = inputType;
            }
        }

        public override JsonBundle GetInputParameterBundle()
        {
            var bundle = new JsonBundle();
            bundle["name"] = Name;
            // A required input may only be a data view; optional inputs may also use None.
            bundle["allowedInputTypes"] = Required
                ? new[] { DataFunctionInputType.DataView.ToString() }
                : new[] { DataFunctionInputType.DataView.ToString(), DataFunctionInputType.None.ToString() };
            // No data types are offered, matching GetAllowedDataTypes.
            bundle["allowedDataTypes"] = Array.Empty<string>();
            bundle["required"] = Required;
            return bundle;
        }

        public override JsonBundle? GetPreviewBundle()
        {
            // Nothing is previewed when the input is set to None or when no active column has an
            // expression.
            if(inputType.Value == DataFunctionInputType.None || ActiveColumns.All(c => string.IsNullOrEmpty(c.Expression)))
            {
                // Input value will not be exposed
                return null;
            }

            var bundle = new JsonBundle();
            // Some active columns still lack an expression. The preview shows the number of
            // required active columns that have one against the number of required active columns;
            // with 3 required and 1 filled, the values passed are 1 and 3.
            if(ActiveColumns.Any(c => string.IsNullOrEmpty(c.Expression)))
            {
                var preview = Localization.Format(
                                            Resources.Data_view_missing_parameters,                         ActiveColumns
                                                            .Count(c => !string.IsNullOrEmpty(c.Expression) && c.Required),
                                            ActiveColumns.Count(c => c.Required));

                bundle.Add("preview", preview);
                return bundle;
            }

            // Errors are reported in this order: Impl validation, then the row axis error, then
            // the first column error. Only when none applies is the plain data view text shown.
            var status = Validate();
            if(!status.IsValid && ActiveColumns.Any())
            {
                bundle.Add("errorMessage", status.UserMessage);
                    bundle.Add("preview", string.Empty);
                }
            else if (RowAxis.ErrorMessage != null)
            {
                bundle.Add("errorMessage", RowAxis.ErrorMessage);
                bundle.Add("preview", string.Empty);
            }
            else if(ActiveColumns.FirstOrDefault(c => c.ErrorMessage != null) is { } errorColumn)
            {
                bundle.Add("errorMessage", errorColumn.ErrorMessage);
                bundle.Add("preview", string.Empty);
            }
            else
            {
                bundle.Add("preview", Resources.Data_view);
            }

            return bundle;
        }

        /// <summary>
        /// The cheap checks come first: a table must be set, and no active column and no row axis
        /// may carry an error. Only then does Validate check Impl.
        /// </summary>
        public override bool HasValidConfiguration()
        {
            if(DataTableReference == null)
            {
                return false;
            }

            if(ActiveColumns.Any(c => c.ErrorMessage != null))
            {
                return false;
            }

            if(RowAxis.ErrorMessage != null)
            {
                return false;
            }

            return Validate().IsValid;
        }

        /// <summary>
        /// Can omit input?
        /// </summary>
        public override bool OmitInput()
        {
            // An input set to None is always omitted. An optional input is also omitted when none
            // of its active columns has an expression.
            return inputType.Value == DataFunctionInputType.None || (!Required && ActiveColumns.All(c => string.IsNullOrEmpty(c.Expression)));
        }

        /// <summary>
        /// Get prompted input bundle
        /// </summary>
        public override PromptInputSettings GetPromptedInputBundle()
        {
            // Data view inputs are never prompted, so every call throws.
            throw Internal.Utilities.ExceptionHelper.InvalidOperation("DataView has no PromptBundle.");
        }

        /// <summary>
        /// Get allowed data types
        /// </summary>
        public override DataType[] GetAllowedDataTypes()
        {
            return Array.Empty<DataType>();
        }

        public override void SetExpression(JsonBundle args)
        {
            // The table change and the new limiting are applied in one transaction.
            Transactions.ExecuteTransaction(() =>
            {
                var dataManager = Context.GetService<DataManager>();
                var tableName = args.GetString("tableName");
                // An empty or unknown table name leaves the current table reference unchanged. The
                // limiting is applied in either case.
                if (!string.IsNullOrEmpty(tableName) && dataManager.Tables.TryGetValue(tableName, out var dataTable))
                {
                    DataTableReference = dataTable;
                }

                var limiting = args.GetBundle("limiting");
                SetLimiting(limiting);
            });
        }

        public override void VerifySelections(List<string> removedSelections)
        {
            // Selection bookkeeping is delegated to Impl.
            Impl.VerifySelections(removedSelections);
        }

        /// <summary>
        /// Resolves marking names and then filtering names against the data manager using ordinal
        /// name comparison. Names with no match are dropped. A null bundle gives an empty list,
        /// which clears the existing selections.
        /// </summary>
        public void SetLimiting(JsonBundle? limiting)
        {
            var dataManager = Context.GetService<DataManager>();
            var selections = new List<DataSelection>();
            if (limiting is not null)
            {
                 var markings = limiting.GetStringArray("markings", true);
                if (markings != null)
                {
                    markings.Select(mName => dataManager.Markings.FirstOrDefault(m => m.Name.EqualsOrdinal(mName)))
                        .Where(m => m != null).ForEach(selections.Add);
                }
            }

            if (limiting is not null)
            {
                var filterings = limiting.GetStringArray("filterings", true);
                if (filterings != null)
                {
                    filterings.Select(fName => dataManager.Filterings.FirstOrDefault(f => f.Name.EqualsOrdinal(fName)))
                        .Where(f => f != null).ForEach(selections.Add);
                }
            }

            // Markings come before filterings in the resulting selection list.
            SetLimiting(selections);
        }

        /// <summary>
        /// Replaces Impl with a copy that has the given selections, the same expressions and the
        /// current table. When Impl is null, both expressions start out empty.
        /// </summary>
        public void SetLimiting(List<DataSelection> selections)
        {
            // Assigning impl.Value replaces the whole Impl object, so the mutable property trigger
            // behind Enabled starts watching the new selections.
            impl.Value =
                CreateImpl(Impl?.Expression ?? string.Empty, Impl?.GroupingExpression,DataTableReference, selections.ToArray());
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, impl);
            SerializeProperty(info, context, dataTableReference);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, rowAxis);
            SerializeProperty(info, context, columns);
            // Writing mirrors reading. A file written as version 58 gets InputType but not the
            // bounds, and loading that file gives minItems 0, maxItems uint.MaxValue and
            // uniqueItems false.
            var writeVersion = context.GetPersistingVersion();

            if (writeVersion.IsGreaterThanOrEqual(58, 0))
            {
                SerializeProperty(info, context, inputType);
            }

            if (writeVersion.IsGreaterThanOrEqual(61, 0))
            {
                SerializeReadOnlyProperty(info, context, PropertyNames.MinItems, minItems);
                SerializeReadOnlyProperty(info, context, PropertyNames.MaxItems, maxItems);
                SerializeReadOnlyProperty(info, context, PropertyNames.UniqueItems, uniqueItems);
            }
        }

        /// <summary>
        /// Gets the DataViewInputRowAXis.
        /// </summary>
        public DataViewInputRowAxis RowAxis
        {
            get { return rowAxis; }
        }

        /// <summary>
        /// Gets the installed service of type IHasDataTableReference
        /// </summary>
        /// <param name="serviceType">The service type</param>
        protected override object GetService(Type serviceType)
        {
            // The input itself answers for both IHasDataTableReference and IPlotConfigureService.
            // All other service types go to the base class.
            if (serviceType == typeof(IHasDataTableReference))
            {
                return this;
            }

            if (serviceType == typeof(IPlotConfigureService))
            {
                return this;
            }

            return base.GetService(serviceType);
        }

        /// <summary>
        /// Declares internal event handlers.
        /// </summary>
        /// <param name="eventManager">The event manager.</param>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // There are three sources of change: the expression text of any DataViewInputColumn in
            // this subtree, the row axis expression text, and the table reference. Each one runs
            // UpdateImpl in the current view, so Impl follows every edit.
            var columnExpressionChanges = Trigger.CreateSubTreeTrigger(this, typeof(DataViewInputColumn),
                              Visuals.ExpressionColumn.PropertyNames.ExpressionText); //Cannot use ExpressionColumn directly because it is sealed
            var rowExpressionChanges = Trigger.CreatePropertyTrigger(RowAxis, Visuals.Axis.PropertyNames.ExpressionText);
            var tableChanges = Trigger.CreatePropertyTrigger(this, PropertyNames.DataTableReference);
            eventManager.AddEventHandler(
                InternalEventExecutionMode.ExecuteInCurrentView,
                UpdateImpl,
                columnExpressionChanges,
                rowExpressionChanges,
                tableChanges);
        }

        protected override void OnConfigure()
        {
            base.OnConfigure();

            // An input without a table takes the page manager's active table, which can be null.
            // Assigning through the property also re-qualifies the row axis and columns.
            if (this.DataTableReference == null)
            {
                DataTable? activeTable = Context.GetService<PageManager>()?.ActiveTable;
                DataTable? table = activeTable;
                this.DataTableReference = activeTable;
            }

            // Impl is rebuilt on every configure, even when a table was already set.
            UpdateImpl();
        }

        /// <summary>
        /// Adapts the event handler signature to the parameterless rebuild.
        /// </summary>
        private void UpdateImpl(DocumentNode node, PropertyName property)
        {
            UpdateImpl();
        }

        internal void UpdateImpl()
        {
            // Stores the result of CreateImpl. With a null table this keeps the current Impl, or
            // stores an empty one when there is none.
            impl.Value = this.CreateImpl();
        }

        public bool ConfigurePlot(Visuals.PlotHeuristics heuristics)
        {
            // A DataViewInputColumn passed as "PlotColumn" takes the "Expression" heuristic
            // through its own heuristic setter. Otherwise a row axis passed as "Axis" receives the
            // "Expressions" heuristic.
            switch (heuristics.GetProperty("PlotColumn"))
            {
                case DataViewInputColumn dataViewInputColumn:
                    if (!(heuristics.GetProperty("Expression") is AxisExpressionParsed plotColumnExpression))
                    {
                        return false;
                    }

                    dataViewInputColumn.SetExpressionWithHeuristics(plotColumnExpression);
                    return true;
                default:
                    if (heuristics.GetProperty("Axis") is DataViewInputRowAxis)
                    {
                        if (!(heuristics.GetProperty("Expressions") is PlotExpressionParsed plotExpressionParsed))
                        {
                            return false;
                        }

                        // A continuous expression is turned into a categorical one before it is
                        // stored. CreateImpl makes it continuous again only for the grouping
                        // expression.
                        if (plotExpressionParsed.IsContinuous)
                        {
                            plotExpressionParsed = plotExpressionParsed.MakeCategorical();
                        }

                        RowAxis.Expression = plotExpressionParsed.PrettyPrint();
                    }

                    return false;
            }
        }

        internal ExecutionStatus GetExecutionStatus(InputParameter inputParameter, ExecutionStatusCode statusCode, Exception? ex, object?[]? args)
        {
            // Impl reports a row-limit failure through this callback. Its message uses
            // Impl.RowCountLimit, not the rowCountLimit argument of TryCreateView.
            if(statusCode == ExecutionStatusCode.RowCountLimitExceededForArgument)
            {
                var debugMessage = $"Row limit specified by preference '{"Row limit for data view input to external services"}' for data view input exceeded, reconfigure parameter to update value";
                var message = Localization.Format(Resources.DataViewInput_RowCountLimitExceededFromLegacyPreference, Impl.RowCountLimit);
                return ExecutionStatus.InvalidInput(
                    Elteno.Dxp.Framework.ApplicationModel.NotificationType.Error,
                    debugMessage,
                    message);
            }

            // Every other status code gets the shared data function input handling.
            return DataFunctionInput.GetExecutionStatus(inputParameter, statusCode, ex, args);
        }

        public void Rewrite(PersistenceVersionAttribute olderVersion, string fileFormatVersion, PersistenceManager.RewriteContext rewriteContext)
        {
            // Note that the rewriting will be done often multiple times since the same action
            //  being used in many pages and files, or be undone.
            if (olderVersion.IsGreaterThanOrEqual(58, 0))
            {
                // This is not an old action that was just deserialized.
                return;
            }

            // The older format cannot store the None source. An issue is reported and the value
            // falls back to DataView. SetInputType ignores the change when the input is Required.
            if(inputType.Value == DataFunctionInputType.None)
            {
                // The issue is recorded even when SetInputType leaves the value as None.
                rewriteContext.AddIssue(Resources.NoneValueSourceIsNotSerializable);
                SetInputType(DataFunctionInputType.DataView);
            }
        }
    }
