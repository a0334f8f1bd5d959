/*
 * View model for choosing a data source. A DSN is accepted only if its AuthenticationType is one
 * of four supported values and its driver is installed and passes the factory's check.
 * ErrorDetails reports an unsupported authentication type before any base error. Plain requires
 * both a user name and a password, Username requires only a user name, and the other accepted
 * types require neither.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Drill.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Odbc;

namespace Elteno.Dxp.Data.Adapters.Drill
{
	internal class DrillViewModel : DsnViewModel
	{
		/// <summary>
		/// The factory supplies its IsValidDriver method here, so a DSN passes only if its driver
		/// name matches the registered one.
		/// </summary>
		private readonly System.Func<DriverDetails, bool> _driverValidityCondition;

		public DrillViewModel(IDataAdapterExecutionContext executionContext, ConnectionStringSanitizer connectionStringSanitizer, CredentialsViewModel credentialSettings, OdbcAdapterBuilder builder, string adapterDisplayName, System.Func<DriverDetails, bool> driverValidityCondition)
			: base(executionContext, connectionStringSanitizer, credentialSettings, builder, adapterDisplayName)
		{
			_driverValidityCondition = driverValidityCondition;
		}

		internal override string ErrorDetails
		{
			get
			{
				// The authentication message takes priority over any error reported by the base
				// class.
				if (SelectedDataSource != null && !ValidSource(SelectedDataSource))
				{
					return Localization.FormatInvariant(Resources.UnsupportedAuthenticationMessage,
					                                    SelectedDataSource["AuthenticationType"]);
				}

				return base.ErrorDetails;
			}
		}

		internal override bool ValidSource(OdbcDataSource dataSource)
		{
			// Matching ignores case, so a value such as plain is accepted.
			var supportedAuthTypes = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
			{ "Plain", "Username", "No Authentication", "Kerberos"};

			return supportedAuthTypes.Contains(dataSource["AuthenticationType"]);
		}

		internal override bool ValidDriver(OdbcDataSource dataSource)
		{
			// If no driver is found under that name, the result is null. The source is then
			// rejected without calling the condition.
			DriverDetails systemDriverSource = SystemContext.DriverDetails(dataSource.DriverName);
			return systemDriverSource != null && _driverValidityCondition(systemDriverSource);
		}

		internal override bool RequiresPassword(OdbcDataSource dataSource)
		{
			return System.String.Equals(dataSource["AuthenticationType"], "Plain", System.StringComparison.OrdinalIgnoreCase);
		}

		internal override bool RequiresUserName(OdbcDataSource dataSource)
		{
			return System.String.Equals(dataSource["AuthenticationType"], "Plain", System.StringComparison.OrdinalIgnoreCase) ||
			       System.String.Equals(dataSource["AuthenticationType"], "Username", System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
