/*
 * Holds the rows of a procedure-columns catalog result as a sequence, one SqlProcedureColumn per
 * parameter or result column of a procedure. Rows arrive by one of two paths. Load copies them
 * from a filled DataTable. The nested ResultConsumer builds one row per ConsumeBuffers call from
 * bound buffers and hands them over through Result. Both paths read the same nineteen fields in
 * the same order, keyed by 1-based position constants.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

#pragma warning disable SA1402

using SqlProcedureColumn = Elteno.Dxp.Data.Access.Odbc.SqlProcedureColumnsResultSet.SqlProcedureColumn;

namespace Elteno.Dxp.Data.Access.Odbc
{
	internal class SqlProcedureColumnsResultSet : IEnumerable<SqlProcedureColumn>
	{
		/// <summary>
		/// Backs enumeration. The parameterless constructor leaves it empty for Load to append to,
		/// while the sequence constructor replaces it.
		/// </summary>
		private readonly List<SqlProcedureColumn> rows = new List<SqlProcedureColumn>();

		internal SqlProcedureColumnsResultSet()
		{
		}

		/// <summary>
		/// ToList copies the sequence into a new list, so rows the source gains afterwards do not
		/// appear here. A null sequence throws ArgumentNullException.
		/// </summary>
		internal SqlProcedureColumnsResultSet(IEnumerable<SqlProcedureColumn> columns)
		{
			this.rows = columns.ToList();
		}

		/// <summary>
		/// Appends rather than replaces, so a second call keeps the earlier rows and can duplicate
		/// them. An empty table adds nothing.
		/// </summary>
		public void Load(System.Data.DataTable dataTable)
		{
			foreach (System.Data.DataRow r in dataTable.Rows)
			{
				rows.Add(SqlProcedureColumn.Load(r));
			}
		}

		/// <summary>
		/// Used when the set is seen as IEnumerable&lt;SqlProcedureColumn&gt;, as LINQ does, and
		/// yields typed rows from the list.
		/// </summary>
		IEnumerator<SqlProcedureColumn> IEnumerable<SqlProcedureColumn>.GetEnumerator()
		{
			return rows.GetEnumerator();
		}

		/// <summary>
		/// A foreach over a variable typed as this class binds to this public method, so items come
		/// back as object. Cast to IEnumerable&lt;SqlProcedureColumn&gt; for typed items.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return rows.GetEnumerator();
		}

		/// <summary>
		/// Each ConsumeBuffers call turns the current contents of the buffers bound by
		/// BufferBindingResultConsumer into one row.
		/// </summary>
		internal class ResultConsumer : BufferBindingResultConsumer
		{
			/// <summary>
			/// 1-based column numbers passed to the Read helpers. Changing one changes which buffer
			/// feeds which argument.
			/// </summary>
			private const int PROCEDURE_CAT = 1;
			private const int PROCEDURE_SCHEM = 2;
			private const int PROCEDURE_NAME = 3;
			private const int COLUMN_NAME = 4;
			private const int COLUMN_TYPE = 5;
			private const int DATA_TYPE = 6;
			private const int TYPE_NAME = 7;
			private const int COLUMN_SIZE = 8;
			private const int BUFFER_LENGTH = 9;
			private const int DECIMAL_DIGITS = 10;
			private const int NUM_PREC_RADIX = 11;
			private const int NULLABLE = 12;
			private const int REMARKS = 13;
			private const int COLUMN_DEF = 14;
			private const int SQL_DATA_TYPE = 15;
			private const int SQL_DATETIME_SUB = 16;
			private const int CHAR_OCTET_LENGTH = 17;
			private const int ORDINAL_POSITION = 18;
			private const int IS_NULLABLE = 19;

			private readonly List<SqlProcedureColumn> rows = new List<SqlProcedureColumn>();

			public ResultConsumer()
			{
			}

			/// <summary>
			/// Wraps a copy of the rows gathered so far, so rows consumed after this call only
			/// appear in a later Result.
			/// </summary>
			internal SqlProcedureColumnsResultSet Result()
			{
				return new SqlProcedureColumnsResultSet(rows);
			}

			protected override void ConsumeBuffers()
			{
				// Nineteen arguments select the constructor that includes ColumnType. NULLABLE is
				// read as a short and cast to the Nullable enum. DECIMAL_DIGITS and NUM_PREC_RADIX
				// are the only numeric fields read as nullable.
				SqlProcedureColumn column = new SqlProcedureColumn(
					ReadString(PROCEDURE_CAT),
					ReadString(PROCEDURE_SCHEM),
					ReadString(PROCEDURE_NAME),
					ReadString(COLUMN_NAME),
					ReadShort(COLUMN_TYPE),
					ReadShort(DATA_TYPE),
					ReadString(TYPE_NAME),
					ReadInt(COLUMN_SIZE),
					ReadInt(BUFFER_LENGTH),
					ReadNullableShort(DECIMAL_DIGITS),
					ReadNullableShort(NUM_PREC_RADIX),
					(Nullable)ReadShort(NULLABLE),
					ReadString(REMARKS),
					ReadString(COLUMN_DEF),
					ReadShort(SQL_DATA_TYPE),
					ReadShort(SQL_DATETIME_SUB),
					ReadShort(CHAR_OCTET_LENGTH),
					ReadShort(ORDINAL_POSITION),
					ReadString(IS_NULLABLE));
				rows.Add(column);
			}
		}

		internal class SqlProcedureColumn : ResultSetRow
		{
			/// <summary>
			/// CharOctetLength and OrdinalPosition arrive as short and widen to int? and int.
			/// </summary>
			[OdbcVersion("1.0", "3.0")]
			public SqlProcedureColumn(string procedureCatalog, string procedureSchema, string procedureName, string columnName, short columnType, short dataType, string typeName, int columnSize, int bufferLength, short? decimalDigits, short? numericPrecisionRadix, Nullable nullable, string remarks, string columnDefault, short sqlDataType, short sqlDateTimeSubtype, short charOctetLength, short ordinalPosition, string isNullable)
			{
				ProcedureCatalog = procedureCatalog;
				ProcedureSchema = procedureSchema;
				ProcedureName = procedureName;
				ColumnName = columnName;
				ColumnType = columnType;
				DataType = dataType;
				TypeName = typeName;
				ColumnSize = columnSize;
				BufferLength = bufferLength;
				DecimalDigits = decimalDigits;
				NumericPrecisionRadix = numericPrecisionRadix;
				this.Nullable = nullable;
				Remarks = remarks;
				ColumnDefault = columnDefault;
				SqlDataType = sqlDataType;
				SqlDateTimeSubtype = sqlDateTimeSubtype;
				CharOctetLength = charOctetLength;
				OrdinalPosition = ordinalPosition;
				IsNullable = isNullable;
			}

			/// <summary>
			/// Takes no columnType, so ColumnType stays 0, the value of
			/// ProcedureColumnType.TypeUnknown. Here charOctetLength may be null.
			/// </summary>
			[OdbcVersion("3.0")]
			public SqlProcedureColumn(string procedureCatalog, string procedureSchema, string procedureName, string columnName, short dataType, string typeName, int columnSize, int bufferLength, short? decimalDigits, short? numericPrecisionRadix, Nullable nullable, string remarks, string columnDefault, short sqlDataType, short sqlDateTimeSubtype, int? charOctetLength, int ordinalPosition, string isNullable)
			{
				ProcedureCatalog = procedureCatalog;
				ProcedureSchema = procedureSchema;
				ProcedureName = procedureName;
				ColumnName = columnName;
				DataType = dataType;
				TypeName = typeName;
				ColumnSize = columnSize;
				BufferLength = bufferLength;
				DecimalDigits = decimalDigits;
				NumericPrecisionRadix = numericPrecisionRadix;
				this.Nullable = nullable;
				Remarks = remarks;
				ColumnDefault = columnDefault;
				SqlDataType = sqlDataType;
				SqlDateTimeSubtype = sqlDateTimeSubtype;
				CharOctetLength = charOctetLength;
				OrdinalPosition = ordinalPosition;
				IsNullable = isNullable;
			}

			/// <summary>
			/// These properties are get-only and set only in the constructors, so a row cannot
			/// change once built.
			/// </summary>
			[OdbcVersion("2.0")]
			internal string ProcedureCatalog { get; }

			[OdbcVersion("2.0")]
			internal string ProcedureSchema { get; }

			[OdbcVersion("2.0")]
			internal string ProcedureName { get; }

			[OdbcVersion("2.0")]
			internal string ColumnName { get; }

			[OdbcVersion("2.0")]
			internal short ColumnType { get; }

			[OdbcVersion("2.0")]
			internal short DataType { get; }

			[OdbcVersion("2.0")]
			internal string TypeName { get; }

			[OdbcVersion("2.0")]
			internal int ColumnSize { get; }

			[OdbcVersion("2.0")]
			internal int BufferLength { get; }

			[OdbcVersion("2.0")]
			internal short? DecimalDigits { get; }

			[OdbcVersion("2.0")]
			internal short? NumericPrecisionRadix { get; }

			[OdbcVersion("2.0")]
			internal Nullable Nullable { get; }

			[OdbcVersion("2.0")]
			internal string Remarks { get; }

			[OdbcVersion("3.0")]
			internal string ColumnDefault { get; }

			[OdbcVersion("3.0")]
			internal short SqlDataType { get; }

			[OdbcVersion("3.0")]
			internal short SqlDateTimeSubtype { get; }

			[OdbcVersion("3.0")]
			internal int? CharOctetLength { get; }

			[OdbcVersion("3.0")]
			internal int OrdinalPosition { get; }

			[OdbcVersion("3.0")]
			internal string IsNullable { get; }

			/// <summary>
			/// Reads a DataRow by position through the int indexer with the ProcCol constants.
			/// NULLABLE is read as an integer before the enum cast, where ResultConsumer reads a
			/// short.
			/// </summary>
			public static SqlProcedureColumn Load(System.Data.DataRow r)
			{
				return new SqlProcedureColumn(
					ReadAsString(r[ProcCol.PROCEDURE_CAT]),
					ReadAsString(r[ProcCol.PROCEDURE_SCHEM]),
					ReadAsString(r[ProcCol.PROCEDURE_NAME]),
					ReadAsString(r[ProcCol.COLUMN_NAME]),
					ReadAsShort(r[ProcCol.COLUMN_TYPE]),
					ReadAsShort(r[ProcCol.DATA_TYPE]),
					ReadAsString(r[ProcCol.TYPE_NAME]),
					ReadAsInteger(r[ProcCol.COLUMN_SIZE]),
					ReadAsInteger(r[ProcCol.BUFFER_LENGTH]),
					ReadAsNullableShort(r[ProcCol.DECIMAL_DIGITS]),
					ReadAsNullableShort(r[ProcCol.NUM_PREC_RADIX]),
					(Nullable)ReadAsInteger(r[ProcCol.NULLABLE]),
					ReadAsString(r[ProcCol.REMARKS]),
					ReadAsString(r[ProcCol.COLUMN_DEF]),
					ReadAsShort(r[ProcCol.SQL_DATA_TYPE]),
					ReadAsShort(r[ProcCol.SQL_DATETIME_SUB]),
					ReadAsShort(r[ProcCol.CHAR_OCTET_LENGTH]),
					ReadAsShort(r[ProcCol.ORDINAL_POSITION]),
					ReadAsString(r[ProcCol.IS_NULLABLE]));
			}
		}

		/// <summary>
		/// Same values as the ResultConsumer constants; the two lists must stay in step.
		/// </summary>
		private static class ProcCol
		{
			internal const int PROCEDURE_CAT = 1;
			internal const int PROCEDURE_SCHEM = 2;
			internal const int PROCEDURE_NAME = 3;
			internal const int COLUMN_NAME = 4;
			internal const int COLUMN_TYPE = 5;
			internal const int DATA_TYPE = 6;
			internal const int TYPE_NAME = 7;
			internal const int COLUMN_SIZE = 8;
			internal const int BUFFER_LENGTH = 9;
			internal const int DECIMAL_DIGITS = 10;
			internal const int NUM_PREC_RADIX = 11;
			internal const int NULLABLE = 12;
			internal const int REMARKS = 13;
			internal const int COLUMN_DEF = 14;
			internal const int SQL_DATA_TYPE = 15;
			internal const int SQL_DATETIME_SUB = 16;
			internal const int CHAR_OCTET_LENGTH = 17;
			internal const int ORDINAL_POSITION = 18;
			internal const int IS_NULLABLE = 19;
		}

		/// <summary>
		/// Named values for the ColumnType code, from 0 for an unknown kind to 5 for a return
		/// value.
		/// </summary>
		internal static class ProcedureColumnType
		{
			internal const int TypeUnknown = 0;
			internal const int Input = 1;
			internal const int InputOutput = 2;
			internal const int ResultColumn = 3;
			internal const int Output = 4;
			internal const int ReturnValue = 5;
		}
	}
}
