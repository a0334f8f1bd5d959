using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net;

namespace Elteno.Dxp.Data.OnDemand
{
    /// <summary>
    /// Abstract base class for building query parameters, in object format, from
    /// data on demand parameter settings.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class DataOnDemandWhereQueryParametersBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataOnDemandWhereQueryParametersBuilder));

        private readonly List<Pair<InputParameterSettings, DataRowReader>> inputArguments;
        private readonly DataOnDemandMetadata metadata;
        private readonly string connectionName;
        private readonly ImportContext importContext;
        private readonly List<WhereParameterWrapper> parameters;
        private readonly HashSet<string> definedFilterParameters;
        private readonly HashSet<string> definedNamedParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataOnDemandWhereQueryParametersBuilder"/> class.
        /// </summary>
        /// <param name="inputArguments">The input arguments.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="connectionName">Name of the connection.</param>
        /// <param name="importContext">The import context.</param>
        protected DataOnDemandWhereQueryParametersBuilder(List<Pair<InputParameterSettings, DataRowReader>> inputArguments, DataOnDemandMetadata metadata, string connectionName, ImportContext importContext)
        {
            this.inputArguments = inputArguments;
            this.metadata = metadata;
            this.connectionName = connectionName;
            this.importContext = importContext;

            parameters = new List<WhereParameterWrapper>();
            definedFilterParameters = new HashSet<string>();
            definedNamedParameters = new HashSet<string>();
        }

        /// <summary>
        /// Called when parameter-building is finished.
        /// </summary>
        /// <param name="success">if set to <c>true</c> parameter building succeeded (includes returning no parameters).</param>
        protected abstract void PostBuild(bool success);

        /// <summary>
        /// Checks if the given columnId is present in the database.
        /// </summary>
        /// <param name="columnId">The column id.</param>
        /// <returns>True if the column exists; false otherwise.</returns>
        protected abstract bool ContainsColumn(string columnId);

        /// <summary>
        /// Escapes the string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The escaped string.</returns>
        protected abstract string EscapeString(string? value);

        /// <summary>
        /// Gets the type of the column in the database.
        /// </summary>
        /// <param name="columnId">The column id.</param>
        /// <param name="columnName">The column name.</param>
        /// <returns>The database column's type.</returns>
        protected abstract ExternalDataTypeWrapper GetColumnDataType(string columnId, string columnName);

        /// <summary>
        /// Gets the type of the named parameter.
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        /// <returns>The database named parameter's type.</returns>
        protected abstract ExternalDataTypeWrapper GetNamedParameterDataType(string paramName);

        /// <summary>
        /// Contains the named parameter.
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        /// <returns>true if the named parameter exists; otherwise false.</returns>
        protected abstract bool ContainsNamedParameter(string paramName);

        /// <summary>
        /// Checks if the named parameter supports multiple selection of values.
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        /// <returns>true if the parameter supports multiple values; otherwise false.</returns>
        protected abstract bool NamedParameterAllowsMultipleValues(string paramName);

        /// <summary>
        /// Contains the procedure.
        /// </summary>
        /// <param name="procedureId">The procedure id.</param>
        /// <returns>true if the procedure exists; otherwise false.</returns>
        protected abstract bool ContainsProcedure(string procedureId);

        /// <summary>
        /// Gets the type of the procedure parameter.
        /// </summary>
        /// <param name="procedureId">The procedure id.</param>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <param name="paramName">Name of the param.</param>
        /// <returns>The database procedure parameter type.</returns>
        protected abstract ExternalDataTypeWrapper GetProcedureParameterDataType(string procedureId, string procedureName, string paramName);

        /// <summary>
        /// Checks if the parameter supports null as value.
        /// </summary>
        /// <param name="procedureId">The procedure id.</param>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <param name="paramName">Name of the param.</param>
        /// <returns>true if the parameter supports null as value; otherwise false.</returns>
        protected abstract bool ProcedureParameterAllowsNull(string procedureId, string procedureName, string paramName);

