/*
 * Holds per-user, server-scoped defaults for cross tables: grand totals, gridlines, three fonts,
 * the legend, data export, subtotal placement, the colour of marked items, empty-cell text and the
 * default title. The constructor registers each PreferenceProperty through AddPreference, and most
 * properties only read or write its Value. The export setting is the exception. Its getter asks
 * the LicenseManager from AnalysisServices whether exporting is licensed, and if it is not, the
 * user's own value is ignored.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(12, 0)]
    internal sealed class CrossTablePreferences : PreferenceBase, IHasDefaultTitlePreference
    {


        #region Private fields

        private readonly PreferenceProperty<bool> showColumnGrandTotals;

        private readonly PreferenceProperty<bool> showRowGrandTotals;


		private readonly PreferenceProperty<bool> showGridlines;

		private readonly PreferenceProperty<FontInfo> font;
		private readonly PreferenceProperty<FontInfo> headerFont;
		private readonly PreferenceProperty<FontInfo> totalsFont;
		private readonly PreferenceProperty<bool> legendVisible;
		private readonly PreferenceProperty<bool> exportCrossTableData;
		private readonly PreferenceProperty<CrossTableSubtotalsLayout> subtotalsLayout;

		private readonly PreferenceProperty<string> defaultTitle; 
		private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;

		private readonly PreferenceProperty<string> emptyCellText;
		private readonly PreferenceProperty<bool> blankEmptyCellText;

		#endregion
		#region .Constructors

		public CrossTablePreferences()
		{
			
			this.showColumnGrandTotals = AddPreference(new PreferenceProperty<bool>(nameof(ShowColumnGrandTotals), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
			this.showRowGrandTotals = AddPreference(new PreferenceProperty<bool>(nameof(ShowRowGrandTotals), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));

			this.showGridlines = AddPreference(new PreferenceProperty<bool>(nameof(ShowGridlines), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

			// The three fonts start as FontInfo.Null and are registered under literal names. Their
			// stored names therefore differ from the property names FontInfo, HeaderFontInfo and
			// TotalsFontInfo and do not follow renames.
			this.font = AddPreference(new PreferenceProperty<FontInfo>(@"Font", @"2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, FontInfo.Null));
			this.headerFont = AddPreference(new PreferenceProperty<FontInfo>(@"HeaderFont", @"2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, FontInfo.Null));
			this.totalsFont = AddPreference(new PreferenceProperty<FontInfo>(@"TotalsFont", @"2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, FontInfo.Null));
			this.legendVisible = AddPreference(new PreferenceProperty<bool>(nameof(LegendVisible), @"2.1", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

			this.exportCrossTableData = AddPreference(new PreferenceProperty<bool>(nameof(ExportCrossTableData), @"2.2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			// Subtotals default to CrossTableSubtotalsLayout.After.
			this.subtotalsLayout = AddPreference(new PreferenceProperty<CrossTableSubtotalsLayout>(nameof(SubtotalsLayout), @"3.3.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, CrossTableSubtotalsLayout.After));

			this.useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>(nameof(UseSeparateColorForMarkedItems), @"5.5.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));

			// Empty cells default to the text "-", and BlankEmptyCellText defaults to false. The
			// two are stored separately, and this class does not combine them.
			this.emptyCellText = AddPreference(new PreferenceProperty<string>(nameof(EmptyCellText), @"7.7.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "-"));
			this.blankEmptyCellText = AddPreference(new PreferenceProperty<bool>(nameof(BlankEmptyCellText), @"7.7.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, false));
		    // Defaults to the literal "${AutoTitle}", the same default the combination chart uses.
		    // The property returns it unexpanded.
		    this.defaultTitle = AddPreference(new PreferenceProperty<string>(nameof(DefaultTitle), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, "${AutoTitle}"));
		}

		#endregion

		#region Public properties

		public string DefaultTitle
		{
			get { return this.defaultTitle.Value; }

			set { this.defaultTitle.Value = value; }
		}

		public string EmptyCellText
		{
			get { return this.emptyCellText.Value; }
			set { this.emptyCellText.Value = value; }
		}

		public bool BlankEmptyCellText
		{
			get { return this.blankEmptyCellText.Value; }
			set { this.blankEmptyCellText.Value = value; }
		}
		public bool UseSeparateColorForMarkedItems
		{
			get { return this.useSeparateColorForMarkedItems.Value; }
			set { this.useSeparateColorForMarkedItems.Value = value; }
		}

		public bool ShowColumnGrandTotals
		{
			get { return this.showColumnGrandTotals.Value; }
			set { this.showColumnGrandTotals.Value = value; }
		}

		public bool ShowRowGrandTotals
		{
			get { return this.showRowGrandTotals.Value; }
			set { this.showRowGrandTotals.Value = value; }
		}
		
		public bool ShowGridlines
		{
			get { return this.showGridlines.Value; }
			set { this.showGridlines.Value = value; }
		}

		public FontInfo FontInfo
		{
			get { return this.font.Value; }
			set { this.font.Value = value; }
		}

		public FontInfo HeaderFontInfo
		{
			get { return this.headerFont.Value; }
			set { this.headerFont.Value = value; }
		}

		public FontInfo TotalsFontInfo
		{
			get{ return this.totalsFont.Value; }
			set { this.totalsFont.Value = value; }
		}

		public CrossTableSubtotalsLayout SubtotalsLayout
		{
			get { return this.subtotalsLayout.Value; }
			set { this.subtotalsLayout.Value = value; }
		}
		#endregion
		public override string Category => "CrossTable";

		/// <summary>
		/// nameof gives "CrossTablePreferences", so renaming the class changes this subcategory.
		/// </summary>
		public override string SubCategory => nameof(CrossTablePreferences);

		public bool LegendVisible
		{
			get { return this.legendVisible.Value; }
			set { this.legendVisible.Value = value; }
		}

		/// <summary>
		/// When the Exportability feature is licensed, the getter returns the user's value.
		/// Otherwise it returns a group value if one exists, and failing that the registered
		/// default of true. For example, if exporting is unlicensed, the user chose false and there
		/// is no group value, the getter returns true. The setter stores the user's value whatever
		/// the license state, and that value is returned once the feature is enabled.
		/// </summary>
		public bool ExportCrossTableData
		{
			get
			{
				// The service is looked up on every read, so a change in licensing shows up on the
				// next access.
				var licenseManager = AnalysisServices.GetService<LicenseManager>();
				if (licenseManager.IsEnabled(LicensedFeatures.Exportability))
				{
					return this.exportCrossTableData.Value;
				}
				// Reached only when exporting is unlicensed. GroupValue and DefaultValue are read
				// untyped and cast to bool.
				if (this.exportCrossTableData.HasGroupValue)
				{
					return (bool)this.exportCrossTableData.GroupValue;
				}

				return (bool)this.exportCrossTableData.DefaultValue;
			}
			set { this.exportCrossTableData.Value = value; }
		}
	}
}
