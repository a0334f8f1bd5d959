namespace Elteno.Dxp.Application.Properties {
    internal partial class Resources {

        internal static string HoltWintersFittingModel_ResultName_Frequency {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultName_Frequency", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ResultName_Seasonal {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultName_Seasonal", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ResultVairable_Seasonal {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultVairable_Seasonal", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ResultVairable_Trend {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultVairable_Trend", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ResultVariable_Ahead {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultVariable_Ahead", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ResultVariable_Confidence {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultVariable_Confidence", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ResultVariable_Frequency {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultVariable_Frequency", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ResultVariable_Level {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultVariable_Level", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ResultVariable_SeasonalType {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultVariable_SeasonalType", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ScriptException {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ScriptException", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_DALDATROUnavailable {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_DALDATROUnavailable", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_TimepointsAheadPositive {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_TimepointsAheadPositive", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_TooFewPoints {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_TooFewPoints", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_UnsupportedVisual {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_UnsupportedVisual", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_XAxisEmptyValues {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_XAxisEmptyValues", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModelContextMenuTitle {
            get {
                return ResourceManager.GetString("HoltWintersFittingModelContextMenuTitle", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModelTitle {
            get {
                return ResourceManager.GetString("HoltWintersFittingModelTitle", resourceCulture);
            }
        }
        
        internal static string HoltWintersTool_MenuText {
            get {
                return ResourceManager.GetString("HoltWintersTool_MenuText", resourceCulture);
            }
        }
        
        internal static string HorizontalAxisTitle {
            get {
                return ResourceManager.GetString("HorizontalAxisTitle", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlAction {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlAction", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlBulletGraph {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlBulletGraph", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlCalculatedValue {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlCalculatedValue", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlDropDownList {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlDropDownList", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlFilter {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlFilter", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlIcon {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlIcon", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlLabel {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlLabel", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlListBox {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlListBox", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlListBoxMultipleSelect {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlListBoxMultipleSelect", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlMultiLineTextBox {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlMultiLineTextBox", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlPageNavigation {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlPageNavigation", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlSlider {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlSlider", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlSparkline {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlSparkline", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaControlTextBox {
            get {
                return ResourceManager.GetString("HtmlTextAreaControlTextBox", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaFailedToChangeProperty {
            get {
                return ResourceManager.GetString("HtmlTextAreaFailedToChangeProperty", resourceCulture);
            }
        }
        
        internal static string HtmlTextAreaFailedToPerformAction {
            get {
                return ResourceManager.GetString("HtmlTextAreaFailedToPerformAction", resourceCulture);
            }
        }
        
        internal static string IconDefaultTitle {
            get {
                return ResourceManager.GetString("IconDefaultTitle", resourceCulture);
            }
        }
        
        internal static string IgnoringInvalidLinkDetails {
            get {
                return ResourceManager.GetString("IgnoringInvalidLinkDetails", resourceCulture);
            }
        }
        
        internal static string IgnoringInvalidLinkTitle {
            get {
                return ResourceManager.GetString("IgnoringInvalidLinkTitle", resourceCulture);
            }
        }
        
        internal static string ImageFromUrlRendererDisplayName {
            get {
                return ResourceManager.GetString("ImageFromUrlRendererDisplayName", resourceCulture);
            }
        }
        
        internal static string ImageLayerExtentSettingsProgressDescription {
            get {
                return ResourceManager.GetString("ImageLayerExtentSettingsProgressDescription", resourceCulture);
            }
        }
        
        internal static string ImageLayerExtentSettingsProgressTitle {
            get {
                return ResourceManager.GetString("ImageLayerExtentSettingsProgressTitle", resourceCulture);
            }
        }
        
        internal static string ImageLayerProjectImageProgressTitle {
            get {
                return ResourceManager.GetString("ImageLayerProjectImageProgressTitle", resourceCulture);
            }
        }
        
        internal static string ImageLayerUnsupportedImageFormat {
            get {
                return ResourceManager.GetString("ImageLayerUnsupportedImageFormat", resourceCulture);
            }
        }
        
        internal static string ImportedFrom_ImportModelDialog {
            get {
                return ResourceManager.GetString("ImportedFrom_ImportModelDialog", resourceCulture);
            }
        }
        
        internal static string ImportElementsToRootCaption {
            get {
                return ResourceManager.GetString("ImportElementsToRootCaption", resourceCulture);
            }
        }
        
        internal static string ImportElementToRootMessage {
            get {
                return ResourceManager.GetString("ImportElementToRootMessage", resourceCulture);
            }
        }
        
        internal static string IncludingEmptyValues {
            get {
                return ResourceManager.GetString("IncludingEmptyValues", resourceCulture);
            }
        }
        
        internal static string InconsistentTypesForVisualizationAxis {
            get {
                return ResourceManager.GetString("InconsistentTypesForVisualizationAxis", resourceCulture);
            }
        }
        
        internal static string IndividualScalingFormattingDefault {
            get {
                return ResourceManager.GetString("IndividualScalingFormattingDefault", resourceCulture);
            }
        }
        
        internal static string InformationFlow_ColumnPropertyOriginNotSupported {
            get {
                return ResourceManager.GetString("InformationFlow_ColumnPropertyOriginNotSupported", resourceCulture);
            }
        }
        
        internal static string InformationFlow_DataTablePropertyOriginNotSupported {
            get {
                return ResourceManager.GetString("InformationFlow_DataTablePropertyOriginNotSupported", resourceCulture);
            }
        }
        
        internal static string InformationFlow_IndexSetOriginNotSupported {
            get {
                return ResourceManager.GetString("InformationFlow_IndexSetOriginNotSupported", resourceCulture);
            }
        }
        
        internal static string InformationFlow_SelectionOriginNotSupported {
            get {
                return ResourceManager.GetString("InformationFlow_SelectionOriginNotSupported", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_DisplayString_FileStreamRead {
            get {
                return ResourceManager.GetString("InformationFlowDiff_DisplayString_FileStreamRead", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_DisplayString_Pasted {
            get {
                return ResourceManager.GetString("InformationFlowDiff_DisplayString_Pasted", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_Column {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_Column", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_ConnectorDatabase {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_ConnectorDatabase", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_ConnectorServer {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_ConnectorServer", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_ConnectorTableOrCustomQuery {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_ConnectorTableOrCustomQuery", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_CustomCalculation {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_CustomCalculation", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_CustomDataFunction {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_CustomDataFunction", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_CustomDataSource {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_CustomDataSource", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_DatabaseDatasource_Connection {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_DatabaseDatasource_Connection", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_DatabaseDatasource_Query {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_DatabaseDatasource_Query", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_DataFunction {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_DataFunction", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_DataFunction_Output {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_DataFunction_Output", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_ExpressionFunction {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_ExpressionFunction", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_File {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_File", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_FileStream {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_FileStream", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_FromClipboard {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_FromClipboard", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_InformationLink {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_InformationLink", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_SBDFInLibrary {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_SBDFInLibrary", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_UnsupportedInformationLink {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_UnsupportedInformationLink", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Header_UploadedFile {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Header_UploadedFile", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_Column_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_Column_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_Column_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_Column_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_Column_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_Column_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_Columns_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_Columns_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_Columns_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_Columns_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_Columns_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_Columns_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ConnectorDatabase_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ConnectorDatabase_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ConnectorDatabase_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ConnectorDatabase_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ConnectorDatabase_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ConnectorDatabase_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ConnectorServer_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ConnectorServer_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ConnectorServer_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ConnectorServer_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ConnectorServer_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ConnectorServer_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ConnectorTableOrCustomQuery_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ConnectorTableOrCustomQuery_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ConnectorTableOrCustomQuery_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ConnectorTableOrCustomQuery_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ConnectorTableOrCustomQuery_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ConnectorTableOrCustomQuery_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomCalculation_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomCalculation_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomCalculation_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomCalculation_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomCalculation_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomCalculation_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomCalculation_Unsupported {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomCalculation_Unsupported", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomDataFunction_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomDataFunction_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomDataFunction_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomDataFunction_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomDataFunction_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomDataFunction_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomDataFunction_Unsupported {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomDataFunction_Unsupported", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomDataSource_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomDataSource_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomDataSource_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomDataSource_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomDataSource_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomDataSource_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_CustomDataSource_Unsupported {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_CustomDataSource_Unsupported", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DatabaseDatasource_Connection_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DatabaseDatasource_Connection_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DatabaseDatasource_Connection_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DatabaseDatasource_Connection_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DatabaseDatasource_Connection_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DatabaseDatasource_Connection_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DatabaseDatasource_Query_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DatabaseDatasource_Query_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DatabaseDatasource_Query_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DatabaseDatasource_Query_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DatabaseDatasource_Query_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DatabaseDatasource_Query_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DataFunction_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DataFunction_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DataFunction_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DataFunction_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DataFunction_Output_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DataFunction_Output_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DataFunction_Output_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DataFunction_Output_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DataFunction_Output_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DataFunction_Output_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_DataFunction_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_DataFunction_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ExpressionFunction_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ExpressionFunction_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ExpressionFunction_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ExpressionFunction_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_ExpressionFunction_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_ExpressionFunction_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_File_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_File_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_File_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_File_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_File_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_File_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_File_Unsupported {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_File_Unsupported", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_FileStream_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_FileStream_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_FileStream_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_FileStream_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_FileStream_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_FileStream_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_FromClipboard_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_FromClipboard_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_FromClipboard_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_FromClipboard_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_FromClipboard_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_FromClipboard_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_InformationLink_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_InformationLink_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_InformationLink_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_InformationLink_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_InformationLink_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_InformationLink_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_SBDFInLibrary_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_SBDFInLibrary_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_SBDFInLibrary_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_SBDFInLibrary_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_SBDFInLibrary_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_SBDFInLibrary_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_UnsupportedInformationLink_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_UnsupportedInformationLink_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_UnsupportedInformationLink_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_UnsupportedInformationLink_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_UnsupportedInformationLink_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_UnsupportedInformationLink_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_UnsupportedInformationLink_Unsupported {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_UnsupportedInformationLink_Unsupported", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_UploadedFile_Added {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_UploadedFile_Added", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_UploadedFile_Modified {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_UploadedFile_Modified", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Label_UploadedFile_Removed {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Label_UploadedFile_Removed", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ColumnExternalId {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ColumnExternalId", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ColumnName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ColumnName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ColumnNameInDataFunctionOutput {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ColumnNameInDataFunctionOutput", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ColumnNameInQuery {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ColumnNameInQuery", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ConnectorDatabase {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ConnectorDatabase", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ConnectorTableExternalName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ConnectorTableExternalName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ConnectorTableName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ConnectorTableName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ConnectorType {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ConnectorType", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ConnectorUrl {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ConnectorUrl", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CredentialsOrigin {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CredentialsOrigin", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CredentialsOrigin_System {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CredentialsOrigin_System", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CredentialsOrigin_User {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CredentialsOrigin_User", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CustomCalculationDisplayName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CustomCalculationDisplayName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CustomCalculationTypeIdentifierName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CustomCalculationTypeIdentifierName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CustomDataFunctionDisplayName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CustomDataFunctionDisplayName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CustomDataFunctionTypeIdentifierName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CustomDataFunctionTypeIdentifierName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CustomDataSourceName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CustomDataSourceName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CustomDataSourceTypeName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CustomDataSourceTypeName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CustomFileDataSourceType {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CustomFileDataSourceType", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CustomQuery {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CustomQuery", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_CustomQueryName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_CustomQueryName", resourceCulture);
            }
        }
    }
}
