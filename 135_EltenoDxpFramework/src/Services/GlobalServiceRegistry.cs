using System;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Services
{
	/// <summary>
	/// Global service registry.
	/// </summary>
	internal sealed class GlobalServiceRegistry : ServiceRegistry
	{
		/// <summary>
		/// Initial construction of the service registry before creating all services, without a modules service.
		/// </summary>
		internal GlobalServiceRegistry(ConnectivityService connectivityService, IServiceFactory serviceFactory, AddInManager addinManager) : this(connectivityService, serviceFactory, addinManager, null)
		{
		}

		/// <summary>
		/// Initial construction of the service registry before creating all services.
		/// </summary>
		/// <remarks>
		/// Make sure to call GlobalServicesCreated after the services are created to complete the construction.
		/// </remarks>
		internal GlobalServiceRegistry(ConnectivityService connectivityService, IServiceFactory serviceFactory, AddInManager addinManager, ModulesService modulesService) : base(null)
		{
			Register<IServiceProvider>(this);
			Register(this);
			Register(connectivityService);

			// Null when the three-argument constructor is used, in which case no modules service
			// is registered.
			if (modulesService != null)
			{
				Register(modulesService);
			}

			serviceFactory.RegisterGlobalServices(this);
			// Only extension failures are wrapped as a setup error; an exception from the core
			// factory above propagates unchanged.
			try
			{
				((IServiceFactory)addinManager).RegisterGlobalServices(this);
			}
			catch (Exception ex)
			{
				throw new ApplicationSetupException(Localization.FormatInvariant("Failed to register extension."), ex);
			}
		}

		/// <summary>
		/// Second stage of construction of the global service registry when all services are created.
		/// </summary>
		internal void GlobalServicesCreated(IServiceFactory serviceFactory, AddInManager addinManager)
		{
			serviceFactory.UseGlobalServices(this);
			try
			{
				((IServiceFactory)addinManager).UseGlobalServices(this);
			}
			catch (Exception ex)
			{
				throw new ApplicationSetupException(Localization.FormatInvariant("Failed to initialize extension."), ex);
			}

			// Runs only after the core factory and every extension have used the registry; a
			// failing extension throws before this, so the read-only services are not closed.
			CloseReadOnlyServices();
		}
	}
}
