/*
 * Builds the analysis-level service registry under a user registry in two phases. The constructor
 * registers the registry itself, IServiceProvider and the current ApplicationThread, then lets the
 * service factory and the add-in manager register their analysis services. AnalysisServicesCreated
 * must be called afterwards so both can consume the registered services before the registry is
 * closed.
 */
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using System;
using Elteno.Dxp.Framework.AddIn;

namespace Elteno.Dxp.Framework.Services
{
    internal class AnalysisServiceRegistry : ServiceRegistry
    {
        internal AnalysisServiceRegistry(
            UserServiceRegistry parentProvider,
            IServiceFactory serviceFactory,
            AddInManager addinManager)
            : base(parentProvider)
        {
            // Register infers T from the static type of this, so the registry is stored under
            // AnalysisServiceRegistry, not under ServiceRegistry, a key that RegisterService
            // rejects.
            Register(this);
            Register<IServiceProvider>(this);

            // The lookup yields null when not on an application thread, so an analysis registry
            // can only be built on one; the thread found is then served to child registries
            // through the parent chain.
            ApplicationThread applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
            if (applicationThread == null)
            {
                throw new System.InvalidOperationException("Attempt to create an application while not executing on an application thread.");
            }
            Register(applicationThread);

            serviceFactory.RegisterAnalysisServices(this);
            // Only add-in failures are wrapped in ApplicationSetupException; an exception from the
            // framework's own factory above propagates unchanged.
            try
            {
                ((IServiceFactory)addinManager).RegisterAnalysisServices(this);
            }
            catch (System.Exception ex)
            {
                throw new ApplicationSetupException(Localization.FormatInvariant("Failed to register extension."), ex);
            }
        }

        internal void AnalysisServicesCreated(IServiceFactory serviceFactory, AddInManager addinManager)
        {
            serviceFactory.UseAnalysisServices(this);
            try
            {
                ((IServiceFactory)addinManager).UseAnalysisServices(this);
            }
            catch (System.Exception ex)
            {
                throw new ApplicationSetupException(Localization.FormatInvariant("Failed to initialize extension."),
                    ex);
            }

            // Runs last so that every Use call can still register or mutate read-only services
            // before they become immutable.
            CloseReadOnlyServices();
        }
    }
}
