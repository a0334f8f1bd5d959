/*
 * Stores the most recently used hierarchical clustering choices as preferences held on the server
 * for a single user. The choices are a data table name, a list of measures, dendrogram flags, and
 * a matching set of row-side and column-side clustering, empty-value and normalization options.
 * The constructor registers each of the twenty PreferenceProperty fields through AddPreference,
 * giving each a name, the version string "1.0" and a default, and keeps the returned property in a
 * readonly field. Every public property reads and writes its field's Value directly, with no
 * checks of its own. Category and SubCategory return fixed strings for the base class.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Computations.Clustering
{
    [PersistenceVersion(6, 0)]
    internal class RecentlyUsedHierarchicalClusteringSettings : PreferenceBase
    {
        /// <summary>
        /// Name of the table the settings were last used with; starts as string.Empty until a name
        /// is stored.
        /// </summary>
        private readonly PreferenceProperty<string> dataTableName;

        /// <summary>
        /// Measure names; each instance gets its own empty List&lt;string&gt; as the default, built
        /// in the constructor.
        /// </summary>
        private readonly PreferenceProperty<IList<string>> measures;

        /// <summary>
        /// Row dendrogram flag, true by default; independent of the column flag below.
        /// </summary>
        private readonly PreferenceProperty<bool> showRowDendrogram;

        private readonly PreferenceProperty<bool> showColumnDendrogram;

        /// <summary>
        /// Row-side distance measure; the row and column sides each have their own field for every
        /// clustering option, so changing one axis never touches the other.
        /// </summary>
        private readonly PreferenceProperty<HierarchicalClusteringSimilarityDistanceMeasure> rowClusteringSimilarityDistanceMeasure;

        /// <summary>
        /// Row-side clustering method, UPGMA by default.
        /// </summary>
        private readonly PreferenceProperty<HierarchicalClusteringMethod> rowClusteringMethod;

        /// <summary>
        /// Row-side ordering weight, AverageValue by default.
        /// </summary>
        private readonly PreferenceProperty<HierarchicalClusteringOrderingWeight> rowClusteringOrderingWeight;

        /// <summary>
        /// Row-side choice of how empty values are replaced, using the nested enum; Constant by
        /// default.
        /// </summary>
        private readonly PreferenceProperty<RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType> rowEmptyValueReplacement;

        /// <summary>
        /// Column-side counterparts of the row fields above, with the same defaults.
        /// </summary>
        private readonly PreferenceProperty<HierarchicalClusteringSimilarityDistanceMeasure> columnClusteringSimilarityDistanceMeasure;

        private readonly PreferenceProperty<HierarchicalClusteringMethod> columnClusteringMethod;

        private readonly PreferenceProperty<HierarchicalClusteringOrderingWeight> columnClusteringOrderingWeight;

        private readonly PreferenceProperty<RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType> columnEmptyValueReplacement;

        /// <summary>
        /// Constant for row-side empty values, 0.0 by default; stored separately from the
        /// replacement type, so it keeps its value when another type is chosen.
        /// </summary>
        private readonly PreferenceProperty<double> rowEmptyValueReplacementConstant;

        /// <summary>
        /// Column-side replacement constant, also 0.0 by default.
        /// </summary>
        private readonly PreferenceProperty<double> columnEmptyValueReplacementConstant;

        /// <summary>
        /// Row normalization method, Mean by default; whether it is enabled is held in its own flag
        /// field.
        /// </summary>
        private readonly PreferenceProperty<NormalizationMethods> rowNormalizationMethod;

        /// <summary>
        /// Enable flag for row normalization, true by default; turning it off leaves
        /// RowNormalizationMethod as it was.
        /// </summary>
        private readonly PreferenceProperty<bool> rowNormalizationMethodEnabled;

        private readonly PreferenceProperty<NormalizationMethods> columnNormalizationMethod;

        private readonly PreferenceProperty<bool> columnNormalizationMethodEnabled;

        /// <summary>
        /// Row normalization percentage, 100.0 by default; no range is enforced in this class.
        /// </summary>
        private readonly PreferenceProperty<double> rowNormalizationPercentage;

        private readonly PreferenceProperty<double> columnNormalizationPercentage;

        /// <summary>
        /// Fixed category string returned for every instance.
        /// </summary>
        public override string Category
        {
            get
            {
                return "HierarchicalClustering";
            }
        }

        /// <summary>
        /// Fixed subcategory string returned for every instance; it repeats the class name as a
        /// literal, so renaming the class does not change it.
        /// </summary>
        public override string SubCategory
        {
            get
            {
                return "RecentlyUsedHierarchicalClusteringSettings";
            }
        }

        /// <summary>
        /// Pass-through to the preference value; a null or empty name is stored as given.
        /// </summary>
        public string DataTableName
        {
            get
            {
                return this.dataTableName.Value;
            }
            set
            {
                this.dataTableName.Value = value;
            }
        }

        /// <summary>
        /// The setter replaces the whole stored list with the one given; no null check is made
        /// here.
        /// </summary>
        public IList<string> Measures
        {
            get
            {
                return this.measures.Value;
            }
            set
            {
                this.measures.Value = value;
            }
        }

        public bool ShowRowDendrogram
        {
            get
            {
                return this.showRowDendrogram.Value;
            }
            set
            {
                this.showRowDendrogram.Value = value;
            }
        }

        /// <summary>
        /// Separate from RowNormalizationMethod, so switching normalization off and on again keeps
        /// the chosen method.
        /// </summary>
        public bool RowNormalizationMethodEnabled
        {
            get
            {
                return this.rowNormalizationMethodEnabled.Value;
            }
            set
            {
                this.rowNormalizationMethodEnabled.Value = value;
            }
        }

        /// <summary>
        /// Column counterpart of RowNormalizationMethodEnabled, also true by default.
        /// </summary>
        public bool ColumnNormalizationMethodEnabled
        {
            get
            {
                return this.columnNormalizationMethodEnabled.Value;
            }
            set
            {
                this.columnNormalizationMethodEnabled.Value = value;
            }
        }

        public bool ShowColumnDendrogram
        {
            get
            {
                return this.showColumnDendrogram.Value;
            }
            set
            {
                this.showColumnDendrogram.Value = value;
            }
        }

        public HierarchicalClusteringSimilarityDistanceMeasure RowClusteringSimilarityDistanceMeasure
        {
            get
            {
                return this.rowClusteringSimilarityDistanceMeasure.Value;
            }
            set
            {
                this.rowClusteringSimilarityDistanceMeasure.Value = value;
            }
        }

        public HierarchicalClusteringMethod RowClusteringMethod
        {
            get
            {
                return this.rowClusteringMethod.Value;
            }
            set
            {
                this.rowClusteringMethod.Value = value;
            }
        }

        public HierarchicalClusteringOrderingWeight RowClusteringOrderingWeight
        {
            get
            {
                return this.rowClusteringOrderingWeight.Value;
            }
            set
            {
                this.rowClusteringOrderingWeight.Value = value;
            }
        }

        public HierarchicalClusteringSimilarityDistanceMeasure ColumnClusteringSimilarityDistanceMeasure
        {
            get
            {
                return this.columnClusteringSimilarityDistanceMeasure.Value;
            }
            set
            {
                this.columnClusteringSimilarityDistanceMeasure.Value = value;
            }
        }

        public HierarchicalClusteringMethod ColumnClusteringMethod
        {
            get
            {
                return this.columnClusteringMethod.Value;
            }
            set
            {
                this.columnClusteringMethod.Value = value;
            }
        }

        public HierarchicalClusteringOrderingWeight ColumnClusteringOrderingWeight
        {
            get
            {
                return this.columnClusteringOrderingWeight.Value;
            }
            set
            {
                this.columnClusteringOrderingWeight.Value = value;
            }
        }

        /// <summary>
        /// Row-side empty-value replacement type; RowEmptyValueReplacementConstant is read and
        /// written through its own property whatever type is set here.
        /// </summary>
        public RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType RowEmptyValueReplacement
        {
            get
            {
                return this.rowEmptyValueReplacement.Value;
            }
            set
            {
                this.rowEmptyValueReplacement.Value = value;
            }
        }

        public RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType ColumnEmptyValueReplacement
        {
            get
            {
                return this.columnEmptyValueReplacement.Value;
            }
            set
            {
                this.columnEmptyValueReplacement.Value = value;
            }
        }

        /// <summary>
        /// Any double, including negative numbers, is stored as given.
        /// </summary>
        public double RowEmptyValueReplacementConstant
        {
            get
            {
                return this.rowEmptyValueReplacementConstant.Value;
            }
            set
            {
                this.rowEmptyValueReplacementConstant.Value = value;
            }
        }

        public double ColumnEmptyValueReplacementConstant
        {
            get
            {
                return this.columnEmptyValueReplacementConstant.Value;
            }
            set
            {
                this.columnEmptyValueReplacementConstant.Value = value;
            }
        }

        public NormalizationMethods RowNormalizationMethod
        {
            get
            {
                return this.rowNormalizationMethod.Value;
            }
            set
            {
                this.rowNormalizationMethod.Value = value;
            }
        }

        public NormalizationMethods ColumnNormalizationMethod
        {
            get
            {
                return this.columnNormalizationMethod.Value;
            }
            set
            {
                this.columnNormalizationMethod.Value = value;
            }
        }

        /// <summary>
        /// No range check: values above 100 or below 0 pass straight to the preference.
        /// </summary>
        public double RowNormalizationPercentage
        {
            get
            {
                return this.rowNormalizationPercentage.Value;
            }
            set
            {
                this.rowNormalizationPercentage.Value = value;
            }
        }

        public double ColumnNormalizationPercentage
        {
            get
            {
                return this.columnNormalizationPercentage.Value;
            }
            set
            {
                this.columnNormalizationPercentage.Value = value;
            }
        }

        /// <summary>
        /// Registers all twenty preferences with the same scope, usage and version string. Each
        /// field is readonly and assigned only here, so this is the sole place to add or change a
        /// setting's name or default.
        /// </summary>
        public RecentlyUsedHierarchicalClusteringSettings()
        {
            // Each name string repeats the public property's name by hand; renaming a C# property
            // does not change the string, so the two must be kept in step manually.
            this.dataTableName = base.AddPreference<string>(new PreferenceProperty<string>("DataTableName", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty));
            // A fresh list per constructor call, so two settings objects never start out sharing
            // one default list.
            this.measures = base.AddPreference<IList<string>>(new PreferenceProperty<IList<string>>("Measures", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<string>()));
            // Both dendrograms and both normalization steps start switched on.
            this.showRowDendrogram = base.AddPreference<bool>(new PreferenceProperty<bool>("ShowRowDendrogram", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
            this.showColumnDendrogram = base.AddPreference<bool>(new PreferenceProperty<bool>("ShowColumnDendrogram", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
            this.rowNormalizationMethodEnabled = base.AddPreference<bool>(new PreferenceProperty<bool>("RowNormalizationMethodEnabled", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
            this.columnNormalizationMethodEnabled = base.AddPreference<bool>(new PreferenceProperty<bool>("ColumnNormalizationMethodEnabled", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
            // Both axes default to Euclidean distance, UPGMA and AverageValue ordering weight.
            this.rowClusteringSimilarityDistanceMeasure = base.AddPreference<HierarchicalClusteringSimilarityDistanceMeasure>(new PreferenceProperty<HierarchicalClusteringSimilarityDistanceMeasure>("RowClusteringSimilarityDistanceMeasure", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, HierarchicalClusteringSimilarityDistanceMeasure.Euclidean));
            this.rowClusteringMethod = base.AddPreference<HierarchicalClusteringMethod>(new PreferenceProperty<HierarchicalClusteringMethod>("RowClusteringMethod", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, HierarchicalClusteringMethod.UPGMA));
            this.rowClusteringOrderingWeight = base.AddPreference<HierarchicalClusteringOrderingWeight>(new PreferenceProperty<HierarchicalClusteringOrderingWeight>("RowClusteringOrderingWeight", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, HierarchicalClusteringOrderingWeight.AverageValue));
            this.columnClusteringSimilarityDistanceMeasure = base.AddPreference<HierarchicalClusteringSimilarityDistanceMeasure>(new PreferenceProperty<HierarchicalClusteringSimilarityDistanceMeasure>("ColumnClusteringSimilarityDistanceMeasure", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, HierarchicalClusteringSimilarityDistanceMeasure.Euclidean));
            this.columnClusteringMethod = base.AddPreference<HierarchicalClusteringMethod>(new PreferenceProperty<HierarchicalClusteringMethod>("ColumnClusteringMethod", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, HierarchicalClusteringMethod.UPGMA));
            this.columnClusteringOrderingWeight = base.AddPreference<HierarchicalClusteringOrderingWeight>(new PreferenceProperty<HierarchicalClusteringOrderingWeight>("ColumnClusteringOrderingWeight", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, HierarchicalClusteringOrderingWeight.AverageValue));
            // Both axes default to replacing empty values with a constant, and that constant
            // defaults to 0.0.
            this.rowEmptyValueReplacement = base.AddPreference<RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType>(new PreferenceProperty<RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType>("RowEmptyValueReplacement", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.Constant));
            this.columnEmptyValueReplacement = base.AddPreference<RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType>(new PreferenceProperty<RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType>("ColumnEmptyValueReplacement", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.Constant));
            this.rowEmptyValueReplacementConstant = base.AddPreference<double>(new PreferenceProperty<double>("RowEmptyValueReplacementConstant", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 0.0));
            this.columnEmptyValueReplacementConstant = base.AddPreference<double>(new PreferenceProperty<double>("ColumnEmptyValueReplacementConstant", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 0.0));
            // Both axes default to Mean normalization at 100.0 percent.
            this.rowNormalizationMethod = base.AddPreference<NormalizationMethods>(new PreferenceProperty<NormalizationMethods>("RowNormalizationMethod", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, NormalizationMethods.Mean));
            this.columnNormalizationMethod = base.AddPreference<NormalizationMethods>(new PreferenceProperty<NormalizationMethods>("ColumnNormalizationMethod", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, NormalizationMethods.Mean));
            this.rowNormalizationPercentage = base.AddPreference<double>(new PreferenceProperty<double>("RowNormalizationPercentage", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 100.0));
            this.columnNormalizationPercentage = base.AddPreference<double>(new PreferenceProperty<double>("ColumnNormalizationPercentage", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 100.0));
        }

        /// <summary>
        /// Four ways to fill empty heat-map values. Members take the implicit values 0 to 3 in
        /// declaration order, so inserting or reordering members changes the numbers behind
        /// existing names.
        /// </summary>
        [PersistenceVersion(6, 0)]
        internal enum HeatMapEmptyValueReplacementType
        {
            /// <summary>
            /// Constant is value 0, so it is both default(HeatMapEmptyValueReplacementType) and the
            /// default chosen in the constructor.
            /// </summary>
            Constant,
            ColumnAverage,
            RowAverage,
            RowInterpolation
        }
    }
}
