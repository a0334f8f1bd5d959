using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Automation.Tasks.Tasks.Implementation
{
    /// <summary>
    /// Holds settings for the built-in task views.
    /// </summary>
    [PersistenceVersionAttribute(26, 0)]
    class TaskViewsPreferences : CustomPreference
    {
        //
        // Fields
        //
        private readonly PreferenceProperty<bool> hidePreviewImagesInVisualizationSelector;

        /// <summary>
        /// Create a new instance of the class.
        /// </summary>
        public TaskViewsPreferences()
        {
            // The preview images are shown by default. The value is stored at server scope under
            // version "1.0".
            hidePreviewImagesInVisualizationSelector = AddPreference(
                new PreferenceProperty<bool>(
                    "HidePreviewImagesInVisualizationSelector",
                    "1.0",
                    PreferencePersistenceScope.Server,
                    PreferenceUsage.ClientPreference,
                    false));
        }

        //
        // Properties
        //
        /// <summary>
        /// True if the preview images in the visualization selector should be hidden.
        /// </summary>
        public bool HidePreviewImagesInVisualizationSelector
        {
            get { return hidePreviewImagesInVisualizationSelector.Value; }
            // This preference has a setter, while the e-mail preferences are read-only.
            set { hidePreviewImagesInVisualizationSelector.Value = value; }
        }

        /// <summary>
        /// Defines the category of the preference node.
        /// </summary>
        public override string Category
        {
            get
            {
                return "Automation Services";
            }
        }

        /// <summary>
        /// Defines the sub category of the preference node.
        /// </summary>
        public override string SubCategory
        {
            get
            {
                // This node shares the "Automation Services" category with the e-mail settings and
                // is kept apart by its subcategory.
                return "Built-in Task Views";
            }
        }
    }
}
