/*
 * Runs an SQL query over an ODBC connection and streams each result row into an SBDF table writer,
 * reporting driver failures as adapter error objects rather than exceptions. ExecuteQueryCore
 * transforms the query, extracts its named parameters and formats the SQL text, then hands a
 * delegate to the native query tracker service. That delegate opens a new connection, binds the
 * parameters and reads the rows. Before the first row it builds one converter per column with
 * CreateValueWriter, pairing the type the driver reports with the schema type derived from the
 * untransformed query. Null cells become an invalid-value marker, cancellation is checked after
 * each row and also cancels the running command, and a null return means success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using OdbcException = System.Data.Odbc.OdbcException;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Keeps its collaborators for the lifetime of the instance; each ExecuteQueryCore call opens
    /// and closes its own connection, so no connection state is carried between queries.
    /// </summary>
    internal class StandardQueryExecutor : IQueryExecutor
    {

        public StandardQueryExecutor(IDataAdapterExecutionContext executionContext,
            IConnectionStringProvider connectionStringProvider, IQueryFormatter queryFormatter, IQueryTransformer queryTransformer, SqlTypeScope typeScope, IDataBaseInfoProvider dbInfoProvider)
        {
            this.executionContext = executionContext;
            this.connectionProvider = connectionStringProvider;
            this.queryFormatter = queryFormatter;
            this.queryTransformer = queryTransformer;
            this.typeScope = typeScope;
            this.dbInfoProvider = dbInfoProvider;
        }

        /// <summary>
        /// Frame 0 of a stack trace taken in the static initializer belongs to this class, so the
        /// logger is named after StandardQueryExecutor.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().DeclaringType);
        private readonly IQueryTransformer queryTransformer;

        private readonly IQueryFormatter queryFormatter;
        private readonly IConnectionStringProvider connectionProvider;

        private readonly SqlTypeScope typeScope;
        private readonly IDataBaseInfoProvider dbInfoProvider;
        private readonly IDataAdapterExecutionContext executionContext;
        /// <summary>
        /// Chooses a converter once per column, first by the schema type and then by the runtime
        /// type the driver returns. Any pair not matched falls out of the switch to the TimeSpan
        /// check and finally to Convert.ChangeType. Each returned delegate writes exactly one value
        /// to the writer per call, which keeps the writer's column position in step with the
        /// reader.
        /// </summary>
        public static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType)
        {
            TypeCode schemaTypeCode = Type.GetTypeCode(schemaColumnType);
            TypeCode runtimeTypeCode = Type.GetTypeCode(runtimeColumnType);

            switch (schemaTypeCode)
            {
                case TypeCode.Double:
                    {
                        switch (runtimeTypeCode)
                        {
                            case TypeCode.Double:
                                return (o) => writer.AddValue((double)o);
                            case TypeCode.Decimal:
                                // An explicit decimal-to-double conversion never throws but may
                                // round values with many significant digits.
                                return (o) => writer.AddValue((double)(decimal)o);
                            case TypeCode.Int64:
                                return (o) => writer.AddValue((double)(long)o);
                        }
                        break;
                    }

                case TypeCode.String:
                    {
                        if (runtimeTypeCode == TypeCode.String)
                        {
                            return (o) => writer.AddValue((string)o);
                        }


                        // Binary data bound for a string column is decoded with Encoding.Default,
                        // so the text produced depends on the runtime's default encoding.
                        if (runtimeColumnType == typeof(byte[]))
                        {
                            return o => {
                                string val = Encoding.Default.GetString((byte[])o);
                                writer.AddValue(val);
                            };
                        }

                        break;
                    }

                case TypeCode.DateTime:
                    {
                        switch (runtimeTypeCode)
                        {
                            case TypeCode.DateTime:
                                return (o) => writer.AddValue((DateTime)o);
                            // String dates are parsed with the current culture; text that does not
                            // parse, such as "n/a", is written as the same invalid marker used for
                            // DBNull instead of failing the query.
                            case TypeCode.String:
                                return (o) =>
                                {
                                    if (DateTime.TryParse(o.ToString(), out DateTime val))
                                    {
                                        writer.AddValue(val);
                                    }
                                    else
                                    {
                                        writer.AddValue(StdfValueType.Int.InvalidValue);
                                    }
                                };
                        }
                        break;
                    }

                case TypeCode.Boolean:
                    {
                        switch (runtimeTypeCode)
                        {
                            case TypeCode.Boolean:
                                return (o) => writer.AddValue((bool)o);
                            // SQL Server uses either -1 or 0 for true/false
                            case TypeCode.Int16:
                                // Any non-zero value counts as true, so both -1 and 1 become true.
                                return (o) => writer.AddValue((short)o != 0);
                            case TypeCode.Int32:
                                return (o) => writer.AddValue((int)o != 0);
                            // Some databases do not have a bool datatype and uses pseudo bools.
                            case TypeCode.String:
                                return (o) =>
                                {
                                    string val = (string)o;
                                    // Empty text and exactly "0" are false, as is text whose
                                    // upper-cased first character is F or N; everything else is
                                    // true. For example "no" and "f" give false, while "Y", "1"
                                    // and "00" give true, because "00" is not exactly "0" and
                                    // starts with neither letter.
                                    var result = !string.IsNullOrEmpty(val) && !val.Equals("0", StringComparison.Ordinal) && !Strings.ContainsOrdinal("FN", val.Substring(0, 1).ToUpperInvariant());
                                    writer.AddValue(result);
                                };
                        }
                        break;
                    }

                case TypeCode.Single:
                    {
                        if (runtimeTypeCode == TypeCode.Single)
                        {
                            return (o) => writer.AddValue((float)o);
                        }
                        break;
                    }

                case TypeCode.Int32:
                    {
                        switch (runtimeTypeCode)
                        {
                            // Byte and UInt16 get no direct writer here and reach the
                            // Convert.ChangeType fallback below.
                            case TypeCode.Byte:
                            case TypeCode.UInt16:
                                break;
                            case TypeCode.Int32:
                                return (o) => writer.AddValue((int)o);
                            case TypeCode.Int16:
                                return (o) => writer.AddValue((int)(short)o);
                            case TypeCode.SByte:
                                return (o) => writer.AddValue((int)(byte)o);
                            case TypeCode.Decimal:
                                // The decimal-to-int cast drops the fraction toward zero, so 12.9
                                // becomes 12 and -12.9 becomes -12; a value outside the Int32
                                // range throws OverflowException.
                                return (o) => writer.AddValue((int)(decimal)o);
                        }
                        break;
                    }

                case TypeCode.Int64:
                    {
                        switch (runtimeTypeCode)
                        {
                            case TypeCode.Int64:
                                return (o) => writer.AddValue((long)o);
                            case TypeCode.Decimal:
                                // Truncates toward zero like the Int32 case, and throws
                                // OverflowException outside the Int64 range.
                                return (o) => writer.AddValue((long)(decimal)o);
                        }
                        break;
                    }

                case TypeCode.Decimal:
                    {
                        if (runtimeTypeCode == TypeCode.Decimal)
                        {
                            return (o) => writer.AddValue((decimal)o);
                        }
                        break;
                    }

                // These schema types get no dedicated writer and continue to the checks after the
                // switch.
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.SByte:
                    break;

                default:
                    break;
            }

            // Odbc will use the H:M:S-format used by MS-SQL not the .NET format
            if (runtimeColumnType == typeof(TimeSpan))
            {
                // A duration is stored as a time of day counted from DateTime.MinValue, so
                // 13:45:00 becomes 13:45 on that first day. This applies to any schema type that
                // the switch left unmatched.
                return value => writer.AddValue(DateTime.MinValue + (TimeSpan)value);
            }

            // Last resort: convert to the schema type using the invariant culture. Pairs that
            // Convert.ChangeType cannot handle, such as a Guid into Int32, throw
            // InvalidCastException, and that exception is not caught by the OdbcException handler.
            return value =>
            {
                // At this point we don't know what to do, so let .NET try to convert
                object convertedValue = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
                writer.AddValue(convertedValue);
            };
        }
        /// <summary>
        /// Returns null on success and an error object for ODBC failures; a cancellation surfaces
        /// as OperationCanceledException. The SQL text and the parameters come from the transformed
        /// query, but column metadata is built from the original one, so reading relies on the
        /// transformer leaving the result columns and their order unchanged.
        /// </summary>
        public DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema,
            QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken)
        {
            SqlQuery originalQuery = query;

            Logger.DebugFormat("Execute Query: {0}", originalQuery);
            query = queryTransformer.Transform(query);
            Logger.TraceFormat( "TransformedQuery: {0}", query);
            // Parameters are taken from the transformed query, the same one formatted below, so
            // the bound list and the SQL text describe the same statement.
            IReadOnlyList<DataTableNamedParameter> parameters = ParameterPositionExtractor.ExtractParameters(query, schema.DataSchema);
            Logger.TraceFormat( "Parameters: {0}", parameters);
            string queryString = queryFormatter.FormatQuery(query, schema);
            Logger.TraceFormat( "Query with parameters: {0}", queryString);

            // The info handed to the tracker records the final SQL text; parameter values are not
            // recorded because they are bound on the command inside the delegate.
            QueryExecutionInfo info = new MutableQueryExecutionInfo
            {
                QueryString = queryString,
                QueryParameters = null,
                DataSourceType = dbInfoProvider.GetSourceType(),
                DataSourceInfo = dbInfoProvider.GetSourceInfo(),
                KnownKeyLookup = dbInfoProvider.GetKnownKeyLookup(),
                LogContext = new ReadOnlyAttributes(logContext)

            }.AsImmutable();
            // All database work happens inside this delegate, which the tracker service runs; the
            // delegate returns null for success or an error object.
            return executionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(info,
                executionDiagnostics =>
                {
                    var odbcTypes = new List<Type>();
                    // Fills odbcTypes with one schema type per result column; the loop below reads
                    // this list by reader column position.
                    StdfTableMetadata tableMetadata = TypeInformation.GetSbdfTableMetadata(originalQuery, odbcTypes);
                    // The connection is opened and disposed within this call, so every query gets
                    // its own connection.
                    using (var cn = new OdbcConnection(connectionProvider.GetConnectionString()))
                    {
                        cn.Open();

                        // Registering cmd.Cancel on the token lets a cancellation abort a
                        // statement that is blocked inside the driver, not only between rows; the
                        // registration is disposed before the command.
                        using (OdbcCommand cmd = cn.CreateCommand())
                        using (cancellationToken.Register(cmd.Cancel))
                        {
                            cmd.CommandText = queryString;
                            cmd.CommandType = CommandType.Text;
                            // A negative setting leaves the command's default timeout in place;
                            // zero is passed through, and for OdbcCommand zero means no time
                            // limit.
                            if (Settings.Default.CommandTimeoutInSeconds >= 0)
                            {
                                cmd.CommandTimeout = Settings.Default.CommandTimeoutInSeconds;
                            }

                            // Each parameter is bound with its mapped ODBC type and uses its
                            // precision as the size, or 0 when no precision is set.
                            cmd.Parameters.AddRange(parameters.Select(par => new OdbcParameter(par.Name, typeScope.OdbcTypeFromExternal(par.ExternalType), par.ExternalType.Precision.GetValueOrDefault())).ToArray());
                            try
                            {
                                using (OdbcDataReader reader = cmd.ExecuteReader())
                                {
                                    int rows = 0;

                                    // The writer is acquired before the converters are built
                                    // because every converter closes over it.
                                    SbdfTableWriter writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);
                                    int fieldCount = reader.FieldCount;
                                    // Building the converters before the first row means the
                                    // per-row loop does no type inspection.
                                    List<Action<object>> actions = new List<Action<object>>(fieldCount);

                                    var odbcValues = new object[fieldCount];

                                    for (int i = 0; i < fieldCount; i++)
                                    {
                                        Type odbcType = reader.GetFieldType(i)!;
                                        Type schemaType = odbcTypes[i];

                                        actions.Add(CreateValueWriter(writer, odbcType, schemaType));
                                    }

                                    while (reader.Read())
                                    {
                                        rows++;
                                        // GetValues fills the same array on every row, so no new
                                        // array is allocated per row.
                                        reader.GetValues(odbcValues);

                                        for (int i = 0; i < fieldCount; i++)
                                        {
                                            object odbcValue = odbcValues[i];

                                            // DBNull skips the converter and writes the invalid
                                            // marker, so each row still adds one value per column
                                            // whatever its type.
                                            if (odbcValue is DBNull)
                                            {
                                                writer.AddValue(StdfValueType.Int.InvalidValue);
                                            }
                                            else
                                            {
                                                actions[i](odbcValue);
                                            }
                                        }
                                        // Checking after a complete row means a cancellation stops
                                        // the read between rows.
                                        cancellationToken.ThrowIfCancellationRequested();
                                    }
                                    // A cancellation that arrives after the last row is still
                                    // honoured before the writer is finished.
                                    cancellationToken.ThrowIfCancellationRequested();
                                    writer.Dispose();
                                }
                            }
                            catch (OdbcException e)
                            {
                                // need to check if the exception is due to cancellation, as cancellation might be detected in a lot of different places.
                                cancellationToken.ThrowIfCancellationRequested();
                                // A non-empty driver message is returned as it is. Only a blank
                                // message leads to a lookup of a standard text for the first
                                // error's SQLSTATE, which is reported as an unsupported-query
                                // error with the SQL text attached.
                                if (!string.IsNullOrWhiteSpace(e.Message))
                                {
                                    return DataAdapterMethodError.CreateUnknownExternalError(e.Message);
                                }

                                // Retrieve specific message for query state
                                if (((SqlState)e.Errors[0].SQLState).StandardMessage(out string odbcMessage))
                                {
                                    return DataAdapterMethodError.CreateUnsupportedExternalQueryError(odbcMessage, queryString);
                                }

                                // With neither a message nor a known SQLSTATE text, the error is
                                // still reported, carrying the blank message.
                                return DataAdapterMethodError.CreateUnknownExternalError(e.Message);
                            }
                        }
                    }

                    // Null tells the caller the query succeeded.
                    return null;
                }, cancellationToken);
        }
    }
}
