using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Creates the <see cref="VisualizationPreferences"/>, whose constructor is not public.
	/// </summary>
	internal sealed class VisualizationPreferencesFactory : PreferenceFactory<VisualizationPreferences>
	{
		/// <summary>
		/// Creates a new instance with the default values; nothing is cached.
		/// </summary>
		public override PreferenceBase CreatePreference()
		{
			return new VisualizationPreferences();
		}
	}
}
