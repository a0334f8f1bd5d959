using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>Preferences for library handling</summary>
    [PersistenceVersion(8, 0)]
    internal class LibraryPreferences : PreferenceBase
    {
        /// <summary>
        /// Every setting below is stored on the server per user group. The second argument of each
        /// PreferenceProperty is that setting's own version string.
        /// </summary>
        private readonly PreferenceProperty<bool> showDetailsOfIL;

        private readonly PreferenceProperty<bool> embedAllDataWhenSavingToLibrary;
        private readonly PreferenceProperty<bool> forceEmbedAllDataWhenSavingToLibrary;
        /// <summary>
        /// Not readonly, unlike the other fields, but it is assigned only in the constructor.
        /// </summary>
        private PreferenceProperty<bool> blurPreviewImages;

        private readonly PreferenceProperty<int> scriptTrustSearchMaxResults;
        private readonly PreferenceProperty<int> msPreviewRenderTimeout;

        /// <summary>
        /// Defaults: no embedding and no forced embedding; details of information links shown;
        /// blurred previews on; 30 script trust results; a preview render timeout of 30 * 1000 =
        /// 30000 ms.
        /// </summary>
        public LibraryPreferences()
        {
            this.embedAllDataWhenSavingToLibrary =
                this.AddPreference<bool>(new PreferenceProperty<bool>("EmbedAllData", "1.0", PreferencePersistenceScope.Server,
                    PreferenceUsage.UserGroup, false));
            // Applies even where embedding conflicts with configured external data; see the
            // property below.
            this.forceEmbedAllDataWhenSavingToLibrary =
                this.AddPreference<bool>(new PreferenceProperty<bool>("ForceEmbedAllData", "1.0", PreferencePersistenceScope.Server,
                    PreferenceUsage.UserGroup, false));

            this.showDetailsOfIL =
                this.AddPreference(new PreferenceProperty<bool>("ShowDetailsOfInformationLink", "4.0", PreferencePersistenceScope.Server,
                    PreferenceUsage.UserGroup, true));

            this.blurPreviewImages =
                this.AddPreference(new PreferenceProperty<bool>("BlurPreviewImages", "1.0", PreferencePersistenceScope.Server,
                    PreferenceUsage.UserGroup, true));

            // The name contains spaces and is used as the storage key, so renaming it loses stored
            // values.
            this.scriptTrustSearchMaxResults =
                this.AddPreference(new PreferenceProperty<int>("Max results for script trust search", "1.0", PreferencePersistenceScope.Server,
                    PreferenceUsage.UserGroup, 30));
            // The value is in milliseconds, as the name says.
            this.msPreviewRenderTimeout =
                this.AddPreference(new PreferenceProperty<int>("Preview render timeout(ms)", "1.0", PreferencePersistenceScope.Server,
                    PreferenceUsage.UserGroup, 30 * 1000));
        }

        /// <summary>
        /// True if all data shall be embedded into the analysis database when an analysis is saved.
        /// </summary>
        public bool EmbedAllDataWhenSavingToLibrary
        {
            get { return this.embedAllDataWhenSavingToLibrary.Value; }
            set { this.embedAllDataWhenSavingToLibrary.Value = value; }
        }

        /// <summary>
        /// True if all data shall be embedded into the analysis database when an analysis is saved despite
        /// conflicts with configured external data.
        /// </summary>
        public bool ForceEmbedAllDataWhenSavingToLibrary
        {
            get { return this.forceEmbedAllDataWhenSavingToLibrary.Value; }
            set { this.forceEmbedAllDataWhenSavingToLibrary.Value = value; }
        }

        /// <summary>
        /// If true, show blurred preview images.
        /// </summary>
        public bool BlurPreviewImages
        {
            get { return this.blurPreviewImages.Value; }
            set { this.blurPreviewImages.Value = value; }
        }

        /// <summary>
        /// Specifies the maximum number of scripts shown in the script trust search result.
        /// </summary>
        public int ScriptTrustSearchMaxResults
        {
            // Read-only here; the value can only come from stored preferences or the default.
            get { return this.scriptTrustSearchMaxResults.Value; }
        }

        /// <summary>
        /// Specifies whether to show details of information links.
        /// </summary>
        public bool ShowDetailsOfIL
        {
            get { return this.showDetailsOfIL.Value; }
        }

        /// <summary>
        /// Specifies the timeout in milliseconds when rendering previews.
        /// </summary>
        public int RenderPreviewTimeoutMs
        {
            get { return this.msPreviewRenderTimeout.Value; }
        }


        /// <summary>
        /// Category and subcategory identify where this preference group is stored and shown.
        /// </summary>
        public override string Category { get { return "Application"; } }
        public override string SubCategory { get { return "LibraryPreferences"; } }
    }
}
