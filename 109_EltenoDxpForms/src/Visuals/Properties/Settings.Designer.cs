using System.Configuration;
using Elteno.Dxp.Internal;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Forms.Properties
{
	/// <summary>
	/// Settings class.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class Settings
	{
		/// <summary>
		/// Create a new Settings.
		/// </summary>
		public Settings()
		{
		}

		private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
		{
		}

		private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
	}
}
