using Elteno.Dxp.Framework.License;
// ReSharper disable once CheckNamespace
// ReSharper disable once InconsistentNaming

namespace Elteno.Dxp.Framework.Licenses
{
    /// <summary>
    /// Provides access to the Metrics license and platform APIs.
    /// </summary>
    internal class Metrics : Framework.License.License
    {
        /// <summary>
        /// the instance id of this license
        /// </summary>
        static string LicenseId = "Elteno.Dxp.Metrics";

        /// <summary>
        /// The name of this license
        /// </summary>
        static string LicenseName = Properties.Resources.LicenseNameMetrics;

        /// <summary>
        /// Constructs a license instance with the correct ID and name.
        /// </summary>
        public Metrics()
            : base(LicenseId, LicenseName, string.Empty)
        {
        }
        // ReSharper disable once InconsistentNaming

        /// <summary>
        /// Provides access to the Metrics license functions.
        /// </summary>
        public new class Functions : Framework.License.License.Functions
        {
            /// <summary>
            /// Every field in this class is built through this three-argument overload, so each
            /// function is tagged with the Metrics license id and name without repeating them at
            /// each declaration. A call with three arguments binds here, and a call with five binds
            /// to the inherited overload. A field built by calling the inherited overload directly
            /// would have to supply the owner id and name itself. InsertPredictedColumn takes its
            /// display name and description from Professional-named resources, but because it goes
            /// through this helper its owning license is still Metrics.
            /// </summary>
            static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                // LicenseId and LicenseName are static fields of the enclosing Metrics class.
                // Reading them from a static field initializer of this nested class makes the
                // runtime initialize Metrics first, so the resource lookup for the name has
                // already run when each function is created. Both fields are plain static, not
                // readonly. Any assignment to them would change only the functions created after
                // it, while the Metrics constructor would report whatever value is current when it
                // runs. Keeping them unchanged keeps every function's owner id and name equal to
                // the values the license instance reports. The description argument is forwarded
                // unchanged, as the third value, from the field declaration.
                return CreateLicensedFunction(id, name, description, LicenseId, LicenseName);
            }

            /// <summary>
            /// license function for Create Box Plot
            /// </summary>
            public static readonly LicensedFunction CreateBoxPlot = CreateLicensedFunction("createBoxPlot",
                Properties.Resources.LicenseFeatureNameMetricsCreateBoxPlot,
                Properties.Resources.LicenseFeatureNameMetricsCreateBoxPlotDescription);

            /// <summary>
            /// license function for Data Relationships
            /// </summary>
            public static readonly LicensedFunction DataRelationships = CreateLicensedFunction("dataRelationships",
                Properties.Resources.LicenseFeatureNameMetricsDataRelationships,
                Properties.Resources.LicenseFeatureNameMetricsDataRelationshipsDescription);

            /// <summary>
            /// license function for K-means Clustering
            /// </summary>
            public static readonly LicensedFunction KMeansClustering = CreateLicensedFunction("kMeansClustering",
                Properties.Resources.LicenseFeatureNameMetricsKMeansClustering,
                Properties.Resources.LicenseFeatureNameMetricsKMeansClusteringDescription);

            /// <summary>
            /// license function for Hierarchical Clustering
            /// </summary>
            public static readonly LicensedFunction HierarchicalClustering = CreateLicensedFunction("hierarchicalClustering",
                Properties.Resources.LicenseFeatureNameMetricsHierarchicalClustering,
                Properties.Resources.LicenseFeatureNameMetricsHierarchicalClusteringDescription);
            
            /// <summary>
            /// license function for Line Similarity
            /// </summary>
            public static readonly LicensedFunction LineSimilarity = CreateLicensedFunction("lineSimilarity",
                Properties.Resources.LicenseFeatureNameMetricsLineSimilarity,
                Properties.Resources.LicenseFeatureNameMetricsLineSimilarityDescription);

            /// <summary>
            /// license function for Create Column From Marked
            /// </summary>
            public static readonly LicensedFunction SetColumnFromMarked = CreateLicensedFunction("setColumnFromMarked",
                Properties.Resources.LicenseFeatureNameMetricsSetColumnFromName,
                Properties.Resources.LicenseFeatureNameMetricsSetColumnFromNameDescription);

