/*
 * Keeps one process-wide store of export settings, keyed by concrete settings type, so a caller
 * can get back what was last saved for its kind of export. Instance creates the single cache
 * lazily under a lock, and SaveSettings and TryGetSettings then write and read the same
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Export
{
    /// <summary>
    /// Stores settings for all export dialogs.
    /// </summary>
    internal sealed class ExportSettingsCache
    {
        #region Variable Declarations

        private static readonly object lockObject = new object();

        private static ExportSettingsCache instance;

        /// <summary>
        /// Keys come from GetType(), so a lookup must pass the concrete type, such as
        /// HtmlExportSettings. Asking for typeof(ExportSettings) finds nothing.
        /// </summary>
        private readonly Dictionary<Type, ExportSettings> cache;
        #endregion

        #region Properties

        public static ExportSettingsCache Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new ExportSettingsCache();
                    }

                    return instance;
                }
            }
        }
        #endregion

        #region Constructor

        private ExportSettingsCache()
        {
            cache = new Dictionary<Type, ExportSettings>();
        }
        #endregion

        #region Methods

        public bool TryGetSettings(Type settingsType, out ExportSettings settings)
        {
            ExportSettings cachedSettings;
            if (cache.TryGetValue(settingsType, out cachedSettings))
            {
                settings = cachedSettings;
                return true;
            }

            settings = null;
            return false;
        }

        public void SaveSettings(ExportSettings settings)
        {
            // Stores the passed object itself and replaces any earlier entry of the same type, so
            // later edits to that object are seen by the next lookup. A null argument throws here.
            cache[settings.GetType()] = settings;
        }
        #endregion
    }
}
