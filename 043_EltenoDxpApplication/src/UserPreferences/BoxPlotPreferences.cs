/*
 * Declares the per-user box plot defaults the same way: every setting is a preference property
 * registered with PreferenceBase in the constructor and exposed through a typed property over its
 * Value. Besides flags and sizes it keeps the statistics table setup, that is which measures are
 * listed and in what order, which one the table is sorted by and in which direction, and the
 * reference points. List settings are stored as arrays, and their setters copy whatever list they
 * are given into a new array.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// The defaults of new box plots.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class BoxPlotPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		private readonly PreferenceProperty<string> defaultTitle;
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<bool> showGridlines;
		private readonly PreferenceProperty<float> boxWidth;
		private readonly PreferenceProperty<float> markerSize;
		private readonly PreferenceProperty<bool> show95ConfidenceInterval;
		private readonly PreferenceProperty<bool> showDistribution;
		private readonly PreferenceProperty<bool> showComparisonCircles;
		private readonly PreferenceProperty<double> alphaLevel;
		private readonly PreferenceProperty<FontInfo> fontInfo;
		private readonly PreferenceProperty<string> sortMeasure;
		private readonly PreferenceProperty<BoxPlotSortMode> sortOrder;
		private readonly PreferenceProperty<string[]> measures;
		private readonly PreferenceProperty<BoxPlotPointPreference[]> referencePoints;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;

		/// <summary>
		/// Every setting is kept on the server for a single user, with the defaults of a new box plot.
		/// </summary>
		public BoxPlotPreferences()
		{
			// Every registration uses the version string 1.0, server scope and single-user usage;
			// only the name and default differ, plus limits on the two float sizes.
			this.defaultTitle = AddPreference(new PreferenceProperty<string>(nameof(DefaultTitle), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "${AutoTitle}"));
			this.legendVisible = AddPreference(new PreferenceProperty<bool>(nameof(LegendVisible), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			this.showGridlines = AddPreference(new PreferenceProperty<bool>(nameof(ShowGridlines), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			// BoxWidth defaults to 80 between 0 and 100, while MarkerSize on the next line
			// defaults to 10 between 1 and 100, so its lowest value is 1 rather than 0.
			this.boxWidth = AddPreference(new PreferenceProperty<float>(nameof(BoxWidth), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 80f, 0f, 100f));
			this.markerSize = AddPreference(new PreferenceProperty<float>(nameof(MarkerSize), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 10f, 1f, 100f));
			this.show95ConfidenceInterval = AddPreference(new PreferenceProperty<bool>(nameof(Show95ConfidenceInterval), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			this.showDistribution = AddPreference(new PreferenceProperty<bool>(nameof(ShowDistribution), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			this.showComparisonCircles = AddPreference(new PreferenceProperty<bool>(nameof(ShowComparisonCircles), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			// AlphaLevel defaults to 0.01 and, unlike the sizes, is registered without limits.
			this.alphaLevel = AddPreference(new PreferenceProperty<double>(nameof(AlphaLevel), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 0.01));
			// Each BoxPlotPreferences instance gets its own FontInfo object as the default.
			this.fontInfo = AddPreference(new PreferenceProperty<FontInfo>(nameof(FontInfo), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new FontInfo()));
			// The sort measure starts as an empty string, and Measures and ReferencePoints below
			// start as empty arrays, so none of the three is null before a value is set.
			this.sortMeasure = AddPreference(new PreferenceProperty<string>(nameof(SortMeasure), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty));
			this.sortOrder = AddPreference(new PreferenceProperty<BoxPlotSortMode>(nameof(SortOrder), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, BoxPlotSortMode.Ascending));
			this.measures = AddPreference(new PreferenceProperty<string[]>(nameof(Measures), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new string[0]));
			this.referencePoints = AddPreference(new PreferenceProperty<BoxPlotPointPreference[]>(nameof(ReferencePoints), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new BoxPlotPointPreference[0]));
			this.useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>(nameof(UseSeparateColorForMarkedItems), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
		}

		/// <summary>The main category of these preferences</summary>
		public override string Category { [System.Diagnostics.DebuggerStepThrough] get { return "Visualizations"; } }

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { [System.Diagnostics.DebuggerStepThrough] get { return "BoxPlotPreferences"; } }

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

		public bool ShowGridlines
		{
			get { return this.showGridlines.Value; }
			set { this.showGridlines.Value = value; }
		}

		public float BoxWidth
		{
			get { return this.boxWidth.Value; }
			set { this.boxWidth.Value = value; }
		}

		public float MarkerSize
		{
			get { return this.markerSize.Value; }
			set { this.markerSize.Value = value; }
		}

		public bool Show95ConfidenceInterval
		{
			get { return this.show95ConfidenceInterval.Value; }
			set { this.show95ConfidenceInterval.Value = value; }
		}

		public bool ShowDistribution
		{
			get { return this.showDistribution.Value; }
			set { this.showDistribution.Value = value; }
		}

		public bool ShowComparisonCircles
		{
			get { return this.showComparisonCircles.Value; }
			set { this.showComparisonCircles.Value = value; }
		}

		public double AlphaLevel
		{
			get { return this.alphaLevel.Value; }
			set { this.alphaLevel.Value = value; }
		}

		/// <summary>
		/// The property shares its name with its type, so FontInfo can mean either inside this
		/// class; new FontInfo() in the constructor still resolves to the type, and nameof gives
		/// "FontInfo" both ways.
		/// </summary>
		public FontInfo FontInfo
		{
			get { return this.fontInfo.Value; }
			set { this.fontInfo.Value = value; }
		}

		/// <summary>Gets or sets the name of the measure the statistics table is sorted by.</summary>
		public string SortMeasure
		{
			get { return this.sortMeasure.Value; }
			set { this.sortMeasure.Value = value; }
		}

		public BoxPlotSortMode SortOrder
		{
			get { return this.sortOrder.Value; }
			set { this.sortOrder.Value = value; }
		}

		/// <summary>Gets or sets the names of the measures in the statistics table, in order.</summary>
		public IList<string> Measures
		{
			// The getter returns the stored array as an IList, so the list has a fixed size: Add,
			// Insert and Remove throw NotSupportedException, and a longer or shorter list must be
			// assigned through the setter.
			get { return this.measures.Value; }
			// ToArray copies the given list, so later changes to the caller's list do not reach
			// the stored value; a null list throws ArgumentNullException here.
			set { this.measures.Value = value.ToArray(); }
		}

		/// <summary>Gets or sets the reference points of new box plots, in order.</summary>
		public IList<BoxPlotPointPreference> ReferencePoints
		{
			get { return this.referencePoints.Value; }
			// As with Measures, the list is copied into a new array, and the list the getter
			// returns cannot grow or shrink.
			set { this.referencePoints.Value = value.ToArray(); }
		}

		public bool UseSeparateColorForMarkedItems
		{
			get { return this.useSeparateColorForMarkedItems.Value; }
			set { this.useSeparateColorForMarkedItems.Value = value; }
		}
	}
}
