/*
 * Registers one boolean preference under the Connectors category and the MySQL subcategory, and
 * exposes its current value through a read-only property.
 */
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.Adapters.MySql
{
    [PersistenceVersion(1, 0)]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    internal sealed class MySqlPreferences : CustomPreference
    {
        /// <summary>
        /// The shortcode for referencing the preference and configuration file.
        /// </summary>
        private const string AllowEmbeddingCertificatesWithPrivateKeysProperty = "AllowEmbeddingCertificatesWithPrivateKeys";

        /// <summary>
        /// Holds the preference object returned by AddPreference, so the property below reads the
        /// registered instance.
        /// </summary>
        private readonly PreferenceProperty<bool> allowEmbeddingCertificatesWithPrivateKeys;

        public MySqlPreferences()
        {
            // The preference is keyed by the constant name, persisted with local scope, used at
            // user-group level and defaults to false until set.
            allowEmbeddingCertificatesWithPrivateKeys = AddPreference(
                new PreferenceProperty<bool>(AllowEmbeddingCertificatesWithPrivateKeysProperty, "1.0", PreferencePersistenceScope.Local, PreferenceUsage.UserGroup, false));
        }
        public override string SubCategory
        {
            get { return "MySQL"; }
        }

        public override string Category
        {
            get { return "Connectors"; }
        }

        /// <summary>
        /// Reads the preference's Value on every access instead of keeping a copy of it.
        /// </summary>
        public bool AllowEmbeddingCertificatesWithPrivateKeys
        {
            get { return allowEmbeddingCertificatesWithPrivateKeys.Value; }
        }
    }
}
