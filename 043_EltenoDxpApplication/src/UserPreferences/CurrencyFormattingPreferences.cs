using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// This class contains settings for number formatting.
	/// </summary>
	[PersistenceVersion(4, 0)]
    internal sealed class CurrencyFormattingPreferences : NumberFormattingPreferences
    {
		/// <summary>The main category of these preferences</summary>
		public override string Category
		{
			// This section is separate from the other number types, so the currency settings,
			// including Currency, are stored independently of the others.
			get { return "CurrencyFormatting"; }
		}

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { get { return "CurrencyFormattingPreferences"; } }
    }
}
