/*
 * Defines the Google BigQuery preferences on top of the shared Google authentication preferences.
 * It adds two boolean settings, both kept at server scope for each user group and both registered
 * with true as their last argument. The name constants and the "1.0" version string identify each
 * stored value, and the read-only properties return the current values.
 */
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    [PersistenceVersion(1, 0)]
    internal sealed class BigQueryPreferences : GoogleAuthenticationPreferences
    {
        private const string ShowPublicDataCheckBoxProperty = "ShowPublicDataCheckBox";

        private const string ListAllProjectsProperty = "ListAllProjects";
        
        private readonly PreferenceProperty<bool> showPublicDataCheckBox;

        private readonly PreferenceProperty<bool> listAllProjects;

        [SuppressMessage("Performance", "SPC0030:Use given scope for preference", Justification = "Refactored from old code")]
        public BigQueryPreferences()
        {
            showPublicDataCheckBox = AddPreference(new PreferenceProperty<bool>(ShowPublicDataCheckBoxProperty, "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            listAllProjects = AddPreference(new PreferenceProperty<bool>(ListAllProjectsProperty, "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
        }

        public bool ShowPublicDataCheckBox => showPublicDataCheckBox.Value;

        public bool ShouldListAllProjects => listAllProjects.Value;

        /// <summary>
        /// The subcategory name under which these preferences are grouped.
        /// </summary>
        protected override string SubCategoryName => "Google BigQuery";
    }
}
