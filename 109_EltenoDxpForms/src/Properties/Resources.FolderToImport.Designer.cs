namespace Elteno.Dxp.Forms.Properties
{
    internal partial class Resources
    {
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FolderElement
        {
            get
            {
                object obj = ResourceManager.GetObject("FolderElement", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string FolderElementDisplayName
        {
            get
            {
                return ResourceManager.GetString("FolderElementDisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FolderProcedure
        {
            get
            {
                object obj = ResourceManager.GetObject("FolderProcedure", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string FolderSeparator
        {
            get
            {
                return ResourceManager.GetString("FolderSeparator", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FolderTable
        {
            get
            {
                object obj = ResourceManager.GetObject("FolderTable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FolderTableAlias
        {
            get
            {
                object obj = ResourceManager.GetObject("FolderTableAlias", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FolderUser
        {
            get
            {
                object obj = ResourceManager.GetObject("FolderUser", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string FontControlDefaultFont
        {
            get
            {
                return ResourceManager.GetString("FontControlDefaultFont", resourceCulture);
            }
        }

        internal static string FontControlValueDefault
        {
            get
            {
                return ResourceManager.GetString("FontControlValueDefault", resourceCulture);
            }
        }

        internal static string FontControlValueNo
        {
            get
            {
                return ResourceManager.GetString("FontControlValueNo", resourceCulture);
            }
        }

        internal static string FontControlValueYes
        {
            get
            {
                return ResourceManager.GetString("FontControlValueYes", resourceCulture);
            }
        }

        internal static string FontsDialogTitle
        {
            get
            {
                return ResourceManager.GetString("FontsDialogTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FontStyleBold
        {
            get
            {
                object obj = ResourceManager.GetObject("FontStyleBold", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FontStyleItalic
        {
            get
            {
                object obj = ResourceManager.GetObject("FontStyleItalic", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FontStyleRegular
        {
            get
            {
                object obj = ResourceManager.GetObject("FontStyleRegular", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string FormatterSettings_BooleanCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_BooleanCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_CurrencyCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_CurrencyCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_CustomCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_CustomCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_DateCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_DateCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_DatePartCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_DatePartCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_DateTimeCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_DateTimeCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_GeneralCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_GeneralCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_NumberCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_NumberCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_PercentageCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_PercentageCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_ScientificCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_ScientificCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_TextCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_TextCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_TimeCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_TimeCategory", resourceCulture);
            }
        }

        internal static string FormatterSettings_TimeSpanCategory
        {
            get
            {
                return ResourceManager.GetString("FormatterSettings_TimeSpanCategory", resourceCulture);
            }
        }

        internal static string FormattingFormatterTitle
        {
            get
            {
                return ResourceManager.GetString("FormattingFormatterTitle", resourceCulture);
            }
        }

        internal static string FormattingMeasureTitle
        {
            get
            {
                return ResourceManager.GetString("FormattingMeasureTitle", resourceCulture);
            }
        }

        internal static string FormattingPreferenceDialogTitle
        {
            get
            {
                return ResourceManager.GetString("FormattingPreferenceDialogTitle", resourceCulture);
            }
        }

        internal static string FormattingPropertyBoxPlotMeasuresTitle
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyBoxPlotMeasuresTitle", resourceCulture);
            }
        }

        internal static string FormattingPropertyCrossTableMeasuresTitle
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyCrossTableMeasuresTitle", resourceCulture);
            }
        }

        internal static string FormattingPropertyMeasuresTitle
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyMeasuresTitle", resourceCulture);
            }
        }

        internal static string FormattingPropertyPageBottomScale
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyPageBottomScale", resourceCulture);
            }
        }

        internal static string FormattingPropertyPageLeftScale
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyPageLeftScale", resourceCulture);
            }
        }

        internal static string FormattingPropertyPageRightScale
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyPageRightScale", resourceCulture);
            }
        }

        internal static string FormattingPropertyPageTitle
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyPageTitle", resourceCulture);
            }
        }

        internal static string FormattingPropertyPageTopScale
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyPageTopScale", resourceCulture);
            }
        }

        internal static string FormattingPropertyPageUpdatingAsynchronousProgressTitle
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyPageUpdatingAsynchronousProgressTitle", resourceCulture);
            }
        }

        internal static string FormattingPropertyPcpMeasuresTitle
        {
            get
            {
                return ResourceManager.GetString("FormattingPropertyPcpMeasuresTitle", resourceCulture);
            }
        }

        internal static string FormattingResetButton
        {
            get
            {
                return ResourceManager.GetString("FormattingResetButton", resourceCulture);
            }
        }

        internal static string FoundAndIgnoredDuplicateScriptsDuringImport
        {
            get
            {
                return ResourceManager.GetString("FoundAndIgnoredDuplicateScriptsDuringImport", resourceCulture);
            }
        }

        internal static string FullPermissionsHeader
        {
            get
            {
                return ResourceManager.GetString("FullPermissionsHeader", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FunctionActionLink
        {
            get
            {
                object obj = ResourceManager.GetObject("FunctionActionLink", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string FunctionDefinitionCannotBeEdited
        {
            get
            {
                return ResourceManager.GetString("FunctionDefinitionCannotBeEdited", resourceCulture);
            }
        }

        internal static string FunctionDefinitionInputParameterAlreadyDefined
        {
            get
            {
                return ResourceManager.GetString("FunctionDefinitionInputParameterAlreadyDefined", resourceCulture);
            }
        }

        internal static string FunctionDefinitionNotUsableWithoutDocument
        {
            get
            {
                return ResourceManager.GetString("FunctionDefinitionNotUsableWithoutDocument", resourceCulture);
            }
        }

        internal static string FunctionDefinitionOutputParameterAlreadyDefined
        {
            get
            {
                return ResourceManager.GetString("FunctionDefinitionOutputParameterAlreadyDefined", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FunctionDisabled
        {
            get
            {
                object obj = ResourceManager.GetObject("FunctionDisabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FunctionEnabled
        {
            get
            {
                object obj = ResourceManager.GetObject("FunctionEnabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FunctionPartlyDisabled
        {
            get
            {
                object obj = ResourceManager.GetObject("FunctionPartlyDisabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string FunctionRegisterForm_FailedToExportScript
        {
            get
            {
                return ResourceManager.GetString("FunctionRegisterForm_FailedToExportScript", resourceCulture);
            }
        }

        internal static string GaussianAmplitudeParseError
        {
            get
            {
                return ResourceManager.GetString("GaussianAmplitudeParseError", resourceCulture);
            }
        }

        internal static string GaussianComputedVariable
        {
            get
            {
                return ResourceManager.GetString("GaussianComputedVariable", resourceCulture);
            }
        }

        internal static string GaussianPositionParseError
        {
            get
            {
                return ResourceManager.GetString("GaussianPositionParseError", resourceCulture);
            }
        }

        internal static string GaussianWidthParseError
        {
            get
            {
                return ResourceManager.GetString("GaussianWidthParseError", resourceCulture);
            }
        }

        internal static string GeneralPropertyDialogTitle
        {
            get
            {
                return ResourceManager.GetString("GeneralPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string Geocoding_AddHierarchyTooltip_Priority
        {
            get
            {
                return ResourceManager.GetString("Geocoding_AddHierarchyTooltip_Priority", resourceCulture);
            }
        }

        internal static string Geocoding_AddHierarchyTooltip_Tables
        {
            get
            {
                return ResourceManager.GetString("Geocoding_AddHierarchyTooltip_Tables", resourceCulture);
            }
        }

        internal static string Geocoding_AddHierarchyTooltip_Version
        {
            get
            {
                return ResourceManager.GetString("Geocoding_AddHierarchyTooltip_Version", resourceCulture);
            }
        }

        internal static string GeocodingPropertyPageTitle
        {
            get
            {
                return ResourceManager.GetString("GeocodingPropertyPageTitle", resourceCulture);
            }
        }

        internal static string GetPromptDefinitionProgressDescription
        {
            get
            {
                return ResourceManager.GetString("GetPromptDefinitionProgressDescription", resourceCulture);
            }
        }

        internal static string GetPromptDefinitionProgressTitle
        {
            get
            {
                return ResourceManager.GetString("GetPromptDefinitionProgressTitle", resourceCulture);
            }
        }

        internal static string GetRelatedTablesProgressDescription
        {
            get
            {
                return ResourceManager.GetString("GetRelatedTablesProgressDescription", resourceCulture);
            }
        }

        internal static string GetRelatedTablesProgressTitle
        {
            get
            {
                return ResourceManager.GetString("GetRelatedTablesProgressTitle", resourceCulture);
            }
        }

        internal static string GetSchemaProgressDescription
        {
            get
            {
                return ResourceManager.GetString("GetSchemaProgressDescription", resourceCulture);
            }
        }

        internal static string GetSchemaProgressTitle
        {
            get
            {
                return ResourceManager.GetString("GetSchemaProgressTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap GifBusyOverlay
        {
            get
            {
                object obj = ResourceManager.GetObject("GifBusyOverlay", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string GotoPage
        {
            get
            {
                return ResourceManager.GetString("GotoPage", resourceCulture);
            }
        }

        internal static string GotoVisual
        {
            get
            {
                return ResourceManager.GetString("GotoVisual", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap GraphicalTable
        {
            get
            {
                object obj = ResourceManager.GetObject("GraphicalTable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string GraphicalTableContextMenuAddColumn
        {
            get
            {
                return ResourceManager.GetString("GraphicalTableContextMenuAddColumn", resourceCulture);
            }
        }

        internal static string GraphicalTableContextMenuDuplicateColumn
        {
            get
            {
                return ResourceManager.GetString("GraphicalTableContextMenuDuplicateColumn", resourceCulture);
            }
        }

        internal static string GraphicalTableContextMenuMiniatureVisualizationSettings
        {
            get
            {
                return ResourceManager.GetString("GraphicalTableContextMenuMiniatureVisualizationSettings", resourceCulture);
            }
        }

        internal static string GraphicalTableContextMenuSwitchMiniVisualization
        {
            get
            {
                return ResourceManager.GetString("GraphicalTableContextMenuSwitchMiniVisualization", resourceCulture);
            }
        }

        internal static string GraphicalTableHeadersFontSettingsName
        {
            get
            {
                return ResourceManager.GetString("GraphicalTableHeadersFontSettingsName", resourceCulture);
            }
        }

        internal static string GraphicalTableSectionHeadersFontSettingsName
        {
            get
            {
                return ResourceManager.GetString("GraphicalTableSectionHeadersFontSettingsName", resourceCulture);
            }
        }

        internal static string GraphicalTableTextsFontSettingsName
        {
            get
            {
                return ResourceManager.GetString("GraphicalTableTextsFontSettingsName", resourceCulture);
            }
        }

        internal static string GroupAdministrationNotAMemberInItself
        {
            get
            {
                return ResourceManager.GetString("GroupAdministrationNotAMemberInItself", resourceCulture);
            }
        }

        internal static string GroupByEnableAggregationLines
        {
            get
            {
                return ResourceManager.GetString("GroupByEnableAggregationLines", resourceCulture);
            }
        }

        internal static string GroupByEnableAggregationMarkers
        {
            get
            {
                return ResourceManager.GetString("GroupByEnableAggregationMarkers", resourceCulture);
            }
        }

        internal static string GroupByNoAggregationLines
        {
            get
            {
                return ResourceManager.GetString("GroupByNoAggregationLines", resourceCulture);
            }
        }

        internal static string GroupByNoAggregationMarkers
        {
            get
            {
                return ResourceManager.GetString("GroupByNoAggregationMarkers", resourceCulture);
            }
        }

        internal static string GroupFromMarked_RetrievingProgressDescription
        {
            get
            {
                return ResourceManager.GetString("GroupFromMarked_RetrievingProgressDescription", resourceCulture);
            }
        }

        internal static string GroupFromMarked_UngroupingProgressDescription
        {
            get
            {
                return ResourceManager.GetString("GroupFromMarked_UngroupingProgressDescription", resourceCulture);
            }
        }

        internal static string GroupingsDialogAvailableLabel
        {
            get
            {
                return ResourceManager.GetString("GroupingsDialogAvailableLabel", resourceCulture);
            }
        }

        internal static string GroupingsDialogDataType
        {
            get
            {
                return ResourceManager.GetString("GroupingsDialogDataType", resourceCulture);
            }
        }

        internal static string GroupingsDialogName
        {
            get
            {
                return ResourceManager.GetString("GroupingsDialogName", resourceCulture);
            }
        }

        internal static string GroupingsDialogSelectedLabel
        {
            get
            {
                return ResourceManager.GetString("GroupingsDialogSelectedLabel", resourceCulture);
            }
        }

        internal static string GroupMarked_AndMoreFormatString
        {
            get
            {
                return ResourceManager.GetString("GroupMarked_AndMoreFormatString", resourceCulture);
            }
        }

        internal static string GroupMarkedNullValueText
        {
            get
            {
                return ResourceManager.GetString("GroupMarkedNullValueText", resourceCulture);
            }
        }

        internal static string GroupMarkedPromtModelControl_GroupingProgressDescription
        {
            get
            {
                return ResourceManager.GetString("GroupMarkedPromtModelControl_GroupingProgressDescription", resourceCulture);
            }
        }

        internal static string GroupMarkedPromtModelControl_NameInUseErrorMsg
        {
            get
            {
                return ResourceManager.GetString("GroupMarkedPromtModelControl_NameInUseErrorMsg", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HeatMap
        {
            get
            {
                object obj = ResourceManager.GetObject("HeatMap", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string HeatMapClusteringConstantValue_ParseError
        {
            get
            {
                return ResourceManager.GetString("HeatMapClusteringConstantValue_ParseError", resourceCulture);
            }
        }

        internal static string HeatMapUpdateColumnDendrogram
        {
            get
            {
                return ResourceManager.GetString("HeatMapUpdateColumnDendrogram", resourceCulture);
            }
        }

        internal static string HeatMapUpdateRowDendrogram
        {
            get
            {
                return ResourceManager.GetString("HeatMapUpdateRowDendrogram", resourceCulture);
            }
        }

        internal static string Hide
        {
            get
            {
                return ResourceManager.GetString("Hide", resourceCulture);
            }
        }

        internal static string Hide3DNavigation
        {
            get
            {
                return ResourceManager.GetString("Hide3DNavigation", resourceCulture);
            }
        }

        internal static string HideButtonText
        {
            get
            {
                return ResourceManager.GetString("HideButtonText", resourceCulture);
            }
        }

        internal static string HierarchyDialog_EditTitle
        {
            get
            {
                return ResourceManager.GetString("HierarchyDialog_EditTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HierarchyFilter
        {
            get
            {
                object obj = ResourceManager.GetObject("HierarchyFilter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string HierarchyFilter_LargeSearchResultWarning
        {
            get
            {
                return ResourceManager.GetString("HierarchyFilter_LargeSearchResultWarning", resourceCulture);
            }
        }

        internal static string HierarchyHeadersFontSettingsName
        {
            get
            {
                return ResourceManager.GetString("HierarchyHeadersFontSettingsName", resourceCulture);
            }
        }

        internal static string HierarchyIsNotValid
        {
            get
            {
                return ResourceManager.GetString("HierarchyIsNotValid", resourceCulture);
            }
        }

        internal static string HierarchyOptionsHide
        {
            get
            {
                return ResourceManager.GetString("HierarchyOptionsHide", resourceCulture);
            }
        }

        internal static string HierarchyOptionsShow
        {
            get
            {
                return ResourceManager.GetString("HierarchyOptionsShow", resourceCulture);
            }
        }

        internal static string HierarchyTypeName
        {
            get
            {
                return ResourceManager.GetString("HierarchyTypeName", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_InputInstruction
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_InputInstruction", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_ValidationAlphaInvalid
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_ValidationAlphaInvalid", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_ValidationAlphaZero
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_ValidationAlphaZero", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_ValidationAutoFrequency
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_ValidationAutoFrequency", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_ValidationBeta
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_ValidationBeta", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_ValidationConfidenceInvalid
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_ValidationConfidenceInvalid", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_ValidationConfidenceZero
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_ValidationConfidenceZero", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_ValidationFrquency
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_ValidationFrquency", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_ValidationGamme
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_ValidationGamme", resourceCulture);
            }
        }

        internal static string HoltWintersFittingModelControl_ValidationTimePointsAhead
        {
            get
            {
                return ResourceManager.GetString("HoltWintersFittingModelControl_ValidationTimePointsAhead", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HorizontalBars
        {
            get
            {
                object obj = ResourceManager.GetObject("HorizontalBars", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string HorizontalBarsContextMenuItem
        {
            get
            {
                return ResourceManager.GetString("HorizontalBarsContextMenuItem", resourceCulture);
            }
        }

        internal static string HorizontalContextMenuItem
        {
            get
            {
                return ResourceManager.GetString("HorizontalContextMenuItem", resourceCulture);
            }
        }

        internal static string HorizontalFarYAxisRadioButtonText
        {
            get
            {
                return ResourceManager.GetString("HorizontalFarYAxisRadioButtonText", resourceCulture);
            }
        }

        internal static string HorizontalLineMenuItem
        {
            get
            {
                return ResourceManager.GetString("HorizontalLineMenuItem", resourceCulture);
            }
        }

        internal static string HorizontalNearYAxisRadioButtonText
        {
            get
            {
                return ResourceManager.GetString("HorizontalNearYAxisRadioButtonText", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageHorizontalPosition_Center
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageHorizontalPosition_Center", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageHorizontalPosition_Left
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageHorizontalPosition_Left", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageHorizontalPosition_Right
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageHorizontalPosition_Right", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageRepeatMode_NoRepeat
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageRepeatMode_NoRepeat", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageRepeatMode_Repeat
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageRepeatMode_Repeat", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageRepeatMode_RepeatX
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageRepeatMode_RepeatX", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageRepeatMode_RepeatY
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageRepeatMode_RepeatY", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageVerticalPosition_Bottom
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageVerticalPosition_Bottom", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageVerticalPosition_Center
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageVerticalPosition_Center", resourceCulture);
            }
        }

        internal static string HtmlTextAreaBackgroundImageVerticalPosition_Top
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaBackgroundImageVerticalPosition_Top", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HtmlTextAreaColor
        {
            get
            {
                object obj = ResourceManager.GetObject("HtmlTextAreaColor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string HtmlTextAreaEditorSaveChanges
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaEditorSaveChanges", resourceCulture);
            }
        }

        internal static string HtmlTextAreaInserPropertyControlTooltip
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaInserPropertyControlTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HtmlTextAreaInsertActionControl
        {
            get
            {
                object obj = ResourceManager.GetObject("HtmlTextAreaInsertActionControl", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string HtmlTextAreaInsertActionControlTooltip
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaInsertActionControlTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HtmlTextAreaInsertDynamicItemControl
        {
            get
            {
                object obj = ResourceManager.GetObject("HtmlTextAreaInsertDynamicItemControl", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string HtmlTextAreaInsertDynamicItemControlTooltip
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaInsertDynamicItemControlTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HtmlTextAreaInsertFilterControl
        {
            get
            {
                object obj = ResourceManager.GetObject("HtmlTextAreaInsertFilterControl", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string HtmlTextAreaInsertFilterControlTooltip
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaInsertFilterControlTooltip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HtmlTextAreaInsertJavaScript
        {
            get
            {
                object obj = ResourceManager.GetObject("HtmlTextAreaInsertJavaScript", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HtmlTextAreaInsertPropertyControl
        {
            get
            {
                object obj = ResourceManager.GetObject("HtmlTextAreaInsertPropertyControl", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string HtmlTextAreaSourceEditorInsertJavaScript
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaSourceEditorInsertJavaScript", resourceCulture);
            }
        }

        internal static string HtmlTextAreaViewCopy
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaViewCopy", resourceCulture);
            }
        }

        internal static string HtmlTextAreaViewCut
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaViewCut", resourceCulture);
            }
        }

        internal static string HtmlTextAreaViewDelete
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaViewDelete", resourceCulture);
            }
        }

        internal static string HtmlTextAreaViewEdit
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaViewEdit", resourceCulture);
            }
        }

        internal static string HtmlTextAreaViewEditControl
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaViewEditControl", resourceCulture);
            }
        }

        internal static string HtmlTextAreaViewEditHtml
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaViewEditHtml", resourceCulture);
            }
        }

        internal static string HtmlTextAreaViewFormatControl
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaViewFormatControl", resourceCulture);
            }
        }

        internal static string HtmlTextAreaViewPaste
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaViewPaste", resourceCulture);
            }
        }

        internal static string HtmlTextAreaViewSelectAll
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaViewSelectAll", resourceCulture);
            }
        }

        internal static string HtmlTextAreaWebViewControlEditTextAreaSanitationWarningCaption
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaWebViewControlEditTextAreaSanitationWarningCaption", resourceCulture);
            }
        }

        internal static string HtmlTextAreaWebViewControlEditTextAreaSanitationWarningMessage
        {
            get
            {
                return ResourceManager.GetString("HtmlTextAreaWebViewControlEditTextAreaSanitationWarningMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap HundredPercentStackedBars
        {
            get
            {
                object obj = ResourceManager.GetObject("HundredPercentStackedBars", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string HundredPercentStackedBarsText
        {
            get
            {
                return ResourceManager.GetString("HundredPercentStackedBarsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap IconControlIcon16x16 {
            get {
                object obj = ResourceManager.GetObject("IconControlIcon16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string IconStylePropertyDialogTitle {
            get {
                return ResourceManager.GetString("IconStylePropertyDialogTitle", resourceCulture);
            }
        }

        internal static string IgnoreContextMenuItem {
            get {
                return ResourceManager.GetString("IgnoreContextMenuItem", resourceCulture);
            }
        }

        internal static string IgnoredImportOfDuplicateScripts {
            get {
                return ResourceManager.GetString("IgnoredImportOfDuplicateScripts", resourceCulture);
            }
        }

        internal static string IgnoredRowCaption {
            get {
                return ResourceManager.GetString("IgnoredRowCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ImageKeyConnectionDataSource {
            get {
                object obj = ResourceManager.GetObject("ImageKeyConnectionDataSource", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ImageKeyDataConnection {
            get {
                object obj = ResourceManager.GetObject("ImageKeyDataConnection", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ImportColumn {
            get {
                object obj = ResourceManager.GetObject("ImportColumn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ImportExcel_InvalidType {
            get {
                return ResourceManager.GetString("ImportExcel_InvalidType", resourceCulture);
            }
        }

        internal static string ImportExcel_NoIncludedColumns {
            get {
                return ResourceManager.GetString("ImportExcel_NoIncludedColumns", resourceCulture);
            }
        }

        internal static string ImportExcel_TitleFileNameFormat {
            get {
                return ResourceManager.GetString("ImportExcel_TitleFileNameFormat", resourceCulture);
            }
        }

        internal static string ImportExcel_WorkbookEmpty {
            get {
                return ResourceManager.GetString("ImportExcel_WorkbookEmpty", resourceCulture);
            }
        }

        internal static string ImportIMFolderDialogTitle {
            get {
                return ResourceManager.GetString("ImportIMFolderDialogTitle", resourceCulture);
            }
        }

        internal static string ImportModel_FromFile {
            get {
                return ResourceManager.GetString("ImportModel_FromFile", resourceCulture);
            }
        }
    }
}
