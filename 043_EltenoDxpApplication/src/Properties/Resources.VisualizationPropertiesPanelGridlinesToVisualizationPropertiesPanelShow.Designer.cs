namespace Elteno.Dxp.Application.Properties {
    internal partial class Resources {

        internal static string VisualizationPropertiesPanel_Gridlines_Value_Axis {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Value_Axis", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Gridlines_Value_Axis_Bottom {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Value_Axis_Bottom", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Gridlines_Value_Axis_Left {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Value_Axis_Left", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Gridlines_Value_Axis_Right {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Value_Axis_Right", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Gridlines_Value_Axis_Top {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Value_Axis_Top", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Gridlines_X {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_X", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Gridlines_Y {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Y", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Gridlines_Y_Axis_Left {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Y_Axis_Left", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Gridlines_Y_Axis_Right {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Y_Axis_Right", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Gridlines_Z {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Gridlines_Z", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Hidden_Card_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Hidden_Card_Tooltip", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Hide_Property_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Hide_Property_Title", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Hierarchy_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Hierarchy_Card_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Hierarchy_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Hierarchy_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_HighlightRule_short_help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_HighlightRule_short_help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_HighlightRuleHeader {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_HighlightRuleHeader", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Icon_Alignment_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Icon_Alignment_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Icon_Alignment_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Icon_Alignment_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Icon_Alignment_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Icon_Alignment_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_IncludeInBookmark_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_IncludeInBookmark_Card_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_IncludeInBookmark_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_IncludeInBookmark_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Indeterminate_Dropdown {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Indeterminate_Dropdown", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Indeterminate_Input {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Indeterminate_Input", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Indeterminate_Int_Spinner {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Indeterminate_Int_Spinner", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Indeterminate_Slider {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Indeterminate_Slider", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Info_Message_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Info_Message_Title", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_Card_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_Interaction_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_Interaction_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_Lasso_marking {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_Lasso_marking", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_Marking_Mode {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_Marking_Mode", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_Panning_Mode {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_Panning_Mode", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_Radius_marking {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_Radius_marking", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_Rectangle_marking {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_Rectangle_marking", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_Rectangle_Mode {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_Rectangle_Mode", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_InteractionMode_UI_Description {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_InteractionMode_UI_Description", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Jitter_Axis_X {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Jitter_Axis_X", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Jitter_Axis_Y {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Jitter_Axis_Y", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Jitter_Axis_Z {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Jitter_Axis_Z", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Jittering_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Jittering_Card_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Jittering_Lock_Sliders {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Jittering_Lock_Sliders", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Jittering_Search_terms {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Jittering_Search_terms", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Jittering_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Jittering_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Kpi_Value_Axis_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Kpi_Value_Axis_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Kpi_Value_Axis_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Kpi_Value_Axis_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Kpi_Value_Axis_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Kpi_Value_Axis_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_KpiComparativeAxis_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_KpiComparativeAxis_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_KpiComparativeAxis_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_KpiComparativeAxis_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_KpiComparativeAxis_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_KpiComparativeAxis_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Add_Item {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Add_Item", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Add_Items_To_See_Settings {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Add_Items_To_See_Settings", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Edit_Legend_Item {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Edit_Legend_Item", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Following_Legend_Items {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Following_Legend_Items", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Max_Number_Of_Values {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Max_Number_Of_Values", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_More_Settings {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_More_Settings", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_No_Items_Added {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_No_Items_Added", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_No_Items_Too_Add {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_No_Items_Too_Add", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Position_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Position_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Position_Left {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Position_Left", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Position_Right {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Position_Right", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Remove_Legend_Item {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Remove_Legend_Item", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Show_Axis_Selector {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Show_Axis_Selector", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Show_Title_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Show_Title_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Legend_Show_Values_Horizontally {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Legend_Show_Values_Horizontally", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Color_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Color_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Color_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Color_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Color_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Color_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Step_By_Step_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Step_By_Step_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Step_By_Step_Line_Style {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Step_By_Step_Line_Style", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Step_By_Step_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Step_By_Step_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Step_By_Step_Step_Lines {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Step_By_Step_Step_Lines", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Step_By_Step_Straight_Lines {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Step_By_Step_Straight_Lines", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Width_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Width_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Width_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Width_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Line_Width_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Line_Width_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineBy_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineBy_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineBy_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineBy_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Color {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Color", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Color_As_Marker {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Color_As_Marker", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Color_Custom {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Color_Custom", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Header_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Header_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Line_Per_Value {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Line_Per_Value", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Order_By {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Order_By", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Placement {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Placement", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Placement_Background {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Placement_Background", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Placement_Foreground {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Placement_Foreground", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Show_Arrows {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Show_Arrows", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Tooltip_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Tooltip_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Tooltip_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Tooltip_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_LineConnection_Width {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_LineConnection_Width", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marker_Size_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marker_Size_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marker_Size_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marker_Size_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marker_Size_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marker_Size_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marker_Size_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marker_Size_Tooltip", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_MarkerBy_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_MarkerBy_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_MarkerBy_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_MarkerBy_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_Add_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_Add_Card_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_Change_Marking {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_Change_Marking", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_Multiselect_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_Multiselect_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_None {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_None", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_Use_Separate_Color {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_Use_Separate_Color", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_Warning_Action_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_Warning_Action_Title", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Marking_Warning_Message {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Marking_Warning_Message", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Panel_header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Panel_header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Panel_Title {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Panel_Title", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Pie_Size_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Pie_Size_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Pie_Size_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Pie_Size_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Pie_Size_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Pie_Size_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Pie_Size_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Pie_Size_Tooltip", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Plus_Button_Graphical_Table_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Plus_Button_Graphical_Table_Tooltip", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Plus_Button_KPI_Chart_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Plus_Button_KPI_Chart_Tooltip", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Plus_Button_Map_Chart_Tooltip {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Plus_Button_Map_Chart_Tooltip", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Polygon_Border_Color_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Polygon_Border_Color_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Polygon_Border_Color_Tooltip_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Polygon_Border_Color_Tooltip_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Polygon_Border_Color_Tooltip_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Polygon_Border_Color_Tooltip_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Read_more_help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Read_more_help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_RotateBy_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_RotateBy_Card_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_RotateBy_Clockwise {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_RotateBy_Clockwise", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_RotateBy_CounterClockwise {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_RotateBy_CounterClockwise", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_RotateBy_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_RotateBy_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Row_Height_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Row_Height_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Row_Height_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Row_Height_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Row_Height_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Row_Height_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Search_Placeholder {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Search_Placeholder", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_SectorSizeBy_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_SectorSizeBy_Card_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_SectorSizeBy_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_SectorSizeBy_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_ShadowIndication_Card_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_ShadowIndication_Card_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_ShadowIndication_Search_Terms {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_ShadowIndication_Search_Terms", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_ShadowIndication_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_ShadowIndication_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Shape_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Shape_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Shape_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Shape_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Shape_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Shape_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Show_Cell_Borders_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Cell_Borders_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Show_Cell_Borders_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Cell_Borders_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Show_Cell_Borders_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Cell_Borders_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Show_Layers_Control_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Layers_Control_Help_Header", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Show_Layers_Control_Label {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Layers_Control_Label", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Show_Layers_Control_Short_Help {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Layers_Control_Short_Help", resourceCulture);
            }
        }

        internal static string VisualizationPropertiesPanel_Show_Scale_Help_Header {
            get {
                return ResourceManager.GetString("VisualizationPropertiesPanel_Show_Scale_Help_Header", resourceCulture);
            }
        }
    }
}
