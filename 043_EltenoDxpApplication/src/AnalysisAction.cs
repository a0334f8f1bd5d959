namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A user action in an analysis that is written to the action and audit logs; the logged
	/// name of each is given by <see cref="AnalysisApplication"/>.
	/// </summary>
	internal enum AnalysisAction
	{
		/// <summary>Logged as "apply_bookmark".</summary>
		ApplyBookmark,

		/// <summary>Logged as "set_page".</summary>
		SetPage,

		/// <summary>Logged as "create_visualization".</summary>
		CreateVisualization,

		/// <summary>Logged as "create_vis_recommendations".</summary>
		CreateVisualizationRecommendations,

		/// <summary>Logged as "duplicate_visualization".</summary>
		DuplicateVisualization,

		/// <summary>Logged as "create_details_visualization".</summary>
		CreateDetailsVisualization,

		/// <summary>Logged as "arrange_visualizations".</summary>
		ArrangeVisualizations,

		/// <summary>Logged as "switch_visualization".</summary>
		SwitchVisualization,

		/// <summary>Logged as "create_annotation".</summary>
		CreateAnnotation,

		/// <summary>Logged as "create_comment".</summary>
		CreateComment,

		/// <summary>Logged as "change_column_or_aggregation".</summary>
		ChangeColumnOrAggregation,

		/// <summary>Logged as "y_axis_number_of_scales".</summary>
		ChangeNumberOfScales,

		/// <summary>Logged as "create_page".</summary>
		CreatePage,

		/// <summary>Logged as "rename_page".</summary>
		RenamePage,

		/// <summary>Logged as "delete_page".</summary>
		DeletePage,

		/// <summary>Logged as "duplicate_page".</summary>
		DuplicatePage,

		/// <summary>Logged as "hide_page".</summary>
		HidePage,

		/// <summary>Logged as "show_page".</summary>
		ShowPage,

		/// <summary>Logged as "visualization_area_layout_mode".</summary>
		VisualizationAreaLayoutMode,

		/// <summary>Logged as "modify_filter".</summary>
		ModifyFilter,

		/// <summary>Logged as "reset_filter".</summary>
		ResetFilter,

		/// <summary>Logged as "reset_all_filters".</summary>
		ResetAllFilters,

		/// <summary>Logged as "reset_all_visible_filters".</summary>
		ResetAllVisibleFilters,

		/// <summary>Logged as "set_custom_expression".</summary>
		SetCustomExpression,

		/// <summary>Logged as "export".</summary>
		Export,

		/// <summary>Logged as "canvas_size".</summary>
		CanvasSize,

		/// <summary>Logged as "search".</summary>
		Search,

		/// <summary>Logged as "set_preferred_aggregation".</summary>
		SetPreferredAggregationMethod,

		/// <summary>Logged as "incl_col_from_recommendations".</summary>
		ExcludeColumnFromRecommendation,

		/// <summary>Logged as "initiate_analyze_for_marking".</summary>
		InitiateAnalyzeDataFromMarking,

		/// <summary>Logged as "add_tool_to_toolbar".</summary>
		AddToolToToolbar,

		/// <summary>Logged as "move_tool_in_toolbar".</summary>
		MoveToolInToolbar,

		/// <summary>Logged as "remove_tool_from_toolbar".</summary>
		RemoveToolFromToolbar,

		/// <summary>Logged as "reset_toolbar".</summary>
		ResetToolbar,

		/// <summary>Logged as "export_toolbar_to_clipboard".</summary>
		ExportToolbarToClipboard,

		/// <summary>Logged as "apply_data_action_insight".</summary>
		ApplyDataActionInsight,

		/// <summary>Logged as "enter_full_screen_mode".</summary>
		FullScreen,

		/// <summary>Logged as "maximize_canvas".</summary>
		MaximizeCanvas,

		/// <summary>Logged as "change_nr_shown".</summary>
		ChangeNrShown,

		/// <summary>Logged as "opened_from_recommended".</summary>
		OpenedFromRecommended,

		/// <summary>Logged as "page_navigation".</summary>
		PageNavigation,

		/// <summary>Logged as "status_bar".</summary>
		StatusBar,

		/// <summary>Logged as "page_navigation_mode".</summary>
		PageNavigationMode,

		/// <summary>Logged as "change_max_values_legend".</summary>
		ChangeMaxValuesPerLegendItem,

		/// <summary>Logged as "legend_values_orientation".</summary>
		LegendOrientation,

		/// <summary>Logged as "horiz_legend_values_position".</summary>
		HorizontalLegendDock,

		/// <summary>Logged as "horiz_legend_values_alignment".</summary>
		HorizontalLegendAlignment,

		/// <summary>Logged as "run_external_action".</summary>
		RunExternalAction,

		/// <summary>Logged as "configure_property_in_panel".</summary>
		ConfigureVisualizationPropertyInPanel,

		/// <summary>Logged as "help_tooltip".</summary>
		HelpPopout,

		/// <summary>Logged as "rename_marking".</summary>
		RenameMarking,

		/// <summary>Logged as "create_marking".</summary>
		CreateMarking,

		/// <summary>Logged as "delete_marking".</summary>
		DeleteMarking,

		/// <summary>Logged as "change_marking_color".</summary>
		ChangeMarkingColor,

		/// <summary>Logged as "rename_filtering_scheme".</summary>
		RenameFilteringScheme,

		/// <summary>Logged as "create_filtering_scheme".</summary>
		CreateFilteringScheme,

		/// <summary>Logged as "delete_filtering_scheme".</summary>
		DeleteFilteringScheme,

		/// <summary>Logged as "filtering_scheme_menu".</summary>
		FilteringSchemeMenu,

		/// <summary>Logged as "show_insights_for_marking".</summary>
		ShowInsightsForMarking
	}
}
