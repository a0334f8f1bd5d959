using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Redshift.Authentication
{
    /// <summary>
    /// Wraps the stored credential settings with the password held apart in Password, so
    /// enumerating or indexing never exposes the password.
    /// </summary>
    internal class RedshiftCredentialSettings : IReadOnlyDictionary<string, string?>
    {
        private const string PasswordSettingName = "Pwd";
        private const string UserNameSettingName = "DbUser";
        private readonly IReadOnlyDictionary<string, string?> settings;

        public RedshiftCredentialSettings(IReadOnlyDictionary<string, string?> settings, string? defaultPassword)
        {
            // When there are no settings, the given dictionary is kept as it is and only the
            // default password is used.
            if (settings.Count > 0)
            {
                // Lookups after filtering ignore case, but the password key below is matched
                // case-sensitively. A key such as "pwd" therefore stays among the settings.
                var filteredSettings = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
                var password = defaultPassword;
                foreach (var pair in settings)
                {
                    // A null "Pwd" value falls to the else branch and is kept as an ordinary
                    // setting, so defaultPassword still applies.
                    if (pair.Key == PasswordSettingName && pair.Value != null)
                    {
                        password = pair.Value;
                    }
                    else
                    {
                        filteredSettings[pair.Key] = pair.Value;
                    }
                }

                this.settings = filteredSettings;
                this.Password = password;
            }
            else
            {
                this.settings = settings;
                this.Password = defaultPassword;
            }
        }

        public string? Password { get; }
        /// <summary>
        /// An empty string is returned both when DbUser is missing and when it is present with a
        /// null value.
        /// </summary>
        public string Username => ContainsKey(UserNameSettingName) ? this[UserNameSettingName]! : string.Empty;

        /// <summary>
        /// Deserializes the JSON for serialized authentication settings, or a legacy password string.
        /// </summary>
        /// <param name="json">The JSON string or legacy password.</param>
        /// <returns>A deserialized instance of <see cref="RedshiftCredentialSettings"/></returns>
        public static RedshiftCredentialSettings Deserialize(string json)
        {
            var settings = GetSettings(json);
            // Input that parses to a non-empty object is treated as settings, with an empty
            // default password. Anything else, including "{}", is kept whole as a plain password
            // from the legacy format.
            return new RedshiftCredentialSettings(settings, settings.Any() ? string.Empty : json);
        }

        /// <summary>
        /// Serializes the authentication settings as JSON.
        /// </summary>
        /// <returns>Returns the authentication settings as a JSON string</returns>
        public string Serialize()
        {
            // When there are no settings, the output is the bare password rather than JSON, so
            // Deserialize reads it back as a legacy password.
            if (settings.Count > 0)
            {
                var settingsToSerialize = settings.ToDictionary();
                if (Password != null)
                {
                    // Add fails if "Pwd" is still among the settings, which can happen when the
                    // constructor kept a null "Pwd" value.
                    settingsToSerialize.Add(PasswordSettingName, Password);
                }

                return JsonConvert.SerializeObject(settingsToSerialize, Formatting.Indented);
            }

            // Without any settings, only the password is kept.
            return Password ?? string.Empty;
        }

        /// <inheritdoc cref="IReadOnlyDictionary{TKey,TValue}"/>
        public IEnumerator<KeyValuePair<string, string?>> GetEnumerator() => settings.GetEnumerator();
        /// <inheritdoc cref="IReadOnlyDictionary{TKey,TValue}"/>
        IEnumerator IEnumerable.GetEnumerator() => settings.GetEnumerator();
        /// <inheritdoc cref="IReadOnlyDictionary{TKey,TValue}"/>
        public bool ContainsKey(string key) => settings.ContainsKey(key);
        /// <inheritdoc cref="IReadOnlyDictionary{TKey,TValue}"/>
        public bool TryGetValue(string key, out string? value) => settings.TryGetValue(key, out value);
        /// <inheritdoc cref="IReadOnlyDictionary{TKey,TValue}"/>
        public string? this[string key] => settings[key];
        /// <inheritdoc cref="IReadOnlyDictionary{TKey,TValue}"/>
        public IEnumerable<string> Keys => settings.Keys;
        /// <inheritdoc cref="IReadOnlyDictionary{TKey,TValue}"/>
        public IEnumerable<string?> Values => settings.Values;
        /// <inheritdoc cref="IReadOnlyDictionary{TKey,TValue}"/>
        public int Count => settings.Count;

        /// <summary>
        /// Deserializes the JSON dictionary to return individually parsed setting keys and setting values
        /// </summary>
        /// <param name="jsonSettingDictionary">The JSON dictionary to parse.</param>
        /// <returns>A collection of setting keys and their values</returns>
        private static IReadOnlyDictionary<string, string?> GetSettings(string? jsonSettingDictionary)
        {
            // The string is checked for valid JSON first, since it may be a plain password
            if (IsValidJson(jsonSettingDictionary))
            {
                // A JSON object whose values are not strings makes this call throw.
                return JsonConvert.DeserializeObject<Dictionary<string, string?>>(jsonSettingDictionary!) ?? new Dictionary<string, string?>();
            }

            return new Dictionary<string, string?>();
        }

        /// <summary>
        /// Checks whether the string is valid JSON
        /// </summary>
        /// <param name="json">The "JSON" string to check.</param>
        /// <returns><c>true</c> if the JSON is valid, otherwise <c>false</c></returns>
        private static bool IsValidJson(string? json)
        {
            if (json is null) { return false; }
            try
            {
                // Only a JSON object counts as settings. Arrays, numbers and quoted strings are
                // treated as a plain password.
                return (JToken.Parse(json!)).Type is JTokenType.Object;
            }
            catch (JsonReaderException)
            {
                // Only JsonReaderException is caught, so a password that fails to parse in some
                // other way propagates its exception.
                return false;
            }
        }
    }
}
