using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Describes properties belonging to the mods preference.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class ModPreferences
	: PreferenceBase
	{
		private readonly PreferenceProperty<int> exportTimeout;
		/// <summary>
		/// This text is both the stored preference name and the key passed to Reset, so the two
		/// must stay identical.
		/// </summary>
		private const string InstalledPreferenceName = "Pinned visualization mods";
		private readonly PreferenceProperty<string> installedMods;

		public ModPreferences() : base()
		{
			// Defaults to an empty string, meaning no pinned mods.
			this.installedMods = this.AddPreference(new PreferenceProperty<string>(InstalledPreferenceName, "1.0",
				PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, string.Empty));

			// The default is 20 seconds.
			this.exportTimeout = this.AddPreference<int>(new PreferenceProperty<int>("Max export timeout", "1.0",
				PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 20));
		}

		/// <inheritdoc />
		public override string Category
		{
			get { return "Application"; }
		}

		/// <summary>
		/// The export timeout duration in seconds.
		/// </summary>
		public int ExportTimeout
		{
			get { return this.exportTimeout.Value; }
			set { this.exportTimeout.Value = value; }
		}

		/// <summary>
		/// Gets or sets the mods that have explicitly been installed by the user.
		/// </summary>
		public string InstalledMods
		{
			get { return this.installedMods.Value; }
			set { this.installedMods.Value = value; }
		}

		/// <inheritdoc />
		public override string SubCategory
		{
			get { return "Mods"; }
		}

		/// <summary>
		/// Resets the installed mods to the default value.
		/// </summary>
		public void ResetInstalled()
		{
			// Reset only changes the in-memory value; Save is needed for the reset to last beyond
			// the session.
			this.Reset(InstalledPreferenceName);
			this.Save();
		}
	}
}
