namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// The place in the UI where an action trigger shows its access point.
	/// </summary>
	internal enum ActionTriggerAccessPointDisplay
	{
		/// <summary>An item in the visualization's context menu.</summary>
		ContextMenuItem,
		/// <summary>A button floating over the visualization.</summary>
		FloatingButton,
		/// <summary>A button in the visualization's title bar.</summary>
		TitleBarButton,
		Marking,
		/// <summary>A button in the main toolbar of the application.</summary>
		MainToolbar
	}
}
