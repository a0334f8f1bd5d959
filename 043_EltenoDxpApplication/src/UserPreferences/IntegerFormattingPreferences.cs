using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// This class contains settings for number formatting.
	/// </summary>
	[PersistenceVersion(4, 0)]
    internal sealed class IntegerFormattingPreferences : NumberFormattingPreferences
    {
		/// <summary>The main category of these preferences</summary>
		public override string Category
		{
			// This section is separate from the other number types, so integer settings never
			// overwrite real or currency settings.
			get { return "IntegerFormatting"; }
		}

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { get { return "IntegerFormattingPreferences"; } }
    }
}
