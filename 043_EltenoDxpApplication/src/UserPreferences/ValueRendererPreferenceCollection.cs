using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.UserPreferences
{
    /// <summary>
    /// The default value renderers of the application preferences: one <see cref="ValueRendererPreference"/>
    /// a content type, in the order they are tried.
    /// </summary>
    [Serializable]
    internal sealed class ValueRendererPreferenceCollection : List<ValueRendererPreference>
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public ValueRendererPreferenceCollection()
        {
        }

        /// <summary>
        /// Creates a collection holding the preferences, in order.
        /// </summary>
        public ValueRendererPreferenceCollection(IEnumerable<ValueRendererPreference> preferences)
            : base(preferences)
        {
        }
    }
}
