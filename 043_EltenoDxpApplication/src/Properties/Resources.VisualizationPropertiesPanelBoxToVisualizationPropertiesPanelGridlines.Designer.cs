namespace Elteno.Dxp.Application.Properties {
    internal partial class Resources {
        
        internal static string VisualizationPropertiesPanel_Box_Width_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Box_Width_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Box_Width_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Box_Width_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Box_Width_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Box_Width_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Box_Width_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Box_Width_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Break_Line_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Break_Line_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Break_Line_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Break_Line_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Break_Line_On_Empty_Values {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Break_Line_On_Empty_Values", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Break_Line_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Break_Line_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Card_Add {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Card_Add", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Card_No_Configuration {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Card_No_Configuration", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Card_Shared {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Card_Shared", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Card_Shared_Indeterminate {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Card_Shared_Indeterminate", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Card_with_axis_expression_search_term {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Card_with_axis_expression_search_term", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Category_Axis_Scale_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Category_Axis_Scale_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_CellValue_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_CellValue_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_CellValue_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_CellValue_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Close_Card_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Close_Card_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Collapse_Card_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Collapse_Card_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_ColorBy_short_help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_ColorBy_short_help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_ColorByHeader {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_ColorByHeader", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_ConfidenceInterval_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_ConfidenceInterval_Card_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_ConfidenceInterval_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_ConfidenceInterval_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Context_Menu_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Context_Menu_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Context_Menu_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Context_Menu_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Continuous_Line_On_Empty_Values {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Continuous_Line_On_Empty_Values", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Cross_Table_Scroll_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Cross_Table_Scroll_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Cross_Table_Scroll_Label_Automatic {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Cross_Table_Scroll_Label_Automatic", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Cross_Table_Scroll_Label_Freeze {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Cross_Table_Scroll_Label_Freeze", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Cross_Table_Scroll_Label_Scroll {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Cross_Table_Scroll_Label_Scroll", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Cross_Table_Scroll_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Cross_Table_Scroll_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Add_Column_Matches {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Add_Column_Matches", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Add_Limitation {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Add_Limitation", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Additional_Header_Filterings_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Additional_Header_Filterings_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Additional_Header_Markings_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Additional_Header_Markings_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Additional_Header_No_Filterings_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Additional_Header_No_Filterings_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Additional_Header_No_Markings_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Additional_Header_No_Markings_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Additional_Header_No_When_Clause_Expression_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Additional_Header_No_When_Clause_Expression_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Additional_Header_No_Where_Clause_Expression_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Additional_Header_No_Where_Clause_Expression_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Additional_Header_When_Clause_Expression_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Additional_Header_When_Clause_Expression_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Additional_Header_Where_Clause_Expression_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Additional_Header_Where_Clause_Expression_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Column_Matches_Can_Not_Be_Displayed {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Column_Matches_Can_Not_Be_Displayed", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Column_Matches_No_Matches {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Column_Matches_No_Matches", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Columns_Matched_In_Visualization {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Columns_Matched_In_Visualization", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_DataLimitations_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_DataLimitations_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Different_Messages {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Different_Messages", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Edit_Column_Matches {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Edit_Column_Matches", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Edit_When_Clause_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Edit_When_Clause_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Edit_Where_Clause_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Edit_Where_Clause_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Empty_Behavior_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Empty_Behavior_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Empty_Behavior_ShowAll {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Empty_Behavior_ShowAll", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Empty_Behavior_ShowEmpty {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Empty_Behavior_ShowEmpty", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Empty_Behavior_ShowMessage {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Empty_Behavior_ShowMessage", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Expression_Cannot_Be_Marched {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Expression_Cannot_Be_Marched", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Filtering_Limitation_Help_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Filtering_Limitation_Help_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Filtering_Limitation_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Filtering_Limitation_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Limiting_Markings_Settings {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Limiting_Markings_Settings", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Limiting_Markings_Settings_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Limiting_Markings_Settings_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Limiting_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Limiting_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Marking_Limitation_Help_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Marking_Limitation_Help_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Marking_Limitation_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Marking_Limitation_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Limitation_Option_Expression {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Limitation_Option_Expression", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Limitation_Option_Filtering {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Limitation_Option_Filtering", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Limitation_Option_Markings {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Limitation_Option_Markings", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Limitation_Option_Streaming {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Limitation_Option_Streaming", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Relation_AND {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Relation_AND", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Relation_AND_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Relation_AND_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Relation_Disabled_Icon_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Relation_Disabled_Icon_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Relation_Icon_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Relation_Icon_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Relation_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Relation_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Relation_OR {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Relation_OR", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Markings_Relation_OR_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Markings_Relation_OR_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_No_Limitations_Added {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_No_Limitations_Added", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_No_Marking_Limitation_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_No_Marking_Limitation_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_No_Match_In_Table {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_No_Match_In_Table", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Notify_Mismatches {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Notify_Mismatches", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Remove_Limitation_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Remove_Limitation_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Select_Column_Matches {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Select_Column_Matches", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Data_Limitation_Edit_Button {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Data_Limitation_Edit_Button", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Data_Limitation_Error_Message {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Data_Limitation_Error_Message", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Aliases_Error {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Aliases_Error", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Columns_Error {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Columns_Error", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Data_Type_Error {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Data_Type_Error", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Parsing_Error {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Parsing_Error", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_Column_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_Column_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_Create_Button {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_Create_Button", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_From_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_From_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_LimitTo_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_LimitTo_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Popover_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Streaming_Limitation_Warning {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Streaming_Limitation_Warning", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Table_Matching_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Table_Matching_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Table_Matching_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Table_Matching_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_When_Clause_Disabled_Option_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_When_Clause_Disabled_Option_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_When_Clause_Limitation_Help_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_When_Clause_Limitation_Help_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_When_Clause_Limitation_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_When_Clause_Limitation_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Where_Clause_Disabled_Option_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Where_Clause_Disabled_Option_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Where_Clause_Limitation_Help_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Where_Clause_Limitation_Help_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Data_Where_Clause_Limitation_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Data_Where_Clause_Limitation_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Description_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Description_Card_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Description_Card_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Description_Card_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_DrawingOrder_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_DrawingOrder_Card_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_DrawingOrder_Reversed {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_DrawingOrder_Reversed", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_DrawingOrder_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_DrawingOrder_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Error_Message_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Error_Message_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Expand_Card_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Expand_Card_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_FixedColor_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_FixedColor_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_FixedColors_short_help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_FixedColors_short_help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Frozen_Columns_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Frozen_Columns_Card_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Frozen_Columns_Card_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Frozen_Columns_Card_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Frozen_Columns_Spinner_Error {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Frozen_Columns_Spinner_Error", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Frozen_Columns_Spinner_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Frozen_Columns_Spinner_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Header_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Header_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Header_Label_Hide_All {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Header_Label_Hide_All", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Header_Label_Hide_First {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Header_Label_Hide_First", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Header_Label_Show_All {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Header_Label_Show_All", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Header_Lable_Hide_All {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Header_Lable_Hide_All", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Header_Lable_Hide_First {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Header_Lable_Hide_First", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Header_Lable_Show_All {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Header_Lable_Show_All", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Header_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Header_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Header_Tooltip_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Header_Tooltip_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Icon_Size_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Icon_Size_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Icon_Size_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Icon_Size_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Icon_Size_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Icon_Size_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Row_Spacing_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Row_Spacing_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Row_Spacing_Tooltip_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Row_Spacing_Tooltip_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Graphical_Table_Row_Spacing_Tooltip_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Graphical_Table_Row_Spacing_Tooltip_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Gridlines_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Card_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Gridlines_Card_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Card_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Gridlines_Category_Axis {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Category_Axis", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Gridlines_Columns {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Columns", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Gridlines_Left_Scale {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Left_Scale", resourceCulture);
            }
        }
    }
}
