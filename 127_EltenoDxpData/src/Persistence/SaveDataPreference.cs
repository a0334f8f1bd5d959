using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Persistence {
	/// <summary>
	/// Data.Preferences.
	/// </summary>
	[PersistenceVersion(1,0)]
	internal class SaveDataPreference : PreferenceBase {
		private readonly PreferenceProperty<bool> defaultBehaviorForCalculatedColumns;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SaveDataPreference() {
			// Stored per installation and defaults to true, so calculated columns are saved unless
			// the user turns it off.
			defaultBehaviorForCalculatedColumns = AddPreference(new PreferenceProperty<bool>("CacheCalculatedColumnsDefaultBehavior", "1.0",
																		PreferencePersistenceScope.Local, PreferenceUsage.SingleUser,
																		true));
		}

		/// <summary>
		/// Indicates whether or not to save the calculated columns by
		/// default when persisting a data table.
		/// </summary>
		public bool DefaultBehaviorForCalculatedColumns {
			get { return defaultBehaviorForCalculatedColumns.Value; }
			set { defaultBehaviorForCalculatedColumns.Value = value; }
		}

		/// <inheritdoc />
		public override string Category => "Application";

		/// <inheritdoc />
		public override string SubCategory => "Persistence";
	}
}
