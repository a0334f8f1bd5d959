namespace Elteno.Dxp.Web {
    internal partial class WebControlResources {
        
        internal static string PreparedReportSidebarIssuesDialogTitle {
            get {
                return ResourceManager.GetString("PreparedReportSidebarIssuesDialogTitle", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarMarginDecorationAreaContentLabel {
            get {
                return ResourceManager.GetString("PreparedReportSidebarMarginDecorationAreaContentLabel", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarMarginDecorationsAccordionDescription {
            get {
                return ResourceManager.GetString("PreparedReportSidebarMarginDecorationsAccordionDescription", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarMarginDecorationsAccordionHeader {
            get {
                return ResourceManager.GetString("PreparedReportSidebarMarginDecorationsAccordionHeader", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarMoveNodeDownTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarMoveNodeDownTooltip", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarMoveNodeUpTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarMoveNodeUpTooltip", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarPdfPageSettingsAccordionDescription {
            get {
                return ResourceManager.GetString("PreparedReportSidebarPdfPageSettingsAccordionDescription", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarPdfPageSettingsAccordionHeader {
            get {
                return ResourceManager.GetString("PreparedReportSidebarPdfPageSettingsAccordionHeader", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarRemoveFromSelectedContents {
            get {
                return ResourceManager.GetString("PreparedReportSidebarRemoveFromSelectedContents", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarSaveAsAlreadyExistsErrorText {
            get {
                return ResourceManager.GetString("PreparedReportSidebarSaveAsAlreadyExistsErrorText", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarSaveAsDialogTitle {
            get {
                return ResourceManager.GetString("PreparedReportSidebarSaveAsDialogTitle", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarSaveAsText {
            get {
                return ResourceManager.GetString("PreparedReportSidebarSaveAsText", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarSaveButtonText {
            get {
                return ResourceManager.GetString("PreparedReportSidebarSaveButtonText", resourceCulture);
            }
        }
        
        internal static string PreparedReportSidebarSaveButtonTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarSaveButtonTooltip", resourceCulture);
            }
        }
        
        internal static string PreviewTableTitle {
            get {
                return ResourceManager.GetString("PreviewTableTitle", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_DialogTitle {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_DialogTitle", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_ExaminingColumnProgressDescription {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_ExaminingColumnProgressDescription", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_ExcludeColumnsCheckboxText {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_ExcludeColumnsCheckboxText", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_ExcludeColumnsCheckboxTooltip {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_ExcludeColumnsCheckboxTooltip", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_LimitAll {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_LimitAll", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_LimitAllTooltip {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_LimitAllTooltip", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_LimitAppropriate {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_LimitAppropriate", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_LimitAppropriateTooltip {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_LimitAppropriateTooltip", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_LimitLabel {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_LimitLabel", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_LimitRecommended {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_LimitRecommended", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_LimitRecommendedTooltip {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_LimitRecommendedTooltip", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_MainDescription {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_MainDescription", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_NonUniqueErrorText {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_NonUniqueErrorText", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_RecommendedColumnsProgressDescription {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_RecommendedColumnsProgressDescription", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyDialog_ValidatingProgressDescription {
            get {
                return ResourceManager.GetString("PrimaryKeyDialog_ValidatingProgressDescription", resourceCulture);
            }
        }
        
        internal static string ProceedWithoutSaveMessage {
            get {
                return ResourceManager.GetString("ProceedWithoutSaveMessage", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_CreatingNewTag {
            get {
                return ResourceManager.GetString("ProgressDescription_CreatingNewTag", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_CreatingTagCollection {
            get {
                return ResourceManager.GetString("ProgressDescription_CreatingTagCollection", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_DeletingRows {
            get {
                return ResourceManager.GetString("ProgressDescription_DeletingRows", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_LoadingBackgroundImage {
            get {
                return ResourceManager.GetString("ProgressDescription_LoadingBackgroundImage", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_Cancelling {
            get {
                return ResourceManager.GetString("ProgressDialog_Cancelling", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_HideDetails {
            get {
                return ResourceManager.GetString("ProgressDialog_HideDetails", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_ProgressCanceled {
            get {
                return ResourceManager.GetString("ProgressDialog_ProgressCanceled", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_ProgressCompleted {
            get {
                return ResourceManager.GetString("ProgressDialog_ProgressCompleted", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_ProgressFailed {
            get {
                return ResourceManager.GetString("ProgressDialog_ProgressFailed", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_ProgressRunning {
            get {
                return ResourceManager.GetString("ProgressDialog_ProgressRunning", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_ProgressWaiting {
            get {
                return ResourceManager.GetString("ProgressDialog_ProgressWaiting", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_ShowDetails {
            get {
                return ResourceManager.GetString("ProgressDialog_ShowDetails", resourceCulture);
            }
        }
        
        internal static string ProgressDone {
            get {
                return ResourceManager.GetString("ProgressDone", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_DeleteRows {
            get {
                return ResourceManager.GetString("ProgressTitle_DeleteRows", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_ExportData {
            get {
                return ResourceManager.GetString("ProgressTitle_ExportData", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_LoadBackground {
            get {
                return ResourceManager.GetString("ProgressTitle_LoadBackground", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_NewTag {
            get {
                return ResourceManager.GetString("ProgressTitle_NewTag", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_NewTagCollection {
            get {
                return ResourceManager.GetString("ProgressTitle_NewTagCollection", resourceCulture);
            }
        }
        
        internal static string Prompt_ClickToSelectDate {
            get {
                return ResourceManager.GetString("Prompt_ClickToSelectDate", resourceCulture);
            }
        }
        
        internal static string Prompt_ErrorNumberOutsideRange {
            get {
                return ResourceManager.GetString("Prompt_ErrorNumberOutsideRange", resourceCulture);
            }
        }
        
        internal static string Prompt_ErrorProvideInteger {
            get {
                return ResourceManager.GetString("Prompt_ErrorProvideInteger", resourceCulture);
            }
        }
        
        internal static string Prompt_ErrorProvideNumber {
            get {
                return ResourceManager.GetString("Prompt_ErrorProvideNumber", resourceCulture);
            }
        }
        
        internal static string Prompt_False {
            get {
                return ResourceManager.GetString("Prompt_False", resourceCulture);
            }
        }
        
        internal static string Prompt_FileTooLarge {
            get {
                return ResourceManager.GetString("Prompt_FileTooLarge", resourceCulture);
            }
        }
        
        internal static string Prompt_FromLabel {
            get {
                return ResourceManager.GetString("Prompt_FromLabel", resourceCulture);
            }
        }
        
        internal static string Prompt_LoadFromFile {
            get {
                return ResourceManager.GetString("Prompt_LoadFromFile", resourceCulture);
            }
        }
        
        internal static string Prompt_LoadValuesLink {
            get {
                return ResourceManager.GetString("Prompt_LoadValuesLink", resourceCulture);
            }
        }
        
        internal static string Prompt_NoFoundValues {
            get {
                return ResourceManager.GetString("Prompt_NoFoundValues", resourceCulture);
            }
        }
        
        internal static string Prompt_OrLabel {
            get {
                return ResourceManager.GetString("Prompt_OrLabel", resourceCulture);
            }
        }
        
        internal static string Prompt_SelectOneValue {
            get {
                return ResourceManager.GetString("Prompt_SelectOneValue", resourceCulture);
            }
        }
        
        internal static string Prompt_SelectXOrMoreValues {
            get {
                return ResourceManager.GetString("Prompt_SelectXOrMoreValues", resourceCulture);
            }
        }
        
        internal static string Prompt_SelectXToYValues {
            get {
                return ResourceManager.GetString("Prompt_SelectXToYValues", resourceCulture);
            }
        }
        
        internal static string Prompt_SelectXValues {
            get {
                return ResourceManager.GetString("Prompt_SelectXValues", resourceCulture);
            }
        }
        
        internal static string Prompt_SeparatorComma {
            get {
                return ResourceManager.GetString("Prompt_SeparatorComma", resourceCulture);
            }
        }
        
        internal static string Prompt_SeparatorLabel {
            get {
                return ResourceManager.GetString("Prompt_SeparatorLabel", resourceCulture);
            }
        }
        
        internal static string Prompt_SeparatorNewLine {
            get {
                return ResourceManager.GetString("Prompt_SeparatorNewLine", resourceCulture);
            }
        }
        
        internal static string Prompt_SeparatorSemicolon {
            get {
                return ResourceManager.GetString("Prompt_SeparatorSemicolon", resourceCulture);
            }
        }
        
        internal static string Prompt_SeparatorSpace {
            get {
                return ResourceManager.GetString("Prompt_SeparatorSpace", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyDate {
            get {
                return ResourceManager.GetString("Prompt_SpecifyDate", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyDateTime {
            get {
                return ResourceManager.GetString("Prompt_SpecifyDateTime", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyDecimal {
            get {
                return ResourceManager.GetString("Prompt_SpecifyDecimal", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyDouble {
            get {
                return ResourceManager.GetString("Prompt_SpecifyDouble", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyFloat {
            get {
                return ResourceManager.GetString("Prompt_SpecifyFloat", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyInteger {
            get {
                return ResourceManager.GetString("Prompt_SpecifyInteger", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyLong {
            get {
                return ResourceManager.GetString("Prompt_SpecifyLong", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyRange {
            get {
                return ResourceManager.GetString("Prompt_SpecifyRange", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyTime {
            get {
                return ResourceManager.GetString("Prompt_SpecifyTime", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyValue {
            get {
                return ResourceManager.GetString("Prompt_SpecifyValue", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyXOrMoreValues {
            get {
                return ResourceManager.GetString("Prompt_SpecifyXOrMoreValues", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyXToYValues {
            get {
                return ResourceManager.GetString("Prompt_SpecifyXToYValues", resourceCulture);
            }
        }
        
        internal static string Prompt_SpecifyXValues {
            get {
                return ResourceManager.GetString("Prompt_SpecifyXValues", resourceCulture);
            }
        }
        
        internal static string Prompt_StepIndication {
            get {
                return ResourceManager.GetString("Prompt_StepIndication", resourceCulture);
            }
        }
        
        internal static string Prompt_ToLabel {
            get {
                return ResourceManager.GetString("Prompt_ToLabel", resourceCulture);
            }
        }
        
        internal static string Prompt_True {
            get {
                return ResourceManager.GetString("Prompt_True", resourceCulture);
            }
        }
        
        internal static string Prompt_TryFreeText {
            get {
                return ResourceManager.GetString("Prompt_TryFreeText", resourceCulture);
            }
        }
        
        internal static string Prompt_ValueCountFmt {
            get {
                return ResourceManager.GetString("Prompt_ValueCountFmt", resourceCulture);
            }
        }
        
        internal static string PromptOpenUpdatedAnalysis {
            get {
                return ResourceManager.GetString("PromptOpenUpdatedAnalysis", resourceCulture);
            }
        }
        
        internal static string PromptOpenUpdatedAnalysisTitle {
            get {
                return ResourceManager.GetString("PromptOpenUpdatedAnalysisTitle", resourceCulture);
            }
        }
        
        internal static string PromptTitle {
            get {
                return ResourceManager.GetString("PromptTitle", resourceCulture);
            }
        }
        
        internal static string PromptWizardPreparingText {
            get {
                return ResourceManager.GetString("PromptWizardPreparingText", resourceCulture);
            }
        }
        
        internal static string PropertiesMenuItemTitle {
            get {
                return ResourceManager.GetString("PropertiesMenuItemTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_100__stacked_bars {
            get {
                return ResourceManager.GetString("PropertiesPopout_100__stacked_bars", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_AddColorRule {
            get {
                return ResourceManager.GetString("PropertiesPopout_AddColorRule", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_All {
            get {
                return ResourceManager.GetString("PropertiesPopout_All", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Bar_percentage_decimals {
            get {
                return ResourceManager.GetString("PropertiesPopout_Bar_percentage_decimals", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Center_labels_on_items {
            get {
                return ResourceManager.GetString("PropertiesPopout_Center_labels_on_items", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Color {
            get {
                return ResourceManager.GetString("PropertiesPopout_Color", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ColorBoxes {
            get {
                return ResourceManager.GetString("PropertiesPopout_ColorBoxes", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ColorByMeasure {
            get {
                return ResourceManager.GetString("PropertiesPopout_ColorByMeasure", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Column {
            get {
                return ResourceManager.GetString("PropertiesPopout_Column", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Columns {
            get {
                return ResourceManager.GetString("PropertiesPopout_Columns", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ColumnsSectionHeader {
            get {
                return ResourceManager.GetString("PropertiesPopout_ColumnsSectionHeader", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_CombinationChart_BarWidth {
            get {
                return ResourceManager.GetString("PropertiesPopout_CombinationChart_BarWidth", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_CombinationChart_SortBy {
            get {
                return ResourceManager.GetString("PropertiesPopout_CombinationChart_SortBy", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ComparativeAxis {
            get {
                return ResourceManager.GetString("PropertiesPopout_ComparativeAxis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_CompensateMissing {
            get {
                return ResourceManager.GetString("PropertiesPopout_CompensateMissing", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Complete_bar {
            get {
                return ResourceManager.GetString("PropertiesPopout_Complete_bar", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_CrossTableFormattingListTitle {
            get {
                return ResourceManager.GetString("PropertiesPopout_CrossTableFormattingListTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Custom_color {
            get {
                return ResourceManager.GetString("PropertiesPopout_Custom_color", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Data {
            get {
                return ResourceManager.GetString("PropertiesPopout_Data", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Data_table {
            get {
                return ResourceManager.GetString("PropertiesPopout_Data_table", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Description {
            get {
                return ResourceManager.GetString("PropertiesPopout_Description", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Display_the_following_legend_items {
            get {
                return ResourceManager.GetString("PropertiesPopout_Display_the_following_legend_items", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Draw_as_stepped_lines {
            get {
                return ResourceManager.GetString("PropertiesPopout_Draw_as_stepped_lines", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Drawing_order {
            get {
                return ResourceManager.GetString("PropertiesPopout_Drawing_order", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Drawing_order_by {
            get {
                return ResourceManager.GetString("PropertiesPopout_Drawing_order_by", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Drawing_order_reverse {
            get {
                return ResourceManager.GetString("PropertiesPopout_Drawing_order_reverse", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Error_bars {
            get {
                return ResourceManager.GetString("PropertiesPopout_Error_bars", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_EvaluateColorRuleBy {
            get {
                return ResourceManager.GetString("PropertiesPopout_EvaluateColorRuleBy", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_EvaluateColorRuleByCellValues {
            get {
                return ResourceManager.GetString("PropertiesPopout_EvaluateColorRuleByCellValues", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FeatureByLabel {
            get {
                return ResourceManager.GetString("PropertiesPopout_FeatureByLabel", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Fixed_shape {
            get {
                return ResourceManager.GetString("PropertiesPopout_Fixed_shape", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Formatting {
            get {
                return ResourceManager.GetString("PropertiesPopout_Formatting", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FormattingCategoryAxis {
            get {
                return ResourceManager.GetString("PropertiesPopout_FormattingCategoryAxis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FormattingDifferentType {
            get {
                return ResourceManager.GetString("PropertiesPopout_FormattingDifferentType", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FormattingSetting {
            get {
                return ResourceManager.GetString("PropertiesPopout_FormattingSetting", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FormattingXAxis {
            get {
                return ResourceManager.GetString("PropertiesPopout_FormattingXAxis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FormattingYAxis {
            get {
                return ResourceManager.GetString("PropertiesPopout_FormattingYAxis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FormattingYAxisBottom {
            get {
                return ResourceManager.GetString("PropertiesPopout_FormattingYAxisBottom", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FormattingYAxisLeft {
            get {
                return ResourceManager.GetString("PropertiesPopout_FormattingYAxisLeft", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FormattingYAxisRight {
            get {
                return ResourceManager.GetString("PropertiesPopout_FormattingYAxisRight", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_FormattingYAxisTop {
            get {
                return ResourceManager.GetString("PropertiesPopout_FormattingYAxisTop", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_GeographicLocationSectionTitle {
            get {
                return ResourceManager.GetString("PropertiesPopout_GeographicLocationSectionTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Include_error_bars_in_axis_range {
            get {
                return ResourceManager.GetString("PropertiesPopout_Include_error_bars_in_axis_range", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_IncludeSparklineOrigin {
            get {
                return ResourceManager.GetString("PropertiesPopout_IncludeSparklineOrigin", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Individual_values {
            get {
                return ResourceManager.GetString("PropertiesPopout_Individual_values", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_InsidePie {
            get {
                return ResourceManager.GetString("PropertiesPopout_InsidePie", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Jitter_X {
            get {
                return ResourceManager.GetString("PropertiesPopout_Jitter_X", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Jitter_Y {
            get {
                return ResourceManager.GetString("PropertiesPopout_Jitter_Y", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Jittering {
            get {
                return ResourceManager.GetString("PropertiesPopout_Jittering", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_LabelBy {
            get {
                return ResourceManager.GetString("PropertiesPopout_LabelBy", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_LabelPosition {
            get {
                return ResourceManager.GetString("PropertiesPopout_LabelPosition", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_LayoutSectionTitle {
            get {
                return ResourceManager.GetString("PropertiesPopout_LayoutSectionTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Left {
            get {
                return ResourceManager.GetString("PropertiesPopout_Left", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Legend {
            get {
                return ResourceManager.GetString("PropertiesPopout_Legend", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_LegendMaxValuesPerLegendItem {
            get {
                return ResourceManager.GetString("PropertiesPopout_LegendMaxValuesPerLegendItem", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_LegendSettingsHeader {
            get {
                return ResourceManager.GetString("PropertiesPopout_LegendSettingsHeader", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_LimitingMarkingsEmptyBehaviorHeader {
            get {
                return ResourceManager.GetString("PropertiesPopout_LimitingMarkingsEmptyBehaviorHeader", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_LimitingMarkingsEmptyBehaviorShowAll {
            get {
                return ResourceManager.GetString("PropertiesPopout_LimitingMarkingsEmptyBehaviorShowAll", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_LimitingMarkingsEmptyBehaviorShowEmpty {
            get {
                return ResourceManager.GetString("PropertiesPopout_LimitingMarkingsEmptyBehaviorShowEmpty", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_LimitingMarkingsEmptyBehaviorShowMessage {
            get {
                return ResourceManager.GetString("PropertiesPopout_LimitingMarkingsEmptyBehaviorShowMessage", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Line_by {
            get {
                return ResourceManager.GetString("PropertiesPopout_Line_by", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Line_Connection {
            get {
                return ResourceManager.GetString("PropertiesPopout_Line_Connection", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Line_Draw_a_separate_line_per_value_in {
            get {
                return ResourceManager.GetString("PropertiesPopout_Line_Draw_a_separate_line_per_value_in", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Line_identifier {
            get {
                return ResourceManager.GetString("PropertiesPopout_Line_identifier", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Lower_error {
            get {
                return ResourceManager.GetString("PropertiesPopout_Lower_error", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Manual_layout {
            get {
                return ResourceManager.GetString("PropertiesPopout_Manual_layout", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartAutoZoom {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartAutoZoom", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartCrsText {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartCrsText", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartShowDatumShiftWarnings {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartShowDatumShiftWarnings", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartShowGeocodingWarnings {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartShowGeocodingWarnings", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartShowInteractionModeControl {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartShowInteractionModeControl", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartShowInteractionOverlay {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartShowInteractionOverlay", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartShowLayersControlInVisualization {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartShowLayersControlInVisualization", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartShowNavigationControls {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartShowNavigationControls", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartShowScale {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartShowScale", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapChartShowSearchField {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapChartShowSearchField", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapXColumnLabel {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapXColumnLabel", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MapYColumnLabel {
            get {
                return ResourceManager.GetString("PropertiesPopout_MapYColumnLabel", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Marker_size {
            get {
                return ResourceManager.GetString("PropertiesPopout_Marker_size", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MarkerAndLineSectionTitle {
            get {
                return ResourceManager.GetString("PropertiesPopout_MarkerAndLineSectionTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MarkerByLabel {
            get {
                return ResourceManager.GetString("PropertiesPopout_MarkerByLabel", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MarkersSectionTitle {
            get {
                return ResourceManager.GetString("PropertiesPopout_MarkersSectionTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Marking {
            get {
                return ResourceManager.GetString("PropertiesPopout_Marking", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MarkingCombination_All {
            get {
                return ResourceManager.GetString("PropertiesPopout_MarkingCombination_All", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MarkingCombination_Any {
            get {
                return ResourceManager.GetString("PropertiesPopout_MarkingCombination_Any", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MarkingCombinationHeader {
            get {
                return ResourceManager.GetString("PropertiesPopout_MarkingCombinationHeader", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MarkingLimitsHeader {
            get {
                return ResourceManager.GetString("PropertiesPopout_MarkingLimitsHeader", resourceCulture);
            }
        }
    }
}
