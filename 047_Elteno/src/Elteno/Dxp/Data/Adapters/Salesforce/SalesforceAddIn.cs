using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.Salesforce
{
    /// <summary>
    /// Add-in that contains behavior and services that make up the core of the Salesforce connector.
    /// </summary>
    internal class SalesforceAddIn : AddIn
    {
        /// <summary>
        /// Registers data adapters.
        /// </summary>
        /// <param name="registrar">The registrar.</param>
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            // Calling the base first keeps any adapters the base add-in registers.
            base.RegisterDataAdapters(registrar);

            // The adapter factory is registered together with the licensed function, so the
            // adapter's availability follows that licence feature rather than being unconditional.
            registrar.Register(new Salesforce2.SalesforceAdapterFactory(),
                               SalesforceLicensedFunction.Functions.SalesforceConnector);
        }

        /// <summary>
        /// Registers services at the <see cref="AddIn.Scopes.Analysis"/> scope.
        /// </summary>
        /// <param name="registrar">The registrar.</param>
        protected override void RegisterAnalysisServices(ServiceRegistrar registrar)
        {
            base.RegisterAnalysisServices(registrar);

            // Registered at analysis scope, so each analysis gets its own notification state
            // instead of sharing one across analyses.
            registrar.Register(new NotificationStateService());
        }

        /// <summary>
        /// Registers preferences.
        /// </summary>
        /// <param name="registrar">The registrar.</param>
        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);

            // Registered by type, not instance; the registrar is left to create the preferences
            // object.
            registrar.Register<SalesforcePreferences>();
        }
    }
}
