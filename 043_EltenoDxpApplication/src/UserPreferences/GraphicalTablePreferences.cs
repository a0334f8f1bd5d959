using System.Drawing;

using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Represents preferences specific to Graphical Tables. 
	/// </summary>
	[PersistenceVersion(12, 0)]
	internal sealed class GraphicalTablePreferences : PreferenceBase, IHasDefaultTitlePreference
	{
		#region Private fields
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<MiniatureVisualizationType> initialColumn;
		private readonly PreferenceProperty<bool> showHeaderRow;
		private readonly PreferenceProperty<bool> showRowHeaderName;
		private readonly PreferenceProperty<bool> showOnlyNFirstRows;
		private readonly PreferenceProperty<int> firstRowsCount;
		private readonly PreferenceProperty<bool> showCellBorders;
		private readonly PreferenceProperty<int> contentRowHeight;
		private readonly PreferenceProperty<FontInfo> font;
		private readonly PreferenceProperty<FontInfo> headerFont;
		private readonly PreferenceProperty<FontInfo> sectionHeaderFont;
		private readonly PreferenceProperty<Color> sparklineColor;
		private readonly PreferenceProperty<Color> bulletGraphValueColor;
		private readonly PreferenceProperty<Color> bulletGraphComparativeValueColor;
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
		private readonly PreferenceProperty<string> defaultTitle;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicalTablePreferences"/> class.
		/// </summary>
		public GraphicalTablePreferences()
		{
			// Every setting here is kept on the server for a single user.
			this.legendVisible = AddPreference(
					new PreferenceProperty<bool>(
						"LegendVisible",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						// Legend enabled by default
						true));

			this.initialColumn = AddPreference(
					new PreferenceProperty<MiniatureVisualizationType>(
						"InitialColumn",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						// First column displays sparkline by default
						MiniatureVisualizationType.Sparkline));

			this.showHeaderRow = AddPreference(
					new PreferenceProperty<bool>(
						"ShowHeaderRow",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						// Header Row visible by default
						true));

			this.showRowHeaderName = AddPreference(
					new PreferenceProperty<bool>(
						"ShowRowHeaderName",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						// Row Header Name visible by default
						true));

			this.showOnlyNFirstRows = AddPreference(
					new PreferenceProperty<bool>(
						"ShowOnlyNFirstRows",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						// Show only N First Rows disabled by default
						false));

			// The preference name stays "NFirstRows" while the field is firstRowsCount; the stored
			// name is what persisted files use.
			this.firstRowsCount = AddPreference(
					new PreferenceProperty<int>(
						"NFirstRows",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						// Show only first 5 rows when ShowOnlyNFirstRows is enabled
						5));

			this.showCellBorders = AddPreference(
					new PreferenceProperty<bool>(
						"ShowCellBorders",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						// Cell borders enabled by default
						true));

			// No range is given, unlike the KPI chart integers, so any int value is accepted here.
			this.contentRowHeight = AddPreference(
					new PreferenceProperty<int>(
						"ContentRowHeight",
						"1.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						6));

			// The fonts are at version "2.0" while most settings are "1.0"; the version string
			// travels with each stored value.
			this.font = AddPreference(
					new PreferenceProperty<FontInfo>(
						"Font",
						"2.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						default(FontInfo)));

			// default(FontInfo) leaves the header font unset rather than naming a specific font.
			this.headerFont = AddPreference(
					new PreferenceProperty<FontInfo>(
						"HeaderFont",
						"2.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						default(FontInfo)));

			this.sectionHeaderFont = AddPreference(
					new PreferenceProperty<FontInfo>(
						"SectionHeaderFont",
						"2.0",
						PreferencePersistenceScope.Server,
						PreferenceUsage.SingleUser,
						default(FontInfo)));

			// Color.Empty leaves the sparkline and bullet graph colours unset rather than choosing
			// a fixed colour.
			this.sparklineColor = AddPreference(
					new PreferenceProperty<Color>(
						"SparklineColor", 
						"1.0", 
						PreferencePersistenceScope.Server, 
						PreferenceUsage.SingleUser, 
						Color.Empty));

			this.bulletGraphValueColor = AddPreference(
					new PreferenceProperty<Color>(
						"BulletGraphValueColor", 
						"1.0", 
						PreferencePersistenceScope.Server, 
						PreferenceUsage.SingleUser, 
						Color.Empty));

			this.bulletGraphComparativeValueColor = AddPreference(
					new PreferenceProperty<Color>(
						"BulletGraphComparativeValueColor", 
						"1.0", 
						PreferencePersistenceScope.Server, 
						PreferenceUsage.SingleUser, 
						Color.Empty));

			// Off by default, so marked items keep the normal colouring.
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
		/// Implements IHasDefaultTitlePreference, which lets callers read the default title without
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
		/// Indicates what visualization type the initial column should display.
		/// </summary>
		public MiniatureVisualizationType InitialColumn
		{
			get { return this.initialColumn.Value; }
			set { this.initialColumn.Value = value; }
		}

		/// <summary>
		/// Indicates whether header row should be visible or not.
		/// </summary>
		public bool ShowHeaderRow
		{
			get { return this.showHeaderRow.Value; }
			set { this.showHeaderRow.Value = value; }
		}

		/// <summary>
		/// Indicates whether row header name should be visible or not.
		/// </summary>
		public bool ShowRowHeaderName
		{
			get { return this.showRowHeaderName.Value; }
			set { this.showRowHeaderName.Value = value; }
		}

		/// <summary>
		/// Indicates whether only top N rows should be visible or not.
		/// </summary>
		public bool ShowOnlyNFirstRows
		{
			get { return this.showOnlyNFirstRows.Value; }
			set { this.showOnlyNFirstRows.Value = value; }
		}

		/// <summary>
		/// Indicates how many top rows should be visible.
		/// </summary>
		public int NFirstRows
		{
			get { return this.firstRowsCount.Value; }
			set { this.firstRowsCount.Value = value; }
		}

		/// <summary>
		/// Indicates whether cell borders should be visible or not.
		/// </summary>
		public bool ShowCellBorders
		{
			get { return this.showCellBorders.Value; }
			set { this.showCellBorders.Value = value; }
		}

		/// <summary>
		/// Height of the content rows in the visuals. 
		/// </summary>
		public int ContentRowHeight
		{
			get { return this.contentRowHeight.Value; }
			set { this.contentRowHeight.Value = value; }
		}

		/// <summary>
		/// Font of the visual;
		/// </summary>
		public FontInfo FontInfo
		{
			get { return this.font.Value; }
			set { this.font.Value = value; }
		}

		/// <summary>
		/// Font of the header section
		/// </summary>
		public FontInfo HeaderFontInfo
		{
			get { return this.headerFont.Value; }
			set { this.headerFont.Value = value; }
		}

		/// <summary>
		/// Font of the section header
		/// </summary>
		public FontInfo SectionHeaderFontInfo
		{
			get { return this.sectionHeaderFont.Value; }
			set { this.sectionHeaderFont.Value = value; }
		}

		/// <summary>
		/// Sparkline color.
		/// </summary>
		public Color SparklineColor
		{
			get { return this.sparklineColor.Value; }
			set { this.sparklineColor.Value = value; }
		}

		/// <summary>
		/// BulletGraph value color.
		/// </summary>
		public Color BulletGraphValueColor
		{
			get { return this.bulletGraphValueColor.Value; }
			set { this.bulletGraphValueColor.Value = value; }
		}

		/// <summary>
		/// BulletGraph comparative value color.
		/// </summary>
		public Color BulletGraphComparativeValueColor
		{
			get { return this.bulletGraphComparativeValueColor.Value; }
			set { this.bulletGraphComparativeValueColor.Value = value; }
		}

		/// <summary>
		/// Gets the category of the preference object that will be used as the root of this preference in the preference editor view.
		/// </summary>
		public override string Category => "GraphicalTable";

		/// <summary>
		/// Gets the subcategory of the preference object that will be used as the subnode of this preference in the preference editor view.
		/// </summary>
		public override string SubCategory => "GraphicalTablePreferences";

		#endregion Properties
	}
}
