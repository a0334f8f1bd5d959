/*
 * Holds editable copies of the SparkSqlAdapter settings and turns them into an adapter.
 * BuildTypedCore passes system, database and data source to the constructor and sets the rest
 * through the adapter's internal setters. LoadCore copies an existing adapter's values back into
 * the builder but ignores the adapter's System, so building after loading always uses the
 * builder's own system. AllowSelfSignedCertificate here corresponds to
 * AllowSelfSignedServerCertificate on the adapter.
 */
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
	/// <summary>
	/// Builder for the <see cref="SparkSqlAdapter"/>.
	/// </summary>
	internal sealed class SparkSqlAdapterBuilder : DataAdapterBuilder<SparkSqlAdapter>
	{
		public SparkSqlAdapterBuilder(SparkSqlSystem system)
		{
			System = system;
		}
		public SparkSqlSystem System { get; }

		public string DataSource { get; set; }
		public string Database { get; set; }
		public string HttpPath { get; set; }
		public int ConnectionTimeout { get; set; }
		public int CommandTimeout { get; set; }
		public SparkSqlAuthenticationType AuthenticationMode { get; set; }

		public string Realm { get; set; }
		public string HostFqdn { get; set; }
		public string ServiceName { get; set; }
		public string Catalog { get; set; }
		public bool AllowNameMismatch { get; set; }
		public SparkSqlThriftTransportType TransportType { get; set; }
		public bool UseSsl { get; set; }
		public bool AllowSelfSignedCertificate { get; set; }

		/// <inheritdoc />
		protected override SparkSqlAdapter BuildTypedCore()
		{
			// Nothing is defaulted here: a builder whose ConnectionTimeout and CommandTimeout were
			// never set or loaded produces an adapter with zero for both, not the XML fallback
			// values.
			return new SparkSqlAdapter(System, Database, DataSource)
			{
				AuthenticationMode = AuthenticationMode,
				Realm = Realm,
				HostFqdn = HostFqdn,
				ServiceName = ServiceName,
				AllowNameMismatch = AllowNameMismatch,
				HttpPath = HttpPath,
				ConnectionTimeout = ConnectionTimeout,
				CommandTimeout = CommandTimeout,
				TransportType = TransportType,
				AllowSelfSignedServerCertificate = AllowSelfSignedCertificate,
				UseSsl = UseSsl,
				Catalog = Catalog
			};
		}

		/// <inheritdoc />
		protected override void LoadCore(SparkSqlAdapter adapter)
		{
			DataSource = adapter.DataSource;
			Database = adapter.Database;
			AuthenticationMode = adapter.AuthenticationMode;
			Realm = adapter.Realm;
			HostFqdn = adapter.HostFqdn;
			ServiceName = adapter.ServiceName;
			AllowNameMismatch = adapter.AllowNameMismatch;
			HttpPath = adapter.HttpPath;
			ConnectionTimeout = adapter.ConnectionTimeout;
			CommandTimeout = adapter.CommandTimeout;
			TransportType = adapter.TransportType;
			AllowSelfSignedCertificate = adapter.AllowSelfSignedServerCertificate;
			UseSsl = adapter.UseSsl;
			Catalog = adapter.Catalog;
		}
	}
}
