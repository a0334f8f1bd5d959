using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// This class contains settings for number formatting.
	/// </summary>
	[PersistenceVersion(4, 0)]
    internal sealed class RealFormattingPreferences : NumberFormattingPreferences
    {
		/// <summary>The main category of these preferences</summary>
		public override string Category
		{
			// This section is separate from the other number types, so real-number settings never
			// share stored values with the single-precision reals.
			get { return "RealFormatting"; }
		}

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { get { return "RealFormattingPreferences"; } }
    }
}
