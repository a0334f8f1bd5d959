using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Contains the default values for the Pie Charts
	/// </summary>
	[PersistenceVersion(12, 0)]
	internal sealed class PieChartPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		private readonly PreferenceProperty<bool> pieSectorValueLabel;
		private readonly PreferenceProperty<bool> pieSectorCategoryLabel;
		private readonly PreferenceProperty<bool> pieSectorPercentageLabel;
		private readonly PreferenceProperty<int> pieSectorPercentageThreshold;
		private readonly PreferenceProperty<int> pieSectorPercentageDecimals;
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
		private readonly PreferenceProperty<string> defaultTitle;

		/// <summary>
		///  Initializes an instance of the <see cref="PieChartPreferences"/> class.
		/// </summary>
		public PieChartPreferences()
		{
			// Each preference is registered with a name string, a version string, a persistence
			// scope, a usage flag and a default. The name strings are the stored keys, so renaming
			// one leaves earlier saved values under the old key.
			pieSectorValueLabel = AddPreference(new PreferenceProperty<bool>("PieSectorValueLabel", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			pieSectorCategoryLabel = AddPreference(new PreferenceProperty<bool>("PieSectorCategoryLabel", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			pieSectorPercentageLabel = AddPreference(new PreferenceProperty<bool>("PieSectorPercentageLabel", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			// The two trailing numbers bound the value to 0 through 100, and the default is 5. The
			// property name says this is the percentage below which sector percentage labels are
			// not shown.
			pieSectorPercentageThreshold = AddPreference(new PreferenceProperty<int>("PieSectorPercentageThreshold", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 5, 0, 100));
			// The decimal count is bounded to 0 through 6, with a default of 1. For example, a
			// sector of one third would show as 33.3 at the default.
			pieSectorPercentageDecimals = AddPreference(new PreferenceProperty<int>("PieSectorPercentageDecimals", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 1, 0, 6));
			legendVisible = AddPreference(new PreferenceProperty<bool>("LegendVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			// This entry carries "5.5.0" as its version string while its siblings carry "1.0". It
			// is the only one here whose version differs.
			useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>("UseSeparateColorForMarkedItems", "5.5.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			// The default title is the literal text "${AutoTitle}", not a resolved title. Whatever
			// reads DefaultTitle receives this placeholder until the user stores their own text.
			defaultTitle = AddPreference(new PreferenceProperty<string>("DefaultTitle", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "${AutoTitle}"));
		}

		/// <summary>
		/// Gets or sets the default title
		/// </summary>
		public string DefaultTitle
		{
			get { return defaultTitle.Value; }
			set { defaultTitle.Value = value; }
		}

		/// <summary>
		/// Gets or sets if a separate color shall be used for marked items
		/// </summary>
		public bool UseSeparateColorForMarkedItems
		{
			get { return useSeparateColorForMarkedItems.Value; }
			set { useSeparateColorForMarkedItems.Value = value; }
		}

		/// <summary>
		/// Gets or sets if the value label for the sectors is to be displayed
		/// </summary>
		public bool PieSectorValueLabel
		{
			get { return pieSectorValueLabel.Value; }
			set { pieSectorValueLabel.Value = value; }
		}

		/// <summary>
		/// Gets or sets if the category value label for the sectors is to be displayed
		/// </summary>
		public bool PieSectorCategoryLabel
		{
			get { return pieSectorCategoryLabel.Value; }
			set { pieSectorCategoryLabel.Value = value; }
		}

		/// <summary>
		/// Gets or sets if the percentage labels are displayed
		/// </summary>
		public bool PieSectorPercentageLabel
		{
			get { return pieSectorPercentageLabel.Value; }
			set { pieSectorPercentageLabel.Value = value; }
		}

		/// <summary>
		/// Gets or sets the percentage threshold for displaying pie sector percentage labels
		/// </summary>
		public int PieSectorPercentageThreshold
		{
			get { return pieSectorPercentageThreshold.Value; }
			set { pieSectorPercentageThreshold.Value = value; }
		}

		/// <summary>
		/// Gets or sets the number of decimals for the pie sector percentage labels
		/// </summary>
		public int PieSectorPercentageDecimals
		{
			get { return pieSectorPercentageDecimals.Value; }
			set { pieSectorPercentageDecimals.Value = value; }
		}

		/// <summary>
		/// Determines if legend is visible
		/// </summary>
		public bool LegendVisible
		{
			get { return legendVisible.Value; }
			set { legendVisible.Value = value; }
		}
		
		/// <summary>
		/// Get the preferences category name.
		/// </summary>
		public override string Category
		{
			// Category and SubCategory are fixed strings. Changing either one changes where these
			// preferences are grouped.
			get { return "PieChart"; }
		}

		/// <summary>
		/// Get the preferences sub category name.
		/// </summary>
		public override string SubCategory
		{
			get { return "PieChartPreferences"; }
		}
	}
}
