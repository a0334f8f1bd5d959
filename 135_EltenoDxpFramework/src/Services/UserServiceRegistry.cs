/*
 * Builds a user-level registry under the global registry and completes its whole lifecycle inside
 * the constructor: registration of itself and IServiceProvider, factory and add-in registration,
 * the matching Use step, then closing. A finished instance is already read-only, unlike the
 * analysis registries, which defer the Use step.
 */
using System;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.AddIn;

namespace Elteno.Dxp.Framework.Services
{
    internal class UserServiceRegistry : ServiceRegistry
    {
        internal UserServiceRegistry(
            GlobalServiceRegistry parentProvider,
            IServiceFactory serviceFactory,
            AddInManager addinManager, 
            string sessionId = null)
            : base(parentProvider)
        {
            Register(this);
            Register<IServiceProvider>(this);
            // Stored only on this instance as the debugging session id; null when the caller
            // passes none.
            sessionIdForDebugging = sessionId;

            serviceFactory.RegisterUserServices(this);
            try
            {
                ((IServiceFactory)addinManager).RegisterUserServices(this);
            }
            catch (System.Exception ex)
            {
                throw new ApplicationSetupException(Localization.FormatInvariant("Failed to register extension."), ex);
            }

            // The Use step starts only after every factory and add-in has registered, so all user
            // services can be looked up during it.
            serviceFactory.UseUserServices(this);
            try
            {
                ((IServiceFactory)addinManager).UseUserServices(this);
            }
            catch (System.Exception ex)
            {
                throw new ApplicationSetupException(Localization.FormatInvariant("Failed to initialize extension."), ex);
            }

            // Closing follows the add-in Use step, so add-ins can still modify read-only services
            // until this call.
            CloseReadOnlyServices();
        }
    }
}
