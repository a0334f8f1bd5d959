/*
 * Loads add-in classes named in an XML add-in registry, or takes ready-made add-in instances, and
 * passes each service-registration callback on to every loaded add-in in registry order. Each
 * constructor builds the registration list and then runs the load phase, which creates an instance
 * for any registration still lacking one and drops those whose type cannot be resolved or
 * instantiated. RunExecutionPhase is the shared filter: it replaces the registry with the
 * registrations whose phase method returned true, so the list only shrinks. The IServiceFactory
 * members rely on the load phase having run, and Dispose empties the registry, so calls after it
 * reach no add-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Schema;
using log4net;
using Elteno.Dxp.Framework.AddIn.Registry;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.AddIn
{
    internal sealed class AddInManager : IServiceFactory, IDisposable
    {
        /// <summary>
        /// Pairs a type name with its instance; AddIn stays null until LoadAddIn creates it, or is
        /// set at once when the registration wraps a supplied instance.
        /// </summary>
        private class AddInRegistration
        {
            /// <summary>
            /// Comes from the registry XML or from a supplied instance's runtime type, and is used
            /// both for type resolution and in warning messages.
            /// </summary>
            internal readonly string FullTypeName;
            internal IAddIn AddIn;

            internal AddInRegistration(string typeName)
            {
                FullTypeName = typeName;
            }

            public override string ToString()
            {
                return Localization.FormatInvariant("AddInRegistration({0})", FullTypeName);
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(AddInManager));

        /// <summary>
        /// Shared by every phase and callback; each RunExecutionPhase call replaces it with a
        /// filtered copy, and the Register and Use loops walk it in this order.
        /// </summary>
        private List<AddInRegistration> registry = new List<AddInRegistration>();

        internal AddInManager(System.IO.Stream configStream, ModulesService modulesService)
        {
            Robustness.ValidateArgumentNotNull("modulesService", modulesService);
            // Schema failures reach here as InvalidOperationException from AddInRegistry.Read, and
            // stream access failures as IOException or UnauthorizedAccessException; all three are
            // wrapped as setup failures, with the cause kept as the inner exception.
            try
            {
                registry = GetAddInRegistrations(AddInRegistry.Read(configStream));
                // Resolved once and shared by every LoadAddIn call of this phase.
                List<System.Reflection.AssemblyName> assemblies = new List<System.Reflection.AssemblyName>(modulesService.GetAvailableAssemblies());
                RunExecutionPhase((a) => LoadAddIn(a, assemblies), "load");
            }
            catch (System.InvalidOperationException e)
            {
                throw new ApplicationSetupException("Failed to initialize AddInManager.", e);
            }
            catch (System.IO.IOException e)
            {
                throw new ApplicationSetupException("Failed to initialize AddInManager.", e);
            }
            catch (System.UnauthorizedAccessException e)
            {
                throw new ApplicationSetupException("Failed to initialize AddInManager.", e);
            }
        }

        internal AddInManager(AddInRegistry addInRegistryConfiguration, ModulesService modulesService, IEnumerable<IAddIn> additionalAddIns = null)
        {
            registry = GetAddInRegistrations(addInRegistryConfiguration);
            List<AssemblyName> assemblies = new List<AssemblyName>(modulesService.GetAvailableAssemblies());
            RunExecutionPhase((a) => LoadAddIn(a, assemblies), "load");

            // Extra instances are appended after the load phase, so they skip type resolution and
            // come after the configured add-ins in every callback loop.
            if (additionalAddIns != null)
            {
                AddToRegistry(additionalAddIns);
            }
        }

        internal AddInManager(IEnumerable<IAddIn> addIns, ModulesService modulesService)
        {
            registry = new List<AddInRegistration>();
            // Instances go in before the load phase; LoadAddIn finds each AddIn already set and
            // keeps it unchanged.
            AddToRegistry(addIns);
            List<AssemblyName> assemblies = new List<AssemblyName>(modulesService.GetAvailableAssemblies());
            RunExecutionPhase((a) => LoadAddIn(a, assemblies), "load");
        }

        private void AddToRegistry(IEnumerable<IAddIn> addIns)
        {
            foreach (var addIn in addIns)
            {
                // Duplicates are not merged: passing the same instance twice makes two
                // registrations, and each callback then reaches it twice.
                AddInRegistration clientRegistration = new AddInRegistration(addIn.GetType().FullName) { AddIn = addIn };
                registry.Add(clientRegistration);
            }
        }

        /// <summary>
        /// For the predicate, true keeps the registration and false drops it without logging here
        /// (the predicate logs its own reason). An exception is logged with the phase name and then
        /// rethrown.
        /// </summary>
        private void RunExecutionPhase(Predicate<AddInRegistration> executionMethod, string phaseName)
        {
            // FindAll builds a new list, and the assignment happens only after every predicate has
            // run, so an exception from any registration leaves the registry field as it was.
            registry = registry.FindAll(addInReg =>
            {
                try
                {
                    return executionMethod(addInReg);
                }
                catch (Exception e)
                {
                    if (log.IsWarnEnabled)
                    {
                        log.Warn(Localization.FormatInvariant("Failed to {0} AddIn {1}.", phaseName, addInReg.FullTypeName), e);
                    }
                    throw;
                }
            });
        }

        /// <summary>
        /// Returns true to keep the registration. An unresolvable type, a file-load failure, or a
        /// type that does not implement IAddIn only logs a warning and drops that add-in. A type
        /// without a public parameterless constructor aborts the whole load.
        /// </summary>
        private static bool LoadAddIn(AddInRegistration addInReg, List<AssemblyName> availableAssemblies)
        {
            // Supplied instances and registrations loaded earlier keep their instance, so running
            // the load phase again creates nothing new.
            if (addInReg.AddIn != null)
            {
                // already loaded
                return true;
            }

            Type extendType;
            // A FileLoadException from resolution is treated like a missing type: the add-in is
            // dropped and loading continues with the next registration.
            try
            {
                extendType = ModulesService.ResolveType(addInReg.FullTypeName, availableAssemblies);
            }
            catch (System.IO.FileLoadException ex)
            {
                log.Warn("Failed resolve type '" + addInReg.FullTypeName + "' from currently loaded assemblies.", ex);
                return false;
            }

            if (extendType == null)
            {
                log.Warn("Failed to load type '" + addInReg.FullTypeName + "' from currently loaded assemblies.");
                return false;
            }

            try
            {
                // The as cast yields null for a type that is not an IAddIn, and the next check
                // turns that into a dropped registration rather than an exception.
                addInReg.AddIn = Activator.CreateInstance(extendType) as IAddIn;
            }
            catch (MissingMethodException e)
            {
                log.Warn("Type '" + extendType.AssemblyQualifiedName + "' is missing an empty constructor.");
                // RunExecutionPhase logs this again with the phase name and rethrows it, so one
                // bad constructor stops every add-in from loading.
                throw new ApplicationSetupException("Failed to initialize AddInManager.", e);
            }

            if (addInReg.AddIn == null)
            {
                log.Warn("Failed to instantiate type '" + extendType.AssemblyQualifiedName + "'.");
                return false;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("Loaded type '" + extendType.AssemblyQualifiedName + "'.");
            }

            return true;
        }

        /// <summary>
        /// Always returns false, so the dispose phase removes every registration: three
        /// registrations in, an empty registry out. Instances that do not implement IDisposable are
        /// dropped without any call.
        /// </summary>
        private bool DisposeAddIn(AddInRegistration addInReg)
        {
            if (addInReg.AddIn is IDisposable)
            {
                (addInReg.AddIn as IDisposable).Dispose();
            }
            return false;
        }

        /// <summary>
        /// A registry with no AddIn elements deserializes with a null array and yields an empty
        /// list. A type name listed twice gives two registrations and later two separate instances.
        /// </summary>
        private static List<AddInRegistration> GetAddInRegistrations(AddInRegistry addInRegistryConfiguration)
        {
            var list = new List<AddInRegistration>();
            if (addInRegistryConfiguration.AddIn != null)
            {
                foreach (var sa in addInRegistryConfiguration.AddIn)
                {
                    var reg = new AddInRegistration(sa.FullTypeName);
                    list.Add(reg);
                }
            }
            return list;
        }

        public void Dispose()
        {
            RunExecutionPhase(DisposeAddIn, "dispose");
        }

        /// <summary>
        /// Every registration left after the load phase has a non-null AddIn, so these loops call
        /// it without a null check. Calls go in registry order, with configured add-ins first.
        /// </summary>
        void IServiceFactory.RegisterGlobalServices(GlobalServiceRegistry serviceRegistry)
        {
            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterGlobalServices(serviceRegistry);
            }
        }

        void IServiceFactory.RegisterUserServices(UserServiceRegistry serviceRegistry)
        {
            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterUserServices(serviceRegistry);
            }
        }

        void IServiceFactory.RegisterAnalysisServices(AnalysisServiceRegistry serviceRegistry)
        {
            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterAnalysisServices(serviceRegistry);
            }
        }

        void IServiceFactory.RegisterAnalysisViewServices(AnalysisViewServiceRegistry serviceRegistry)
        {
            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterAnalysisViewServices(serviceRegistry);
            }
        }

        /// <summary>
        /// Runs each kind of registration across all add-ins before starting the next kind. For
        /// example, every add-in's RegisterPanels call comes after every add-in's
        /// RegisterApplicationEventHandlers call. Reordering these loops changes what is already
        /// registered when each later step runs.
        /// </summary>
        void IServiceFactory.UseGlobalServices(GlobalServiceRegistry serviceProvider)
        {
            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterApplicationEventHandlers(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterPanels(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterVisuals(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterTools(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterCalculations(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterViews(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterPreferences(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterFittingModels(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterVirtualColumn(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterValueRenderer(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterHelp(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterDataMethods(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterDataSources(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterDataAdapters(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterDataWriters(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterDataTransformations(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterProperties(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterFunctionExecutor(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterScriptEngines(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterInsightModules(serviceProvider);
            }

            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.RegisterTypeBindings(serviceProvider);
            }

            // Comes last, after every add-in has finished every registration step above.
            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.OnGlobalServicesRegistered(serviceProvider);
            }
        }

        /// <summary>
        /// A single notification pass; the matching RegisterUserServices pass is a separate
        /// IServiceFactory call.
        /// </summary>
        void IServiceFactory.UseUserServices(UserServiceRegistry serviceProvider)
        {
            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.OnUserServicesRegistered(serviceProvider);
            }
        }

        void IServiceFactory.UseAnalysisServices(AnalysisServiceRegistry serviceProvider)
        {
            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.OnAnalysisServicesRegistered(serviceProvider);
            }
        }

        void IServiceFactory.UseAnalysisViewServices(AnalysisViewServiceRegistry serviceProvider)
        {
            foreach (AddInRegistration reg in registry)
            {
                reg.AddIn.OnAnalysisViewServicesRegistered(serviceProvider);
            }
        }
    }
}
