/*
 * Builds Snowflake adapter builders and view models on top of the shared ODBC factory, and decides
 * which installed ODBC drivers count as Snowflake drivers. The driver name passed at construction
 * is the only test, and the view model receives IsValidDriver as a delegate, so the dialog applies
 * that same rule.
 */
using System.Data.Odbc;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Odbc;

namespace Elteno.Dxp.Data.Adapters.Snowflake
{
	/// <summary>
	/// A <see cref="DataAdapterFactory"/> for Snowflake adapters.
	/// </summary>
	internal class SnowflakeAdapterFactory : OdbcAdapterFactory<SnowflakeAdapterBuilder>
	{
		/// <summary>
		/// Construct an instance of <see cref="SnowflakeAdapterFactory"/>.
		/// </summary>
		public SnowflakeAdapterFactory(DataAdapterTypeIdentifier typeId, string displayName, string driverName) : base(typeId, displayName)
		{
			this.driverName = driverName;
		}

		internal override bool IsValidDriver(DriverDetails driver)
		{
			// Plain string equality is ordinal and case-sensitive, so a driver registered under a
			// differently cased name is rejected.
			return driver.Name == driverName;
		}

		protected override SnowflakeAdapterBuilder CreateBuilderCore(DataAdapterAliasName aliasName)
		{
			// The alias name is ignored, so every builder carries this factory's type identifier.
			return new SnowflakeAdapterBuilder(TypeId);
		}

		/// <summary>
		/// Left empty, so sanitizing adds no Snowflake-specific change to the connection string.
		/// </summary>
		protected override void SanitizeConnectionStringCore(OdbcConnectionStringBuilder connectionStringBuilder)
		{
		}

		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			// The cast assumes the builder came from CreateBuilderCore; any other builder type
			// throws InvalidCastException.
			return new SnowflakeViewModel(executionContext, new ConnectionStringSanitizer(SanitizeConnectionString), credentialSettings, (SnowflakeAdapterBuilder)builder, DisplayName, IsValidDriver);
		}

		private readonly string driverName;
	}
}
