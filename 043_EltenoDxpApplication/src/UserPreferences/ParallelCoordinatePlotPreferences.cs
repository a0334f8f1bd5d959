using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;


namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// This class contains the default values for the parallel coordinate plot visualization
	/// </summary>
    [PersistenceVersion(12, 0)]
    internal sealed class ParallelCoordinatePlotPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		private readonly PreferenceProperty<int> lineWidth;
		private readonly PreferenceProperty<bool> breakLinesOnEmptyValues;
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
		private readonly PreferenceProperty<string> defaultTitle;
		private readonly PreferenceProperty<int> autoConfigureAggregationLimitLow;
		private readonly PreferenceProperty<int> autoConfigureAggregationLimitHigh;

		#region .ctor

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public ParallelCoordinatePlotPreferences()
		{
			// The arguments are the default of 2 followed by a range from 1 to 10, so a width of 0
			// or 11 falls outside that range.
			lineWidth = AddPreference<int>(new PreferenceProperty<int>("LineWidth", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, 2, 1, 10));
			breakLinesOnEmptyValues = AddPreference<bool>(new PreferenceProperty<bool>("BreakLinesOnEmptyValues", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, true));
			legendVisible = AddPreference<bool>(new PreferenceProperty<bool>("LegendVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, true));
			// The version string "5.5.0" differs from the "1.0" used by its siblings, because each
			// property carries its own version.
			useSeparateColorForMarkedItems = AddPreference<bool>(new PreferenceProperty<bool>("UseSeparateColorForMarkedItems", "5.5.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, false));
			// The default is the placeholder token "${AutoTitle}" rather than literal text.
			defaultTitle = AddPreference<string>(new PreferenceProperty<string>("DefaultTitle", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, "${AutoTitle}"));
			// The default is 500000 with a range from 0 to 100000000. This high limit applies per
			// rug, while the low limit applies in total, so they measure different things.
			autoConfigureAggregationLimitHigh = AddPreference<int>(new PreferenceProperty<int>("AutoConfigureAggregationLimitHigh", "6.5", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, 500000, 0, 100000000));
			// The default is 4000 with the same range of 0 to 100000000. Nothing shown checks that
			// this low limit stays below the high limit.
			autoConfigureAggregationLimitLow = AddPreference<int>(new PreferenceProperty<int>("AutoConfigureAggregationLimitLow", "6.5", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, 4000, 0, 100000000));
		}

		#endregion // .ctor

		/// <summary>
		/// Default Title
		/// </summary>
		public string DefaultTitle
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return defaultTitle.Value; }
			[System.Diagnostics.DebuggerStepThrough]
			set { defaultTitle.Value = value; }
		}

		/// <summary>
		/// Use the ParallelCoordType.SeparateColor 
		/// </summary>
		public bool UseSeparateColorForMarkedItems
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return useSeparateColorForMarkedItems.Value; }
			[System.Diagnostics.DebuggerStepThrough]
			set { useSeparateColorForMarkedItems.Value = value; }
		}

		/// <summary>
		/// Width of lines in pixels
		/// </summary>
		public int LineWidth
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return lineWidth.Value; }
			[System.Diagnostics.DebuggerStepThrough]
			set { lineWidth.Value = value; }
		}

		/// <summary>
		/// Automatically insert gaps into lines when NullValue encountered in data
		/// </summary>
		public bool BreakLinesOnEmptyValues
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return breakLinesOnEmptyValues.Value; }
			[System.Diagnostics.DebuggerStepThrough]
			set { breakLinesOnEmptyValues.Value = value; }
		}

		/// <summary>
		/// Whether the legend should be visible by default or not.
		/// </summary>
		public bool LegendVisible
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return legendVisible.Value; }
			[System.Diagnostics.DebuggerStepThrough]
			set { legendVisible.Value = value; }
		}

		/// <summary>
		/// If aggregation forced with fast marking, what is the upper limit, per rug, before we force AggregationMethod to Disabled?
		/// </summary>
		public int AutoConfigureAggregationLimitHigh
		{
			// A value set here is stored by the property, and the bounds given in the constructor
			// belong to that property.
			[System.Diagnostics.DebuggerStepThrough]
			get { return autoConfigureAggregationLimitHigh.Value; }
			[System.Diagnostics.DebuggerStepThrough]
			set { autoConfigureAggregationLimitHigh.Value = value; }
		}

		/// <summary>
		/// If aggregation if forced with fast marking, what is the lower limit, in total, before we stop reconfiguring
		/// </summary>
		public int AutoConfigureAggregationLimitLow
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return autoConfigureAggregationLimitLow.Value; }
			[System.Diagnostics.DebuggerStepThrough]
			set { autoConfigureAggregationLimitLow.Value = value; }
		}

		#region PreferenceBase

		/// <summary>The main category of these preferences</summary>
		public override string Category
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return "ParallelCoordinatePlot"; }
		}

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { [System.Diagnostics.DebuggerStepThrough] get { return "ParallelCoordinatePlotPreferences"; } }

		#endregion // PreferenceBase
	}
}
