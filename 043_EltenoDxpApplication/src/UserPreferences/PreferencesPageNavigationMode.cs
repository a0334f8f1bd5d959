namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// The page navigation mode a new document gets from the preferences; see <see cref="PageNavigationMode"/>.
	/// </summary>
	public enum PreferencesPageNavigationMode
	{
		/// <summary>
		/// The pages are shown as titled tabs (<see cref="PageNavigationMode.Tabs"/>).
		/// </summary>
		TitledTabs = 0,

		/// <summary>
		/// The pages are shown step by step (<see cref="PageNavigationMode.Links"/>).
		/// </summary>
		StepByStep = 1,

		/// <summary>
		/// No page navigation is shown (<see cref="PageNavigationMode.None"/>).
		/// </summary>
		None = 2,

		/// <summary>
		/// Page navigation is turned off (<see cref="PageNavigationMode.Off"/>).
		/// </summary>
		Off = 3
	}
}
