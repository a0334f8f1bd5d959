using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// The persistence version on the class is separate from the per-property version strings
	/// passed to each PreferenceProperty below; each property carries its own version.
	/// </summary>
	[PersistenceVersion(12, 0)]
	internal sealed class LineChartPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		#region Preference properties

        #region Persisted properties

		/// <summary>
		/// Each field is assigned exactly once in the constructor from AddPreference, so the
		/// property accessors below rely on the constructor having run before any get or set.
		/// </summary>
		private PreferenceProperty<int> lineWidth;
		private PreferenceProperty<bool> showMarkers;
		private PreferenceProperty<int> markerSize;
		private PreferenceProperty<bool> breakLinesOnEmptyValues;
		private PreferenceProperty<bool> includeYaxisOrigin;
		private PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
		private readonly PreferenceProperty<string> defaultTitle;
		#endregion

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the default value for the Title property
		/// </summary>
		public string DefaultTitle
		{
			// DefaultTitle starts as the placeholder text "${AutoTitle}" from the constructor, not
			// an already resolved title, so readers may see that token unless they resolve it
			// themselves.
			get { return this.defaultTitle.Value; }
			set { this.defaultTitle.Value = value; }
		}

		/// <summary>
		/// Gets or sets the value for UseSeparateColorForMarkedItems 
		/// </summary>
		public bool UseSeparateColorForMarkedItems
		{
			get { return this.useSeparateColorForMarkedItems.Value; }
			set { this.useSeparateColorForMarkedItems.Value = value; }
		}

		/// <summary>
		/// Gets or sets the default value for the LineWidth property
		/// </summary>
		public int LineWidth
		{
			// LineWidth is registered with a default of 3 and the limits 1 and 10; MarkerSize uses
			// a default of 7 and the limits 1 and 100.
			get { return this.lineWidth.Value; }
			set { this.lineWidth.Value = value; }
		}

		/// <summary>
		/// Gets or sets the default value for the ShowMarkers property
		/// </summary>
		public bool ShowMarkers
		{
			get { return this.showMarkers.Value; }
			set { this.showMarkers.Value = value; }
		}


		/// <summary>
		/// Gets or sets the default value for the MarkerSize property
		/// </summary>
		public int MarkerSize
		{
			get { return this.markerSize.Value; }
			set { this.markerSize.Value = value; }
		}

		/// <summary>
		/// Gets or sets the default value for the IncludeYaxisOrigin property
		/// </summary>
		public bool IncludeYaxisOrigin
		{
			get { return this.includeYaxisOrigin.Value; }
			set { this.includeYaxisOrigin.Value = value; }
		}

		/// <summary>
		/// Gets or sets the default value for the BreakLinesOnEmptyValues property
		/// </summary>
		public bool BreakLinesOnEmptyValues
		{
			get { return this.breakLinesOnEmptyValues.Value; }
			set { this.breakLinesOnEmptyValues.Value = value; }
		}
        
		/// <summary>
		/// Gets or sets the default value for the LegendVisible property
		/// </summary>
		public bool LegendVisible
		{
			get { return this.legendVisible.Value; }
			set { this.legendVisible.Value = value; }
		}

		#endregion

		#region Constructors and invocation

		/// <summary>
		/// Initialize a new instance of the LineChartPreferences type
		/// </summary>
		public LineChartPreferences()
		{
            //property name = lineWidth, version = 2.0
			this.lineWidth = this.AddPreference(
				new PreferenceProperty<int>(
					"LineWidth", 
					"2.0",
					PreferencePersistenceScope.Server, 
					PreferenceUsage.SingleUser, 
					3, 
					1, 
					10));

            //property name = showmarkers, version = 1.0
			this.showMarkers = this.AddPreference (
				new PreferenceProperty<bool>(
					"ShowMarkers", 
					"1.0",
					PreferencePersistenceScope.Server, 
					PreferenceUsage.SingleUser, 
					false));
			
            //property name = markerSize, version = 1.0
			this.markerSize = this.AddPreference(
				new PreferenceProperty<int>(
					"MarkerSize", 
					"1.0",
					PreferencePersistenceScope.Server, 
					PreferenceUsage.SingleUser, 
					7, 
					1, 
					100));
			
            //property name = breakLinesOnEmptyValues, version = 1.0
			this.breakLinesOnEmptyValues = this.AddPreference(
				new PreferenceProperty<bool>(
					"BreakLinesOnEmptyValues", 
					"1.0",
					PreferencePersistenceScope.Server, 
					PreferenceUsage.SingleUser, 
					false));

			//property name = includeYaxisOrigin, version = 1.0
			this.includeYaxisOrigin = this.AddPreference(
				new PreferenceProperty<bool>(
					"IncludeYaxisOrigin", 
					"1.0",
					PreferencePersistenceScope.Server, 
					PreferenceUsage.SingleUser, 
					false));

			//property name = legendVisible, version = 1.0
			this.legendVisible = this.AddPreference(
				new PreferenceProperty<bool>(
					"LegendVisible",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser, true));

			// property name = UseSeparateColorForMarkedItems, version = 5.5.0
		    string usePrefName = nameof(this.UseSeparateColorForMarkedItems);
			// The name comes from nameof, so renaming the UseSeparateColorForMarkedItems property
			// also changes the persisted key; values stored under the old name would then no
			// longer match.
			this.useSeparateColorForMarkedItems = this.AddPreference(
				new PreferenceProperty<bool>(
					usePrefName,
					"5.5.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser, false));

			//property name = DefaultTitle, version = 1.0
			this.defaultTitle = this.AddPreference<string>(new PreferenceProperty<string>("DefaultTitle", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "${AutoTitle}"));
		}

		#endregion

		#region Public overriden properties

		/// <summary>
		/// Gets the category name
		/// </summary>
		public override string Category
		{
			// Category and SubCategory are string keys for this preference set, so changing either
			// text changes where the values are grouped, independently of the class name.
			get { return "LineChart"; }
		}

		/// <summary>
		/// Gets the subcategory name
		/// </summary>
		public override string SubCategory
		{
			get { return "LineChartPreferences"; }
		}
						
		#endregion			
	}
}