        /// <summary>
        /// Creates a filter parameter.
        /// </summary>
        /// <param name="relation">The filter relation between the column and values.</param>
        /// <param name="columnId">The column id.</param>
        /// <param name="valuesArray">The values.</param>
        /// <param name="externalColumnExternalType">The database type of the column filtered.</param>
        /// <returns>The database specific where parameter.</returns>
        protected abstract WhereParameterWrapper CreateFilterParameter(ColumnFilterRelation relation, string columnId, object[] valuesArray, ExternalDataTypeWrapper externalColumnExternalType);

        /// <summary>
        /// Creates a filter parameter filtering on column is null.
        /// </summary>
        /// <param name="columnId">The column id.</param>
        /// <returns>The database specific where parameter.</returns>
        protected abstract WhereParameterWrapper CreateFilterParameterIsNull(string columnId);

        /// <summary>
        /// Creates a named parameter.
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="valuesArray">The values.</param>
        /// <param name="externalColumnExternalType">The database type of the named parameter.</param>
        /// <returns>The database specific where parameter.</returns>
        protected abstract WhereParameterWrapper CreateNamedParameter(String paramName, object[] valuesArray, ExternalDataTypeWrapper externalColumnExternalType);

        /// <summary>
        /// Creates a procedure parameter
        /// </summary>
        /// <param name="procedureId">The procedure id.</param>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="valuesArray">The values.</param>
        /// <param name="externalColumnExternalType">The database type of the procedure parameter.</param>
        /// <returns>The database specific where parameter.</returns>
        protected abstract WhereParameterWrapper CreateReferencedParameter(String procedureId, String paramName, object[] valuesArray, ExternalDataTypeWrapper externalColumnExternalType);

        /// <summary>
        /// Combines a list of parameters into one.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The database specific where parameter.</returns>
        protected abstract WhereParameterWrapper CreateCompositeParameter(AndOrExpression expression, IList<WhereParameterWrapper> parameters);

        /// <summary>
        /// Creates the tuple parameter.
        /// </summary>
        /// <param name="importContext">The import context.</param>
        /// <param name="columnIds">The column ids.</param>
        /// <returns>The database specific tuple parameter.</returns>
        protected abstract ITupleFilterParameterBuilder CreateTupleBuilder(ImportContext importContext, IEnumerable<string> columnIds);

        /// <summary>
        /// Gets the parameters created by the builder. List will be empty if no parameters were built.
        /// </summary>
        protected List<WhereParameterWrapper> WrappedParameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Builds the query parameters.
        /// </summary>
        /// <returns>True if everything was built, false if something went wrong.</returns>
        public bool Build()
        {
            var result = BuildCore();
            PostBuild(result);
            return result;
        }

        /// <summary>
        /// Remaps a column id based on information not available in the table schema column metadata.
        /// </summary>
        /// <param name="columnId">The column id.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        protected virtual string RemapColumnId(string columnId, string columnName)
        {
            return columnId;
        }

        /// <summary>
        /// Verifies that the required named parameters have been defined.
        /// </summary>
        /// <returns></returns>
        protected virtual bool VerifyNamedParameters()
        {
            var buildResults = true;

            // Find all named parameters for which the user did not get the possibility to set it in the UI (i.e. does not have a default prompt defined) and which are required
            foreach (var metadataNamedParameter in metadata.NamedParameters.Where(p => !p.HasDefinedPrompt))
            {
                if (metadataNamedParameter.Required && !definedNamedParameters.Contains(metadataNamedParameter.ParameterName))
                {
                    AddWarningNotification(
                        Properties.Resources.DataOnDemandNotLoadedTitle,
                        Localization.Format(Properties.Resources.DataOnDemandRequiredParameterNotDefined, metadataNamedParameter.ParameterName),
                        null);
                    buildResults = false;
                }
            }

            return buildResults;
        }

        /// <summary>
        /// Returns the value unchanged when both types match. A null result means the value could
        /// not be converted, and callers drop such values.
        /// </summary>
        private static object? ConvertValue(object value, DataType fromType, DataType toType)
        {
            if (fromType == toType)
            {
                return value;
            }
            return toType.Converter.ConvertValue(value, fromType.Formatter, toType.Formatter);
        }

