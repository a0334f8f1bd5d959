/*
 * Defines the licensed function that gates the SAP BW connector, nested beside the inherited
 * connector functions.
 */
using Elteno.Dxp.Data.Adapters.SapBw.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.SapBw;

internal class SapBwAdapterLicensedFunction : Connectors
{
  public new sealed class Functions : Connectors.Functions
  {
    /// <summary>
    /// The add-in passes this when registering the adapter factory.
    /// </summary>
    public static readonly LicensedFunction SapBwConnector = CreateLicensedFunction("sapbwConnector", AddInResources.LicenseFeatureNameSapBwClientConnector);
  }
}
