/*
 * Drives the DSN selection dialog for Snowflake and narrows which data sources it accepts. Sources
 * with a browser-based or key-pair authenticator are rejected with a specific message, drivers
 * must pass the delegate from the factory, and a user name and password are always required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Odbc;

namespace Elteno.Dxp.Data.Adapters.Snowflake
{
	internal class SnowflakeViewModel : DsnViewModel
	{
		public SnowflakeViewModel(IDataAdapterExecutionContext executionContext, ConnectionStringSanitizer connectionStringSanitizer, CredentialsViewModel credentialSettings, OdbcAdapterBuilder builder, string adapterDisplayName, Func<DriverDetails, bool> driverValidityCondition)
			: base(executionContext, connectionStringSanitizer, credentialSettings, builder, adapterDisplayName)
		{
			this.driverValidityCondition = driverValidityCondition;
		}

		internal override string ErrorDetails
		{
			get
			{
				// This check runs before the base details, so an unsupported authenticator
				// replaces any message the base class would give.
				if (SelectedDataSource != null && !ValidSource(SelectedDataSource))
				{
					return Localization.FormatInvariant(Properties.Resources.UnsupportedAuthenticationMessage, SelectedDataSource["AUTHENTICATOR"]);
				}
				return base.ErrorDetails;
			}
		}

		internal override bool ValidSource(OdbcDataSource dataSource)
		{
			// The comparison ignores case, so "ExternalBrowser" or "snowflake_jwt" are rejected
			// too.
			return !new HashSet<string>(StringComparer.OrdinalIgnoreCase){"externalbrowser", "SNOWFLAKE_JWT"}.Contains(dataSource["AUTHENTICATOR"]);
		}

		internal override bool ValidDriver(OdbcDataSource dataSource)
		{
			var driverDetails = SystemContext.DriverDetails(dataSource.DriverName);
			// An unknown driver name yields null details and fails here before the delegate is
			// called.
			return driverDetails != null && driverValidityCondition(driverDetails);
		}

		internal override bool RequiresPassword(OdbcDataSource dataSource)
		{
			return true;
		}

		internal override bool RequiresUserName(OdbcDataSource dataSource)
		{
			return true;
		}

		private readonly Func<DriverDetails, bool> driverValidityCondition;
	}
}