        private bool BuildCore()
        {
            // Used only to number the debug log lines. It is incremented only when debug logging
            // is enabled.
            var count = 1;
            bool buildResults;

            foreach (var pair in inputArguments)
            {
                // Checked once per argument, so a cancel stops the build between arguments and
                // never in the middle of one.
                ProgressService.CurrentProgress.CheckCancel();
                var argument = pair.First;
                var valueReader = pair.Second;
                var parameterType = argument.GetParameterType();
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat(CultureInfo.InvariantCulture, "Processing parameter {0} of type {1}", count++, parameterType);
                }
                switch (parameterType)
                {
                    case ParamType.FilterParameter:
                        if (!ProcessFilterParameterArgument(argument, valueReader))
                        {
                            return false;
                        }
                        break;
                    case ParamType.NamedParameter:
                        if (!ProcessNamedParameterArgument(argument, valueReader))
                        {
                            return false;
                        }
                        break;
                    case ParamType.ProcedureParameter:
                        if (!ProcessProcedureParameterArgument(argument, valueReader))
                        {
                            return false;
                        }
                        break;
                    default:
                        // The switch only covers the three known parameter types. Any new
                        // ParamType throws here instead of being silently skipped.
                        throw ExceptionHelper.NotImplemented("Parameter type {0} not implemented.", parameterType);
                }
            }

            buildResults = true;

            // Find all filter parameters for which the user did not get the possibility to set it in the UI (i.e. does not have a default prompt defined) and which are required
            foreach (var metadataFilterParameter in metadata.FilterParameters)
            {
                if (metadataFilterParameter.Required && !definedFilterParameters.Contains(metadataFilterParameter.ColumnId))
                {
                    AddWarningNotification(
                        Properties.Resources.DataOnDemandNotLoadedTitle,
                        Localization.Format(Properties.Resources.DataOnDemandRequiredParameterNotDefined, metadataFilterParameter.ColumnName),
                        null);
                    // Left false rather than returning at once, so that every missing required
                    // filter parameter gets its own warning before the build fails.
                    buildResults = false;
                }
            }

            // Uses a non-short-circuiting AND so that VerifyNamedParameters always runs and
            // reports its own missing parameters, even when a filter parameter is already missing.
            buildResults &= VerifyNamedParameters();

            // If one or more required parameters have not been defined, complete the cleanup code and expect a re-prompt
            if (!buildResults)
            {
                return false;
            }

            // No condition was built at all. If some parameter has a prompt, the load goes ahead
            // unfiltered with only a warning. If none has a prompt, the user had no way to
            // restrict the load, so the build fails.
            if (parameters.Count == 0)
            {
                if (metadata.Parameters.Any(p => p.HasDefinedPrompt))
                {
                    AddWarningNotification(Properties.Resources.DataOnDemandNotDefined, Properties.Resources.DataOnDemandNoParametersWithPromptsMessage, null);
                }
                else
                {
                    AddWarningNotification(
                        Properties.Resources.DataOnDemandNotLoadedTitle,
                        Properties.Resources.DataOnDemandNoParametersMessage,
                        null);
                    return false;
                }
            }

