using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// This class contains settings for number formatting.
	/// </summary>
	[PersistenceVersion(6, 0)]
    internal sealed class TimeSpanFormattingPreferences : NumberFormattingPreferences
    {
		/// <summary>The main category of these preferences</summary>
		public override string Category
		{
			// This section is separate from the other number types, so time spans get their own
			// stored number formatting values.
			get { return "TimeSpanFormatting"; }
		}

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { get { return "TimeSpanFormattingPreferences"; } }
    }
}
