/*
 * Defines the server-scoped PostgreSql preferences in the Connectors category. The constructor
 * registers three settings through AddPreference and keeps the returned properties in fields. The
 * public properties are read-only and return each stored property's current Value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
	[PersistenceVersion(1, 0)]
	internal sealed class PostgreSqlPreferences : CustomPreference
	{
		private const string AllowEmbeddingCertificatesWithPrivateKeysProperty = "AllowEmbeddingCertificatesWithPrivateKeys";
		private const string UseDeclareFetchProperty = "UseDeclareFetch";
		private const string FetchSizeProperty = "FetchSize";

		public PostgreSqlPreferences()
		{
			// Each property is built from its key constant, a "1.0" version string, server
			// persistence scope, single-user usage and a default value; this one defaults to
			// false.
			this.allowEmbeddingCertificatesWithPrivateKeys = AddPreference(new PreferenceProperty<bool>(
				AllowEmbeddingCertificatesWithPrivateKeysProperty,
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.SingleUser,
				false));
			// Declare/fetch defaults to true.
			this.useDeclareFetch = AddPreference(new PreferenceProperty<bool>(
				UseDeclareFetchProperty,
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.SingleUser,
				true));
			// The default fetch size is 1000 rows.
			this.fetchSize = AddPreference(new PreferenceProperty<int>(
				FetchSizeProperty,
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.SingleUser,
				1000));
		}

		public override string SubCategory => "PostgreSql";

		public override string Category => "Connectors";

		public bool AllowEmbeddingCertificatesWithPrivateKeys
		{
			get { return this.allowEmbeddingCertificatesWithPrivateKeys.Value; }
		}

		public bool UseDeclareFetch
		{
			get { return this.useDeclareFetch.Value; }
		}

		/// <summary>
		/// Returns the size to use for PostgreSQL FETCH commands.
		/// </summary>
		public int FetchSize
		{
			// This is the stored value, so it stays 1000 until the preference is changed.
			get { return this.fetchSize.Value; }
		}

		private readonly PreferenceProperty<bool> allowEmbeddingCertificatesWithPrivateKeys;
		private readonly PreferenceProperty<bool> useDeclareFetch;
		private readonly PreferenceProperty<int> fetchSize;
	}
}
