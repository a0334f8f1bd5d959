namespace Elteno.Dxp.Services.Preferences
{
    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the ZALVINIA SOAP services used to manipulate preferences in the Elteno preferences store.
    /// </summary>
    internal interface IPreferenceService
    {
        /// <summary>
        /// Save/load preferences based on provided (name, type) pairs stored in request.
        /// </summary>
        /// <param name="request">A preference request.</param>
        /// <returns>The preference request.</returns>
        PreferenceDiff SynchronizePreferences(PreferenceDiff request);

        /// <summary>
        /// Sets preferences for the given user.
        /// </summary>
        /// <param name="preferences">Client distribution information.</param>
        void SetPreferences(Preference[] preferences);

        /// <summary>
        /// Save/load preference entries in a type which maps to Save/Load primitives accepted by the serverside PreferenceServiceRuntime.
        /// </summary>
        /// <param name="request">The preferences to save.</param>
        PreferenceObjectDiff SynchronizePreferenceObjects(PreferenceObjectDiff request);

        /// <summary>
        /// Set preference objects for a given user.
        /// </summary>
        /// <param name="preferenceObjects">A map of property name and property value.</param>
        void SetPreferenceObjects(PreferenceObjectEntry[] preferenceObjects);

        /// <summary>
        /// Gets defauly preference object for a given class.
        /// </summary>
        /// <param name="prefObjectClass">Class name of the object.</param>
        PreferenceObjectKey GetDefaultPreferenceObject(string prefObjectClass);
    }
}
