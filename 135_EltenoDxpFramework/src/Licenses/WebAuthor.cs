/*
 * Declares the web-authoring license: a fixed id and a name from Resources, passed to the base
 * License, plus a nested Functions class holding one LicensedFunction per gated feature. Each
 * function is built through a private helper that stamps it with this license's id and name, so
 * every function here belongs to the same license. AnyEnabled asks a LicenseManager about all 47
 * declared functions and reports whether at least one is on. CanUseActionMods narrows the question
 * to the three functions that open or develop action mods. Neither method caches anything, so each
 * call queries the manager again.
 */
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Framework.Licenses
{
    using Properties;

    /// <summary>
    /// Sealed, so the set of functions cannot be widened by subclassing; a new feature has to be
    /// added to the nested Functions class and, to count toward AnyEnabled, to that method as well.
    /// </summary>
    internal sealed class WebAuthor : License.License
    {
        /// <summary>
        /// A const, so the nested initializers can use it without any static setup; the same value
        /// goes to the base constructor and to every function the helper creates.
        /// </summary>
        private const string LicenseId = "Elteno.Dxp.WebAnalyzer";
        /// <summary>
        /// Read from Resources when this type is first initialized; because the nested helper reads
        /// it while each Functions field is built, that initialization is forced before the first
        /// function exists.
        /// </summary>
        private static readonly string LicenseName = Resources.LicenseNameWebAuthor;

        /// <summary>
        /// The third base argument is always an empty string here; what it controls is decided by
        /// the base License class.
        /// </summary>
        public WebAuthor()
            : base(LicenseId, LicenseName, string.Empty)
        {
        }

        /// <summary>
        /// Chains IsEnabled calls with short-circuit OR, in the same order the functions are
        /// declared below, and returns true at the first enabled one. If WebAuthor itself is
        /// enabled, only one call is made. If none is enabled, all 47 calls run and the result is
        /// false. A null licenseManager throws on the first call. A function added to Functions is
        /// not counted here unless it is also added to this chain.
        /// </summary>
        public static bool AnyEnabled(LicenseManager licenseManager)
        {
            return licenseManager.IsEnabled(Functions.WebAuthor)
                   || licenseManager.IsEnabled(Functions.OpenFileData)
                   || licenseManager.IsEnabled(Functions.OpenLibraryData)
                   || licenseManager.IsEnabled(Functions.OpenLibraryDataConnection)
                   || licenseManager.IsEnabled(Functions.CreatePage)
                   || licenseManager.IsEnabled(Functions.SimpleVisualizationProperties)
                   || licenseManager.IsEnabled(Functions.AdvancedVisualizationProperties)
                   || licenseManager.IsEnabled(Functions.SimpleFilterPanelProperties)
                   || licenseManager.IsEnabled(Functions.ChangeColumnSelector)
                   || licenseManager.IsEnabled(Functions.CreateBarChart)
                   || licenseManager.IsEnabled(Functions.CreateWaterfallChart)
                   || licenseManager.IsEnabled(Functions.CreateTable)
                   || licenseManager.IsEnabled(Functions.CreateCrossTable)
                   || licenseManager.IsEnabled(Functions.CreateAnnotations)
                   || licenseManager.IsEnabled(Functions.CreateLineChart)
                   || licenseManager.IsEnabled(Functions.CreateParallelPlot)
                   || licenseManager.IsEnabled(Functions.CreatePieChart)
                   || licenseManager.IsEnabled(Functions.CreateScatterPlot)
                   || licenseManager.IsEnabled(Functions.CreateMapChart)
                   || licenseManager.IsEnabled(Functions.CreateKpiChart)
                   || licenseManager.IsEnabled(Functions.ReplaceValuesInVisualizations)
                   || licenseManager.IsEnabled(Functions.OpenInformationLinks)
                   || licenseManager.IsEnabled(Functions.ReplaceData)
                   || licenseManager.IsEnabled(Functions.OpenEmptyData)
                   || licenseManager.IsEnabled(Functions.ManageDataTables)
                   || licenseManager.IsEnabled(Functions.CreateTreemap)
                   || licenseManager.IsEnabled(Functions.ErrorBars)
                   || licenseManager.IsEnabled(Functions.CreateCombinationChart)
                   || licenseManager.IsEnabled(Functions.InsertNewColumn)
                   || licenseManager.IsEnabled(Functions.MergeData)
                   || licenseManager.IsEnabled(Functions.DataPanel)
                   || licenseManager.IsEnabled(Functions.CustomizeQuickAccessToolbar)
                   || licenseManager.IsEnabled(Functions.DataActionRecommendations)
                   || licenseManager.IsEnabled(Functions.AdvancedDataProperties)
                   || licenseManager.IsEnabled(Functions.ModsDevelopment)
                   || licenseManager.IsEnabled(Functions.OpenLocalVisualizationMods)
                   || licenseManager.IsEnabled(Functions.OpenLocalActionMods)
                   || licenseManager.IsEnabled(Functions.OpenLibraryVisualizationMods)
                   || licenseManager.IsEnabled(Functions.OpenLibraryActionMods)
                   || licenseManager.IsEnabled(Functions.SaveVisualizationModsToLibrary)
                   || licenseManager.IsEnabled(Functions.SaveActionModsToLibrary)
                   || licenseManager.IsEnabled(Functions.ViewAddOnsBrowser)
                   || licenseManager.IsEnabled(Functions.AdvancedAggregationMethods)
                   || licenseManager.IsEnabled(Functions.CustomExpressions)
                   || licenseManager.IsEnabled(Functions.ExecuteDataFunctions)
                   || licenseManager.IsEnabled(Functions.PinDataFunctions)
                   || licenseManager.IsEnabled(Functions.FxFlyout);
        }

        /// <summary>
        /// The new modifier hides the inherited Functions nested class, so WebAuthor.Functions.X
        /// resolves to the fields below while members of the base Functions stay reachable through
        /// inheritance.
        /// </summary>
        public new class Functions : License.License.Functions
        {
            /// <summary>
            /// A three-argument overload of the inherited five-argument CreateLicensedFunction. It
            /// appends LicenseId and LicenseName, so callers cannot tag a function with another
            /// license by mistake.
            /// </summary>
            private static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                return CreateLicensedFunction(id, name, description, LicenseId, LicenseName);
            }

            /// <summary>
            /// True when any one of the two open-action-mods functions or ModsDevelopment is
            /// enabled; checks stop at the first true result. SaveActionModsToLibrary and the
            /// visualization-mod functions play no part, so enabling only those still gives false.
            /// </summary>
            internal static bool CanUseActionMods(LicenseManager licenseManager)
            {
                return licenseManager.IsEnabled(OpenLibraryActionMods)
                       || licenseManager.IsEnabled(OpenLocalActionMods)
                       || licenseManager.IsEnabled(ModsDevelopment);
            }

            /// <summary>
            /// Static readonly fields are initialized in the order they are written, each through
            /// the helper above. WebAuthor is built first and is also the first function AnyEnabled
            /// tests.
            /// </summary>
            public static readonly LicensedFunction WebAuthor =
                CreateLicensedFunction(
                    "webAuthor",
                    Resources.LicenseFeatureNameWebAuthor,
                    Resources.LicenseFeatureNameWebAuthorDescription);

            /// <summary>
            /// The two open-data functions that follow use resource keys with the Professional
            /// prefix, even though their ids start with web; the id string, not the field name, is
            /// what the helper receives as the function's id.
            /// </summary>
            public static readonly LicensedFunction OpenFileData =
                CreateLicensedFunction(
                    "webOpenFileData",
                    Resources.LicenseFeatureNameProfessionalOpenFileData,
                    Resources.LicenseFeatureNameProfessionalOpenFileDataDescription);

            public static readonly LicensedFunction OpenLibraryData =
                CreateLicensedFunction(
                    "webOpenLibraryData",
                    Resources.LicenseFeatureNameProfessionalOpenLibraryData,
                    Resources.LicenseFeatureNameProfessionalOpenLibraryDataDescription);

            /// <summary>
            /// Unlike its neighbours, this one takes its name and description from
            /// WebAuthor-prefixed resources rather than Professional ones.
            /// </summary>
            public static readonly LicensedFunction OpenLibraryDataConnection =
                CreateLicensedFunction(
                    "webOpenLibraryDataConnection",
                    Resources.LicenseFeatureNameWebAuthorOpenLibraryDataConnection,
                    Resources.LicenseFeatureNameWebAuthorOpenLibraryDataConnectionDescription);

            public static readonly LicensedFunction CreatePage =
                CreateLicensedFunction(
                    "webCreatePage",
                    Resources.LicenseFeatureNameProfessionalCreatePage,
                    Resources.LicenseFeatureNameProfessionalCreatePageDescription);

            /// <summary>
            /// The simple and advanced visualization-property functions are separate entries, so
            /// each is checked on its own by AnyEnabled; neither implies the other in the code
            /// shown.
            /// </summary>
            public static readonly LicensedFunction SimpleVisualizationProperties =
                CreateLicensedFunction(
                    "webSimpleVisualizationProperties",
                    Resources.LicenseFeatureNameProfessionalSimpleVisualizationProperties,
                    Resources.LicenseFeatureNameProfessionalSimpleVisualizationPropertiesDescription);

            public static readonly LicensedFunction AdvancedVisualizationProperties =
                CreateLicensedFunction(
                    "webAdvancedVisualizationProperties",
                    Resources.LicenseFeatureNameProfessionalAdvancedVisualizationProperties,
                    Resources.LicenseFeatureNameProfessionalAdvancedVisualizationPropertiesDescription);

            public static readonly LicensedFunction SimpleFilterPanelProperties =
                CreateLicensedFunction(
                    "webSimpleFilterPanelProperties",
                    Resources.LicenseFeatureNameProfessionalSimpleFilterPanelProperties,
                    Resources.LicenseFeatureNameProfessionalSimpleFilterPanelPropertiesDescription);

            public static readonly LicensedFunction ChangeColumnSelector =
                CreateLicensedFunction(
                    "webChangeColumnSelector",
                    Resources.LicenseFeatureNameProfessionalChangeColumnSelector,
                    Resources.LicenseFeatureNameProfessionalChangeColumnSelectorDescription);

            /// <summary>
            /// From here through CreateKpiChart, each chart or table creation function follows one
            /// pattern: an id of web plus the field name, and a Professional name and description
            /// pair from Resources.
            /// </summary>
            public static readonly LicensedFunction CreateBarChart =
                CreateLicensedFunction(
                    "webCreateBarChart",
                    Resources.LicenseFeatureNameProfessionalCreateBarChart,
                    Resources.LicenseFeatureNameProfessionalCreateBarChartDescription);

            public static readonly LicensedFunction CreateWaterfallChart =
                CreateLicensedFunction(
                    "webCreateWaterfallChart",
                    Resources.LicenseFeatureNameProfessionalCreateWaterfallChart,
                    Resources.LicenseFeatureNameProfessionalCreateWaterfallChartDescription);

            public static readonly LicensedFunction CreateTable =
                CreateLicensedFunction(
                    "webCreateTable",
                    Resources.LicenseFeatureNameProfessionalCreateTable,
                    Resources.LicenseFeatureNameProfessionalCreateTableDescription);

            public static readonly LicensedFunction CreateCrossTable =
                CreateLicensedFunction(
                    "webCreateCrossTable",
                    Resources.LicenseFeatureNameProfessionalCreateCrossTable,
                    Resources.LicenseFeatureNameProfessionalCreateCrossTableDescription);

            public static readonly LicensedFunction CreateAnnotations =
                CreateLicensedFunction(
                    "webCreateAnnotations",
                    Resources.LicenseFeatureNameProfessionalCreateAnnotations,
                    Resources.LicenseFeatureNameProfessionalCreateAnnotationsDescription);

            public static readonly LicensedFunction CreateLineChart =
                CreateLicensedFunction(
                    "webCreateLineChart",
                    Resources.LicenseFeatureNameProfessionalCreateLineChart,
                    Resources.LicenseFeatureNameProfessionalCreateLineChartDescription);

            public static readonly LicensedFunction CreateParallelPlot =
                CreateLicensedFunction(
                    "webCreateParallelPlot",
                    Resources.LicenseFeatureNameProfessionalCreateParallelPlot,
                    Resources.LicenseFeatureNameProfessionalCreateParallelPlotDescription);

            public static readonly LicensedFunction CreatePieChart =
                CreateLicensedFunction(
                    "webCreatePieChart",
                    Resources.LicenseFeatureNameProfessionalCreatePieChart,
                    Resources.LicenseFeatureNameProfessionalCreatePieChartDescription);

            public static readonly LicensedFunction CreateScatterPlot =
                CreateLicensedFunction(
                    "webCreateScatterPlot",
                    Resources.LicenseFeatureNameProfessionalCreateScatterPlot,
                    Resources.LicenseFeatureNameProfessionalCreateScatterPlotDescription);

            public static readonly LicensedFunction CreateMapChart =
                CreateLicensedFunction(
                    "webCreateMapChart",
                    Resources.LicenseFeatureNameProfessionalCreateMapChart,
                    Resources.LicenseFeatureNameProfessionalCreateMapChartDescription);

            public static readonly LicensedFunction CreateKpiChart =
                CreateLicensedFunction(
                    "webCreateKpiChart",
                    Resources.LicenseFeatureNameProfessionalCreateKpiChart,
                    Resources.LicenseFeatureNameProfessionalCreateKpiChartDescription);

            /// <summary>
            /// The data functions from here to MergeData keep the web-prefixed ids and Professional
            /// resource pairs used above.
            /// </summary>
            public static readonly LicensedFunction ReplaceValuesInVisualizations =
                CreateLicensedFunction(
                    "webReplaceValuesInVisualizations",
                    Resources.LicenseFeatureNameProfessionalReplaceValuesInVisualizations,
                    Resources.LicenseFeatureNameProfessionalReplaceValuesInVisualizationsDescription);

            public static readonly LicensedFunction OpenInformationLinks =
                CreateLicensedFunction(
                    "webOpenInformationLinks",
                    Resources.LicenseFeatureNameProfessionalOpenInformationLinks,
                    Resources.LicenseFeatureNameProfessionalOpenInformationLinksDescription);

            public static readonly LicensedFunction ReplaceData =
                CreateLicensedFunction(
                    "webReplaceData",
                    Resources.LicenseFeatureNameProfessionalReplaceData,
                    Resources.LicenseFeatureNameProfessionalReplaceDataDescription);

            public static readonly LicensedFunction OpenEmptyData =
                CreateLicensedFunction(
                    "webOpenEmptyData",
                    Resources.LicenseFeatureNameProfessionalOpenEmptyData,
                    Resources.LicenseFeatureNameProfessionalOpenEmptyDataDescription);

            public static readonly LicensedFunction ManageDataTables =
                CreateLicensedFunction(
                    "webManageDataTables",
                    Resources.LicenseFeatureNameProfessionalManageDataTables,
                    Resources.LicenseFeatureNameProfessionalManageDataTablesDescription);

            public static readonly LicensedFunction CreateTreemap =
                CreateLicensedFunction(
                    "webCreateTreemap",
                    Resources.LicenseFeatureNameProfessionalCreateTreemap,
                    Resources.LicenseFeatureNameProfessionalCreateTreemapDescription);

            public static readonly LicensedFunction ErrorBars =
                CreateLicensedFunction(
                    "webErrorBars",
                    Resources.LicenseFeatureNameProfessionalErrorBars,
                    Resources.LicenseFeatureNameProfessionalErrorBarsDescription);

            public static readonly LicensedFunction CreateCombinationChart =
                CreateLicensedFunction(
                    "webCreateCombinationChart",
                    Resources.LicenseFeatureNameProfessionalCreateCombinationChart,
                    Resources.LicenseFeatureNameProfessionalCreateCombinationChartDescription);

            public static readonly LicensedFunction InsertNewColumn =
                CreateLicensedFunction(
                    "webInsertNewColumn",
                    Resources.LicenseFeatureNameProfessionalInsertNewColumn,
                    Resources.LicenseFeatureNameProfessionalInsertNewColumnDescription);

            public static readonly LicensedFunction MergeData =
                CreateLicensedFunction(
                    "webMergeData",
                    Resources.LicenseFeatureNameProfessionalMergeData,
                    Resources.LicenseFeatureNameProfessionalMergeDataDescription);

            /// <summary>
            /// DataPanel keeps the web prefix in its id but uses resource keys without the
            /// Professional prefix.
            /// </summary>
            public static readonly LicensedFunction DataPanel =
                CreateLicensedFunction(
                    "webDataPanel",
                    Resources.LicenseFeatureNameDataPanel,
                    Resources.LicenseFeatureNameDataPanelDescription);

            /// <summary>
            /// From this function on, ids no longer start with web; each is still included in
            /// AnyEnabled.
            /// </summary>
            public static readonly LicensedFunction CustomizeQuickAccessToolbar =
                CreateLicensedFunction(
                    "customizeQuickAccessToolbar",
                    Resources.LicenseFeatureNameCustomizeQuickAccessToolbar,
                    Resources.LicenseFeatureNameCustomizeQuickAccessToolbarDescription);

            public static readonly LicensedFunction DataActionRecommendations =
                CreateLicensedFunction(
                    "dataActionRecommendations",
                    Resources.LicenseFeatureNameDataActionRecommendations,
                    Resources.LicenseFeatureNameDataActionRecommendationsDescription);

            public static readonly LicensedFunction AdvancedDataProperties =
                CreateLicensedFunction(
                    "advancedDataProperties",
                    Resources.LicenseFeatureNameProfessionalAdvancedDataProperties,
                    Resources.LicenseFeatureNameProfessionalAdvancedDataPropertiesDescription);

            /// <summary>
            /// One of the three functions CanUseActionMods accepts, so enabling mods development
            /// alone makes that check pass. The mod functions use snake_case ids, and their
            /// description keys start with LicenseFeatureDescription instead of ending in
            /// Description.
            /// </summary>
            public static readonly LicensedFunction ModsDevelopment =
                CreateLicensedFunction(
                    "mods_development",
                    Resources.LicenseFeatureNameModsDevelopment,
                    Resources.LicenseFeatureDescriptionModsDevelopment);

            /// <summary>
            /// The local and library visualization-mod functions count only toward AnyEnabled;
            /// CanUseActionMods ignores them.
            /// </summary>
            public static readonly LicensedFunction OpenLocalVisualizationMods =
                CreateLicensedFunction(
                    "mods_local_file",
                    Resources.LicenseFeatureNameOpenLocalVisualizationMods,
                    Resources.LicenseFeatureDescriptionOpenLocalVisualizationMods);

            /// <summary>
            /// Accepted by CanUseActionMods together with OpenLibraryActionMods and
            /// ModsDevelopment.
            /// </summary>
            public static readonly LicensedFunction OpenLocalActionMods =
                CreateLicensedFunction(
                    "action_mods_local_file",
                    Resources.LicenseFeatureNameOpenLocalActionMods,
                    Resources.LicenseFeatureDescriptionOpenLocalActionMods);

            public static readonly LicensedFunction OpenLibraryVisualizationMods =
                CreateLicensedFunction(
                    "mods_open_library",
                    Resources.LicenseFeatureNameOpenLibraryVisualizationMods,
                    Resources.LicenseFeatureDescriptionOpenLibraryVisualizationMods);

            /// <summary>
            /// CanUseActionMods tests this function first, so when it is enabled no further
            /// IsEnabled calls are made there.
            /// </summary>
            public static readonly LicensedFunction OpenLibraryActionMods =
                CreateLicensedFunction(
                    "action_mods_open_library",
                    Resources.LicenseFeatureNameOpenLibraryActionMods,
                    Resources.LicenseFeatureDescriptionOpenLibraryActionMods);

            public static readonly LicensedFunction SaveVisualizationModsToLibrary =
                CreateLicensedFunction(
                    "mods_save_library",
                    Resources.LicenseFeatureNameSaveVisualizationModsToLibrary,
                    Resources.LicenseFeatureDescriptionSaveVisualizationModsToLibrary);

            /// <summary>
            /// Enabling this function does not satisfy CanUseActionMods; only the open and
            /// development functions do.
            /// </summary>
            public static readonly LicensedFunction SaveActionModsToLibrary =
                CreateLicensedFunction(
                    "action_mods_save_library",
                    Resources.LicenseFeatureNameSaveActionModsToLibrary,
                    Resources.LicenseFeatureDescriptionSaveActionModsToLibrary);

            /// <summary>
            /// Included in AnyEnabled; no other method in this class refers to it.
            /// </summary>
            public static readonly LicensedFunction ViewAddOnsBrowser =
                CreateLicensedFunction(
                    "view_add_ons_browser",
                    Resources.LicenseFeatureNameViewAddOnsBrowser,
                    Resources.LicenseFeatureDescriptionViewAddOnsBrowser);

            /// <summary>
            /// The last five functions take their names and descriptions from Metrics-prefixed
            /// resources and use camelCase ids.
            /// </summary>
            public static readonly LicensedFunction AdvancedAggregationMethods =
                CreateLicensedFunction(
                    "advancedAggregationMethods",
                    Resources.LicenseFeatureNameMetricsAdvancedAggregationMethods,
                    Resources.LicenseFeatureNameMetricsAdvancedAggregationMethodsDescription);

            public static readonly LicensedFunction CustomExpressions =
                CreateLicensedFunction(
                    "customExpressions",
                    Resources.LicenseFeatureNameMetricsCustomExpressions,
                    Resources.LicenseFeatureNameMetricsCustomExpressionsDescription);

            /// <summary>
            /// Executing and pinning data functions are two separate entries, each tested on its
            /// own by AnyEnabled.
            /// </summary>
            public static readonly LicensedFunction ExecuteDataFunctions =
                CreateLicensedFunction(
                    "executeDataFunctions",
                    Resources.LicenseFeatureNameMetricsExecuteDataFunctions,
                    Resources.LicenseFeatureNameMetricsExecuteDataFunctionsDescription);

            public static readonly LicensedFunction PinDataFunctions =
                CreateLicensedFunction(
                    "pinDataFunctions",
                    Resources.LicenseFeatureNameMetricsPinDataFunctions,
                    Resources.LicenseFeatureNameMetricsPinDataFunctionsDescription);

            /// <summary>
            /// Declared last and tested last by AnyEnabled, so it is only queried after all 46
            /// earlier checks have returned false.
            /// </summary>
            public static readonly LicensedFunction FxFlyout =
                CreateLicensedFunction(
                    "fxFlyout",
                    Resources.LicenseFeatureNameMetricsFxFlyout,
                    Resources.LicenseFeatureNameMetricsFxFlyoutDescription);
        }
    }
}
