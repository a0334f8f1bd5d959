/*
 * Holds the defaults given to new waterfall charts, one typed preference object per setting. The
 * constructor builds each PreferenceProperty with its name, the version string "1.0", server
 * persistence, single-user usage and a default value, passes it to AddPreference and keeps what
 * that returns in a readonly field. Every public property only forwards to its field's Value, so
 * reads and writes always go through the preference object and there is no second copy of any
 * value. Category and SubCategory place the whole set under "Visualizations" /
 * "WaterfallChartPreferences".
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// The defaults of new waterfall charts.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class WaterfallChartPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		/// <summary>
		/// Each field is assigned once in the constructor and never replaced, so the property
		/// wrappers below can dereference it without a null check.
		/// </summary>
		private readonly PreferenceProperty<string> defaultTitle;
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<LabelOrientation> labelOrientation;
		private readonly PreferenceProperty<WaterfallChartOrientation> orientation;
		private readonly PreferenceProperty<int> barWidth;
		private readonly PreferenceProperty<bool> reverseBlockOrder;
		private readonly PreferenceProperty<bool> totalBarVisibility;
		private readonly PreferenceProperty<ColorInfo> totalBarColor;
		private readonly PreferenceProperty<string> rootLevelTotalBarName;
		private readonly PreferenceProperty<bool> showConnectingLines;
		private readonly PreferenceProperty<ColorInfo> connectingLinesColor;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;

		/// <summary>
		/// Every setting is kept on the server for a single user, with the defaults of a new visualization.
		/// </summary>
		public WaterfallChartPreferences()
		{
			// The default title is the literal text "${AutoTitle}", stored as given; nothing in
			// this class expands it.
			this.defaultTitle = AddPreference(new PreferenceProperty<string>(nameof(DefaultTitle), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "${AutoTitle}"));
			// Every preference here uses the same version string, "1.0", matching the
			// PersistenceVersion(1, 0) on the class.
			this.legendVisible = AddPreference(new PreferenceProperty<bool>(nameof(LegendVisible), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			this.labelOrientation = AddPreference(new PreferenceProperty<LabelOrientation>(nameof(LabelOrientation), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, LabelOrientation.Horizontal));
			this.orientation = AddPreference(new PreferenceProperty<WaterfallChartOrientation>(nameof(Orientation), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, WaterfallChartOrientation.Vertical));
			// The only preference built with arguments after its default: 80, then 0 and 100,
			// which bracket that default.
			this.barWidth = AddPreference(new PreferenceProperty<int>(nameof(BarWidth), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 80, 0, 100));
			this.reverseBlockOrder = AddPreference(new PreferenceProperty<bool>(nameof(ReverseBlockOrder), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			this.totalBarVisibility = AddPreference(new PreferenceProperty<bool>(nameof(TotalBarVisibility), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			// The default color is read from WaterfallChart.DefaultTotalBarColor once, when this
			// object is constructed, so new charts and these preferences start from the same
			// color.
			this.totalBarColor = AddPreference(new PreferenceProperty<ColorInfo>(nameof(TotalBarColor), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, WaterfallChart.DefaultTotalBarColor));
			// The default name comes from the localized resources and is fixed at construction, so
			// it follows the UI culture active at that moment.
			this.rootLevelTotalBarName = AddPreference(new PreferenceProperty<string>(nameof(RootLevelTotalBarName), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, Properties.Resources.WaterfallChartRootLevelTotalBarDefaultName));
			this.showConnectingLines = AddPreference(new PreferenceProperty<bool>(nameof(ShowConnectingLines), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			// Connecting lines are shown by default, drawn in black.
			this.connectingLinesColor = AddPreference(new PreferenceProperty<ColorInfo>(nameof(ConnectingLinesColor), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, ColorInfo.Black));
			// Off by default: marked items get no separate color unless the user turns this on.
			this.useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>(nameof(UseSeparateColorForMarkedItems), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
		}

		/// <summary>The main category of these preferences</summary>
		public override string Category { [System.Diagnostics.DebuggerStepThrough] get { return "Visualizations"; } }

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { [System.Diagnostics.DebuggerStepThrough] get { return "WaterfallChartPreferences"; } }

		public string DefaultTitle
		{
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

		public WaterfallChartOrientation Orientation
		{
			get { return this.orientation.Value; }
			set { this.orientation.Value = value; }
		}

		/// <summary>
		/// The setter passes the value straight through; nothing in this class compares it with 0
		/// or 100.
		/// </summary>
		public int BarWidth
		{
			get { return this.barWidth.Value; }
			set { this.barWidth.Value = value; }
		}

		public bool ReverseBlockOrder
		{
			get { return this.reverseBlockOrder.Value; }
			set { this.reverseBlockOrder.Value = value; }
		}

		public bool TotalBarVisibility
		{
			get { return this.totalBarVisibility.Value; }
			set { this.totalBarVisibility.Value = value; }
		}

		public ColorInfo TotalBarColor
		{
			get { return this.totalBarColor.Value; }
			set { this.totalBarColor.Value = value; }
		}

		/// <summary>
		/// Holds whatever string the user set, including an empty one; only the default comes from
		/// resources.
		/// </summary>
		public string RootLevelTotalBarName
		{
			get { return this.rootLevelTotalBarName.Value; }
			set { this.rootLevelTotalBarName.Value = value; }
		}

		public bool ShowConnectingLines
		{
			get { return this.showConnectingLines.Value; }
			set { this.showConnectingLines.Value = value; }
		}

		public ColorInfo ConnectingLinesColor
		{
			get { return this.connectingLinesColor.Value; }
			set { this.connectingLinesColor.Value = value; }
		}

		public bool UseSeparateColorForMarkedItems
		{
			get { return this.useSeparateColorForMarkedItems.Value; }
			set { this.useSeparateColorForMarkedItems.Value = value; }
		}
	}
}
