// A stand-in for the ODP.NET client classes (Oracle.DataAccess.Client), written from the callers
// in the Oracle adapter. The Oracle client (OCI) is not here: opening a connection fails with an
// OracleException, so no command ever runs and no reader is ever made.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Oracle.DataAccess.Client
{
	/// <summary>The Oracle data types of parameters (the values ODP.NET gives them).</summary>
	public enum OracleDbType
	{
		BFile = 101,
		Blob = 102,
		Char = 104,
		Clob = 105,
		Date = 106,
		Decimal = 107,
		Double = 108,
		Long = 109,
		LongRaw = 110,
		Int16 = 111,
		Int32 = 112,
		Int64 = 113,
		NClob = 116,
		NChar = 117,
		NVarchar2 = 119,
		Raw = 120,
		RefCursor = 121,
		Single = 122,
		TimeStamp = 123,
		Varchar2 = 126,
		BinaryDouble = 132,
		BinaryFloat = 133
	}

	/// <summary>An error reported by the Oracle client or server, with its ORA- number.</summary>
	[Serializable]
	public sealed class OracleException : DbException
	{
		public OracleException(int number, string message) : base(message)
		{
			Number = number;
		}

		/// <summary>Gets the Oracle error number.</summary>
		public int Number { get; }
	}

	/// <summary>Builds an ODP.NET connection string from its named settings.</summary>
	public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
	{
		private T Get<T>(string key, T fallback) => TryGetValue(key, out object value) ? (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture) : fallback;

		public string DataSource { get => Get("Data Source", string.Empty); set => this["Data Source"] = value; }
		public string UserID { get => Get("User Id", string.Empty); set => this["User Id"] = value; }
		public string Password { get => Get("Password", string.Empty); set => this["Password"] = value; }
		public string DBAPrivilege { get => Get("DBA Privilege", string.Empty); set => this["DBA Privilege"] = value; }
		public string ProxyUserId { get => Get("Proxy User Id", string.Empty); set => this["Proxy User Id"] = value; }
		public string ProxyPassword { get => Get("Proxy Password", string.Empty); set => this["Proxy Password"] = value; }
		public bool Pooling { get => Get("Pooling", true); set => this["Pooling"] = value; }
		public int MinPoolSize { get => Get("Min Pool Size", 1); set => this["Min Pool Size"] = value; }
		public int ConnectionLifeTime { get => Get("Connection Lifetime", 0); set => this["Connection Lifetime"] = value; }
		public bool HAEvents { get => Get("HA Events", false); set => this["HA Events"] = value; }
		public bool LoadBalancing { get => Get("Load Balancing", false); set => this["Load Balancing"] = value; }
		public bool StatementCachePurge { get => Get("Statement Cache Purge", false); set => this["Statement Cache Purge"] = value; }
		public int StatementCacheSize { get => Get("Statement Cache Size", 0); set => this["Statement Cache Size"] = value; }
		public int ConnectionTimeout { get => Get("Connection Timeout", 15); set => this["Connection Timeout"] = value; }
	}

	/// <summary>
	/// A connection to an Oracle database. Without the Oracle client, Open fails with an
	/// OracleException (ORA-12154 style "client not installed").
	/// </summary>
	public sealed class OracleConnection : DbConnection
	{
		private ConnectionState state = ConnectionState.Closed;

		public OracleConnection()
		{
		}

		public OracleConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString { get; set; }

		public override string Database => string.Empty;

		public override string DataSource => new OracleConnectionStringBuilder { ConnectionString = ConnectionString ?? string.Empty }.DataSource;

		public override string ServerVersion => throw new InvalidOperationException("The connection is not open.");

		public override ConnectionState State => state;

		public override void Open()
		{
			throw new OracleException(-1, "The Oracle client (Oracle Data Provider for .NET) is not installed.");
		}

		public override void Close()
		{
			state = ConnectionState.Closed;
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new InvalidOperationException("The connection is not open.");
		}

		public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };

		protected override DbCommand CreateDbCommand() => CreateCommand();

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			throw new InvalidOperationException("The connection is not open.");
		}
	}

	/// <summary>A parameter of an Oracle command.</summary>
	public sealed class OracleParameter : DbParameter, ICloneable
	{
		public OracleParameter()
		{
		}

		public OracleParameter(string parameterName, OracleDbType type)
		{
			ParameterName = parameterName;
			OracleDbType = type;
		}

		public OracleParameter(string parameterName, OracleDbType type, object value, ParameterDirection direction)
			: this(parameterName, type)
		{
			Value = value;
			Direction = direction;
		}

		/// <summary>Gets or sets the Oracle type of the parameter.</summary>
		public OracleDbType OracleDbType { get; set; }

		public override DbType DbType { get; set; }
		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override object Value { get; set; }

		/// <summary>Gives a copy of the parameter with the same name, type, direction and value.</summary>
		public object Clone() => MemberwiseClone();

		public override void ResetDbType()
		{
			DbType = DbType.String;
		}
	}

	/// <summary>The parameters of an Oracle command, in order.</summary>
	public sealed class OracleParameterCollection : DbParameterCollection
	{
		private readonly List<OracleParameter> items = new List<OracleParameter>();

		public OracleParameter Add(OracleParameter parameter)
		{
			items.Add(parameter);
			return parameter;
		}

		public override int Add(object value)
		{
			items.Add((OracleParameter)value);
			return items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values) Add(value);
		}

		public override void Clear() => items.Clear();
		public override bool Contains(object value) => items.Contains(value as OracleParameter);
		public override bool Contains(string value) => IndexOf(value) >= 0;
		public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
		public override int Count => items.Count;
		public override IEnumerator GetEnumerator() => items.GetEnumerator();
		public override int IndexOf(object value) => items.IndexOf(value as OracleParameter);
		public override int IndexOf(string parameterName) => items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		public override void Insert(int index, object value) => items.Insert(index, (OracleParameter)value);
		public override bool IsFixedSize => false;
		public override bool IsReadOnly => false;
		public override bool IsSynchronized => false;
		public override void Remove(object value) => items.Remove(value as OracleParameter);
		public override void RemoveAt(int index) => items.RemoveAt(index);
		public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
		public override object SyncRoot => items;
		protected override DbParameter GetParameter(int index) => items[index];
		protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
		protected override void SetParameter(int index, DbParameter value) => items[index] = (OracleParameter)value;
		protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (OracleParameter)value;
	}

	/// <summary>
	/// A command against an Oracle database; it runs only on an open connection, which the
	/// stand-in never has.
	/// </summary>
	public sealed class OracleCommand : DbCommand
	{
		private readonly OracleParameterCollection parameters = new OracleParameterCollection();

		public OracleCommand()
		{
		}

		public OracleCommand(string commandText, OracleConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; } = 30;
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }

		/// <summary>Gets or sets the bytes fetched per round trip.</summary>
		public long FetchSize { get; set; } = 131072;

		/// <summary>Gets or sets whether parameters are bound by name rather than by position.</summary>
		public bool BindByName { get; set; }

		/// <summary>Gets or sets the bytes of LONG and LONG RAW columns fetched at first.</summary>
		public int InitialLONGFetchSize { get; set; }

		public new OracleConnection Connection { get; set; }

		public new OracleParameterCollection Parameters => parameters;

		protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
		protected override DbParameterCollection DbParameterCollection => parameters;
		protected override DbTransaction DbTransaction { get; set; }

		public override void Cancel()
		{
		}

		public override void Prepare() => throw NotOpen();

		public override int ExecuteNonQuery() => throw NotOpen();

		public override object ExecuteScalar() => throw NotOpen();

		public new OracleDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

		public new OracleDataReader ExecuteReader(CommandBehavior behavior) => throw NotOpen();

		protected override DbParameter CreateDbParameter() => new OracleParameter();

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

		/// <summary>The connection never opens without the Oracle client.</summary>
		private static InvalidOperationException NotOpen() => new InvalidOperationException("The connection is not open.");
	}

	/// <summary>
	/// Reads the rows of an Oracle query. Rows come only from an open connection, so the
	/// stand-in's reader is never made; the members are here for the callers.
	/// </summary>
	public abstract class OracleDataReader : DbDataReader
	{
		/// <summary>Gets or sets the bytes fetched per round trip.</summary>
		public long FetchSize { get; set; }

		/// <summary>Fills the array with the Oracle-typed values of the current row.</summary>
		public abstract int GetOracleValues(object[] values);
	}
}
