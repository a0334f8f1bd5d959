/*
 * Keeps the data adapter factories known to the application, keyed by adapter type id, each paired
 * with the licenses it needs. Register admits a factory unless machine settings disable it or its
 * id is already present. It also records the factory's compatibility ids so RedirectTypeId can map
 * them to its id. Lookups return all factories, only licensed ones, or one by id. Each lookup
 * first passes the base service's read check, while Register passes its modification check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal class GlobalDataAdapterRegistry : ReadOnlyService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GlobalDataAdapterRegistry));
        private readonly FactoryCollection dataAdapterFactories;
        /// <summary>
        /// Maps a compatibility id to the type id of the factory that declared it. A later
        /// registration declaring the same compatibility id overwrites the earlier mapping.
        /// </summary>
        private readonly Dictionary<DataAdapterTypeIdentifier, DataAdapterTypeIdentifier> compatibilityTypeIdentifiers;

        [DoNotUseOutsideAssembly]
        internal GlobalDataAdapterRegistry()
        {
            this.dataAdapterFactories = new FactoryCollection();
            this.compatibilityTypeIdentifiers = new Dictionary<DataAdapterTypeIdentifier, DataAdapterTypeIdentifier>();
        }

        internal IEnumerable<DataAdapterFactory> DataAdapterFactories
        {
            get
            {
                ValidateReadingAllowed();
                // The read check runs when the property is read, but Select is lazy, so
                // enumeration sees the collection as it is at that later time.
                return dataAdapterFactories.Select(licenseFactory => licenseFactory.Factory);
            }
        }

        [DoNotUseOutsideAssembly]
        internal static GlobalDataAdapterRegistry GetRegistry(StreamingContext context)
        {
            // The context object must be a DeserializationContext; otherwise the cast throws.
            return ((DeserializationContext)context.Context).ServiceProvider.GetService<GlobalDataAdapterRegistry>();
        }

        [DoNotUseOutsideAssembly]
        internal IList<DataAdapterFactory> GetLicensedDataAdapterFactories(LicenseManager licenseManager)
        {
            ValidateReadingAllowed();
            // A factory is licensed when all of its required licenses are enabled. One registered
            // with no licenses has an empty array, for which All is true, so it is always
            // included.
            return this.dataAdapterFactories.Where(f => f.IsLicensed(licenseManager)).Select(f => f.Factory).ToList();
        }

        internal void Register(DataAdapterFactory dataAdapterFactory, params LicensedFunction[] requiredLicenses)
        {
            Robustness.ValidateArgumentNotNull("dataAdapterFactory", dataAdapterFactory);
            ValidateModificationAllowed();

            if (IsDisabled(dataAdapterFactory.TypeId))
            {
                log.DebugFormat("The adapter '{0}' will not be registered since it is disabled on the current machine.", dataAdapterFactory.TypeId);
                return;
            }

            // The first registration of an id wins. The check is also needed because
            // KeyedCollection.Add throws on a duplicate key.
            if (dataAdapterFactories.Contains(dataAdapterFactory.TypeId))
            {
                log.WarnFormat("'{0}' has already been registered.", dataAdapterFactory.TypeId);
                return;
            }

            log.DebugFormat("Registering adapter '{0}'.", dataAdapterFactory.TypeId);
            dataAdapterFactories.Add(new FactoryWithLicenses(dataAdapterFactory, requiredLicenses));

            foreach (var compatibilityTypeId in dataAdapterFactory.CompatibilityTypeIdentifiers)
            {
                this.compatibilityTypeIdentifiers[compatibilityTypeId] = dataAdapterFactory.TypeId;
            }
        }

        internal static bool IsDisabled(DataAdapterTypeIdentifier typeId)
        {
            var enabledAdapters = Settings.Default.EnabledAdapters;
            // Mono makes an empty list of the setting's blank default; left at that default, no
            // list is configured.
            if (enabledAdapters != null && enabledAdapters.Count == 0 && Settings.Default.PropertyValues["EnabledAdapters"].UsingDefaultValue)
            {
                enabledAdapters = null;
            }
            // A null setting enables every adapter; otherwise only names in the list are enabled.
            // For example, a list holding just "A" disables an adapter named "B", and an
            // explicitly configured empty list disables all of them.
            return enabledAdapters != null && !enabledAdapters.Contains(typeId.Name);
        }

        internal DataAdapterTypeIdentifier RedirectTypeId(DataAdapterTypeIdentifier typeId)
        {
            // A single lookup, not followed further; an id that is not a compatibility id comes
            // back unchanged.
            return this.compatibilityTypeIdentifiers.TryGetValue(typeId, out var result) ? result : typeId;
        }

        internal DataAdapterFactory GetDataAdapterFactory(DataAdapterTypeIdentifier typeId)
        {
            Robustness.ValidateArgumentNotNull("typeId", typeId);
            ValidateReadingAllowed();

            // Compatibility ids are not resolved here; only RedirectTypeId maps them to a
            // registered id.
            if (dataAdapterFactories.Contains(typeId) == false)
            {
                return null;
            }

            return this.dataAdapterFactories[typeId].Factory;
        }

        /// <summary>
        /// Keys each entry by its factory's TypeId, giving lookup by id while keeping registration
        /// order for enumeration.
        /// </summary>
        private class FactoryCollection : System.Collections.ObjectModel.KeyedCollection<DataAdapterTypeIdentifier, FactoryWithLicenses>
        {
            protected override DataAdapterTypeIdentifier GetKeyForItem(FactoryWithLicenses item)
            {
                return item.Factory.TypeId;
            }
        }

        private class FactoryWithLicenses
        {
            private readonly DataAdapterFactory factory;
            private readonly LicensedFunction[] requiredLicenses;

            public FactoryWithLicenses(DataAdapterFactory factory, LicensedFunction[] requiredLicenses)
            {
                this.factory = factory;
                this.requiredLicenses = requiredLicenses;
            }

            public DataAdapterFactory Factory
            {
                get { return this.factory; }
            }

            internal bool IsLicensed(LicenseManager licenseManager)
            {
                return this.requiredLicenses.All(licenseManager.IsEnabled);
            }
        }
    }
}
