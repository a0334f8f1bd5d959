/*
 * Declares a user preference listed under Connectors and SAP HANA that holds a list of metadata
 * query hints. The list is kept with local scope and is exposed read-only through
 * MetadataQueryHints.
 */
namespace Elteno.Dxp.Data.Adapters.Hana
{
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Framework.Preferences;
    using System.Collections.Generic;

    [PersistenceVersion(1, 0)]
    internal sealed class HanaPreferences : CustomPreference
    {
        private readonly PreferenceProperty<string[]> metadataQueryHints;

        public HanaPreferences()
        {
            // Registering the property through AddPreference ties it to this preference object,
            // and the empty-array default gives MetadataQueryHints an empty sequence until a value
            // is set.
            this.metadataQueryHints = this.AddPreference(new PreferenceProperty<string[]>(
                "MetadataQueryHints",
                "1.0",
                PreferencePersistenceScope.Local,
                PreferenceUsage.UserLocal,
                new string[0]));
        }

        public override string Category
        {
            get { return "Connectors"; }
        }

        public IEnumerable<string> MetadataQueryHints
        {
            get { return this.metadataQueryHints.Value; }
        }

        public override string SubCategory
        {
            get { return "SAP HANA"; }
        }
    }
}
