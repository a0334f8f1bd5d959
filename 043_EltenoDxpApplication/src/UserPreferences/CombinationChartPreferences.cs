/*
 * Holds per-user, server-scoped defaults for combination charts: the legend, series type, default
 * title, bar and line widths, line markers, label orientation, segment order, line breaks on empty
 * values and the colour of marked items. The constructor creates each setting as a
 * PreferenceProperty and registers it through AddPreference. Each public property only reads or
 * writes that property's Value. Most names come from nameof, so renaming a property also renames
 * its stored preference.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	[PersistenceVersion(12, 0)]
	internal sealed class CombinationChartPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		#region Private fields

		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<CombinationChartSeriesType> defaultSeriesType;

		private readonly PreferenceProperty<int> barWidth;
		private readonly PreferenceProperty<int> lineWidth;
		private readonly PreferenceProperty<bool> showLineMarkers;
		private readonly PreferenceProperty<int> lineMarkerSize;
		private readonly PreferenceProperty<bool> breakLinesOnEmptyValues;
		private readonly PreferenceProperty<LabelOrientation> labelOrientation;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;


		/// <summary>
		/// Defaults to the literal text "${AutoTitle}". This class stores and returns that text as
		/// it is, without expanding the placeholder.
		/// </summary>
		private readonly PreferenceProperty<string> defaultTitle;
		private readonly PreferenceProperty<bool> reverseSegmentOrder;

		#endregion

		#region .Constructors

		/// <summary>
		/// Every setting is kept on the server for a single user. Range-checked integers pass default,
		/// minimum and maximum in that order.
		/// </summary>
		public CombinationChartPreferences()
		{
			this.legendVisible = AddPreference(new PreferenceProperty<bool>(nameof(LegendVisible), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			this.defaultSeriesType = AddPreference(new PreferenceProperty<CombinationChartSeriesType>(nameof(DefaultSeriesType), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, CombinationChartSeriesType.Bar));
			this.defaultTitle = AddPreference(new PreferenceProperty<string>(nameof(DefaultTitle), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "${AutoTitle}"));

			// Bar width starts at 80, inside 0 to 100. Below, line width starts at 3 within 1 to
			// 10, and marker size starts at 7 within 1 to 100. What happens to a value outside its
			// range is left to PreferenceProperty.
			this.barWidth = AddPreference(new PreferenceProperty<int>(nameof(BarWidth), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 80, 0, 100));
			this.labelOrientation = AddPreference(new PreferenceProperty<LabelOrientation>(nameof(LabelOrientation), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, LabelOrientation.Horizontal));
			this.reverseSegmentOrder = AddPreference(new PreferenceProperty<bool>(nameof(ReverseSegmentOrder), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));



			this.lineWidth = AddPreference(new PreferenceProperty<int>(nameof(LineWidth), @"2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 3, 1, 10));
			this.showLineMarkers = AddPreference(new PreferenceProperty<bool>(nameof(ShowLineMarkers), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			this.lineMarkerSize = AddPreference(new PreferenceProperty<int>(nameof(LineMarkerSize), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 7, 1, 100));

			this.breakLinesOnEmptyValues = AddPreference(new PreferenceProperty<bool>(nameof(BreakLinesOnEmptyValues), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

			// Defaults to false here, whereas the cross table's setting of the same name defaults
			// to true. The two are registered in separate preference classes under different
			// categories.
			this.useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>(nameof(UseSeparateColorForMarkedItems), @"5.5.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

			
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Required by IHasDefaultTitlePreference. The setter passes any string, including null or
		/// empty, straight to the preference.
		/// </summary>
		public string DefaultTitle
		{
			get { return this.defaultTitle.Value; }

			set { this.defaultTitle.Value = value; }
		}

		public bool UseSeparateColorForMarkedItems
		{
			get { return this.useSeparateColorForMarkedItems.Value; }
			set { this.useSeparateColorForMarkedItems.Value = value; }
		}

		public bool LegendVisible
		{
			get { return this.legendVisible.Value; }
			set { this.legendVisible.Value = value; }
		}

		/// <summary>
		/// The setter forwards the value without a check of its own, so the 0 to 100 range given at
		/// registration is the only limit in this class.
		/// </summary>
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

		/// <summary>
		/// Starts as Bar. Any CombinationChartSeriesType value is passed through unchanged.
		/// </summary>
		public CombinationChartSeriesType DefaultSeriesType
		{
			get { return this.defaultSeriesType.Value; }
			set { this.defaultSeriesType.Value = value; }
		}

		public int LineWidth
		{
			get { return this.lineWidth.Value; }
			set { this.lineWidth.Value = value; }
		}

		public bool ShowLineMarkers
		{
			get { return this.showLineMarkers.Value; }
			set { this.showLineMarkers.Value = value; }
		}

		public int LineMarkerSize
		{
			get { return this.lineMarkerSize.Value; }
			set { this.lineMarkerSize.Value = value; }
		}

		public bool BreakLinesOnEmptyValues
		{
			get { return this.breakLinesOnEmptyValues.Value; }
			set { this.breakLinesOnEmptyValues.Value = value; }
		}

		public LabelOrientation LabelOrientation
		{
			get { return this.labelOrientation.Value; }
			set { this.labelOrientation.Value = value; }
		}
		#endregion

		public override string Category => "CombinationChart";

		/// <summary>
		/// nameof yields "CombinationChartPreferences", so renaming the class changes this
		/// subcategory string.
		/// </summary>
		public override string SubCategory => nameof(CombinationChartPreferences);
	}
}
