/*
 * Stores the per-user, server-scoped font for expressions, which defaults to Courier New at size
 * 11, under the category "Expressions". The preference name is the literal "Font", the same name
 * the cross table uses, and the two are kept apart by their different categories.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.UserPreferences
{
	[PersistenceVersion(6, 0)]
	internal class ExpressionPreferences : PreferenceBase
	{
		#region Private fields

		private readonly PreferenceProperty<FontInfo> font;

		#endregion

		#region .Constructors

		public ExpressionPreferences()
		{
			FontInfo def = new FontInfo("Courier New", 11);
			PreferenceProperty<FontInfo> pr = new PreferenceProperty<FontInfo>(
				@"Font", @"2.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, def);
			this.font = AddPreference(pr);
		}

		#endregion

		#region Public properties

		public FontInfo FontInfo
		{
			get { return this.font.Value; }
			set { this.font.Value = value; }
		}

		#endregion

		public override string Category => @"Expressions";

	    public override string SubCategory => "ExpressionsPreferences";
    }
}
