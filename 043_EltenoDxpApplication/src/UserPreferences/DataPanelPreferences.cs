/*
 * Stores one per-user flag, kept locally on this computer, recording whether the data panel's
 * filter overview is expanded. It starts as true and is filed under the category "Application" and
 * the subcategory "DataPanel", with the property reading and writing the preference directly.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	[PersistenceVersion(6, 0)]
	internal sealed class DataPanelPreferences : PreferenceBase
	{
		#region Private fields

		private readonly PreferenceProperty<bool> filterOverviewExpanded;

		#endregion


		#region .Constructors

		public DataPanelPreferences()
		{
			this.filterOverviewExpanded = AddPreference(new PreferenceProperty<bool>(nameof(FilterOverviewExpanded), @"1.00", PreferencePersistenceScope.Local,  PreferenceUsage.SingleUser, true));
		}

		#endregion


		#region Public properties

		public override string Category => @"Application";
		public override string SubCategory => "DataPanel";

		public bool FilterOverviewExpanded
		{
			get { return this.filterOverviewExpanded.Value; }
			set { this.filterOverviewExpanded.Value = value; }
		}

		#endregion
	}
}
