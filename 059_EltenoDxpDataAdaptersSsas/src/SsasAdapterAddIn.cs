/*
 * Registers an SSAS data adapter factory with the add-in's adapter registrar, paired with a
 * licensed function declared here.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Ssas;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.Ssas
{
    internal class SsasAdapterAddIn : AddIn
    {
        #region Overrides

        /// <inheritdoc />
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            // The base call comes first so that whatever the base AddIn registers is kept
            // alongside the SSAS adapter.
            base.RegisterDataAdapters(registrar);
            registrar.Register(new SsasAdapterFactory(),
                               SsasAdapterLicensedFunction.Functions.SsasConnector);
        }

        #endregion
    }

    internal class SsasAdapterLicensedFunction : Elteno.Dxp.Framework.Licenses.Connectors
    {
        public sealed class Functions : Elteno.Dxp.Framework.Licenses.Connectors.Functions
        {
            /// <summary>
            /// A static readonly field, so one shared instance serves every registration; its name
            /// comes from the add-in resources.
            /// </summary>
            public static readonly LicensedFunction SsasConnector = CreateLicensedFunction(
                "ssasConnector",
                Properties.AddInResources.LicenseFeatureNameSsasClientConnector);
        }
    }
}
