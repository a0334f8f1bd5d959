/*
 * Defines the persisted settings for a summary table: gridlines, cell and header fonts, legend
 * visibility, export permission, automatic addition of new columns and a default title. Each
 * setting is a PreferenceProperty created and registered with AddPreference in the constructor,
 * and each public property reads or writes that object's Value. Only the export setting adds
 * logic, consulting the license manager on every read.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(2, 0)]
    internal sealed class SummaryTablePreferences : PreferenceBase, IHasDefaultTitlePreference
    {
        private readonly PreferenceProperty<bool> showGridlines;
        private readonly PreferenceProperty<FontInfo> font;
        private readonly PreferenceProperty<FontInfo> headerFont;
        private readonly PreferenceProperty<bool> legendVisible;
        private readonly PreferenceProperty<bool> exportSummaryTableData;
        private readonly PreferenceProperty<bool> autoAddNewColumns;
        private readonly PreferenceProperty<string> defaultTitle;

        public SummaryTablePreferences()
        {
            showGridlines = AddPreference(new PreferenceProperty<bool>(nameof(ShowGridlines), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            // The stored names "Font" and "HeaderFont" are literals rather than nameof because the
            // public properties are called FontInfo and HeaderFontInfo, so renaming those
            // properties does not alter these names.
            font = AddPreference(new PreferenceProperty<FontInfo>("Font", "2.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly));
            headerFont = AddPreference(new PreferenceProperty<FontInfo>("HeaderFont", "2.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly));
            legendVisible = AddPreference(new PreferenceProperty<bool>(nameof(LegendVisible), "2.1",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            exportSummaryTableData = AddPreference(new PreferenceProperty<bool>(nameof(ExportSummaryTableData), "2.2.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            autoAddNewColumns = AddPreference(new PreferenceProperty<bool>(nameof(AutoAddNewColumns), "4.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            // The default is the literal text ${AutoTitle}; DefaultTitle returns it unchanged,
            // with no expansion here.
            defaultTitle = AddPreference(new PreferenceProperty<string>(nameof(DefaultTitle), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly,
                defaultValue: "${AutoTitle}"));
        }

        public string DefaultTitle
        {
            get { return defaultTitle.Value; }
            set { defaultTitle.Value = value; }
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

        public bool AutoAddNewColumns
        {
            get { return autoAddNewColumns.Value; }
            set { autoAddNewColumns.Value = value; }
        }

        public override string Category { get { return "SummaryTable"; } }

        /// <summary>
        /// SubCategory comes from nameof, so renaming the class changes the returned string.
        /// </summary>
        public override string SubCategory { get { return nameof(SummaryTablePreferences); } }

        /// <summary>
        /// Gets or sets a value indicating whether the summary table can be exported to excel or not.
        /// </summary>
        public bool ExportSummaryTableData
        {
            get
            {
                var it = AnalysisServices.GetService<LicenseManager>();
                // With the Exportability feature licensed, the ordinary Value is returned. Without
                // it, any user value is ignored: the group value wins if one exists, else the
                // default true. Example: unlicensed, no group value, user set false gives true.
                // The setter writes Value regardless of license, so the user's choice shows again
                // once the feature is enabled.
                return it.IsEnabled(LicensedFeatures.Exportability) ? exportSummaryTableData.Value : exportSummaryTableData.HasGroupValue ? (bool)exportSummaryTableData.GroupValue : (bool)exportSummaryTableData.DefaultValue;
            }
            set { exportSummaryTableData.Value = value; }
        }
    }
}
