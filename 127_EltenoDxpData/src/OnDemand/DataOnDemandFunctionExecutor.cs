using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.OnDemand
{
    /// <summary>
    /// Base class for discovery function executors.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class DataOnDemandFunctionExecutor : IFunctionExecutor
    {
        /// <summary>
        /// Possible where-parts in compound expressions.
        /// </summary>
        internal enum AndOrExpression
        {
            /// <summary>
            /// An AND-expression
            /// </summary>
            And,
            /// <summary>
            /// An OR-expression
            /// </summary>
            Or,
        }

        /// <summary>
        /// Key for the type of the parameter.
        /// </summary>
        public const string ParameterType = "ParameterType";
        /// <summary>
        /// Key for the name of the named parameter.
        /// </summary>
        public const string ParameterName = "ParameterName";
        /// <summary>
        /// Key for the id(s) of the column(s) to select on for a filter parameter.
        /// </summary>
        public const string ColumnIds = "ColumnIds";
        /// <summary>
        /// Key for the name(s) of the column(s) to select on for a filter parameter.
        /// </summary>
        public const string ColumnNames = "ColumnNames";
        /// <summary>
        /// Key for the id of the procedure to call for a procedure parameter.
        /// </summary>
        public const string ProcedureId = "ProcedureId";
        /// <summary>
        /// Key for the name of the procedure to call for a procedure parameter.
        /// </summary>
        public const string ProcedureName = "ProcedureName";
        /// <summary>
        /// Key for the filter relation of a filter parameter.
        /// </summary>
        public const string FilterRelation = "FilterRelation";
        /// <summary>
        /// Key for if the <see cref="ColumnExpression.SetElement(string)"/> should include null.
        /// </summary>
        public const string IncludeNull = "IncludeNull";
        /// <summary>
        /// Key for if the <see cref="ColumnExpression.SetElement(string)"/> should be of distinct values.
        /// </summary>
        public const string DistinctValues = "Distinct";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DataOnDemandFunctionExecutor));

        /// <summary>
        /// Fetches the parameter type from the input parameter.
        /// </summary>
        public static ParamType GetParameterType(InputParameter inputParameter)
        {
            string paramType;
            // The key must be present and must hold the name of a ParamType member exactly. A
            // missing key throws InvalidOperationException, and an unknown name makes Enum.Parse
            // throw ArgumentException.
            if (inputParameter.Settings.TryGetValue(ParameterType, out paramType))
            {
                return (ParamType)Enum.Parse(typeof(ParamType), paramType);
            }
            throw ExceptionHelper.InvalidOperation("Unknown parameter type");
        }

        /// <summary>
        /// Parses the column names.
        /// </summary>
        public static IList<string> ParseColumnNames(string columnNames)
        {
            // Expects bracketed names separated by commas, with "]]" as an escaped closing bracket
            // inside a name. Parsing stops without error at the first part that does not fit, so
            // "[A],[B" yields only A, and input that does not start with '[' yields an empty list.
            // Null or empty input throws.
            Robustness.ValidateArgumentNotNullOrEmptyString("columnNames", columnNames);
            List<string> names = new List<string>();
            int parsed = 0;
            while (columnNames[parsed] == '[')
            {
                int nameEnd = columnNames.IndexOf(']', parsed + 1);
                // Skips each doubled bracket so the real closing bracket is found. For example, in
                // "[a]]b]" the name ends at the last ']'.
                while (nameEnd >= 0 && columnNames.Length > nameEnd + 1 && columnNames[nameEnd + 1] == ']')
                {
                    nameEnd = columnNames.IndexOf(']', nameEnd + 2);
                }
                if (nameEnd < 0) break;
                nameEnd++;
                names.Add(ExpressionUtilities.UnescapeIdentifier(columnNames.Substring(parsed, nameEnd - parsed)));
                // A name must be followed by a comma for parsing to continue. Any other character
                // ends the list.
                if (columnNames.Length <= nameEnd || columnNames[nameEnd] != ',')
                {
                    break;
                }
                parsed = nameEnd + 1;
            }
            return (names);
        }

        /// <summary>
        /// Executes the data on demand function.
        /// </summary>
        public abstract IEnumerable<PromptRequest> ExecuteFunction(DataFunctionInvocation invocation);

        /// <summary>
        /// Gets the prompt requests for a discovery function.
        /// </summary>
        public abstract IEnumerable<PromptRequest> GetPromptRequests(ImportContext importContext, DataFunctionDefinition functionDefinition);

        /// <summary>
        /// See <see cref="IFunctionExecutor.NameHandling"/>
        /// </summary>
        public DataFunctionNameHandling NameHandling
        {
            get
            {
                return DataFunctionNameHandling.None;
            }
        }

        /// <summary>
        /// See <see cref="IFunctionExecutor.IsCustom"/>
        /// </summary>
        public bool IsCustom
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves a list of the arguments that should be passed to the ExecuteFunction delegate.
        /// Will throw InvalidOperationException if one or more required arguments, as stated in the
        /// function definition is missing.
        /// </summary>
        public static List<Pair<InputParameterSettings, DataRowReader>> GetInputArguments(DataFunctionInvocation invocation,
            string connectionName)
        {
            List<Pair<InputParameterSettings, DataRowReader>> argumentList = new List<Pair<InputParameterSettings, DataRowReader>>();
            // Every input in the definition is treated as required, and the order of the returned
            // list follows the definition. A single missing argument fails the whole call, and
            // only its name is logged at debug level.
            foreach (InputParameter ip in invocation.DataFunctionDefinition.InputParameters)
            {
                DataRowReader rr;
                if (!invocation.TryGetInput(ip.Name, out rr))
                {
                    Log.DebugFormat("Required argument {0} for connection {1} function missing.", ip.Name, connectionName);
                    throw ExceptionHelper.InvalidOperation("Required argument missing.");
                }

                argumentList.Add(new Pair<InputParameterSettings, DataRowReader>(new InputParameterSettings(ip), rr));
            }
            return argumentList;
        }

        /// <summary>
        /// See <see cref="IFunctionExecutor.IsEnabled"/>
        /// </summary>
        public bool IsEnabled(IServiceProvider serviceProvider)
        {
            return true;
        }
    }
}
