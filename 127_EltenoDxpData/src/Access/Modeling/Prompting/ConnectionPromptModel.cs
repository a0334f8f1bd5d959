/*
 * Holds the prompts of one data connection and table, and lets a caller read, parse and store the
 * values picked for each prompt. Definitions are kept in mutable form so that TrySetPromptValues
 * and SetPromptValues can replace a prompt's selection in place. TrySetPromptValues can first send
 * raw input to the data source for parsing, then parses the rest locally and checks range order.
 * GetDataForPrompt asks the data source for a prompt's choices. It filters them by the selections
 * of all earlier prompts, so prompts are meant to be filled in index order. The adapter context,
 * credentials, cache settings and schema are all captured once at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;

namespace Elteno.Dxp.Data.Access.Modeling.Prompting
{
    sealed class ConnectionPromptModel
    {
        /// <summary>
        /// Mutable copies of the definitions, in prompt order; the index used by every public
        /// method points into this list.
        /// </summary>
        private readonly List<MutablePromptDefinition> promptDefinitions;
        /// <summary>
        /// Named parameter values supplied up front; GetParameterValues uses them only for
        /// parameters that no earlier prompt has set.
        /// </summary>
        private readonly IReadOnlyDictionary<string, IList<object>> preFilledNamedParameterValues;

        private readonly DataAdapterExecutionContext executionContext;
        private readonly AdapterCredentials transientCredentials;
        private readonly DataAccessDataSourceLink dataSourceLink;
        private readonly CacheSettingsForDataAccessSource cacheSettings;
        private readonly AdapterDataSchema adapterDataSchema;

        public ConnectionPromptModel(ManagedDataConnection managedDataConnection,
            DataTableSchema tableSchema,
            string tableName,
            IEnumerable<PromptDefinition> promptDefinitions,
            IReadOnlyDictionary<string, IList<object>> preFilledNamedParameterValues)
        {
            TableSchema = tableSchema;
            TableName = tableName;
            ConnectionName = managedDataConnection.Name;
            // Each definition is turned into its mutable form so its SelectedValues can be
            // reassigned later.
            this.promptDefinitions = promptDefinitions.Select(p => p.AsMutable()).ToList();
            this.preFilledNamedParameterValues = preFilledNamedParameterValues;

            executionContext = new DataAdapterExecutionContext(managedDataConnection);
            transientCredentials = managedDataConnection.TransientCredentials;

            // Only the cache settings are taken from the link of this newly created connection.
            var dataConnectionLink = managedDataConnection.CreateDataConnection().DataConnectionLink;
            cacheSettings = dataConnectionLink.CacheSettings;

            var managedDataConnectionLink = managedDataConnection.ManagedDataConnectionLink;
            dataSourceLink = managedDataConnectionLink.ManagedDataSource.DataSourceLink;
            adapterDataSchema = managedDataConnectionLink.ExtendedAdapterDataSchema;
            // A non-positive capability leaves MaximumMarkingInQuerySize null.
            int maximumMarkingInQuerySize = managedDataConnection.ConsolidatedCapabilities.SqlQueryCapabilities.MaximumMarkingInQuerySize;
            if (maximumMarkingInQuerySize > 0)
            {
                MaximumMarkingInQuerySize = maximumMarkingInQuerySize;
            }
        }

        public static string DisplayTextEmpty
        {
            get
            {
                return Resources.Formatter_EmptyString;
            }
        }

        /// <summary>
        /// Null unless the connection reports a positive limit.
        /// </summary>
        public int? MaximumMarkingInQuerySize { get; private set; }

        public DataTableSchema TableSchema { get; private set; }

        public string TableName { get; private set; }

        public string ConnectionName { get; private set; }

        /// <summary>
        /// Builds a new list of immutable definitions on every read, so a caller's list does not
        /// change with later selections.
        /// </summary>
        public IReadOnlyList<PromptDefinition> PromptDefinitions
        {
            get
            {
                return promptDefinitions.Select(p => p.AsImmutable()).ToList();
            }
        }

        /// <summary>
        /// Format a DateTime object according to the DataValueType.
        /// </summary>
        public static string Format(DateTime dateTime, DataValueType dataValueType)
        {
            if (dataValueType == DataValueType.DateTime)
            {
                return dateTime.ToString("G", CultureInfo.CurrentCulture);
            }
            else if (dataValueType == DataValueType.Date)
            {
                return dateTime.ToString("d", CultureInfo.CurrentCulture);
            }
            else
            {
                return dateTime.ToString("T", CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Check if the value's output to json must be formatted into a string.
        /// </summary>
        public static bool ValueNeedsFormattingForJson(DataValueType valueType)
        {
            return valueType.IsTime || valueType == DataValueType.TimeSpan;
        }

        /// <summary>
        /// Format either the PromptValue's value or its Display value or both.
        /// </summary>
        /// <returns>The list of formatted values, the format is used for exporting.</returns>
        public IEnumerable<JsonBundle> FormatValues(int promptIndex, IEnumerable<PromptValue> promptValues)
        {
            DataValueType valueType = promptDefinitions[promptIndex].ValueType;

            IDataFormatter formatter = GetFormatter(promptIndex);
            return promptValues.Select(promptValue =>
            {
                var value = promptValue.Value;
                if (value == null)
                {
                    return null;
                }

                var jsonBundle = promptValue.ToJson();
                if (string.IsNullOrEmpty(promptValue.DisplayName))
                {
                    if (valueType.IsTime)
                    {
                        jsonBundle["displayValue"] = Format((DateTime)value, valueType);
                    }
                    else
                    {
                        jsonBundle["displayValue"] = formatter.Format(value);
                    }
                }
                if (ValueNeedsFormattingForJson(promptDefinitions[promptIndex].ValueType))
                {
                    jsonBundle["value"] = formatter.Format(value);
                }
                return jsonBundle;
            });
        }

        /// <summary>
        /// Get the selected PromptValues.
        /// </summary>
        public IReadOnlyList<PromptValue> GetPromptValues(int promptIndex)
        {
            return promptDefinitions[promptIndex].SelectedValues;
        }

        /// <summary>
        /// Returns false and the adapter's message if external parsing fails. Otherwise every raw
        /// value is parsed and the successful ones become the prompt's selection, even when others
        /// fail. errorMessages then holds one entry per raw value, in input order, and the result
        /// is true only if every value parsed.
        /// </summary>
        public bool TrySetPromptValues(int promptIndex,
            IReadOnlyList<JsonBundle> rawValues,
            CancellationToken cancellationToken,
            out IReadOnlyList<string> errorMessages)
        {
            MutablePromptDefinition definition = promptDefinitions[promptIndex];

            Dictionary<string, ParsedPromptValue> parsedPromptValues;
            if (!DoExternalValueParsing(definition.AsImmutable(), rawValues, cancellationToken, out parsedPromptValues, out errorMessages))
            {
                return false;
            }

            List<ParsedPromptValue> parsedValues = ParsePromptValues(promptIndex, rawValues, parsedPromptValues);

            // For a non-string range, the code expects at least two parsed values, the lower bound
            // first. For example, 10 then 5 gives 10.CompareTo(5) > 0, so the second value becomes
            // an invalid-range error: only 10 is stored and the method returns false. String
            // ranges are never order-checked.
            if (definition.SelectedPromptType == PromptType.Range && definition.ValueType != DataValueType.String)
            {
                var first = parsedValues[0].Success ? parsedValues[0].PromptValue.Value as IComparable : null;
                if (first != null && parsedValues[1].Success && first.CompareTo(parsedValues[1].PromptValue.Value) > 0)
                {
                    parsedValues[1] = new ParsedPromptValue(null, Resources.ConnectionPrompt_InvalidRange);
                }
            }

            definition.SelectedValues = parsedValues.Where(v => v.Success).Select(v => v.PromptValue).ToList();
            errorMessages = parsedValues.Select(v => v.ErrorMessage).ToList();

            return parsedValues.All(v => v.Success);
        }

        /// <summary>
        /// Convert JsonObjects to a list of ParsedPromptValues, parsing all userInput.
        /// </summary>
        /// <param name="rawValues">The raw value is a JsonBundle in the form:
        ///   { "value": an object or string, "displayValue": a string, "invariantDisplayValue": a string }
        ///   strings are parsed according to the DataValueType of the PromptDefinition.
        /// </param>
        private List<ParsedPromptValue> ParsePromptValues(int promptIndex,
            IReadOnlyList<JsonBundle> rawValues,
            IDictionary<string, ParsedPromptValue> externallyParsedValues)
        {
            MutablePromptDefinition promptDefinition = promptDefinitions[promptIndex];

            var parsedPromptValues = new List<ParsedPromptValue>(rawValues.Count);
            IDataFormatter formatter = GetFormatter(promptIndex);
            // The CLR type that non-string typed values are converted to.
            Type targetType = promptDefinitions[promptIndex].ValueType.ToDataType().RepresentationType;

            // Lazy, so the visitor runs only after a display string fails to parse. The visitor
            // throws for every type except the numeric types and TimeSpan.
            var validationErrorMessageGetter = new Lazy<string>(() =>
            {
                return promptDefinition.ValueType.Accept(new ValidationErrorMessageGetter());
            });

            foreach (JsonBundle item in rawValues)
            {
                var valueObject = item.GetObject("value");
                var displayValue = item.GetString("displayValue", null);
                var invariantDisplayValue = item.GetString("invariantDisplayValue", null);

                ParsedPromptValue parsedValue;
                if (valueObject == null)
                {
                    if (externallyParsedValues != null)
                    {
                        // When external parsing ran, every display string without a typed value
                        // was sent to the data source, so each one is looked up here by its exact
                        // text.
                        parsedValue = externallyParsedValues[displayValue];
                    }
                    else if (formatter.TryParse(displayValue, out valueObject))
                    {
                        var promptValue = new MutablePromptValue
                        {
                            Value = valueObject,
                            DisplayName = formatter.Format(valueObject),
                            InvariantDisplayName = invariantDisplayValue,
                        };
                        parsedValue = new ParsedPromptValue(displayValue, promptValue.AsImmutable());
                    }
                    else
                    {
                        // A failed parse keeps the user's text together with the type-specific
                        // error message.
                        parsedValue = new ParsedPromptValue(displayValue, validationErrorMessageGetter.Value);
                    }
                }
                else
                {
                    // A string value is parsed with the prompt's formatter, so a time value
                    // arriving as text goes through the invariant date-time parser. Any other
                    // object is converted to the representation type with the invariant culture.
                    string stringValue = valueObject as string;

                    valueObject = stringValue != null
                        ? formatter.Parse(stringValue)
                        : Convert.ChangeType(valueObject, targetType, CultureInfo.InvariantCulture);

                    var promptValue = new MutablePromptValue
                    {
                        Value = valueObject,
                        DisplayName = displayValue ?? formatter.Format(valueObject),
                        InvariantDisplayName = invariantDisplayValue,
                    };
                    parsedValue = new ParsedPromptValue(null, promptValue.AsImmutable());
                }

                parsedPromptValues.Add(parsedValue);
            }

            return parsedPromptValues;
        }

        /// <summary>
        /// If the definition requests external value parsing, then perform it.
        /// </summary>
        private bool DoExternalValueParsing(PromptDefinition promptDefinition,
            IReadOnlyList<JsonBundle> rawValues,
            CancellationToken cancellationToken,
            out Dictionary<string, ParsedPromptValue> parsedPromptValues,
            out IReadOnlyList<string> errorMessages)
        {
            parsedPromptValues = null;
            errorMessages = null;
            if (promptDefinition.ExternalValueParsing)
            {
                // identify user input which is not typed value
                List<string> externalInput =
                    rawValues.Where(v => !v.ContainsKey("value"))
                        .Select(v => (string)v["displayValue"])
                        .Distinct(StringComparer.Ordinal)
                        .ToList();

                if (externalInput.Count > 0)
                {
                    DataAdapterMethodResult<IReadOnlyList<ParsedPromptValue>> result =
                        dataSourceLink.ParsePromptValues(executionContext, transientCredentials, promptDefinition, adapterDataSchema, externalInput, cancellationToken);
                    if (!result.Successful)
                    {
                        // Adapter failure reduces to a single short message and leaves the
                        // selection untouched.
                        errorMessages = new[] { result.Error.GetShortDisplayMessage() };
                        return false;
                    }
                    parsedPromptValues = result.Content.ToDictionary(ppv => ppv.UserInput, StringComparer.Ordinal);
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the definition with the selectedValues, without parsing.
        /// </summary>
        public void SetPromptValues(int promptIndex, IEnumerable<PromptValue> values)
        {
            promptDefinitions[promptIndex].SelectedValues = values.ToList();
        }

        /// <summary>
        /// The filter and the parameters come only from prompts before promptIndex, so the choices
        /// offered depend on the earlier selections. nodeToExpand is passed through for
        /// hierarchical values.
        /// </summary>
        public DataAdapterMethodResult<ValuesNode> GetDataForPrompt(int promptIndex, CancellationToken cancellationToken, ValuesNode nodeToExpand = null)
        {
            return dataSourceLink.GetDataForPrompt(executionContext,
                transientCredentials,
                cacheSettings,
                adapterDataSchema,
                TableSchema,
                PromptDefinitions[promptIndex],
                GetFilterExpression(promptIndex),
                GetParameterValues(promptIndex),
                nodeToExpand,
                cancellationToken);
        }

        /// <summary>
        /// Time types use the invariant date-time formatter. A number formatter that supports
        /// automatic decimals is cloned before its DecimalDigitsMode is set to Auto, so the
        /// formatter held by the data type is not changed.
        /// </summary>
        internal IDataFormatter GetFormatter(int promptIndex)
        {
            var valueType = promptDefinitions[promptIndex].ValueType;
            if (valueType.IsTime)
            {
                return InvariantDateTimeDataFormatter.Instance;
            }

            IDataFormatter formatter = valueType.ToDataType().Formatter;
            if (formatter is NumberFormatter && ((NumberFormatter)formatter).SupportsAutoDecimals)
            {
                var autoFormatter = (NumberFormatter)((NumberFormatter)formatter).Clone();
                autoFormatter.DecimalDigitsMode = DecimalDigitsMode.Auto;
                formatter = autoFormatter;
            }
            return formatter;
        }

        private SqlExpression GetFilterExpression(int promptIndex)
        {
            var builder = new PromptExpressionBuilder(GetPromptsBeforeIndex(promptIndex), TableSchema);
            return builder.Build();
        }

        /// <summary>
        /// Builds the parameters from three sources. First come the named-parameter prompts before
        /// promptIndex. Next come the pre-filled values for names those prompts did not set, each
        /// looked up in the table schema for its value type. Last come the user-defined attributes
        /// of every column and named parameter that has any.
        /// </summary>
        private SqlParameterCollection GetParameterValues(int promptIndex)
        {
            Dictionary<string, SqlParameterValue> parameterValues = GetPromptsBeforeIndex(promptIndex).Where(p => p.IsNamedParameterType).ToDictionary(p => p.Name, p => p.AsSqlParameterValue());
            foreach (KeyValuePair<string, IList<object>> keyValuePair in preFilledNamedParameterValues)
            {
                if (!parameterValues.ContainsKey(keyValuePair.Key))
                {
                    DataTableNamedParameter parameter = TableSchema.NamedParameters[keyValuePair.Key];

                    parameterValues.Add(keyValuePair.Key, SqlQueryFactory.CreateParameterValue(parameter.ValueType, keyValuePair.Value));
                }
            }

            Dictionary<string, ReadOnlyAttributes> columnAttributes = TableSchema.Columns
                    .Where(c => c.UserDefinedAttributes.Any())
                    .ToDictionary(p => p.Name, p => p.UserDefinedAttributes);

            Dictionary<string, ReadOnlyAttributes> parameterAttributes = TableSchema.NamedParameters
                    .Where(p => p.UserDefinedAttributes.Any())
                    .ToDictionary(p => p.Name, p => p.UserDefinedAttributes);

            return new SqlParameterCollection(parameterValues)
                   .AddUserDefinedAttributes(columnAttributes, parameterAttributes);
        }

        /// <summary>
        /// Deferred; enumerating it reads the definitions' current selections at that moment.
        /// </summary>
        private IEnumerable<PromptDefinition> GetPromptsBeforeIndex(int promptIndex)
        {
            return promptDefinitions.Take(promptIndex).Select(d => d.AsImmutable());
        }

        /// <summary>
        /// Picks the error message shown when a display string fails to parse. Only Decimal,
        /// Double, Float and TimeSpan have a message; every other type throws.
        /// </summary>
        private sealed class ValidationErrorMessageGetter : IDataValueTypeVisitor<string>
        {
            public string VisitBinary()
            {
                throw ExceptionHelper.NotImplemented("Validation should already have been performed client-side.");
            }
            public string VisitBool()
            {
                throw ExceptionHelper.NotImplemented("Validation should already have been performed client-side.");
            }

            public string VisitDate()
            {
                throw ExceptionHelper.NotImplemented("Validation should already have been performed client-side.");
            }

            public string VisitDateTime()
            {
                throw ExceptionHelper.NotImplemented("Validation should already have been performed client-side.");
            }

            public string VisitDecimal()
            {
                return Elteno.Dxp.Data.Properties.Resources.ConnectionPrompt_ErrorNumberOutsideRange;
            }

            public string VisitDouble()
            {
                return Elteno.Dxp.Data.Properties.Resources.ConnectionPrompt_ErrorNumberOutsideRange;
            }

            public string VisitFloat()
            {
                return Elteno.Dxp.Data.Properties.Resources.ConnectionPrompt_ErrorNumberOutsideRange;
            }

            public string VisitInt()
            {
                throw ExceptionHelper.NotImplemented("Validation should already have been performed client-side.");
            }

            public string VisitLong()
            {
                throw ExceptionHelper.NotImplemented("Validation should already have been performed client-side.");
            }

            public string VisitString()
            {
                throw ExceptionHelper.NotImplemented("Validation should already have been performed client-side.");
            }

            public string VisitTime()
            {
                throw ExceptionHelper.NotImplemented("Validation should already have been performed client-side.");
            }

            public string VisitTimeSpan()
            {
                return Resources.ConnectionPrompt_ErrorTimeSpanInvalid;
            }
        }
    }
}
