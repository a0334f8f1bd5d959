using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Elteno.Dxp.Application.Properties
{
    /// <summary>
    /// Strongly typed access to the localized strings of the application.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal partial class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Gets the cached resource manager used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Elteno.Dxp.Application.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        /// <summary>
        /// Gets or sets the culture used for all resource lookups.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static string Get(string name) => ResourceManager.GetString(name, resourceCulture);

        internal static string AboutBuildDateFormat => Get("AboutBuildDateFormat");
        internal static string AboutFileVersionFormat => Get("AboutFileVersionFormat");
        internal static string AboutSupportFormat => Get("AboutSupportFormat");
        internal static string ActionControlBrokenLink => Get("ActionControlBrokenLink");
        internal static string ActionControlControlUsesScript => Get("ActionControlControlUsesScript");
        internal static string ActionControlNotConfigured => Get("ActionControlNotConfigured");
        internal static string ActionControlViewModeButton => Get("ActionControlViewModeButton");
        internal static string ActionControlViewModeImage => Get("ActionControlViewModeImage");
        internal static string ActionControlViewModeLink => Get("ActionControlViewModeLink");
        internal static string ActionTriggerAccessPointDisplay_ContextMenuItem => Get("ActionTriggerAccessPointDisplay_ContextMenuItem");
        internal static string ActionTriggerAccessPointDisplay_FloatingButton => Get("ActionTriggerAccessPointDisplay_FloatingButton");
        internal static string ActionTriggerAccessPointDisplay_TitleBarButton => Get("ActionTriggerAccessPointDisplay_TitleBarButton");
        internal static string AddBookmarkCommand => Get("AddBookmarkCommand");
        internal static string AddDataRelationRecommendation_Description => Get("AddDataRelationRecommendation_Description");
        internal static string AddDataRelationRecommendation_RelationAddedDescription => Get("AddDataRelationRecommendation_RelationAddedDescription");
        internal static string AddDataRelationRecommendation_Title => Get("AddDataRelationRecommendation_Title");
        internal static string AddElementsToRootCaption => Get("AddElementsToRootCaption");
        internal static string AddElementToRootMessage => Get("AddElementToRootMessage");
        internal static string AddGeocodingHierarchy_Message => Get("AddGeocodingHierarchy_Message");
        internal static string AggregatedParallellCoordinatePlotRecommendation_CreateVisualCore_Description_Compare__0__over__1__ => Get("AggregatedParallellCoordinatePlotRecommendation_CreateVisualCore_Description_Compare__0__over__1__");
        internal static string AggregatedParallellCoordinatePlotRecommendation_CreateVisualCore_Title => Get("AggregatedParallellCoordinatePlotRecommendation_CreateVisualCore_Title");
        internal static string AggregatedScatterPlotRecommendation_CreateVisualCore_Description_View__0__vs___1__for__2__ => Get("AggregatedScatterPlotRecommendation_CreateVisualCore_Description_View__0__vs___1__for__2__");
        internal static string AggregatedScatterPlotRecommendation_CreateVisualCore_Title => Get("AggregatedScatterPlotRecommendation_CreateVisualCore_Title");
        internal static string AllSelectedOptionText => Get("AllSelectedOptionText");
        internal static string AnalysisApplication_EmptyDocumentTitle => Get("AnalysisApplication_EmptyDocumentTitle");
        internal static string AnalyticModelsPanelDisplayName => Get("AnalyticModelsPanelDisplayName");
        internal static string AnalyticModelsPanelMenuItem => Get("AnalyticModelsPanelMenuItem");
        internal static string AnalyticModelsPanelTitle => Get("AnalyticModelsPanelTitle");
        internal static string AnalyzeCurrentMarking_Tooltip => Get("AnalyzeCurrentMarking_Tooltip");
        internal static string AnnnotationLineChartMatrixScale_Log10Scaled => Get("AnnnotationLineChartMatrixScale_Log10Scaled");
        internal static string AnnnotationLineChartMatrixScale_NoScale => Get("AnnnotationLineChartMatrixScale_NoScale");
        internal static string AnnotationDisplayTemplate => Get("AnnotationDisplayTemplate");
        internal static string AnnotationLineChartMatrixAxisMode => Get("AnnotationLineChartMatrixAxisMode");
        internal static string AnnotationLineChartMatrixBreakOnEmpty => Get("AnnotationLineChartMatrixBreakOnEmpty");
        internal static string AnnotationLineChartMatrixCategorical => Get("AnnotationLineChartMatrixCategorical");
        internal static string AnnotationLineChartMatrixContinuous => Get("AnnotationLineChartMatrixContinuous");
        internal static string AnnotationLineChartMatrixExpressions => Get("AnnotationLineChartMatrixExpressions");
        internal static string AnnotationLineChartMatrixHeader => Get("AnnotationLineChartMatrixHeader");
        internal static string AnnotationLineChartMatrixScale => Get("AnnotationLineChartMatrixScale");
        internal static string AnnotationLineChartMatrixXAxis => Get("AnnotationLineChartMatrixXAxis");
        internal static string AnnotationLineChartMatrixYAxis => Get("AnnotationLineChartMatrixYAxis");
        internal static string AnnotationLineSimilarityTool => Get("AnnotationLineSimilarityTool");
        internal static string Anova => Get("Anova");
        internal static string AppearancePropertyDialogTitle => Get("AppearancePropertyDialogTitle");
        internal static string ApplyBookmarkActiveVisualization => Get("ApplyBookmarkActiveVisualization");
        internal static string ApplyBookmarkErrorActivePageRemoved => Get("ApplyBookmarkErrorActivePageRemoved");
        internal static string ApplyBookmarkErrorFilterRefersDeletedDatatable => Get("ApplyBookmarkErrorFilterRefersDeletedDatatable");
        internal static string ApplyBookmarkErrorMarkingRemoved => Get("ApplyBookmarkErrorMarkingRemoved");
        internal static string ApplyBookmarkErrorNoActiveFilterScheme => Get("ApplyBookmarkErrorNoActiveFilterScheme");
        internal static string ApplyBookmarkErrorNoActivePage => Get("ApplyBookmarkErrorNoActivePage");
        internal static string ApplyBookmarkErrorNoActiveVisualization => Get("ApplyBookmarkErrorNoActiveVisualization");
        internal static string ApplyBookmarkErrorNoDatatable => Get("ApplyBookmarkErrorNoDatatable");
        internal static string ApplyBookmarkErrorNoFilterSettingsContent => Get("ApplyBookmarkErrorNoFilterSettingsContent");
        internal static string ApplyBookmarkErrorNoMarking => Get("ApplyBookmarkErrorNoMarking");
        internal static string ApplyBookmarkErrorVisualizationRemoved => Get("ApplyBookmarkErrorVisualizationRemoved");
        internal static string AvailableActionsControl_EditButtonClick_CanNotEdit_Message => Get("AvailableActionsControl_EditButtonClick_CanNotEdit_Message");
        internal static string AvailableActionsControl_EditButtonClick_CanNotEdit_Title => Get("AvailableActionsControl_EditButtonClick_CanNotEdit_Title");
        internal static string AvailableActionsControl_EditButtonClick_UntrustedAction_Message => Get("AvailableActionsControl_EditButtonClick_UntrustedAction_Message");
        internal static string AvailableActionsControl_EditButtonClick_UntrustedAction_Title => Get("AvailableActionsControl_EditButtonClick_UntrustedAction_Title");
        internal static string AxisDisplayNameImplicitPropertyDescription => Get("AxisDisplayNameImplicitPropertyDescription");
        internal static string AxisExpressionEvaluation_PlotIssueTitle => Get("AxisExpressionEvaluation_PlotIssueTitle");
        internal static string AxisExpressionEvaluationForSubsets_PlotIssueMessage => Get("AxisExpressionEvaluationForSubsets_PlotIssueMessage");
        internal static string AxisExpressionImplicitPropertyDescription => Get("AxisExpressionImplicitPropertyDescription");
        internal static string AxisExpressionListBox_AxisValuesItem => Get("AxisExpressionListBox_AxisValuesItem");
        internal static string AxisExpressionListBoxControllerAggregationsHeader => Get("AxisExpressionListBoxControllerAggregationsHeader");
        internal static string AxisExpressionListBoxControllerColumnsHeader => Get("AxisExpressionListBoxControllerColumnsHeader");
        internal static string AxisExpressionListBoxControllerRecentExpressionsHeader => Get("AxisExpressionListBoxControllerRecentExpressionsHeader");
        internal static string AxisSelectorMenuDefault => Get("AxisSelectorMenuDefault");
        internal static string AxisSelectorMenuNone => Get("AxisSelectorMenuNone");
        internal static string AxisTray_ParameterizedTooltip => Get("AxisTray_ParameterizedTooltip");
        internal static string BarChartAutoTitleDistribution => Get("BarChartAutoTitleDistribution");
        internal static string BarChartAutoTitleHistogram => Get("BarChartAutoTitleHistogram");
        internal static string BarChartAutoTitleXandY => Get("BarChartAutoTitleXandY");
        internal static string BarChartConfigurationError_ColumnNamesNotUsed => Get("BarChartConfigurationError_ColumnNamesNotUsed");
        internal static string BarChartConfigurationError_DualScalesAndShadowbars => Get("BarChartConfigurationError_DualScalesAndShadowbars");
        internal static string BarChartConfigurationError_DualScalesAndStackedBars => Get("BarChartConfigurationError_DualScalesAndStackedBars");
        internal static string BarChartConfigurationError_MultipleScalesAndSideBySideBarsAndShadowbars => Get("BarChartConfigurationError_MultipleScalesAndSideBySideBarsAndShadowbars");
        internal static string BarChartConfigurationError_MultipleScalesAndStackedBars => Get("BarChartConfigurationError_MultipleScalesAndStackedBars");
        internal static string BarChartDefaultTitle => Get("BarChartDefaultTitle");
        internal static string BarChartHistogramRecommendation_CreateVisualCore_Description => Get("BarChartHistogramRecommendation_CreateVisualCore_Description");
        internal static string BarChartHistogramRecommendation_CreateVisualCore_Title => Get("BarChartHistogramRecommendation_CreateVisualCore_Title");
        internal static string BarChartMarkerDetailValue => Get("BarChartMarkerDetailValue");
        internal static string BarChartRecommendation_GetTitleAndDescription_Description_Compare__0__ => Get("BarChartRecommendation_GetTitleAndDescription_Description_Compare__0__");
        internal static string BarChartRecommendation_GetTitleAndDescription_Description_Compare__0__per__1__ => Get("BarChartRecommendation_GetTitleAndDescription_Description_Compare__0__per__1__");
        internal static string BarChartRecommendation_GetTitleAndDescription_Description_View__0__ => Get("BarChartRecommendation_GetTitleAndDescription_Description_View__0__");
        internal static string BarChartRecommendation_GetTitleAndDescription_Description_View__0__per__1__ => Get("BarChartRecommendation_GetTitleAndDescription_Description_View__0__per__1__");
        internal static string BarChartRecommendation_GetTitleAndDescription_Description_View_the_distribution_of__0__ => Get("BarChartRecommendation_GetTitleAndDescription_Description_View_the_distribution_of__0__");
        internal static string BarChartRecommendation_GetTitleAndDescription_Title => Get("BarChartRecommendation_GetTitleAndDescription_Title");
        internal static string BarChartRecommendationWithTime_CreateVisualCore_Description_Compare__0__over__1__ => Get("BarChartRecommendationWithTime_CreateVisualCore_Description_Compare__0__over__1__");
        internal static string BarChartRecommendationWithTime_CreateVisualCore_Description_View__0__over__1__ => Get("BarChartRecommendationWithTime_CreateVisualCore_Description_View__0__over__1__");
        internal static string BarChartRecommendationWithTime_CreateVisualCore_Description_View_distribution_over__0__ => Get("BarChartRecommendationWithTime_CreateVisualCore_Description_View_distribution_over__0__");
        internal static string BarChartRecommendationWithTime_CreateVisualCore_Title => Get("BarChartRecommendationWithTime_CreateVisualCore_Title");
        internal static string BaseRecommendation_CreateVisualCore_row_count => Get("BaseRecommendation_CreateVisualCore_row_count");
        internal static string BitmapRendererTitle => Get("BitmapRendererTitle");
        internal static string Bookmark_FailedToCreateVisualization => Get("Bookmark_FailedToCreateVisualization");
        internal static string BookmarkActivePageDescription => Get("BookmarkActivePageDescription");
        internal static string BookmarkActiveVisualDescription => Get("BookmarkActiveVisualDescription");
        internal static string BookmarkApplyIssueFilterOrganizationCannotBeAppliedMissingTable => Get("BookmarkApplyIssueFilterOrganizationCannotBeAppliedMissingTable");
        internal static string BookmarkApplyIssueFilterSettingsCannotBeAppliedMissingColumn => Get("BookmarkApplyIssueFilterSettingsCannotBeAppliedMissingColumn");
        internal static string BookmarkApplyIssueFilterSettingsCannotBeAppliedMissingTable => Get("BookmarkApplyIssueFilterSettingsCannotBeAppliedMissingTable");
        internal static string BookmarkApplyIssueInvalidPrimaryKey => Get("BookmarkApplyIssueInvalidPrimaryKey");
        internal static string BookmarkApplyIssueMissingMatchedColumn => Get("BookmarkApplyIssueMissingMatchedColumn");
        internal static string BookmarkApplyIssuePrimaryKeyColumnMissing => Get("BookmarkApplyIssuePrimaryKeyColumnMissing");
        internal static string BookmarkApplyIssuePrimaryKeyMismatch => Get("BookmarkApplyIssuePrimaryKeyMismatch");
        internal static string BookmarkApplyIssueRelatedRowsPropagationCannotBeAppliedMissingTable => Get("BookmarkApplyIssueRelatedRowsPropagationCannotBeAppliedMissingTable");
        internal static string BookmarkApplyIssueRelatedRowsPropagationCannotBeAppliedNoLongerRelated => Get("BookmarkApplyIssueRelatedRowsPropagationCannotBeAppliedNoLongerRelated");
        internal static string BookmarkApplyIssueSelectionColumnReferenceMissing => Get("BookmarkApplyIssueSelectionColumnReferenceMissing");
        internal static string BookmarkApplyIssueTheActivePageHasBeenRemoved => Get("BookmarkApplyIssueTheActivePageHasBeenRemoved");
        internal static string BookmarkApplyIssueTheActiveVisualizationHasBeenRemoved => Get("BookmarkApplyIssueTheActiveVisualizationHasBeenRemoved");
        internal static string BookmarkApplyIssueTheFilterDoesNotExist => Get("BookmarkApplyIssueTheFilterDoesNotExist");
        internal static string BookmarkApplyIssueTheFilterOrganizationCannotBeAppliedNoFilteringScheme => Get("BookmarkApplyIssueTheFilterOrganizationCannotBeAppliedNoFilteringScheme");
        internal static string BookmarkApplyIssueTheFilterOrganizationForFilterCannotBeApplied => Get("BookmarkApplyIssueTheFilterOrganizationForFilterCannotBeApplied");
        internal static string BookmarkApplyIssueTheFilterSettingsCannotBeAppliedNoFilteringScheme => Get("BookmarkApplyIssueTheFilterSettingsCannotBeAppliedNoFilteringScheme");
        internal static string BookmarkApplyIssueTheMarkingCannotBeApplied => Get("BookmarkApplyIssueTheMarkingCannotBeApplied");
        internal static string BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied => Get("BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied");
        internal static string BookmarkApplyIssueTheMarkingHasBeenRemoved => Get("BookmarkApplyIssueTheMarkingHasBeenRemoved");
        internal static string BookmarkApplyIssueThePageDoesNotExist => Get("BookmarkApplyIssueThePageDoesNotExist");
        internal static string BookmarkApplyIssueThePropertyDoesNotExist => Get("BookmarkApplyIssueThePropertyDoesNotExist");
        internal static string BookmarkApplyIssueTheVisualizationConfigurationCannotBeApplied => Get("BookmarkApplyIssueTheVisualizationConfigurationCannotBeApplied");
        internal static string BookmarkApplyIssueTheVisualizationConfigurationCannotBeAppliedTypeChange => Get("BookmarkApplyIssueTheVisualizationConfigurationCannotBeAppliedTypeChange");
        internal static string BookmarkCommand_Category_Apply_Bookmark => Get("BookmarkCommand_Category_Apply_Bookmark");
        internal static string BookmarkCommand_DisplayDescription => Get("BookmarkCommand_DisplayDescription");
        internal static string BookmarkComponentActivePage => Get("BookmarkComponentActivePage");
        internal static string BookmarkComponentActiveVisual => Get("BookmarkComponentActiveVisual");
        internal static string BookmarkComponentFilterOrganization => Get("BookmarkComponentFilterOrganization");
        internal static string BookmarkComponentFilterSettings => Get("BookmarkComponentFilterSettings");
        internal static string BookmarkComponentMarkings => Get("BookmarkComponentMarkings");
        internal static string BookmarkComponentPageConfiguration => Get("BookmarkComponentPageConfiguration");
        internal static string BookmarkComponentProperties => Get("BookmarkComponentProperties");
        internal static string BookmarkComponentPropertyErrorNoFilterSetting => Get("BookmarkComponentPropertyErrorNoFilterSetting");
        internal static string BookmarkComponentPropertyErrorNoPage => Get("BookmarkComponentPropertyErrorNoPage");
        internal static string BookmarkComponentPropertyErrorNoVisualization => Get("BookmarkComponentPropertyErrorNoVisualization");
        internal static string BookmarkComponentPropertyErrorPageDeleted => Get("BookmarkComponentPropertyErrorPageDeleted");
        internal static string BookmarkComponentPropertyErrorVisualizationDeleted => Get("BookmarkComponentPropertyErrorVisualizationDeleted");
        internal static string BookmarkFilterSettingsDescription => Get("BookmarkFilterSettingsDescription");
        internal static string BookmarkManager_ConvertOldBookmarks_Bookmarks => Get("BookmarkManager_ConvertOldBookmarks_Bookmarks");
        internal static string BookmarkManager_ConvertOldBookmarks_BookmarksConverted => Get("BookmarkManager_ConvertOldBookmarks_BookmarksConverted");
        internal static string BookmarkManager_ConvertOldBookmarks_BookmarksConvertedSummary => Get("BookmarkManager_ConvertOldBookmarks_BookmarksConvertedSummary");
        internal static string BookmarkManagerApplyIssues => Get("BookmarkManagerApplyIssues");
        internal static string BookmarkMarkedRecordsDescription => Get("BookmarkMarkedRecordsDescription");
        internal static string BookmarkPanelMenuText => Get("BookmarkPanelMenuText");
        internal static string BookmarkPanelTitle => Get("BookmarkPanelTitle");
        internal static string BookmarkReferencedFromUrlNotFound => Get("BookmarkReferencedFromUrlNotFound");
        internal static string BookmarkRepeaterDescription => Get("BookmarkRepeaterDescription");
        internal static string BookmarksPrivateCopy => Get("BookmarksPrivateCopy");
        internal static string BookmarkSynchronizationFailed => Get("BookmarkSynchronizationFailed");
        internal static string BookmarkSynchronizationRecovered => Get("BookmarkSynchronizationRecovered");
        internal static string BoxPlotConfigurationError_Color => Get("BoxPlotConfigurationError_Color");
        internal static string BoxPlotConfigurationError_ColumnNamesNotUsed => Get("BoxPlotConfigurationError_ColumnNamesNotUsed");
        internal static string BoxPlotConfigurationError_YAxisSameExpressionTwice => Get("BoxPlotConfigurationError_YAxisSameExpressionTwice");
        internal static string BoxPlotDefaultTitle => Get("BoxPlotDefaultTitle");
        internal static string BoxPlotStatisticsTableFormattingMeasureName => Get("BoxPlotStatisticsTableFormattingMeasureName");
        internal static string BulletGraphDefaultTitle => Get("BulletGraphDefaultTitle");
        internal static string BulletGraphValueClassificationDetailItemDisplayName => Get("BulletGraphValueClassificationDetailItemDisplayName");
        internal static string BulletGraphValueClassificationDetailItemFormat => Get("BulletGraphValueClassificationDetailItemFormat");
        internal static string CalculatedValueDefaultTitle => Get("CalculatedValueDefaultTitle");
        internal static string CalculationProgressDescription => Get("CalculationProgressDescription");
        internal static string CalculationProgressTitle => Get("CalculationProgressTitle");
        internal static string CalculationRecursiveColumn => Get("CalculationRecursiveColumn");
        internal static string CalculationRecursiveFiltering => Get("CalculationRecursiveFiltering");
    }
}
