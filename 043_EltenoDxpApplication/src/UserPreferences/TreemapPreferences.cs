/*
 * Defines persisted settings for a treemap visual: legend, hierarchy headers and leaf labels,
 * their two fonts, a separate color for marked items, and a default title. Each setting is a
 * PreferenceProperty created once and registered through AddPreference in the constructor, and
 * each public property reads or writes its Value with no further logic. Unlike the table
 * preferences there is no license-dependent getter.
 */
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(12, 0)]
    internal sealed class TreemapPreferences : PreferenceBase, IHasDefaultTitlePreference
    {
        /// <summary>
        /// Each field keeps the object AddPreference returned, so reads and writes go through the
        /// same instance that was registered.
        /// </summary>
        private readonly PreferenceProperty<bool> legendVisible;
        private readonly PreferenceProperty<bool> showHierarchyHeaders;
        private readonly PreferenceProperty<bool> showLabels;
        private readonly PreferenceProperty<FontInfo> hierarchyHeaderFont;
        private readonly PreferenceProperty<FontInfo> labelFont;
        private readonly PreferenceProperty<bool> useSeparateColorForMarkedItems;
        private readonly PreferenceProperty<string> defaultTitle;

        public TreemapPreferences()
        {
            // Legend, headers and labels all default to true, so all three are shown unless a
            // stored value says otherwise.
            legendVisible = AddPreference(new PreferenceProperty<bool>(nameof(LegendVisible), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            showHierarchyHeaders = AddPreference(new PreferenceProperty<bool>(nameof(ShowHierarchyHeaders), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            showLabels = AddPreference(new PreferenceProperty<bool>(nameof(ShowLabels), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: true));
            // The fonts are stored under the literal names "HierarchyHeaderFont" and "LabelFont"
            // while exposed as HierarchyHeaderFontInfo and LabelFontInfo, so renaming the public
            // properties does not change the stored names; no default value is supplied.
            hierarchyHeaderFont = AddPreference(new PreferenceProperty<FontInfo>("HierarchyHeaderFont", "2.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly));
            labelFont = AddPreference(new PreferenceProperty<FontInfo>("LabelFont", "2.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly));
            // Defaults to false, unlike TablePreferences, where the same setting defaults to true.
            useSeparateColorForMarkedItems = AddPreference(new PreferenceProperty<bool>(nameof(UseSeparateColorForMarkedItems), "5.5.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly, defaultValue: false));
            // The default title is the literal ${AutoTitle}, returned as is by DefaultTitle.
            defaultTitle = AddPreference(new PreferenceProperty<string>(nameof(DefaultTitle), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.UserOnly,
                defaultValue: "${AutoTitle}"));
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

        /// <summary>
        /// Gets or sets a value indicating if the legend should be visible or not.
        /// </summary>
        public bool LegendVisible
        {
            get { return legendVisible.Value; }
            set { legendVisible.Value = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether hierarchy headers should be visible.
        /// </summary>
        public bool ShowHierarchyHeaders
        {
            get { return showHierarchyHeaders.Value; }
            set { showHierarchyHeaders.Value = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether hierarchy labels (small leaf labels) should be visible.
        /// </summary>
        public bool ShowLabels
        {
            get { return showLabels.Value; }
            set { showLabels.Value = value; }
        }

        public FontInfo HierarchyHeaderFontInfo
        {
            get { return hierarchyHeaderFont.Value; }
            set { hierarchyHeaderFont.Value = value; }
        }

        public FontInfo LabelFontInfo
        {
            get { return labelFont.Value; }
            set { labelFont.Value = value; }
        }

        /// <summary>
        /// Category is fixed as "Treemap" and SubCategory comes from nameof, so renaming the class
        /// changes SubCategory's value.
        /// </summary>
        public override string Category { get { return "Treemap"; } }

        public override string SubCategory { get { return nameof(TreemapPreferences); } }
    }
}
