/*
 * Turns data-on-demand parameter settings into a data function definition, plus the argument
 * values to run it with. A public factory method fixes the connection, the executor type and the
 * ids. Build then walks the parameters once. Named parameters, procedure parameters and
 * non-expression filter values become inputs right away. Expression-valued filter parameters are
 * grouped by selection set and by the single table their expression refers to, so several columns
 * of one table can travel as one tuple input. Each input gets an argN name from a counter shared
 * with the nested visitors, and the results are read from FunctionDefinition, Arguments and
 * InputReferences after Build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;



namespace Elteno.Dxp.Data.OnDemand
{
    /// <summary>
    /// Builds a DataFunction from a DataOnDemand-based call.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataOnDemandFunctionDefinitionBuilder
    {
        /// <summary>
        /// Instantiates the builder for a prompting/query function based on an Information Link
        /// </summary>
        public static DataOnDemandFunctionDefinitionBuilder CreateFromInformationLink(
            DataManager dataManager,
            DataOnDemandSettings settings,
            DataOnDemandMetadata metadata,
            InformationLinkElement informationLink,
            bool allowCaching)
        {
            // The Information Link's name becomes the function name, and its id, converted to
            // text, is stored in Build under the InformationLinkId setting.
            var connectionName = informationLink.Name;
            var connectionId = GuidConverter.Convert(informationLink.Id);

            // Passing null as the join view id means Build adds no VirtualJoinViewId setting; the
            // empty prompt collection id is not null, so a PromptCollectionId setting is still
            // written.
            return new DataOnDemandFunctionDefinitionBuilder(dataManager, settings, metadata, connectionName, connectionId,
                "InformationLinkId", DataFunctionExecutorTypeIdentifiers.InformationLinkExecutor, null, string.Empty, allowCaching);
        }

        /// <summary>
        /// Instantiates the builder for a prompting/query function based on a ManagedDataConnection
        /// </summary>
        public static DataOnDemandFunctionDefinitionBuilder CreateFromConnectorImport(
            DataManager dataManager,
            DataOnDemandSettings settings,
            DataOnDemandMetadata metadata,
            ManagedDataConnection dataConnection,
            Guid virtualJoinViewId,
            Guid promptCollectionId,
            bool allowCaching)
        {
            // The import and in-database connector builders differ only in the executor type,
            // which later decides whether Build creates one result output or one output per input.
            return CreateFromConnector(dataManager, settings, metadata, dataConnection, virtualJoinViewId, promptCollectionId,
                allowCaching, DataFunctionExecutorTypeIdentifiers.ConnectorImportExecutor);
        }

        /// <summary>
        /// Instantiates the builder for a prompting/query function based on a ManagedDataConnection
        /// </summary>
        public static DataOnDemandFunctionDefinitionBuilder CreateFromConnectorInDb(
            DataManager dataManager,
            DataOnDemandSettings settings,
            DataOnDemandMetadata metadata,
            ManagedDataConnection dataConnection,
            Guid virtualJoinViewId,
            Guid promptCollectionId,
            bool allowCaching)
        {
            return CreateFromConnector(dataManager, settings, metadata, dataConnection, virtualJoinViewId, promptCollectionId,
                allowCaching, DataFunctionExecutorTypeIdentifiers.ConnectorInDbExecutor);
        }

        private readonly DataManager dataManager;
        private readonly DataOnDemandSettings settings;
        private readonly DataOnDemandMetadata metaData;
        private readonly bool allowCaching;
        private readonly string connectionName;
        private readonly string connectionId;
        /// <summary>
        /// Settings key under which connectionId is stored: InformationLinkId or
        /// ManagedDataConnectionId, depending on which factory created the builder.
        /// </summary>
        private readonly string connectionIdMetadataKey;
        /// <summary>
        /// Selects the executor; ConnectorInDbExecutor also switches Build to one output per input.
        /// </summary>
        private readonly TypeIdentifier executorIdentifier;
        /// <summary>
        /// When null, Build leaves the matching setting out of the definition.
        /// </summary>
        private readonly string promptCollectionId;
        private readonly string virtualJoinViewId;

        /// <summary>
        /// Source of argN input names, shared by every visitor this builder creates, so names stay
        /// unique within one function: arg0, arg1, arg2 and so on.
        /// </summary>
        private int argCounter;
        /// <summary>
        /// Created fresh in Build and used by the Create*Argument helpers, so those helpers only
        /// work while Build is running.
        /// </summary>
        private DataFunctionDefinitionBuilder funcBuilder;

        private DataOnDemandFunctionDefinitionBuilder(DataManager dataManager, DataOnDemandSettings settings, DataOnDemandMetadata metaData, string connectionName,
            string connectionId, string connectionIdMetadataKey, TypeIdentifier executorIdentifier, string virtualJoinViewId, 
            string promptCollectionId, bool allowCaching)
        {
            this.dataManager = dataManager;
            this.settings = settings;
            this.metaData = metaData;
            this.connectionName = connectionName;
            this.connectionId = connectionId;
            this.connectionIdMetadataKey = connectionIdMetadataKey;
            this.executorIdentifier = executorIdentifier;
            this.virtualJoinViewId = virtualJoinViewId;
            this.promptCollectionId = promptCollectionId;
            this.allowCaching = allowCaching;
            this.argCounter = 0;
        }

        /// <summary>
        /// Builds the actual function. Can be used to create other functions than a standard DoD function, to be used directly in the
        /// ExecuteFunctionAsync method of the prompting/query service.
        /// </summary>
        public void Build()
        {
            // Build runs only once per builder: after a successful build, later calls return at
            // once and keep the existing definition, Arguments and InputReferences.
            if (FunctionDefinition != null)
            {
                return;
            }

            funcBuilder = new DataFunctionDefinitionBuilder(connectionName, executorIdentifier);

            // Arguments and InputReferences are replaced here and the helpers below append to
            // them, so both are only complete once Build has finished.
            Arguments = new Dictionary<InputParameter, DataFunctionInputImpl>();
            InputReferences = new List<DataOnDemandFunctionInputReference>();

            funcBuilder.Settings.Add(connectionIdMetadataKey, connectionId);

            if (virtualJoinViewId != null)
            {
                funcBuilder.Settings.Add("VirtualJoinViewId", virtualJoinViewId);
            }
            if (promptCollectionId != null)
            {
                funcBuilder.Settings.Add("PromptCollectionId", promptCollectionId);
            }
            // The assigned filter and named parameters from the settings travel as JSON strings in
            // the function settings.
            funcBuilder.Settings.Add("AssignedFilterParameters", JsonSerializer.Serialize(settings.AssignedFilterParameters));
            funcBuilder.Settings.Add("AssignedNamedParameters", JsonSerializer.Serialize(settings.AssignedNamedParameters));
            funcBuilder.AllowCaching = allowCaching;

            //create inputs
            CreateArgumentsVisitor argumentsVisitor = new CreateArgumentsVisitor(this);
            // Visiting creates named, procedure and non-expression filter inputs at once, in
            // parameter order. Expression-valued filter parameters are only collected into
            // selection groups here, so their inputs get the higher argN numbers.
            foreach (var parameter in GetParameters())
            {
                parameter.Accept(argumentsVisitor);
            }

            // Each group holds the expression filter parameters that share one set of selections;
            // only parameters within a group can be combined into a tuple input.
            foreach (List<DataOnDemandFilterParameter> fps in argumentsVisitor.GroupedFilterParameters)
            {
                //Must find out to which tables belong each filter parameter.
                IDictionary<string, List<DataOnDemandFilterParameter>> tableBoundFps = new Dictionary<string, List<DataOnDemandFilterParameter>>();
                foreach (DataOnDemandFilterParameter fp in fps)
                {
                    // The cast cannot give null here, because the visitor only groups parameters
                    // whose value is an expression value.
                    DataOnDemandParameterExpressionValue value = settings[fp] as DataOnDemandParameterExpressionValue;
                    ColumnExpressionParsed expr = ColumnExpressionParsed.Create(value.Expression, dataManager);
                    bool addToTuple = false;
                    if (expr.IsValid)
                    {
                        List<string> tableNames = new List<string>(expr.TableNames);
                        // An expression that parses but names no table cannot be tied to a table,
                        // so it gets its own input with no table.
                        if (tableNames.Count == 0)
                        {
                            CreateFilterParameterArgument(null, fp);
                            addToTuple = true;
                        }
                        else if (tableNames.Count == 1)
                        {
                            string tableName = tableNames[0];
                            if (!tableBoundFps.ContainsKey(tableName))
                            {
                                tableBoundFps[tableName] = new List<DataOnDemandFilterParameter>();
                            }
                            tableBoundFps[tableName].Add(fp);
                            addToTuple = true;
                        }
                        else
                        {
                            // An expression spanning two or more tables aborts the whole Build,
                            // leaving FunctionDefinition unset.
                            throw new ArgumentException("Cannot handle expressions referring to multiple tables");
                        }
                    }
                    // An expression that fails to parse also falls back to a single input with no
                    // table.
                    if (!addToTuple)
                    {
                        CreateFilterParameterArgument(null, fp);
                    }
                }

                bool addTupleEqualyToAll = false;
                // The single-value path, which also writes the IncludeNull and Distinct settings,
                // is used only when the whole group touches one table with one parameter. Example:
                // fpA alone on table T gives one plain input bound to T, while fpA and fpB on T
                // give one tuple input whose ColumnIds are both column ids joined by a comma.
                if (tableBoundFps.Count == 1)
                {
                    foreach (var kv in tableBoundFps)
                    {
                        if (kv.Value.Count == 1)
                        {
                            CreateFilterParameterArgument(kv.Key, kv.Value[0]);
                            addTupleEqualyToAll = true;
                        }
                    }
                }

                // Otherwise every table bucket becomes one tuple input, even a bucket holding a
                // single parameter: fpA on T and fpC on U give two inputs, each built by the array
                // overload.
                if (!addTupleEqualyToAll)
                {
                    foreach (var kv in tableBoundFps)
                    {
                        CreateFilterParameterArgument(kv.Key, kv.Value.ToArray());
                    }
                }
            }

            //create output(s)
            if (executorIdentifier == DataFunctionExecutorTypeIdentifiers.ConnectorInDbExecutor)
            {
                // For the in-database executor, each input gets its own table output named after
                // it, so input arg0 yields output arg0_result. This loop runs after all inputs
                // exist, so none is missed.
                foreach (var parameter in funcBuilder.InputParameters)
                {
                    funcBuilder.OutputParameters.Add(new OutputParameterBuilder(parameter.Name + "_result", ParameterType.Table).Build());
                }
            }
            else
            {
                // Every other executor returns a single table named result.
                funcBuilder.OutputParameters.Add(new OutputParameterBuilder("result", ParameterType.Table).Build());
            }

            // The definition is assigned last, which marks the build as done for the guard at the
            // top.
            FunctionDefinition = funcBuilder.Build();
        }

        /// <summary>
        /// The created function definition. This will only exist after successfully calling <see cref="Build"/>.
        /// </summary>
        public DataFunctionDefinition FunctionDefinition { get; private set; }

        /// <summary>
        /// The actual arguments to the created function definition. Use in ExecuteFunctionAsync method of prompting/query service.
        /// </summary>
        public IDictionary<InputParameter, DataFunctionInputImpl> Arguments { get; private set; }

        /// <summary>
        /// The information references used by the created function definition.
        /// </summary>
        public List<DataOnDemandFunctionInputReference> InputReferences { get; private set; }

        private static DataOnDemandFunctionDefinitionBuilder CreateFromConnector(
            DataManager dataManager,
            DataOnDemandSettings settings,
            DataOnDemandMetadata metadata,
            ManagedDataConnection dataConnection,
            Guid virtualJoinViewId,
            Guid promptCollectionId,
            bool allowCaching,
            TypeIdentifier executorIdentifier)
        {
            // Unlike the Information Link path, the join view and prompt collection Guids are
            // converted and passed on, so Build writes those settings whenever the conversion
            // gives non-null text.
            var connectionName = dataConnection.Name;
            var connectionId = GuidConverter.Convert(dataConnection.Id);
            var virtId = GuidConverter.Convert(virtualJoinViewId);
            var promptCollId = GuidConverter.Convert(promptCollectionId);

            return new DataOnDemandFunctionDefinitionBuilder(dataManager, settings, metadata, connectionName, connectionId,
                "ManagedDataConnectionId", executorIdentifier, virtId, promptCollId, allowCaching);
        }

        /// <summary>
        /// Lazy sequence consumed by Build. Without metadata, every parameter in the settings is
        /// used; with metadata, the metadata order is followed and parameters that have no setting
        /// are skipped.
        /// </summary>
        private IEnumerable<DataOnDemandParameter> GetParameters()
        {
            // If we don't have any function info, just use the parameters in the settings container as is.
            if (metaData == null)
            {
                foreach (DataOnDemandParameter param in settings.Parameters)
                {
                    yield return param;
                }
                yield break;
            }
            // Get all parameters found in the function info that have settings.
            foreach (DataOnDemandParameter param in metaData.Parameters)
            {
                if (settings.ContainsKey(param))
                {
                    yield return param;
                }
            }
        }

        private void CreateNamedParameterArgument(DataOnDemandNamedParameter parameter)
        {
            // Named parameters use column-typed, non-distinct inputs; a range value switches to
            // value-typed inputs and yields two inputs, one per bound.
            var builder = new CreateInputReferenceVisitor(this, parameter, ParameterType.Column, false);
            settings[parameter].Accept(builder);

            // Each input builder from the visitor is tagged with the parameter kind and name for
            // the executor, then built, registered on the function and mapped to its value object
            // in Arguments.
            foreach (var kvp in builder.FunctionInputBuilders)
            {
                var ipBuilder = kvp.Key;
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ParameterType, ParamType.NamedParameter.ToString());
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ParameterName, parameter.ParameterName);
                var input = ipBuilder.Build();
                funcBuilder.InputParameters.Add(input);
                Arguments[input] = kvp.Value;
            }
            InputReferences.AddRange(builder.InputReferences);
        }

        private void CreateProcedureParameterArgument(DataOnDemandProcedureParameter parameter)
        {
            var builder = new CreateInputReferenceVisitor(this, parameter, ParameterType.Column, false);
            settings[parameter].Accept(builder);

            foreach (var kvp in builder.FunctionInputBuilders)
            {
                var ipBuilder = kvp.Key;
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ParameterType, ParamType.ProcedureParameter.ToString());
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ProcedureId, parameter.ProcedureId);
                // A missing procedure name falls back to the procedure id.
                string procedureName = parameter.ProcedureName ?? parameter.ProcedureId;
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ProcedureName, procedureName);
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ParameterName, parameter.ParameterName);
                var input = ipBuilder.Build();
                funcBuilder.InputParameters.Add(input);
                Arguments[input] = kvp.Value;
            }

            InputReferences.AddRange(builder.InputReferences);
        }

        private void CreateFilterParameterArgument(string tableName, DataOnDemandFilterParameter parameter)
        {
            // Filter inputs are table-typed and distinct.
            var builder = new CreateInputReferenceVisitor(this, parameter, ParameterType.Table, true);

            // With a table name, an expression value goes through the table-aware overload so the
            // table is looked up and attached; any other value ignores the table.
            if (tableName != null)
            {
                var exprValue = settings[parameter] as DataOnDemandParameterExpressionValue;
                if (exprValue != null)
                {
                    builder.Visit(tableName, exprValue);
                }
                else
                {
                    settings[parameter].Accept(builder);
                }
            }
            else
            {
                settings[parameter].Accept(builder);
            }

            foreach (var kvp in builder.FunctionInputBuilders)
            {
                var ipBuilder = kvp.Key;
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ParameterType, ParamType.FilterParameter.ToString());
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ColumnIds, parameter.ColumnId);
                // A missing column name falls back to the column id before escaping; the
                // executor's ParseColumnNames reads this escaped form back.
                string columnName = parameter.ColumnName ?? parameter.ColumnId;
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ColumnNames, ExpressionUtilities.EscapeIdentifier(columnName));
                // The default set-element relation is added only when none exists, so a range
                // value keeps its GreaterThanOrEqual and LessThanOrEqual relations on its two
                // bound inputs.
                if (!ipBuilder.Settings.ContainsKey(DataOnDemandFunctionExecutor.FilterRelation))
                {
                    ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.FilterRelation, ColumnFilterRelation.SetElement.ToString());
                }
                var input = ipBuilder.Build();
                funcBuilder.InputParameters.Add(input);
                Arguments[input] = kvp.Value;
            }

            InputReferences.AddRange(builder.InputReferences);
        }

        /// <summary>
        /// Builds a single tuple input for several filter parameters bound to the same table.
        /// </summary>
        private void CreateFilterParameterArgument(string tableName, DataOnDemandFilterParameter[] parameters)
        {
            StringBuilder ids = new StringBuilder();
            StringBuilder names = new StringBuilder();

            DataOnDemandParameterExpressionValue[] values = new DataOnDemandParameterExpressionValue[parameters.Length];

            // Ids and escaped names are joined with commas in parameter order, the separator
            // ParseColumnNames expects between bracketed names; values[i] stays aligned with
            // parameters[i] for the visitor.
            for (int i = 0; i < parameters.Length; i++)
            {
                if (ids.Length > 0)
                {
                    ids.Append(',');
                    names.Append(',');
                }
                ids.Append(parameters[i].ColumnId);
                string columnName = parameters[i].ColumnName ?? parameters[i].ColumnId;
                names.Append(ExpressionUtilities.EscapeIdentifier(columnName));
                values[i] = settings[parameters[i]] as DataOnDemandParameterExpressionValue;
            }
            // No single parameter is given, since the tuple overload receives the parameters
            // directly; the validation then checks that exactly one input builder came out.
            var builder = new CreateInputReferenceVisitor(this, null, ParameterType.Table, true);
            builder.Visit(tableName, parameters, values);
            Robustness.Validate(builder.FunctionInputBuilders.Count == 1, "Tuple-comparison should only create one parameter");

            foreach (var kvp in builder.FunctionInputBuilders)
            {
                var ipBuilder = kvp.Key;
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ParameterType, ParamType.FilterParameter.ToString());
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ColumnIds, ids.ToString());
                ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.ColumnNames, names.ToString());
                if (!ipBuilder.Settings.ContainsKey(DataOnDemandFunctionExecutor.FilterRelation))
                {
                    ipBuilder.Settings.Add(DataOnDemandFunctionExecutor.FilterRelation, ColumnFilterRelation.SetElement.ToString());
                }
                var input = ipBuilder.Build();
                funcBuilder.InputParameters.Add(input);
                Arguments[input] = kvp.Value;
            }

            InputReferences.AddRange(builder.InputReferences);
        }

        private string NextArgumentName()
        {
            // The post-increment returns the current number first, so a fresh builder hands out
            // arg0, then arg1.
            return "arg" + argCounter++;
        }

        private class CreateArgumentsVisitor : IDataOnDemandParameterVisitor
        {
            /// <summary>
            /// Groups filter parameters by a key built from their selection names.
            /// </summary>
            private readonly IDictionary<string, List<DataOnDemandFilterParameter>> paramsBySelection;

            public CreateArgumentsVisitor(DataOnDemandFunctionDefinitionBuilder builder)
            {
                this.builder = builder;
                this.paramsBySelection = new Dictionary<string, List<DataOnDemandFilterParameter>>();
            }

            public IEnumerable<List<DataOnDemandFilterParameter>> GroupedFilterParameters
            {
                get { return paramsBySelection.Values; }
            }

            public void Visit(DataOnDemandNamedParameter parameter)
            {
                builder.CreateNamedParameterArgument(parameter);
            }

            public void Visit(DataOnDemandProcedureParameter parameter)
            {
                builder.CreateProcedureParameterArgument(parameter);
            }

            public void Visit(DataOnDemandFilterParameter parameter)
            {
                // Values other than expressions cannot be combined into tuples, so they become
                // inputs immediately and stay out of the groups.
                var exprValue = builder.settings[parameter] as DataOnDemandParameterExpressionValue;
                if (exprValue == null)
                {
                    //not an expression value, create single argument
                    builder.CreateFilterParameterArgument(null, parameter);
                    return;
                }

                List<string> selNames = exprValue.SelectionNames.ToList<string>();
                // The active filtering selection's name joins the key only when it is requested
                // and currently exists. Parameters that are otherwise equal but differ in this
                // flag therefore land in different groups.
                if (exprValue.IncludeActiveFiltering)
                {
                    DataFilteringSelection afSel = builder.dataManager.Context.GetService<IActiveFilteringProvider>().ActiveFilteringSelectionReference;
                    if (afSel != null)
                    {
                        selNames.Add(afSel.Name);
                    }
                }

                // Duplicates are removed before the key is built, so listing a selection twice
                // does not split a group.
                string key = GetSelectionNamesKey(selNames.Distinct<string>());

                if (!paramsBySelection.ContainsKey(key))
                {
                    paramsBySelection[key] = new List<DataOnDemandFilterParameter>();
                }
                paramsBySelection[key].Add(parameter);
            }

            private static string GetSelectionNamesKey(IEnumerable<string> selectionNames)
            {
                var selNamesList = new List<string>(selectionNames);
                selNamesList.Sort();
                var sb = new StringBuilder();
                foreach (string name in selNamesList)
                {
                    sb.Append("@@@");
                    sb.Append(name);
                }

                return sb.ToString();
            }

            private readonly DataOnDemandFunctionDefinitionBuilder builder;
        }

        private class CreateInputReferenceVisitor : IDataOnDemandParameterValueVisitor
        {
            private readonly DataOnDemandFunctionDefinitionBuilder builder;
            /// <summary>
            /// The parameter whose value is visited; null for tuple inputs, where the parameters
            /// come with the call.
            /// </summary>
            private readonly DataOnDemandParameter parameter;
            /// <summary>
            /// Not readonly, because a range value switches it to Value before its bounds are
            /// visited.
            /// </summary>
            private ParameterType parameterType;
            /// <summary>
            /// Passed to every expression input; true for filter parameters.
            /// </summary>
            private readonly bool distinct;

            public CreateInputReferenceVisitor(DataOnDemandFunctionDefinitionBuilder builder, DataOnDemandParameter parameter, ParameterType parameterType, bool distinct)
            {
                this.builder = builder;
                this.parameter = parameter;
                this.parameterType = parameterType;
                this.FunctionInputBuilders = new Dictionary<InputParameterBuilder, DataFunctionInputImpl>();
                this.InputReferences = new List<DataOnDemandFunctionInputReference>();
                this.distinct = distinct;
            }

            /// <summary>
            /// Maps each created input builder to its value object; CreateInputBuilder adds a null
            /// placeholder that the calling Visit method then fills.
            /// </summary>
            public Dictionary<InputParameterBuilder, DataFunctionInputImpl> FunctionInputBuilders { get; private set; }
            public List<DataOnDemandFunctionInputReference> InputReferences { get; private set; }
            /// <summary>
            /// The builder created most recently; the Visit methods and the range handling add
            /// settings to it.
            /// </summary>
            private InputParameterBuilder LastInputBuilder { get; set; }

            public void Visit(string tableName, IList<DataOnDemandParameter> parameters, DataOnDemandParameterExpressionValue[] values)
            {
                // The values must line up with the parameters one to one.
                Robustness.Validate(parameters.Count == values.Length, "Arrays must have same length");
                DataTable table = null;
                if (tableName != null)
                {
                    // An unknown table name leaves table null instead of failing.
                    builder.dataManager.Tables.TryGetValue(tableName, out table);
                }
                // All parameters of the tuple share a single input builder.
                string inputName = CreateInputBuilder();
                int rowCountLimit = 0;
                // Selections come from the first value only; the check in the loop compares just
                // the counts of the others.
                List<DataSelection> selections = GetSelections(values[0]).ToList();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < parameters.Count; i++)
                {
                    Robustness.Validate(GetSelections(values[i]).Count() == selections.Count, "All parameters must have the same selection");
                    if (parameters[i].DataType != null)
                    {
                        LastInputBuilder.AddAllowedDataType(parameters[i].DataType);
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append(',');
                    }
                    // The tuple uses the smallest positive row limit among its values, or 0 when
                    // none sets one. Example: limits 0, 500 and 200 give 200.
                    if (values[i].RowCountLimit > 0)
                    {
                        if (rowCountLimit == 0 || values[i].RowCountLimit < rowCountLimit)
                        {
                            rowCountLimit = values[i].RowCountLimit;
                        }
                    }
                    // Expressions are joined by commas, in the same order as the ColumnIds and
                    // ColumnNames settings.
                    sb.Append(values[i].Expression);
                    // Each parameter gets its own reference, and all of them point at the shared
                    // input name.
                    InputReferences.Add(new DataOnDemandFunctionInputReferenceExpression(parameters[i], values[i], inputName, table));
                }

                FunctionInputBuilders[LastInputBuilder] = new DataFunctionInputExpressionImpl(
                        sb.ToString(), string.Empty, false, rowCountLimit, distinct, selections, table);
            }

            public void Visit(string tableName, DataOnDemandParameterExpressionValue value)
            {
                DataTable table = null;
                if (tableName != null)
                {
                    builder.dataManager.Tables.TryGetValue(tableName, out table);
                }
                string inputName = CreateInputBuilder();
                // When the parameter has a data type, it is added to the input as an allowed data
                // type.
                if (parameter.DataType != null)
                {
                    LastInputBuilder.AddAllowedDataType(parameter.DataType);
                }

                InputReferences.Add(new DataOnDemandFunctionInputReferenceExpression(parameter, value, inputName, table));
                // The value's IncludeNull and Distinct flags travel as string settings on the
                // input.
                LastInputBuilder.Settings.Add(DataOnDemandFunctionExecutor.IncludeNull, value.IncludeNull.ToString());
                LastInputBuilder.Settings.Add(DataOnDemandFunctionExecutor.DistinctValues, value.DistinctValues.ToString());
                FunctionInputBuilders[LastInputBuilder] = new DataFunctionInputExpressionImpl(
                        value.Expression, string.Empty, false, value.RowCountLimit, distinct, GetSelections(value), table);
            }

            public void Visit(DataOnDemandParameterExpressionValue value)
            {
                // Without a table name, no table is looked up and the input is not tied to a
                // table.
                this.Visit(null, value);
            }

            public void Visit(DataOnDemandParameterPropertyValue value)
            {
                string inputName = CreateInputBuilder();
                if (parameter.DataType != null)
                {
                    LastInputBuilder.AddAllowedDataType(parameter.DataType);
                }

                InputReferences.Add(new DataOnDemandFunctionInputReferenceProperty(parameter, value, inputName));

                // Picks the property container by property class: document-level, table or column;
                // any other class leaves it null.
                DataPropertyContainer container = null;
                switch (value.PropertyClass)
                {
                    case DataPropertyClass.Analysis:
                        container = builder.dataManager.Context.GetService<IDocumentPropertiesProvider>().DataPropertyContainer;
                        break;
                    case DataPropertyClass.Table:
                        container = builder.dataManager.Tables[value.TableName].DataPropertyContainer;
                        break;
                    case DataPropertyClass.Column:
                        container = builder.dataManager.Tables[value.TableName].Columns[value.ColumnName].DataPropertyContainer;
                        break;
                }

                LastInputBuilder.Settings.Add(DataOnDemandFunctionExecutor.IncludeNull, value.IncludeNull.ToString());
                LastInputBuilder.Settings.Add(DataOnDemandFunctionExecutor.DistinctValues, value.DistinctValues.ToString());
                FunctionInputBuilders[LastInputBuilder] = new DataFunctionInputPropertyImpl(value.PropertyName, container);
            }

            public void Visit(DataOnDemandParameterValueRange value)
            {
                // Both bounds become value-typed inputs, whatever type this visitor was created
                // with.
                parameterType = ParameterType.Value;

                DataOnDemandFunctionInputReference lowerBoundRef = null;
                if (value.LowerBound != null)
                {
                    // Visiting a bound creates one input and one reference. The reference is taken
                    // from index 0 and the list is cleared, so in the end the list holds only the
                    // combined range reference.
                    value.LowerBound.Accept(this);
                    lowerBoundRef = this.InputReferences[0];
                    this.InputReferences.Clear();
                    // The relation goes on the bound's own input, which is still LastInputBuilder
                    // right after the visit.
                    LastInputBuilder.Settings.Add(DataOnDemandFunctionExecutor.FilterRelation, ColumnFilterRelation.GreaterThanOrEqualToExpression.ToString());
                }

                DataOnDemandFunctionInputReference upperBoundRef = null;
                if (value.UpperBound != null)
                {
                    value.UpperBound.Accept(this);
                    upperBoundRef = this.InputReferences[0];
                    this.InputReferences.Clear();
                    LastInputBuilder.Settings.Add(DataOnDemandFunctionExecutor.FilterRelation, ColumnFilterRelation.LessThanOrEqualToExpression.ToString());
                }

                // If both bounds are missing, no input is created and only the range reference is
                // added.
                this.InputReferences.Add(new DataOnDemandFunctionInputReferenceRange(this.parameter, lowerBoundRef, upperBoundRef));
            }

            private IEnumerable<DataSelection> GetSelections(DataOnDemandParameterExpressionValue exprValue)
            {
                // Selection names that do not resolve are skipped without error.
                foreach (string selectionName in exprValue.SelectionNames)
                {
                    DataSelection sel;
                    if (builder.dataManager.TryGetSelection(selectionName, out sel))
                    {
                        yield return sel;
                    }
                }
                // The active filtering selection comes last, when requested and present.
                if (exprValue.IncludeActiveFiltering)
                {
                    DataFilteringSelection afSel = builder.dataManager.Context.GetService<IActiveFilteringProvider>().ActiveFilteringSelectionReference;
                    if (afSel != null)
                    {
                        yield return afSel;
                    }
                }
            }

            private string CreateInputBuilder()
            {
                string inputName = builder.NextArgumentName();
                this.LastInputBuilder = new InputParameterBuilder(inputName, this.parameterType);
                // Registering with null reserves the entry until the calling Visit stores the
                // value object.
                FunctionInputBuilders[LastInputBuilder] = null;
                return inputName;
            }
        }
    }
}
