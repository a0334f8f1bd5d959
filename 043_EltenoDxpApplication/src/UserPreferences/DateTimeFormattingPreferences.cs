/*
 * Stores a per-user, server-scoped date and time format string. Its default comes from a delegate
 * that returns null, so FormatString is null until a value is set.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.UserPreferences
{
	[PersistenceVersion(4, 0)]
	internal sealed class DateTimeFormattingPreferences : PreferenceBase
	{
		#region Private members

		private PreferenceProperty<string> formatString;

		#endregion

		public DateTimeFormattingPreferences()
		{
			// nameof(formatString) names the private field, so the stored name is "formatString"
			// in lower camel case, not the property name FormatString.
			this.formatString = AddPreference(new PreferenceProperty<string>(nameof(formatString), @"1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, () => null));
		}

		public string FormatString
		{
			get { return this.formatString.Value; }
			set { this.formatString.Value = value; }
		}
		public override string Category => @"DateTimeFormatting";
	    public override string SubCategory => nameof(DateTimeFormattingPreferences);
    }
}