            ProgressService.CurrentProgress.CheckCancel();
            Log.Debug("Done processing parameters");
            return true;
        }

        private bool ProcessNamedParameterArgument(InputParameterSettings argument, DataRowReader valueReader)
        {
            var parameterName = argument.GetParameterName();
            if (parameterName == null)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("No {0} metadata for named parameter {1}", "ParameterName", argument.Name);
                }
                return false;
            }

            if (!ContainsNamedParameter(parameterName))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Connection {0} has no named parameter {1}.", connectionName, parameterName);
                }

                AddWarningNotification(
                    Properties.Resources.DataOnDemandNotLoadedTitle,
                    Localization.Format(Properties.Resources.DataOnDemandCouldNotFindNamedParameter, parameterName),
                    null);
                return false;
            }

            // Create the named parameter removing duplicate values (if the "distinct" attribute is set to true).
            // The values are converted to string from Param dialog Types.
            var valueColumn = valueReader.Columns[0];
            var cursor = valueColumn.Cursor;
            var valueDataType = cursor.DataType;
            var externalType = GetNamedParameterDataType(parameterName);
            var internalType = externalType.ToInternalDataType();

            // The distinct attribute is compared as text, ignoring case. With "true" a HashSet
            // drops repeated values, so picking "a","a","b" yields two values. Any other text
            // keeps all three, including repeats.
            ICollection<object> valuesArray = bool.TrueString.Equals(argument.GetUseDistinctValues(), StringComparison.OrdinalIgnoreCase)
                                                  ? (ICollection<object>)new HashSet<object>()
                                                  : new List<object>();

            while (valueReader.MoveNext())
            {
                if (cursor.CurrentDataValue.HasValidValue)
                {
                    var value = cursor.CurrentDataValue.ValidValue;
                    // Escaping depends on the parameter's database type and applies only to picked
                    // values that are text. It runs before conversion, so the escaped text is what gets
                    // converted.
                    if (externalType.IsString() && value is string)
                    {
                        value = EscapeString(value as string);
                    }
                    var convertedValue = ConvertValue(value, valueDataType, internalType);
                    if (convertedValue != null)
                    {
                        valuesArray.Add(convertedValue);
                    }
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Parameter had {0} values", valuesArray.Count);
                var sb = new StringBuilder();
                var sep = string.Empty;
                int i = 0;
                foreach (var o in valuesArray)
                {
                    sb.Append(sep);
                    sep = ",";
                    // The log shows at most five values followed by "...".
                    if (i == 5)
                    {
                        sb.Append("...");
                        break;
                    }
                    sb.Append(o ?? "(null)");
                    i++;
                }
                Log.Debug(sb);
            }

            // All values were empty or could not be converted. The parameter is not recorded as
            // defined and the whole build stops.
            if (valuesArray.Count == 0)
            {
                return false;
            }

            // A single-valued named parameter can still receive several values after distinct
            // filtering. For example, "1","1" with distinct set becomes one value and passes this
            // check.
            if (valuesArray.Count > 1 && !NamedParameterAllowsMultipleValues(parameterName))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Multiple ({0}) values given to the named parameter {1} which doesn't support it.", valuesArray.Count, parameterName);
                }
                AddErrorNotification(
                    Properties.Resources.DataOnDemandFailedToLoadData,
                    Localization.Format(Properties.Resources.DataOnDemandNamedParameterMultipleValues, valuesArray.Count, parameterName),
                    null);
                return false;
            }

            // Recorded only after the value checks pass, so a rejected parameter is still reported
            // as missing by VerifyNamedParameters.
            definedNamedParameters.Add(parameterName);
            parameters.Add(CreateNamedParameter(parameterName, valuesArray.ToArray(), externalType));
            return true;
        }

        private bool ProcessProcedureParameterArgument(InputParameterSettings argument, DataRowReader valueReader)
        {
            var procedureId = argument.GetProcedureId();
            if (procedureId == null)
            {
                Log.DebugFormat("No {0} metadata for procedure parameter {1}.", "ProcedureId", argument.Name);
                return false;
            }

            // Falls back to the id when there is no display name, so the messages and type lookups
            // always get a non-null name.
            var procedureName = argument.GetProcedureName() ?? procedureId;

            if (!ContainsProcedure(procedureId))
            {
                AddWarningNotification(
                    Properties.Resources.DataOnDemandNotLoadedTitle,
                    Localization.Format(Properties.Resources.DataOnDemandCouldNotFindProcedure, procedureName),
                    null);
                return false;
            }

            var parameterName = argument.GetParameterName();
            if (parameterName == null)
            {
                Log.DebugFormat(
                    "No {0} metadata for procedure parameter {1} (procedure id {2}).",
                    "ParameterName", argument.Name, procedureId);
                return false;
            }

            // Create the procedure parameter removing duplicate values.
            // The values are converted to string from Param dialog Types.
            var valueColumn = valueReader.Columns[0];
            var cursor = valueColumn.Cursor;
            var valueDataType = cursor.DataType;
            var externalType = GetProcedureParameterDataType(procedureId, procedureName, parameterName);
            var internalType = externalType.ToInternalDataType();

            // An ArrayList is used because it can hold null entries. Values are not de-duplicated
            // here, unlike the comment above suggests.
            var valuesArray = new ArrayList();

            bool nullsAllowed = ProcedureParameterAllowsNull(procedureId, procedureName, parameterName);

            while (valueReader.MoveNext())
            {
                if (cursor.CurrentDataValue.HasValidValue)
                {
                    var value = cursor.CurrentDataValue.ValidValue;
                    if (externalType.IsString() && value is string)
                    {
                        value = EscapeString(value as string);
                    }
                    var convertedValue = ConvertValue(value, valueDataType, internalType);
                    if (convertedValue != null)
                    {
                        valuesArray.Add(convertedValue);
                    }
                }
                else if (nullsAllowed)
                {
                    valuesArray.Add(null);
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Parameter had {0} values", valuesArray.Count);

                var sb = new StringBuilder();
                var sep = string.Empty;

                for (var i = 0; i < valuesArray.Count; i++)
                {
                    sb.Append(sep);
                    sep = ",";
                    if (i == 5)
                    {
                        sb.Append("...");
                        break;
                    }
                    sb.Append(valuesArray[i] == null ? "(null)" : valuesArray[i]);

                    Log.Debug(sb);
                }
            }

            // Stops the build when no argument remains, including the case where nulls were not
            // allowed and every row was empty.
            if (valuesArray.Count == 0)
            {
                return false;
            }

            parameters.Add(CreateReferencedParameter(procedureId, parameterName, valuesArray.ToArray(), externalType));
            return true;
        }

        private bool ProcessFilterParameterArgument(InputParameterSettings argument, DataRowReader valueReader)
        {
            var whereColumnIdsParameter = argument.GetColumnIds();
            if (whereColumnIdsParameter == null)
            {
                Log.DebugFormat("No {0} metadata for filter parameter {1}.", "ColumnIds", argument.Name);
                return false;
            }
            // The ids are comma separated and must line up one to one with the value reader's
            // columns. For example, "A,B" requires exactly two value columns.
            var columnIds = whereColumnIdsParameter.Split(',');

            if (columnIds.Length != valueReader.Columns.Count)
            {
                Log.DebugFormat(
                    "{0} metadata mismatch. Expected {1} columns but got ids for {2}.",
                    "ColumnIds",
                    valueReader.Columns.Count,
                    columnIds.Length);
                return false;
            }

            IList<string>? columnNames = null;
            var columnNameAttribute = argument.GetColumnNames();
            var haveColumnNames = false;
            if (columnNameAttribute != null)
            {
                try
                {
                    columnNames = DataOnDemandFunctionExecutor.ParseColumnNames(columnNameAttribute);
                    // The parsed names are used only when their count matches the ids. Otherwise
                    // the ids themselves serve as names.
                    haveColumnNames = columnNames.Count == columnIds.Length;
                }
                catch (ArgumentException)
                {
                    // The ParseColumnNames method cannot handle all column name formats.
                    // Ignoring the exception and falling back to the column ids as names.
                }
            }

            if (!haveColumnNames)
            {
                columnNames = new List<string>(whereColumnIdsParameter.Split(','));
            }

            var remappedColumnIds = new string[columnIds.Length];
            for (var i = 0; i < columnIds.Length; i++)
            {
                // At this point columnNames is always set, either parsed or built from the ids, so
                // the null-forgiving operator holds.
                remappedColumnIds[i] = RemapColumnId(columnIds[i], columnNames![i]);
            }

            // A single column may use any relation, with SetElement as the default. Both
            // attributes are parsed strictly, so unknown text throws instead of failing the build.
            if (remappedColumnIds.Length == 1)
            {
                var relation = ColumnFilterRelation.SetElement;
                var filterRelation = argument.GetFilterRelation();
                if (filterRelation != null)
                {
                    relation = (ColumnFilterRelation)Enum.Parse(typeof(ColumnFilterRelation), filterRelation);
                }

                var includeNull = false;
                string? includeNullAttr = argument.GetIncludeNull();
                if (includeNullAttr != null)
                {
                    includeNull = bool.Parse(includeNullAttr);
                }

                return ProcessSingleFilterParameter(remappedColumnIds[0], columnNames![0], relation, includeNull, valueReader);
            }

            string? filterRelationParameter = argument.GetFilterRelation();
            if (filterRelationParameter != null)
            {
                // Tuple filters only support set membership. Any other relation fails validation
                // here.
                Robustness.Validate((ColumnFilterRelation)Enum.Parse(typeof(ColumnFilterRelation), filterRelationParameter) == ColumnFilterRelation.SetElement, "Filter parameters involving more than one column can only use the SetElement filter relation");
            }

            return ProcessMultipleFilterParameters(remappedColumnIds, columnNames!, valueReader);
        }

        private bool ProcessSingleFilterParameter(string columnId, string columnName, ColumnFilterRelation relation, bool includeNull, DataRowReader valueReader)
        {
            if (!ContainsColumn(columnId))
            {
                AddWarningNotification(
                    Properties.Resources.DataOnDemandNotLoadedTitle,
                    Localization.Format(Properties.Resources.DataOnDemandCouldNotFindColumn, columnName),
                    null);
                return false;
            }

            var valueColumn = valueReader.Columns[0];
            var cursor = valueColumn.Cursor;
            var uniqueValues = new HashSet<object>();
            var fromType = valueReader.Columns[0].Properties.DataType;
            var externalColumnType = GetColumnDataType(columnId, columnName);
            var toType = externalColumnType.ToInternalDataType();

            while (valueReader.MoveNext())
            {
                if (cursor.CurrentDataValue.IsNullValue)
                {
                    // Any null among the picked values turns on the IS NULL branch, even when the
                    // include-null attribute was false.
                    includeNull = true;
                }
                else if (cursor.CurrentDataValue.HasValidValue)
                {
                    var value = cursor.CurrentDataValue.ValidValue;

                    // Unlike named and procedure parameters, escaping here depends on the source
                    // value type, not the column's database type.
                    if (DataType.String == fromType)
                    {
                        value = EscapeString(value as string);
                    }

                    var convertedValue = ConvertValue(value, fromType, toType);
                    if (convertedValue != null)
                    {
                        uniqueValues.Add(convertedValue);
                    }
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Parameter had {0} values", uniqueValues.Count);

                var sb = new StringBuilder();
                var sep = string.Empty;
                int i = 0;
                foreach (var o in uniqueValues)
                {
                    sb.Append(sep);
                    sep = ",";
                    if (i == 5)
                    {
                        sb.Append("...");
                        break;
                    }
                    sb.Append(o == null ? "(null)" : o);
                    Log.Debug(sb);
                    i++;
                }
            }

            // Range bounds take exactly one value. Zero values can still pass on to an IS NULL or
            // empty disjunction.
            if (ColumnFilterRelation.LessThanOrEqualToExpression == relation
                || ColumnFilterRelation.GreaterThanOrEqualToExpression == relation)
            {
                if (uniqueValues.Count > 1)
                {
                    AddErrorNotification(
                        Properties.Resources.DataOnDemandFailedToLoadData,
                        Localization.Format(Properties.Resources.DataOnDemand_RangeMinMultipleValues, uniqueValues.Count),
                        null);
                    return false;
                }
            }

            var disjuncts = new List<WhereParameterWrapper>();
            if (uniqueValues.Count > 0)
            {
                var valuesArray = new object[uniqueValues.Count];
                uniqueValues.CopyTo(valuesArray, 0);
                disjuncts.Add(CreateFilterParameter(relation, columnId, valuesArray, externalColumnType));
            }
            // Values and null are combined with OR, so the filter reads "column in (values) OR
            // column IS NULL".
            if (includeNull)
            {
                disjuncts.Add(CreateFilterParameterIsNull(columnId));
            }

            // Neither values nor null means there is no disjunct. The column is then not marked as
            // defined, and the build fails.
            if (AddDisjunction(disjuncts))
            {
                definedFilterParameters.Add(columnId);
                return true;
            }

            return false;
        }

        private bool ProcessMultipleFilterParameters(IList<string> columnIds, IList<string> columnNames, DataRowReader valueReader)
        {
            var numberOfColumnsInValues = columnIds.Count;

            // These arrays are filled by index against the value reader's columns. The caller has
            // already checked that their count equals columnIds.Count.
            var valueCursors = new DataValueCursor[numberOfColumnsInValues];
            var fromTypes = new DataType[numberOfColumnsInValues];
            var externalColumnTypes = new ExternalDataTypeWrapper[numberOfColumnsInValues];
            var toTypes = new DataType[numberOfColumnsInValues];
            var comparers = new IComparer[numberOfColumnsInValues];

            for (var i = 0; i < valueReader.Columns.Count; i++)
            {
                valueCursors[i] = valueReader.Columns[i].Cursor;
                fromTypes[i] = valueReader.Columns[i].Properties.DataType;
                var columnId = columnIds[i];
                var columnName = columnNames[i];
                if (!ContainsColumn(columnId))
                {
                    AddWarningNotification(
                        Properties.Resources.DataOnDemandNotLoadedTitle,
                        Localization.Format(Properties.Resources.DataOnDemandCouldNotFindColumn, columnName),
                        null);
                    return false;
                }
                externalColumnTypes[i] = GetColumnDataType(columnId, columnName);
                toTypes[i] = externalColumnTypes[i].ToInternalDataType();
                comparers[i] = valueReader.Columns[i].Properties.Comparer;
            }

            var values = new List<object?[]>();
            while (valueReader.MoveNext())
            {
                var included = true;
                var tuple = new object?[valueReader.Columns.Count];
                for (var i = 0; i < valueReader.Columns.Count; i++)
                {
                    if (valueCursors[i].CurrentDataValue.IsNullValue)
                    {
                        tuple[i] = null;
                    }
                    else if (valueCursors[i].CurrentDataValue.HasValidValue)
                    {
                        var value = valueCursors[i].CurrentDataValue.ValidValue;

                        if (DataType.String == fromTypes[i])
                        {
                            value = EscapeString(value as string);
                        }

                        // Conversion here only tests whether the value converts. The tuple keeps
                        // the unconverted value, which is converted again when the tuple is
                        // emitted. A row with any unconvertible component is dropped entirely.
                        if (ConvertValue(value, fromTypes[i], toTypes[i]) != null)
                        {
                            tuple[i] = value;
                        }
                        else
                        {
                            included = false;
                            break;
                        }
                    }
                }

                if (included)
                {
                    values.Add(tuple);
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Parameter had {0} values", values.Count);
            }

            var comparer = new MultiComparer(comparers);

            // Sorting puts equal tuples next to each other, so the loop below drops duplicates by
            // comparing each tuple only with the one before it.
            values.Sort(comparer);

            var tupleBuilder = CreateTupleBuilder(importContext, columnIds);
            object?[]? prevTuple = null;
            foreach (var tuple in values)
            {
                // For example, sorted (1,a),(1,a),(2,b) gives two tuples. A tuple that compares
                // equal to the previous one is skipped.
                if (prevTuple == null || comparer.Compare(prevTuple, tuple) != 0)
                {
                    tupleBuilder.BeginTuple();
                    for (int i = 0; i < numberOfColumnsInValues; i++)
                    {
                        var externalValue = tuple[i] == null ? null : ConvertValue(tuple[i]!, fromTypes[i], toTypes[i]);
                        tupleBuilder.AddTupleComponent(columnIds[i], externalValue, externalColumnTypes[i]);
                    }
                    tupleBuilder.FinishTuple();
                }
                prevTuple = tuple;
            }

            var disjuncts = tupleBuilder.GetDisjuncts();
            if (AddDisjunction(disjuncts))
            {
                // Every column in the tuple becomes defined, which satisfies the required checks
                // for each of them.
                definedFilterParameters.AddRange(columnIds);
                return true;
            }

            return false;
        }

        private bool AddDisjunction(IList<WhereParameterWrapper> disjuncts)
        {
            // An empty list means nothing to filter on. Callers treat that as a failed parameter.
            if (disjuncts.Count == 0)
            {
                return false;
            }

            if (disjuncts.Count == 1)
            {
                parameters.Add(disjuncts[0]);
            }
            else
            {
                // Two or more disjuncts are combined with OR. Separate parameters in the list are
                // left for the implementation to combine.
                parameters.Add(CreateCompositeParameter(AndOrExpression.Or, disjuncts));
            }

            return true;
        }

        private void AddWarningNotification(string title, string summary, string? details)
        {
            // The notification service may be absent from the context. The message is then
            // silently dropped, and only the return value signals the failure.
            importContext.GetService<NotificationService>()?.AddWarningNotification(title, summary, details);
        }

        private void AddErrorNotification(string title, string summary, string? details)
        {
            importContext.GetService<NotificationService>()?.AddErrorNotification(title, summary, details);
        }

        /// <summary>
        /// Wrapper around a database specific where parameter.
        /// </summary>
        protected abstract class WhereParameterWrapper
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="WhereParameterWrapper"/> class.
            /// </summary>
            protected WhereParameterWrapper()
            {
            }
        }

        /// <summary>
        /// Enum for and / or combinations.
        /// </summary>
        protected enum AndOrExpression
        {
            /// <summary>
            /// And expression.
            /// </summary>
            And,
            /// <summary>
            /// Or expression.
            /// </summary>
            Or
        }

        /// <summary>
        /// Represents an external (database) datatype.
        /// </summary>
        protected abstract class ExternalDataTypeWrapper
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ExternalDataTypeWrapper"/> class.
            /// </summary>
            protected ExternalDataTypeWrapper()
            {
            }

            /// <summary>
            /// Converts the external (database) datatype to an internal datatype.
            /// </summary>
            /// <returns>An internal datatype equivalent to this db datatype.</returns>
            public abstract DataType ToInternalDataType();

            /// <summary>
            /// Tells if the external type is a string type, requiring for example
            /// escaping of the contents.
            /// </summary>
            public abstract bool IsString();
        }

        /// <summary>
        /// Builder for creating filters on tuples.
        /// </summary>
        protected interface ITupleFilterParameterBuilder
        {
            /// <summary>
            /// Begins a new tuple.
            /// </summary>
            void BeginTuple();

            /// <summary>
            /// Adds a component part of the tuple.
            /// </summary>
            /// <param name="columnId">The column id.</param>
            /// <param name="value">The part of the tuple (or null).</param>
            /// <param name="externalType">The column datatype.</param>
            void AddTupleComponent(string columnId, object? value, ExternalDataTypeWrapper externalType);

            /// <summary>
            /// Marks the end of a tuple.
            /// </summary>
            void FinishTuple();

            /// <summary>
            /// Ends the building of disjuncts (tuples).
            /// </summary>
            /// <returns></returns>
            IList<WhereParameterWrapper> GetDisjuncts();
        }

        /// <summary>
        /// Compares value tuples position by position, using one comparer per position.
        /// </summary>
        internal class MultiComparer : IComparer<object?[]>, IComparer
        {
            private readonly IComparer[] comparers;

            public MultiComparer(IComparer[] comparers)
            {
                this.comparers = comparers;
            }

            public int Compare(object?[] x, object?[] y)
            {
                // Arrays whose length differs from the comparer count fall back to the default
                // comparer instead of being compared position by position.
                if (x.Length != comparers.Length || y.Length != comparers.Length)
                {
                    return Comparer.Default.Compare(x, y);
                }

                for (int i = 0; i < comparers.Length; i++)
                {
                    // The first position that differs decides the order, as in a lexicographic
                    // comparison.
                    var result = comparers[i].Compare(x[i], y[i]);
                    if (result != 0)
                    {
                        return result;
                    }
                }

                return 0;
            }

            int IComparer.Compare(object x, object y)
            {
                // Non-array arguments fall back to the default comparer.
                var first = x as object?[];
                var second = y as object?[];

                if (first == null || second == null)
                {
                    return Comparer.Default.Compare(x, y);
                }
                return Compare(first, second);
            }
        }
    }
}
