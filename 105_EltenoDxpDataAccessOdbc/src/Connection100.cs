/*
 * Answers metadata questions about an open ODBC connection in two ways. Scalar driver properties
 * are read through the inherited InfoProvider and returned as Optional strings, bools, ints or
 * flag enums. Catalog queries such as tables, columns, keys and procedures each open a fresh
 * statement on ConnectionHandle, call the matching driver manager function and turn the result
 * into a DataTable or a typed result set. Each statement sits in a using block, so its rows are
 * fully read before it is disposed. Connection200, Connection300 and Connection380 build on this
 * class with further queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Access.Odbc
{
	internal class Connection100 : ConnectionBase
	{
		public Connection100(Connection connectionHandle, IInfoProvider infoProvider) : base(connectionHandle, infoProvider)
		{
		}

		/// <summary>
		/// IVisitor&lt;in TConnection&gt; is contravariant, so a visitor implementing
		/// IVisitor&lt;ConnectionBase&gt; also passes this cast; a visitor with no compatible
		/// interface is ignored.
		/// </summary>
		internal override void Accept(IVisitor visitor)
		{
			(visitor as IVisitor<Connection100>)?.Visit(this);
		}

		/// <summary>
		/// Each getter from here on forwards a single info type to InfoProvider, so its answer is
		/// whatever the provider returns for that type.
		/// </summary>
		internal Optional<string> CurrentDbUser()
		{
			return GetInfoString(InfoType.SQL_USER_NAME);
		}

		internal Optional<string> CatalogTerm()
		{
			return GetInfoString(InfoType.SQL_CATALOG_TERM);
		}

		internal Optional<string> SchemaTerm()
		{
			return GetInfoString(InfoType.SQL_SCHEMA_TERM);
		}

		internal Optional<bool> SupportsProcedures()
		{
			return GetInfoBool(InfoType.SQL_PROCEDURES);
		}

		internal Optional<string> CatalogNameSeparator()
		{
			return GetInfoString(InfoType.SQL_CATALOG_NAME_SEPARATOR);
		}

		internal Optional<int> MaxSchemaNameLength()
		{
			return GetInfoInt(InfoType.SQL_MAX_SCHEMA_NAME_LEN);
		}

		internal Optional<int> MaxProcedureNameLength()
		{
			return GetInfoInt(InfoType.SQL_MAX_PROCEDURE_NAME_LEN);
		}

		internal Optional<int> MaxCatalogueNameLength()
		{
			return GetInfoInt(InfoType.SQL_MAX_CATALOG_NAME_LEN);
		}

		internal Optional<int> MaxColumnNameLength()
		{
			return GetInfoInt(InfoType.SQL_MAX_COLUMN_NAME_LEN);
		}
		internal Optional<string> IdentifierQuoteChar()
		{
			return GetInfoString(InfoType.SQL_IDENTIFIER_QUOTE_CHAR);
		}

		internal Optional<StringFunctions> StringFunctions()
		{
			// The integer bitmask is cast straight to StringFunctions with no range check, so bits
			// without a named flag are kept as they are.
			return GetInfoInt(InfoType.SQL_STRING_FUNCTIONS).Exec(v => (StringFunctions)v);
		}

		internal Optional<CatalogLocation> CatalogLocation()
		{
			return
				GetInfoInt(InfoType.SQL_CATALOG_LOCATION)
					.Cast<Info.CatalogLocation>();
		}

		internal bool SupportsGetForeignKeys()
		{
			return GetSupportsFunction(FunctionId.SqlForeignKeys);
		}

		internal bool SupportsGetPrimaryKeys()
		{
			return GetSupportsFunction(FunctionId.SqlPrimaryKeys);
		}

		internal Optional<string> DbmsVersion()
		{
			return GetInfoString(InfoType.SQL_DBMS_VER);
		}

		internal Optional<string> DbmsName()
		{
			return GetInfoString(InfoType.SQL_DBMS_NAME);
		}

		/// <summary>
		/// Builds a map from each source type to the conversion targets reported for it, with one
		/// info query per type. The 19 info types go to 19 distinct OdbcTypeCode keys, so Add never
		/// meets a duplicate key. A type is added only through Exec on its own optional value.
		/// </summary>
		internal IReadOnlyDictionary<OdbcTypeCode, TypeConversionTarget> ConversionTargets()
		{
			var ret = new Dictionary<OdbcTypeCode, TypeConversionTarget>();

			ConversionTargets(InfoType.SQL_CONVERT_BINARY).Exec(v => ret.Add(OdbcTypeCode.Binary, v));
			ConversionTargets(InfoType.SQL_CONVERT_BIT).Exec(v => ret.Add(OdbcTypeCode.Bit, v));
			ConversionTargets(InfoType.SQL_CONVERT_CHAR).Exec(v => ret.Add(OdbcTypeCode.Char, v));
			ConversionTargets(InfoType.SQL_CONVERT_REAL).Exec(v => ret.Add(OdbcTypeCode.Real, v));
			ConversionTargets(InfoType.SQL_CONVERT_FLOAT).Exec(v => ret.Add(OdbcTypeCode.Float, v));
			ConversionTargets(InfoType.SQL_CONVERT_DOUBLE).Exec(v => ret.Add(OdbcTypeCode.Double, v));
			ConversionTargets(InfoType.SQL_CONVERT_BIGINT).Exec(v => ret.Add(OdbcTypeCode.BigInt, v));
			ConversionTargets(InfoType.SQL_CONVERT_INTEGER).Exec(v => ret.Add(OdbcTypeCode.Integer, v));
			ConversionTargets(InfoType.SQL_CONVERT_DECIMAL).Exec(v => ret.Add(OdbcTypeCode.Decimal, v));
			ConversionTargets(InfoType.SQL_CONVERT_VARCHAR).Exec(v => ret.Add(OdbcTypeCode.VarChar, v));
			ConversionTargets(InfoType.SQL_CONVERT_NUMERIC).Exec(v => ret.Add(OdbcTypeCode.Numeric, v));
			ConversionTargets(InfoType.SQL_CONVERT_TINYINT).Exec(v => ret.Add(OdbcTypeCode.TinyInt, v));
			ConversionTargets(InfoType.SQL_CONVERT_SMALLINT).Exec(v => ret.Add(OdbcTypeCode.SmallInt, v));
			ConversionTargets(InfoType.SQL_CONVERT_DATE).Exec(v => ret.Add(OdbcTypeCode.Date, v));
			ConversionTargets(InfoType.SQL_CONVERT_VARBINARY).Exec(v => ret.Add(OdbcTypeCode.VarBinary, v));
			ConversionTargets(InfoType.SQL_CONVERT_TIME).Exec(v => ret.Add(OdbcTypeCode.Time, v));
			ConversionTargets(InfoType.SQL_CONVERT_LONGVARCHAR).Exec(v => ret.Add(OdbcTypeCode.LongVarChar, v));
			ConversionTargets(InfoType.SQL_CONVERT_LONGVARBINARY).Exec(v => ret.Add(OdbcTypeCode.LongVarBinary, v));
			ConversionTargets(InfoType.SQL_CONVERT_TIMESTAMP).Exec(v => ret.Add(OdbcTypeCode.Timestamp, v));
			
			return ret;
		}
	
		
		internal Optional<string> TableTerm()
		{
			return GetInfoString(InfoType.SQL_TABLE_TERM);
		}
		
		internal Optional<string> SearchPatternEscape()
		{
			return GetInfoString(InfoType.SQL_SEARCH_PATTERN_ESCAPE);
		}
		/// <summary>
		/// OdbcTypeCode.Unknown is passed as the type argument, and Result reads the whole table
		/// before the statement is disposed.
		/// </summary>
		internal DataTable TypeInfo()
		{
			using (var statement = ConnectionHandle.NewStatement())
			{
				OdbcDriverManager.TypeInfo(statement.Handle, OdbcTypeCode.Unknown);
				return statement.Result();
			}
		}

		/// <summary>
		/// The six name arguments are passed on unchanged, nulls included. A failing return code
		/// throws through ExceptionHelper with the statement handle, so diagnostics come from that
		/// statement. The rows are loaded into the result set while the statement is still open.
		/// </summary>
		internal ForeignKeysResultSet ForeignKeys(string primaryKeyCatalogName, string primaryKeySchemaName,
			string primaryKeyTableName, string foreignKeyCatalogName, string foreignKeySchemaName,
			string foreignKeyTableName)
		{
			using (var statement = ConnectionHandle.NewStatement())
			{
				ExceptionHelper.ThrowIfError(
					OdbcDriverManager.SqlForeignKeys(statement.Handle, primaryKeyCatalogName, primaryKeySchemaName,
						primaryKeyTableName, foreignKeyCatalogName, foreignKeySchemaName, foreignKeyTableName), OdbcDriverManager,
					HandleType.Statement, statement.Handle);
				var rs = new ForeignKeysResultSet();
				rs.Load(statement.Result());
				return rs;
			}
		}

		/// <summary>
		/// Null catalog and schema names become empty strings, while tableName is passed as given;
		/// PrimaryKeys(null, null, "ORDERS") sends "", "" and "ORDERS".
		/// </summary>
		internal PrimaryKeysResultSet PrimaryKeys(string catalogName, string schemaName, string tableName)
		{
			using (var statement = ConnectionHandle.NewStatement())
			{
				ExceptionHelper.ThrowIfError(
					OdbcDriverManager.SqlPrimaryKeys(statement.Handle, catalogName ?? string.Empty, schemaName ?? string.Empty,
						tableName), OdbcDriverManager, HandleType.Statement, statement.Handle);
				var rs = new PrimaryKeysResultSet();
				rs.Load(statement.Result());
				return rs;
			}
		}

		/// <summary>
		/// Reads the tables result through a TablesResultReader instead of a DataTable; the
		/// reader's Result is taken only after ConsumeResultSet has read every row.
		/// </summary>
		internal TablesResultSet TablesX(string catalogName, string schemaName, string tableName,
			string tableType)
		{
			using (var statement = ConnectionHandle.NewStatement())
			{
				OdbcDriverManager.Tables(statement.Handle, catalogName, schemaName, tableName, tableType);

				var consumer = new TablesResultReader();
				statement.ConsumeResultSet(consumer);

				return consumer.Result();
			}
		}

		/// <summary>
		/// Runs query as given on a new statement and feeds its rows to the caller's consumer. The
		/// consumer gets data only during this call, because the statement is disposed on return.
		/// </summary>
		internal void ExecuteDirect(string query, IResultConsumer consumer)
		{
			using (var statement = ConnectionHandle.NewStatement())
			{
				ExceptionHelper.ThrowIfError(OdbcDriverManager.ExecDirect(statement.Handle, query), OdbcDriverManager,
					HandleType.Statement, statement.Handle);
				statement.ConsumeResultSet(consumer);
			}
		}

		internal SqlColumnsResultSet Columns(string catalogName, string schemaName, string tableName, string tableType)
		{
			using (var statement = ConnectionHandle.NewStatement())
			{
				OdbcDriverManager.SqlColumns(statement.Handle, catalogName, schemaName, tableName, tableType);

				var consumer = new SqlColumnsResultSet.ResultConsumer();
				statement.ConsumeResultSet(consumer);

				return consumer.Result();
			}
		}

		[Obsolete("Replaced with TablesX")]
		internal DataTable Tables(string catalogName, string schemaName, string tableName, string tableType)
		{
			using (var stmt = ConnectionHandle.NewStatement())
			{
				OdbcDriverManager.Tables(stmt.Handle, catalogName, schemaName, tableName, tableType);
				return stmt.Result();
			}
		}

		/// <summary>
		/// Only Success and SuccessWithInfo count as success. Any other return code reads the
		/// statement's diagnostic, casts it to SqlState and throws an OdbcException that carries
		/// it.
		/// </summary>
		internal DataTable Procedures(string catalogName, string schemaName, string procedureName)
		{
			using (var stmt = ConnectionHandle.NewStatement())
			{
				var result = OdbcDriverManager.Procedures(stmt.Handle, catalogName, schemaName, procedureName);
				if (result != ReturnCode.Success && result != ReturnCode.SuccessWithInfo)
				{
					var sqlstate = (SqlState) Statement.Diagnostic(OdbcDriverManager, stmt.Handle);
					throw new OdbcException("Unexpected error when executing SQLProcedures.", sqlstate);
				}
				var d = stmt.Result();
				return d;
			}
		}

		/// <summary>
		/// Reuses the TablesResultReader used for tables, so procedures come back as a
		/// TablesResultSet.
		/// </summary>
		internal TablesResultSet ProceduresX(string catalogName, string schemaName, string procedureName)
		{
			using (var stmt = ConnectionHandle.NewStatement())
			{
				OdbcDriverManager.Procedures(stmt.Handle, catalogName, schemaName, procedureName);

				var consumer = new TablesResultReader();
				stmt.ConsumeResultSet(consumer);

				return consumer.Result();
			}
		}

		internal SqlProcedureColumnsResultSet ProcedureColumns(string catalogName, string schemaName,
			string procedureName, string columnName)
		{
			using (var statement = ConnectionHandle.NewStatement())
			{
				OdbcDriverManager.ProcedureColumns(statement.Handle, catalogName, schemaName, procedureName, columnName);

				var consumer = new SqlProcedureColumnsResultSet.ResultConsumer();
				statement.ConsumeResultSet(consumer);

				return consumer.Result();
			}
		}

		/// <summary>
		/// The output buffer gets four times the input length, so 50 characters give a capacity of
		/// 200. Only plain Success returns text; any other code, SuccessWithInfo included, throws
		/// OdbcException. A null inStatement throws NullReferenceException before the driver is
		/// called.
		/// </summary>
		internal string NativeSql(string inStatement)
		{
			var buf = new StringBuilder(inStatement.Length * 4);
			return ConnectionHandle.NativeSql(inStatement, buf) == ReturnCode.Success
				? buf.ToString()
				: throw new OdbcException("Unable to convert ODBC SQL to native SQL");
		}

		/// <summary>
		/// Describes the columns of query on a temporary statement, and returns the ColDesc array
		/// after that statement is disposed.
		/// </summary>
		internal ColDesc[] GetSchema(string query)
		{
			using (var statement = ConnectionHandle.NewStatement())
			{
				return statement.GetSchema(query);
			}
		}

		/// <summary>
		/// Passes the connection handle itself to ResultSetDescriptor.Create instead of opening a
		/// statement here.
		/// </summary>
		internal Statement.ResultSetDescriptor GetExtendedDescriptors(string query)
		{
			return Statement.ResultSetDescriptor.Create(ConnectionHandle, query);
		}

		internal Optional<SqlConvertFunctions> GetConvertFunctions()
		{
			return GetInfoInt(InfoType.SQL_CONVERT_FUNCTIONS).Cast<SqlConvertFunctions>();
		}

		internal Optional<TimeDateFunctions> TimeDateFunctions()
		{
			return GetInfoInt(InfoType.SQL_TIMEDATE_FUNCTIONS).Cast<TimeDateFunctions>();
		}

		internal Optional<NumericFunctions> NumericFunctions()
		{
			return GetInfoInt(InfoType.SQL_NUMERIC_FUNCTIONS).Cast<NumericFunctions>();
		}

		/// <summary>
		/// Used by ConversionTargets() for each source type: reads one integer bitmask and casts it
		/// to TypeConversionTarget.
		/// </summary>
		private Optional<TypeConversionTarget> ConversionTargets(Info.InfoType infotype)
		{
			return GetInfoInt(infotype).Cast<TypeConversionTarget>();
		}

	}
}
