using System.ComponentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    ///  Axis Expression Popout preferences
    /// </summary>
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(12, 0)]
    sealed internal class AxisExpressionPopoutPreferences : PreferenceBase
    {
        private readonly PreferenceProperty<bool> showAdvanced;

        /// <summary> Initializes a new instance of the AxisExpressionPopoutPreferences class</summary>
        public AxisExpressionPopoutPreferences()
        {
            // Registered in the constructor so the preference exists before any read or write;
            // user scope keeps the choice per user, and the final argument makes advanced controls
            // shown until the user turns them off.
            showAdvanced = AddPreference(new PreferenceProperty<bool>("Show Advanced", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
        }

        /// <summary>
        /// Gets or sets whether advanced controls are shown by default.
        /// </summary>
        public bool ShowAdvanced
        {
            get { return showAdvanced.Value; }
            set { showAdvanced.Value = value; }
        }

        /// <summary>
        /// Category and SubCategory together file this setting under Application,
        /// AxisExpressionPopout.
        /// </summary>
        public override string Category
        {
            get { return "Application"; }
        }

        public override string SubCategory
        {
            get
            {
                return "AxisExpressionPopout";
            }
        }
    }
}
