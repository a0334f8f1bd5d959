/*
 * Holds one preference value as serialized text with its version string, and is itself persistable
 * and serializable. Null or empty text counts as no value, and the keyed conversion code then
 * sends it as a null value.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Framework.Preferences
{
    [PersistenceVersion(1, 0)]
    [DoNotUseOutsideAssembly]
    [Serializable]
    internal class PreferenceValue
    {
        string serializedValue;
        string version;
        bool hasValue = false;

        public PreferenceValue(string serializedValue, string version)
        {
            this.serializedValue = serializedValue;
            this.version = version;

            if (!string.IsNullOrEmpty(serializedValue))
            {
                this.hasValue = true;
            }
        }

        public bool HasValue
        {
            get
            {
                // serializedValue is set only in the constructor, so both conditions here agree;
                // the result is true exactly when the text is non-empty.
                return this.hasValue && !string.IsNullOrEmpty(serializedValue);
            }
        }

        public string SerializedValue
        {
            get
            {
                return this.serializedValue;
            }
        }

        public string Version
        {
            get
            {
                return this.version;
            }
        }

        public override string ToString()
        {
            if (!HasValue)
            {
                return "No Value - " + version;
            }

            return version + " - " + serializedValue;
        }
    }
}
