using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	using DataTable = System.Data.DataTable;
	/// <summary>
	/// Reads data from a database connection.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DatabaseExtendedReader : IDataReader, IErrorProviderDataReader
	{
		#region Constructor
		/// <summary>
		/// Connects to the database with the given <paramref name="provider"/>, <paramref name="connectionString"/>,
		/// and reads an <paramref name="sqlStatement"/>.
		/// </summary>
		/// <param name="provider"> </param>
		/// <param name="connectionString"> </param>
		/// <param name="sqlStatement"> </param>
		public DatabaseExtendedReader(string provider, string connectionString, string sqlStatement)
		{
			// An unknown provider throws here, before the try, so it is not wrapped in
			// ImportException.
			DbProviderFactory factory = DbProviderFactories.GetFactory(provider);
			try
			{
				if (TraceLogger.IsTraceEnabled(log))
					TraceLogger.TraceFormat(log, "Opening database connection: '{0}'", RemoveCredentialsFromConnectionString(connectionString));
				connection = factory.CreateConnection();
				connection.ConnectionString = connectionString;
				connection.Open();
				log.Debug("Database connection was successfully opened.");
			}
			catch (DbException ex)
			{
				log.Error("Failed to open connection.", ex);
				throw new ImportException(ex.Message, ex);
			}

			log.Debug("Creating database command.");
			command = factory.CreateCommand();
			command.Connection = connection;
			command.CommandType = CommandType.Text;
			command.CommandText = sqlStatement;
			// One hour, in seconds, allowed for long-running import queries.
			command.CommandTimeout = 3600;
			log.Debug("Database command was successfully created.");

			try
			{
				log.Debug("Retrieving result reader.");
				// CloseConnection closes the connection as soon as the reader is closed.
				baseReader = command.ExecuteReader(CommandBehavior.CloseConnection);
				log.Debug("Result set reader was successfully retrieved.");
			}
			catch (DbException ex)
			{
				log.Error("Failed to retrieve result reader.", ex);
				command.Dispose();
				connection.Dispose();
				throw new ImportException(Elteno.Dxp.Internal.Utilities.Localization.Format("Unable to execute SQL statement: '{0}'", sqlStatement), ex);
			}
			SetColumnNames();
		}

		private void SetColumnNames()
		{
			log.Debug("Retrieving column names.");
			// Column names are taken from the database, then made unique. Blank or repeated names
			// are renamed under the "Column" base name, so every name can be looked up.
			int fieldCount = baseReader.FieldCount;
			columnIndex = new List<int>();
			columnNames = new Dictionary<int, string>();
			List<string> databaseColumnNames = new List<string>();
			for (int i = 0; i < fieldCount; i++)
			{
				// Blank column names in Oracle results might cause crashes.
				// As a safety precaution, solely supply names to the data reader.
				databaseColumnNames.Add(baseReader.GetName(i));
			}

			IList<string> actualColumnNames = NameString.CreateUniqueNameCollection("Column", databaseColumnNames);

			for (int j = 0; j < actualColumnNames.Count; j++)
			{
				string columnName = actualColumnNames[j]; // Note: Blank names are already safeguarded ("Column x").
				columnNames.Add(j, columnName);
				// Column positions map one to one, so index j here is column j in the database
				// result.
				columnIndex.Add(j);
			}

			if (log.IsDebugEnabled)
			{
				string names = string.Join(", ", columnNames.Select(kvp => kvp.Value));

				log.Debug("The following column names were retrieved: " + names);
			}
		}

		#endregion

		#region IErrorProviderDataReader interface

		/// <summary>
		/// Retrieves and resets the error message of the specified field.
		/// </summary>
		/// <param name="index"> The column index. </param>
		/// <returns> The error message. </returns>
		public string GetError(int index)
		{
			// This indicated that no important error has occurred while reading the
			// current field, hence return null.
			return null;
		}
		#endregion

		#region IDataReader interface

		/// <summary>
		/// Closes the reader.
		/// </summary>
		public void Close()
		{
			log.Debug("Closing the result reader.");
			// Throws if called after Dispose, because baseReader is null by then.
			baseReader.Close();

			connection.Close();
		}

		/// <summary>
		/// Returns the depth of nested data records.
		/// </summary>
		public int Depth
		{
			get { return baseReader.Depth; }
		}

		/// <summary>
		/// Returns a DataTable with the database schema.
		/// </summary>
		/// <returns> The requested information as a table. </returns>
		public DataTable GetSchemaTable()
		{
			return baseReader.GetSchemaTable();
		}

		/// <summary>
		/// Returns a value indicating whether the reader is closed.
		/// </summary>
		public bool IsClosed
		{
			get { return baseReader.IsClosed; }
		}

		/// <summary>
		/// Moves to the next result set.
		/// </summary>
		/// <returns> <see langword="true"/> if the a new result set was fetched; <see langword="false"
		/// "/> if there are no more record sets. </returns>
		public bool NextResult()
		{
			TraceLogger.Trace(log, "Advancing reader to the next result set.");
			return baseReader.NextResult();
		}

		/// <summary>
		/// Reads the next record from the current result set.
		/// </summary>
		/// <returns> <see langword="true"/> if a record was fetched; <see langword="false"/> if there are no more
		/// records. </returns>
		public bool Read()
		{
			return baseReader.Read();
		}

		/// <summary>
		/// Returns the number of records affected.
		/// </summary>
		public int RecordsAffected
		{
			get { return baseReader.RecordsAffected; }
		}

		#endregion

		#region IDisposable interface
		/// <summary>
		/// Releases all resources defined by the reader with the option to release the managed resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Releases the unmanaged resources defined by the reader and optionally releases the
		/// managed resources.
		/// </summary>
		/// <param name="disposing"> <see langword="true"/> if this is called from the Dispose method; <see
		/// langword="false"/> if is called from the Finalizer method. </param>
		protected virtual void Dispose(bool disposing)
		{
			// The disposed flag is set even when disposing is false, so a later Dispose(true) does
			// nothing.
			if (disposing && !disposed)
			{
				log.Debug("Disposing DatabaseExtendedReader.");

				DateTime timeAtStart = DateTime.Now;

				// The command is cancelled before the reader is closed, so the driver does not
				// read the remaining rows first.
				try
				{
					if (command != null)
						command.Cancel();
				}
				catch (DbException ex)
				{
					log.Error("Failed to cancel the database command.", ex);
				}

				try
				{
					if (baseReader != null)
						baseReader.Close();
				}
				catch (DbException ex)
				{
					log.Error("Failed to close the result reader.", ex);
				}

				try
				{
					if (connection != null)
					{
						connection.Close();
						// The pool is cleared so the next import opens a fresh physical
						// connection.
						DataProviderManager.ClearPool(connection);
					}
				}
				catch (DbException ex)
				{
					log.Error("Failed to close the database connection.", ex);
				}

				if (command != null)
				{
					log.Debug("Disposing database command.");
					command.Dispose();
					command = null;
				}

				if (baseReader != null)
				{
					log.Debug("Disposing result reader.");
					baseReader.Dispose();
					baseReader = null;
				}

				if (connection != null)
				{
					log.Debug("Disposing database connection.");
					connection.Dispose();
					connection = null;
				}

				if (log.IsDebugEnabled)
					log.DebugFormat("Disposing DatabaseExtendedReader took: {0} seconds",
						DateTime.Now.Subtract(timeAtStart).TotalSeconds);
			}
			disposed = true;
		}

		#endregion

		#region IDataRecord interface members

		/// <summary>
		/// Gets the number of columns in the current row.
		/// </summary>
		public int FieldCount
		{
			// The count comes from the mapped column list, not from the underlying reader.
			get { return columnIndex.Count; }
		}

		/// <summary>
		/// Returns value of the specified column as a <see langword="bool"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public bool GetBoolean(int i)
		{
			return baseReader.GetBoolean(columnIndex[i]);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="Byte"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public byte GetByte(int i)
		{
			return baseReader.GetByte(columnIndex[i]);
		}

		/// <summary>
		/// Reads a stream of bytes from the specified column.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <param name="fieldOffset"> The index within the field from which to begin the read operation. </param>
		/// <param name="buffer"> The buffer into which to copy the data. </param>
		/// <param name="bufferoffset"> The index to begin writing at. </param>
		/// <param name="length"> The number of bytes to read. </param>
		/// <returns> The number of bytes read. </returns>
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return baseReader.GetBytes(columnIndex[i], fieldOffset, buffer, bufferoffset, length);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="Char"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public char GetChar(int i)
		{
			return baseReader.GetChar(columnIndex[i]);
		}

		/// <summary>
		/// Reads a stream of chars from the specified column.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <param name="fieldoffset"> The index within the field where the read operation is to begin. </param>
		/// <param name="buffer"> The buffer into which to copy the data. </param>
		/// <param name="bufferoffset"> The index to begin writing at. </param>
		/// <param name="length"> The number of chars to read. </param>
		/// <returns> The number of chars read. </returns>
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return baseReader.GetChars(columnIndex[i], fieldoffset, buffer, bufferoffset, length);
		}

		/// <summary>
		/// Gets the result set from the specifield column.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The result set. </returns>
		public IDataReader GetData(int i)
		{
			return baseReader.GetData(columnIndex[i]);
		}

		/// <summary>
		/// Returns the database type of the specified column.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The database type. </returns>
		public string GetDataTypeName(int i)
		{
			return baseReader.GetDataTypeName(columnIndex[i]);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="DateTime"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public DateTime GetDateTime(int i)
		{
			return baseReader.GetDateTime(columnIndex[i]);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="decimal"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public decimal GetDecimal(int i)
		{
			return baseReader.GetDecimal(columnIndex[i]);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="double"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public double GetDouble(int i)
		{
			return baseReader.GetDouble(columnIndex[i]);
		}

		/// <summary>
		/// Returns the <see cref="Type"/> of the data type in the specified column.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The data type. </returns>
		public Type GetFieldType(int i)
		{
			return baseReader.GetFieldType(columnIndex[i]);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="float"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public float GetFloat(int i)
		{
			return baseReader.GetFloat(columnIndex[i]);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="Guid"/>-
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public Guid GetGuid(int i)
		{
			return baseReader.GetGuid(columnIndex[i]);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="Int16"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public short GetInt16(int i)
		{
			return baseReader.GetInt16(columnIndex[i]);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="Int32"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public int GetInt32(int i)
		{
			return baseReader.GetInt32(columnIndex[i]);
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="Int64"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public long GetInt64(int i)
		{
			return baseReader.GetInt64(columnIndex[i]);
		}

		/// <summary>
		/// Returns the name of the specified column.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The column name. </returns>
		public string GetName(int i)
		{
			// Returns the unique name, which may differ from the name in the database.
			return columnNames[i];
		}

		/// <summary>
		/// Returns the index of the specified column.
		/// </summary>
		/// <param name="name"> The column name. </param>
		/// <returns> The column index. </returns>
		public int GetOrdinal(string name)
		{
			foreach (KeyValuePair<int, string> kvp in columnNames)
			{
				if (kvp.Value == name)
					return kvp.Key;
			}
			// Returns -1 rather than throwing when the name is not found. The comparison is
			// case-sensitive.
			return -1;
		}

		/// <summary>
		/// Returns value of the specified column as a <see cref="String"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public string GetString(int i)
		{
			return baseReader.GetString(columnIndex[i]);
		}

		/// <summary>
		/// Returns the value of the specified column as an <see cref="Object"/>.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public object GetValue(int i)
		{
			return baseReader.GetValue(columnIndex[i]);
		}

		/// <summary>
		/// Copies all common fields into the specified array.
		/// </summary>
		/// <param name="values"> The array that receives all the values. </param>
		/// <returns> The number of returned fields. </returns>
		public int GetValues(object[] values)
		{
			// Values are copied directly from the underlying reader, with no column mapping
			// applied.
			return baseReader.GetValues(values);
		}

		/// <summary>
		/// Returns a value indicating whether the column contains DBNull.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> A value indicating whether the column contains DBNull. </returns>
		public bool IsDBNull(int i)
		{
			return baseReader.IsDBNull(columnIndex[i]);
		}

		/// <summary>
		/// Returns the value of the specified column.
		/// </summary>
		/// <param name="name"> The column name. </param>
		/// <returns> The value. </returns>
		public object this[string name]
		{
			// Looks up the unique name that GetName returns, then falls back to the database column name.
			get
			{
				int i = GetOrdinal(name);
				return i >= 0 ? baseReader[columnIndex[i]] : baseReader[name];
			}
		}

		/// <summary>
		/// Returns the value of the specified column.
		/// </summary>
		/// <param name="i"> The column index. </param>
		/// <returns> The value. </returns>
		public object this[int i]
		{
			get { return baseReader[columnIndex[i]]; }
		}

		#endregion

		#region Private methods

		private static string RemoveCredentialsFromConnectionString(string connectionString)
		{
			// The generic builder is used, so only these four key spellings are removed and
			// provider-specific aliases are left in.
			DbConnectionStringBuilder cnStrBuilder = new DbConnectionStringBuilder();
			cnStrBuilder.ConnectionString = connectionString;
			cnStrBuilder.Remove("UID");
			cnStrBuilder.Remove("PWD");
			cnStrBuilder.Remove("User ID");
			cnStrBuilder.Remove("Password");
			return cnStrBuilder.ToString();
		}

		#endregion

		#region fields

		private DbDataReader baseReader;
		private Dictionary<int, string> columnNames;
		private List<int> columnIndex;
		private DbConnection connection;
		private DbCommand command;

		private bool disposed;

		private static readonly ILog log = LogManager.GetLogger(typeof(DatabaseExtendedReader));

		#endregion
	}
}
