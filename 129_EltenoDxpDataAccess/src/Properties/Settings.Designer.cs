using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace Elteno.Dxp.Data.Access.Properties
{
    /// <summary>
    /// Application settings of this assembly.
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

        public Settings()
        {
        }

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool AllowCustomQueries
        {
            get { return (bool)this["AllowCustomQueries"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool AllowCalculatedColumns
        {
            get { return (bool)this["AllowCalculatedColumns"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AdapterSecretsDirectory
        {
            get { return (string)this["AdapterSecretsDirectory"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("10")]
        public int AdapterSecretsDirtyAgeMinutes
        {
            get { return (int)this["AdapterSecretsDirtyAgeMinutes"]; }
        }
    }
}
