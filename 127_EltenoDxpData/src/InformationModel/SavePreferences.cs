using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Preferences used when saving Information Links.
    /// </summary>
    [PersistenceVersion(5, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class SavePreferences : PreferenceBase
    {
        #region Private member variables

        private readonly PreferenceProperty<Guid> lastSavedToFolderId;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new Save Preferences.
        /// </summary>
        public SavePreferences()
            : base()
        {
            // The key "SavePreferences" and version "1.0" are what identify the stored value, so
            // changing either one loses values saved earlier.
            this.lastSavedToFolderId = this.AddPreference<Guid>( new PreferenceProperty<Guid>("SavePreferences", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser) );
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Id of the last folder used when saving the Information Link.
        /// </summary>
        public Guid LastSavedToFolderId
        {
            get { return this.lastSavedToFolderId.Value; }
            set { this.lastSavedToFolderId.Value = value; }
        }

        /// <summary>
        /// The category of the group of preferences.
        /// </summary>
        public override string Category
        {
            // Category and SubCategory together group this preference. Changing them would move
            // where it is stored or shown.
            get { return "InformationDesigner"; }
        }

        /// <summary>
        /// The name of the group of preferences.
        /// </summary>
        public override string SubCategory
        {
            get { return "Save"; }
        }

        #endregion
    }
}
