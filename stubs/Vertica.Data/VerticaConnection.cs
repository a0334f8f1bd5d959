// A stand-in for Vertica.Data.VerticaClient.VerticaConnection, written from its callers in the
// Vertica adapter. There is no Vertica server (nor client library) here: opening a connection fails
// the way an unreachable server does.
using System;
using System.Data;
using System.Data.Common;

namespace Vertica.Data.VerticaClient
{
	/// <summary>A connection to a Vertica server.</summary>
	public sealed class VerticaConnection : DbConnection
	{
		private ConnectionState state = ConnectionState.Closed;

		/// <summary>Creates a connection with the given connection string.</summary>
		public VerticaConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString { get; set; }

		public override string Database => new VerticaConnectionStringBuilder { ConnectionString = ConnectionString ?? string.Empty }.Database;

		public override string DataSource => new VerticaConnectionStringBuilder { ConnectionString = ConnectionString ?? string.Empty }.Host;

		public override string ServerVersion => string.Empty;

		public override ConnectionState State => state;

		/// <summary>Fails: no Vertica server can be reached from this stand-in.</summary>
		public override void Open()
		{
			throw new InvalidOperationException("Cannot connect to the Vertica server '" + DataSource + "': the Vertica client is not available.");
		}

		public override void Close()
		{
			state = ConnectionState.Closed;
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new InvalidOperationException("The connection is not open.");
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			throw new InvalidOperationException("The connection is not open.");
		}

		protected override DbCommand CreateDbCommand()
		{
			throw new InvalidOperationException("The connection is not open.");
		}
	}
}
