/*
 * Declares the callbacks that AddInManager drives on each add-in. These are pairs of Register and
 * On-Registered methods for the global, user, analysis and analysis-view scopes, a set of per-kind
 * registration steps run with the global registry, and a license check. AddInManager creates
 * configured implementations through a public parameterless constructor and drops a configured
 * type that does not implement this interface.
 */
using System;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Framework.AddIn
{
    /// <summary>
    /// Interface that must be implemented by classes registered in the add-in
    /// configuration file.
    /// </summary>
    internal interface IAddIn
    {
        /// <summary>
        /// AddInManager passes a GlobalServiceRegistry here. The matching
        /// OnGlobalServicesRegistered arrives only after all per-kind steps of UseGlobalServices.
        /// </summary>
        void RegisterGlobalServices(ServiceRegistry serviceRegistry);

        void OnGlobalServicesRegistered(IServiceProvider serviceProvider);

        void RegisterUserServices(ServiceRegistry serviceRegistry);

        void OnUserServicesRegistered(IServiceProvider serviceProvider);

        void RegisterAnalysisServices(ServiceRegistry serviceRegistry);

        void OnAnalysisServicesRegistered(IServiceProvider serviceProvider);

        void RegisterAnalysisViewServices(ServiceRegistry serviceRegistry);

        void OnAnalysisViewServicesRegistered(IServiceProvider serviceProvider);

        /// <summary>
        /// First of the per-kind steps in UseGlobalServices. Each step runs for every add-in before
        /// the next begins, in AddInManager's order, not the order declared here.
        /// </summary>
        void RegisterApplicationEventHandlers(IServiceProvider serviceProvider);

        void RegisterPanels(IServiceProvider serviceProvider);

        void RegisterVisuals(IServiceProvider serviceProvider);

        void RegisterTools(IServiceProvider serviceProvider);

        void RegisterCalculations(IServiceProvider serviceProvider);

        void RegisterViews(IServiceProvider serviceProvider);

        void RegisterPreferences(IServiceProvider serviceProvider);

        void RegisterDataMethods(IServiceProvider serviceProvider);

        void RegisterDataWriters(IServiceProvider serviceProvider);

        void RegisterDataSources(IServiceProvider serviceProvider);

        void RegisterDataAdapters(IServiceProvider serviceProvider);

        void RegisterDataTransformations(IServiceProvider serviceProvider);

        void RegisterFittingModels(IServiceProvider serviceProvider);

        void RegisterProperties(IServiceProvider serviceProvider);

        void RegisterVirtualColumn(IServiceProvider serviceProvider);

        void RegisterValueRenderer(IServiceProvider serviceProvider);

        void RegisterInsightModules(IServiceProvider serviceProvider);

        void RegisterHelp(IServiceProvider serviceProvider);

        void RegisterFunctionExecutor(IServiceProvider serviceProvider);

        void RegisterScriptEngines(IServiceProvider serviceProvider);

        bool IsLicensed(License.LicenseManager licenseManager);

        void RegisterTypeBindings(IServiceProvider serviceProvider);
    }
}
