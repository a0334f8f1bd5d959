using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Preferences of the bookmarks.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class BookmarkPreferences : PreferenceBase
	{
		private readonly PreferenceProperty<int> minimumSynchronizationIntervalSeconds;

		/// <summary>
		/// Constructs an instance the class <see cref="BookmarkPreferences"/> with the default values.
		/// </summary>
		public BookmarkPreferences()
		{
			// The default comes from the application settings; the interval is at least one second.
			this.minimumSynchronizationIntervalSeconds = AddPreference(new PreferenceProperty<int>("MinimumSynchronizationIntervalSeconds", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, Settings.Default.Bookmarks_MinimumSynchronizationIntervalSeconds, 1, int.MaxValue));
		}

		/// <summary>The main category of these preferences</summary>
		public override string Category { [System.Diagnostics.DebuggerStepThrough] get { return "Bookmarks"; } }

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { [System.Diagnostics.DebuggerStepThrough] get { return "BookmarkPreferences"; } }

		/// <summary>
		/// Gets or sets the shortest time, in seconds, between two synchronizations of the bookmarks with the library.
		/// </summary>
		public int MinimumSynchronizationIntervalSeconds
		{
			get { return this.minimumSynchronizationIntervalSeconds.Value; }
			set { this.minimumSynchronizationIntervalSeconds.Value = value; }
		}
	}
}
