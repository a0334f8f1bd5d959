using System.Windows.Forms;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// A preference page that edits the properties of one preference object in a property grid.
	/// The grid writes each edit to the preference object at once.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class PropertyGridPreferenceDialog : UserControl, IPreferenceDialog
	{
		private readonly PreferenceBase preferences;
		private readonly PropertyGrid propertyGrid;

		/// <param name="preferences">The preference object to edit.</param>
		/// <param name="helpTopicId">The help topic of the page.</param>
		protected PropertyGridPreferenceDialog(PreferenceBase preferences, string helpTopicId)
		{
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;
			HelpTopicId = helpTopicId;
			propertyGrid = new PropertyGrid
			{
				Dock = DockStyle.Fill,
				ToolbarVisible = false,
				SelectedObject = preferences
			};
			Controls.Add(propertyGrid);
		}

		/// <summary>
		/// Returns the help topic ID of the page.
		/// </summary>
		public string HelpTopicId { get; }

		/// <summary>
		/// Resets the preferences to their defaults and shows them.
		/// </summary>
		public void Reset()
		{
			preferences.Reset();
			propertyGrid.Refresh();
		}
	}
}
