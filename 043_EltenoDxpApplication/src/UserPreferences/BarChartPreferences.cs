/*
 * Declares the per-user bar chart defaults as preference properties registered with
 * PreferenceBase, each exposed through a typed property that reads and writes its Value. The
 * constructor must register every property, since the backing fields are assigned only there, and
 * each registration fixes the name, version string, scope, usage and default value of one setting.
 * Category and SubCategory return fixed strings that name the group this set belongs to.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// The defaults of new bar charts.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class BarChartPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		private readonly PreferenceProperty<string> defaultTitle;
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<LabelOrientation> labelOrientation;
		private readonly PreferenceProperty<BarChartOrientation> orientation;
		private readonly PreferenceProperty<int> barWidth;
		private readonly PreferenceProperty<bool> reverseSegmentOrder;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;

		/// <summary>
		/// Every setting is kept on the server for a single user, with the defaults of a new visualization.
		/// </summary>
		public BarChartPreferences()
		{
			// Each setting's name comes from nameof the matching property, so renaming a property
			// changes the name the setting is registered under.
			this.defaultTitle = AddPreference(new PreferenceProperty<string>(nameof(DefaultTitle), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "${AutoTitle}"));
			this.legendVisible = AddPreference(new PreferenceProperty<bool>(nameof(LegendVisible), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			this.labelOrientation = AddPreference(new PreferenceProperty<LabelOrientation>(nameof(LabelOrientation), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, LabelOrientation.Horizontal));
			this.orientation = AddPreference(new PreferenceProperty<BarChartOrientation>(nameof(Orientation), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, BarChartOrientation.Vertical));
			// BarWidth defaults to 80, with 0 and 100 passed as its lower and upper limits.
			this.barWidth = AddPreference(new PreferenceProperty<int>(nameof(BarWidth), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 80, 0, 100));
			this.reverseSegmentOrder = AddPreference(new PreferenceProperty<bool>(nameof(ReverseSegmentOrder), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			this.useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>(nameof(UseSeparateColorForMarkedItems), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
		}

		/// <summary>The main category of these preferences</summary>
		public override string Category { [System.Diagnostics.DebuggerStepThrough] get { return "Visualizations"; } }

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { [System.Diagnostics.DebuggerStepThrough] get { return "BarChartPreferences"; } }

		public string DefaultTitle
		{
			// Reads and writes go straight to the registered preference property, so any check of
			// a new value is made by PreferenceProperty, not here.
			get { return this.defaultTitle.Value; }
			set { this.defaultTitle.Value = value; }
		}

		public bool LegendVisible
		{
			get { return this.legendVisible.Value; }
			set { this.legendVisible.Value = value; }
		}

		public LabelOrientation LabelOrientation
		{
			get { return this.labelOrientation.Value; }
			set { this.labelOrientation.Value = value; }
		}

		public BarChartOrientation Orientation
		{
			get { return this.orientation.Value; }
			set { this.orientation.Value = value; }
		}

		public int BarWidth
		{
			get { return this.barWidth.Value; }
			set { this.barWidth.Value = value; }
		}

		public bool ReverseSegmentOrder
		{
			get { return this.reverseSegmentOrder.Value; }
			set { this.reverseSegmentOrder.Value = value; }
		}

		public bool UseSeparateColorForMarkedItems
		{
			get { return this.useSeparateColorForMarkedItems.Value; }
			set { this.useSeparateColorForMarkedItems.Value = value; }
		}
	}
}