            /// <summary>
            /// license function for Straight Line Curve
            /// </summary>
            public static readonly LicensedFunction StraightLine = CreateLicensedFunction("straightLine",
                Properties.Resources.LicenseFeatureNameMetricsStraightLine,
                Properties.Resources.LicenseFeatureNameMetricsStraightLineDescription);

            /// <summary>
            /// license function for Exponential Curve
            /// </summary>
            public static readonly LicensedFunction ExponentialCurve = CreateLicensedFunction("exponentialCurve",
                Properties.Resources.LicenseFeatureNameMetricsExponentialCurve,
                Properties.Resources.LicenseFeatureNameMetricsExponentialCurveDescription);

            /// <summary>
            /// license function for Logarithmic Curve
            /// </summary>
            public static readonly LicensedFunction LogarithmicCurve = CreateLicensedFunction("logarithmicCurve",
                Properties.Resources.LicenseFeatureNameMetricsLogarithmicCurve,
                Properties.Resources.LicenseFeatureNameMetricsLogarithmicCurveDescription);

            /// <summary>
            /// license function for Logistic Regression
            /// </summary>
            public static readonly LicensedFunction LogisticRegressionCurve = CreateLicensedFunction("logisticRegressionCurve",
                Properties.Resources.LicenseFeatureNameMetricsLogisticRegressionCurve,
                Properties.Resources.LicenseFeatureNameMetricsLogisticRegressionCurveDescription);

            /// <summary>
            /// license function for Polynomial Curve
            /// </summary>
            public static readonly LicensedFunction PolynomialCurve = CreateLicensedFunction("polynomialCurve",
                Properties.Resources.LicenseFeatureNameMetricsPolynomialCurve,
                Properties.Resources.LicenseFeatureNameMetricsPolynomialCurveDescription);

            /// <summary>
            /// license function for Power Curve
            /// </summary>
            public static readonly LicensedFunction PowerCurve = CreateLicensedFunction("powerCurve",
                Properties.Resources.LicenseFeatureNameMetricsPowerCurve,
                Properties.Resources.LicenseFeatureNameMetricsPowerCurveDescription);

            /// <summary>
            /// license function for Gaussian Curve
            /// </summary>
            public static readonly LicensedFunction GaussianCurve = CreateLicensedFunction("gaussianCurve",
                Properties.Resources.LicenseFeatureNameMetricsGaussianCurve,
                Properties.Resources.LicenseFeatureNameMetricsGaussianCurveDescription);

            /// <summary>
            /// license function for Draw Curve
            /// </summary>
            public static readonly LicensedFunction CurveDraw = CreateLicensedFunction("curveDraw", 
                Properties.Resources.LicenseFeatureNameMetricsCurveDraw,
                Properties.Resources.LicenseFeatureNameMetricsCurveDrawDescription);

            /// <summary>
            /// license function for Add Curve From Data Table
            /// </summary>
            public static readonly LicensedFunction CurveFromDataTable = CreateLicensedFunction("curveFromDataTable", 
                Properties.Resources.LicenseFeatureNameMetricsCurveFromDataTable,
                Properties.Resources.LicenseFeatureNameMetricsCurveFromDataTableDescription);

            /// <summary>
            /// license function for Register Data Functions
            /// </summary>
            public static readonly License.LicensedFunction RegisterDataFunctions = CreateLicensedFunction("registerDataFunctions", 
                Properties.Resources.LicenseFeatureNameMetricsRegisterDataFunctions,
                Properties.Resources.LicenseFeatureNameMetricsRegisterDataFunctionsDescription);

            /// <summary>
            /// License function for Predictive Modeling
            /// </summary>
            public static readonly License.LicensedFunction PredictiveModeling = CreateLicensedFunction(
                "predictiveModeling", Properties.Resources.LicenseFeatureNameMetricsPredictiveModeling,
                Properties.Resources.LicenseFeatureNameMetricsPredictiveModelingDescription);

            /// <summary>
            /// License function for Insert Predicted Column
            /// </summary>
            public static readonly License.LicensedFunction InsertPredictedColumn = CreateLicensedFunction(
                "insertPredictedColumn", Properties.Resources.LicenseFeatureNameProfessionalInsertPredictedColumn,
                Properties.Resources.LicenseFeatureNameProfessionalInsertPredictedColumnDescription);
        }
    }
}
