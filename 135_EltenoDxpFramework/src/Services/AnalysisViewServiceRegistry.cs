/*
 * Builds the analysis-view registry as a child of an analysis registry, so lookups it cannot
 * satisfy fall back to the analysis, user and global levels. Registration happens in the
 * constructor; AnalysisViewServicesCreated must follow to run the factory and add-in Use step and
 * then close the registry.
 */
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.AddIn;

namespace Elteno.Dxp.Framework.Services
{
    internal class AnalysisViewServiceRegistry : ServiceRegistry
    {
        internal AnalysisViewServiceRegistry(
            AnalysisServiceRegistry parentProvider,
            IServiceFactory serviceFactory,
            AddInManager addinManager)
            : base(parentProvider)
        {
            Register(this);
            Register<System.IServiceProvider>(this);

            serviceFactory.RegisterAnalysisViewServices(this);
            // Add-in registration errors are rethrown as ApplicationSetupException with the
            // original as inner exception.
            try
            {
                ((IServiceFactory)addinManager).RegisterAnalysisViewServices(this);
            }
            catch (System.Exception ex)
            {
                throw new ApplicationSetupException(Localization.FormatInvariant("Failed to register extension."), ex);
            }
        }

        internal void AnalysisViewServicesCreated(IServiceFactory serviceFactory, AddInManager addinManager)
        {
            serviceFactory.UseAnalysisViewServices(this);
            try
            {
                ((IServiceFactory)addinManager).UseAnalysisViewServices(this);
            }
            catch (System.Exception ex)
            {
                throw new ApplicationSetupException(Localization.FormatInvariant("Failed to initialize extension."),
                    ex);
            }

            // After this call Register throws, and read-only services can no longer be modified.
            CloseReadOnlyServices();
        }
    }
}
