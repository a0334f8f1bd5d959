using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// Preference containing the id of the folder that has last been used for a default model in the information chooser.
    /// </summary>
    [PersistenceVersion(8, 0)]
    [DoNotUseOutsideAssembly]
    internal class CreateDefaultModelFolderPreference : PreferenceBase
    {
        /// <summary>
        /// Guid.Empty is the default, meaning no folder has been remembered yet.
        /// </summary>
        readonly PreferenceProperty<System.Guid> folderId;

        /// <summary>
        /// Creates the CreateDefaultModelFolderPreference preference.
        /// </summary>
        public CreateDefaultModelFolderPreference()
        {
            // The preference is stored per user and application and hidden from the preferences
            // UI; "1.0" is the property's own version, separate from the class's
            // PersistenceVersion.
            this.folderId = AddPreference(new PreferenceProperty<System.Guid>("folderId", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, System.Guid.Empty));
        }

        /// <summary>
        /// Gets the category of the preference
        /// </summary>
        public override string Category
        {
            get
            {
                return "Information Designer";
            }
        }

        /// <summary>
        /// Gets the subcategory of the preference
        /// </summary>
        public override string SubCategory
        {
            get
            {
                return "Create Default Information Model";
            }
        }

        /// <summary>
        /// Gets or sets the folder id
        /// </summary>
        public System.Guid FolderId
        {
            get
            {
                return folderId.Value;
            }
            set
            {
                folderId.Value = value;
            }
        }
    }
}
