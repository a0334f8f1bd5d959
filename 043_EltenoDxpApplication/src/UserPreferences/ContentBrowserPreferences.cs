/*
 * Keeps two per-user, server-scoped JSON strings that describe the content browser's flyout and
 * its sections. The constructor builds the defaults once as JsonBundle trees and serializes them
 * with ToJson. The properties then expose and accept the raw text, so parsing is left to callers.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Handles the preferences for the content browser. 
	/// </summary>
	[PersistenceVersion(52, 0)]
	internal sealed class ContentBrowserPreferences : PreferenceBase
	{
		#region Private preferences

		private readonly PreferenceProperty<string> flyoutState;
		private readonly PreferenceProperty<string> sectionsState;

		#endregion

		#region .Constructors

		public ContentBrowserPreferences()
		{
			// The default flyout text holds a single key, defaultFirstPage, set to "recommended".
			var defaultFlyoutState = new JsonBundle {["defaultFirstPage"] = "recommended"};
			this.flyoutState = AddPreference(new PreferenceProperty<string>(nameof(FlyoutState), @"1.10",
				PreferencePersistenceScope.Server,
				PreferenceUsage.SingleUser, defaultFlyoutState.ToJson()));

			// All four sections start expanded. Only analysis starts as a grid, and sample shows
			// 12 items where the other three show 6.
			var defaultSectionState = new JsonBundle
			{
				["analysis"] = new JsonBundle {["isCollapsed"] = false, ["isGrid"] = true, ["nrShown"] = 6},
				["existingConnections"] = new JsonBundle {["isCollapsed"] = false, ["isGrid"] = false, ["nrShown"] = 6},
				["data"] = new JsonBundle {["isCollapsed"] = false, ["isGrid"] = false, ["nrShown"] = 6},
				["sample"] = new JsonBundle {["isCollapsed"] = false, ["isGrid"] = false, ["nrShown"] = 12}
			};
			// Registered under the literal name "SectionState", which differs from the property
			// name SectionsState. Renaming the property therefore leaves the stored name
			// unchanged.
			this.sectionsState = AddPreference(new PreferenceProperty<string>(@"SectionState", @"1.10",
				PreferencePersistenceScope.Server,
				PreferenceUsage.SingleUser, defaultSectionState.ToJson()));
		}

		#endregion

		#region Public properties

		public override string Category => @"ContentBrowser";

		public string FlyoutState
		{
			get { return this.flyoutState.Value; }
			set { this.flyoutState.Value = value; }
		}

		public string SectionsState
		{
			get { return this.sectionsState.Value; }
			// The setter stores any string without checking that it is valid JSON.
			set { this.sectionsState.Value = value; }
		}

		public override string SubCategory => nameof(ContentBrowserPreferences);

		#endregion
	}
}
