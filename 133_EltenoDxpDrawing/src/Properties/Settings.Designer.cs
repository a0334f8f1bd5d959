using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace Elteno.Dxp.Drawing.Properties
{
	/// <summary>
	/// Application settings of this assembly.
	/// </summary>
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		/// <summary>
		/// The drawing backend used off Linux, by name (SystemDrawing or Skia); a name that is
		/// neither falls back to Skia.
		/// </summary>
		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("Skia")]
		public string DefaultGraphicsBackend
		{
			get { return (string)this["DefaultGraphicsBackend"]; }
		}
	}
}
