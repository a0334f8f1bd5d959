/*
 * Registers a Netezza data adapter with the add-in framework. The add-in probes for the ODBC
 * driver when constructed, then registers its adapter factory under a licensed function declared
 * by the nested licensing classes.
 */
using System;
using System.Data.Odbc;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Netezza.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.Netezza
{
    internal class NetezzaAddIn : AddIn
    {
        public NetezzaAddIn()
        {
            // Check if driver is installed
            OdbcConnection connection = new OdbcConnection("Driver={NetezzaSQL};");
            try
            {
                // The connection string names only the driver. An OdbcException or
                // DllNotFoundException from this open is swallowed, so construction succeeds for
                // either failure.
                connection.Open();
            }
            catch (OdbcException)
            {
            }
            catch (DllNotFoundException)
            {
            }
        }

        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            base.RegisterDataAdapters(registrar);
            // The base registrations run first, and the factory is tied to the Netezza connector
            // license.
            registrar.Register(new NetezzaAdapterFactory(), NetezzaLicensedFunction.Functions.NetezzaConnector);
        }
    }

	internal sealed class NetezzaLicensedFunction : Connectors
	{
		public sealed class Functions : Connectors.Functions
		{
			public static readonly LicensedFunction NetezzaConnector = CreateLicensedFunction("netezzaClientConnector", AddInResources.LicenseFeatureNameNetezzaClientConnector);
		}
	}
}
