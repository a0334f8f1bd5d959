/*
 * Holds seventeen web player UI visibility switches as preference properties registered through
 * PreferenceBase under the "Web Player" / "User Interface" category. It also turns their current
 * values into a Customization object. The constructor creates each property and keeps what
 * AddPreference returns in a readonly field. ToCustomization reads those fields' Value when it is
 * called, so its result reflects whatever values the preference system holds at that moment.
 */
using Elteno.Dxp.Application.Customization;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// Contains the user's preferences for customizations performed in the web player UI.
    /// </summary>
    [PersistenceVersion(18, 0)]
    internal class WebPlayerCustomizationPreferences : PreferenceBase
    {
        #region Constructors

        /// <summary>
        /// Every preference is registered with the version string "1.0", server persistence scope
        /// and user-group usage. Fifteen are non-nullable bool and pass a trailing true. The DoD
        /// panel and filter panel preferences are bool? and leave that argument out, so their Value
        /// can be null, and ToCustomization passes it on unchanged.
        /// </summary>
        public WebPlayerCustomizationPreferences()
        {
            // The first string argument is the name the preference is registered under. It does
            // not always match the field name; for example, showCollaboration uses "Show
            // Collaboration Conversations" and showMenu uses "Show Toolbar Menus". Renaming a
            // field therefore leaves that string untouched.
            showAnalysisInformationTool = AddPreference(new PreferenceProperty<bool>("Show Analysis Information Tool", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showClose = AddPreference(new PreferenceProperty<bool>("Show Close", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showCustomizableHeader = AddPreference(new PreferenceProperty<bool>("Show CustomizableHeader", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showDodPanel = AddPreference<bool?>(new PreferenceProperty<bool?>("Show DoD Panel", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup));
            showExportFile = AddPreference(new PreferenceProperty<bool>("Show Export File", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showExportVisualization = AddPreference(new PreferenceProperty<bool>("Show Export Visualization", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showFilterPanel = AddPreference<bool?>(new PreferenceProperty<bool?>("Show Filter Panel", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup));
            showPageNavigation = AddPreference(new PreferenceProperty<bool>("Show Page Navigation", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showStatusBar = AddPreference(new PreferenceProperty<bool>("Show Status Bar", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showToolBar = AddPreference(new PreferenceProperty<bool>("Show Tool Bar", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showUndoRedo = AddPreference(new PreferenceProperty<bool>("Show Undo Redo", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showHelp = AddPreference(new PreferenceProperty<bool>("Show Help", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showAbout = AddPreference(new PreferenceProperty<bool>("Show About", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showLogout = AddPreference(new PreferenceProperty<bool>("Show Logout", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showAuthor = AddPreference(new PreferenceProperty<bool>("Show Author", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showCollaboration = AddPreference(new PreferenceProperty<bool>("Show Collaboration Conversations", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            showMenu = AddPreference(new PreferenceProperty<bool>("Show Toolbar Menus", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
        }

        #endregion

        #region message category

        /// <summary>
        /// Gets the category of the preferences
        /// </summary>
        public override string Category => "Web Player";

        /// <summary>
        /// Gets the sub category of the preferences
        /// </summary>
        public override string SubCategory => "User Interface";

        #endregion

        #region description

        /// <summary>
        /// Builds a Customization by passing the preferences' current values by position. The
        /// argument order differs from both the constructor order and the field order: the
        /// customizable header comes first and close second. A new preference must therefore go at
        /// the position the Customization constructor expects. The last argument is the constant
        /// true and is not backed by any preference.
        /// </summary>
        internal Customization.Customization ToCustomization()
        {
            return new Customization.Customization(
                showCustomizableHeader.Value,
                showClose.Value,
                showAnalysisInformationTool.Value,
                showToolBar.Value,
                showExportFile.Value,
                showExportVisualization.Value,
                showUndoRedo.Value,
                showDodPanel.Value,
                showFilterPanel.Value,
                showPageNavigation.Value,
                showStatusBar.Value,
                showHelp.Value,
                showAbout.Value,
                showLogout.Value,
                showAuthor.Value,
                showCollaboration.Value,
                showMenu.Value,
                true);
        }

        #endregion

        #region private member variables

        /// <summary>
        /// Each field is filled once in the constructor with a registered preference object; after
        /// that, only its Value is read, in ToCustomization.
        /// </summary>
        private readonly PreferenceProperty<bool> showAnalysisInformationTool;
        private readonly PreferenceProperty<bool> showClose;
        private readonly PreferenceProperty<bool> showCustomizableHeader;
        /// <summary>
        /// Can hold null as well as true and false. The same holds for showFilterPanel; all the
        /// other fields are plain bool.
        /// </summary>
        private readonly PreferenceProperty<bool?> showDodPanel;
        private readonly PreferenceProperty<bool> showExportFile;
        private readonly PreferenceProperty<bool> showExportVisualization;
        private readonly PreferenceProperty<bool?> showFilterPanel;
        private readonly PreferenceProperty<bool> showPageNavigation;
        private readonly PreferenceProperty<bool> showStatusBar;
        private readonly PreferenceProperty<bool> showToolBar;
        private readonly PreferenceProperty<bool> showUndoRedo;
        private readonly PreferenceProperty<bool> showHelp;
        private readonly PreferenceProperty<bool> showAbout;
        private readonly PreferenceProperty<bool> showLogout;
        private readonly PreferenceProperty<bool> showAuthor;
        private readonly PreferenceProperty<bool> showCollaboration;
        private readonly PreferenceProperty<bool> showMenu;

        #endregion
    }
}
