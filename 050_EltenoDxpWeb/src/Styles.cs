/*
 * Groups fixed web style values into nested static classes by area. Each member is an
 * expression-bodied static property that returns a literal, so no value can be reassigned at run
 * time.
 */
namespace Elteno.Dxp.Web
{
	internal static class Styles
	{
		internal static class GetImage
		{
			/// <summary>
			/// An inline base64 GIF data URI, so it can serve as an image source without a separate
			/// file request.
			/// </summary>
			public static string EmptyImage => "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";
		}

		internal static class Prompt
		{
			public static string CalendarImagePath => @"Images/Filters/Calendar.png";
		}
	    internal static class Visualization
		{
			public static string CustomPlotErrorMessageTextColor => @"#000000";
			/// <summary>
			/// A plain fraction, not a percentage. For example, 0.25 of 400 is 100.
			/// </summary>
			public static float MaxDescriptionHeightShare => 0.25F;
			public static string ToggleLegendButton => @"Images/Visualizations/ToggleLegendPanelButton.gif";
			public static string ToggleLegendButtonMouseOver => @"Images/Visualizations/ToggleLegendPanelButtonMouseOver.gif";
			public static string UnrelatedDataSetColor => @"#DCDCDC";
			public static string VisualizationCritical => @"Images/Visualizations/VisualizationCritical.png";
			public static string VisualizationNotification => @"Images/Visualizations/VisualizationNotification.png";
			public static string VisualizationWarning => @"Images/Visualizations/VisualizationWarning.png";
		}
	}
}
