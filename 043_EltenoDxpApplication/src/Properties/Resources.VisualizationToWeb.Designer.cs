#pragma warning disable 1591

namespace Elteno.Dxp.Application.Properties {
    internal partial class Resources {
        
        internal static string VisualizationPropertiesPanel_Show_Scale_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Scale_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Show_Scale_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Scale_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Show_Search_Field_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Search_Field_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Show_Search_Field_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Search_Field_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Show_Search_Field_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Search_Field_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_ShowDistribution_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_ShowDistribution_Card_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_ShowDistribution_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_ShowDistribution_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sparkline_All_Sparklines_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sparkline_All_Sparklines_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sparkline_Each_Tile_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sparkline_Each_Tile_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sparkline_Header_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sparkline_Header_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sparkline_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sparkline_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sparkline_Include_Origin_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sparkline_Include_Origin_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sparkline_Scale_For_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sparkline_Scale_For_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sparkline_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sparkline_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sparkline_Show_Scale_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sparkline_Show_Scale_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Add_Measures {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Add_Measures", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Ascending {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Ascending", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Clear_List {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Clear_List", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Descending {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Descending", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Disabled_Cogwheel_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Disabled_Cogwheel_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Enabled_Cogwheel_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Enabled_Cogwheel_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Following_Measures {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Following_Measures", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_StatisticalMeasures_Sort_By {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_StatisticalMeasures_Sort_By", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sync_Settings_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sync_Settings_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Sync_Settings_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Sync_Settings_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Tab_Appearance {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Tab_Appearance", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Tab_Configuration {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Tab_Configuration", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Table_Header_Height_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Table_Header_Height_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Table_Header_Height_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Table_Header_Height_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Table_Header_Height_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Table_Header_Height_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Tile_By_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Tile_By_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Tile_By_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Tile_By_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Tile_By_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Tile_By_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Tile_Width_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Tile_Width_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Tile_Width_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Tile_Width_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Tile_Width_ShortHelp {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Tile_Width_ShortHelp", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Time_Axis_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Time_Axis_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Time_Axis_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Time_Axis_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Time_Axis_Search_Terms {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Time_Axis_Search_Terms", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Time_Axis_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Time_Axis_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Time_Axis_Show_Time_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Time_Axis_Show_Time_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Transparency_alternative {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Transparency_alternative", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Transparency_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Transparency_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Transparency_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Transparency_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Transparency_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Transparency_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Transparency_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Transparency_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_By_Dropdown_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_By_Dropdown_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_By_Dropdown_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_By_Dropdown_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_By_Error_Message {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_By_Error_Message", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Advanced_Settings {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Advanced_Settings", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Columns_Tray_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Columns_Tray_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Manual_Layout {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Manual_Layout", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Max_Columns {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Max_Columns", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Max_Rows {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Max_Rows", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Pages_Tray_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Pages_Tray_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Panels_Tray_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Panels_Tray_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Rows_Tray_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Rows_Tray_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Trellis_Type_Panels {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Trellis_Type_Panels", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Card_Trellis_Type_RowsColumns {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Card_Trellis_Type_RowsColumns", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Trellis_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Trellis_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Unset_Axis_Property_Info_Message {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Unset_Axis_Property_Info_Message", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Unset_Axis_Property_Sparkline_Action_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Unset_Axis_Property_Sparkline_Action_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Unset_Property_Gridlines_Action_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Unset_Property_Gridlines_Action_Title", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Unset_Property_Info_Message {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Unset_Property_Info_Message", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Use_Default_Filtering {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Use_Default_Filtering", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Value_Axis_Scale_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Value_Axis_Scale_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_VisualizationDropTarget_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_VisualizationDropTarget_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Warning_Message_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Warning_Message_Title", resourceCulture);
            }
        }
        internal static string VisualizationPropertiesPanel_Waterfall_Chart_Bar_Width_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Waterfall_Chart_Bar_Width_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Waterfall_Chart_Bar_Width_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Waterfall_Chart_Bar_Width_Tooltip", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Waterfall_Mode_Color {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Waterfall_Mode_Color", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Waterfall_Mode_Color_And_X {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Waterfall_Mode_Color_And_X", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Waterfall_Mode_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Waterfall_Mode_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Waterfall_Mode_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Waterfall_Mode_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Waterfall_Mode_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Waterfall_Mode_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Waterfall_Mode_X {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Waterfall_Mode_X", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Weight_Indeterminate_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Weight_Indeterminate_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Weight_Line_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Weight_Line_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Weight_Point_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Weight_Point_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Weight_Polygon_Border_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Weight_Polygon_Border_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Weight_Tooltip_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Weight_Tooltip_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Weight_Tooltip_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Weight_Tooltip_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Where_Clause_Expression_Indeterminate_Expression_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Where_Clause_Expression_Indeterminate_Expression_" +
                        "Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_X_Axis_Scale_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_X_Axis_Scale_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Y_Axis_Scale_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Y_Axis_Scale_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Z_Axis_Scale_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Z_Axis_Scale_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Add_Layer_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Add_Layer_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Auto_Zoom_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Auto_Zoom_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_AutoZoom_Is_Disabled {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_AutoZoom_Is_Disabled", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Help_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Include_Layers_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Include_Layers_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_No_Further_Configuration_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_No_Further_Configuration_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_No_Layers_Added_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_No_Layers_Added_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_No_Layers_To_Add_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_No_Layers_To_Add_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Remove_Layer_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Remove_Layer_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Require_Ctrl_To_Zoom_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Require_Ctrl_To_Zoom_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Show_Zoom_Control_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Show_Zoom_Control_Label", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Slider_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Slider_Card_Header", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Slider_Card_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Slider_Card_Short_Help", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Sliders_Category_Axis {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Sliders_Category_Axis", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Sliders_Value_Axis {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Sliders_Value_Axis", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Sliders_X_Axis {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Sliders_X_Axis", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Sliders_Y_Axis {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Sliders_Y_Axis", resourceCulture);
            }
        }
        
        internal static string VisualizationPropertiesPanel_Zoom_Sliders_Z_Axis {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Zoom_Sliders_Z_Axis", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_AllData {
            get {
                return ResourceManager.GetString("VisualizationSubset_AllData", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_CurrentFiltering {
            get {
                return ResourceManager.GetString("VisualizationSubset_CurrentFiltering", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_EmptyCustomExpressionDisplayName {
            get {
                return ResourceManager.GetString("VisualizationSubset_EmptyCustomExpressionDisplayName", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_NotInCurrentFiltering {
            get {
                return ResourceManager.GetString("VisualizationSubset_NotInCurrentFiltering", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_NotInSubset {
            get {
                return ResourceManager.GetString("VisualizationSubset_NotInSubset", resourceCulture);
            }
        }
        
        internal static string VisualizationsWebView_GetModsInVisualizationFlyout___StandIn_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationsWebView_GetModsInVisualizationFlyout___StandIn_Tooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationsWebView_GetModsInVisualizationFlyout___Tooltip_InitialCharsTriggeringUseOf_NameStartingWithVowel {
            get {
                return ResourceManager.GetString("VisualizationsWebView_GetModsInVisualizationFlyout___Tooltip_InitialCharsTriggerin" +
                        "gUseOf_NameStartingWithVowel", resourceCulture);
            }
        }
        
        internal static string VisualizationsWebView_GetModsInVisualizationFlyout___Tooltip_NameNotStartingWithVowel {
            get {
                return ResourceManager.GetString("VisualizationsWebView_GetModsInVisualizationFlyout___Tooltip_NameNotStartingWithVo" +
                        "wel", resourceCulture);
            }
        }
        
        internal static string VisualizationsWebView_GetModsInVisualizationFlyout___Tooltip_NameStartingWithVowel {
            get {
                return ResourceManager.GetString("VisualizationsWebView_GetModsInVisualizationFlyout___Tooltip_NameStartingWithVowel" +
                        "", resourceCulture);
            }
        }
        
        internal static string VisualizationWithInnerVisualizationDisplayNameFormat {
            get {
                return ResourceManager.GetString("VisualizationWithInnerVisualizationDisplayNameFormat", resourceCulture);
            }
        }
        
        internal static string VisualStandInTextFormat {
            get {
                return ResourceManager.GetString("VisualStandInTextFormat", resourceCulture);
            }
        }
        
        internal static string WaterfallChart_NeedToOpenInNewerVersionMessage {
            get {
                return ResourceManager.GetString("WaterfallChart_NeedToOpenInNewerVersionMessage", resourceCulture);
            }
        }
        
        internal static string WaterfallChartAutoTitleXandY {
            get {
                return ResourceManager.GetString("WaterfallChartAutoTitleXandY", resourceCulture);
            }
        }
        
        internal static string WaterfallChartDefaultTitle {
            get {
                return ResourceManager.GetString("WaterfallChartDefaultTitle", resourceCulture);
            }
        }
        
        internal static string WaterfallChartRecommendation_CreateVisualCore_Description_Show__0__accumulated_ {
            get {
                return ResourceManager.GetString("WaterfallChartRecommendation_CreateVisualCore_Description_Show__0__accumulated_", resourceCulture);
            }
        }
        
        internal static string WaterfallChartRecommendation_CreateVisualCore_Description_Show__0__accumulated_per__1__ {
            get {
                return ResourceManager.GetString("WaterfallChartRecommendation_CreateVisualCore_Description_Show__0__accumulated_per" +
                        "__1__", resourceCulture);
            }
        }
        
        internal static string WaterfallChartRecommendation_CreateVisualCore_Description_Show_accumulated_distribution_of__0__ {
            get {
                return ResourceManager.GetString("WaterfallChartRecommendation_CreateVisualCore_Description_Show_accumulated_distrib" +
                        "ution_of__0__", resourceCulture);
            }
        }
        
        internal static string WaterfallChartRecommendationWithTime_CreateVisualCore_Description_Show__0__accumulated_over__1__ {
            get {
                return ResourceManager.GetString("WaterfallChartRecommendationWithTime_CreateVisualCore_Description_Show__0__accumula" +
                        "ted_over__1__", resourceCulture);
            }
        }
        
        internal static string WaterfallChartRecommendationWithTime_CreateVisualCore_Description_Show_accumulated_distribution_over__0__ {
            get {
                return ResourceManager.GetString("WaterfallChartRecommendationWithTime_CreateVisualCore_Description_Show_accumulated_" +
                        "distribution_over__0__", resourceCulture);
            }
        }
        
        internal static string WaterfallChartRecommendationWithTime_CreateVisualCore_Title {
            get {
                return ResourceManager.GetString("WaterfallChartRecommendationWithTime_CreateVisualCore_Title", resourceCulture);
            }
        }
        
        internal static string WaterfallChartRootLevelTotalBarDefaultName {
            get {
                return ResourceManager.GetString("WaterfallChartRootLevelTotalBarDefaultName", resourceCulture);
            }
        }
        
        internal static string WebFeatureLayerConfigureGeocoding {
            get {
                return ResourceManager.GetString("WebFeatureLayerConfigureGeocoding", resourceCulture);
            }
        }
        
        internal static string WebFeatureLayerGeocodingHasNotBeenConfigured {
            get {
                return ResourceManager.GetString("WebFeatureLayerGeocodingHasNotBeenConfigured", resourceCulture);
            }
        }
        
        internal static string WebFeatureLayerVisualization_FeatureByLegendItemTitle {
            get {
                return ResourceManager.GetString("WebFeatureLayerVisualization_FeatureByLegendItemTitle", resourceCulture);
            }
        }
        
        internal static string WebMapChart_GeocodingBuildIssue_NoGeocodingTablesSpecified {
            get {
                return ResourceManager.GetString("WebMapChart_GeocodingBuildIssue_NoGeocodingTablesSpecified", resourceCulture);
            }
        }
        
        internal static string WebMapChart_LoadDefaultLayers_ProgressDescription {
            get {
                return ResourceManager.GetString("WebMapChart_LoadDefaultLayers_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string WebMapChart_LoadDefaultLayers_ProgressTitle {
            get {
                return ResourceManager.GetString("WebMapChart_LoadDefaultLayers_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string WebMapChart_LoadLibraryGeocodingFile_ProgressDescription {
            get {
                return ResourceManager.GetString("WebMapChart_LoadLibraryGeocodingFile_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string WebMapChart_LoadLibraryGeocodingFile_ProgressTitle {
            get {
                return ResourceManager.GetString("WebMapChart_LoadLibraryGeocodingFile_ProgressTitle", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
