using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Elteno.Dxp.Data.Adapters.Sharepoint.Properties
{
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("100")]
        public int PageSize => (int)this["PageSize"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("20")]
        public int ApplicationConfigurationLifetimeInMins => (int)this["ApplicationConfigurationLifetimeInMins"];
    }
}
