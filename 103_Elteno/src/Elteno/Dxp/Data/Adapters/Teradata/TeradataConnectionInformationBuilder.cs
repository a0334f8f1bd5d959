/*
 * Collects Teradata connection settings through mutable properties, then turns them into an
 * immutable TeradataConnectionInformation with Build, which passes every property to the explicit
 * constructor.
 */
namespace Elteno.Dxp.Data.Adapters.Teradata
{
	using Elteno.Dxp.Data.Access.Adapters;

	internal class TeradataConnectionInformationBuilder
	{
		/// <summary>
		/// Starts with the same defaults the XML constructor falls back to. AuthenticationMethod,
		/// DataSource, DatabaseName, ProxyUser and ProxyRole stay null until set, and the other
		/// flags stay false.
		/// </summary>
		public TeradataConnectionInformationBuilder()
		{
			this.UseXViews = true;
			this.ConnectionTimeout = TeradataConnectionInformation.DefaultConnectionTimeout;
			this.CommandTimeout = TeradataConnectionInformation.DefaultCommandTimeout;
			this.SessionCharacterSet = TeradataConnectionInformation.DefaultSessionCharacterSet;
			this.SessionMode = TeradataConnectionInformation.DefaultSessionMode;
		}

		public string DataSource { get; set; }

		public DataAdapterAuthenticationMethod AuthenticationMethod { get; set; }

		public string DatabaseName { get; set; }

		public bool UseDataEncryption { get; set; }

		public bool UseXViews { get; set; }

		public string SessionCharacterSet { get; set; }

		public string SessionMode { get; set; }

		public int ConnectionTimeout { get; set; }

		public int CommandTimeout { get; set; }

		public string ProxyUser { get; set; }

		public string ProxyRole { get; set; }

		public bool UseProxySettings { get; set; }

		public bool UseCurrentUserAsProxyUser { get; set; }

		/// <summary>
		/// The constructor's proxy check runs here, so UseProxySettings without ProxyUser or
		/// UseCurrentUserAsProxyUser is caught at Build time.
		/// </summary>
		public TeradataConnectionInformation Build()
		{
			return new TeradataConnectionInformation(this.DataSource, this.AuthenticationMethod, this.DatabaseName, this.UseDataEncryption, this.UseXViews, this.SessionCharacterSet,
				this.SessionMode, this.ConnectionTimeout, this.CommandTimeout, this.ProxyUser, this.ProxyRole, this.UseProxySettings, this.UseCurrentUserAsProxyUser);
		}
	}
}
