using System;
using System.Net.Sockets;
using Vertica.Data.VerticaClient;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using System.Data.SqlClient;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
	/// <summary>
	/// This class handles connections to an external database and ensures that the database
	/// is opened in the way that is desired by Elteno.
	/// </summary>
	internal class VerticaConnectionHandler : TabularConnectionHandler<VerticaConnection, SqlException>
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(VerticaConnectionHandler));
		private readonly string connectionString;

		/// <summary>
		/// Initializes a new instance of the VerticaConnectionHandler class.
		/// </summary>
		/// <param name="connectionString">The connection string used to open connections.</param>
		public VerticaConnectionHandler(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <inheritdoc />
		public override DataAdapterMethodError CreateMethodError(SqlException ex)
		{
			return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
		}

		/// <inheritdoc />
		public override DataAdapterMethodError CreateQueryError(SqlException ex, string queryString)
		{
			// An error code of -2 is treated as a query timeout and reported as such; every other
			// code becomes an unknown external query error carrying the query text.
			return ex.ErrorCode == -2 ? DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString) : DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
		}

		/// <inheritdoc />
		public override DataAdapterMethodError CreateConnectionError(SqlException ex)
		{
			// Host is unreachable
			if (ex.Message.Contains("[100400]"))
			{
				return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
			}
			// Connection login error
			if (ex.Message.Contains("[3781]"))
			{
				return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
			}

			return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
		}

		/// <summary>
		/// Tests to see if the Handler can connect to the data source
		/// </summary>
		/// <returns>null if a connection could be opened; otherwise the error describing the failure.</returns>
		public DataAdapterMethodError Connect()
		{
			try
			{
				// The connection is opened only to prove it can be, then disposed at once;
				// reaching the next line means success.
				OpenConnection().Dispose();
				return null;
			}
			catch (SqlException ex)
			{
				Logger.Debug("Failed to open connection.", ex);
				return CreateConnectionError(ex);
			}
			catch (SocketException ex)
			{
				Logger.Debug("Failed to open connection.", ex);
				return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
			}
		}

		/// <summary>
		/// Create a new opened real connection that the handler keeps control of.
		/// </summary>
		/// <returns>The opened connection.</returns>
		protected override VerticaConnection OpenConnectionCore()
		{
			VerticaConnection conn = null;
			try
			{
				conn = new VerticaConnection(connectionString);
				conn.Open();
				return conn;
			}
			catch
			{
				conn?.Dispose();
				throw;
			}
		}
	}
}
