using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Represents preferences specific to KPI Charts. 
	/// </summary>
	[PersistenceVersion(25, 0)]
	internal sealed class KpiChartPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		#region Private fields
		private readonly PreferenceProperty<string> defaultTitle;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
		private readonly PreferenceProperty<int> preferredTileWidth;
		private readonly PreferenceProperty<bool> showSparkline;
		private readonly PreferenceProperty<bool> showSparklineScale;
		private readonly PreferenceProperty<bool> includeOrigin;
		private readonly PreferenceProperty<bool> newRowPerKpi;
		private readonly PreferenceProperty<bool> showTitles;
		private readonly PreferenceProperty<int> additionalSpacingBetweenKpis;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="KpiChartPreferences"/> class.
		/// </summary>
		public KpiChartPreferences()
		{
			this.defaultTitle = AddPreference(
				new PreferenceProperty<string>(
					"DefaultTitle",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					"${AutoTitle}"));

			this.useSeparateColorForMarkedItems = AddPreference(
				new PreferenceProperty<bool>(
					"UseSeparateColorForMarkedItems",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					false));

			// Defaults to 250 pixels and is held to the range 10 through 9999.
			this.preferredTileWidth = AddPreference(
				new PreferenceProperty<int>(
					"PreferredTileWidth",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					250,
					10, 9999));

			this.showSparkline = AddPreference(
				new PreferenceProperty<bool>(
					"ShowSparkline",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					true));

			this.showSparklineScale = AddPreference(
				new PreferenceProperty<bool>(
					"ShowSparklineScale",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					false));

			this.includeOrigin = AddPreference(
				new PreferenceProperty<bool>(
					"IncludeOrigin",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					false));

			// The stored name "StartEachKpiOnNewRow" differs from the NewRowPerKpi property; the
			// stored name is what persisted files use.
			this.newRowPerKpi = AddPreference(
				new PreferenceProperty<bool>(
					"StartEachKpiOnNewRow",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					false));

			this.showTitles = AddPreference(
				new PreferenceProperty<bool>(
					"ShowTitles",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					true));

			// Defaults to 24 pixels and is held to the range 0 through 100, so zero spacing is
			// allowed.
			this.additionalSpacingBetweenKpis = AddPreference(
				new PreferenceProperty<int>(
					"AdditionalSpacingInPixels",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					24,
					0,
					100));
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the default title for new visuals.
		/// </summary>
		public string DefaultTitle
		{
			get { return this.defaultTitle.Value; }
			set { this.defaultTitle.Value = value; }
		}

		/// <summary>
		/// Indicates whether a separate color should be used for marked items
		/// </summary>
		public bool UseSeparateColorForMarkedItems
		{
			get { return this.useSeparateColorForMarkedItems.Value; }
			set { this.useSeparateColorForMarkedItems.Value = value; }
		}

		/// <summary>
		/// Indicates the default width of the individual KPI tiles, in pixels.
		/// </summary>
		public int PreferredTileWidth
		{
			get { return this.preferredTileWidth.Value; }
			set { this.preferredTileWidth.Value = value; }
		}

		/// <summary>
		/// Indicates whether sparklines should be shown by default or not.
		/// </summary>
		public bool ShowSparkline
		{
			get { return this.showSparkline.Value; }
			set { this.showSparkline.Value = value; }
		}

		/// <summary>
		/// Indicates whether the scale should be shown by default for full-range sparklines or not.
		/// </summary>
		public bool ShowSparklineScale
		{
			get { return this.showSparklineScale.Value; }
			set { this.showSparklineScale.Value = value; }
		}

		/// <summary>
		/// Indicates whether charts should include the range's origin value by default or not.
		/// </summary>
		public bool IncludeOrigin
		{
			get { return this.includeOrigin.Value; }
			set { this.includeOrigin.Value = value; }
		}

		/// <summary>
		/// Indicates whether KPI's should be displayed on a row of their own, nonwraparound, by default.
		/// </summary>
		public bool NewRowPerKpi
		{
			get { return this.newRowPerKpi.Value; }
			set { this.newRowPerKpi.Value = value; }
		}

		/// <summary>
		/// Indicates whether titles should be shown by default or not.
		/// </summary>
		public bool ShowTitles
		{
			get { return this.showTitles.Value; }
			set { this.showTitles.Value = value; }
		}

		/// <summary>
		/// Indicates how much additional space in pixels to add between KPI's by default.
		/// </summary>
		public int AdditionalSpacingBetweeenKpis
		{
			get { return this.additionalSpacingBetweenKpis.Value; }
			set { this.additionalSpacingBetweenKpis.Value = value; }
		}

		/// <summary>
		/// Gets the category of the preference object that will be used as the root of this preference in the preference editor view.
		/// </summary>
		public override string Category => "KpiChart";

		/// <summary>
		/// Gets the subcategory of the preference object that will be used as the subnode of this preference in the preference editor view.
		/// </summary>
		public override string SubCategory => "KpiChartPreferences";

		#endregion Properties
	}
}
