namespace Elteno.Dxp.Services.Preferences
{
    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the ZALVINIA SOAP services used to manipulate preferences in the Elteno preferences store.
    /// </summary>
    internal interface IPreferenceAdministrationService
    {
        /// <summary>
        /// Sets preferences for the given principal.
        /// </summary>
        /// <param name="principal">A Elteno user or group.</param>
        /// <param name="preferences">User settings on the client, e.g. LAF, Locale, Mode.</param>
        void SetPreferences(EltenoPrincipal principal, Preference[] preferences);

        /// <summary>
        /// Gets preferences for the given principal.
        /// </summary>
        /// <param name="principal">A Elteno user or group.</param>
        /// <param name="preferenceKeys">An array of preference keys to specify the user preferences to return.</param>
        /// <returns>The preferences.</returns>
        Preference[] GetPreferences(EltenoPrincipal principal, PreferenceKey[] preferenceKeys);
    }
}
