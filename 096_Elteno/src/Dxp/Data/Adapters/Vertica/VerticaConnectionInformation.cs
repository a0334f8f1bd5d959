using System;
using Vertica.Data.VerticaClient;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
	/// <summary>
	/// Class for holding a connection string and credentials.
	/// </summary>
	internal class VerticaConnectionInformation
	{
		private const string LoadBalanceConnectionString = "ConnectionLoadBalance";
		private const int DefaultConnectionTimeout = 120;
		private readonly bool connectionLoadBalance;

		/// <summary>
		/// Initializes a new instance of the class VerticaConnectionInformation.
		/// </summary>
		/// <param name="dataSource"> The DataSource used to set the connection string. </param>
		/// <param name="credentials"> The credentials. </param>
		/// <param name="connectionLoadBalance"> Whether connection load balancing is enabled. </param>
		public VerticaConnectionInformation([NotNull] string dataSource, AdapterCredentialsValue credentials, bool connectionLoadBalance)
		{
			DataSource = dataSource;
			Credentials = credentials;
			this.connectionLoadBalance = connectionLoadBalance;
		}

		public string ConnectionString => MakeConnectionString();

		public AdapterCredentialsValue Credentials { get; }

		public string DataSource { get; }

		private string MakeConnectionString()
		{
			var postgresConnectionStringBuilder = new VerticaConnectionStringBuilder();
			// Splits on the first colon only, so "db1:5433" gives host "db1" and port 5433; a
			// non-numeric port or no colon leaves the whole DataSource as the host.
			var hostAndPort = DataSource.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (hostAndPort.Length == 2 && int.TryParse(hostAndPort[1], out var port))
			{
				postgresConnectionStringBuilder.Host = hostAndPort[0];
				postgresConnectionStringBuilder.Port = port;
			}
			else
			{
				postgresConnectionStringBuilder.Host = DataSource;
			}

			// Load balancing is always written, as 1 or 0, even when no credentials are given.
			postgresConnectionStringBuilder.Add(LoadBalanceConnectionString, connectionLoadBalance ? 1 : 0);
			// User, password, database and the 120 second timeout are set only when credentials
			// exist; the database name is taken from the username.
			if (Credentials != null)
			{
				postgresConnectionStringBuilder.User = Credentials.Username;
				postgresConnectionStringBuilder.Password = Credentials.Password;
				postgresConnectionStringBuilder.Database = Credentials.Username;
				postgresConnectionStringBuilder.ConnectionTimeout = DefaultConnectionTimeout;
			}
			return postgresConnectionStringBuilder.ConnectionString;
		}
	}
}
