/*
 * Chooses which map service list address to expose, based on the map chart preferences.
 * UpdateDefaultMapServiceUri recomputes it on each call, and Initialize only forwards to that
 * update.
 */
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.UserPreferences;


namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    [DoNotUseOutsideAssembly]
    internal class DefaultMapServiceUriService
    {
        #region Private fields
        /// <summary>
        /// Null until Initialize or UpdateDefaultMapServiceUri has run.
        /// </summary>
        private string defaultMapServiceListUri;

        #endregion Private fields

        #region Constructors

        public DefaultMapServiceUriService()
        {
        }
        #endregion Constructors

        #region Public methods

        public string DefaultMapServiceListUri => defaultMapServiceListUri;

        public void Initialize(PreferenceManager preferenceManager)
        {
            UpdateDefaultMapServiceUri(preferenceManager);
        }

        public void UpdateDefaultMapServiceUri(PreferenceManager preferenceManager)
        {
            MapChartPreferences mapChartPrefs = preferenceManager.GetPreference<MapChartPreferences>();

            // The plain default flag wins over the HTTPS flag when both are set. The custom
            // address is used only when neither flag is set.
            if (mapChartPrefs.UseDefaultWebMapService)
            {
                defaultMapServiceListUri = mapChartPrefs.DefaultWebMapServiceListUrl;
                return;
            }

            if (mapChartPrefs.UseDefaultHttpsWebMapService)
            {
                defaultMapServiceListUri = mapChartPrefs.DefaultHttpsWebMapServiceListUrl;
                return;
            }

            defaultMapServiceListUri = mapChartPrefs.CustomWebMapServiceListUrl;
        }

        #endregion Public methods
    }

}
