namespace Elteno.Dxp.Forms.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class Resources {

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap RemoveLink {
            get {
                object obj = ResourceManager.GetObject("RemoveLink", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RemoveTagFromAllRows {
            get {
                return ResourceManager.GetString("RemoveTagFromAllRows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RemoveTagFromMarked {
            get {
                return ResourceManager.GetString("RemoveTagFromMarked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RemoveTagsFromMarked {
            get {
                return ResourceManager.GetString("RemoveTagsFromMarked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RemoveTransformationProgressDescription {
            get {
                return ResourceManager.GetString("RemoveTransformationProgressDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RemoveTransformationProgressTitle {
            get {
                return ResourceManager.GetString("RemoveTransformationProgressTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RenameDataColumnEmptyName {
            get {
                return ResourceManager.GetString("RenameDataColumnEmptyName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RenameDataTableNameEmpty {
            get {
                return ResourceManager.GetString("RenameDataTableNameEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RenameDataTableNameNonUnique {
            get {
                return ResourceManager.GetString("RenameDataTableNameNonUnique", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RenameGroupValidationText {
            get {
                return ResourceManager.GetString("RenameGroupValidationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RenamePageTitleEmpty {
            get {
                return ResourceManager.GetString("RenamePageTitleEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RenameSchemeDialogTitle {
            get {
                return ResourceManager.GetString("RenameSchemeDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RepairTableProgressDescription {
            get {
                return ResourceManager.GetString("RepairTableProgressDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RepairTableProgressGetSchema {
            get {
                return ResourceManager.GetString("RepairTableProgressGetSchema", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RepairTableProgressGetTableRelations {
            get {
                return ResourceManager.GetString("RepairTableProgressGetTableRelations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RepairTableProgressGetTableSchema {
            get {
                return ResourceManager.GetString("RepairTableProgressGetTableSchema", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RepairTableProgressTitle {
            get {
                return ResourceManager.GetString("RepairTableProgressTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Replace {
            get {
                object obj = ResourceManager.GetObject("Replace", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ReplaceConnectionProgressDescription {
            get {
                return ResourceManager.GetString("ReplaceConnectionProgressDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ReplaceConnectionProgressTitle {
            get {
                return ResourceManager.GetString("ReplaceConnectionProgressTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ReplaceQuestion {
            get {
                return ResourceManager.GetString("ReplaceQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ReplaceValueMenuItemText {
            get {
                return ResourceManager.GetString("ReplaceValueMenuItemText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Reset {
            get {
                object obj = ResourceManager.GetObject("Reset", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ResetDocumentFontsWhenApplyingTheme {
            get {
                return ResourceManager.GetString("ResetDocumentFontsWhenApplyingTheme", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ResultingExpressionNotApplicable {
            get {
                return ResourceManager.GetString("ResultingExpressionNotApplicable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ReverseBarSegmentOrder {
            get {
                return ResourceManager.GetString("ReverseBarSegmentOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ReviewScriptToMakeItTrusted {
            get {
                return ResourceManager.GetString("ReviewScriptToMakeItTrusted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RightScaleLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("RightScaleLabelsFontSettingsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RowAxisPropertyDialogTitle {
            get {
                return ResourceManager.GetString("RowAxisPropertyDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RowAxisTitlePrintFontSettingsName {
            get {
                return ResourceManager.GetString("RowAxisTitlePrintFontSettingsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RowMethodExpressionTrayControlModelMenu {
            get {
                return ResourceManager.GetString("RowMethodExpressionTrayControlModelMenu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RuleBuilderDialogAddRuleTitle {
            get {
                return ResourceManager.GetString("RuleBuilderDialogAddRuleTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RuleBuilderDialogEditRuleTitle {
            get {
                return ResourceManager.GetString("RuleBuilderDialogEditRuleTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RuleBuilderDialogInvalidCondition {
            get {
                return ResourceManager.GetString("RuleBuilderDialogInvalidCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string RulesPropertyDialogTitle {
            get {
                return ResourceManager.GetString("RulesPropertyDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Run {
            get {
                object obj = ResourceManager.GetObject("Run", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Save {
            get {
                object obj = ResourceManager.GetObject("Save", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SaveAs {
            get {
                object obj = ResourceManager.GetObject("SaveAs", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveChangesQuestion {
            get {
                return ResourceManager.GetString("SaveChangesQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveChangesToLibraryQuestion {
            get {
                return ResourceManager.GetString("SaveChangesToLibraryQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveDataFunctionDefinitionToAnalysis {
            get {
                return ResourceManager.GetString("SaveDataFunctionDefinitionToAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveElementRemoved {
            get {
                return ResourceManager.GetString("SaveElementRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileDirecoryMissing {
            get {
                return ResourceManager.GetString("SaveFileDirecoryMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileHiddenReplace {
            get {
                return ResourceManager.GetString("SaveFileHiddenReplace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileInvalidDrive {
            get {
                return ResourceManager.GetString("SaveFileInvalidDrive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileInvalidPath {
            get {
                return ResourceManager.GetString("SaveFileInvalidPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileLocked {
            get {
                return ResourceManager.GetString("SaveFileLocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileMessageTitle {
            get {
                return ResourceManager.GetString("SaveFileMessageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileNoPermissions {
            get {
                return ResourceManager.GetString("SaveFileNoPermissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileOutOfMemory {
            get {
                return ResourceManager.GetString("SaveFileOutOfMemory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileOverwriteEarlierVersion {
            get {
                return ResourceManager.GetString("SaveFileOverwriteEarlierVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFilePathTooLong {
            get {
                return ResourceManager.GetString("SaveFilePathTooLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileReadOnly {
            get {
                return ResourceManager.GetString("SaveFileReadOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileReplace {
            get {
                return ResourceManager.GetString("SaveFileReplace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileTitle {
            get {
                return ResourceManager.GetString("SaveFileTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFileUnknownError {
            get {
                return ResourceManager.GetString("SaveFileUnknownError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SaveFunctionDefinition {
            get {
                return ResourceManager.GetString("SaveFunctionDefinition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ScaleCategorical {
            get {
                object obj = ResourceManager.GetObject("ScaleCategorical", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenu_ShowZoomSlider {
            get {
                return ResourceManager.GetString("ScaleContextMenu.ShowZoomSlider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuCategorical {
            get {
                return ResourceManager.GetString("ScaleContextMenuCategorical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuCategories {
            get {
                return ResourceManager.GetString("ScaleContextMenuCategories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuCategories_ShowAllValues {
            get {
                return ResourceManager.GetString("ScaleContextMenuCategories_ShowAllValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuCategories_ShowFilteredRange {
            get {
                return ResourceManager.GetString("ScaleContextMenuCategories_ShowFilteredRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuCategories_ShowFilteredValues {
            get {
                return ResourceManager.GetString("ScaleContextMenuCategories_ShowFilteredValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuContinuous {
            get {
                return ResourceManager.GetString("ScaleContextMenuContinuous", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuDualScales {
            get {
                return ResourceManager.GetString("ScaleContextMenuDualScales", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuEvaluationMode {
            get {
                return ResourceManager.GetString("ScaleContextMenuEvaluationMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuEvaluationMode_AllData {
            get {
                return ResourceManager.GetString("ScaleContextMenuEvaluationMode_AllData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuEvaluationMode_FilteredData {
            get {
                return ResourceManager.GetString("ScaleContextMenuEvaluationMode_FilteredData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuFormatting {
            get {
                return ResourceManager.GetString("ScaleContextMenuFormatting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuFormattingProperties {
            get {
                return ResourceManager.GetString("ScaleContextMenuFormattingProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuFormattingShortNumber {
            get {
                return ResourceManager.GetString("ScaleContextMenuFormattingShortNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuFormattingShortNumberNone {
            get {
                return ResourceManager.GetString("ScaleContextMenuFormattingShortNumberNone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuHorizontalLabels {
            get {
                return ResourceManager.GetString("ScaleContextMenuHorizontalLabels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuIncludeOrigin {
            get {
                return ResourceManager.GetString("ScaleContextMenuIncludeOrigin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuLogScale {
            get {
                return ResourceManager.GetString("ScaleContextMenuLogScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuMultipleScales {
            get {
                return ResourceManager.GetString("ScaleContextMenuMultipleScales", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuProperties {
            get {
                return ResourceManager.GetString("ScaleContextMenuProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuReverse {
            get {
                return ResourceManager.GetString("ScaleContextMenuReverse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuShowGridlines {
            get {
                return ResourceManager.GetString("ScaleContextMenuShowGridlines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuShowLabels {
            get {
                return ResourceManager.GetString("ScaleContextMenuShowLabels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuSingleScale {
            get {
                return ResourceManager.GetString("ScaleContextMenuSingleScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleContextMenuVerticalLabels {
            get {
                return ResourceManager.GetString("ScaleContextMenuVerticalLabels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ScaleContinuous {
            get {
                object obj = ResourceManager.GetObject("ScaleContinuous", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("ScaleLabelsFontSettingsName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ScaleLabelsHorizontal {
            get {
                object obj = ResourceManager.GetObject("ScaleLabelsHorizontal", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleLabelsRendererSettingsDialogSizeLabelText {
            get {
                return ResourceManager.GetString("ScaleLabelsRendererSettingsDialogSizeLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ScaleLabelsVertical {
            get {
                object obj = ResourceManager.GetObject("ScaleLabelsVertical", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleTitleBottom {
            get {
                return ResourceManager.GetString("ScaleTitleBottom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScaleTitleTop {
            get {
                return ResourceManager.GetString("ScaleTitleTop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ScatterPlot {
            get {
                object obj = ResourceManager.GetObject("ScatterPlot", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ScatterPlot3D {
            get {
                object obj = ResourceManager.GetObject("ScatterPlot3D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScatterPlot3DPropertyInformation {
            get {
                return ResourceManager.GetString("ScatterPlot3DPropertyInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScatterPlotLineConnectionPropertyPageTitle {
            get {
                return ResourceManager.GetString("ScatterPlotLineConnectionPropertyPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScatterPlotMarkerShapePropertyPageTitle {
            get {
                return ResourceManager.GetString("ScatterPlotMarkerShapePropertyPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScatterPlotMarkerSizePropertyPageTitle {
            get {
                return ResourceManager.GetString("ScatterPlotMarkerSizePropertyPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SchemaRefreshBrokeVjvPrompt {
            get {
                return ResourceManager.GetString("SchemaRefreshBrokeVjvPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SchemeListControlAsynchronousProgressTitleUpdatingList {
            get {
                return ResourceManager.GetString("SchemeListControlAsynchronousProgressTitleUpdatingList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScintillaTextBoxAddInputParameter {
            get {
                return ResourceManager.GetString("ScintillaTextBoxAddInputParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScintillaTextBoxAddOutputParameter {
            get {
                return ResourceManager.GetString("ScintillaTextBoxAddOutputParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScintillaTextBoxCopy {
            get {
                return ResourceManager.GetString("ScintillaTextBoxCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScintillaTextBoxCut {
            get {
                return ResourceManager.GetString("ScintillaTextBoxCut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScintillaTextBoxDelete {
            get {
                return ResourceManager.GetString("ScintillaTextBoxDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScintillaTextBoxPaste {
            get {
                return ResourceManager.GetString("ScintillaTextBoxPaste", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScintillaTextBoxRedo {
            get {
                return ResourceManager.GetString("ScintillaTextBoxRedo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScintillaTextBoxSelectAll {
            get {
                return ResourceManager.GetString("ScintillaTextBoxSelectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScintillaTextBoxUndo {
            get {
                return ResourceManager.GetString("ScintillaTextBoxUndo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptArgumentControl_SelectDataTable {
            get {
                return ResourceManager.GetString("ScriptArgumentControl_SelectDataTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptArgumentControl_SelectPage {
            get {
                return ResourceManager.GetString("ScriptArgumentControl_SelectPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptArgumentControl_SelectVisualization {
            get {
                return ResourceManager.GetString("ScriptArgumentControl_SelectVisualization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptEditDialogForExamplesOfJavaScriptsSeeHelp {
            get {
                return ResourceManager.GetString("ScriptEditDialogForExamplesOfJavaScriptsSeeHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptEditDialogOutputTextBoxLabel {
            get {
                return ResourceManager.GetString("ScriptEditDialogOutputTextBoxLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string scriptEditDialogOutputTextBoxLabelError {
            get {
                return ResourceManager.GetString("scriptEditDialogOutputTextBoxLabelError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string scriptEditDialogOutputTextBoxLabelErrorDetail {
            get {
                return ResourceManager.GetString("scriptEditDialogOutputTextBoxLabelErrorDetail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptEditDialogTitleAdd {
            get {
                return ResourceManager.GetString("ScriptEditDialogTitleAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptEditDialogTitleEdit {
            get {
                return ResourceManager.GetString("ScriptEditDialogTitleEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptEditDialogTitleReview {
            get {
                return ResourceManager.GetString("ScriptEditDialogTitleReview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptEditDialogTrustButtonText {
            get {
                return ResourceManager.GetString("ScriptEditDialogTrustButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptImportSuccessful {
            get {
                return ResourceManager.GetString("ScriptImportSuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptParameterEditDialogTitleAdd {
            get {
                return ResourceManager.GetString("ScriptParameterEditDialogTitleAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptParameterEditDialogTitleEdit {
            get {
                return ResourceManager.GetString("ScriptParameterEditDialogTitleEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptSelectorControl_DeleteScriptConfirmation {
            get {
                return ResourceManager.GetString("ScriptSelectorControl_DeleteScriptConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptSelectorControl_ScriptLimitationsInWebOnCloud {
            get {
                return ResourceManager.GetString("ScriptSelectorControl_ScriptLimitationsInWebOnCloud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptSelectorControl_ScriptNotTrusted {
            get {
                return ResourceManager.GetString("ScriptSelectorControl_ScriptNotTrusted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptSelectorControl_ScriptsNeedToBeTrustedInLibraryForWeb {
            get {
                return ResourceManager.GetString("ScriptSelectorControl_ScriptsNeedToBeTrustedInLibraryForWeb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptSelectorControl_ScriptTrustedByYou {
            get {
                return ResourceManager.GetString("ScriptSelectorControl_ScriptTrustedByYou", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptSelectorControlTrustAllButtonClickConfirmation {
            get {
                return ResourceManager.GetString("ScriptSelectorControlTrustAllButtonClickConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ScriptSupportDisabledMessage {
            get {
                return ResourceManager.GetString("ScriptSupportDisabledMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Search {
            get {
                object obj = ResourceManager.GetObject("Search", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SearchBoxPlaceholder {
            get {
                return ResourceManager.GetString("SearchBoxPlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SearchingLibrary {
            get {
                return ResourceManager.GetString("SearchingLibrary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SearchResultNoteShort {
            get {
                return ResourceManager.GetString("SearchResultNoteShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SearchResultSeparator {
            get {
                return ResourceManager.GetString("SearchResultSeparator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SearchResultsFolder {
            get {
                return ResourceManager.GetString("SearchResultsFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectColumnsHierarchyLevel {
            get {
                return ResourceManager.GetString("SelectColumnsHierarchyLevel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectColumnsNoCommonSettings {
            get {
                return ResourceManager.GetString("SelectColumnsNoCommonSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectColumnsSelectAColumn {
            get {
                return ResourceManager.GetString("SelectColumnsSelectAColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectDataConnectionInLibrary {
            get {
                return ResourceManager.GetString("SelectDataConnectionInLibrary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectDataSourceInLibrary {
            get {
                return ResourceManager.GetString("SelectDataSourceInLibrary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectDestinationFolderTitle {
            get {
                return ResourceManager.GetString("SelectDestinationFolderTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectedColumn {
            get {
                return ResourceManager.GetString("SelectedColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectedColumns {
            get {
                return ResourceManager.GetString("SelectedColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectedColumnString {
            get {
                return ResourceManager.GetString("SelectedColumnString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectionConstraintRangeNegative {
            get {
                return ResourceManager.GetString("SelectionConstraintRangeNegative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectionsPropertyDialogTitle {
            get {
                return ResourceManager.GetString("SelectionsPropertyDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectVirtualJoinViewDialog_LoadMethodHeader {
            get {
                return ResourceManager.GetString("SelectVirtualJoinViewDialog_LoadMethodHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectVirtualJoinViewDialog_UnsupportedViewToolTip {
            get {
                return ResourceManager.GetString("SelectVirtualJoinViewDialog_UnsupportedViewToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SelectVirtualJoinViewDialog_ViewHeader {
            get {
                return ResourceManager.GetString("SelectVirtualJoinViewDialog_ViewHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SeriesPropertyDialogTitle {
            get {
                return ResourceManager.GetString("SeriesPropertyDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SetNumberOfColumnsLowerThanMinimum {
            get {
                return ResourceManager.GetString("SetNumberOfColumnsLowerThanMinimum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SetPrimaryGroupError {
            get {
                return ResourceManager.GetString("SetPrimaryGroupError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SetPrimaryGroupErrorTitle {
            get {
                return ResourceManager.GetString("SetPrimaryGroupErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShareColoringDialogImportedSchemeName {
            get {
                return ResourceManager.GetString("ShareColoringDialogImportedSchemeName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string Show {
            get {
                return ResourceManager.GetString("Show", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowAll {
            get {
                return ResourceManager.GetString("ShowAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowAllSeriesAsBars {
            get {
                return ResourceManager.GetString("ShowAllSeriesAsBars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowAllSeriesAsLines {
            get {
                return ResourceManager.GetString("ShowAllSeriesAsLines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowColumnDendrogram {
            get {
                return ResourceManager.GetString("ShowColumnDendrogram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowEmpty {
            get {
                return ResourceManager.GetString("ShowEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowHidePanelSettings {
            get {
                return ResourceManager.GetString("ShowHidePanelSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowMessage {
            get {
                return ResourceManager.GetString("ShowMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowPropertiesDisplayName {
            get {
                return ResourceManager.GetString("ShowPropertiesDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowPruneLine {
            get {
                return ResourceManager.GetString("ShowPruneLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowRowDendrogram {
            get {
                return ResourceManager.GetString("ShowRowDendrogram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowSeriesAsBars {
            get {
                return ResourceManager.GetString("ShowSeriesAsBars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string ShowSeriesAsLine {
            get {
                return ResourceManager.GetString("ShowSeriesAsLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SideBySide {
            get {
                object obj = ResourceManager.GetObject("SideBySide", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SideBySideBars {
            get {
                object obj = ResourceManager.GetObject("SideBySideBars", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SideBySideBarsText {
            get {
                return ResourceManager.GetString("SideBySideBarsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SingleScale {
            get {
                object obj = ResourceManager.GetObject("SingleScale", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SingleValueParameter_CellValue {
            get {
                return ResourceManager.GetString("SingleValueParameter_CellValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SortBarsByValueText {
            get {
                return ResourceManager.GetString("SortBarsByValueText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SortOrderDown {
            get {
                object obj = ResourceManager.GetObject("SortOrderDown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SortOrderPropertyDialogTitle {
            get {
                return ResourceManager.GetString("SortOrderPropertyDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SortOrderUp {
            get {
                object obj = ResourceManager.GetObject("SortOrderUp", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SourceColumnExpressionControl_EmptyValueError {
            get {
                return ResourceManager.GetString("SourceColumnExpressionControl_EmptyValueError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SpaceOnlyColumnName {
            get {
                return ResourceManager.GetString("SpaceOnlyColumnName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SparklineIcon16x16 {
            get {
                object obj = ResourceManager.GetObject("SparklineIcon16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SparklinesAppearancePropertyPageTitle {
            get {
                return ResourceManager.GetString("SparklinesAppearancePropertyPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string SparklinesAxesPropertyPageTitle {
            get {
                return ResourceManager.GetString("SparklinesAxesPropertyPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Stack {
            get {
                object obj = ResourceManager.GetObject("Stack", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap StackedBars {
            get {
                object obj = ResourceManager.GetObject("StackedBars", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string StackedBarsText {
            get {
                return ResourceManager.GetString("StackedBarsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string StandardTileLayerPropertyPage_ThemeDefault {
            get {
                return ResourceManager.GetString("StandardTileLayerPropertyPage_ThemeDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap StartConversation {
            get {
                object obj = ResourceManager.GetObject("StartConversation", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string StatisticsTablePropertyDialogTitle {
            get {
                return ResourceManager.GetString("StatisticsTablePropertyDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string String2 {
            get {
                return ResourceManager.GetString("String2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        internal static string StylingPropertyDialogTitle {
            get {
                return ResourceManager.GetString("StylingPropertyDialogTitle", resourceCulture);
            }
        }
    }
}
