/*
 * Validates a user-written SQL query and derives a table schema for it. The query is first
 * formatted against the supplied named parameters, and it is rejected if any parameter names come
 * back. The formatted text is then wrapped in a derived table that returns no rows, and the column
 * metadata the driver reports is read. Only columns whose ODBC type resolves to a known value type
 * become schema columns. Failures are returned as a DataAdapterMethodError rather than thrown, and
 * a null return means success with the schema set.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Adapters.Internals;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Needs an IConnectionProvider for the connection it opens on each call; it keeps no other
    /// state between calls.
    /// </summary>
    internal class NativeSqlCustomQueryValidator : ICustomQueryValidator
    {
        private readonly IConnectionProvider connectionProvider;

        public NativeSqlCustomQueryValidator(IConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        /// <summary>
        /// On every failure path the out schema stays null, because it is set only on the success
        /// path just before returning null.
        /// </summary>
        public DataAdapterMethodError ValidateCustomQuery(string name, string query, SqlParameterCollection parameters, out DataTableSchema schema, CancellationToken cancellationToken)
        {
            schema = null;

            Connection100 connection;
            var connectionError = this.connectionProvider.OpenConnection(out connection);
            // The using block is entered before the error check, so the connection is disposed on
            // every path, including when OpenConnection reported an error.
            using (connection)
            {
                if (connectionError != null)
                {
                    return connectionError;
                }

                try
                {
                    // Uses an empty data schema, so only the named parameters passed in are
                    // available when the formatter resolves references in the query.
                    var queryFormatter = new SqlQueryFormatterVisitor(identifierEscapeCharacter: SqlQueryFormatter.IdentifierEscapeCharacterType.SquareBracket,
                        stringLiteralEscapeCharacter: SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote,
                        formatting: SqlQueryFormatter.Formatting.None,
                        preparedStatementMode: SqlQueryFormatter.PreparedStatementMode.None,
                        schema: new MutableDataSchema().AsImmutable(),
                        namedParameterCollection: parameters);

                    IList<string> parameterNames;
                    IList<string> parameterDefaultValues;

                    if (!queryFormatter.TryFormatCustomQuery(query, out parameterNames, out parameterDefaultValues))
                    {
                        return DataAdapterMethodError.CreateUnsupportedExternalQueryError("Unable to format custom query.", query);
                    }

                    // Any name left in this list aborts validation; the names are appended to the
                    // message joined with ", ", so leftovers "a" and "b" give "...correctly.a, b".
                    if (parameterNames.Any())
                    {
                        return DataAdapterMethodError.CreateUnsupportedExternalQueryError("Parameters have not been defined correctly." + string.Join(", ", parameterNames), query);
                    }

                    // From here on, query holds the formatter's output instead of the caller's
                    // text, and that output is what gets wrapped.
                    query = queryFormatter.Result;
                    // The WHERE 1 = 0 filter makes the server describe the result columns while
                    // returning no rows, and name, quoted with the driver's identifier quote, becomes
                    // the alias of the derived table.
                    var alias = IdentifierFormatter.Create(connection.InfoProvider.GetIdentifierQuoteChars().Value, null, null).Format(name);
                    var wrappedQuery = connection.NativeSql("SELECT * FROM (" + query + ") AS " + alias + " WHERE 1 = 0");
                    var schemaInfo = connection.GetSchema(wrappedQuery);
                    // The query name is used for both name arguments of the schema.
                    var mutableSchema = new MutableDataTableSchema(name, name);
                    // Columns whose type is Unknown are skipped without an error, so the resulting
                    // schema can have fewer columns than the query returns, or none.
                    foreach (var col in schemaInfo.Where(col => col.OdbcType != OdbcTypeCode.Unknown)) // Checking if we have a server data type
                    {
                        // Resolve the type
                        var odbcTypeCode = (short)col.OdbcType;
                        var type = SqlTypeScope.TypeFromColumnSpec(odbcTypeCode);
                        // A null here means the type code has no mapping, and that column is
                        // dropped as well.
                        if (type != null)
                        {
                            var outputColumn = mutableSchema.AddColumn(col.Name, type);
                            outputColumn.DisplayName = col.Name;
                            outputColumn.UniqueDisplayName = col.Name;
                            // Stores the raw code as uppercase hex in the invariant culture; 12
                            // becomes "C", and a negative short such as -9 becomes its 16-bit form
                            // "FFF7".
                            outputColumn.Attributes.Add("ODBC.TypeCode", odbcTypeCode.ToString("X", CultureInfo.InvariantCulture));
                        }
                    }
                    schema = mutableSchema.AsImmutable();
                    return null;
                }
                catch (Exception ex)
                {
                    // Any exception from formatting, identifier quoting or schema retrieval is
                    // reduced to its message; the stack trace is not kept.
                    return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Maps a CLR type to a value type through its TypeCode. Char and String give String, and
        /// integer types up to UInt32 give Int. Int64 and UInt64 give Long. Every other code
        /// throws, including Empty, which Type.GetTypeCode returns for null, and Object, which
        /// covers types such as Guid or byte[].
        /// </summary>
        private static DataValueType GetDataValueType(Type dbType)
        {
            var typeCode = Type.GetTypeCode(dbType);
            switch (typeCode)
            {
                case TypeCode.Char:
                case TypeCode.String:
                    return DataValueType.String;
                case TypeCode.Boolean:
                    return DataValueType.Bool;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    return DataValueType.Int;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return DataValueType.Long;
                case TypeCode.Single:
                    return DataValueType.Float;
                case TypeCode.Double:
                    return DataValueType.Double;
                case TypeCode.Decimal:
                    return DataValueType.Decimal;
                case TypeCode.DateTime:
                    return DataValueType.DateTime;
                case TypeCode.Empty:
                default:
                    throw new EnumNotImplementedException<TypeCode>(typeCode);
            }
        }
    }
}
