// A stand-in for Vertica.Data.VerticaClient.VerticaConnectionStringBuilder, written from its callers
// in the Vertica adapter: the keywords it sets are kept in the connection string.
using System;
using System.Data.Common;
using System.Globalization;

namespace Vertica.Data.VerticaClient
{
	/// <summary>Builds the connection string of a Vertica connection.</summary>
	public sealed class VerticaConnectionStringBuilder : DbConnectionStringBuilder
	{
		/// <summary>The host name of the server.</summary>
		public string Host { get => Get("Host"); set => this["Host"] = value; }

		/// <summary>The port of the server (5433 unless set).</summary>
		public int Port
		{
			get => ContainsKey("Port") ? Convert.ToInt32(this["Port"], CultureInfo.InvariantCulture) : 5433;
			set => this["Port"] = value;
		}

		/// <summary>The user name.</summary>
		public string User { get => Get("User"); set => this["User"] = value; }

		/// <summary>The password.</summary>
		public string Password { get => Get("Password"); set => this["Password"] = value; }

		/// <summary>The database.</summary>
		public string Database { get => Get("Database"); set => this["Database"] = value; }

		/// <summary>The seconds to wait for a connection (0 waits without a limit).</summary>
		public int ConnectionTimeout
		{
			get => ContainsKey("ConnectionTimeout") ? Convert.ToInt32(this["ConnectionTimeout"], CultureInfo.InvariantCulture) : 0;
			set => this["ConnectionTimeout"] = value;
		}

		private string Get(string keyword)
		{
			return TryGetValue(keyword, out object value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
		}
	}
}
