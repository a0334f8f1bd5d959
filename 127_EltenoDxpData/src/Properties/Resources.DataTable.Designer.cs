namespace Elteno.Dxp.Data.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class Resources {
        
        internal static string DataTableHistory_ColumnProperty {
            get {
                return ResourceManager.GetString("DataTableHistory_ColumnProperty", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ColumnPropertyHeader {
            get {
                return ResourceManager.GetString("DataTableHistory_ColumnPropertyHeader", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Columns {
            get {
                return ResourceManager.GetString("DataTableHistory_Columns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ConvertedFalseTo {
            get {
                return ResourceManager.GetString("DataTableHistory_ConvertedFalseTo", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ConvertTrueTo {
            get {
                return ResourceManager.GetString("DataTableHistory_ConvertTrueTo", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_CustomExpression {
            get {
                return ResourceManager.GetString("DataTableHistory_CustomExpression", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DatabaseConnectionString {
            get {
                return ResourceManager.GetString("DataTableHistory_DatabaseConnectionString", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DatabaseSelectProvider {
            get {
                return ResourceManager.GetString("DataTableHistory_DatabaseSelectProvider", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DatabaseSourceDescription {
            get {
                return ResourceManager.GetString("DataTableHistory_DatabaseSourceDescription", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DatabaseSQLStatement {
            get {
                return ResourceManager.GetString("DataTableHistory_DatabaseSQLStatement", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DataFromLibrary {
            get {
                return ResourceManager.GetString("DataTableHistory_DataFromLibrary", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DataFromStream {
            get {
                return ResourceManager.GetString("DataTableHistory_DataFromStream", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DataFunctionInstance {
            get {
                return ResourceManager.GetString("DataTableHistory_DataFunctionInstance", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DataInDataTable {
            get {
                return ResourceManager.GetString("DataTableHistory_DataInDataTable", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DataLimitedBy {
            get {
                return ResourceManager.GetString("DataTableHistory_DataLimitedBy", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DataTable {
            get {
                return ResourceManager.GetString("DataTableHistory_DataTable", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DataTablePropertyHeader {
            get {
                return ResourceManager.GetString("DataTableHistory_DataTablePropertyHeader", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DataTableSourceDescription {
            get {
                return ResourceManager.GetString("DataTableHistory_DataTableSourceDescription", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DataTableSourceTableRemoved {
            get {
                return ResourceManager.GetString("DataTableHistory_DataTableSourceTableRemoved", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Description {
            get {
                return ResourceManager.GetString("DataTableHistory_Description", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_DocumentPropertyHeader {
            get {
                return ResourceManager.GetString("DataTableHistory_DocumentPropertyHeader", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_EmbeddedDataSourceDescription {
            get {
                return ResourceManager.GetString("DataTableHistory_EmbeddedDataSourceDescription", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_EmbeddedDataSourceDisplayName {
            get {
                return ResourceManager.GetString("DataTableHistory_EmbeddedDataSourceDisplayName", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_EmptyValuesIncluded {
            get {
                return ResourceManager.GetString("DataTableHistory_EmptyValuesIncluded", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ExcludedColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_ExcludedColumns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Expression {
            get {
                return ResourceManager.GetString("DataTableHistory_Expression", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ExpressionTransformationWhereClause {
            get {
                return ResourceManager.GetString("DataTableHistory_ExpressionTransformationWhereClause", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ExtensionName {
            get {
                return ResourceManager.GetString("DataTableHistory_ExtensionName", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ExternalProducerSourceRemoved {
            get {
                return ResourceManager.GetString("DataTableHistory_ExternalProducerSourceRemoved", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_FileLocationDescription {
            get {
                return ResourceManager.GetString("DataTableHistory_FileLocationDescription", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_FileSourceDescription {
            get {
                return ResourceManager.GetString("DataTableHistory_FileSourceDescription", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ForColumn {
            get {
                return ResourceManager.GetString("DataTableHistory_ForColumn", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_FormatString {
            get {
                return ResourceManager.GetString("DataTableHistory_FormatString", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_FreezeColumnsMenuPath {
            get {
                return ResourceManager.GetString("DataTableHistory_FreezeColumnsMenuPath", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_FunctionName {
            get {
                return ResourceManager.GetString("DataTableHistory_FunctionName", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_HideColumn {
            get {
                return ResourceManager.GetString("DataTableHistory_HideColumn", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_HideHierarchy {
            get {
                return ResourceManager.GetString("DataTableHistory_HideHierarchy", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_HierarchyLevels {
            get {
                return ResourceManager.GetString("DataTableHistory_HierarchyLevels", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_IgnoreColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_IgnoreColumns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_IncludedHierarchy {
            get {
                return ResourceManager.GetString("DataTableHistory_IncludedHierarchy", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_InformationLink {
            get {
                return ResourceManager.GetString("DataTableHistory_InformationLink", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_InputExpression {
            get {
                return ResourceManager.GetString("DataTableHistory_InputExpression", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_InputHandlerType {
            get {
                return ResourceManager.GetString("DataTableHistory_InputHandlerType", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_InputLimitedToMaximumRows {
            get {
                return ResourceManager.GetString("DataTableHistory_InputLimitedToMaximumRows", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_InputParameter {
            get {
                return ResourceManager.GetString("DataTableHistory_InputParameter", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_InputParameters {
            get {
                return ResourceManager.GetString("DataTableHistory_InputParameters", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Inputs {
            get {
                return ResourceManager.GetString("DataTableHistory_Inputs", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_InputUseDistinct {
            get {
                return ResourceManager.GetString("DataTableHistory_InputUseDistinct", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_InvalidCalculatedColumn {
            get {
                return ResourceManager.GetString("DataTableHistory_InvalidCalculatedColumn", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_InvalidHierarchy {
            get {
                return ResourceManager.GetString("DataTableHistory_InvalidHierarchy", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_JoinColumnsType {
            get {
                return ResourceManager.GetString("DataTableHistory_JoinColumnsType", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_JoinedColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_JoinedColumns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_JoiningColumnsWithTable {
            get {
                return ResourceManager.GetString("DataTableHistory_JoiningColumnsWithTable", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_JoinTypeFullOuterJoin {
            get {
                return ResourceManager.GetString("DataTableHistory_JoinTypeFullOuterJoin", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_JoinTypeInnerJoin {
            get {
                return ResourceManager.GetString("DataTableHistory_JoinTypeInnerJoin", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_JoinTypeLeftOuterJoin {
            get {
                return ResourceManager.GetString("DataTableHistory_JoinTypeLeftOuterJoin", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_JoinTypeLeftSingleMatchJoin {
            get {
                return ResourceManager.GetString("DataTableHistory_JoinTypeLeftSingleMatchJoin", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_JoinTypeRightOuterJoin {
            get {
                return ResourceManager.GetString("DataTableHistory_JoinTypeRightOuterJoin", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_JoinTypeRightSingleMatchJoin {
            get {
                return ResourceManager.GetString("DataTableHistory_JoinTypeRightSingleMatchJoin", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_KeepDecimalPoint {
            get {
                return ResourceManager.GetString("DataTableHistory_KeepDecimalPoint", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_KeepMatch {
            get {
                return ResourceManager.GetString("DataTableHistory_KeepMatch", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_KeepThousandsSeparator {
            get {
                return ResourceManager.GetString("DataTableHistory_KeepThousandsSeparator", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_LevelConvertedToANumber {
            get {
                return ResourceManager.GetString("DataTableHistory_LevelConvertedToANumber", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_LibraryId {
            get {
                return ResourceManager.GetString("DataTableHistory_LibraryId", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_LibraryIdentifier {
            get {
                return ResourceManager.GetString("DataTableHistory_LibraryIdentifier", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_LibraryPath {
            get {
                return ResourceManager.GetString("DataTableHistory_LibraryPath", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Locale {
            get {
                return ResourceManager.GetString("DataTableHistory_Locale", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Manual {
            get {
                return ResourceManager.GetString("DataTableHistory_Manual", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ManualValue {
            get {
                return ResourceManager.GetString("DataTableHistory_ManualValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_MappedInput {
            get {
                return ResourceManager.GetString("DataTableHistory_MappedInput", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_MappedOutput {
            get {
                return ResourceManager.GetString("DataTableHistory_MappedOutput", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Mask {
            get {
                return ResourceManager.GetString("DataTableHistory_Mask", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_MatchColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_MatchColumns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_MatchingBehavior {
            get {
                return ResourceManager.GetString("DataTableHistory_MatchingBehavior", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_MedianValue {
            get {
                return ResourceManager.GetString("DataTableHistory_MedianValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_MissingExtension {
            get {
                return ResourceManager.GetString("DataTableHistory_MissingExtension", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Name {
            get {
                return ResourceManager.GetString("DataTableHistory_Name", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_NewColumnName {
            get {
                return ResourceManager.GetString("DataTableHistory_NewColumnName", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_NextValue {
            get {
                return ResourceManager.GetString("DataTableHistory_NextValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Normalization_ColumnNames {
            get {
                return ResourceManager.GetString("DataTableHistory_Normalization_ColumnNames", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Normalization_ColumnNames_AddNormalized {
            get {
                return ResourceManager.GetString("DataTableHistory_Normalization_ColumnNames_AddNormalized", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Normalization_ColumnNames_KeepName {
            get {
                return ResourceManager.GetString("DataTableHistory_Normalization_ColumnNames_KeepName", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Normalization_ColumnNames_UseExpression {
            get {
                return ResourceManager.GetString("DataTableHistory_Normalization_ColumnNames_UseExpression", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Normalization_SelectedColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_Normalization_SelectedColumns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Normalization_Settings_BaselineColumn {
            get {
                return ResourceManager.GetString("DataTableHistory_Normalization_Settings_BaselineColumn", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Normalization_Settings_Method {
            get {
                return ResourceManager.GetString("DataTableHistory_Normalization_Settings_Method", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Normalization_Settings_Percentage {
            get {
                return ResourceManager.GetString("DataTableHistory_Normalization_Settings_Percentage", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_NumberUsedAs {
            get {
                return ResourceManager.GetString("DataTableHistory_NumberUsedAs", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandColumnFilter {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandColumnFilter", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandNamedParameter {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandNamedParameter", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandParameterExpression {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandParameterExpression", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandParameterLimitedByActiveFiltering {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandParameterLimitedByActiveFiltering", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandParameterLimitedBySelections {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandParameterLimitedBySelections", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandParameterRowCountLimit {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandParameterRowCountLimit", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandProcedureParameter {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandProcedureParameter", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandRangeFromColumn {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandRangeFromColumn", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandRangeMax {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandRangeMax", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandRangeMin {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandRangeMin", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OnDemandSettings {
            get {
                return ResourceManager.GetString("DataTableHistory_OnDemandSettings", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OutputAdaptedFromInputParameter {
            get {
                return ResourceManager.GetString("DataTableHistory_OutputAdaptedFromInputParameter", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OutputParameter {
            get {
                return ResourceManager.GetString("DataTableHistory_OutputParameter", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OutputParameters {
            get {
                return ResourceManager.GetString("DataTableHistory_OutputParameters", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Outputs {
            get {
                return ResourceManager.GetString("DataTableHistory_Outputs", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_OutputType {
            get {
                return ResourceManager.GetString("DataTableHistory_OutputType", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_PivotChooseCategory {
            get {
                return ResourceManager.GetString("DataTableHistory_PivotChooseCategory", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_PivotChooseIdentity {
            get {
                return ResourceManager.GetString("DataTableHistory_PivotChooseIdentity", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_PivotChooseTransfer {
            get {
                return ResourceManager.GetString("DataTableHistory_PivotChooseTransfer", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_PivotChooseValues {
            get {
                return ResourceManager.GetString("DataTableHistory_PivotChooseValues", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_PivotResultNaming {
            get {
                return ResourceManager.GetString("DataTableHistory_PivotResultNaming", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_PivotTransferNaming {
            get {
                return ResourceManager.GetString("DataTableHistory_PivotTransferNaming", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_PreviousValue {
            get {
                return ResourceManager.GetString("DataTableHistory_PreviousValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Property {
            get {
                return ResourceManager.GetString("DataTableHistory_Property", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_RedoMatch {
            get {
                return ResourceManager.GetString("DataTableHistory_RedoMatch", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReexecutionBehavior {
            get {
                return ResourceManager.GetString("DataTableHistory_ReexecutionBehavior", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_RemoveColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_RemoveColumns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_RemoveColumnsExpressions {
            get {
                return ResourceManager.GetString("DataTableHistory_RemoveColumnsExpressions", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_RemoveRowDescription {
            get {
                return ResourceManager.GetString("DataTableHistory_RemoveRowDescription", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceAddedRowsWhenReExecuting {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceAddedRowsWhenReExecuting", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceColumn_ColumnToReplace {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceColumn_ColumnToReplace", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceColumns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceColumnsExpressions {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceColumnsExpressions", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceDataInColumnsWhenReExecuting {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceDataInColumnsWhenReExecuting", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplacedColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplacedColumns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceNullWith {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceNullWith", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceValue_KeyColumn {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceValue_KeyColumn", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceValue_KeyColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceValue_KeyColumns", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceValue_KeyColumnValue {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceValue_KeyColumnValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceValue_KeyColumnValues {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceValue_KeyColumnValues", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceValue_NewValue {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceValue_NewValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceValue_NumberOfReplacedValues {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceValue_NumberOfReplacedValues", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceValue_PreviousValue {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceValue_PreviousValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceValue_TransformationDidNotReplaceAnyValue {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceValue_TransformationDidNotReplaceAnyValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ReplaceValue_TransformationReplacedMoreThanOneValue {
            get {
                return ResourceManager.GetString("DataTableHistory_ReplaceValue_TransformationReplacedMoreThanOneValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Required {
            get {
                return ResourceManager.GetString("DataTableHistory_Required", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ResultBehavior {
            get {
                return ResourceManager.GetString("DataTableHistory_ResultBehavior", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ResultingExpression {
            get {
                return ResourceManager.GetString("DataTableHistory_ResultingExpression", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Rounding {
            get {
                return ResourceManager.GetString("DataTableHistory_Rounding", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ScheduledUpdatesReloadForEachUser {
            get {
                return ResourceManager.GetString("DataTableHistory_ScheduledUpdatesReloadForEachUser", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_ScheduledUpdatesReloadForEachUserStoredData {
            get {
                return ResourceManager.GetString("DataTableHistory_ScheduledUpdatesReloadForEachUserStoredData", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Script {
            get {
                return ResourceManager.GetString("DataTableHistory_Script", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_SearchExpression {
            get {
                return ResourceManager.GetString("DataTableHistory_SearchExpression", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_SelectMenuItem {
            get {
                return ResourceManager.GetString("DataTableHistory_SelectMenuItem", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Settings {
            get {
                return ResourceManager.GetString("DataTableHistory_Settings", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Source {
            get {
                return ResourceManager.GetString("DataTableHistory_Source", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_SourceDataFromClipboard {
            get {
                return ResourceManager.GetString("DataTableHistory_SourceDataFromClipboard", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_SourceDataFromInformationDesigner {
            get {
                return ResourceManager.GetString("DataTableHistory_SourceDataFromInformationDesigner", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_SourceDataFromStream {
            get {
                return ResourceManager.GetString("DataTableHistory_SourceDataFromStream", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_SourceFunctionName {
            get {
                return ResourceManager.GetString("DataTableHistory_SourceFunctionName", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_StringsConvertedToFalse {
            get {
                return ResourceManager.GetString("DataTableHistory_StringsConvertedToFalse", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_StringsConvertedToTrue {
            get {
                return ResourceManager.GetString("DataTableHistory_StringsConvertedToTrue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_TableProperty {
            get {
                return ResourceManager.GetString("DataTableHistory_TableProperty", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Tags {
            get {
                return ResourceManager.GetString("DataTableHistory_Tags", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_TransformationExtension {
            get {
                return ResourceManager.GetString("DataTableHistory_TransformationExtension", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_TransformationName {
            get {
                return ResourceManager.GetString("DataTableHistory_TransformationName", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Transformations {
            get {
                return ResourceManager.GetString("DataTableHistory_Transformations", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_TreatEmptyValuesAsEqual {
            get {
                return ResourceManager.GetString("DataTableHistory_TreatEmptyValuesAsEqual", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_TreatHyphenAsMinus {
            get {
                return ResourceManager.GetString("DataTableHistory_TreatHyphenAsMinus", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_TreatParenthesisAsMinus {
            get {
                return ResourceManager.GetString("DataTableHistory_TreatParenthesisAsMinus", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Type {
            get {
                return ResourceManager.GetString("DataTableHistory_Type", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_TypeColumn {
            get {
                return ResourceManager.GetString("DataTableHistory_TypeColumn", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_TypeTable {
            get {
                return ResourceManager.GetString("DataTableHistory_TypeTable", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_TypeValue {
            get {
                return ResourceManager.GetString("DataTableHistory_TypeValue", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UnknownDataSource {
            get {
                return ResourceManager.GetString("DataTableHistory_UnknownDataSource", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UnknownSelection {
            get {
                return ResourceManager.GetString("DataTableHistory_UnknownSelection", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UnpivotCategoryName {
            get {
                return ResourceManager.GetString("DataTableHistory_UnpivotCategoryName", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UnpivotCategoryType {
            get {
                return ResourceManager.GetString("DataTableHistory_UnpivotCategoryType", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UnpivotColumnsToPassThrough {
            get {
                return ResourceManager.GetString("DataTableHistory_UnpivotColumnsToPassThrough", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UnpivotColumnsToTransform {
            get {
                return ResourceManager.GetString("DataTableHistory_UnpivotColumnsToTransform", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UnpivotResultName {
            get {
                return ResourceManager.GetString("DataTableHistory_UnpivotResultName", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UnpivotResultType {
            get {
                return ResourceManager.GetString("DataTableHistory_UnpivotResultType", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UpdateBehavior {
            get {
                return ResourceManager.GetString("DataTableHistory_UpdateBehavior", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UpdatingColumnProperty {
            get {
                return ResourceManager.GetString("DataTableHistory_UpdatingColumnProperty", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UpdatingTableProperty {
            get {
                return ResourceManager.GetString("DataTableHistory_UpdatingTableProperty", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_UploadedFileSourceDescription {
            get {
                return ResourceManager.GetString("DataTableHistory_UploadedFileSourceDescription", resourceCulture);
            }
        }
        
        internal static string DataTableHistory_Values {
            get {
                return ResourceManager.GetString("DataTableHistory_Values", resourceCulture);
            }
        }
        
        internal static string DataTablePartiallyReloaded {
            get {
                return ResourceManager.GetString("DataTablePartiallyReloaded", resourceCulture);
            }
        }
        
        internal static string DataTableProperty_Description {
            get {
                return ResourceManager.GetString("DataTableProperty_Description", resourceCulture);
            }
        }
        
        internal static string DataTablePropertyWithoutTableReference {
            get {
                return ResourceManager.GetString("DataTablePropertyWithoutTableReference", resourceCulture);
            }
        }
    }
}
