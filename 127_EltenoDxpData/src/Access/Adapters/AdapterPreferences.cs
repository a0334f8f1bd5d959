/*
 * Gives adapters preference lookup by passing each request, keyed by preference type, to the
 * internal preference manager supplied at construction.
 */
using System;

using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Provides preferences to adapters through <see cref="IDataAdapterExecutionContext"/>.
    /// </summary>
    internal class AdapterPreferences : IAdapterPreferences
    {
        private readonly InternalPreferenceManager preferenceManager;

        public AdapterPreferences(InternalPreferenceManager preferenceManager)
        {
            this.preferenceManager = preferenceManager;
        }

        public object GetPreference(Type type)
        {
            // Nothing is cached or converted here; the result is whatever the manager returns for
            // that type.
            return preferenceManager.GetPreference(type);
        }
    }
}
