/*
 * Defines the persisted settings for a table visual: header and data row heights, frozen column
 * count, gridlines, fonts, legend, export permission, automatic new columns, a separate color for
 * marked items and a default title. The constructor creates one PreferenceProperty per setting and
 * registers it with AddPreference; every public property passes straight through to that object's
 * Value except ExportTableData, which checks the license on each read. The members mirror
 * SummaryTablePreferences, but some defaults differ: gridlines and automatic new columns start off
 * here.
 */
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(12, 0)]
    internal sealed class TablePreferences : PreferenceBase, IHasDefaultTitlePreference
    {
        private readonly PreferenceProperty<int> headerRowHeight;
        private readonly PreferenceProperty<int> dataRowHeight;
        private readonly PreferenceProperty<int> frozenColumns;
        private readonly PreferenceProperty<bool> showGridlines;
        private readonly PreferenceProperty<FontInfo> font;
        private readonly PreferenceProperty<FontInfo> headerFont;
        private readonly PreferenceProperty<bool> legendVisible;
        private readonly PreferenceProperty<bool> exportTableData;
        private readonly PreferenceProperty<bool> autoAddNewColumns;
        private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
        private readonly PreferenceProperty<string> defaultTitle;

        public TablePreferences()
        {
            // The integer settings pass three trailing numbers to the PreferenceProperty
            // constructor: 1, 1 and 20 for both row heights and 0, 0 and 100 for frozen columns.
            // The setters below do no checking of their own, so any limits on these values are
            // applied by PreferenceProperty.
            headerRowHeight = AddPreference(new PreferenceProperty<int>(nameof(HeaderRowHeight), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, 1, 1, 20));
            dataRowHeight = AddPreference(new PreferenceProperty<int>(nameof(DataRowHeight), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, 1, 1, 20));
            frozenColumns = AddPreference(new PreferenceProperty<int>(nameof(FrozenColumns), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, 0, 0, 100));
            // Gridlines default to false here, while SummaryTablePreferences defaults them to
            // true.
            showGridlines = AddPreference(new PreferenceProperty<bool>(nameof(ShowGridlines), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: false));
            // Stored under the literal names "Font" and "HeaderFont" while exposed as FontInfo and
            // HeaderFontInfo, so renaming the public properties does not alter the stored names;
            // no default value is passed.
            font = AddPreference(new PreferenceProperty<FontInfo>("Font", "2.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly));
            headerFont = AddPreference(new PreferenceProperty<FontInfo>("HeaderFont", "2.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly));
            legendVisible = AddPreference(new PreferenceProperty<bool>(nameof(LegendVisible), "2.1",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            exportTableData = AddPreference(new PreferenceProperty<bool>(nameof(ExportTableData), "2.2.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            autoAddNewColumns = AddPreference(new PreferenceProperty<bool>(nameof(AutoAddNewColumns), "4.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: false));
            // Defaults to true here; TreemapPreferences registers the same name with a default of
            // false.
            useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>(nameof(UseSeparateColorForMarkedItems), "5.5.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            // ${AutoTitle} is stored and returned by DefaultTitle as literal text.
            defaultTitle = AddPreference(new PreferenceProperty<string>(nameof(DefaultTitle), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: "${AutoTitle}"));
        }

        public string DefaultTitle
        {
            get { return defaultTitle.Value; }
            set { defaultTitle.Value = value; }
        }

        public bool UseSeparateColorForMarkedItems
        {
            get { return useSeparateColorForMarkedItems.Value; }
            set { useSeparateColorForMarkedItems.Value = value; }
        }

        public int HeaderRowHeight
        {
            get { return headerRowHeight.Value; }
            set { headerRowHeight.Value = value; }
        }

        public int DataRowHeight
        {
            get { return dataRowHeight.Value; }
            set { dataRowHeight.Value = value; }
        }

        /// <summary>
        /// The count is returned as stored; nothing here relates it to the table's actual number of
        /// columns.
        /// </summary>
        public int FrozenColumns
        {
            get { return frozenColumns.Value; }
            set { frozenColumns.Value = value; }
        }

        public bool ShowGridlines
        {
            get { return showGridlines.Value; }
            set { showGridlines.Value = value; }
        }

        public FontInfo FontInfo
        {
            get { return font.Value; }
            set { font.Value = value; }
        }

        public FontInfo HeaderFontInfo
        {
            get { return headerFont.Value; }
            set { headerFont.Value = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the legend should be visible or not.
        /// </summary>
        public bool LegendVisible
        {
            get { return legendVisible.Value; }
            set { legendVisible.Value = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the table can be exported to excel or not.
        /// </summary>
        public bool ExportTableData
        {
            get
            {
                var it = Framework.ApplicationModel.AnalysisServices.GetService<LicenseManager>();
                // Same license gate as in SummaryTablePreferences: licensed, the ordinary Value;
                // unlicensed, the group value if present, else the default true, ignoring any user
                // value. Example: unlicensed, group value false, user value true gives false.
                // Writes go through regardless of license.
                return it.IsEnabled(LicensedFeatures.Exportability) ? exportTableData.Value : exportTableData.HasGroupValue ? (bool)exportTableData.GroupValue : (bool)exportTableData.DefaultValue;
            }
            set { exportTableData.Value = value; }
        }

        public bool AutoAddNewColumns
        {
            get { return autoAddNewColumns.Value; }
            set { autoAddNewColumns.Value = value; }
        }

        public override string Category { get { return "Table"; } }

        public override string SubCategory { get { return nameof(TablePreferences); } }
    }
}
