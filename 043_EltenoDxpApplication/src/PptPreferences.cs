/*
 * Declares one server-scoped, single-user preference that holds the Ppt export layout format. It
 * defaults to WideScreen_16_9 and is listed under the Web Player category, Ppt subcategory.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application
{
	[PersistenceVersion(18, 0)]
	internal class PptPreferences : PreferenceBase
	{
		private readonly PreferenceProperty<PptLayoutFormat> exportLayout;

		public PptPreferences()
		{
			exportLayout = AddPreference(new PreferenceProperty<PptLayoutFormat>("Export Layout Format", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, PptLayoutFormat.WideScreen_16_9));
		}

		internal PptLayoutFormat ExportLayout => exportLayout.Value;

		public override string Category => "Web Player";
		public override string SubCategory => "Ppt";
	}
}
