using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals.Properties;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    /// <summary>
    /// Encapsulates type choices available from the driver for a statement/command.
    /// This scope can be used by the client application to refine the decision of
    /// what is the most apropriate type to use when choosing proper type in this client.
    /// Since different users/clients have different preferences for what types to use
    /// in DXP, the caller implementations must handle how to match DXP types to targets.
    /// </summary>
    public class SqlTypeScope
    {
        /// <summary>
        /// Represents the collecdtion of supported types for the command/stament which this
        /// scope is associated with.
        /// </summary>
        public IReadOnlyList<SqlTypeInfo> Types { get; set; } = new List<SqlTypeInfo>();

        /// <summary>
        /// Maps ODBC type codes to corresponding OdbcType types. Not all types have a correspondance.
        /// </summary>
        private static readonly Dictionary<OdbcTypeCode, OdbcType> OdbcTypeMap = new Dictionary<OdbcTypeCode, OdbcType>
        {
            { OdbcTypeCode.Char, OdbcType.Char },
            { OdbcTypeCode.VarChar, OdbcType.VarChar },
            { OdbcTypeCode.LongVarChar, OdbcType.Text },
            { OdbcTypeCode.WChar, OdbcType.NChar },
            { OdbcTypeCode.WVarChar, OdbcType.NVarChar },
            { OdbcTypeCode.WLongVarChar, OdbcType.NText },
            { OdbcTypeCode.Decimal, OdbcType.Decimal },
            { OdbcTypeCode.Numeric, OdbcType.Numeric },
            { OdbcTypeCode.SmallInt, OdbcType.SmallInt },
            { OdbcTypeCode.Integer, OdbcType.Int },
            { OdbcTypeCode.Real, OdbcType.Real },
            { OdbcTypeCode.Double, OdbcType.Double },
            { OdbcTypeCode.Bit, OdbcType.Bit },
            { OdbcTypeCode.TinyInt, OdbcType.TinyInt },
            { OdbcTypeCode.BigInt, OdbcType.BigInt },
            { OdbcTypeCode.Binary, OdbcType.Binary },
            { OdbcTypeCode.VarBinary, OdbcType.VarBinary },
            { OdbcTypeCode.Date, OdbcType.Date },
            { OdbcTypeCode.Time, OdbcType.Time },
            { OdbcTypeCode.Timestamp, OdbcType.Timestamp },
            { OdbcTypeCode.DateTime, OdbcType.DateTime }
        };

        /// <summary>
        /// Returns the ODBC type from given type code
        /// </summary>
        /// <param name="typeCode">the type cone</param>
        /// <param name="odbcType">filled with <see cref="OdbcType"/> if found</param>
        /// <returns></returns>
        internal static bool TryGetOdbcType(OdbcTypeCode typeCode, out OdbcType odbcType)
        {
            // Returns false for codes with no OdbcType entry, such as LongVarBinary, Float, Guid
            // and Unknown.
            return OdbcTypeMap.TryGetValue(typeCode, out odbcType);
        }

        /// <summary>
        /// Converts from OdbcTypeCode to type keyword
        /// </summary>
        /// <param name="odbcTypeCode">the type code</param>
        /// <returns>a type keyword suitable for SQL code</returns>
        internal static string ConvertTypeKeyword(OdbcTypeCode odbcTypeCode)
        {
            // This maps to ODBC SQL_* keywords. DateTime, Unknown and unlisted codes such as Guid
            // throw instead of producing a keyword.
            switch (odbcTypeCode)
            {
                case OdbcTypeCode.WLongVarChar:
                    return "SQL_WLONGVARCHAR";

                case OdbcTypeCode.WVarChar:
                    return "SQL_WVARCHAR";

                case OdbcTypeCode.WChar:
                    return "SQL_WCHAR";

                case OdbcTypeCode.Bit:
                    return "SQL_BIT";

                case OdbcTypeCode.TinyInt:
                    return "SQL_TINYINT";

                case OdbcTypeCode.BigInt:
                    return "SQL_BIGINT";

                case OdbcTypeCode.LongVarBinary:
                    return "SQL_LONGVARBINARY";

                case OdbcTypeCode.VarBinary:
                    return "SQL_VARBINARY";

                case OdbcTypeCode.Binary:
                    return "SQL_BINARY";

                case OdbcTypeCode.LongVarChar:
                    return "SQL_LONGVARCHAR";

                case OdbcTypeCode.Char:
                    return "SQL_CHAR";

                case OdbcTypeCode.Numeric:
                    return "SQL_NUMERIC";

                case OdbcTypeCode.Decimal:
                    return "SQL_DECIMAL";

                case OdbcTypeCode.Integer:
                    return "SQL_INTEGER";

                case OdbcTypeCode.SmallInt:
                    return "SQL_SMALLINT";

                case OdbcTypeCode.Float:
                    return "SQL_FLOAT";

                case OdbcTypeCode.Real:
                    return "SQL_REAL";

                case OdbcTypeCode.Double:
                    return "SQL_DOUBLE";

                case OdbcTypeCode.DateTime:
                    // There is no keyword for DateTime; Timestamp is the code that yields a
                    // keyword.
                    throw new ArgumentOutOfRangeException(nameof(odbcTypeCode), odbcTypeCode, "Unsupported type.");

                case OdbcTypeCode.Unknown:
                    throw new ArgumentOutOfRangeException(nameof(odbcTypeCode), odbcTypeCode, "Can not convert to unknown type");

                case OdbcTypeCode.VarChar:
                    return "SQL_VARCHAR";

                case OdbcTypeCode.Date:
                    return "SQL_DATE";

                case OdbcTypeCode.Time:
                    return "SQL_TIME";

                case OdbcTypeCode.Timestamp:
                    return "SQL_TIMESTAMP";

                default:
                    throw new ArgumentOutOfRangeException(nameof(odbcTypeCode), odbcTypeCode, "Unhandled enum case");
            }
        }

        /// <summary>
        /// Loads a scope object from a data table that reflects the capabilities of the statement
        /// </summary>
        /// <param name="table">the table containing type definitions</param>
        /// <returns>the scope instance</returns>
        internal static SqlTypeScope Load(DataTable table)
        {
            // Rows are kept in table order, so the From* lookups prefer whichever type the driver
            // lists first.
            var types = new List<SqlTypeInfo>();
            foreach (DataRow row in table.Rows)
            {
                types.Add(SqlTypeInfo.Load(row));
            }

            return new SqlTypeScope { Types = types };
        }

        /// <summary>
        /// Loads the scope from a connection
        /// </summary>
        /// <param name="connection">the connection</param>
        /// <returns>a scope object</returns>
        internal static SqlTypeScope Load(ConnectionBase connection)
        {
            var loader = new TypeInfoTableLoader();
            // The visitor dispatches on the concrete connection class. Every version is routed to
            // the Connection100 handler.
            connection.Accept(loader);

            // A driver without SQLGetTypeInfo support leaves TypeInfo null. The result is then an
            // empty scope, where every lookup returns null rather than throwing.
            return loader.TypeInfo == null ? new SqlTypeScope() : Load(loader.TypeInfo);
        }

        /// <summary>
        /// Converts a <see cref="Elteno.Dxp.Data.Access.Query.SqlDataType"/> into a type keyword string suitable for
        /// an SQL command targetten to the data source.
        /// </summary>
        /// <param name="type">the data type</param>
        /// <returns>a type keyword</returns>
        internal static string ConvertTypeKeyword(SqlDataType type)
        {
            // TypeConverter returns the default OdbcTypeCode for any type it does not override. If
            // that default is not a listed case, the keyword switch throws. DateTime types map to
            // Timestamp, because ConvertTypeKeyword rejects DateTime.
            return ConvertTypeKeyword(TypeConverter.GetTypeCode(type));
        }

        internal static string CastTypeKeyword(SqlDataType type)
        {
            return type.TypeName;
        }

        /// <summary>
        /// Extracts DXP type from a column spec code.
        /// </summary>
        /// <remarks>Assumes that the column spec code is part of SQL_CODE enum.</remarks>
        /// <param name="typecode">the code to convert</param>
        /// <returns>DXP type</returns>
        internal static DataValueType TypeFromColumnSpec(short typecode)
        {
            // This is an unchecked cast, so a code outside the enum reaches the default branch and
            // returns null instead of throwing.
            return DataValueTypeFromOdbcTypeCode((OdbcTypeCode)typecode);
        }

        /// <summary>
        /// Returns null for codes with no DXP counterpart, including Unknown, Bookmark and Guid.
        /// Callers must handle null. Float maps to Double and Real maps to Float, following the
        /// precision of each type.
        /// </summary>
        internal static DataValueType DataValueTypeFromOdbcTypeCode(OdbcTypeCode odbcTypeCode)
        {
            switch (odbcTypeCode)
            {
                case OdbcTypeCode.WLongVarChar:
                case OdbcTypeCode.WVarChar:
                case OdbcTypeCode.WChar:
                case OdbcTypeCode.LongVarChar:
                case OdbcTypeCode.Char:
                case OdbcTypeCode.VarChar:
                    return DataValueType.String;
                case OdbcTypeCode.Bit:
                    return DataValueType.Bool;
                case OdbcTypeCode.TinyInt:
                case OdbcTypeCode.SmallInt:
                case OdbcTypeCode.Integer:
                    return DataValueType.Int;
                case OdbcTypeCode.BigInt:
                    return DataValueType.Long;
                case OdbcTypeCode.VarBinary:
                case OdbcTypeCode.Binary:
                case OdbcTypeCode.LongVarBinary:
                    return DataValueType.Binary;
                case OdbcTypeCode.Numeric:
                case OdbcTypeCode.Decimal:
                    return DataValueType.Decimal;
                case OdbcTypeCode.Float:
                    return DataValueType.Double;
                case OdbcTypeCode.Real:
                    return DataValueType.Float;
                case OdbcTypeCode.Double:
                    return DataValueType.Double;
                case OdbcTypeCode.Unknown:
                case OdbcTypeCode.Bookmark:
                case OdbcTypeCode.Guid:
                    return null;
                case OdbcTypeCode.Timestamp:
                case OdbcTypeCode.DateTime:
                    return DataValueType.DateTime;
                case OdbcTypeCode.Date:
                    return DataValueType.Date;
                case OdbcTypeCode.Time:
                    return DataValueType.Time;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Looks up the first matching type from its SQL name
        /// </summary>
        /// <param name="typeName">the name of the type</param>
        /// <returns>the type info with the matching name</returns>
        internal SqlTypeInfo FromTypeName(string typeName)
        {
            // Throws NullReferenceException when typeName is null, because Equals is called on it.
            // Comparison is ordinal and case sensitive, and only the first match in driver order
            // is returned. Null means no match.
            return Types.FirstOrDefault(x => typeName.Equals(x.TypeName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Finds the first matching type from an SQL name specificly named to be to indicate it is an external type name
        /// </summary>
        /// <param name="typeName">an external type name</param>
        /// <returns>the type info with the proper typename</returns>
        internal SqlTypeInfo FromExternalTypeName(string typeName)
        {
            return Types.FirstOrDefault(x => typeName.Equals(x.TypeName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Looks up the first matching type by its external type code
        /// </summary>
        /// <param name="typeCode">the type code to look for</param>
        /// <returns>a type info matching the entered code</returns>
        internal SqlTypeInfo FromExternalTypeCode(short typeCode)
        {
            // typeCode is boxed against DataType. This comparison is only true when DataType is
            // also a short; with any other type it never matches.
            return Types.FirstOrDefault(x => typeCode.Equals(x.DataType));
        }

        /// <summary>
        /// Loosk up the first matching type by a system internal type code
        /// </summary>
        /// <param name="odbcTypeCode">the type code to look for</param>
        /// <returns>a type info matching the entered code</returns>
        internal SqlTypeInfo FromTypeCode(OdbcTypeCode odbcTypeCode)
        {
            // Matches the cast value of the enum against the driver-reported DATA_TYPE column.
            // This assumes OdbcTypeCode values equal the driver's SQL type codes.
            return Types.FirstOrDefault(x => ((short)odbcTypeCode).Equals(x.DataType));
        }

        /// <summary>
        /// Looks up the first type that matches a specific dxp type representation.
        /// </summary>
        /// <param name="expected">the type to look for</param>
        /// <returns>a type that best matches the entered dxp type</returns>
        internal SqlTypeInfo FromDxpType(DataValueType expected)
        {
            // A reported type whose code maps to no DXP type yields null on the right-hand side,
            // so it never matches. Several driver types can map to the same DXP type; for example,
            // Float and Double both give Double, so the driver's reporting order decides which one
            // wins.
            return Types.FirstOrDefault(t => expected.TypeName == DataValueTypeFromOdbcTypeCode((OdbcTypeCode)t.DataType)?.TypeName);
        }

        /// <summary>
        /// Looks up the smallest numeric type the driver reports, from TINYINT up to DOUBLE.
        /// </summary>
        /// <returns>the first reported type in that order, or null when the driver reports none</returns>
        internal SqlTypeInfo MinimalNumeric()
        {
            return MinimalNumericOrder.Select(FromTypeCode).FirstOrDefault(type => type != null);
        }

        private static readonly OdbcTypeCode[] MinimalNumericOrder =
        {
            OdbcTypeCode.TinyInt, OdbcTypeCode.SmallInt, OdbcTypeCode.Integer, OdbcTypeCode.BigInt,
            OdbcTypeCode.Decimal, OdbcTypeCode.Numeric, OdbcTypeCode.Real, OdbcTypeCode.Float, OdbcTypeCode.Double
        };

        /// <summary>
        /// Converts a standard type to an external type, much like the SqlTypeInfo.DataType is an external type.
        /// </summary>
        /// <param name="dataType">the sql to convert</param>
        /// <returns>the corersponding external type info object</returns>
        internal SqlTypeInfo GetExternalTypeFromStandardType(SqlDataType dataType)
        {
            // Throws ArgumentOutOfRangeException for any name not listed in
            // TypecodeFromStandardName. An empty name becomes Unknown, which then matches only a
            // reported type carrying that code.
            var typeCode = TypecodeFromStandardName(dataType.TypeName);
            return FromTypeCode(typeCode);
        }

        internal OdbcType OdbcTypeFromExternal(ExternalTypeInfo argExternalType)
        {
            var type = FromExternalTypeName(argExternalType.TypeName);
            // Throws KeyNotFoundException when the matched type's code has no entry in
            // OdbcTypeMap, for example LongVarBinary, Float, Guid or Bookmark. A null from
            // FromExternalTypeName, when no reported type has that name, fails here with
            // NullReferenceException before the lookup.
            return OdbcTypeMap[(OdbcTypeCode)(int)type.DataType];
        }

        /// <summary>
        /// Maps from Sql type names to ODBC type codes
        /// </summary>
        /// <param name="name">The name to look up. Case sensitive</param>
        /// <returns>the type code</returns>
        private static OdbcTypeCode TypecodeFromStandardName(string name)
        {
            // Matching is ordinal and case sensitive, so "varchar" falls to the default branch and
            // throws. The wide types are spelled with an underscore ("W_VARCHAR") but "WCHAR" has
            // none, and callers must pass these exact spellings.
            switch (name)
            {
                case "":
                    return OdbcTypeCode.Unknown;
                case "CHAR":
                    return OdbcTypeCode.Char;
                case "VARCHAR":
                    return OdbcTypeCode.VarChar;
                case "LONGVARCHAR":
                    return OdbcTypeCode.LongVarChar;
                case "WCHAR":
                    return OdbcTypeCode.WChar;
                case "W_VARCHAR":
                    return OdbcTypeCode.WVarChar;
                case "W_LONGVARCHAR":
                    return OdbcTypeCode.WLongVarChar;
                case "DECIMAL":
                    return OdbcTypeCode.Decimal;
                case "NUMERIC":
                    return OdbcTypeCode.Numeric;
                case "SMALLINT":
                    return OdbcTypeCode.SmallInt;
                // Both spellings are accepted, so INTEGER and INT resolve to the same code.
                case "INTEGER":
                case "INT":
                    return OdbcTypeCode.Integer;
                case "REAL":
                    return OdbcTypeCode.Real;
                case "FLOAT":
                    return OdbcTypeCode.Float;
                case "DOUBLE":
                    return OdbcTypeCode.Double;
                case "BIT":
                    return OdbcTypeCode.Bit;
                case "TINYINT":
                    return OdbcTypeCode.TinyInt;
                case "BIGINT":
                    return OdbcTypeCode.BigInt;
                case "BINARY":
                    return OdbcTypeCode.Binary;
                case "VARBINARY":
                    return OdbcTypeCode.VarBinary;
                case "LONGVARBINARY":
                    return OdbcTypeCode.LongVarBinary;
                case "DATE":
                    return OdbcTypeCode.Date;
                case "TIME":
                    return OdbcTypeCode.Time;
                case "TIMESTAMP":
                    return OdbcTypeCode.Timestamp;
                case "DATETIME":
                    return OdbcTypeCode.DateTime;

                default:
                    throw new ArgumentOutOfRangeException(nameof(name), name, Resources.SqlTypeScope_TypecodeFromStandardName_Unable_to_map_value_to_typecode);
            }
        }

        private static DataValueType GetDataValueType(Type dbType)
        {
            var typeCode = Type.GetTypeCode(dbType);
            // Unsigned types are widened to the same DXP type as their signed counterparts.
            // Binary, Guid and TimeSpan CLR types have no case here and throw.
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
                    throw new ArgumentOutOfRangeException(typeCode.ToString(), "Not supported");
            }
        }

        private static DataValueType GetDataValueType(DbType? dbType)
        {
            // A null DbType and an unlisted DbType both give null rather than an exception.
            if (dbType.HasValue)
                switch (dbType.GetValueOrDefault())
                {
                    case DbType.AnsiString:
                    case DbType.String:
                    case DbType.AnsiStringFixedLength:
                    case DbType.StringFixedLength:
                        return DataValueType.String;
                    case DbType.Binary:
                        return DataValueType.Binary;
                    case DbType.Boolean:
                        return DataValueType.Bool;
                    case DbType.Date:
                        return DataValueType.Date;
                    case DbType.DateTime:
                        return DataValueType.DateTime;
                    case DbType.Decimal:
                    case DbType.Currency:
                        return DataValueType.Decimal;
                    case DbType.Double:
                        return DataValueType.Double;
                    case DbType.Guid:
                        return DataValueType.String;
                    case DbType.Byte:
                    case DbType.SByte:
                    case DbType.Int16:
                    case DbType.Int32:
                    case DbType.UInt16:
                    case DbType.UInt32:
                    // UInt64 is mapped to Int, unlike the Type overload, which sends UInt64 to
                    // Long.
                    case DbType.UInt64:
                        return DataValueType.Int;
                    case DbType.Int64:
                        return DataValueType.Long;
                    case DbType.Single:
                        return DataValueType.Float;
                    case DbType.Time:
                        return DataValueType.Time;
                    case DbType.DateTime2:
                        return DataValueType.DateTime;
                    case DbType.DateTimeOffset:
                        // DateTimeOffset is mapped to TimeSpan in this table.
                        return DataValueType.TimeSpan;
                    case DbType.VarNumeric:
                        return DataValueType.Decimal;
                    default:
                        return null;
                }

            return null;
        }

        /// <summary>
        /// Each override records a code instead of copying, and the last visited node wins. Char
        /// maps to WChar and Varchar maps to LongVarChar, so the keyword and type-code lookups
        /// target the wide and long forms.
        /// </summary>
        internal class TypeConverter : CopyVisitor
        {
            private OdbcTypeCode result;

            public override void Visit(SqlBitType type)
            {
                result = OdbcTypeCode.Bit;
            }

            public override void Visit(SqlCharType type)
            {
                result = OdbcTypeCode.WChar;
            }

            public override void Visit(SqlIntegerType type)
            {
                result = OdbcTypeCode.Integer;
            }

            public override void Visit(SqlDateTimeType type)
            {
                result = OdbcTypeCode.Timestamp;
            }

            public override void Visit(SqlDateType type)
            {
                result = OdbcTypeCode.Date;
            }

            public override void Visit(SqlDecimalType type)
            {
                result = OdbcTypeCode.Decimal;
            }

            public override void Visit(SqlDoubleType type)
            {
                result = OdbcTypeCode.Double;
            }

            public override void Visit(SqlFloatType type)
            {
                result = OdbcTypeCode.Float;
            }

            public override void Visit(SqlLongType type)
            {
                result = OdbcTypeCode.BigInt;
            }

            public override void Visit(SqlNumericType type)
            {
                result = OdbcTypeCode.Numeric;
            }

            public override void Visit(SqlTimeSpanType type)
            {
                // Throws for TimeSpan because it has no ODBC type code.
                throw new ArgumentOutOfRangeException(nameof(type), type, "Not implemented yet.");
            }

            public override void Visit(SqlTimeType type)
            {
                result = OdbcTypeCode.Time;
            }

            public override void Visit(SqlVarcharType type)
            {
                result = OdbcTypeCode.LongVarChar;
            }

            internal static OdbcTypeCode GetTypeCode(SqlDataType dataType)
            {
                // A fresh converter is created per call, because result is instance state and
                // reusing one would leave a stale code.
                var converter = new TypeConverter();
                dataType.Accept(converter);
                return converter.result;
            }
        }

        /// <summary>
        /// TypeInfo stays null unless the connection reports type-info support.
        /// </summary>
        private class TypeInfoTableLoader : IConnectionBaseVisitor
        {
            public DataTable TypeInfo { get; private set; }

            #region IConnectionBaseVisitor Members

            public void Visit(Connection100 connection)
            {
                // TypeInfo() is called only after SupportsGetTypeInfo succeeds, which avoids
                // querying drivers that lack the call.
                if (connection.SupportsGetTypeInfo())
                {
                    TypeInfo = connection.TypeInfo();
                }
            }

            public void Visit(Connection200 connection)
            {
                // Later connection versions reuse the version 100 logic, so they share the same
                // type-info query.
                Visit((Connection100)connection);
            }

            public void Visit(Connection300 connection)
            {
                Visit((Connection100)connection);
            }

            public void Visit(Connection380 connection)
            {
                Visit((Connection100)connection);
            }

            #endregion
        }
    }
}
