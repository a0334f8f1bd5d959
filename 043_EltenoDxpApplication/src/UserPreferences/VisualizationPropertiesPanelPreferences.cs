using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Whether the visualization properties panel is shown, and how wide it is.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class VisualizationPropertiesPanelPreferences : PreferenceBase
	{
		private readonly PreferenceProperty<bool> isVisible;
		private readonly PreferenceProperty<int> width;

		/// <summary>
		/// The panel is shown by default; the width is kept per user as the splitter is dragged.
		/// </summary>
		public VisualizationPropertiesPanelPreferences()
		{
			this.isVisible = AddPreference(new PreferenceProperty<bool>(nameof(IsVisible), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, true));
			this.width = AddPreference(new PreferenceProperty<int>(nameof(Width), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 300, 0, int.MaxValue));
		}

		/// <summary>The main category of these preferences</summary>
		public override string Category { [System.Diagnostics.DebuggerStepThrough] get { return "Visualizations"; } }

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { [System.Diagnostics.DebuggerStepThrough] get { return "VisualizationPropertiesPanel"; } }

		/// <summary>Gets or sets whether the panel is shown.</summary>
		public bool IsVisible
		{
			get { return this.isVisible.Value; }
			set { this.isVisible.Value = value; }
		}

		/// <summary>Gets or sets the width of the panel, in pixels.</summary>
		public int Width
		{
			get { return this.width.Value; }
			set { this.width.Value = value; }
		}
	}
}
