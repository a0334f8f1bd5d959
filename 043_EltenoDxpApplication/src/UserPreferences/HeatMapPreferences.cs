using System.Drawing;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Represents preferences specific to Heat Maps. 
	/// </summary>
	[PersistenceVersion(12, 0)]
	internal sealed class HeatMapPreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		#region Private fields
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<bool> coloringPerColumn;
		private readonly PreferenceProperty<Color> pruneLineColor;
		private readonly PreferenceProperty<Color> pruneColorA;
		private readonly PreferenceProperty<Color> pruneColorB;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
		private readonly PreferenceProperty<string> defaultTitle;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="HeatMapPreferences"/> class.
		/// </summary>
		public HeatMapPreferences()
		{
			this.legendVisible = AddPreference(
					new PreferenceProperty<bool>(
						"LegendVisible",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						// Legend enabled by default
						true));

			// True means colour scales are set per column rather than over the whole table.
			this.coloringPerColumn = AddPreference(
					new PreferenceProperty<bool>(
						"ColoringPerColumn",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						// Color per column in heat map by default
						true));

			// Prune colours are at version "2.0"; the three-argument FromArgb gives fully opaque
			// colours.
			this.pruneLineColor = AddPreference(
					new PreferenceProperty<Color>(
						"PruneLineColor",
						"2.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						Color.FromArgb(255, 51, 228)));

			// PruneColorA and PruneColorB alternate between odd and even dimensions, so they
			// should stay distinguishable.
			this.pruneColorA = AddPreference(
					new PreferenceProperty<Color>(
						"PruneColorA",
						"2.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						Color.FromArgb(51, 177, 255)));

			this.pruneColorB = AddPreference(
					new PreferenceProperty<Color>(
						"PruneColorB",
						"2.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						Color.FromArgb(51, 255, 139)));

			// Version "5.5.0" differs from the other "1.0" entries; the string is stored with each
			// value.
			this.useSeparateColorForMarkedItems = AddPreference(
			    new PreferenceProperty<bool>(
			        "UseSeparateColorForMarkedItems",
			        "5.5.0",
			        PreferencePersistenceScope.Server,
			        PreferenceUsage.SingleUser,
			        false));

			// "${AutoTitle}" is kept as a placeholder string, not a literal title for new visuals.
			this.defaultTitle = AddPreference(
				new PreferenceProperty<string>(
					"DefaultTitle",
					"1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.SingleUser,
					"${AutoTitle}"));
		}
		#endregion

		#region Properties

		/// <summary>
		/// Implements IHasDefaultTitlePreference so callers can read the default title without
		/// knowing the visual type.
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
		/// Indicates whether legend is visible or not.
		/// </summary>
		public bool LegendVisible
		{
			get { return this.legendVisible.Value; }
			set { this.legendVisible.Value = value; }
		}

		/// <summary>
		/// Indicates whether coloring is present per column or for an entire table.
		/// </summary>
		public bool ColoringPerColumn
		{
			get { return this.coloringPerColumn.Value; }
			set { this.coloringPerColumn.Value = value; }
		}

		/// <summary>
		/// Indicates the color used for prune line.
		/// </summary>
		public Color PruneLineColor
		{
			get { return this.pruneLineColor.Value; }
			set { this.pruneLineColor.Value = value; }
		}

		/// <summary>
		/// Indicates the color which is mapped to odd dimensions.
		/// </summary>
		public Color PruneColorA
		{
			get { return this.pruneColorA.Value; }
			set { this.pruneColorA.Value = value; }
		}

		/// <summary>
		/// Indicates the color which is mapped to even dimensions.
		/// </summary>
		public Color PruneColorB
		{
			get { return this.pruneColorB.Value; }
			set { this.pruneColorB.Value = value; }
		}

		/// <summary>
		/// Gets the category of the preference object that will be used as the root of this preference in the preference editor view.
		/// </summary>
		public override string Category => "HeatMap";

		/// <summary>
		/// Gets the subcategory of the preference object that will be used as the subnode of this preference in the preference editor view.
		/// </summary>
		public override string SubCategory => "HeatMapPreferences";

		#endregion Properties
	}
}
