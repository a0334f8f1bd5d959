using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Represents preferences specific to Filter Panels. 
	/// </summary>
	[PersistenceVersion(18, 0)]
	internal sealed class FilterPanelPreferences : PreferenceBase
	{
		/// <summary>
		/// Per-user rather than per-analysis, so the state follows the user across files.
		/// </summary>
		private readonly PreferenceProperty<bool> filterOverviewExpanded;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterPanelPreferences"/> class.
		/// </summary>
		public FilterPanelPreferences()
		{
			// Defaults to true, so the filter overview starts expanded until the user changes it.
			this.filterOverviewExpanded = AddPreference(
					new PreferenceProperty<bool>(
						"FilterOverviewExpanded",
						"1.00",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						true));
		}

		/// <summary>
		/// Gets category of preference object, used as rootnode in Preference Editor view.
		/// </summary>
		public override string Category
		{
			// Category and SubCategory place this preference in the editor tree; changing them
			// moves it.
			get { return "Application"; }
		}

		/// <summary>
		/// Gets subcategory of preference object, used as subnode in rootnode in Preference Editor view. 
		/// </summary>
		public override string SubCategory
		{
			get { return "FilterPanel"; }
		}

		/// <summary>
		/// Gets or sets initial filter state.
		/// </summary>
		public bool FilterOverviewExpanded
		{
			get
			{
				return this.filterOverviewExpanded.Value;
			}
			set
			{
				this.filterOverviewExpanded.Value = value;
			}
		}
	}
}
