/*
 * Holds an immutable snapshot of a data adapter factory's descriptive settings so it can be passed
 * around as a JsonBundle. One constructor copies the values from a live DataAdapterFactory. The
 * other reads them back from a bundle produced by ToJsonBundle, which uses the same key names. The
 * snapshot has only getters, so a changed factory needs a new instance.
 */
namespace Elteno.Dxp.Data.Access
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Framework.Utilities;
    using Elteno.Dxp.Json;

    [ImmutableObject(true)]
    internal sealed class DataAdapterFactoryInfo
    {
        public DataAdapterFactoryInfo(DataAdapterFactory factory)
        {
            this.DisplayName = factory.DisplayName;
            this.Kind = factory.AdapterFactoryKind;
            this.TypeId = factory.TypeId.Name;
            this.SupportsWebUI = factory.SupportsWebUI;
            // IsEnabled is derived here: it is true only when the driver availability is
            // Installed. The bundle constructor reads it back instead of recomputing it.
            this.IsEnabled = factory.DriverAvailability == DriverAvailability.Installed;
            this.Resources = factory.AdapterFactoryResources;
            this.Aliases = factory.AdapterAliases;
            this.DriverAvailability = factory.DriverAvailability;
            this.UnavailableMessage = factory.UnavailableMessage;
            // Stores only the Name of each compatibility type identifier. The bundle form
            // therefore holds plain strings and no identifier objects.
            this.CompatibilityTypeIdentifiers = factory.CompatibilityTypeIdentifiers.Select(a => a.Name).ToList();
        }

        public DataAdapterFactoryInfo(JsonBundle bundle)
        {
            this.DisplayName = bundle.GetString("DisplayName");
            // The enum's default value is passed as the second argument to GetEnumValue here and
            // for DriverAvailability below.
            this.Kind = bundle.GetEnumValue("Kind", default(DataAdapterFactoryKind));
            this.TypeId = bundle.GetString("TypeId");
            this.SupportsWebUI = bundle.GetBool("SupportsWebUI");
            this.IsEnabled = bundle.GetBool("IsEnabled");
            this.Resources = new DataAdapterFactoryResources(bundle.GetBundle("Resources"));
            this.Aliases = new DataAdapterAliases(bundle.GetBundle("Aliases"));
            this.DriverAvailability = bundle.GetEnumValue("DriverAvailability", default(DriverAvailability));
            this.UnavailableMessage = bundle.GetString("UnavailableMessage");
            this.CompatibilityTypeIdentifiers = bundle.GetStringArray("CompatibilityTypeIdentifiers", true);
        }

        public string DisplayName { get; }

        public DataAdapterFactoryKind Kind { get; }

        public string TypeId { get; }

        public IReadOnlyCollection<string> CompatibilityTypeIdentifiers { get; }

        public bool SupportsWebUI { get; }

        public bool IsEnabled { get; }

        public DataAdapterFactoryResources Resources { get; }

        public DataAdapterAliases Aliases { get; }

        public DriverAvailability DriverAvailability { get; }

        public string UnavailableMessage { get; }

        /// <summary>
        /// Writes every property under the key the bundle constructor reads, so serializing and
        /// then reading back gives the same values. Resources and Aliases are nested as their own
        /// bundles.
        /// </summary>
        public JsonBundle ToJsonBundle()
        {
            return new JsonBundle
            {
                ["DisplayName"] = this.DisplayName,
                ["Kind"] = this.Kind,
                ["TypeId"] = this.TypeId,
                ["SupportsWebUI"] = this.SupportsWebUI,
                ["IsEnabled"] = this.IsEnabled,
                ["Resources"] = this.Resources.ToJsonBundle(),
                ["Aliases"] = this.Aliases.ToJsonBundle(),
                ["DriverAvailability"] = this.DriverAvailability,
                ["UnavailableMessage"] = this.UnavailableMessage,
                ["CompatibilityTypeIdentifiers"] = this.CompatibilityTypeIdentifiers
            };
        }
    }
}
