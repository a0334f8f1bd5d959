using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// This class contains settings for number formatting.
	/// </summary>
	[PersistenceVersion(6, 0)]
    internal sealed class LongIntegerFormattingPreferences : NumberFormattingPreferences
    {
		/// <summary>The main category of these preferences</summary>
		public override string Category
		{
			// This section is separate from the other number types, so long integers are stored
			// apart from integers even though both are whole numbers.
			get { return "LongIntegerFormatting"; }
		}

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { get { return "LongIntegerFormattingPreferences"; } }
    }
}
