using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations.DataRelationships
{
    /// <summary>
    /// Represents the selected (or default) settings in the Data Relationships tool.
    /// </summary>
    [PersistenceVersion(2, 1), DoNotUseOutsideAssembly]
    internal sealed class DataRelationshipsPreferences : PreferenceBase
    {
        /// <summary>
        /// Each list holds column names, not columns, so a restored choice only applies when
        /// columns with these names still exist.
        /// </summary>
        private readonly PreferenceProperty<List<string>> xColumnNames;
        private readonly PreferenceProperty<List<string>> yColumnNames;
        private readonly PreferenceProperty<ComparisonMethod> comparisonMethod;
        private readonly PreferenceProperty<string> sourceTableName;

        /// <summary>
        /// The version strings tag each stored value; the comparison method is at "2.0" while the
        /// others stay at "1.0".
        /// </summary>
        public DataRelationshipsPreferences() : base()
        {
            // Server scope with single-user usage keeps each user's last choices apart from other
            // users.
            this.xColumnNames = AddPreference<List<string>>(new PreferenceProperty<List<string>>(nameof(this.XColumnNames), "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser));
            this.yColumnNames = AddPreference<List<string>>(new PreferenceProperty<List<string>>(nameof(this.YColumnNames), "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser));
            this.comparisonMethod = AddPreference<ComparisonMethod>(new PreferenceProperty<ComparisonMethod>(nameof(this.ComparisonMethod), "2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser));
            this.sourceTableName = AddPreference<string>(new PreferenceProperty<string>(nameof(this.SourceTableName), "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser));
        }

        /// <summary>
        /// Gets the group that this preference is accessible under.
        /// </summary>
        public override string Category => "DataRelationships";

        /// <summary>
        /// Gets the sub group that this preference is accessible under.
        /// </summary>
        public override string SubCategory => "Settings";

        /// <summary>
        /// Whether or not a previous execution is available to be restored from the user settings.
        /// </summary>
        public bool HasValue => XColumnNames != null && YColumnNames != null && SourceTableName != null;

        /// <summary>
        /// Gets or set the X column names in the data relationships tool.
        /// </summary>
        internal List<string> XColumnNames
        {
            get => xColumnNames.Value;
            set => xColumnNames.Value = value;
        }

        /// <summary>
        /// Gets or set the Y column names in the data relationships tool.
        /// </summary>
        internal List<string> YColumnNames
        {
            get => yColumnNames.Value;
            set => yColumnNames.Value = value;
        }

        /// <summary>
        /// Gets or set the comparison method in the data relationships tool.
        /// </summary>
        internal ComparisonMethod ComparisonMethod
        {
            get => comparisonMethod.Value;
            set => comparisonMethod.Value = value;
        }

        /// <summary>
        /// Gets or set the source data table name last executed in the data relationships tool.
        /// </summary>
        internal string SourceTableName
        {
            get => sourceTableName.Value;
            set => sourceTableName.Value = value;
        }
    }
}
