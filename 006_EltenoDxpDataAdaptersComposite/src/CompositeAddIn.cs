/*
 * Registers a composite data adapter with the host by overriding the add-in's adapter registration
 * hook. The override first keeps the base registrations, then adds an adapter factory paired with
 * a licensed function, plus a library factory. That licensed function is a static field built from
 * a key string and a resource feature name.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.Adapters.Composite.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Data.Adapters.Composite.Properties;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    internal class CompositeAddIn : AddIn
    {
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            base.RegisterDataAdapters(registrar);

            registrar.Register(new CompositeAdapterFactory(), CompositeLicensedFunction.Functions.CompositeConnector);
            // Registered without a licensed function, unlike the adapter factory above.
            registrar.Register(new CompositeAdapterLibraryFactory());
        }
    }

    internal sealed class CompositeLicensedFunction : Elteno.Dxp.Framework.Licenses.Connectors
    {
        public sealed class Functions : Elteno.Dxp.Framework.Licenses.Connectors.Functions
        {
            /// <summary>
            /// Static readonly, so it is created once and shared by every registration that refers
            /// to it.
            /// </summary>
            public static readonly LicensedFunction CompositeConnector = CreateLicensedFunction("compositeClientConnector", AddInResources.LicenseFeatureNameCompositeClientConnector);
        }
    }
}
