/*
 * Declares the web browser runtime preferences shown under "Web Browser", "Runtime Options". Each
 * of the five settings is created once in the constructor, registered through the base class's
 * AddPreference, and kept in a readonly field. A get-only property then reads each setting back.
 * Every setting uses server persistence scope and user-group usage.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Framework.Cef
{
    /// <summary>
    /// The class carries persistence version 2, 0, while each individual property is created with
    /// its own "1.0" string.
    /// </summary>
    [PersistenceVersion(2, 0)]
    internal sealed class CefPreferences : PreferenceBase
    {
        private readonly PreferenceProperty<bool> disableHardwareAcceleration;
        private readonly PreferenceProperty<int> exportRendererTimeoutMs;
        private readonly PreferenceProperty<bool> ignoreGpuBlacklist;
        private readonly PreferenceProperty<bool> sameSiteByDefaultCookies;
        private readonly PreferenceProperty<bool> useOutOfProcessOffscreenRendering;

        public CefPreferences()
        {
            // Each property gets a name, a "1.0" string, scope, usage and a default value, and the
            // object AddPreference returns is what the field keeps. The defaults are
            // DisableHardwareAcceleration false, SameSiteByDefaultCookies true, IgnoreGpuBlacklist
            // false, ExportRendererTimeoutMs -1 and UseOutOfProcessOffscreenRendering true.
            this.disableHardwareAcceleration = this.AddPreference(new PreferenceProperty<bool>("DisableHardwareAcceleration", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, false));
            this.sameSiteByDefaultCookies = this.AddPreference(new PreferenceProperty<bool>("SameSiteByDefaultCookies", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
            this.ignoreGpuBlacklist = this.AddPreference(new PreferenceProperty<bool>("IgnoreGpuBlacklist", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, false));
            this.exportRendererTimeoutMs = this.AddPreference(new PreferenceProperty<int>("ExportRendererTimeoutMs", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, -1));
            this.useOutOfProcessOffscreenRendering = AddPreference(new PreferenceProperty<bool>("UseOutOfProcessOffscreenRendering", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
        }

        public override string Category
        {
            get { return "Web Browser"; }
        }

        public bool DisableHardwareAcceleration
        {
            // Each getter reads the property's Value when called rather than a copy taken in the
            // constructor.
            get { return this.disableHardwareAcceleration.Value; }
        }

        public int ExportRendererTimeoutMs
        {
            get { return this.exportRendererTimeoutMs.Value; }
        }

        public bool IgnoreGpuBlacklist
        {
            get { return this.ignoreGpuBlacklist.Value; }
        }
        
        public bool SameSiteByDefaultCookies
        {
            get { return this.sameSiteByDefaultCookies.Value; }
        }

        public bool UseOutOfProcessOffscreenRendering
        {
            get { return this.useOutOfProcessOffscreenRendering.Value; }
        }

        public override string SubCategory
        {
            get { return "Runtime Options"; }
        }
    }
}
