using Elteno.Dxp.Data.Adapters.Redshift.Properties;

namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// Used to register adpater to elteno
    /// </summary>
    internal class RedshiftAdapterAddIn : Elteno.Dxp.Application.Extension.AddIn
    {
        /// <summary>
        /// Register adapter in Elteno
        /// </summary>
        /// <param name="registrar">object of the adapter</param>
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            // Keep the base registration first so adapters registered by the base add-in are not
            // lost.
            base.RegisterDataAdapters(registrar);
            // The factory is tied to the RedshiftConnector licensed function, so the adapter can
            // only be used when that license feature is granted.
            registrar.Register(new RedshiftAdapterFactory(), RedshiftLicensedFunction.Functions.RedshiftConnector);
        }
    }

    /// <summary>
    /// Nests Functions here so the licensed function is created once, as a static readonly field,
    /// with its display name taken from the add-in resources.
    /// </summary>
    internal sealed class RedshiftLicensedFunction : Elteno.Dxp.Framework.Licenses.Connectors
    {
        /// <summary>
        ///   Connectors for Licensed Function
        /// </summary>
        public sealed class Functions : Elteno.Dxp.Framework.Licenses.Connectors.Functions
        {
            /// <summary>
            /// Register redshift connector license
            /// </summary>
            public static readonly Elteno.Dxp.Framework.License.LicensedFunction RedshiftConnector = CreateLicensedFunction(
                    "RedshiftClientConnector", AddInResources.LicenseFeatureNameRedshiftClientConnector);
        }
    }
}
