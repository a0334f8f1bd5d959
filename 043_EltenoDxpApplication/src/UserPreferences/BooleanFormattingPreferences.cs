using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// This class contains settings for number formatting.
	/// </summary>
	[PersistenceVersion(6, 0)]
    internal sealed class BooleanFormattingPreferences : NumberFormattingPreferences
    {
        /// <summary>
        /// These two fields are added on top of the base number properties, and the base
        /// constructor registers those first.
        /// </summary>
        private PreferenceProperty<string> booleanFalseString;
        private PreferenceProperty<string> booleanTrueString;

        /// <summary>
        /// Creates a new <see cref="BooleanFormattingPreferences"/> instance.
        /// </summary>
        public BooleanFormattingPreferences()
        {
	        // Both strings default to null, and null means no replacement text is stored. The keys
	        // are persisted names, so they must stay stable.
	        booleanFalseString = AddPreference<string>(new PreferenceProperty<string>("booleanFalseString", "1.0", () => null));
	        booleanTrueString = AddPreference<string>(new PreferenceProperty<string>("booleanTrueString", "1.0", () => null));
        }

		/// <summary>
		/// String to replace False values when formatting a Boolean value.
		/// </summary>
		public string BooleanFalseString
		{
			get { return booleanFalseString.Value; }
			set { booleanFalseString.Value = value; }
		}

		/// <summary>
		/// String to replace True values when formatting a Boolean value.
		/// </summary>
		public string BooleanTrueString
		{
			get { return booleanTrueString.Value; }
			set { booleanTrueString.Value = value; }
		}

		/// <summary>The main category of these preferences</summary>
		public override string Category
		{
			// Boolean formatting uses its own section, so its true and false texts are stored
			// apart from every numeric type.
			get { return "BooleanFormatting"; }
		}

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { get { return "BooleanFormattingPreferences"; } }
    }
}
