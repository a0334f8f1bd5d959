/*
 * Translates between the marker-shape enum kept in stored scatter plot preferences and the marker
 * enum used by visuals, and holds the scatter plot defaults that rely on that translation.
 * ScatterPlotPreferences builds eleven PreferenceProperty objects in its constructor, passes each
 * to AddPreference and keeps the result in a readonly field. Every public property then reads or
 * writes that field's Value. FixedShape adds one step: it stores a PreferenceMarkerType but
 * exposes a MarkerType, so each get and set passes through MarkerTypeConvert. Category and
 * SubCategory return fixed strings.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Class to convert between <see cref="PreferenceMarkerType"/> and <see cref="MarkerType"/>
	/// </summary>
	internal sealed class MarkerTypeConvert
	{
		/// <summary>
		/// Converts a <see cref="PreferenceMarkerType"/> to the corresponding <see cref="MarkerType"/> value.
		/// </summary>
		/// <param name="preferenceMarker">the <see cref="PreferenceMarkerType"/> to convert</param>
		/// <returns>the <see cref="MarkerType"/> enum value corresponding to the <see cref="PreferenceMarkerType"/> value.</returns>
		public static MarkerType ToMarkerShapeType(PreferenceMarkerType preferenceMarker)
		{
			// Each case returns the MarkerType member of the same name, so a value listed here
			// converts to MarkerType and back through ToPreferenceMarkerType unchanged; for
			// example the stored default Circle comes back as MarkerType.Circle.
			switch (preferenceMarker)
			{
				case PreferenceMarkerType.Square:
					return MarkerType.Square;
				case PreferenceMarkerType.Circle:
					return MarkerType.Circle;
				case PreferenceMarkerType.Diamond:
					return MarkerType.Diamond;
				case PreferenceMarkerType.TriangleUp:
					return MarkerType.TriangleUp;
				case PreferenceMarkerType.TriangleDown:
					return MarkerType.TriangleDown;
				case PreferenceMarkerType.TriangleLeft:
					return MarkerType.TriangleLeft;
				case PreferenceMarkerType.TriangleRight:
					return MarkerType.TriangleRight;
				case PreferenceMarkerType.HorizontalRectangle:
					return MarkerType.HorizontalRectangle;
				case PreferenceMarkerType.VerticalRectangle:
					return MarkerType.VerticalRectangle;
				case PreferenceMarkerType.Plus:
					return MarkerType.Plus;
				case PreferenceMarkerType.Cross:
					return MarkerType.Cross;
				case PreferenceMarkerType.StarFour:
					return MarkerType.StarFour;
				case PreferenceMarkerType.StarFive:
					return MarkerType.StarFive;
				case PreferenceMarkerType.Pentagon:
					return MarkerType.Pentagon;
				case PreferenceMarkerType.RightPointingArrow:
					return MarkerType.RightPointingArrow;
				case PreferenceMarkerType.LeftPointingArrow:
					return MarkerType.LeftPointingArrow;
				case PreferenceMarkerType.UpPointingArrow:
					return MarkerType.UpPointingArrow;
				case PreferenceMarkerType.DownPointingArrow:
					return MarkerType.DownPointingArrow;
				case PreferenceMarkerType.SquareOutline:
					return MarkerType.SquareOutline;
				case PreferenceMarkerType.CircleOutline:
					return MarkerType.CircleOutline;
				case PreferenceMarkerType.DiamondOutline:
					return MarkerType.DiamondOutline;
				case PreferenceMarkerType.TriangleUpOutline:
					return MarkerType.TriangleUpOutline;
				case PreferenceMarkerType.TriangleDownOutline:
					return MarkerType.TriangleDownOutline;
				case PreferenceMarkerType.TriangleLeftOutline:
					return MarkerType.TriangleLeftOutline;
				case PreferenceMarkerType.TriangleRightOutline:
					return MarkerType.TriangleRightOutline;
				case PreferenceMarkerType.HorizontalRectangleOutline:
					return MarkerType.HorizontalRectangleOutline;
				case PreferenceMarkerType.VerticalRectangleOutline:
					return MarkerType.VerticalRectangleOutline;
				case PreferenceMarkerType.PlusOutline:
					return MarkerType.PlusOutline;
				case PreferenceMarkerType.CrossOutline:
					return MarkerType.CrossOutline;
				case PreferenceMarkerType.StarFourOutline:
					return MarkerType.StarFourOutline;
				case PreferenceMarkerType.StarFiveOutline:
					return MarkerType.StarFiveOutline;
				case PreferenceMarkerType.PentagonOutline:
					return MarkerType.PentagonOutline;
				case PreferenceMarkerType.RightPointingArrowOutline:
					return MarkerType.RightPointingArrowOutline;
				case PreferenceMarkerType.LeftPointingArrowOutline:
					return MarkerType.LeftPointingArrowOutline;
				case PreferenceMarkerType.UpPointingArrowOutline:
					return MarkerType.UpPointingArrowOutline;
				case PreferenceMarkerType.DownPointingArrowOutline:
					return MarkerType.DownPointingArrowOutline;
				case PreferenceMarkerType.HorizontalLine:
					return MarkerType.HorizontalLine;
				case PreferenceMarkerType.VerticalLine:
					return MarkerType.VerticalLine;
				case PreferenceMarkerType.PlusLine:
					return MarkerType.PlusLine;
				case PreferenceMarkerType.CrossLine:
					return MarkerType.CrossLine;
				case PreferenceMarkerType.StarSixLine:
					return MarkerType.StarSixLine;
				case PreferenceMarkerType.RightPointingArrowLine:
					return MarkerType.RightPointingArrowLine;
				case PreferenceMarkerType.LeftPointingArrowLine:
					return MarkerType.LeftPointingArrowLine;
				case PreferenceMarkerType.UpPointingArrowLine:
					return MarkerType.UpPointingArrowLine;
				case PreferenceMarkerType.DownPointingArrowLine:
					return MarkerType.DownPointingArrowLine;
				// Any value without a case, such as an integer cast to the enum that names no
				// member, becomes Square rather than raising an error, so a PreferenceMarkerType
				// member added without a case here turns into a square marker.
				default:
					return MarkerType.Square;
			}
		}

		/// <summary>
		/// Converts a <see cref="MarkerType"/> to the corresponding <see cref="PreferenceMarkerType"/> value.
		/// </summary>
		/// <param name="markerType">the <see cref="MarkerType"/> to convert</param>
		/// <returns>the <see cref="PreferenceMarkerType"/> enum value corresponding to the <see cref="MarkerType"/> value.</returns>
		public static PreferenceMarkerType ToPreferenceMarkerType(MarkerType markerType)
		{
			// Mirror of ToMarkerShapeType, returning the PreferenceMarkerType member of the same
			// name. Both switches list the same members, which is what lets a shape written
			// through FixedShape read back as itself.
			switch (markerType)
			{
				case MarkerType.Square:
					return PreferenceMarkerType.Square;
				case MarkerType.Circle:
					return PreferenceMarkerType.Circle;
				case MarkerType.Diamond:
					return PreferenceMarkerType.Diamond;
				case MarkerType.TriangleUp:
					return PreferenceMarkerType.TriangleUp;
				case MarkerType.TriangleDown:
					return PreferenceMarkerType.TriangleDown;
				case MarkerType.TriangleLeft:
					return PreferenceMarkerType.TriangleLeft;
				case MarkerType.TriangleRight:
					return PreferenceMarkerType.TriangleRight;
				case MarkerType.HorizontalRectangle:
					return PreferenceMarkerType.HorizontalRectangle;
				case MarkerType.VerticalRectangle:
					return PreferenceMarkerType.VerticalRectangle;
				case MarkerType.Plus:
					return PreferenceMarkerType.Plus;
				case MarkerType.Cross:
					return PreferenceMarkerType.Cross;
				case MarkerType.StarFour:
					return PreferenceMarkerType.StarFour;
				case MarkerType.StarFive:
					return PreferenceMarkerType.StarFive;
				case MarkerType.Pentagon:
					return PreferenceMarkerType.Pentagon;
				case MarkerType.RightPointingArrow:
					return PreferenceMarkerType.RightPointingArrow;
				case MarkerType.LeftPointingArrow:
					return PreferenceMarkerType.LeftPointingArrow;
				case MarkerType.UpPointingArrow:
					return PreferenceMarkerType.UpPointingArrow;
				case MarkerType.DownPointingArrow:
					return PreferenceMarkerType.DownPointingArrow;
				case MarkerType.SquareOutline:
					return PreferenceMarkerType.SquareOutline;
				case MarkerType.CircleOutline:
					return PreferenceMarkerType.CircleOutline;
				case MarkerType.DiamondOutline:
					return PreferenceMarkerType.DiamondOutline;
				case MarkerType.TriangleUpOutline:
					return PreferenceMarkerType.TriangleUpOutline;
				case MarkerType.TriangleDownOutline:
					return PreferenceMarkerType.TriangleDownOutline;
				case MarkerType.TriangleLeftOutline:
					return PreferenceMarkerType.TriangleLeftOutline;
				case MarkerType.TriangleRightOutline:
					return PreferenceMarkerType.TriangleRightOutline;
				case MarkerType.HorizontalRectangleOutline:
					return PreferenceMarkerType.HorizontalRectangleOutline;
				case MarkerType.VerticalRectangleOutline:
					return PreferenceMarkerType.VerticalRectangleOutline;
				case MarkerType.PlusOutline:
					return PreferenceMarkerType.PlusOutline;
				case MarkerType.CrossOutline:
					return PreferenceMarkerType.CrossOutline;
				case MarkerType.StarFourOutline:
					return PreferenceMarkerType.StarFourOutline;
				case MarkerType.StarFiveOutline:
					return PreferenceMarkerType.StarFiveOutline;
				case MarkerType.PentagonOutline:
					return PreferenceMarkerType.PentagonOutline;
				case MarkerType.RightPointingArrowOutline:
					return PreferenceMarkerType.RightPointingArrowOutline;
				case MarkerType.LeftPointingArrowOutline:
					return PreferenceMarkerType.LeftPointingArrowOutline;
				case MarkerType.UpPointingArrowOutline:
					return PreferenceMarkerType.UpPointingArrowOutline;
				case MarkerType.DownPointingArrowOutline:
					return PreferenceMarkerType.DownPointingArrowOutline;
				case MarkerType.HorizontalLine:
					return PreferenceMarkerType.HorizontalLine;
				case MarkerType.VerticalLine:
					return PreferenceMarkerType.VerticalLine;
				case MarkerType.PlusLine:
					return PreferenceMarkerType.PlusLine;
				case MarkerType.CrossLine:
					return PreferenceMarkerType.CrossLine;
				case MarkerType.StarSixLine:
					return PreferenceMarkerType.StarSixLine;
				case MarkerType.RightPointingArrowLine:
					return PreferenceMarkerType.RightPointingArrowLine;
				case MarkerType.LeftPointingArrowLine:
					return PreferenceMarkerType.LeftPointingArrowLine;
				case MarkerType.UpPointingArrowLine:
					return PreferenceMarkerType.UpPointingArrowLine;
				case MarkerType.DownPointingArrowLine:
					return PreferenceMarkerType.DownPointingArrowLine;
				// A MarkerType value with no case here is stored as Square, so FixedShape then
				// reads back Square instead of the value that was set; a new MarkerType member
				// needs a case in both methods to round-trip.
				default:
					return PreferenceMarkerType.Square;
			}
		}
	}

	/// <summary>
	/// Contains the default values for the Scatter Plot
	/// </summary>
	[PersistenceVersion(12, 0)]
	internal sealed class ScatterPlotPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		/// <summary>
		/// Held as PreferenceMarkerType rather than MarkerType; callers of this class never see
		/// this enum because the FixedShape property converts on every access.
		/// </summary>
		private readonly PreferenceProperty<PreferenceMarkerType> fixedShape;
		private readonly PreferenceProperty<bool> pieSectorValueLabel;
		private readonly PreferenceProperty<bool> pieSectorCategoryLabel;
		private readonly PreferenceProperty<bool> pieSectorPercentageLabel;
		private readonly PreferenceProperty<int> pieSectorPercentageThreshold;
		private readonly PreferenceProperty<int> pieSectorPercentageDecimals;
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
		private readonly PreferenceProperty<string> defaultTitle;
		/// <summary>
		/// Declared low first but registered high first in the constructor; each field is assigned
		/// by name, so the order only changes the sequence of AddPreference calls.
		/// </summary>
		private readonly PreferenceProperty<int> autoConfigureAggregationLimitLow;
		private readonly PreferenceProperty<int> autoConfigureAggregationLimitHigh;

		/// <summary>
		/// Initializes an instance of the <see cref="ScatterPlotPreferences"/> class.
		/// </summary>
		public ScatterPlotPreferences()
		{
			// Arguments are the stored name, a version string, the Server persistence scope,
			// SingleUser usage and the default. The value AddPreference returns is kept in the
			// field that the public properties use. FixedShape defaults to Circle, stored in the
			// preference enum.
			fixedShape = AddPreference(new PreferenceProperty<PreferenceMarkerType>("FixedShape", "6.5", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, PreferenceMarkerType.Circle));
			// The value and category label flags default to off, while the percentage label flag
			// defaults to on.
			pieSectorValueLabel = AddPreference(new PreferenceProperty<bool>("PieSectorValueLabel", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			pieSectorCategoryLabel = AddPreference(new PreferenceProperty<bool>("PieSectorCategoryLabel", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			pieSectorPercentageLabel = AddPreference(new PreferenceProperty<bool>("PieSectorPercentageLabel", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			// The two trailing arguments, 0 and 100, bracket the default threshold of 5.
			pieSectorPercentageThreshold = AddPreference(new PreferenceProperty<int>("PieSectorPercentageThreshold", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 5, 0, 100));
			// Decimals default to 1, with 0 and 6 passed after the default in the same pattern as
			// the threshold.
			pieSectorPercentageDecimals = AddPreference(new PreferenceProperty<int>("PieSectorPercentageDecimals", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 1, 0, 6));
			legendVisible = AddPreference(new PreferenceProperty<bool>("LegendVisible", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>("UseSeparateColorForMarkedItems", "5.5.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			// The default title is the literal text ${AutoTitle}; this class stores and returns it
			// without expanding it.
			defaultTitle = AddPreference(new PreferenceProperty<string>("DefaultTitle", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "${AutoTitle}"));
			// The high limit defaults to 2000000 and the low limit to 30000, each passed with 0
			// and 100000000 after the default. The setters below pass values through without
			// comparing the two limits.
			autoConfigureAggregationLimitHigh = AddPreference(new PreferenceProperty<int>("AutoConfigureAggregationLimitHigh", "6.5", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 2000000, 0, 100000000));
			autoConfigureAggregationLimitLow = AddPreference(new PreferenceProperty<int>("AutoConfigureAggregationLimitLow", "6.5", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 30000, 0, 100000000));
		}

		/// <summary>
		/// Gets or sets the default title
		/// </summary>
		public string DefaultTitle
		{
			// Reads and writes go straight to the PreferenceProperty; this class adds no handling
			// of the title in either direction.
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
		/// Gets or sets the fixed marker type
		/// </summary>
		public MarkerType FixedShape
		{
			// Converts on every read: a stored PreferenceMarkerType.Diamond is returned as
			// MarkerType.Diamond, and a stored value without a case is returned as Square.
			get { return MarkerTypeConvert.ToMarkerShapeType(fixedShape.Value); }
			// Converts before storing, so setting MarkerType.StarFiveOutline stores
			// PreferenceMarkerType.StarFiveOutline; a value without a case is stored as Square and
			// the value passed in is not kept.
			set { fixedShape.Value = MarkerTypeConvert.ToPreferenceMarkerType(value); }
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
			// Returns the stored int as it is; this class applies no clamping of its own against
			// the 0 and 100 given at registration.
			get { return pieSectorPercentageThreshold.Value; }
			set { pieSectorPercentageThreshold.Value = value; }
		}

		/// <summary>
		/// Gets or sets the number of decimals for the pie sector percentage labels
		/// </summary>
		public int PieSectorPercentageDecimals
		{
			// Passes the value straight through; any limit against the 0 and 6 given at
			// registration is left to PreferenceProperty.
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
		/// Gets or sets the upper limit used when automatically configuring aggregation.
		/// </summary>
		public int AutoConfigureAggregationLimitHigh
		{
			// Upper aggregation limit, default 2000000; this getter and setter do no checks of
			// their own beyond what PreferenceProperty does.
			get { return autoConfigureAggregationLimitHigh.Value; }
			set { autoConfigureAggregationLimitHigh.Value = value; }
		}

		/// <summary>
		/// Gets or sets the lower limit used when automatically configuring aggregation.
		/// </summary>
		public int AutoConfigureAggregationLimitLow
		{
			// Lower aggregation limit, default 30000; like the upper limit it is read and written
			// with no comparison against the other.
			get { return autoConfigureAggregationLimitLow.Value; }
			set { autoConfigureAggregationLimitLow.Value = value; }
		}

		/// <summary>
		/// Get the properties category name.
		/// </summary>
		public override string Category
		{
			// Category and SubCategory are fixed strings handed to PreferenceBase through these
			// overrides; renaming either changes the values it receives for these preferences.
			get { return "ScatterPlot"; }
		}

		/// <summary>
		/// Get the preferences sub category name.
		/// </summary>
		public override string SubCategory
		{
			// The sub category repeats the class name as a string literal, so renaming the class
			// leaves this value unchanged.
			get { return "ScatterPlotPreferences"; }
		}
	}
}
