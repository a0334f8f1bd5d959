/*
 * Builds the core application's service factory on top of a chain of lower-layer factories, then
 * adds the modules, localization and insight services to the global registry. The client type
 * given is passed to every factory in the chain and to the insight module registry.
 */
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
   internal class CoreServiceFactory : ServiceFactory
   {
      readonly ClientType currentClientType;
      readonly LocalizationService localizationService;
      readonly ModulesService modulesService;

      /// <summary>
      /// The base is a nested chain: the framework factory inside the data factory inside the
      /// visuals factory, all built for the same client type.
      /// </summary>
      public CoreServiceFactory(ModulesService modulesService, LocalizationService localizationService, ClientType currentClientType)
         : base(new VisualsServiceFactory(new DataServiceFactory(new FrameworkServiceFactory(currentClientType), currentClientType), currentClientType))
      {
         Robustness.ValidateArgumentNotNull("modulesService", modulesService);
         Robustness.ValidateArgumentNotNull("localizationService", localizationService);
         this.currentClientType = currentClientType;
         this.modulesService = modulesService;
         this.localizationService = localizationService;
      }

      public override void RegisterGlobalServices(GlobalServiceRegistry serviceRegistry)
      {
         serviceRegistry.Register(modulesService);
         base.RegisterGlobalServices(serviceRegistry);
         
         serviceRegistry.Register(localizationService);


         // The cast gives the implementation the static type InsightEngineManager, the type this
         // registration call sees.
         serviceRegistry.Register((InsightEngineManager) new InsightEngineManagerImpl(modulesService));
         serviceRegistry.Register(new InsightModuleRegistry(currentClientType));
      }
   }
}
