/*
 * Stores one per-user, server-scoped flag, ShowSharingRoutines, which starts as false. The
 * property reads and writes the registered preference directly. Unlike its neighbours, the class
 * is not sealed. Its subcategory is a fixed string rather than nameof, so renaming the class
 * leaves the subcategory unchanged.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(6, 0)]
    internal class DataTablePropertiesPreference : PreferenceBase
    {
        #region Private fields

        private readonly PreferenceProperty<bool> showSharingRoutines;
        #endregion

        /// <summary>
        /// Creator.
        /// </summary>
        public DataTablePropertiesPreference() :
            base()
        {
	        this.showSharingRoutines = AddPreference(new PreferenceProperty<bool>(nameof(ShowSharingRoutines), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
        }

        /// <summary>
        /// Show the sharing routines group box?.
        /// </summary>
        public bool ShowSharingRoutines
        {
            get { return this.showSharingRoutines.Value; }
            set { this.showSharingRoutines.Value = value; }
        }

	    public override string Category => "DataTableProperties";

	    public override string SubCategory => "DataTablePropertiesPreferences";
    }
}
