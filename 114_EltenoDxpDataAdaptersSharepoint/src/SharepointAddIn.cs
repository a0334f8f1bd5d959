/*
 * Registers a Sharepoint adapter factory and a throttling service with the host add-in, pairing
 * the adapter with the licensed function declared below.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
    internal class SharepointAddIn : AddIn
    {
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            base.RegisterDataAdapters(registrar);
            // The factory is registered together with the SharepointConnector licensed function
            // rather than on its own.
            registrar.Register(new SharepointAdapterFactory(), SharepointLicensedFunction.Functions.SharepointConnector);
        }

        protected override void RegisterUserServices(ServiceRegistrar registrar)
        {
            base.RegisterUserServices(registrar);
            // One instance is created here and registered under its own type.
            registrar.Register<SharepointThrottlingService>(new SharepointThrottlingService());
        }
    }

    internal sealed class SharepointLicensedFunction : Connectors
    {
        public sealed class Functions : Connectors.Functions
        {
            /// <summary>
            /// Created once, statically, from the field's name and a resource string.
            /// </summary>
            public static readonly Framework.License.LicensedFunction SharepointConnector =
                CreateLicensedFunction(nameof(SharepointConnector), Properties.AddInResources.LicenseFeatureNameSharepointClientConnector);
        }
    }
}
